/*
 * Has one member, name, which gets the implicit value 0.
 */
namespace DordaNix.Library.DataAccess.Models.Shared;

public enum AddressPropertyName
{
	name
}
