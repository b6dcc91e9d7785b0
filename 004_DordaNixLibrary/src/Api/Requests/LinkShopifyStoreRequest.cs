namespace DordaNix.Library.Api.Requests
{
    public class LinkShopifyStoreRequest
    {
        public string ApiKey { get; set; }
        public string Password { get; set; }
        public string RedirectUrl { get; set; }
        public string ShopifyStoreName { get; set; }
    }
}
