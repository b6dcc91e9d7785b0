using CommunityToolkit.Mvvm.Messaging;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Messages;

namespace SharedUserInterface.Pages;

/// <summary>
/// Sign-up page. ApiHelper.CreateCustomer validates the entries; on success the checkout page it
/// returns is opened and the user signs in afterwards on the login page.
/// </summary>
public partial class Register : BasePage
{
    private readonly RegisterRequest request = new();
    private readonly List<SelectSubscription> AvailableSubscriptions = SubscriptionList.Get(SharedAppState.IsDesktop);
    private bool isBusy;

    public Register() : base(true)
    {
    }

    private async Task RegisterAsync()
    {
        isBusy = true;
        try
        {
            request.IsDesktop = SharedAppState.IsDesktop;
            request.RunTimeEnvironment = RunTimeEnvironment;
            request.RedirectUri = $"{NavigationManager.BaseUri}Login";
            ApiResponse response = await ApiHelper.CreateCustomer(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            var registerResponse = JTokenToDotNetObject.Convert<RegisterResponse>(response);
            DisplaySuccess("Your account has been created. Please complete your subscription, then log in.");
            NavigationManager.NavigateTo("/Login", false);
            string stripeUrl = registerResponse.StripeCheckoutPageUrl;
            if (SharedAppState.IsDesktop && !string.IsNullOrWhiteSpace(stripeUrl))
            {
                WeakReferenceMessenger.Default.Send(new ShowCreateStripeSubscriptionMessage(stripeUrl));
            }
            else
            {
                string checkoutUrl = string.IsNullOrWhiteSpace(stripeUrl) ? registerResponse.PayPalCheckoutPageUrl : stripeUrl;
                if (!string.IsNullOrWhiteSpace(checkoutUrl))
                {
                    await BlazorOpen(checkoutUrl).ConfigureAwait(false);
                }
            }
        }
        finally
        {
            isBusy = false;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
}
