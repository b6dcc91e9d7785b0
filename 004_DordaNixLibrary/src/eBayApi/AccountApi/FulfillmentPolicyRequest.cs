namespace DordaNix.Library.eBayApi.AccountApi
{
    public class FulfillmentPolicyRequest
    {
        public List<CategoryType> CategoryTypes { get; set; }
        public string Description { get; set; }
        public bool? FreightShipping { get; set; }
        public bool? GlobalShipping { get; set; }
        public TimeDuration HandlingTime { get; set; }
        public bool? LocalPickup { get; set; }
        public string MarketplaceId { get; set; }
        public string Name { get; set; }
        public bool? PickupDropOff { get; set; }
        public List<ShippingOption> ShippingOptions { get; set; }
        public RegionSet ShipToLocations { get; set; }
    }
}
