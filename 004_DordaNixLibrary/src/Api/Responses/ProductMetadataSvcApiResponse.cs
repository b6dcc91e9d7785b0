namespace DordaNix.Library.Api.Responses
{
    public class ProductMetadataSvcApiResponse
    {
        public Uri ResponseUri { get; set; }
    }
}
