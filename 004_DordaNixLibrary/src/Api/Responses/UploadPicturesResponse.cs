namespace DordaNix.Library.Api.Responses
{
    public class UploadPicturesResponse
    {
        public List<UploadPictureResponse> Responses { get; set; }
    }
}
