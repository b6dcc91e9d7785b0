namespace DordaNix.Library.Api.Requests
{
    public class SendEmailBroadcastRequest
    {
        public List<string> CustomerIds { get; set; }
        public bool IsHtml { get; set; }
        public string MessageBody { get; set; }
        public string Subject { get; set; }
    }
}
