/*
 * Backs the eBay login page: the back command and the OAuth callback both hide the page by sending
 * a hide message through the default weak-reference messenger. The callback then passes the
 * callback query's state and code to the shared API service and reports the outcome in a message
 * box.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using DordaNix.Library.DataAccess.Models;


namespace WLDesktopApp.ViewModels;

public partial class LoginToeBayViewModel : BaseViewModel
{
    #region Constructors
    public LoginToeBayViewModel()
    {

    }
    #endregion

    #region Properties
    public string? eBayLoginUrl { get; set; }
    #endregion

    #region Commands

    [RelayCommand]
    void GoBack()
    {
        ShoweBayLoginPageMessage msg = new ShoweBayLoginPageMessage("");
        msg.Hide = true;
        WeakReferenceMessenger.Default.Send(msg);
    }
    #endregion

    /// <summary>
    /// Hides the eBay login page and completes the OAuth authorization using the
    /// state and code returned in the callback url.
    /// </summary>
    internal async Task HandleOAuthAcceptedCallbackAsync(string url)
    {
        ShoweBayLoginPageMessage msg = new ShoweBayLoginPageMessage("");
        msg.Hide = true;
        WeakReferenceMessenger.Default.Send(msg);

        var uri = new Uri(url);
        // For a url ending in ?state=abc&code=xyz this gives state "abc" and code "xyz"; a missing
        // key gives null, which is passed on unchanged.
        var queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);
        string? stateValue = queryParameters["state"];
        string? authorizationCode = queryParameters["code"];
        try
        {
            await SharedAppState.WLSharedApiService.OAuthAcceptedCallbackUrl(
                stateValue, authorizationCode, null).ConfigureAwait(false);
            UtilsType.ShowInfoMessage("eBay account successfully added/reauthorized.");
        }
        catch (Exception ex)
        {
            // A failed authorization is shown to the user with the exception's message rather than
            // rethrown.
            UtilsType.ShowErrorMessage(ex.Message);
        }
    }

}
