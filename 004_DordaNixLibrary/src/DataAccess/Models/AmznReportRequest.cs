/*
 * Holds one report request with its identifiers, requested date range and processing status. Every
 * timestamp is nullable, so a row can lack its submission, start or completion time.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznReportRequest : BaseModel
    {
        #region Properties
        public string? MarketplaceId { get; set; }
        public string? SellerId { get; set; }
        public string? ReportRequestId { get; set; }
        public string? ReportType { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Scheduled { get; set; }
        public DateTime? SubmittedDate { get; set; }
        public string? ReportProcessingStatus { get; set; }
        public string? GeneratedReportId { get; set; }
        public DateTime? StartedProcessingDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        #endregion Properties
    }
}
