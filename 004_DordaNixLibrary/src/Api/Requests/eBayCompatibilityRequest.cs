namespace DordaNix.Library.Api.Requests
{
    public class eBayCompatibilityRequest
    {
        public string CompatibleVehicleType { get; set; }
        public string[] PropertyValues1 { get; set; }
        public string[] PropertyValues10 { get; set; }
        public string[] PropertyValues2 { get; set; }
        public string[] PropertyValues3 { get; set; }
        public string[] PropertyValues4 { get; set; }
        public string[] PropertyValues5 { get; set; }
        public string[] PropertyValues6 { get; set; }
        public string[] PropertyValues7 { get; set; }
        public string[] PropertyValues8 { get; set; }
        public string[] PropertyValues9 { get; set; }
        public string SiteId { get; set; }
    }
}
