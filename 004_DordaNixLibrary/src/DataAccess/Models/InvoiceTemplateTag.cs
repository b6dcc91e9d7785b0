namespace DordaNix.Library.DataAccess.Models
{
    public class InvoiceTemplateTag : BaseModel
    {
        public InvoiceTemplateTag()
        {
        }

        public InvoiceTemplateTag(string tagName, string description, string htmlContent, bool isSystem)
        {
            TagName = tagName;
            Description = description;
            HTMLContent = htmlContent;
            IsSystem = isSystem;
        }

        public string Description { get; set; }
        public string HTMLContent { get; set; }
        public bool IsSystem { get; set; }
        public string TagName { get; set; }
    }
}
