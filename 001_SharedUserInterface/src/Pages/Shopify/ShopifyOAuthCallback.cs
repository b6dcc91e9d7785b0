/*
 * Blazor page at /ShopifyOAuthCallback that finishes linking a Shopify store. On initialization it
 * reads code, hmac, shop and timestamp from the current URL's query string, sends them to the
 * backend to obtain a store access token and reports the outcome. Without a code it stops silently
 * and only the heading remains; on success it shows a message and moves to /ManageShopifyAccounts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Shared;
using System.Web;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages.Shopify
{
	[Route("/ShopifyOAuthCallback")]
	public class ShopifyOAuthCallback : BasePage
	{
		public ShopifyOAuthCallback() : base(true)
		{
		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync().ConfigureAwait(false);

			var uri = new Uri(NavigationManager.Uri);
			var query = HttpUtility.ParseQueryString(uri.Query);

			ConsoleWriteLine($"Query string was: {query}");

			string? code = query["code"];
			string? hmac = query["hmac"];
			string? shop = query["shop"];
			string? timestamp = query["timestamp"];

			ConsoleWriteLine("Code from Query string was: " + code);

			// With no code there is nothing to exchange, so no backend call, message or navigation
			// happens.
			if (string.IsNullOrWhiteSpace(code))
			{
				return;
			}

			//Requests a new OAuth token from the backend
			var request = new GetShopifyStoreAccessTokenRequest()
			{
				Code = code,
				Hmac = hmac,
				Shop = shop,
				Timestamp = timestamp
			};

			var response = await ApiHelper.GetShopifyStoreAccessToken(request).ConfigureAwait(false);

			// On failure the error text is shown and navigation is skipped, so the user stays on
			// this page.
			if (ProcessResponse(response) == false)
			{
				DisplayError(response.GetErrorMessages());
				return;
			}

			DisplaySuccess("Successfully linked to your shopify store");

			NavigationManager.NavigateTo($"/ManageShopifyAccounts", forceLoad: false);
		}

		/// <summary>
		/// The page markup is only this heading; success and error feedback come from the
		/// DisplaySuccess and DisplayError calls.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder __builder)
		{
			__builder.AddMarkupContent(0, "<h3>Linking your Shopify Store</h3>");
		}
	}
}
