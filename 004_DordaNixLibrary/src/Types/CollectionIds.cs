/*
 * One collection identifier, CustomerData, with value 0.
 */
namespace DordaNix.Library.Types;

public enum CollectionIds
{
	CustomerData
}
