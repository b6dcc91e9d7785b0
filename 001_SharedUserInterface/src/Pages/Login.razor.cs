using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

/// <summary>
/// Sign-in page. The credentials go to ApiHelper.Login, which does every check; only a successful
/// reply is stored, and the start page then routes on (subscription, accounts, sites).
/// </summary>
public partial class Login : BasePage
{
    private readonly LoginRequest request = new();
    private bool isBusy;

    public Login() : base(true)
    {
    }

    private async Task LoginAsync()
    {
        if (string.IsNullOrWhiteSpace(request.EmailAddress))
        {
            DisplayError(msg: Localizer["Please Enter Email"]);
            return;
        }
        if (string.IsNullOrWhiteSpace(request.Password))
        {
            DisplayError(msg: Localizer["Please Enter Password"]);
            return;
        }
        isBusy = true;
        try
        {
            request.IsDesktop = SharedAppState.IsDesktop;
            request.WLVersionInUse = SharedAppState.WLVersionInUse;
            ApiResponse response = await ApiHelper.Login(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            var loginResponse = JTokenToDotNetObject.Convert<LoginResponse>(response);
            var customer = loginResponse.CustomerDetails;

            // Whatever an earlier user left in storage goes first, so nothing of theirs is reused.
            await Storage.ClearAsync().ConfigureAwait(false);
            await Storage.SetItemAsync($"{CachedDataItemKey.ApiToken}", loginResponse.Token).ConfigureAwait(false);
            await Storage.SetItemAsync($"{CachedDataItemKey.Customer}", customer).ConfigureAwait(false);
            await Storage.SetItemAsync($"{CachedDataItemKey.IsCSLoggedIn}", customer.IsCSLoggedIn).ConfigureAwait(false);
            await Storage.SetItemAsync($"{CachedDataItemKey.LastLoginAt}", DateTime.UtcNow).ConfigureAwait(false);

            // On desktop an empty id means no account owns this database yet (first sign-in); an id
            // already set is left for BasePage to compare with the signed-in customer.
            if (SharedAppState.IsDesktop && string.IsNullOrWhiteSpace(SharedAppState.CustomerId))
            {
                SharedAppState.CustomerId = string.IsNullOrWhiteSpace(customer.ParentCustomerId) ? customer.CustomerId : customer.ParentCustomerId;
                SharedAppState.EmployeeCustomerId = customer.CustomerId;
            }

            Token = loginResponse.Token;
            Customer = customer;
            CreateApiHelper(forceCreate: true);
            NavigationManager.NavigateTo("/", false);
        }
        finally
        {
            isBusy = false;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
}
