/*
 * Immutable message carrying a listing id, a category id and whether that category is the primary
 * one.
 */
namespace SharedUserInterface.Messages;
public class CategoryChangedMessage(long listingId, string categoryId, bool isPrimary)
{
	public long ListingId {get;} = listingId;
	public string CategoryId {get;} = categoryId;
	public bool IsPrimary {get;} = isPrimary;
}
