/*
 * Two shipping-option scopes: DOMESTIC is 0 and INTERNATIONAL is 1.
 */
namespace DordaNix.Library.DataAccess.Models;

public enum ShippingOptionTypeEnum
{
	DOMESTIC,
	INTERNATIONAL
}
