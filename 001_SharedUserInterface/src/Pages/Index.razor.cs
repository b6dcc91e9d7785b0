/*
 * Decides where the app's root URL sends the user. On initialization it marks the user as logged
 * out in browser storage and follows a same-origin "p" query redirect if one is given. Otherwise
 * it reads the cached API token, last login time and customer record, then passes a fixed chain of
 * checks: login age, subscription level, eBay account count and re-authorization, approved selling
 * sites, and a version-change flag. Each check that fails navigates and returns, and a finally
 * block sends the user to /Login whenever no navigation happened, including after any exception.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Shared;
using DordaNix.Library;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    [Route("/")]
    public partial class Index : BasePage
    {
        /// <summary>
        /// Bound from the "p" query string; names a page to open directly instead of running the
        /// checks.
        /// </summary>
        [Parameter]
        [SupplyParameterFromQuery(Name = "p")]
        public string? Page { get; set; }
        /// <summary>
        /// Taken from the second value returned by GetNumberOfeBayAccountsAsync; any value above
        /// zero sends the user to account management.
        /// </summary>
        public int NumAccountsNeedingReAuth { get; private set; } = 0;

        public Index() : base(true)
        {
        }

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            // Read by the finally block to fall back to /Login, so every branch that navigates
            // must set it before returning.
            bool navigated = false;
            try
            {
                ConsoleWriteLine($"Page base Url: {NavigationManager.BaseUri}");

                await Storage.SetItemAsync($"{CachedDataItemKey.IsUserLoggedIn}", false);

                if (!string.IsNullOrWhiteSpace(Page))
                {
                    // Leading slashes and backslashes are stripped and one slash is prepended, so
                    // "p=//Listings" becomes "/Listings", resolved against the base URI.
                    string nextPage = "/" + Page.TrimStart('/', '\\');
                    Uri target = NavigationManager.ToAbsoluteUri(nextPage);
                    Uri appBase = new Uri(NavigationManager.BaseUri);
                    // Navigates only when the scheme and authority match the app base, so a value
                    // that resolves to another host falls through to the normal checks.
                    if (string.Equals(target.Scheme, appBase.Scheme, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(target.Authority, appBase.Authority, StringComparison.OrdinalIgnoreCase))
                    {
                        NavigationManager.NavigateTo(target.AbsoluteUri, false, false);
                        navigated = true;
                        return;
                    }
                }
                string token = await Storage.GetItemAsync($"{CachedDataItemKey.ApiToken}").ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(token))
                {
                    // Returns without setting navigated, so the finally block sends the user to
                    // /Login.
                    return;
                }
                DateTime? lastloginat;
                CustomerResponse? apicustomer;
                // A failed storage read is treated as missing data, which leads to /Login below.
                try
                {
                    lastloginat = await Storage.GetItemAsync<DateTime?>($"{CachedDataItemKey.LastLoginAt}").ConfigureAwait(false);
                    apicustomer = await Storage.GetItemAsync<CustomerResponse>($"{CachedDataItemKey.Customer}").ConfigureAwait(false);
                }
                catch
                {
                    lastloginat = null;
                    apicustomer = null;
                }

                // Example: a last login at 08:00 UTC yesterday, checked at 09:00 UTC today, is 25
                // hours old, which is over 24, so the user must log in again.
                if (apicustomer is null || lastloginat is null || ((DateTime.UtcNow - lastloginat.Value).TotalHours > 24))
                {
                    NavigationManager.NavigateTo("/Login", false, false);
                    navigated = true;
                    return;
                }

                if (SharedAppState.IsDesktop)
                {
                    SharedAppState.WLSharedApiService.Customer = UtilsType.CreateTargetFromSource<Customer, CustomerResponse>(apicustomer);
                }

                // An upgrade is forced only when the customer has no lifetime grant, the needed
                // level parses as a SubscriptionLevelEnum, and the current level compares lower; a
                // needed level that doesn't parse skips this check.
                if (!apicustomer.IsGrantedFreeSubsForLife && Enum.TryParse(apicustomer.MinSubscriptionLevelNeeded, out SubscriptionLevelEnum msubneeded) && apicustomer.CurrentSubscriptionLevel < msubneeded)
                {
                    DisplayInfo($"Based on your current data, we have determined that you need to upgrade your subscription level. Current level: {apicustomer.CurrentSubscriptionLevel}, Needed: {msubneeded}");
                    NavigationManager.NavigateTo("/Subscriptions", false, false);
                    navigated = true;
                    return;
                }

                // Item1 is used as the total account count and Item2 as the number needing
                // re-authorization.
                var result = await GetNumberOfeBayAccountsAsync().ConfigureAwait(false);
                int numAccounts = result.Item1;
                NumAccountsNeedingReAuth = result.Item2;
                int numApprovedSellingSites = 0;
                if (numAccounts == 0)
                {
                    NavigationManager.NavigateTo("/ManageeBayAccounts", false, false);
                    navigated = true;
                    return;
                }
                else
                {
                    if (NumAccountsNeedingReAuth > 0)
                    {
                        NavigationManager.NavigateTo("/ManageeBayAccounts", false, false);
                        navigated = true;
                        return;
                    }
                    numApprovedSellingSites = await GetNumberOfeBaySitesAsync().ConfigureAwait(false);
                    if (numApprovedSellingSites == 0)
                    {
                        NavigationManager.NavigateTo("/eBaySites", false, false);
                        navigated = true;
                        return;
                    }
                }
                if (SharedAppState.VersionChanged)
                { 
                    // The flag is cleared before navigating, so the next run goes to /Listings
                    // unless the flag is set again.
                    SharedAppState.VersionChanged = false;
                    NavigationManager.NavigateTo("/DesktopAppRevisionHistory", false, false);
                }
                else
                {
                    NavigationManager.NavigateTo("/Listings", false, false);
                }
                navigated = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (!navigated)
                {
                    NavigationManager.NavigateTo("/Login", false, false);
                }
            }
        }
    }
}
