/*
 * Holds one stored count for each count id and site, with the time it was last updated.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class DashboardCount : BaseModel
    {
        #region Properties        
        public string? CountId { get; set; }
        public string? SiteId { get; set; }
        public long Count { get; set; }
        public DateTime LastUpdatedOn { get; set; }
        #endregion Properties
    }
}
