/*
 * Thin subclass: all state sits in the base class, and the parameterless constructor keeps empty
 * ids and false.
 */
namespace DordaNix.Library.Messages;

public class AutoRunImportOrdersForUserMessage : SupportsEnableDisableMessage
{
    public AutoRunImportOrdersForUserMessage()
    {
    }

    public AutoRunImportOrdersForUserMessage(string customerId, string eBayUserId, bool toDisable) : base(customerId, eBayUserId, toDisable)
    {
    }
}
