/*
 * Loads and shows a sales tax report for a SalesReportRequest, which arrives either as a component
 * parameter or once through browser storage. The constructor builds two column lists, one for
 * per-sale line items and one for per-currency totals, by pairing model property names with column
 * titles. On initialization the request is resolved, then ViewReportAsync calls the API and stops
 * if ProcessResponse rejects the reply. On success it converts the reply into Report and shifts
 * each line item's date to local time. An info message shows while fetching and is cleared only on
 * success.
 */
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

[Route("/ShowSalesTaxReport")]
public partial class ShowSalesTaxReport : BasePage
{
    /// <summary>
    /// Passed by SalesTaxReport's View Report, as ShowSalesReport's; without it, read back from
    /// browser storage under the "SalesReportRequest" key.
    /// </summary>
    [Parameter] public SalesReportRequest Request { get; set; }
    /// <summary>
    /// Null until a fetch succeeds.
    /// </summary>
    private DordaNix.Library.DataAccess.Models.SalesTaxReport Report { get; set; }
    private List<ColumnProperty> SalesTaxReportColumns = new();
    private List<ColumnProperty> CurrencyWiseSalesTaxReportColumns = new();

    public ShowSalesTaxReport() : base(true)
    {
        // Both lists exist before any lifecycle method runs, so they do not depend on the request.
        CreateSalesTaxReportColumns();
        CreateCurrencyWiseSalesTaxReportColumns();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync()
            .ConfigureAwait(false);

        // A passed parameter takes priority, and storage is then neither read nor cleared.
        if (Request != null)
        {
            await ViewReportAsync();
            return;
        }

        // Without the parameter the request comes only through storage, so a direct visit or a
        // reload finds nothing here.
        string? requestData = await Storage.GetItemAsync("SalesReportRequest");

        if (requestData == null)
        {
            DisplayError("This page cannot be refreshed");
            return;
        }

        // The key is removed right after reading, so a stored request is used once and a later
        // reload reaches the error above.
        await Storage.RemoveItemAsync("SalesReportRequest");
        Request = JsonConvert.DeserializeObject<SalesReportRequest>(requestData)!;

        await ViewReportAsync();
    }

    private void CreateSalesTaxReportColumns()
    {
        // The list is reassigned rather than appended to, so a second call rebuilds it instead of
        // doubling the columns.
        SalesTaxReportColumns = new List<ColumnProperty>();

        // nameof ties each column to a line-item property, so renaming a property updates the
        // binding with it; list order follows the order of the Add calls.
        ColumnProperty columnProperty = new() { PropertyName = nameof(SalesTaxReportLineItem.Date), ColumnTitle = "Sale Date" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.ItemId), ColumnTitle = "Item Id" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.TransactionId), ColumnTitle = "Transaction Id" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.Currency), ColumnTitle = "Currency" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.SaleAmount), ColumnTitle = "Sale Amount" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.SalesTaxAmount), ColumnTitle = "Sales Tax Amount" };
        SalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SalesTaxReportLineItem.ItemTitle), ColumnTitle = "Title" };
        SalesTaxReportColumns.Add(columnProperty);
    }

    private void CreateCurrencyWiseSalesTaxReportColumns()
    {
        CurrencyWiseSalesTaxReportColumns = new List<ColumnProperty>();

        ColumnProperty columnProperty = new() { PropertyName = nameof(SaleTaxReportSummaryByCurrency.Currency), ColumnTitle = "Currency" };
        CurrencyWiseSalesTaxReportColumns.Add(columnProperty);

        columnProperty = new ColumnProperty() { PropertyName = nameof(SaleTaxReportSummaryByCurrency.SaleAmount), ColumnTitle = "Sale Amount" };
        CurrencyWiseSalesTaxReportColumns.Add(columnProperty);

        // The summary's SalesTaxAmount is titled "Taxes Charged", unlike "Sales Tax Amount" in the
        // line-item table.
        columnProperty = new ColumnProperty() { PropertyName = nameof(SaleTaxReportSummaryByCurrency.SalesTaxAmount), ColumnTitle = "Taxes Charged" };
        CurrencyWiseSalesTaxReportColumns.Add(columnProperty);
    }

    private async Task ViewReportAsync()
    {
        DisplayInfo("Fetching Sales Tax Report");
        ApiResponse apiResponse = await ApiHelper.GetSalesTaxReport(Request)
            .ConfigureAwait(false);

        // On a rejected response Report keeps its earlier value (null on first load) and
        // ClearMessage is skipped.
        if (ProcessResponse(apiResponse) == false)
        {
            return;
        }

        // The null-forgiving operator assumes that a response ProcessResponse accepted always
        // carries a report.
        Report = JTokenToDotNetObject.Convert<DordaNix.Library.DataAccess.Models.SalesTaxReport>(apiResponse)!;
        
        // Each fetch deserializes fresh objects, so each date is shifted once; for example, 10:00
        // UTC becomes 12:00 where the local offset is +2.
        foreach (SalesTaxReportLineItem item in Report.SalesTaxReportLineItems)
        {
            item.Date = item.Date.ToLocalTime();
        }

        ClearMessage();
    }
}
