/*
 * Backs a dialog that shows one order and lets the user save the order's actual shipping and
 * handling costs. During initialization, if no Order was passed in but an OrderId was, the order's
 * transactions are fetched through ApiHelper and converted into the Order. isInitialized is then
 * set, which lets the markup render. OnSave sends the current cost values in a query string to the
 * update endpoint and reports the outcome through DisplayInfo or DisplayError.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

public partial class OrderDetailsDlg : BasePage
{
    private bool isInitialized;
    /// <summary>
    /// Paid and shipped state depend only on whether the timestamp is set, and these flags disable
    /// the matching buttons.
    /// </summary>
    private bool IsOrderPaid => Order?.PaidTime != null;
    private bool IsOrderShipped => Order?.ShippedTime != null;
    [Parameter] public string OrderId { get; set; }
    [Parameter] public TransactionResponse Order { get; set; }
    [Parameter] public EventCallback<bool> OnClose { get; set; }
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    public OrderDetailsDlg() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // A supplied Order always wins; the fetch runs only when Order is null and OrderId has
        // non-whitespace text, otherwise Order stays as given.
        if (Order == null && string.IsNullOrWhiteSpace(OrderId) == false)
        {
            var apiResponse = await ApiHelper.GetAllTransactionsForOrder(OrderId).ConfigureAwait(false);
            if (ProcessResponse(apiResponse))
                Order = JTokenToDotNetObject.Convert<TransactionResponse>(apiResponse);
            else
                DisplayError(apiResponse.GetErrorMessages());
        }

        // This is set even when the fetch fails, so the dialog still renders with a null Order.
        isInitialized = true;
    }

    private async Task OnSave()
    {
        // Without a loaded order there are no costs to send.
        if (Order == null)
            return;
        DisplayInfo("Saving...");
        // With OrderId 17 and costs 5 and 2, the path ends in
        // ?orderId=17&actualShippingCost=5&actualHandlingCost=2.
        var queryString = $"?orderId={Order.OrderId}";
        queryString += $"&actualShippingCost={Order.ActualShippingCost}";
        queryString += $"&actualHandlingCost={Order.ActualHandlingCost}";
        // The body is null; all data travels in the query string.
        var apiResponse = await WLWebApiClient
            .UpdateAsync($"/Customer/Sales/UpdateActualCosts{queryString}", null, Token).ConfigureAwait(false);
        if (ProcessResponse(apiResponse))
            DisplayInfo("Order successfully updated");
        else
            DisplayError(apiResponse.GetErrorMessages());
    }

    private static void OnMarkPaid() { }
    private static void OnMarkShipped() { }
    private static void OnEnterTrackingInfo() { }

    private void OnCancel()
    {
        MudDialog.Cancel();
    }
}
