/*
 * Six content-type codes, numbered 0 to 5 in declared order.
 */
namespace DordaNix.Library.Types;

public enum ContentTypeEnum
{
	PR,
	LT,
	LI,
	SL,
	AMZNSL,
	SHOPIFYLI
}
