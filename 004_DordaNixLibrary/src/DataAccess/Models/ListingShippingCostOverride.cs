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

        /// <summary>
        /// Follows the removal of a shipping service slot: drops the overrides of that type for the
        /// slot and moves the later ones of that type up by one, as the services are renumbered.
        /// </summary>
        public static void RemoveSlot(List<ListingShippingCostOverride>? overrides, string shippingServiceType, int removedPriority)
        {
            if (overrides == null)
            {
                return;
            }
            overrides.RemoveAll(o => o.ShippingServiceType.Equals(shippingServiceType, StringComparison.InvariantCultureIgnoreCase) && o.ShippingServicePriority == removedPriority);
            foreach (var costOverride in overrides)
            {
                if (costOverride.ShippingServiceType.Equals(shippingServiceType, StringComparison.InvariantCultureIgnoreCase) && costOverride.ShippingServicePriority > removedPriority)
                {
                    costOverride.ShippingServicePriority--;
                }
            }
        }
    }
}
