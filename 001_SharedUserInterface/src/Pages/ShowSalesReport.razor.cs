/*
 * Shows a sales report as a page: on start-up it fetches the report through the API helper,
 * converts the reply into a report object and orders its line items by sale date. The constructor
 * builds three fixed column lists (one per line item, one per region, one per currency), each
 * pairing a property name with a title and sometimes a data type. These lists and the fetched
 * Report are the state the page's markup works from. Picking a row and calling ShowDetails moves
 * to that item's detail page, keyed by its ItemId.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;
using System.Reflection;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Api.Requests;
using SharedUserInterface.Helpers;
using MudBlazor;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

[Route("/ShowSalesReport")]
public partial class ShowSalesReport : BasePage
{
	/// <summary>
	/// Passes true to BasePage and then fills every column list, so the lists exist before any
	/// parameter is set or any fetch starts; they never depend on Request.
	/// </summary>
	public ShowSalesReport() : base(true)
	{
		CreateSalesReportColumns();
		CreateRegionWiseSalesReportColumns();
		CreateCurrencyWiseSalesReportColumns();
		// Type.GetProperties with no flags returns the public properties of SalesReportLineItem,
		// read once per page instance and kept in a readonly field.
		props = typeof(SalesReportLineItem).GetProperties();
	}

	/// <summary>
	/// Sent as-is to the API helper when the page initialises; nullable, so a page opened without
	/// it still makes the call.
	/// </summary>
	[Parameter]
	public SalesReportRequest? Request { get; set; }
	/// <summary>
	/// The three column lists are separate, hand-built copies, so a change to a shared column (a
	/// title, say) must be made in each list that holds it.
	/// </summary>
	private List<ColumnProperty> SalesReportColumns;
	private List<ColumnProperty> RegionWiseSalesReportColumns;
	private List<ColumnProperty> CurrencyWiseSalesReportColumns;
	/// <summary>
	/// Stays null until ViewReportAsync succeeds, and remains null if the response is rejected, so
	/// anything reading it must allow for null.
	/// </summary>
	private DordaNix.Library.DataAccess.Models.SalesReport? Report { get; set; }
	readonly PropertyInfo[] props;
	/// <summary>
	/// ShowDetails reads this; null means no row is chosen and leads to an error message instead of
	/// navigation.
	/// </summary>
	private SalesReportLineItem? SelectedReportLineItem { get; set; }
	private MudTable<SalesReportLineItem>? table;

	/// <summary>
	/// The base class initialises first, then the report is fetched, so whatever BasePage sets up
	/// is ready before the API call.
	/// </summary>
	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();
		await ViewReportAsync();
	}

	/// <summary>
	/// Fetches, checks, converts and sorts the report, in that order; sorting is only reached once
	/// conversion has produced a Report.
	/// </summary>
	private async Task ViewReportAsync()
	{
		DisplayInfo("Fetching Sales Report");
		var response = await ApiHelper.GetSalesReport(Request);
		// On a rejected response the early return skips both the assignment and ClearMessage, so
		// Report keeps its previous value (null on first load).
		if (!ProcessResponse(response))
		{
			return;
		}
		Report = JTokenToDotNetObject.Convert<DordaNix.Library.DataAccess.Models.SalesReport>(response);
		// Sorts in place by SaleDate in ascending order, so an earlier sale sorts before a later
		// one; List.Sort is not stable, so items with equal sale dates may come out in any order.
		Report.SalesReportLineItems.Sort((x, y) => x.SaleDate.CompareTo(y.SaleDate));
		ClearMessage();
	}

	/// <summary>
	/// Builds the full per-line-item columns: seller fields, the sale date, the listing site and
	/// currency, then 16 quantity and money columns, then item, order, consignor and buyer fields,
	/// for 32 entries in the order added.
	/// </summary>
	private void CreateSalesReportColumns()
	{
		SalesReportColumns = new List<ColumnProperty>();
		// PropertyName is a plain string, so renaming a model property is not caught by the
		// compiler; the string here must be changed by hand to match.
		var co = new ColumnProperty
		{
			PropertyName = "SellerEmailAddress",
			ColumnTitle = "Seller Email"
		};		
		SalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "SellerUserId",
			ColumnTitle = "Seller eBay User Id",
		};
		SalesReportColumns.Add(co);
		
		// SaleDate is the only column in any of the three lists marked as DateTime.
		co = new ColumnProperty
		{
			PropertyName = "SaleDate",
			ColumnTitle = "Sale Date",
			DataType = DataTypeEnum.DateTime
		};		
		SalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "ListingSiteId",
			ColumnTitle = "Listing Site"
		};		
		SalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "Currency",
			ColumnTitle = "Currency"
		};		
		SalesReportColumns.Add(co);
		
		// Quantity is the only Number column; the money columns that follow are all Decimal.
		co = new ColumnProperty
		{
			PropertyName = "Quantity",
			ColumnTitle = "Quantity",
			DataType = DataTypeEnum.Number
		};
		SalesReportColumns.Add(co);
		
		// From here to AmountPayableToConsignor, the same 16 columns with the same titles and
		// types appear in all three lists.
		co = new ColumnProperty
		{
			PropertyName = "OrderSubTotal",
			ColumnTitle = "Sale Amount",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingServiceCost",
			ColumnTitle = "Shipping Charged",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_SalesTaxAmount",
			ColumnTitle = "Taxes Charged",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "CMP_AdjustmentAmount",
			ColumnTitle = "Adjustments",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "TotalIn",
			ColumnTitle = "Total Receipts",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
			
		co = new ColumnProperty
		{
			PropertyName = "CMP_TotaleBayFees",
			ColumnTitle = "eBay Fees",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_FinalValueFee",
			ColumnTitle = "Final Value Fee",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_PayPalFees",
			ColumnTitle = "PayPal Fee",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ItemCost",
			ColumnTitle = "Item Cost",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_HandlingCostToSeller",
			ColumnTitle = "Spent on Handling",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingCostToSeller",
			ColumnTitle = "Spent on Shipping",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "TotalOut",
			ColumnTitle = "Total Expenses",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "NetReceipt",
			ColumnTitle = "Net Receipt",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ConsignorCommission",
			ColumnTitle = "Consignor Commission",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "AmountPayableToConsignor",
			ColumnTitle = "Amount Payable to Consignor",
			DataType = DataTypeEnum.Decimal
		};
		SalesReportColumns.Add(co);					
		// Entries without a DataType, such as the text columns from here on, keep whatever default
		// ColumnProperty gives them.
		co = new ColumnProperty
		{
			PropertyName = "ItemTitle",
			ColumnTitle = "Title"
		};		
		SalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "SKU",
			ColumnTitle = "SKU"
		};
		SalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "OrderId",
			ColumnTitle = "Order Id"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "ItemId",
			ColumnTitle = "Item Id"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "TransactionId",
			ColumnTitle = "Transaction Id"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "ConsignorName",
			ColumnTitle = "Consignor"
		};
		SalesReportColumns.Add(co);

		// IsConsignorPaid is the only Boolean column.
		co = new ColumnProperty
		{
			PropertyName = "IsConsignorPaid",
			ColumnTitle = "Is Consignor Paid?",
			DataType = DataTypeEnum.Boolean
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "Name",
			ColumnTitle = "Buyer's Name"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "BuyerEmailAddress",
			ColumnTitle = "Buyer's Email"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "Phone",
			ColumnTitle = "Buyer's Phone"
		};
		SalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "BuyerAddress",
			ColumnTitle = "Buyer's Address"
		};
		SalesReportColumns.Add(co);

	}
	/// <summary>
	/// Builds the region columns: the buyer's state and country, a currency column, then the same
	/// 16 quantity and money columns as the main list, for 19 entries. There are no per-item or
	/// buyer-contact fields.
	/// </summary>
	private void CreateRegionWiseSalesReportColumns()
	{
		RegionWiseSalesReportColumns = new List<ColumnProperty>();

		var co = new ColumnProperty
		{
			PropertyName = "StateOrProvince",
			ColumnTitle = "Buyer's State"
		};
		RegionWiseSalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CountryName",
			ColumnTitle = "Buyer's Country"
		};
		RegionWiseSalesReportColumns.Add(co);		
		
		// The property name here is spelled in lower case, unlike the Currency entries in the
		// other two lists, and is used as written.
		co = new ColumnProperty
		{
			PropertyName = "currency",
			ColumnTitle = "Currency"
		};		
		RegionWiseSalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "Quantity",
			ColumnTitle = "Quantity",
			DataType = DataTypeEnum.Number
		};
		RegionWiseSalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "OrderSubTotal",
			ColumnTitle = "Sale Amount",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingServiceCost",
			ColumnTitle = "Shipping Charged",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_SalesTaxAmount",
			ColumnTitle = "Taxes Charged",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "CMP_AdjustmentAmount",
			ColumnTitle = "Adjustments",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "TotalIn",
			ColumnTitle = "Total Receipts",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
			
		co = new ColumnProperty
		{
			PropertyName = "CMP_TotaleBayFees",
			ColumnTitle = "eBay Fees",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_FinalValueFee",
			ColumnTitle = "Final Value Fee",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_PayPalFees",
			ColumnTitle = "PayPal Fee",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ItemCost",
			ColumnTitle = "Item Cost",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_HandlingCostToSeller",
			ColumnTitle = "Spent on Handling",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingCostToSeller",
			ColumnTitle = "Spent on Shipping",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "TotalOut",
			ColumnTitle = "Total Expenses",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "NetReceipt",
			ColumnTitle = "Net Receipt",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ConsignorCommission",
			ColumnTitle = "Consignor Commission",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "AmountPayableToConsignor",
			ColumnTitle = "Amount Payable to Consignor",
			DataType = DataTypeEnum.Decimal
		};
		RegionWiseSalesReportColumns.Add(co);					
	}
	
	/// <summary>
	/// Builds the currency columns: the currency alone, followed by the shared 16 quantity and
	/// money columns, for 17 entries.
	/// </summary>
	private void CreateCurrencyWiseSalesReportColumns()
	{
		CurrencyWiseSalesReportColumns = new List<ColumnProperty>();

		var co = new ColumnProperty
		{
			PropertyName = "Currency",
			ColumnTitle = "Currency"
		};		
		CurrencyWiseSalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "Quantity",
			ColumnTitle = "Quantity",
			DataType = DataTypeEnum.Number
		};
		CurrencyWiseSalesReportColumns.Add(co);
		
		co = new ColumnProperty
		{
			PropertyName = "OrderSubTotal",
			ColumnTitle = "Sale Amount",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingServiceCost",
			ColumnTitle = "Shipping Charged",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);

		co = new ColumnProperty
		{
			PropertyName = "CMP_SalesTaxAmount",
			ColumnTitle = "Taxes Charged",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "CMP_AdjustmentAmount",
			ColumnTitle = "Adjustments",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
					
		co = new ColumnProperty
		{
			PropertyName = "TotalIn",
			ColumnTitle = "Total Receipts",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
			
		co = new ColumnProperty
		{
			PropertyName = "CMP_TotaleBayFees",
			ColumnTitle = "eBay Fees",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_FinalValueFee",
			ColumnTitle = "Final Value Fee",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_PayPalFees",
			ColumnTitle = "PayPal Fee",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ItemCost",
			ColumnTitle = "Item Cost",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_HandlingCostToSeller",
			ColumnTitle = "Spent on Handling",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "CMP_ShippingCostToSeller",
			ColumnTitle = "Spent on Shipping",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "TotalOut",
			ColumnTitle = "Total Expenses",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "NetReceipt",
			ColumnTitle = "Net Receipt",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "ConsignorCommission",
			ColumnTitle = "Consignor Commission",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);
		co = new ColumnProperty
		{
			PropertyName = "AmountPayableToConsignor",
			ColumnTitle = "Amount Payable to Consignor",
			DataType = DataTypeEnum.Decimal
		};
		CurrencyWiseSalesReportColumns.Add(co);					
	}

	/// <summary>
	/// Moves to the detail page for the chosen line item, or shows an error and stays on this page
	/// when no row is selected.
	/// </summary>
	private void ShowDetails()
	{
		if (SelectedReportLineItem == null)
		{
			DisplayError("Please select one row");
			return;
		}
		// The item's ItemId is appended to the route text by string concatenation; a null ItemId
		// would be treated as empty, leaving the bare "/SalesReportDetails/" path.
		NavigationManager.NavigateTo("/SalesReportDetails/" + SelectedReportLineItem.ItemId);			
	}
		
}
