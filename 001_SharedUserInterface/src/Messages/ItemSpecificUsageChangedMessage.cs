/*
 * Immutable message reporting, for one listing, whether the entry named by IsName is now used as
 * an item specific.
 */
namespace SharedUserInterface.Messages;
public class ItemSpecificUsageChangedMessage(long listingId, string isName, bool isUsedAsItemSpecific)
{
	public long ListingId {get;} = listingId;
	public string IsName {get;} = isName;
	public bool IsUsedAsItemSpecific {get;} = isUsedAsItemSpecific;
}
