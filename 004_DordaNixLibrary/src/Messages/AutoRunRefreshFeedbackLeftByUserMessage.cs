/*
 * Adds nothing to the base class; the parameterless constructor leaves both ids empty and
 * ToDisable false for later assignment.
 */
namespace DordaNix.Library.Messages;

public class AutoRunRefreshFeedbackLeftByUserMessage : SupportsEnableDisableMessage
{
    public AutoRunRefreshFeedbackLeftByUserMessage()
    {
    }

    public AutoRunRefreshFeedbackLeftByUserMessage(string customerId, string eBayUserId, bool toDisable) : base(customerId, eBayUserId, toDisable)
    {
    }
}
