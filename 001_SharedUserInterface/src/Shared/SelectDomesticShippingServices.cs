/*
 * Edits the domestic part of a fulfillment policy as a Blazor component whose render tree is built
 * in code: the cost type, up to four ranked shipping services, their costs, a free-first-service
 * switch, a rate table and a handling time. OnInitializedAsync loads the site's domestic service
 * catalog, then its handling times, then the user's rate tables, and sets isInitialized only when
 * all three succeed; until then nothing renders. Every service is addressed by its SortOrder slot,
 * 1 to 4. When IsManagingProfile is true, cost edits are written into Model's services. Otherwise
 * they go into the ShippingCostOverride list, keyed by type DOMESTIC and slot, and Model's costs
 * are shown read-only as the profile values.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Newtonsoft.Json.Linq;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi.AccountApi;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared
{
    public class SelectDomesticShippingServices : BasePage
    {
        /// <summary>
        /// Catalog of domestic services for Model's site, sorted by Description. Both the select
        /// items and GetShippingService read from this one list, so a selected value is the same
        /// instance as one of the items.
        /// </summary>
        private List<eBayShippingServiceResponse> allDomesticShippingServices = [];
        /// <summary>
        /// State of the free-first-service switch. It is read from Model during initialization and
        /// written back to slot 1 by SetFirstShippingServiceFree and by the renumbering in
        /// SetShippingService.
        /// </summary>
        private bool isFirstShippingServiceFree;
        /// <summary>
        /// True only for the FLAT_RATE and CALCULATED cost types. It controls whether the second
        /// grid, with the services and costs, is rendered at all.
        /// </summary>
        private bool IsSelectionOfShippingServicesEnabled = false;
        /// <summary>
        /// Set only at the end of a fully successful OnInitializedAsync. BuildRenderTree returns
        /// early while it is false, so a failed load leaves the component empty.
        /// </summary>
        private bool isInitialized = false;

        [Parameter]
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Rate tables whose Locality is DOMESTIC, sorted by Name, which feed the rate table
        /// select.
        /// </summary>
        public List<WLRateTable> AvailableDomesticRateTables { get; private set; } = [];

        /// <summary>
        /// Handling time options from the API, each holding its "description" as Name and its "id"
        /// as Value. Value is parsed as an int when the select is built.
        /// </summary>
        public List<NameAndValue> AvailableDomesticHandlingTimes { get; private set; } = [];

        [Parameter]
        public WLFulfillmentPolicy Model { get; set; }

        [Parameter]
        public List<ListingShippingCostOverride> ShippingCostOverride { get; set; } = [];

        [Parameter]
        public bool IsManagingProfile { get; set; }

        [Parameter]
        public EventCallback OnIntlShippingAvailabilityChanged { get; set; }

        public SelectDomesticShippingServices() : base(false)
        { }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // Model must already be set here, because its SiteId, and later its eBayUserId, pick
            // what is loaded.
            var response = await ApiHelper.GetAllDomesticShippingServicesForSite(Model.SiteId).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                // When ProcessResponse reports failure, the error messages are shown (or an empty
                // string if there are none) and initialization stops. isInitialized stays false,
                // so nothing is rendered.
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }

            // The null-forgiving operator means the converted list is taken as non-null. The list
            // is then sorted so the dropdown lists services alphabetically, because
            // BuildShippingServiceItems walks it in list order.
            allDomesticShippingServices = JTokenToDotNetObject.Convert<List<eBayShippingServiceResponse>>(response)!;
            allDomesticShippingServices.Sort((x, y) => x.Description.CompareTo(y.Description));

            // Seeded only after Model is known and before the first render, so the switch opens
            // showing whether slot 1 is currently marked free.
            isFirstShippingServiceFree = IsFirstShippingServiceFree();

            // Get handlings days for domestic shipping
            response = await ApiHelper.GetDomesticHandlingTimes(Model.SiteId);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }
            // The response must be an object whose "domesticHandlingTimes" key holds an array of
            // objects. The indexer below throws KeyNotFoundException if that key is absent.
            var domesticHandlingTimesContent = JTokenToDotNetObject.Convert<Dictionary<string, List<JObject>>>(response)!;

            AvailableDomesticHandlingTimes = [];
            foreach (var domesticHandlingTime in domesticHandlingTimesContent["domesticHandlingTimes"])
            {
                var dht = new NameAndValue
                {
                    Name = domesticHandlingTime.Value<string>("description")!,
                    Value = domesticHandlingTime.Value<string>("id")!
                };
                AvailableDomesticHandlingTimes.Add(dht);
            }

            // Get rate tables
            response = await ApiHelper.GetAllRateTables(Model.eBayUserId, RunTimeEnvironment).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }
            var rateTablesContent = JTokenToDotNetObject.Convert<List<WLRateTable>>(response)!;

            // Only tables whose Locality string equals the enum name DOMESTIC are kept, so other
            // locality values never appear in the rate table select.
            AvailableDomesticRateTables = rateTablesContent.Where(r => r.Locality == ShippingOptionTypeEnum.DOMESTIC.ToString()).ToList();
            AvailableDomesticRateTables.Sort((x, y) => x.Name.CompareTo(y.Name));

            // FREIGHT and LOCALPICKUP leave this false, which hides the whole service grid. The
            // same test is repeated whenever the cost type radio changes.
            IsSelectionOfShippingServicesEnabled = Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" || Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}";
            isInitialized = true;
        }

        /// <summary>
        /// Finds Model's service in the given slot, then the catalog entry with the same code that
        /// suits the current cost type: IsForFlatShipping for FLAT_RATE, IsForCalculatedShipping
        /// for CALCULATED. It returns null for an empty slot, for any other cost type, or for a
        /// code the catalog does not list for that type. That null is what disables the next slot's
        /// select and this slot's cost fields.
        /// </summary>
        private eBayShippingServiceResponse? GetShippingService(int sortOrderId)
        {
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService != null)
            {
                var shippingServiceCode = shippingService.ShippingServiceCode;
                eBayShippingServiceResponse? selectedShippingService = null;
                if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}")
                {
                    selectedShippingService = allDomesticShippingServices.Where(y => y.ShippingService == shippingServiceCode && y.IsForFlatShipping).FirstOrDefault();
                }
                else if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}")
                {
                    selectedShippingService = allDomesticShippingServices.Where(y => y.ShippingService == shippingServiceCode && y.IsForCalculatedShipping).FirstOrDefault();
                }
                return selectedShippingService;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cost shown in the editable first-item field. In listing mode, a DOMESTIC
        /// override for the slot wins. For example, an override with priority 2 and cost 7.5 gives
        /// 7.5 for slot 2. Without a matching override it falls back to Model's cost, where a
        /// missing amount reads as 0. In listing mode a null override list returns null before
        /// Model is consulted, so the field shows empty.
        /// </summary>
        private decimal? GetShippingServiceCost(int sortOrderId)
        {
            if (!IsManagingProfile)
            {
                if (ShippingCostOverride == null)
                {
                    return null;
                }
                foreach (var costOverride in ShippingCostOverride)
                {
                    if (costOverride.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.DOMESTIC}", StringComparison.InvariantCultureIgnoreCase) && costOverride.ShippingServicePriority == sortOrderId)
                    {
                        return costOverride.ShippingServiceCost;
                    }
                }
            }
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService != null)
            {
                // Amounts are read and written in the invariant culture, as eBay sends them.
                return Convert.ToDecimal(shippingService.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Always reads Model and ignores overrides. It feeds the read-only profile field and seeds
        /// the cost of a newly created override.
        /// </summary>
        private decimal? GetOriginalShippingServiceCost(int sortOrderId)
        {
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService != null)
            {
                return Convert.ToDecimal(shippingService.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// In profile mode, the amount is stored on Model as an invariant string, for example 12.5m
        /// becomes "12.5", and null becomes "0". In listing mode, Model is never changed; only the
        /// override list is touched.
        /// </summary>
        private void SetShippingServiceCost(decimal? amt, int sortOrderId)
        {
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService != null)
            {
                if (IsManagingProfile)
                {
                    shippingService.ShippingCost = new Amount
                    {
                        Value = amt != null ? amt.Value.ToString(CultureInfo.InvariantCulture) : "0"
                    };
                }
                else
                {
                    // Guarantees an amount to parse in the comparisons below. A service with no
                    // cost is treated as a profile cost of "0".
                    shippingService.ShippingCost ??= new Amount() { Value = "0" };

                    // A positive amount that differs from the profile cost creates or updates the
                    // slot's override. For example, with a profile cost of 5.00, entering 7 gives
                    // an override cost of 7. A null or zero amount, or an amount equal to the
                    // profile cost, takes the other branch.
                    if (amt != null && amt.Value > 0 && decimal.Parse(shippingService.ShippingCost.Value, CultureInfo.InvariantCulture) != amt)
                    {
                        var shippingCost = GetShippingCostOverrideResponse(sortOrderId);
                        shippingCost.ShippingServiceCost = amt.Value;
                    }
                    else
                    {
                        // Here the user has cleared the field, entered zero, or entered the
                        // profile cost, so any existing override is pulled back toward the profile
                        // values. No override is created on this path.
                        var shippingCost = GetExistingShippingCostOverrideResponse(sortOrderId);
                        if (shippingCost != null)
                        {
                            // The override is dropped only when both of its amounts already equal
                            // the profile amounts before this call. Otherwise its first-item cost
                            // is set back to the profile cost and the override stays. For example,
                            // an override of {7, 2} against a profile of {5, 2} becomes {5, 2} and
                            // is kept until a later call finds it matching.
                            if (shippingCost.ShippingServiceCost == decimal.Parse(shippingService.ShippingCost.Value, CultureInfo.InvariantCulture)
                                && shippingCost.ShippingServiceAdditionalCost == decimal.Parse(shippingService.AdditionalShippingCost?.Value ?? "0", CultureInfo.InvariantCulture))
                            {
                                ShippingCostOverride.Remove(shippingCost);
                            }
                            else
                            {
                                shippingCost.ShippingServiceCost = decimal.Parse(shippingService.ShippingCost.Value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like GetShippingServiceCost, except that Model's additional cost returns null, not
        /// 0, when it is missing or blank. Each item's additional-cost field is then empty rather
        /// than showing 0.
        /// </summary>
        private decimal? GetShippingServiceAdditionalCost(int sortOrderId)
        {
            if (!IsManagingProfile)
            {
                if (ShippingCostOverride == null)
                {
                    return null;
                }
                foreach (var costOverride in ShippingCostOverride)
                {
                    if (costOverride.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.DOMESTIC}", StringComparison.InvariantCultureIgnoreCase) && costOverride.ShippingServicePriority == sortOrderId)
                    {
                        return costOverride.ShippingServiceAdditionalCost;
                    }
                }
            }
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService?.AdditionalShippingCost != null && !string.IsNullOrWhiteSpace(shippingService.AdditionalShippingCost.Value))
            {
                return decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Reads only Model's additional cost, with null for a missing or blank value. It fills the
        /// read-only profile field and seeds new overrides.
        /// </summary>
        private decimal? GetOriginalShippingServiceAdditionalCost(int sortOrderId)
        {
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService?.AdditionalShippingCost != null && !string.IsNullOrWhiteSpace(shippingService.AdditionalShippingCost.Value))
            {
                return decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>
        /// Mirrors SetShippingServiceCost for the each-additional-item amount. In profile mode,
        /// Model gets an invariant string. In listing mode, a positive differing value goes into
        /// the slot's override. Otherwise an existing override has its additional cost reset to the
        /// profile value, or it is removed if both amounts already matched.
        /// </summary>
        private void SetShippingServiceAdditionalCost(decimal? amt, int sortOrderId)
        {
            var shippingService = Model.DomesticShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
            if (shippingService != null)
            {
                if (IsManagingProfile)
                {
                    shippingService.AdditionalShippingCost = new Amount
                    {
                        Value = amt != null ? amt.Value.ToString(CultureInfo.InvariantCulture) : "0"
                    };
                }
                else
                {
                    // Ensures the profile's additional cost has a value to parse below, treating a
                    // missing one as "0".
                    shippingService.AdditionalShippingCost ??= new Amount() { Value = "0" };

                    if (amt != null && amt.Value > 0 && decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture) != amt)
                    {
                        var shippingCost = GetShippingCostOverrideResponse(sortOrderId);
                        shippingCost.ShippingServiceAdditionalCost = amt.Value;
                    }
                    else
                    {
                        var shippingCost = GetExistingShippingCostOverrideResponse(sortOrderId);
                        if (shippingCost != null)
                        {
                            // The same two-amount match as in SetShippingServiceCost. A missing
                            // profile first-item cost counts as 0 here.
                            if (shippingCost.ShippingServiceCost == decimal.Parse(shippingService.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture)
                                && shippingCost.ShippingServiceAdditionalCost == decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture))
                            {
                                ShippingCostOverride.Remove(shippingCost);
                            }
                            else
                            {
                                shippingCost.ShippingServiceAdditionalCost = decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A blank code clears the slot. Any other code sets or adds the service for the slot.
        /// Clearing renumbers the remaining services 1..n in list order, so a later slot moves up.
        /// DOMESTIC overrides keyed by slot number are renumbered with it.
        /// </summary>
        private void SetShippingService(string? shippingService, int sortOrderId)
        {
            // Creates the options list and a DOMESTIC option if either is missing, so the First
            // call below cannot fail for lack of a match.
            Model.Policy.ShippingOptions ??= [];

            if (Model.Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == ShippingOptionTypeEnum.DOMESTIC.ToString()) == null)
            {
                Model.Policy.ShippingOptions.Add(new() { OptionType = ShippingOptionTypeEnum.DOMESTIC.ToString() });
            }

            var domesticShippingOption = Model.Policy.ShippingOptions.First(o => o.OptionType == ShippingOptionTypeEnum.DOMESTIC.ToString());
            if (string.IsNullOrWhiteSpace(shippingService))
            {
                // Remove shipping service and re-arrange sort order of remaining shipping services
                ShippingService? ssToRemove = null;
                // Finds the first service in the cleared slot. If none is found, nothing is
                // removed and nothing is renumbered.
                foreach (var ss in domesticShippingOption.ShippingServices)
                {
                    if (ss.SortOrder == sortOrderId)
                    {
                        ssToRemove = ss;
                        break;
                    }
                }
                if (ssToRemove != null)
                {
                    domesticShippingOption.ShippingServices.Remove(ssToRemove);

                    // Renumbering follows list order. For example, with services in slots 1, 2 and
                    // 3, clearing slot 2 turns the old slot 3 into slot 2. The service that
                    // becomes slot 1 takes the current state of the free switch.
                    var sortOrder = 0;
                    foreach (var ss in domesticShippingOption.ShippingServices)
                    {
                        sortOrder += 1;
                        ss.SortOrder = sortOrder;
                        if (sortOrder == 1)
                        {
                            ss.FreeShipping = isFirstShippingServiceFree;
                        }
                    }
                    ListingShippingCostOverride.RemoveSlot(ShippingCostOverride, $"{ShippingOptionTypeEnum.DOMESTIC}", sortOrderId);
                }
            }
            else
            {
                // Creates the service list when absent. The lookup below goes through
                // Model.DomesticShipping with a null-forgiving operator, so that property must be
                // non-null on this path.
                domesticShippingOption.ShippingServices ??= [];

                var firstShippingService = Model.DomesticShipping!.ShippingServices.FirstOrDefault(t => t.SortOrder == sortOrderId);
                if (firstShippingService == null)
                {
                    // A new entry is appended with the requested SortOrder and is free only when
                    // it is slot 1 and the switch is on. Slot n's select is enabled only once slot
                    // n-1 holds a recognised service, so new entries are normally appended in
                    // ascending slot order.
                    Model.DomesticShipping.ShippingServices.Add(new() { ShippingServiceCode = shippingService, SortOrder = sortOrderId, FreeShipping = sortOrderId == 1 && isFirstShippingServiceFree });
                }
                else
                {
                    // Only the code changes on an existing slot; its costs and free flag are kept.
                    firstShippingService.ShippingServiceCode = shippingService;
                }
            }
        }

        /// <summary>
        /// True only when Model has domestic shipping, a service with SortOrder 1 exists, and its
        /// FreeShipping equals true.
        /// </summary>
        private bool IsFirstShippingServiceFree()
        {
            if (Model.DomesticShipping == null)
            {
                return false;
            }

            var firstShippingService = Model.DomesticShipping.ShippingServices?.FirstOrDefault(t => t.SortOrder == 1);
            return firstShippingService != null && firstShippingService.FreeShipping == true;
        }

        /// <summary>
        /// Creates the options list, the DOMESTIC option and, if it has no services, a single
        /// slot-1 service, before copying the switch state to slot 1.
        /// </summary>
        private void SetFirstShippingServiceFree()
        {
            Model.Policy.ShippingOptions ??= [];

            if (Model.Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == ShippingOptionTypeEnum.DOMESTIC.ToString()) == null)
            {
                Model.Policy.ShippingOptions.Add(new() { OptionType = ShippingOptionTypeEnum.DOMESTIC.ToString() });
            }
            if (Model.Policy.ShippingOptions.First(o => o.OptionType == ShippingOptionTypeEnum.DOMESTIC.ToString()).ShippingServices == null)
            {
                Model.Policy.ShippingOptions.First(o => o.OptionType == ShippingOptionTypeEnum.DOMESTIC.ToString()).ShippingServices = [new() { SortOrder = 1 }];
            }
            if (Model.DomesticShipping != null)
            {
                // First throws InvalidOperationException when no slot 1 exists. The switch that
                // leads here is disabled until GetShippingService(1) finds a service.
                var firstShippingService = Model.DomesticShipping.ShippingServices.First(s => s.SortOrder == 1);
                firstShippingService.FreeShipping = isFirstShippingServiceFree;
            }
        }

        /// <summary>
        /// The field must be updated before SetFirstShippingServiceFree, which copies that field
        /// rather than the argument into the model.
        /// </summary>
        private void OnFreeShippingChanged(bool isFree)
        {
            isFirstShippingServiceFree = isFree;
            SetFirstShippingServiceFree();
        }

        /// <summary>
        /// Stores the new cost type and recomputes whether the service grid shows. It then notifies
        /// the parent, when a handler is bound, before asking for a re-render through InvokeAsync.
        /// Services already chosen stay in Model; they just may not match the new type in
        /// GetShippingService.
        /// </summary>
        private async Task OnShippingCostTypeChanged(string shippingCostType)
        {
            Model.DomesticShippingCostType = shippingCostType;

            IsSelectionOfShippingServicesEnabled = Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" || Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}";

            if (OnIntlShippingAvailabilityChanged.HasDelegate)
            {
                await InvokeAsync(() => OnIntlShippingAvailabilityChanged.InvokeAsync().ConfigureAwait(false)).ConfigureAwait(false);
            }

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the slot's DOMESTIC override, creating it if needed. It assigns an empty list
        /// first when the list is null, so the Add below always has a target.
        /// </summary>
        private ListingShippingCostOverride GetShippingCostOverrideResponse(int sortOrderId)
        {
            ListingShippingCostOverride? response = null;
            if (ShippingCostOverride == null)
            {
                ShippingCostOverride = [];
            }
            else
            {
                foreach (var costoverride in ShippingCostOverride)
                {
                    if (costoverride.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.DOMESTIC}", StringComparison.InvariantCultureIgnoreCase)
                        && costoverride.ShippingServicePriority == sortOrderId)
                    {
                        response = costoverride;
                        break;
                    }
                }
            }

            if (response == null)
            {
                // A new override starts from the profile amounts. For example, with a profile of
                // cost 5 and additional cost 2, editing only the cost to 7 leaves {7, 2}, so the
                // untouched field keeps showing the profile value.
                response = new ListingShippingCostOverride
                {
                    ShippingServiceType = $"{ShippingOptionTypeEnum.DOMESTIC}",
                    ShippingServicePriority = sortOrderId,
                    ShippingServiceCost = GetOriginalShippingServiceCost(sortOrderId) ?? 0,
                    ShippingServiceAdditionalCost = GetOriginalShippingServiceAdditionalCost(sortOrderId) ?? 0
                };

                ShippingCostOverride.Add(response);
            }
            return response;
        }

        /// <summary>
        /// Lookup only: returns null when the list is null or has no DOMESTIC override for the
        /// slot, and never adds one.
        /// </summary>
        private ListingShippingCostOverride? GetExistingShippingCostOverrideResponse(int sortOrderId)
        {
            ListingShippingCostOverride? response = null;
            if (ShippingCostOverride != null)
            {
                foreach (var costoverride in ShippingCostOverride)
                {
                    if (costoverride.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.DOMESTIC}", StringComparison.InvariantCultureIgnoreCase)
                        && costoverride.ShippingServicePriority == sortOrderId)
                    {
                        response = costoverride;
                        break;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Removes every DOMESTIC override and keeps any other type. Removal happens in a second
        /// pass because removing from a List during its own foreach throws
        /// InvalidOperationException. Afterwards, the editable fields fall back to Model's costs.
        /// </summary>
        private void ResetCostsToProfileCosts()
        {
            if (ShippingCostOverride != null)
            {
                var domesticCostoverridesToRemove = new List<ListingShippingCostOverride>();
                foreach (var costoverride in ShippingCostOverride)
                {
                    if (costoverride.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.DOMESTIC}", StringComparison.InvariantCultureIgnoreCase))
                    {
                        domesticCostoverridesToRemove.Add(costoverride);
                    }
                }
                foreach (var rcost in domesticCostoverridesToRemove)
                {
                    ShippingCostOverride.Remove(rcost);
                }
            }
        }

        /// <summary>
        /// Renders nothing until initialization has fully succeeded. The first grid holds the
        /// heading and the cost type radios; the second holds the service grid and appears only for
        /// FLAT_RATE or CALCULATED. Sequence numbers are fixed per source position, so Blazor's
        /// diff matches the same elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!isInitialized)
            {
                return;
            }

            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(3);
                grid.AddAttribute(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(6);
                    item.AddAttribute(7, "Typo", Typo.h6);
                    item.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, "Domestic Shipping")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(10);
                grid.AddAttribute(11, "xs", 12);
                grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudRadioGroup<string>>(13);
                    item.AddAttribute(14, "Value", Model.DomesticShippingCostType);
                    // Selecting a radio calls OnShippingCostTypeChanged, which updates Model and
                    // re-renders with or without the service grid.
                    item.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, OnShippingCostTypeChanged));
                    item.AddAttribute(16, "ChildContent", (RenderFragment)(group =>
                    {
                        // Each radio uses five sequence numbers, sequence to sequence+4, so the
                        // starts are 5 apart: 17, 22, 27 and 32, which stay below 45, where the
                        // second grid begins.
                        AddShippingCostTypeRadio(group, 17, ShippingCostTypeEnum.FLAT_RATE.ToString(), "Flat");
                        AddShippingCostTypeRadio(group, 22, ShippingCostTypeEnum.CALCULATED.ToString(), "Calculated");
                        // FREIGHT and LOCALPICKUP are written as string literals rather than enum
                        // names. Choosing either hides the service grid.
                        AddShippingCostTypeRadio(group, 27, "FREIGHT", "Freight");
                        AddShippingCostTypeRadio(group, 32, "LOCALPICKUP", "No shipping - Local pickup only");
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            if (IsSelectionOfShippingServicesEnabled)
            {
                builder.OpenComponent<MudGrid>(45);
                builder.AddAttribute(46, "Spacing", 2);
                builder.AddAttribute(47, "ChildContent", (RenderFragment)BuildShippingServicesGrid);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Adds one radio under the given sequence base. The label's 0 sequence lies in its own
        /// fragment, so it cannot clash with the outer numbers.
        /// </summary>
        private void AddShippingCostTypeRadio(RenderTreeBuilder builder, int sequence, string value, string text)
        {
            builder.OpenComponent<MudRadio<string>>(sequence);
            builder.AddAttribute(sequence + 1, "Color", Color.Primary);
            builder.AddAttribute(sequence + 2, "Value", value);
            builder.AddAttribute(sequence + 3, "Disabled", !IsEnabled);
            builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Lays out the four service rows and the shared controls. With the md breakpoint, a
        /// profile row is 6+3+3 = 12 columns. A listing row in flat mode is 4+2+2+2+2 = 12: select,
        /// two read-only profile costs, and two editable costs.
        /// </summary>
        private void BuildShippingServicesGrid(RenderTreeBuilder grid)
        {
            if (!IsManagingProfile)
            {
                grid.OpenComponent<MudItem>(48);
                grid.AddAttribute(49, "xs", 12);
                grid.AddAttribute(50, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudInputLabel>(51);
                    item.AddAttribute(52, "Style", "color: blue; font-weight: bold");
                    item.AddAttribute(53, "ChildContent", (RenderFragment)(label => label.AddContent(54, "*** You can edit the domestic shipping cost(s) below just for this listing only. ***")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            // Always four slots, numbered 1 to 4 to match SortOrder and the override priority.
            for (var sortOrderId = 1; sortOrderId <= 4; sortOrderId++)
            {
                // The copy is needed because the lambdas run later, at child render or on events.
                // A for loop shares one variable across iterations, which would have reached 5 by
                // then.
                var sortOrderIdTemp = sortOrderId;

                grid.OpenComponent<MudItem>(55);
                grid.AddAttribute(56, "xs", 12);
                grid.AddAttribute(57, "md", IsManagingProfile ? 6 : 4);
                grid.AddAttribute(58, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudSelect<eBayShippingServiceResponse>>(59);
                    item.AddAttribute(60, "Placeholder", $"Shipping Service - {sortOrderIdTemp}");
                    item.AddAttribute(61, "Variant", Variant.Outlined);
                    item.AddAttribute(62, "Clearable", true);
                    item.AddAttribute(63, "Strict", true);
                    // A slot is selectable only when its predecessor holds a recognised service.
                    // For example, with slots 1 and 2 filled, slot 3 is enabled and slot 4 is
                    // disabled. Slot 1 depends only on IsEnabled.
                    item.AddAttribute(64, "Disabled", !IsEnabled || (sortOrderIdTemp != 1 && GetShippingService(sortOrderIdTemp - 1) == null));
                    item.AddAttribute(65, "Value", GetShippingService(sortOrderIdTemp));
                    // Clearing the select passes null, which reaches SetShippingService as a null
                    // code, clears the slot and renumbers the ones after it.
                    item.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<eBayShippingServiceResponse>(this, v => SetShippingService(v?.ShippingService, sortOrderIdTemp)));
                    item.AddAttribute(67, "ChildContent", (RenderFragment)BuildShippingServiceItems);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // Cost inputs exist only for FLAT_RATE. With CALCULATED, only the service select
                // is shown per slot.
                if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}")
                {
                    if (!IsManagingProfile)
                    {
                        grid.OpenComponent<MudItem>(76);
                        grid.AddAttribute(77, "xs", 12);
                        grid.AddAttribute(78, "md", 2);
                        grid.AddAttribute(79, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<decimal?>>(80);
                            // Read-only profile values from Model, shown beside the editable
                            // listing values so the two can be compared.
                            item.AddAttribute(81, "Value", GetOriginalShippingServiceCost(sortOrderIdTemp));
                            item.AddAttribute(82, "Label", "Cost (1st item) per Profile ");
                            item.AddAttribute(83, "InputType", InputType.Number);
                            item.AddAttribute(84, "Format", "N2");
                            item.AddAttribute(85, "Disabled", true);
                            item.AddAttribute(86, "Variant", Variant.Outlined);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();

                        grid.OpenComponent<MudItem>(88);
                        grid.AddAttribute(89, "xs", 12);
                        grid.AddAttribute(90, "md", 2);
                        grid.AddAttribute(91, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudTextField<decimal?>>(92);
                            item.AddAttribute(93, "Value", GetOriginalShippingServiceAdditionalCost(sortOrderIdTemp));
                            item.AddAttribute(94, "Label", "Cost (each additional item) per Profile");
                            item.AddAttribute(95, "InputType", InputType.Number);
                            item.AddAttribute(96, "Format", "N2");
                            item.AddAttribute(97, "Disabled", true);
                            item.AddAttribute(98, "Variant", Variant.Outlined);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    grid.OpenComponent<MudItem>(99);
                    grid.AddAttribute(100, "xs", 12);
                    grid.AddAttribute(101, "md", IsManagingProfile ? 3 : 2);
                    grid.AddAttribute(102, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal?>>(103);
                        item.AddAttribute(104, "Value", GetShippingServiceCost(sortOrderIdTemp));
                        item.AddAttribute(105, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, amt => SetShippingServiceCost(amt, sortOrderIdTemp)));
                        item.AddAttribute(106, "Label", "Cost (1st item)");
                        item.AddAttribute(107, "Min", (decimal?)0.0m);
                        item.AddAttribute(108, "Format", "N2");
                        // Slot 1's cost is locked while the first service is free. Other slots are
                        // locked until they hold a recognised service.
                        item.AddAttribute(109, "Disabled", sortOrderIdTemp == 1 ? isFirstShippingServiceFree : GetShippingService(sortOrderIdTemp) == null);
                        item.AddAttribute(110, "Variant", Variant.Outlined);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(112);
                    grid.AddAttribute(113, "xs", 12);
                    grid.AddAttribute(114, "md", IsManagingProfile ? 3 : 2);
                    grid.AddAttribute(115, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudNumericField<decimal?>>(116);
                        item.AddAttribute(117, "Value", GetShippingServiceAdditionalCost(sortOrderIdTemp));
                        item.AddAttribute(118, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, amt => SetShippingServiceAdditionalCost(amt, sortOrderIdTemp)));
                        item.AddAttribute(119, "Label", "Cost (each additional item)");
                        item.AddAttribute(120, "Min", (decimal?)0.0m);
                        item.AddAttribute(121, "Format", "N2");
                        item.AddAttribute(122, "Disabled", sortOrderIdTemp == 1 ? isFirstShippingServiceFree : GetShippingService(sortOrderIdTemp) == null);
                        item.AddAttribute(123, "Variant", Variant.Outlined);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }
            }

            grid.OpenComponent<MudItem>(124);
            grid.AddAttribute(125, "xs", 12);
            grid.AddAttribute(126, "md", 4);
            grid.AddAttribute(127, "lg", 3);
            grid.AddAttribute(128, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSwitch<bool>>(129);
                item.AddAttribute(130, "Color", Color.Primary);
                item.AddAttribute(131, "Label", "First shipping service is free");
                // The free switch needs a recognised service in slot 1, which also keeps
                // SetFirstShippingServiceFree's lookup of slot 1 from failing.
                item.AddAttribute(132, "Disabled", !IsEnabled || GetShippingService(1) == null);
                item.AddAttribute(133, "Value", isFirstShippingServiceFree);
                item.AddAttribute(134, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => OnFreeShippingChanged(v)));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(136);
            grid.AddAttribute(137, "xs", 12);
            grid.AddAttribute(138, "md", 4);
            grid.AddAttribute(139, "lg", 3);
            grid.AddAttribute(140, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<string>>(141);
                item.AddAttribute(142, "Label", "Domestic rate table");
                item.AddAttribute(143, "Variant", Variant.Outlined);
                item.AddAttribute(144, "Clearable", true);
                item.AddAttribute(145, "Strict", true);
                item.AddAttribute(146, "Disabled", !IsEnabled);
                item.AddAttribute(147, "Value", Model.DomesticRateTableId);
                // The rate table id is written straight into Model, and clearing it sets the value
                // passed by the select.
                item.AddAttribute(148, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.DomesticRateTableId = value));
                item.AddAttribute(149, "ChildContent", (RenderFragment)(select =>
                {
                    foreach (var rateTable in AvailableDomesticRateTables)
                    {
                        select.OpenComponent<MudSelectItem<string>>(150);
                        select.AddAttribute(151, "Value", rateTable.RateTableId);
                        select.AddAttribute(152, "ChildContent", (RenderFragment)(content => content.AddContent(153, rateTable.Name)));
                        select.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(155);
            grid.AddAttribute(156, "xs", 12);
            grid.AddAttribute(157, "md", 2);
            grid.AddAttribute(158, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudSelect<int>>(159);
                item.AddAttribute(160, "Label", "Domestic handling time (in days)");
                item.AddAttribute(161, "Variant", Variant.Outlined);
                item.AddAttribute(162, "Clearable", true);
                item.AddAttribute(163, "Strict", true);
                item.AddAttribute(164, "Disabled", !IsEnabled);
                // Handling time ids are bound as ints, so Model.HandlingTime holds the parsed id.
                item.AddAttribute(165, "Value", Model.HandlingTime);
                item.AddAttribute(166, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.HandlingTime = value));
                item.AddAttribute(167, "ChildContent", (RenderFragment)(select =>
                {
                    foreach (var handlingTime in AvailableDomesticHandlingTimes)
                    {
                        select.OpenComponent<MudSelectItem<int>>(168);
                        // Each handling time id must be an integer string; int.Parse throws
                        // FormatException otherwise.
                        select.AddAttribute(169, "Value", int.Parse(handlingTime.Value));
                        select.AddAttribute(170, "ChildContent", (RenderFragment)(content => content.AddContent(171, handlingTime.Name)));
                        select.CloseComponent();
                    }
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            // A handling cost field appears only for CALCULATED and is written straight into
            // Model.
            if (Model.DomesticShippingCostType == ShippingCostTypeEnum.CALCULATED.ToString())
            {
                grid.OpenComponent<MudItem>(172);
                grid.AddAttribute(173, "xs", 12);
                grid.AddAttribute(174, "md", 2);
                grid.AddAttribute(175, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<decimal?>>(176);
                    item.AddAttribute(177, "Label", "Handling cost");
                    item.AddAttribute(178, "Min", (decimal?)0.0m);
                    item.AddAttribute(179, "Format", "N2");
                    item.AddAttribute(180, "Disabled", !IsEnabled);
                    item.AddAttribute(181, "Variant", Variant.Outlined);
                    item.AddAttribute(182, "Value", Model.DomesticPackagingHandlingCosts);
                    item.AddAttribute(183, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.DomesticPackagingHandlingCosts = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }

            // The reset button is shown only in listing mode with flat costs, the only case where
            // overrides are edited.
            if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && !IsManagingProfile)
            {
                grid.OpenComponent<MudItem>(184);
                grid.AddAttribute(185, "xs", 12);
                grid.AddAttribute(186, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTooltip>(187);
                    item.AddAttribute(188, "Text", "Reset all domestic shipping prices to those specified in the Profile");
                    item.AddAttribute(189, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudButton>(190);
                        tooltip.AddAttribute(191, "Color", Color.Primary);
                        tooltip.AddAttribute(192, "Variant", Variant.Filled);
                        tooltip.AddAttribute(193, "Class", "ml-3");
                        // The callback is bound to this component, so after
                        // ResetCostsToProfileCosts it re-renders and the editable fields show
                        // Model's costs again.
                        tooltip.AddAttribute(194, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetCostsToProfileCosts));
                        tooltip.AddAttribute(195, "ChildContent", (RenderFragment)(button => button.AddContent(196, "Reset Costs to Profile Costs")));
                        tooltip.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }
        }

        /// <summary>
        /// Lists only catalog services valid for the current cost type. Flat items show the
        /// description, the business-day range when both bounds exist, and the code. For example,
        /// "Economy" with a range of 1 to 3 and code ECON becomes "Economy (1 to 3 business days)
        /// [ECON]". Calculated items show the description alone.
        /// </summary>
        private void BuildShippingServiceItems(RenderTreeBuilder select)
        {
            foreach (var item in allDomesticShippingServices)
            {
                if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && item.IsForFlatShipping)
                {
                    var description = item.Description;
                    if (item.ShippingTimeMin.HasValue && item.ShippingTimeMax.HasValue)
                    {
                        description += $" ({item.ShippingTimeMin} to {item.ShippingTimeMax} business days)";
                    }
                    description = description + " [" + item.ShippingService + "]";

                    select.OpenComponent<MudSelectItem<eBayShippingServiceResponse>>(68);
                    select.AddAttribute(69, "Value", item);
                    select.AddAttribute(70, "ChildContent", (RenderFragment)(content => content.AddContent(71, description)));
                    select.CloseComponent();
                }
                else if (Model.DomesticShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}" && item.IsForCalculatedShipping)
                {
                    select.OpenComponent<MudSelectItem<eBayShippingServiceResponse>>(72);
                    select.AddAttribute(73, "Value", item);
                    select.AddAttribute(74, "ChildContent", (RenderFragment)(content => content.AddContent(75, item.Description)));
                    select.CloseComponent();
                }
            }
        }
    }
}
