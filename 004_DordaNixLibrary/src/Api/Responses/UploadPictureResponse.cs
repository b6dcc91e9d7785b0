using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Responses
{
    public class UploadPictureResponse
    {
        public string FileName { get; set; }
        public string FullURL { get; set; }
        public PictureUploadOptionsEnum PictureUploadOption { get; set; }
    }
}
