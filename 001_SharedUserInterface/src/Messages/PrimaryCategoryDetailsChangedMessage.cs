/*
 * Immutable message that carries only the id of the listing concerned.
 */
namespace SharedUserInterface.Messages;
public class PrimaryCategoryDetailsChangedMessage(long listingId)
{
	public long ListingId {get;} = listingId;
}
