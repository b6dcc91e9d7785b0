namespace DordaNix.Library.DataAccess.Models
{
    public class UploadImageResult
    {
        public string ErrorMessage { get; set; }
        public string FileName { get; set; }
        public string ImageUrl { get; set; }
        public bool IsImageUploadSuccessful { get; set; }
        public string MediumUrl { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
