namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// This override has no BaseModel or listing key of its own, so the enclosing listing has to
    /// supply that context.
    /// </summary>
    public class ListingShippingCostOverride
    {
        public long ShippingServicePriority { get; set; }
        public decimal ShippingServiceCost { get; set; }
        /// <summary>
        /// The additional cost and surcharge are nullable so that "not given" stays distinct from a
        /// real zero. ShippingServiceCost is not nullable and defaults to 0.
        /// </summary>
        public decimal? ShippingServiceAdditionalCost { get; set; }
        public decimal? ShippingSurcharge { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so callers comparing the type don't need a
        /// null check unless null is assigned explicitly.
        /// </summary>
        public string ShippingServiceType { get; set; } = string.Empty;
    }
}
