/*
 * Two billing methods: by number of active listings (0) or by subscription level (1).
 */
namespace DordaNix.Library.Types;

public enum BillingMethodEnum
{
	BasedOnNumberOfActiveListings,
	BasedOnSubscriptionLevel
}
