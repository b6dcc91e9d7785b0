/*
 * Holds one dispute with its site, user, other party, the item and transaction it concerns, its
 * reason and state, and its creation and modification times.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class Dispute : BaseModel
    {
        #region Properties
        public string? SiteId { get; set; }
        public string? DisputeId { get; set; }
        public string? eBayUserId { get; set; }

        public string? DisputeRecordType { get; set; }
        public string? DisputeState { get; set; }
        public string? DisputeStatus { get; set; }

        public string? OtherPartyRole { get; set; }
        public string? OtherPartyName { get; set; }

        public string? OrderLineItemId { get; set; }
        public string? ItemId { get; set; }
        public string? TransactionId { get; set; }

        public string? DisputeReason { get; set; }
        public string? DisputeExplanation { get; set; }
        public string? DisputeCreditEligibility { get; set; }

        public DateTime? DisputeCreatedTime { get; set; }
        public DateTime? DisputeModifiedTime { get; set; }

        /// <summary>
        /// Resolution types are held as one string, not a list, so any splitting is left to
        /// callers.
        /// </summary>
        public string? DisputeResolutionTypes { get; set; }
        #endregion Properties
    }
}
