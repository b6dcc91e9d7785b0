/*
 * Holds dispute counts for one user on one site, split by who must respond, by closed state, by
 * credit eligibility and by reason. Every count is a plain int that starts at 0.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class DisputeSummary : BaseModel
    {
        #region Properties
        public string? SiteId { get; set; }
        public string? eBayUserId { get; set; }

        public int AllInvolvedDisputesCount { get; set; }
        public int DisputesAwaitingMyResponseCount { get; set; }
        public int DisputesAwaitingOtherPartyResponseCount { get; set; }
        public int AllInvolvedClosedDisputesCount { get; set; }

        public int EligibleForCreditCount { get; set; }
        public int UnpaidItemDisputesCount { get; set; }
        public int ItemNotReceivedDisputesCount { get; set; }
        #endregion Properties
    }
}
