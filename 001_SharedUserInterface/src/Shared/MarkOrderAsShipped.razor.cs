/*
 * Dialog logic that records when an order shipped. Transactions are loaded the same way as in the
 * payment dialog. ShippedOn defaults to now, or to the first transaction's shipped time, which is
 * treated as UTC and converted to local time. Saving requires a date that is not in the future,
 * sends it, and then closes the dialog.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

public partial class MarkOrderAsShipped : BasePage
{
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    [Parameter] public string OrderId { get; set; }

    [Parameter] public List<TransactionResponse> Transactions { get; set; }

    [Parameter] public EventCallback<bool> OnClose { get; set; }

    public DateTime? ShippedOn { get; set; }

    private bool toSave { get; set; }

    public MarkOrderAsShipped() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        ApiResponse apiResponse;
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
            // Stays null when there are no transactions, so saving is refused until a date is
            // entered.
            ShippedOn = DateTime.Now;
            if (Transactions[0].ShippedTime.HasValue)
            {
                ShippedOn = Transactions[0].ShippedTime;
                // SpecifyKind only relabels the value as UTC without shifting it; ToLocalTime then
                // shifts it, so 12:00 UTC becomes 14:00 at UTC+2.
                ShippedOn = DateTime.SpecifyKind(ShippedOn!.Value, DateTimeKind.Utc);
                ShippedOn = ShippedOn.Value.ToLocalTime();
            }
        }
    }

    private async Task OnSaveAsync()
    {
        if (ShippedOn == null)
        {
            DisplayError("Shipped date must be entered");
            return;
        }

        // Compared with local now, matching the local conversion done during initialisation.
        if (ShippedOn > DateTime.Now)
        {
            DisplayError("Shipped date/time can not be in the future");
            return;
        }

        var apiResponse = await ApiHelper.MarkOrderAsShipped(RunTimeEnvironment, OrderId, ShippedOn.Value).ConfigureAwait(false);
        if (ProcessResponse(apiResponse))
        {
            DisplaySuccess("Order successfully marked as Shipped");
        }
        else
            DisplayError(apiResponse.GetErrorMessages());

        // Runs after both success and API error; only the validation failures above return early
        // and leave the dialog open.
        await CloseMudDialog(MudDialog).ConfigureAwait(false);
    }

    private void OnCancel()
    {
        MudDialog.Cancel();
    }
}
