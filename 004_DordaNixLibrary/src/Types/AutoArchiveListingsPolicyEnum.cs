/*
 * Four archive-matching choices; Title is 0 and None is last at 3.
 */
namespace DordaNix.Library.Types;

public enum AutoArchiveListingsPolicyEnum
{
	Title,
	SKU,
	TitleAndSKU,
	None
}
