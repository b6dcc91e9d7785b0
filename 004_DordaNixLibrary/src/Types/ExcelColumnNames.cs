/*
 * Gathers spreadsheet header names the library recognises: lists of accepted spellings for eBay
 * item id, listing id, listing status and SKU columns, the first three with a membership check,
 * plus prefix constants for item specific, condition descriptor, custom field, variation and
 * compatibility columns, and fixed shipping cost headers.
 */
using System.Collections.Generic;

namespace DordaNix.Library.Types
{
	public static class ExcelColumnNames
	{
		/// <summary>
		/// Two accepted spellings for the row-type header, with and without a space.
		/// </summary>
		public static readonly string[] ColumnNameRowTypes = ["RowType", "Row Type"];

		// *** eBayId ***
		public const string eBayId = "eBayId";

		/// <summary>
		/// Readonly only fixes the field; the list's contents can still be added to or removed at
		/// runtime.
		/// </summary>
		public static readonly List<string> ValideBayIdColumnNames = [
			eBayId,
			"eBay Id",
			"eBayItemId",
			"eBay Item Id"
			];

		/// <summary>
		/// Matching is exact and case-sensitive through List.Contains, so "ebayid" or a trailing
		/// space gives false, and a null argument also gives false.
		/// </summary>
		public static bool IseBayItemIdColumnName(string columnNameToCheck)
		{
			return ValideBayIdColumnNames.Contains(columnNameToCheck);
		}
		// *** END eBayId ***

		// *** ListingId ***
		public const string ColumnNamePicture = "Picture";

		public static readonly List<string> ValidListingIdColumnNames = ["ListingId", "Listing Id"];

		public static bool IsListingIdColumnName(string columnNameToCheck)
		{
			return ValidListingIdColumnNames.Contains(columnNameToCheck);
		}
		// *** END ListingId ***

		// *** Listing Status ***
		public static readonly List<string> ValidListingStatusColumnNames = ["Listing Status"];

		public static bool IsListingStatusColumnName(string columnNameToCheck)
		{
			return ValidListingStatusColumnNames.Contains(columnNameToCheck);
		}
		// *** END Listing Status ***

		public const string ItemSpecificColon = "IS:";
		public const string ConditionDescriptorColon = "CD:";
		public const string CustomFieldColon = "CF:";
		/// <summary>
		/// Constants starting with "V:" name variation columns, and those starting with "CP:" name
		/// compatibility columns.
		/// </summary>
		public const string ColumnNameVariationName = "V:Name";
		public const string ColumnNamePictureVariationName = "V:PictureVariationName";
		public const string ColumnNameVariationSku = "V:SKU";
		public const string ColumnNameVariationUpdatedSku = "V:UpdatedSKU";
		public const string ColumnNameVariationPrice = "V:Price";
		public const string ColumnNameVariationQuantity = "V:Quantity";
		public const string ColumnNameVariationUpc = "V:UPC";
		public const string ColumnNameVariationIsbn = "V:ISBN";
		public const string ColumnNameVariationEan = "V:EAN";
		public const string ColumnNameVariationOriginalRetailPrice = "V:OriginalRetailPrice";
		public const string ColumnNameVariationMpn = "V:MPN";
		public const string ColumnNameVariationPicture = "V:Picture";
		public const string ColumnNameCompatibilityName = "CP:Name";
		public const string ColumnNameCompatibilityNotes = "CP:Notes";

		public const string ColumnNameItemSpecifics = "Item Specifics";

		/// <summary>
		/// Exact header texts for the cost columns of the first domestic and international shipping
		/// service.
		/// </summary>
		public const string COL_NM_DOMESTIC_SHIPPING_SERVICE_1_COST = "Domestic Shipping Service1 Cost";
		public const string COL_NM_DOMESTIC_SHIPPING_SERVICE_1_ADDL_COST = "Domestic Shipping Service1 Additional Cost";
		public const string COL_NM_DOMESTIC_SHIPPING_SERVICE_1_SURCHARGE = "Domestic Shipping Service1 Surcharge";
		public const string COL_NM_INTL_SHIPPING_SERVICE_1_COST = "International Shipping Service1 Cost";
		public const string COL_NM_INTL_SHIPPING_SERVICE_1_ADDL_COST = "International Shipping Service1 Additional Cost";

		// sku
		public static readonly List<string> ValidSkuColumnNames = ["Sku"];
	}
}
