/*
 * Links a listing or template to a job and a file reference, and tracks submissions through an
 * attempt counter, the nullable time of the last attempt and the last error text.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingInJob : BaseModel
    {
        public long RecId { get; set; }
        public long ListingId { get; set; }
        public bool IsTemplate { get; set; }
        public string JobType { get; set; }
        public long JobId { get; set; }
        public long FileReferenceId { get; set; }
        public DateTime DateCreated { get; set; }
        public int NbrOfSubmissionAttempted { get; set; }
        public DateTime? LastSubmissionAttemptedAt { get; set; }
        public string SubmissionError { get; set; }
    }
}
