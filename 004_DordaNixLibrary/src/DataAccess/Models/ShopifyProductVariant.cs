namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyProductVariant
    {
        public string Barcode { get; set; }
        public long? Grams { get; set; }
        public string InventoryManagement { get; set; }
        public string InventoryPolicy { get; set; }
        public long? InventoryQuantity { get; set; }
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public int Position { get; set; }
        public decimal? Price { get; set; }
        public bool RequiresShipping { get; set; }
        public string Sku { get; set; }
        public bool Taxable { get; set; }
        public string Title { get; set; }
        public decimal? CompareAtPrice { get; set; }
        public bool TrackQuantity { get; set; }
        public bool ContinueSellingWhenOutofStock { get; set; }
        public decimal? Weight { get; set; }
        public string WeightUnit { get; set; }
    }
}
