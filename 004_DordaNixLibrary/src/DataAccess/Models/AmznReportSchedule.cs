/*
 * Holds one report schedule for a seller and marketplace. ScheduledDate is not nullable, so an
 * unset value is DateTime.MinValue rather than null.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznReportSchedule : BaseModel
    {
        #region Properties
        public string? MarketplaceId { get; set; }
        public string? SellerId { get; set; }
        public string? ReportType { get; set; }
        public string? Schedule { get; set; }
        public DateTime ScheduledDate { get; set; }
        #endregion Properties
    }
}
