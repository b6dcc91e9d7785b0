using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class UpdateShopifyProductPicturesRequest
    {
        public List<string> Pictures { get; set; }
        public string ShopifyProductId { get; set; }
    }
}
