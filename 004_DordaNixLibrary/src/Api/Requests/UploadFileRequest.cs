namespace DordaNix.Library.Api.Requests
{
    public class UploadFileRequest
    {
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        public Stream InputStream { get; set; }
        public bool IsGZipped { get; set; }
        public string RunTimeEnvironment { get; set; }
    }
}
