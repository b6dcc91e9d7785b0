/*
 * Message carrying a session URL set by the constructor, plus a settable Hide flag that starts
 * false.
 */
namespace DordaNix.Library.Messages;

public class ShowCreateStripeSubscriptionMessage
{
    public string StripeSessionUrl { get; set; }
    public bool Hide { get; set; }

    public ShowCreateStripeSubscriptionMessage(string stripeSessionUrl)
    {
        StripeSessionUrl = stripeSessionUrl;
    }
}
