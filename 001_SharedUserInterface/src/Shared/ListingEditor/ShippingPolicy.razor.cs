/*
 * Blazor code-behind for the shipping part of a listing editor: it reads the listing through a
 * cascaded SinglePageEditor and, during initialization, fills the lists of storage locations and
 * package types the component chooses from. Storage locations come from the API only when the
 * parent has not passed them in. Package types come from a Storage cache when one is present,
 * otherwise from the API, whose result is then cached. Messenger subscriptions re-render the
 * component when the site or eBay user of the same listing changes, and a dialog method opens
 * ShippingPolicies for that user and site.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using CommunityToolkit.Mvvm.Messaging;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Pages;

namespace SharedUserInterface.Shared.ListingEditor
{
    public partial class ShippingPolicy : BasePage
    {
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        /// <summary>
        /// Evaluated on every access, so it follows whatever listing the editor currently holds
        /// rather than a copy taken at startup.
        /// </summary>
        private ListingResponse Listing => SinglePageEditor.Listing;

        /// <summary>
        /// When the parent supplies this list, no API call is made for it; when it is null it is
        /// loaded in BuildAvailableStorageLocations.
        /// </summary>
        [Parameter]
        public List<DordaNix.Library.DataAccess.Models.StorageLocation> AvailableStoargeLocations { get; set; }

        private List<string> AvailablePackageTypes { get; set; }

        // By default, do not show shipping policy details.
        private bool ShowShippingPolicyDetails = false;

        /// <summary>
        /// Becomes true once both build steps have returned, even if one of them stopped early on a
        /// failed response.
        /// </summary>
        private bool IsInitialized = false;

        public ShippingPolicy() : base(false)
        {
            // All services/rows should follow the parent which in this case is the site.
            WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
            {
                // Messages for other listings are ignored; InvokeAsync is used because the handler
                // may run off the renderer's synchronization context.
                if (m.ListingId == Listing.ListingId)
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            });

            // All services/rows should follow the parent which in this case is the ebay user.
            WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            });
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started ShippingPolicy->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);

            // Awaited one after the other: storage locations first, then package types.
            await BuildAvailableStorageLocations().ConfigureAwait(false);
            await BuildAvailablePackageTypes().ConfigureAwait(false);

            IsInitialized = true;

            ConsoleWriteLine("Completed ShippingPolicy->OnInitializedAsync()");
        }

        private async Task BuildAvailableStorageLocations()
        {
            var tasks = new List<Task<ApiResponse>>();
            Task<ApiResponse> availableStorageLocationsTask = null;
            if (AvailableStoargeLocations == null)
            {
                availableStorageLocationsTask = ApiHelper.GetStorageLocations();
                tasks.Add(availableStorageLocationsTask);
            }

            // If the parent supplied the list, the task list is empty and WhenAll completes at
            // once.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            if (availableStorageLocationsTask != null)
            {
                var response = await availableStorageLocationsTask.ConfigureAwait(false);
                // On a failed response the method returns without assigning, so the list stays
                // null.
                if (!ProcessResponse(response))
                    return;

                AvailableStoargeLocations = response.Convert<List<DordaNix.Library.DataAccess.Models.StorageLocation>>();
                ConsoleWriteLine($"# of available storage locations: {AvailableStoargeLocations.Count}");
            }
        }

        private async Task BuildAvailablePackageTypes()
        {
            var tasks = new List<Task<ApiResponse>>();
            Task<ApiResponse> availablePackageTypesTask = null;

            string cachedValue = await Storage
                .GetItemAsync($"{CachedDataItemKey.AvailablePackageTypes}")
                .ConfigureAwait(false);

            // A missing, empty or whitespace-only cached value counts as a miss and falls through
            // to the API.
            if (!string.IsNullOrWhiteSpace(cachedValue))
            {
                AvailablePackageTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(cachedValue);
            }
            else
            {
                availablePackageTypesTask = ApiHelper.GetAllPackageTypes();
                tasks.Add(availablePackageTypesTask);
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            if (availablePackageTypesTask != null)
            {
                var response = await availablePackageTypesTask.ConfigureAwait(false);
                if (!ProcessResponse(response))
                    return;

                // Only an API result is written to the cache, so later loads read it from Storage
                // instead of calling the API.
                AvailablePackageTypes = response.Convert<List<string>>();

                // cache the value(s).
                await Storage.SetItemAsync( $"{CachedDataItemKey.AvailablePackageTypes}",
                    Newtonsoft.Json.JsonConvert.SerializeObject(AvailablePackageTypes));

                ConsoleWriteLine($"# of available package types: {AvailablePackageTypes.Count}");
            }
        }

        private async Task ShowShippingPoliciesDialog()
        {
            var dialogData = new Dictionary<string, object>
            {
                { "eBayUserId", Listing.eBayUserId ?? string.Empty },
                { "eBaySiteId", Listing.Site ?? string.Empty}
            };

            await ShowComponentAsDialog(typeof(ShippingPolicies), "Shipping Policies", dialogData).ConfigureAwait(false);
        }
    }
}
