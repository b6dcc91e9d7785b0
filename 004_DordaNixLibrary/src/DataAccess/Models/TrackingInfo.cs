namespace DordaNix.Library.DataAccess.Models
{
    public class TrackingInfo
    {
        public string ShippingCarrier { get; set; }
        public string TrackingNumber { get; set; }
    }
}
