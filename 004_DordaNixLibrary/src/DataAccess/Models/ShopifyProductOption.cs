namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyProductOption
    {
        public string Name { get; set; }
        public int Position { get; set; }
        public List<string> Values { get; set; } = new List<string>();
    }
}
