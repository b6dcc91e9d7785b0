/*
 * Dialog logic that records a payment against an order. On initialisation, an order id with no
 * passed-in transactions makes it fetch that order's transactions. The first transaction then
 * supplies the order id, the default amount and the site whose payment options fill the selectable
 * method list. Saving checks that a method is chosen and the amount is positive, submits the
 * payment, and then closes the dialog.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

public partial class MarkOrderAsPaid : BasePage
{
    /// <summary>
    /// Set at the end of initialisation, including when either API call failed.
    /// </summary>
    private bool isInitialized;

    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    [Parameter] public string OrderId { get; set; }

    [Parameter] public List<TransactionResponse> Transactions { get; set; }

    /// <summary>
    /// Flattened from every group of the site's payment options; each entry's Name is the option
    /// Description and its Value is the option ExtraInfo.
    /// </summary>
    private List<NameAndValue> AvailablePaymentMethods { get; set; }
    public string SelectedPaymentMethod { get; set; }
    public decimal Amount { get; set; }

    public MarkOrderAsPaid() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // Created before any API call so the list is empty rather than null when the fetches fail
        // or there are no transactions.
        AvailablePaymentMethods = new List<NameAndValue>();

        ApiResponse apiResponse;
        // Transactions passed in by the caller take precedence; the fetch runs only when none were
        // passed and the order id is not blank.
        if (Transactions == null && string.IsNullOrWhiteSpace(OrderId) == false)
        {
            apiResponse = await ApiHelper.GetAllTransactionsForOrder(OrderId).ConfigureAwait(false);
            if (ProcessResponse(apiResponse))
                Transactions = Helpers.JTokenToDotNetObject.Convert<List<TransactionResponse>>(apiResponse);
            else
                DisplayError(apiResponse.GetErrorMessages());
        }

        if (Transactions != null && Transactions.Count > 0)
        {
            // The first transaction overwrites OrderId, and a null Total gives an Amount of 0,
            // which OnSave then rejects.
            OrderId = Transactions[0].OrderId;
            Amount = Transactions[0].Total ?? 0;
            apiResponse = await ApiHelper.GetPaymentOptionsForSite(Transactions[0].SiteId).ConfigureAwait(false);

            if (ProcessResponse(apiResponse))
            {
                var paymentOptionsForSite = Helpers.JTokenToDotNetObject.Convert<Dictionary<string, List<eBayDetail>>>(apiResponse);
                // Groups are appended in dictionary order, so two keys holding 2 and 3 options
                // yield 5 entries.
                foreach (var key in paymentOptionsForSite.Keys)
                {
                    var paymentOptions = paymentOptionsForSite[key];
                    foreach (var paymentOption in paymentOptions)
                    {
                        var nv = new NameAndValue() { Name = paymentOption.Description, Value = paymentOption.ExtraInfo };
                        AvailablePaymentMethods.Add(nv);
                    }
                }
            }
            else
                DisplayError(apiResponse.GetErrorMessages());
        }

        isInitialized = true;
    }


    private async Task MarkAsPaid()
    {
        DisplayInfo("Updating Order. Please stand by...");       
        var apiResponse = await ApiHelper.MarkOrderAsPaid(RunTimeEnvironment, OrderId, Amount, SelectedPaymentMethod).ConfigureAwait(false);

        if (ProcessResponse(apiResponse))
        {
            DisplaySuccess("Order successfully updated");
        }
        else
            DisplayError(apiResponse.GetErrorMessages());
    }

    private void OnCancel()
    {
        MudDialog.Cancel();
    }

    private async Task OnSave()
    {
        // Checks run in order; the first failure shows its message and returns without calling the
        // API or closing the dialog.
        if (string.IsNullOrWhiteSpace(SelectedPaymentMethod))
        {
            DisplayError("Please select a Payment method");
            return;
        }

        if (Amount <= 0)
        {
            DisplayError("Amount must be a positive number");
            return;
        }

        await MarkAsPaid().ConfigureAwait(false);
        // Reached after MarkAsPaid returns, whether it displayed success or an error.
        await CloseMudDialog(MudDialog).ConfigureAwait(false);
    }

}
