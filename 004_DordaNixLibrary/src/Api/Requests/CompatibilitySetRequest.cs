namespace DordaNix.Library.Api.Requests
{
    public class CompatibilitySetRequest
    {
        public string CompatibleVehicleType { get; set; }
        public bool IsTemplate { get; set; }
        public long ListingOrTemplateId { get; set; }
        public string Name { get; set; }
    }
}
