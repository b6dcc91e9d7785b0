namespace DordaNix.Library.Api.Requests
{
    public class ViewColumnRequest
    {
        public string DocumentType { get; set; }
        public string PropertyName { get; set; }
    }
}
