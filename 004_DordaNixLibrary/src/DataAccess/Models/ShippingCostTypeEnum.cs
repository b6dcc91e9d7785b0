/*
 * Three shipping-cost kinds, CALCULATED, FLAT_RATE and NOT_SPECIFIED, numbered 0 to 2.
 */
namespace DordaNix.Library.DataAccess.Models;

public enum ShippingCostTypeEnum
{
	CALCULATED,
	FLAT_RATE,
	NOT_SPECIFIED
}
