/*
 * Says whether the buyer or the seller pays return shipping cost.
 */
namespace DordaNix.Library.DataAccess.Models;

public enum ReturnShippingCostPayerEnum
{
	BUYER,
	SELLER
}
