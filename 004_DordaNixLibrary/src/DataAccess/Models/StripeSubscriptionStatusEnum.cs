/*
 * Four lower-case subscription states, with canceled first at value 0.
 */
namespace DordaNix.Library.DataAccess.Models;

public enum StripeSubscriptionStatusEnum
{
	canceled,
	active,
	trialing,
	incomplete
}
