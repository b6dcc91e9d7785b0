/*
 * Renders a Blazor page where a user enters a Shopify store name, API key and API secret, then
 * links or unlinks that store through ApiHelper. Linking asks the API for an OAuth URL and sends
 * the browser there. The return address is chosen during initialization: a local HTTP address on
 * desktop, otherwise this page's own callback route. On desktop, one process-wide HttpListener
 * runs on a background thread to catch Shopify's redirect, trade the returned code for an access
 * token and answer the browser in plain text.
 */
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using System.Runtime.Versioning;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library;

namespace SharedUserInterface.Pages.Shopify;

[Route("/ManageShopifyAccounts")]
public class ManageShopifyAccounts : BasePage
{
    /// <summary>
    /// Holds the form values bound in BuildRenderTree and is sent whole to GetShopifyOAuthUrl;
    /// RedirectUrl is set once in OnInitializedAsync.
    /// </summary>
    private readonly LinkShopifyStoreRequest request = new();
    /// <summary>
    /// Keeps the Loading component on screen until initialization has finished.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Static, so it is shared by every instance of the page; StartHttpListener creates it at most
    /// once per process.
    /// </summary>
    private static HttpListener listener;

    public ManageShopifyAccounts() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {
            if (SharedAppState.IsDesktop)
            {
                // Must match the prefix registered in StartHttpListener so that the redirect
                // reaches the listener.
                request.RedirectUrl = "http://localhost:7218";
            }
            else
            {
                request.RedirectUrl = NavigationManager.Uri.Replace("/ManageShopifyAccounts", "/ShopifyOAuthCallback");
            }

            var response = await ApiHelper.GetShopifyStores().ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                var stores = response.Convert<List<ShopifyStore>>();
                // Only the first store prefills the name field; a null or empty list leaves it
                // blank.
                if (stores != null && stores.Count > 0)
                {
                    request.ShopifyStoreName = stores[0].ShopifyStoreName;
                }
            }
        }
        finally
        {
            // Runs even if loading stores throws, so the form still replaces the spinner.
            isInitialized = true;
        }

    }

    private async Task LinkShopifyStoreAsync()
    {
        // The checks run in order and return at the first empty field, so only one error shows at
        // a time.
        if (string.IsNullOrWhiteSpace(request.ShopifyStoreName))
        {
            DisplayError("Store name must be entered");
            return;
        }
        if (string.IsNullOrWhiteSpace(request.ApiKey))
        {
            DisplayError("API key must be entered");
            return;
        }

        if (string.IsNullOrWhiteSpace(request.Password))
        {
            DisplayError("API secret must be entered");
            return;
        }
        var response = await ApiHelper.GetShopifyOAuthUrl(request).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        // The listener starts before navigating away, so it is already listening when Shopify
        // redirects back.
        if (SharedAppState.IsDesktop)
        {
            StartHttpListener();
        }

        var responseData = response.Convert<ShopifyStore>();
        NavigationManager.NavigateTo(responseData.AuthUrl);
    }

    private async Task DeLinkShopifyStoreAsync()
    {
        if (string.IsNullOrWhiteSpace(request.ShopifyStoreName))
        {
            DisplayError("Store name must be entered");
            return;
        }

        // Only the store name is sent; the key and secret fields are not used for unlinking.
        var response = await ApiHelper.DeLinkShopifyStore(request.ShopifyStoreName).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        // The form fields keep their values after unlinking.
        DisplaySuccess("Shopify Store successfully Delinked");
    }

    [SupportedOSPlatform("windows")]
    private void StartHttpListener()
    {
        // When HttpListener is unsupported, the method returns without starting anything.
        if (HttpListener.IsSupported)
        {
            if (listener == null)
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://localhost:7218/");
                listener.Start();
                // A dedicated thread runs the accept loop, which never exits, so the listener
                // lives as long as the process.
                Thread listenerThread = new Thread(ResponseThreadAsync);
                listenerThread.Start();
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private async void ResponseThreadAsync()
    {
        // Each pass handles one incoming request, and the finally block always writes a response
        // to it.
        while (true)
        {
            // Stays the response body when the request carries no code parameter.
            byte[] buffer = Encoding.UTF8.GetBytes("Unknown");
            var context = await listener.GetContextAsync().ConfigureAwait(false);
            try
            {
                var queryString = context.Request.QueryString;

                ConsoleWriteLine($"Query string keys were: {string.Join(", ", queryString.AllKeys)}");
                var codeString = queryString["code"];
                var hmac = queryString["hmac"];
                var shop = queryString["shop"];
                var timestamp = queryString["timestamp"];
                ConsoleWriteLine($"Code from Query string was received: {!string.IsNullOrWhiteSpace(codeString)}");
                // Requests without a code are answered with "Unknown" and never reach the API.
                if (!string.IsNullOrWhiteSpace(codeString))
                {
                    // hmac, shop and timestamp are passed along exactly as received, including
                    // null when they are absent.
                    GetShopifyStoreAccessTokenRequest accessTokenRequest = new()
                    {
                        Code = codeString,
                        Hmac = hmac,
                        Shop = shop,
                        Timestamp = timestamp
                    };
                    var response = await ApiHelper.GetShopifyStoreAccessToken(accessTokenRequest).ConfigureAwait(false);
                    // On failure the same error text is shown in the app and returned to the
                    // browser.
                    if (!ProcessResponse(response))
                    {
                        DisplayError(response.GetErrorMessages());
                        buffer = Encoding.UTF8.GetBytes(response.GetErrorMessages());
                    }
                    else
                    {
                        DisplaySuccess("Successfully linked your shopify store");
                        // Brings the app back to this page after a successful link.
                        NavigationManager.NavigateTo("/ManageShopifyAccounts");
                        buffer = Encoding.UTF8.GetBytes("OK");
                    }
                }

            }
            catch (Exception e)
            {
                ConsoleWriteLine($"Exception:{e}");
                // The exception message becomes the browser's response body, with an empty string
                // if the message is null.
                buffer = Encoding.UTF8.GetBytes(e.Message ?? "");
            }
            finally
            {
                // A separate try means a failed write is only logged and the loop moves on to the
                // next request.
                try
                {
                    await SendResponse(buffer, context).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    ConsoleWriteLine($"Exception:{ex}");
                }
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static async Task SendResponse(byte[] responseData, HttpListenerContext context)
    {
        // Writes the body, then closes the stream and the response, which completes the browser's
        // request.
        await context.Response.OutputStream.WriteAsync(responseData).ConfigureAwait(false);
        context.Response.OutputStream.Close();
        context.Response.Close();
    }

    /// <summary>
    /// Builds the UI by hand with fixed sequence numbers. AddItem uses three numbers from its start
    /// and AddTextField uses six, so items start at 7, 17, 27 and 37 and fields at 10, 20 and 30,
    /// keeping the numbers distinct.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            // Until initialization completes, only the spinner is rendered and the form is
            // skipped.
            if (!isInitialized)
            {
                container.OpenComponent<Loading>(3);
                container.CloseComponent();
                return;
            }

            container.OpenComponent<MudGrid>(4);
            container.AddComponentParameter(5, "Spacing", 1);
            container.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                AddItem(grid, 7, field => AddTextField(field, 10, "Your shopify store name", request.ShopifyStoreName, value => request.ShopifyStoreName = value));
                AddItem(grid, 17, field => AddTextField(field, 20, "API key", request.ApiKey, value => request.ApiKey = value));
                AddItem(grid, 27, field => AddTextField(field, 30, "API secret key", request.Password, value => request.Password = value));
                AddItem(grid, 37, buttons =>
                {
                    buttons.OpenComponent<MudButton>(40);
                    buttons.AddComponentParameter(41, "Color", Color.Primary);
                    buttons.AddComponentParameter(42, "Variant", Variant.Filled);
                    buttons.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LinkShopifyStoreAsync));
                    buttons.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "Link my shopify store")));
                    buttons.CloseComponent();

                    // The unlink button appears only when a store name is present, whether
                    // prefilled or typed in.
                    if (!string.IsNullOrWhiteSpace(request.ShopifyStoreName))
                    {
                        buttons.OpenComponent<MudButton>(46);
                        buttons.AddComponentParameter(47, "Color", Color.Secondary);
                        buttons.AddComponentParameter(48, "Variant", Variant.Outlined);
                        buttons.AddComponentParameter(49, "Class", "ml-2");
                        buttons.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeLinkShopifyStoreAsync));
                        buttons.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "DeLink my shopify store")));
                        buttons.CloseComponent();
                    }
                });
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps content in a full-width grid item and uses sequence, sequence+1 and sequence+2.
    /// </summary>
    private static void AddItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// ValueChanged writes each edit back into request through the setter lambda; the callback
    /// targets this component, so it re-renders after each change.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> valueChanged)
    {
        builder.OpenComponent<MudTextField<string>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", label);
        builder.AddComponentParameter(sequence + 2, "Variant", Variant.Outlined);
        builder.AddComponentParameter(sequence + 3, "Margin", Margin.Dense);
        builder.AddComponentParameter(sequence + 4, "Value", value);
        builder.AddComponentParameter(sequence + 5, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
        builder.CloseComponent();
    }
}
