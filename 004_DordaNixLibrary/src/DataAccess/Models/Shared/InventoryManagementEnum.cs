/*
 * Two inventory-management choices: shopify is 0 and none is 1.
 */
namespace DordaNix.Library.DataAccess.Models.Shared;

public enum InventoryManagementEnum
{
	shopify,
	none
}
