namespace DordaNix.Library.DataAccess.Models.Shared
{
    public class ShopifyProductImage
    {
        public int Position { get; set; }
        public string Src { get; set; }
    }
}
