/*
 * Carries a disable flag together with the account and customer IDs it targets.
 */
namespace DordaNix.Library.Messages;

public interface ISupportsEnableDisable
{
	bool ToDisable { get; set; }

	string eBayUserId { get; set; }

	string CustomerId { get; set; }
}
