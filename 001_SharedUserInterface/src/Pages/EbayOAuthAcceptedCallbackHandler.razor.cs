/*
 * Completes an eBay account link after the OAuth consent redirect. It reads code and state from
 * the current URI's query string, sends both to the API, and reports the outcome. It then
 * navigates to the account management page and renders nothing itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Shared;
using System;
using System.Threading.Tasks;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route("/EbayOAuthAcceptedCallbackHandler")]
public class EbayOAuthAcceptedCallbackHandler : BasePage
{
    /// <summary>
    /// Both values are overwritten from the query string whenever the URI carries matching keys.
    /// </summary>
    [Parameter] public string State { get; set; }
    [Parameter] public string Code { get; set; }

    public EbayOAuthAcceptedCallbackHandler() : base(true) { }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        ConsoleWriteLine("Uri: " + NavigationManager.Uri);
        // Parses everything after the first '?'; with no '?', IndexOf returns -1, so the slice
        // starts at 0 and the whole URI is parsed.
        System.Collections.Specialized.NameValueCollection qscoll =
            System.Web.HttpUtility.ParseQueryString(NavigationManager.Uri[(NavigationManager.Uri.IndexOf("?") + 1)..]);

        if (qscoll != null)
        {
            foreach (var key in qscoll.AllKeys)
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    var value = qscoll[key];

                    // Keys are matched ignoring case, and the code value is logged as *** so it
                    // never appears in the console.
                    ConsoleWriteLine("key:" + key + ", Value:" + (key.ToLowerInvariant() == "code" ? "***" : value));

                    if (key.ToLowerInvariant() == "code")
                    {
                        Code = value;
                    }
                    else if (key.ToLowerInvariant() == "state")
                    {
                        State = value;
                    }
                }
            }
        }

        ConsoleWriteLine("State: " + State);
        ConsoleWriteLine("Code: " + (string.IsNullOrEmpty(Code) ? "" : "***"));

        DisplayInfo("Linking eBay account. Please wait...");
        // Called even when code or state is missing from the query string and still holds its
        // earlier value.
        ApiResponse response = await ApiHelper.HandleEbayOauthAccepted(State, Code);

        if (ProcessResponse(response))
        {
            DisplaySuccess("eBay Account successfully linked");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
        // Navigation happens whether linking succeeded or failed, after the message has been
        // shown.
        NavigationManager.NavigateTo("/ManageeBayAccounts");
    }

    /// <summary>
    /// Nothing is rendered, because the page navigates away as soon as initialization finishes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) { }
}
