/*
 * Four weight-unit members, g through lb, numbered 0 to 3 as declared.
 */
namespace DordaNix.Library.DataAccess.Models.Shared;

public enum WeightUnitEnum
{
	g,
	kg,
	oz,
	lb
}
