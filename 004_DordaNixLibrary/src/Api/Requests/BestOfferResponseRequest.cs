namespace DordaNix.Library.Api.Requests
{
    public class BestOfferResponseRequest
    {
        public string bestOfferId { get; set; }
        public double? CounterOfferPrice { get; set; }
        public int? CounterOfferQuantity { get; set; }
        public string eBayItemId { get; set; }
        public string SellerResponse { get; set; }
        public bool? ToAccept { get; set; }
    }
}
