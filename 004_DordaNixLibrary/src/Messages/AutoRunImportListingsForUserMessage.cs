/*
 * Adds no members; ids and the disable flag come from the base class, which the empty constructor
 * leaves at defaults.
 */
namespace DordaNix.Library.Messages;

public class AutoRunImportListingsForUserMessage : SupportsEnableDisableMessage
{
    public AutoRunImportListingsForUserMessage()
    {
    }

    public AutoRunImportListingsForUserMessage(string customerId, string eBayUserId, bool toDisable) : base(customerId, eBayUserId, toDisable)
    {
    }
}
