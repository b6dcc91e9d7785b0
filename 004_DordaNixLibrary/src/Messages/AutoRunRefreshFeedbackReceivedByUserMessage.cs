/*
 * Pure subclass of the enable-or-disable base; construct with ids and flag, or empty and set the
 * properties afterwards.
 */
namespace DordaNix.Library.Messages;

public class AutoRunRefreshFeedbackReceivedByUserMessage : SupportsEnableDisableMessage
{
    public AutoRunRefreshFeedbackReceivedByUserMessage()
    {
    }

    public AutoRunRefreshFeedbackReceivedByUserMessage(string customerId, string eBayUserId, bool toDisable) : base(customerId, eBayUserId, toDisable)
    {
    }
}
