/*
 * Holds one message within a dispute. MessageId is a non-nullable int, so an unset id reads as 0.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class DisputeMessage : BaseModel
    {
        #region Properties
        public string? SiteId { get; set; }
        public string? DisputeId { get; set; }
        public int MessageId { get; set; }
        public string? MessageSource { get; set; }

        public DateTime? MessageCreationTime { get; set; }

        public string? MessageText { get; set; }
        #endregion Properties
    }
}
