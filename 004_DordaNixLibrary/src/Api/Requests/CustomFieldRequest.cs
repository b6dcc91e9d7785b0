namespace DordaNix.Library.Api.Requests
{
    public class CustomFieldRequest
    {
        public string CFDisplayName { get; set; }
        public string DefaultValue { get; set; }
    }
}
