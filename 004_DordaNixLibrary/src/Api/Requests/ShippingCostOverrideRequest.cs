namespace DordaNix.Library.Api.Requests
{
    /// <summary>
    /// Filled from ListingShippingCostOverride by matching property names.
    /// </summary>
    public class ShippingCostOverrideRequest
    {
        public string ShippingServiceType { get; set; }
        public long ShippingServicePriority { get; set; }
        public decimal? ShippingServiceCost { get; set; }
        public decimal? ShippingServiceAdditionalCost { get; set; }
        public decimal? ShippingSurcharge { get; set; }
    }
}
