/*
 * Enable-or-disable message whose customer id, account id and disable flag all live in the base
 * class; the empty constructor keeps its defaults.
 */
namespace DordaNix.Library.Messages;

public class AutoRunImportBestOffersForUserMessage : SupportsEnableDisableMessage
{
    public AutoRunImportBestOffersForUserMessage()
    {
    }

    public AutoRunImportBestOffersForUserMessage(string customerId, string eBayUserId, bool toDisable) : base(customerId, eBayUserId, toDisable)
    {
    }
}
