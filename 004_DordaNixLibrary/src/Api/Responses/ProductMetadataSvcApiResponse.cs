namespace DordaNix.Library.Api.Responses
{
    public class ProductMetadataSvcApiResponse
    {
        public object? Response { get; set; }
        public Uri ResponseUri { get; set; }
    }
}
