namespace DordaNix.Library.Api.Requests
{
    public class GetShopifyStoreAccessTokenRequest
    {
        public string Code { get; set; }
        public string Shop { get; set; }
        public string Hmac { get; set; }
        public string Timestamp { get; set; }
    }
}
