namespace DordaNix.Library.Api.Requests
{
    public class ContactUsRequest
    {
        public byte[] Attachment { get; set; }
        public string AttachmentFileName { get; set; }
        public string Category { get; set; }
        public string EmailAddress { get; set; }
        public string Message { get; set; }
        public string Subject { get; set; }
        public bool IsDesktop { get; set; }
        public bool UploadDatabase { get; set; }
    }
}
