/*
 * Builds the plan choices for a subscription picker as text/value pairs. Get returns one of two
 * fixed lists depending on forDesktop; each entry ties a price text to a SubscriptionLevelEnum
 * member name, so the same level carries a different price text in each list. Both lists have
 * fifteen entries, but the desktop list includes Enterprise125 and not Enterprise400, while the
 * other list has the reverse.
 */
using DordaNix.Library.Types;

namespace SharedUserInterface.Models
{
	public static class SubscriptionList
	{
		/// <summary>
		/// Returns a new list on every call, so callers may modify it; the empty list created first
		/// is always replaced by one of the two branches.
		/// </summary>
		public static List<SelectSubscription> Get(bool forDesktop)
		{
			List<SelectSubscription> subscriptions = new List<SelectSubscription>();

			// The flag alone chooses the list; there is no other case and no fallback.
			if (forDesktop)
			{
				subscriptions = new()
				{
					new()
					{
						// Text is what the user reads; Value is the enum member name, here
						// "Beginner", which identifies the chosen level.
						Text = "Beginner : $15/every 3 months",
						Value = $"{SubscriptionLevelEnum.Beginner}"
					},
					new()
					{
						Text = "Bronze : $10/month",
						Value = $"{SubscriptionLevelEnum.Bronze}"
					},

					new()
					{
						Text = "Silver : $25/month",
						Value = $"{SubscriptionLevelEnum.Silver}"
					},
					new()
					{
						Text = "Gold : $50/month",
						Value = $"{SubscriptionLevelEnum.Gold}"
					},
					new()
					{
						Text = "Platinum : $75/month",
						Value = $"{SubscriptionLevelEnum.Platinum}"
					},
					new()
					{
						Text = "Diamond : $100/month",
						Value = $"{SubscriptionLevelEnum.Diamond}"
					},
					new()
					{
						Text = "Enterprise : $125/month",
						Value = $"{SubscriptionLevelEnum.Enterprise125}"
					},
					new()
					{
						Text = "Enterprise : $150/month",
						Value = $"{SubscriptionLevelEnum.Enterprise150}"
					},
					new()
					{
						Text = "Enterprise : $200/month",
						Value = $"{SubscriptionLevelEnum.Enterprise200}"
					},
					new()
					{
						Text = "Enterprise : $250/month",
						Value = $"{SubscriptionLevelEnum.Enterprise250}"
					},
					new()
					{
						Text = "Enterprise : $300/month",
						Value = $"{SubscriptionLevelEnum.Enterprise300}"
					},
					new()
					{
						Text = "Enterprise : $500/month",
						Value = $"{SubscriptionLevelEnum.Enterprise500}"
					},
					new()
					{
						Text = "Enterprise : $1000/month",
						Value = $"{SubscriptionLevelEnum.Enterprise1000}"
					},
					new()
					{
						Text = "Enterprise : $1500/month",
						Value = $"{SubscriptionLevelEnum.Enterprise1500}"
					},
					new()
					{
						Text = "Enterprise : $2000/month",
						Value = $"{SubscriptionLevelEnum.Enterprise2000}"
					}
				};
			}
			else
			{
				// Non-desktop list: Beginner through Diamond cost more here (Bronze is $25 instead
				// of $10), while each Enterprise price matches the number in its enum name in both
				// lists.
				subscriptions = new()
				{
					new()
					{
						// Beginner is billed every three months, unlike the monthly plans that
						// follow.
						Text = "Beginner : $30/every 3 months",
						Value = $"{SubscriptionLevelEnum.Beginner}"
					},

					new()
					{
						Text = "Bronze : $25/month",
						Value = $"{SubscriptionLevelEnum.Bronze}"
					},

					new()
					{
						Text = "Silver : $50/month",
						Value = $"{SubscriptionLevelEnum.Silver}"
					},
					new()
					{
						Text = "Gold : $75/month",
						Value = $"{SubscriptionLevelEnum.Gold}"
					},
					new()
					{
						Text = "Platinum : $100/month",
						Value = $"{SubscriptionLevelEnum.Platinum}"
					},
					new()
					{
						Text = "Diamond : $125/month",
						Value = $"{SubscriptionLevelEnum.Diamond}"
					},
					new()
					{
						Text = "Enterprise : $150/month",
						Value = $"{SubscriptionLevelEnum.Enterprise150}"
					},
					new()
					{
						Text = "Enterprise : $200/month",
						Value = $"{SubscriptionLevelEnum.Enterprise200}"
					},
					new()
					{
						Text = "Enterprise : $250/month",
						Value = $"{SubscriptionLevelEnum.Enterprise250}"
					},
					new()
					{
						Text = "Enterprise : $300/month",
						Value = $"{SubscriptionLevelEnum.Enterprise300}"
					},
					new()
					{
						Text = "Enterprise : $400/month",
						Value = $"{SubscriptionLevelEnum.Enterprise400}"
					},
					new()
					{
						Text = "Enterprise : $500/month",
						Value = $"{SubscriptionLevelEnum.Enterprise500}"
					},
					new()
					{
						Text = "Enterprise : $1000/month",
						Value = $"{SubscriptionLevelEnum.Enterprise1000}"
					},
					new()
					{
						Text = "Enterprise : $1500/month",
						Value = $"{SubscriptionLevelEnum.Enterprise1500}"
					},
					new()
					{
						Text = "Enterprise : $2000/month",
						Value = $"{SubscriptionLevelEnum.Enterprise2000}"
					}
				};
			}

			return subscriptions;
		}
	}

	/// <summary>
	/// One plan in the list: Text is shown, Value (the SubscriptionLevelEnum name) is selected.
	/// </summary>
	public class SelectSubscription
	{
		/// <summary>
		/// Both default to empty strings rather than null.
		/// </summary>
		public string Text { get; set; } = string.Empty;
		public string Value { get; set; } = string.Empty;
	}
}
