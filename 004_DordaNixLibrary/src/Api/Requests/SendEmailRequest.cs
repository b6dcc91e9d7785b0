namespace DordaNix.Library.Api.Requests
{
    public class SendEmailRequest
    {
        public byte[] Attachment { get; set; }
        public string AttachmentFileName { get; set; }
        public string Cc { get; set; }
        public string From { get; set; }
        public bool IsHtml { get; set; }
        public string MessageBody { get; set; }
        public string Subject { get; set; }
        public string To { get; set; }
    }
}
