namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyStore : BaseModel
    {
        public string AccessToken { get; set; }
        public string ApiKey { get; set; }
        public string AuthUrl { get; set; }
        public string Password { get; set; }
        public string ShopifyStoreName { get; set; }
    }
}
