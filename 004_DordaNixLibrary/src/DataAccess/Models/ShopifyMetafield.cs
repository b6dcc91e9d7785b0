namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyMetafield
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
