namespace DordaNix.Library.Api.Requests
{
    public class UploadFilesRequest
    {
        public List<UploadFileRequest> Requests { get; set; }
    }
}
