/*
 * Ties a listing to an auto-list rule and tracks its runs: the last listing created successfully
 * and when, the last run date and the last submission error.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingWithAutoListRule : BaseModel
    {
        public long ListingId { get; set; }
        public long RuleId { get; set; }
        public long? LastSuccessfulListingIDCreated { get; set; }
        public DateTime? LastSuccessfulListingIDCreatedOn { get; set; }
        public DateTime? LastDateOfExecution { get; set; }
        public string LastSubmissionError { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
