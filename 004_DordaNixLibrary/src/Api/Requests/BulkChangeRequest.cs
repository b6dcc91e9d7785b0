using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class BulkChangeRequest
    {
        public List<BulkEditField> BulkEditFields { get; set; }
        public List<long> IdsToEdit { get; set; }
        public bool IsTemplate { get; set; }
        public bool ProcessAllEligible { get; set; }
        public bool ProcessEndedListings { get; set; }
        public string Query { get; set; }
    }
}
