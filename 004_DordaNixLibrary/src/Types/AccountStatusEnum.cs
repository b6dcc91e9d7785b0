/*
 * Six account states; Active is 0, so it is also the default for an unset field.
 */
namespace DordaNix.Library.Types;

public enum AccountStatusEnum
{
	Active,
	PaymentDue,
	PaymentIsOverdue,
	Disabled,
	FakeRegistration,
	UnsubscribedFromEmails
}
