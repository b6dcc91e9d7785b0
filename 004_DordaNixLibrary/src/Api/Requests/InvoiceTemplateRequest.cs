namespace DordaNix.Library.Api.Requests
{
    public class InvoiceTemplateRequest
    {
        public string HTMLContent { get; set; }
        public string Title { get; set; }
    }
}
