namespace DordaNix.Library.Api.Requests
{
    public class InvoiceTemplateTagRequest
    {
        public string Description { get; set; }
        public string HTMLContent { get; set; }
        public string TagName { get; set; }
    }
}
