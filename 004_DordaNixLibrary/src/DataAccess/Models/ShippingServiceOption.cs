/*
 * One shipping service option holding a service name, destination, domestic and expedited flags,
 * costs, a priority and a delivery time range.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ShippingServiceOption : BaseModel
    {
        public long ShippingServiceOptionId { get; set; }
        /// <summary>
        /// Apart from the identifier and the strings, every field is nullable, so a flag, cost,
        /// priority or time can stay unset instead of reading as false or 0.
        /// </summary>
        public bool? IsDomestic { get; set; }
        public bool? ExpeditedService { get; set; }
        public bool? FreeShipping { get; set; }
        public decimal? ShippingInsuranceCost { get; set; }
        public string ShippingService { get; set; }
        public decimal? ShippingServiceAdditionalCost { get; set; }
        public decimal? ShippingServiceCost { get; set; }
        public int? ShippingServicePriority { get; set; }
        public decimal? ShippingSurcharge { get; set; }
        public int? ShippingTimeMax { get; set; }
        public int? ShippingTimeMin { get; set; }
        public string ShipToLocation { get; set; }
    }
}
