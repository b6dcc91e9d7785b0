namespace DordaNix.Library.DataAccess.Models
{
    public class PickListReportItem
    {
        public string CityName { get; set; }
        public decimal? CMP_ShippingServiceCost { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        public string Name { get; set; }
        public string OrderInfo { get; set; }
        public string OrderLineItemId { get; set; }
        public string PictureUrl { get; set; }
        public string PictureVariationSpecificName { get; set; }
        public string PostalCode { get; set; }
        public string Price { get; set; }
        public double Quantity { get; set; }
        public string ShippingServiceDescription { get; set; }
        public string Sku { get; set; }
        public string StateOrProvince { get; set; }
        public string StorageLocationBin { get; set; }
        public string Street { get; set; }
        public string Street1 { get; set; }
        public string Title { get; set; }
        public decimal TransactionPrice { get; set; }
        public string VariationSpecifics { get; set; }
    }
}
