/*
 * Holds up to ten sets of compatibility property values, one array per numbered slot; none are
 * initialised, so any unset slot stays null.
 */
namespace DordaNix.Library.Api.Responses
{
    public class eBayCompatibilitySearchValueResponse
    {
        public string[] PropertyValues1 { get; set; }
        public string[] PropertyValues2 { get; set; }
        public string[] PropertyValues3 { get; set; }
        public string[] PropertyValues4 { get; set; }
        public string[] PropertyValues5 { get; set; }
        public string[] PropertyValues6 { get; set; }
        public string[] PropertyValues7 { get; set; }
        public string[] PropertyValues8 { get; set; }
        public string[] PropertyValues9 { get; set; }
        public string[] PropertyValues10 { get; set; }
    }
}
