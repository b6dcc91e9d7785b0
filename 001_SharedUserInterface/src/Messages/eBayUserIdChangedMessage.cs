/*
 * Immutable message pairing a listing id with the eBay user id now set for it.
 */
namespace SharedUserInterface.Messages;
public class eBayUserIdChangedMessage(long listingId, string eBayUserId)
{
	public long ListingId {get;} = listingId;
	public string eBayUserId {get;} = eBayUserId;
}
