/*
 * Holds a user's subscription details; IsCancelled is derived from Status alone.
 */
namespace SharedUserInterface.Models;
public class SubscriptionModel
{
	public string? Level { get; set; }
	public string? Status { get; set; }

	public DateTime? DateSubscribed { get; set; }

	public DateTime? DateCancelled { get; set; }

	public decimal? Amount { get; set; }
	public string? Frequency { get; set; }
	public string? Id { get; set; }
	public DateTime? TrialEndAt { get; set; }

	public bool IsCancelled
	{
		// Exact, case-sensitive match: "Cancelled", "Suspended" or "canceled" count as cancelled,
		// while "cancelled" or a null Status do not.
		get { return Status == "Cancelled" || Status == "Suspended" || Status == "canceled"; }
	}
}
