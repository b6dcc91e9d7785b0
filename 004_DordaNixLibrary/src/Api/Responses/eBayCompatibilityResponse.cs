/*
 * Holds one compatibility search value: its id, site, vehicle type and property values.
 */
namespace DordaNix.Library.Api.Responses
{
    public class eBayCompatibilityResponse
    {
        public long CompatibilitySearchValueID { get; set; }
        public string SiteID { get; set; }
        public string CompatibleVehicleType { get; set; }

        public string[] PropertyValues { get; set; }
    }
}
