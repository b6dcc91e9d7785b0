/*
 * Three custom-field scopes, Products, Sales and Consignors, numbered 0 to 2.
 */
namespace DordaNix.Library.Types;

public enum CustomFieldTypeEnum
{
	Products,
	Sales,
	Consignors
}
