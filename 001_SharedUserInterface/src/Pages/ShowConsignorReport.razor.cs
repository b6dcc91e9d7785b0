/*
 * Blazor page that shows a consignor sales report for the SalesReportRequest passed in as a
 * parameter. On initialization it builds two column lists, one for line items and one for currency
 * totals, and then fetches the report. The user preference HideCommissionInConsignorReport is
 * applied to both lists, so commission figures can be left out. After a successful fetch, each
 * line item's sale date is converted from UTC to local time before display.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

[Route($"/{PageRoutes.ShowConsignorReport}")]
public partial class ShowConsignorReport : BasePage
{
    /// <summary>
    /// ViewReportAsync passes this on with the null-forgiving operator and never checks it, so a
    /// caller must supply it.
    /// </summary>
    [Parameter]
    public SalesReportRequest? Request { get; set; }
    private DordaNix.Library.DataAccess.Models.SalesReport? Report { get; set; }

    /// <summary>
    /// Both lists start empty, so anything that renders before initialization finishes sees no
    /// columns rather than null.
    /// </summary>
    List<ColumnProperty> SalesReportColumns = [];
    List<ColumnProperty> CurrencyWiseSalesReportColumns = [];
    public ShowConsignorReport() : base(true)
    {
        
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // Columns are built before the fetch, so they exist even when the report request fails.
        CreateSalesReportColumns();
        CreateCurrencyWiseSalesReportColumns();
        await ViewReportAsync();
    }

    private void CreateSalesReportColumns()
    {
        // The same preference that decides the commission columns below is handed to the shared
        // helper for the line-item columns.
        SalesReportColumns = UtilsType.CreateSalesReportColumns(UserPreferences.HideCommissionInConsignorReport);
    }

    private void CreateCurrencyWiseSalesReportColumns()
    {
        // The list is replaced rather than appended to, so calling this again does not duplicate
        // columns.
        CurrencyWiseSalesReportColumns = new List<ColumnProperty>();
        // Each entry pairs a model property name with its header text, and entries keep the order
        // in which they are added.
        var newProperty = new ColumnProperty
        {
            PropertyName = "Currency",
            ColumnTitle = "Currency"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);

        newProperty = new ColumnProperty
        {
            PropertyName = "Quantity",
            ColumnTitle = "Quantity"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        // The title can differ from the property, for example OrderSubTotal appears under the
        // header "Sale Amount".
        newProperty = new ColumnProperty
        {
            PropertyName = "OrderSubTotal",
            ColumnTitle = "Sale Amount"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_ShippingServiceCost",
            ColumnTitle = "Shipping Charged"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_SalesTaxAmount",
            ColumnTitle = "Taxes Charged"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_AdjustmentAmount",
            ColumnTitle = "Adjustments"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "TotalIn",
            ColumnTitle = "Total Receipts"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_TotaleBayFees",
            ColumnTitle = "eBay Fees"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_FinalValueFee",
            ColumnTitle = "Final Value Fee"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_PayPalFees",
            ColumnTitle = "PayPal Fee"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "ItemCost",
            ColumnTitle = "Item Cost"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_HandlingCostToSeller",
            ColumnTitle = "Spent on Handling"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "CMP_ShippingCostToSeller",
            ColumnTitle = "Spent on Shipping"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "TotalOut",
            ColumnTitle = "Total Expenses"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);
        
        newProperty = new ColumnProperty
        {
            PropertyName = "NetReceipt",
            ColumnTitle = "Net Receipt"
        };
        CurrencyWiseSalesReportColumns.Add(newProperty);

        // With the preference off the list ends with 17 columns; with it on, the two commission
        // columns are left out and 15 remain.
        if (!UserPreferences.HideCommissionInConsignorReport)
        {
            newProperty = new ColumnProperty
            {
                PropertyName = "ConsignorCommission",
                ColumnTitle = "Consignor Commission"
            };
            CurrencyWiseSalesReportColumns.Add(newProperty);

            newProperty = new ColumnProperty
            {
                PropertyName = "AmountPayableToConsignor",
                ColumnTitle = "Amount Payable to Consignor"
            };
            CurrencyWiseSalesReportColumns.Add(newProperty);
        }

    }
    private async Task ViewReportAsync()
    {
        // This message is cleared only at the end of a successful fetch.
        DisplayInfo("Fetching Consignor Report");
        var response = await ApiHelper.GetConsignorReport(Request!).ConfigureAwait(false);
        // On failure Report stays null, ClearMessage is skipped, and the message shown is whatever
        // ProcessResponse leaves.
        if (!ProcessResponse(response)) return;
        Report = JTokenToDotNetObject.Convert<DordaNix.Library.DataAccess.Models.SalesReport>(response);
        foreach (var line in Report.SalesReportLineItems)
        {
            // SpecifyKind labels the stored value as UTC without shifting it, and ToLocalTime then
            // converts it; for example, 12:00 stored becomes 14:00 on a machine at UTC+2.
            line.SaleDate = DateTime.SpecifyKind(line.SaleDate, DateTimeKind.Utc).ToLocalTime();
        }
        ClearMessage();
    }
}
