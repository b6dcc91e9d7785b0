/*
 * Immutable message pairing a listing id with its newly chosen site string.
 */
namespace SharedUserInterface.Messages;
public class SiteChangedMessage(long listingId, string site)
{
	public long ListingId {get;} = listingId;
	public string Site {get;} = site;
}
