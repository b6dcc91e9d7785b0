namespace DordaNix.Library.Api.Responses
{
    public class UploadFileResponse
    {
        public string URL { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
