using CommunityToolkit.Mvvm.Messaging;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using SharedUserInterface.Pages.Help;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

/// <summary>
/// The customer's Stripe and PayPal subscriptions, a new Stripe subscription, and cancelling or
/// ending the trial of a Stripe one. Every step goes through ApiHelper; the page decides nothing
/// about the subscription itself.
/// </summary>
public partial class Subscriptions : BasePage
{
    private readonly List<SelectSubscription> AvailableSubscriptions = SubscriptionList.Get(SharedAppState.IsDesktop);
    private List<SubscriptionModel> StripeSubscriptions = [];
    private List<SubscriptionModel> PayPalSubscriptions = [];
    private string selectedSubscriptionLevel;
    private bool isInitialized;
    private bool isBusy;

    public Subscriptions() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {
            await LoadAsync().ConfigureAwait(false);
        }
        finally
        {
            isInitialized = true;
        }
    }

    private async Task LoadAsync()
    {
        var response = await ApiHelper.GetAllStripeSubscriptions().ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response?.GetErrorMessages());
        }
        else
        {
            StripeSubscriptions = (JTokenToDotNetObject.Convert<List<StripeSubscription>>(response) ?? [])
                .Select(s => new SubscriptionModel { Id = s.id, Level = s.Plan, Status = s.Status, Frequency = $"{s.Interval_Count} {s.Interval}" })
                .ToList();
        }

        response = await ApiHelper.GetAllPayPalSubscriptions().ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response?.GetErrorMessages());
        }
        else
        {
            PayPalSubscriptions = (JTokenToDotNetObject.Convert<List<PaypalSubscription>>(response) ?? [])
                .Select(s => new SubscriptionModel { Id = s.Subscr_Id, Level = s.Item_Number, Status = s.Status, Amount = s.Amount3, Frequency = s.Period3, DateSubscribed = s.DateOfSubscription, DateCancelled = s.DateCancelled })
                .ToList();
        }

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    private async Task SubscribeAsync()
    {
        if (string.IsNullOrWhiteSpace(selectedSubscriptionLevel))
        {
            DisplayError("Please select a subscription");
            return;
        }

        isBusy = true;
        try
        {
            var request = new SubscriptionRequest
            {
                SubscriptionLevel = Enum.Parse<SubscriptionLevelEnum>(selectedSubscriptionLevel),
                IsDesktop = SharedAppState.IsDesktop,
                // ManageeBayAccounts reloads the customer when the checkout returns with a session_id.
                RedirectUri = $"{NavigationManager.BaseUri}ManageeBayAccounts",
            };
            var response = await ApiHelper.CreateStripeSubscription(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            // The reply is the Stripe checkout page; the subscription exists once it is paid there.
            string checkoutUrl = JTokenToDotNetObject.Convert<string>(response);
            if (SharedAppState.IsDesktop)
            {
                WeakReferenceMessenger.Default.Send(new ShowCreateStripeSubscriptionMessage(checkoutUrl));
            }
            else
            {
                NavigationManager.NavigateTo(checkoutUrl, true);
            }
        }
        finally
        {
            isBusy = false;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asks Stripe for the current state of the subscriptions, then stores the customer again, so
    /// the subscription level the other pages read is the server's.
    /// </summary>
    private async Task RefreshAsync()
    {
        isBusy = true;
        try
        {
            var response = await ApiHelper.RefreshStripeSubscriptions().ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            response = await ApiHelper.GetCustomer().ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            Customer = JTokenToDotNetObject.Convert<CustomerResponse>(response);
            await Storage.SetItemAsync($"{CachedDataItemKey.Customer}", Customer).ConfigureAwait(false);
            await LoadAsync().ConfigureAwait(false);
        }
        finally
        {
            isBusy = false;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private async Task CancelStripeSubscriptionAsync(SubscriptionModel subscription)
    {
        var result = await ShowDialogAndGetResult<GetSubscriptionCancellationReason>("Cancel subscription").ConfigureAwait(false);
        if (result.Canceled || result.Data is not SubscriptionCancellationRequest request)
        {
            return;
        }

        request.StripeSubscriptionId = subscription.Id;
        var response = await ApiHelper.CancelSubscription(request).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response?.GetErrorMessages());
            return;
        }

        DisplaySuccess("Your subscription has been cancelled");
        await RefreshAsync().ConfigureAwait(false);
    }

    private async Task EndTrialAsync(SubscriptionModel subscription)
    {
        var result = await ShowDialogAndGetResult<EndTrialWarningDialog>("End trial").ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        var response = await ApiHelper.EndTrial(new EndTrialRequest { SubscriptionId = subscription.Id }).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response?.GetErrorMessages());
            return;
        }

        DisplaySuccess("Your trial has ended");
        await RefreshAsync().ConfigureAwait(false);
    }

    private async Task ShowHowToCancelPayPalSubscriptionAsync()
    {
        await ShowComponentAsDialog(typeof(HowToCancelPayPalSubscription), "How to cancel a PayPal subscription").ConfigureAwait(false);
    }
}
