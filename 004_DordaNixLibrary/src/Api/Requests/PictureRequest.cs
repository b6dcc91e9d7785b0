namespace DordaNix.Library.Api.Requests
{
    public class PictureRequest
    {
        public long Sno { get; set; }
        public string UploadedPath { get; set; }
        public string UploadedPathLocal { get; set; }
        public string MediumPath { get; set; }
        public string ThumbnailPath { get; set; }
    }
}
