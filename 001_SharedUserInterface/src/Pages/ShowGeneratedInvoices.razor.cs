/*
 * Blazor page that generates invoices for orders chosen elsewhere. It reads the order ids as CSV,
 * the all-selected flag and the query from SharedAppState, then calls the generate endpoint and
 * keeps the returned map of invoice URLs. RegenerateInvoice sends a single order id to the
 * regenerate endpoint and replaces that order's entry.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;

namespace SharedUserInterface.Pages;

[Route($"/{PageRoutes.ShowGeneratedInvoices}")]
public partial class ShowGeneratedInvoices : BasePage
{
    private bool isInitialized;
    public string? OrderIdsAsCSV { get; set; }
    public bool AllSelected { get; set; }
    public string? Query { get; set; }
    public Dictionary<string, string>? InvoiceUrls { get; set; }
    public ShowGeneratedInvoices() : base(true)
    {
        
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {
            var response = await SharedAppState.GetStateAsync(AppStateKeyEnum.OrderIds).ConfigureAwait(false);
            OrderIdsAsCSV = Convert.ToString(response);

            response = await SharedAppState.GetStateAsync(AppStateKeyEnum.AllSelected).ConfigureAwait(false);
            // Convert.ToBoolean turns a missing (null) state into false, so absent state means
            // "use the listed ids".
            AllSelected = Convert.ToBoolean(response);

            response = await SharedAppState.GetStateAsync(AppStateKeyEnum.Query).ConfigureAwait(false);
            Query = Convert.ToString(response);

            // The state is first loaded normally; regenerate is false here.
            var invoices = await GenerateInvoices(OrderIdsAsCSV, false, AllSelected, Query).ConfigureAwait(false);

            InvoiceUrls = invoices;
        }
        finally
        {
            // Set in finally, so the page leaves its loading state even if reading state or
            // generating throws.
            isInitialized = true;
        }
    }

    private async Task<Dictionary<string,string>?> GenerateInvoices(string OrderIdsAsCSV, bool regenerate, bool allSelected, string encryptedQuery)
    {
        DisplayInfo("Generating Invoice(s). Please wait...");

        GenerateInvoicesRequest request = new GenerateInvoicesRequest
        {
            OrderIds = (allSelected ? null : new List<string>(OrderIdsAsCSV!.Split(",", StringSplitOptions.RemoveEmptyEntries))),
            ProcessAllEligible = allSelected,
            Query = encryptedQuery
        };
        var response = regenerate == true ? await ApiHelper.ReGenerateInvoices(request).ConfigureAwait(false) :
                                            await ApiHelper.GenerateInvoices(request).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return null;
        }

        DisplaySuccess("Invoices successfully generated");

        // The map is read by order id in RegenerateInvoice.
        return JTokenToDotNetObject.Convert<Dictionary<string, string>>(response);
    }
    private async Task RegenerateInvoice(string orderId)
    {
        // A single id is itself valid CSV; allSelected is false, so only this order is sent and
        // the query is not used.
        var updatedInvoices = await GenerateInvoices(orderId, true, false, null!).ConfigureAwait(false);
        if (updatedInvoices != null)
        {
            // Assumes the initial load filled InvoiceUrls and that the response contains this
            // orderId; otherwise the indexer throws KeyNotFoundException.
            InvoiceUrls![orderId] = updatedInvoices[orderId];
        }
    }
}
