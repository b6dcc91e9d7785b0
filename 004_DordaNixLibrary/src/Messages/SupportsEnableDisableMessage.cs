/*
 * Abstract base for enable-or-disable messages, holding a customer id, an account id and a disable
 * flag, all settable after construction.
 */
namespace DordaNix.Library.Messages;

public abstract class SupportsEnableDisableMessage : ISupportsEnableDisable
{
    public string CustomerId { get; set; } = string.Empty;

    public string eBayUserId { get; set; } = string.Empty;

    /// <summary>
    /// Leaves both ids as empty strings and ToDisable false, for callers that set properties
    /// afterwards.
    /// </summary>
    public SupportsEnableDisableMessage() 
    {
    }

    public SupportsEnableDisableMessage(string customerId, string eBayUserId, bool toDisable)
    {
        CustomerId = customerId;
        this.eBayUserId = eBayUserId;
        ToDisable = toDisable;
    }

    public bool ToDisable { get; set; }
}
