/*
 * Keeps a listing's currency and duration choices in step with its site and primary category. On
 * first initialization, and again whenever the Listing parameter arrives with a different
 * ListingId, Initialize defaults the listing type and refreshes currencies for the site. It then
 * takes durations either from the listing's editor support or from the API. Site and category
 * change messages for the same listing run the same refresh paths. Each refresh clears
 * isInitialized and rerenders before working, then restores the flag and rerenders in a finally
 * block, so the flag comes back even when the work throws.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared
{
    public partial class SelectFormatAndPricing
    {
        private const String ConstFixedPriceItem = "FixedPriceItem";
        private const String ConstChinese = "Chinese";
        #region Fields and Properties

        private bool isInitialized;

        /// <summary>
        /// Holds the ListingId last initialized, starting at 0, so OnParametersSetAsync can tell
        /// when a different listing is bound.
        /// </summary>
        private long previousListingId = new();

        [Parameter, Required]
        public ListingResponse Listing { get; set; } = null!;

        [Parameter]
        public Dictionary<string, List<string>> AvailableDurations { get; set; } = null!;

        private List<string> AvailableCurrencies { get; set; } = null!;

        /// <summary>
        /// Durations are keyed by listing type; a missing key yields an empty list rather than
        /// throwing.
        /// </summary>
        private List<string> AvailableDurationsForFixedPriceItem
        {
            get
            {
                if (AvailableDurations.TryGetValue(ConstFixedPriceItem, out var durations))
                {
                    return durations;
                }
                return [];
            }
        }
        private List<string> AvailableDurationsForAuction
        {
            get
            {
                if (AvailableDurations.TryGetValue(ConstChinese, out var durations))
                {
                    return durations;
                }
                return [];
            }
        }

        #endregion

        #region Constructor

        public SelectFormatAndPricing()
            : base(false)
        {
            // Both handlers compare the message's ListingId with this component's listing, so
            // instances sharing the default messenger react only to their own listing.
            WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    await OnSiteChanged(m.Site).ConfigureAwait(false);
                }
            });
            
            WeakReferenceMessenger.Default.Register<PrimaryCategoryDetailsChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    await OnPrimaryCategoryChanged().ConfigureAwait(false);
                }
            });
        }

        #endregion

        #region Implementation

        protected override async Task OnInitializedAsync()
        {
            try
            {
                // Recorded before initializing so later parameter sets are compared against this
                // listing.
                previousListingId = Listing.ListingId;
                await base.OnInitializedAsync().ConfigureAwait(false);
                await Initialize().ConfigureAwait(false);
            }
            finally
            {
                // Set in finally so later parameter changes are still handled if initialization
                // throws.
                isInitialized = true;
            }
        }

        private async Task Initialize()
        {
            if (String.IsNullOrWhiteSpace(Listing.ListingType))
            {
                Listing.ListingType = ConstFixedPriceItem;
            }
            // Captured before OnSiteChanged because that method always ends by setting
            // isInitialized to true, so a read taken afterwards would always be true. On the first
            // run this takes the cached durations, or an empty map when they are null; on
            // reinitialization for a new listing it refetches them.
            var wasInitialized = isInitialized;
            await OnSiteChanged(Listing.Site).ConfigureAwait(false);
            if (!wasInitialized)
            {
                this.AvailableDurations = this.Listing.EditorSupport.AvailableDurations ?? [];
            }
            else
            {
                await OnPrimaryCategoryChanged().ConfigureAwait(false);
            }
        }
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync().ConfigureAwait(false);
            if (isInitialized)
            {
                // A re-render with the same ListingId does not reinitialize, so edits to the
                // current listing are kept.
                if (previousListingId != Listing.ListingId)
                {
                    previousListingId = Listing.ListingId;
                    await Initialize().ConfigureAwait(false);
                }
            }
        }

        private async Task OnSiteChanged(String siteId)
        {
            try
            {
                isInitialized = false;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                if (String.IsNullOrWhiteSpace(siteId) == false)
                {
                    var currentCurrency = this.Listing.Currency;
                    // The indexer throws KeyNotFoundException when the site has no entry in the
                    // map.
                    this.AvailableCurrencies = Listing.EditorSupport.AvailableCurrenciesBySite[siteId];
                    // A single offered currency is forced, e.g. ["USD"] gives USD. Otherwise the
                    // current currency stays as it was, whether or not the site offers it.
                    if (this.AvailableCurrencies.Count == 1)
                    {
                        this.Listing.Currency = AvailableCurrencies[0];
                    }
                    else if (!String.IsNullOrWhiteSpace(currentCurrency) && this.AvailableCurrencies.Contains(currentCurrency))
                    {
                        this.Listing.Currency = currentCurrency;
                    }
                }
            }
            finally
            {
                isInitialized = true;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }

        private async Task OnPrimaryCategoryChanged()
        {
            try
            {
                isInitialized = false;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                // With no site, no category, or a non-leaf category, durations are cleared without
                // calling the API.
                if (String.IsNullOrWhiteSpace(Listing.Site) ||
                    String.IsNullOrWhiteSpace(Listing.PrimaryCategoryId) ||
                    !Listing.EditorSupport.PrimaryCategoryDetails.LeafCategory)
                {
                    AvailableDurations = [];
                    return;
                }
                var response = await ApiHelper.GetDurations(Listing.Site, Listing.PrimaryCategoryId).ConfigureAwait(false);
                // On a failed response the error is shown and the previous AvailableDurations stay
                // in place.
                if (!ProcessResponse(response))
                {
                    DisplayError(response.GetErrorMessages());
                    return;
                }
                this.AvailableDurations = JTokenToDotNetObject.Convert<Dictionary<string, List<string>>>(response);
                // Written back to editor support so a later first initialization of this listing
                // reads the fetched durations.
                this.Listing.EditorSupport.AvailableDurations = AvailableDurations;

                // Auto-selects the duration when the current type has exactly one, e.g.
                // {"Chinese": ["X"]} with type Chinese sets ListingDuration to "X".
                if (!String.IsNullOrWhiteSpace(Listing.ListingType) &&
                    AvailableDurations.TryGetValue(Listing.ListingType, out var durations) &&
                    durations.Count == 1)
                {
                    Listing.ListingDuration = durations[0];
                }
            }
            finally
            {
                isInitialized = true;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
