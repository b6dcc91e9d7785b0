using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class PublishShopifyProductsRequest
    {
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
        public List<string> ShopifyProductIds { get; set; }
        public bool ToPublish { get; set; }
    }
}
