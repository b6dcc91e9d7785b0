/*
 * Describes one shipping service offered on a site, with its delivery time range, service types
 * and the kinds of shipping it supports.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.Api.Responses
{
    public class eBayShippingServiceResponse
    {
        public string? SiteID { get; set; }

        /// <summary>
        /// Properties marked JsonIgnore, such as this id, stay on the object but are skipped when
        /// Newtonsoft reads or writes JSON.
        /// </summary>
        [JsonIgnore]
        public int ShippingServiceID { get; set; }

        public string? Description { get; set; }

        public bool ExpeditedService { get; set; }

        [JsonIgnore]
        public bool InternationalService { get; set; }

        public string? ShippingService { get; set; }

        /// <summary>
        /// ShippingTimeMax and ShippingTimeMin are nullable, so an unknown delivery range stays
        /// null rather than zero.
        /// </summary>
        public int? ShippingTimeMax { get; set; }

        public int? ShippingTimeMin { get; set; }

        [JsonIgnore]
        public string? ShippingServiceCode { get; set; }

        public bool DimensionsRequired { get; set; }

        [JsonIgnore]
        public bool ValidForSellingFlow { get; set; }

        public bool SurchargeApplicable { get; set; }

        public bool CODService { get; set; }

        [JsonIgnore]
        public int? MappedToShippingServiceID { get;set; }

        [JsonIgnore]
        public string? CostGroupFlat { get; set; }

        public bool WeightRequired { get; set; }

        public string? ShippingCategory { get; set; }

        public bool IsForFlatShipping { get; set; }
        public bool IsForCalculatedShipping { get; set; }
        public bool IsForFreightShipping { get; set; }

        public string[]? ShippingPackages { get; set; }
        /// <summary>
        /// Unlike ShippingPackages, carriers are held in a single string rather than an array.
        /// </summary>
        public string? ShippingCarriers { get; set; }
    }
}
