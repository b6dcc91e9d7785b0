using DordaNix.Library.DataAccess;

namespace DordaNix.Library.Api.Requests
{
    public class CompatibilityRequest
    {
        public long CompatibilityID { get; set; }
        public string CompatibilityNotes { get; set; }
        public List<NameAndValue> CompatibilityValues { get; set; }
        public bool IsTemplate { get; set; }
    }
}
