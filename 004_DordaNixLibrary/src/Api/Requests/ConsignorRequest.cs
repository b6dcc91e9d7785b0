using DordaNix.Library.DataAccess;

namespace DordaNix.Library.Api.Requests
{
    public class ConsignorRequest
    {
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string ConsignorName { get; set; }
        public string Country { get; set; }
        public List<NameAndValue> CustomFields { get; set; }
        public string Email01 { get; set; }
        public string Email02 { get; set; }
        public string Notes { get; set; }
        public string State { get; set; }
        public string Tel01 { get; set; }
        public string Tel02 { get; set; }
        public string WebPage { get; set; }
        public string ZipCode { get; set; }
    }
}
