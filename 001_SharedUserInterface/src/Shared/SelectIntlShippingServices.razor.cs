/*
 * Edits the international shipping part of a fulfillment policy: the cost type (flat, calculated
 * or none), the Global Shipping switch, up to five ranked services with their costs and ship-to
 * regions, a rate table and, for calculated shipping, a handling cost. OnInitializedAsync loads
 * the site's international service catalog, the ship-to locations and the user's international
 * rate tables, and sets isInitialized only after all three succeed, so the component stays blank
 * before then or after a failed call. Each service slot is identified by a sort order, and the
 * slot getters and setters look the service up by that number. When IsManagingProfile is true,
 * cost edits write straight into the profile services held in Model; otherwise they go into
 * ShippingCostOverride as per-listing overrides keyed by type and priority, and the profile values
 * are shown read-only beside them. The UI is built by hand in BuildRenderTree, and its event
 * callbacks change Model in place.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi.AccountApi;
using SharedUserInterface.Helpers;
using System.Web;

namespace SharedUserInterface.Shared;

/// <summary>
/// Each slot's state lives in Model and, in listing mode, in ShippingCostOverride; the private
/// fields only hold lookup data loaded once and the two render flags.
/// </summary>
public class SelectIntlShippingServices : BasePage
{
    /// <summary>
    /// Policy being edited; read at init for its site and user, and changed in place by the setters
    /// and callbacks below, so the parent sees edits through the same object.
    /// </summary>
    [Parameter] public WLFulfillmentPolicy Model { get; set; }

    /// <summary>
    /// When false, the radios, switch, service selects, ship-to selects, rate table and handling
    /// cost are disabled; the per-slot cost fields are gated only on whether the slot has a
    /// service.
    /// </summary>
    [Parameter] public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Chooses between two edit modes: true writes costs into the profile services in Model, while
    /// false leaves profile cost values unchanged and records listing-level overrides in
    /// ShippingCostOverride.
    /// </summary>
    [Parameter] public bool IsManagingProfile { get; set; }

    /// <summary>
    /// Holds overrides of any type; only entries whose ShippingServiceType equals INTERNATIONAL,
    /// ignoring case, are read or changed here, and their priority is matched against the slot
    /// number.
    /// </summary>
    [Parameter] public List<ListingShippingCostOverride> ShippingCostOverride { get; set; } = new();

    /// <summary>
    /// International service catalog for the site, sorted by Description; each entry's
    /// IsForFlatShipping and IsForCalculatedShipping flags decide under which cost type it is
    /// offered and matched.
    /// </summary>
    private List<eBayShippingServiceResponse> allIntlShippingServices = new();

    /// <summary>
    /// Ship-to options from the API plus an added Worldwide entry; Name is what gets stored on the
    /// policy and Value is what the select shows.
    /// </summary>
    private List<NameAndValue> availableShipToLocations;

    /// <summary>
    /// The user's rate tables limited to INTERNATIONAL locality and sorted by Name; empty until
    /// init succeeds.
    /// </summary>
    public List<WLRateTable> AvailableIntlRateTables { get; private set; } = new();

    /// <summary>
    /// True only while the cost type is FLAT_RATE or CALCULATED; it gates the whole services grid
    /// and is kept in step by OnInitializedAsync and OnShippingCostTypeChanged.
    /// </summary>
    private bool IsSelectionOfShippingServicesEnabled;

    /// <summary>
    /// Set as the last step of a fully successful init; BuildRenderTree renders nothing while it is
    /// false, which also keeps rendering from reaching availableShipToLocations before that list is
    /// loaded.
    /// </summary>
    private bool isInitialized;

    public SelectIntlShippingServices() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        var apiResponse = await ApiHelper.GetAllIntlShippingServicesForSite(Model.SiteId).ConfigureAwait(false);
        // Each of the three loads stops at its first failed response: the error is shown and the
        // method returns with isInitialized still false, so the component renders nothing instead
        // of half-loaded lists.
        if (!ProcessResponse(apiResponse))
        {
            DisplayError(apiResponse.GetErrorMessages() ?? "");

            return;
        }
        allIntlShippingServices = JTokenToDotNetObject.Convert<List<eBayShippingServiceResponse>>(apiResponse);
        // This order is the option order of every service select, since RenderShippingServiceItems
        // walks this list as it is.
        allIntlShippingServices.Sort((x, y) => x.Description.CompareTo(y.Description));

        apiResponse = await ApiHelper.GetAllShipToLocations(Model.SiteId).ConfigureAwait(false);
        if (!ProcessResponse(apiResponse))
        {
            DisplayError(apiResponse.GetErrorMessages() ?? "");

            return;
        }
        var shipToLocations = JTokenToDotNetObject.Convert<Dictionary<string, List<NameAndValue>>>(apiResponse);
        // The response is expected as an object with a shipToLocations array; the dictionary
        // indexer throws KeyNotFoundException when that key is absent.
        availableShipToLocations = shipToLocations["shipToLocations"];
        // Worldwide is appended after the API locations, so it is the last option in each ship-to
        // select; its Name and Value are equal, so the stored and the shown text match.
        availableShipToLocations.Add(new NameAndValue
        {
            Name = "Worldwide",
            Value = "Worldwide"
        });

        // Rate tables are fetched per user and runtime environment rather than per site, and they
        // cover every locality until filtered below.
        apiResponse = await ApiHelper.GetAllRateTables(Model.eBayUserId, RunTimeEnvironment).ConfigureAwait(false);
        if (!ProcessResponse(apiResponse))
        {
            DisplayError(apiResponse.GetErrorMessages() ?? "");

            return;
        }
        var allRateTables = JTokenToDotNetObject.Convert<List<WLRateTable>>(apiResponse);
        // Locality must equal the enum name exactly; string == is ordinal and case-sensitive,
        // unlike the case-insensitive override type checks elsewhere.
        AvailableIntlRateTables = allRateTables.Where(r => r.Locality == ShippingOptionTypeEnum.INTERNATIONAL.ToString()).ToList();
        AvailableIntlRateTables.Sort((x, y) => x.Name.CompareTo(y.Name));

        // Computed from the loaded policy so an existing flat or calculated policy opens with its
        // services grid shown; NOT_SPECIFIED or any other value hides it.
        IsSelectionOfShippingServicesEnabled = Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" || Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}";

        isInitialized = true;
    }

    /// <summary>
    /// International options are hidden entirely when the policy uses freight shipping or local
    /// pickup; comparing with true treats a null flag as false.
    /// </summary>
    private bool IsIntlShippingAvailable()
    {
        if (Model.Policy.FreightShipping == true || Model.Policy.LocalPickup == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resolves a slot to the catalog entry shown as its select value. The slot's code is matched
    /// only against entries flagged for the current cost type, so the same code can map to nothing
    /// after the type changes. Returns null for an empty slot, an unmatched code, or a cost type
    /// other than FLAT_RATE or CALCULATED. The result also decides whether the slot's cost and
    /// ship-to fields are enabled.
    /// </summary>
    private eBayShippingServiceResponse GetShippingService(int sortOrderId)
    {
        var eBayShippingService = Model.IntlShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
        if (eBayShippingService != null)
        {
            var shippingService = eBayShippingService.ShippingServiceCode;
            eBayShippingServiceResponse eBayShippingServiceResponse = null;
            if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}")
            {
                // The match is an instance from allIntlShippingServices, the same list
                // RenderShippingServiceItems offers as options, so the select can match it to one
                // of its items.
                eBayShippingServiceResponse = allIntlShippingServices.FirstOrDefault(x => x.ShippingService == shippingService && x.IsForFlatShipping);
            }
            else if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}")
            {
                eBayShippingServiceResponse = allIntlShippingServices.FirstOrDefault(x => x.ShippingService == shippingService && x.IsForCalculatedShipping);
            }
            return eBayShippingServiceResponse;
        }

        return null;
    }

    /// <summary>
    /// Value for the editable first-item cost field. In listing mode an international override for
    /// the slot wins, and the profile cost is used when none matches. With an override at priority
    /// 2 costing 12 and a profile slot 2 costing 10, slot 2 shows 12; without the override it shows
    /// 10.
    /// </summary>
    private decimal? GetShippingServiceCost(int sortOrderId)
    {
        if (!IsManagingProfile)
        {
            // In listing mode a null override list returns null at once, so the field shows empty
            // instead of the profile cost.
            if (ShippingCostOverride == null)
            {
                return null;
            }

            foreach (var service in ShippingCostOverride)
            {
                if (service.ShippingServiceType.Equals(ShippingOptionTypeEnum.INTERNATIONAL.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Priorities above 5 are shifted down by 5 in place before the comparison, so
                    // a stored priority of 7 becomes 2 and then counts as slot 2. The change stays
                    // on the shared override object, and the loop stops at the first match,
                    // leaving later entries unshifted in this call.
                    if (service.ShippingServicePriority > 5)
                    {
                        service.ShippingServicePriority -= 5;
                    }
                    if (service.ShippingServicePriority == sortOrderId)
                    {
                        return service.ShippingServiceCost;
                    }
                }
            }
        }

        // Profile fallback; a slot whose ShippingCost is null reads as 0 rather than null, so such
        // a service shows 0.00.
        if (Model.IntlShipping?.ShippingServices != null)
        {
            foreach (var service in Model.IntlShipping.ShippingServices)
            {
                if (service.SortOrder == sortOrderId)
                {
                    // Amounts are stored as strings and parsed with the invariant culture, so
                    // "12.50" gives 12.50 whatever the culture of the running thread; a
                    // non-numeric string makes Convert.ToDecimal throw FormatException.
                    return Convert.ToDecimal(service.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Profile-only version of the cost lookup that ignores overrides; it fills the read-only
    /// profile column and seeds the first-item cost of an override first created from the
    /// additional-cost field.
    /// </summary>
    private decimal? GetOriginalShippingServiceCost(int sortOrderId)
    {
        if (Model.IntlShipping?.ShippingServices != null)
        {
            foreach (var service in Model.IntlShipping.ShippingServices)
            {
                if (service.SortOrder == sortOrderId)
                {
                    return Convert.ToDecimal(service.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Writes a first-item cost typed into a slot. Profile mode overwrites the profile amount,
    /// storing null as "0". Listing mode compares the amount with the profile cost and then
    /// creates, updates, resets or removes the slot's override. Nothing happens when no profile
    /// service has this sort order.
    /// </summary>
    private void SetShippingServiceCost(decimal? amt, int sortOrderId)
    {
        if (Model.IntlShipping?.ShippingServices != null)
        {
            foreach (var service in Model.IntlShipping.ShippingServices)
            {
                if (service.SortOrder == sortOrderId)
                {
                    if (IsManagingProfile)
                    {
                        // ToString with the invariant culture keeps the stored string readable by
                        // the invariant parsing in the getters.
                        service.ShippingCost = new Amount { Value = amt.HasValue ? amt.Value.ToString(CultureInfo.InvariantCulture) : "0" };
                    }
                    else
                    {
                        // A missing profile cost is created as "0" on the profile service itself,
                        // so the comparisons below have a value to parse when no amount existed.
                        var profileServiceCost = (service.ShippingCost ??= new()
                        {
                            Value = "0"
                        });

                        ListingShippingCostOverride updateServiceCost;
                        // An override is written only for a positive amount that differs from the
                        // profile. With a profile cost of 10, typing 12 creates or updates the
                        // override to 12, while typing 10 or 0, or clearing the field, falls to
                        // the branch below, so a listing cannot override the cost down to zero
                        // here.
                        if (amt.HasValue && amt.Value > 0 && decimal.Parse(profileServiceCost.Value, CultureInfo.InvariantCulture) != amt.Value)
                        {
                            // Existence is checked first because GetShippingCostOverrideResponse
                            // adds a new entry when none exists, after which the two cases could
                            // no longer be told apart.
                            var isNewOverride = GetExistingShippingCostOverrideResponse(sortOrderId) == null;
                            updateServiceCost = GetShippingCostOverrideResponse(sortOrderId);
                            updateServiceCost.ShippingServiceCost = amt.Value;
                            if (isNewOverride)
                            {
                                // A fresh override copies the profile's additional cost, or 0 when
                                // the profile has none, so the field the user did not touch keeps
                                // showing the profile value.
                                updateServiceCost.ShippingServiceAdditionalCost = GetOriginalShippingServiceAdditionalCost(sortOrderId) ?? 0;
                            }
                        }
                        else
                        {
                            // Going back to the profile value: an override that already matches
                            // the profile on both amounts is dropped, and otherwise only its
                            // first-item cost is reset to the profile. With a profile of 10 and 3
                            // and an override of 12 and 3, entering 10 resets the cost to 10 and
                            // keeps the override; a later call with 10, 0 or null finds both equal
                            // and removes it.
                            var existingListingShippingServiceCost = GetExistingShippingCostOverrideResponse(sortOrderId);
                            if (existingListingShippingServiceCost != null)
                            {
                                if (existingListingShippingServiceCost.ShippingServiceCost == decimal.Parse(profileServiceCost.Value, CultureInfo.InvariantCulture) && existingListingShippingServiceCost.ShippingServiceAdditionalCost == decimal.Parse(service.AdditionalShippingCost?.Value ?? "0", CultureInfo.InvariantCulture))
                                {
                                    ShippingCostOverride.Remove(existingListingShippingServiceCost);
                                }
                                else
                                {
                                    existingListingShippingServiceCost.ShippingServiceCost = decimal.Parse(profileServiceCost.Value, CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }

                    // Only the first service with this sort order is changed.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Mirror of GetShippingServiceCost for the each-additional-item field, with the same override
    /// precedence and the same in-place priority shift. Its profile fallback differs: a missing or
    /// blank additional cost gives null, so the field shows empty instead of 0.
    /// </summary>
    private decimal? GetShippingServiceAdditionalCost(int sortOrderId)
    {
        if (!IsManagingProfile)
        {
            if (ShippingCostOverride == null)
            {
                return null;
            }

            foreach (var service in ShippingCostOverride)
            {
                if (service.ShippingServiceType.Equals(ShippingOptionTypeEnum.INTERNATIONAL.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Same shift as in GetShippingServiceCost: a stored priority of 8 becomes 3.
                    if (service.ShippingServicePriority > 5)
                    {
                        service.ShippingServicePriority -= 5;
                    }
                    if (service.ShippingServicePriority == sortOrderId)
                    {
                        return service.ShippingServiceAdditionalCost;
                    }
                }
            }
        }
        var shippingService = Model.IntlShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
        if (shippingService != null && shippingService.AdditionalShippingCost != null && !string.IsNullOrWhiteSpace(shippingService.AdditionalShippingCost.Value))
        {
            // Parsed with the invariant culture; a non-numeric string makes decimal.Parse throw
            // FormatException.
            return decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture);
        }

        return null;
    }

    /// <summary>
    /// Profile-only additional cost; it fills the read-only profile column and seeds the additional
    /// cost of an override first created from the first-item field.
    /// </summary>
    private decimal? GetOriginalShippingServiceAdditionalCost(int sortOrderId)
    {
        var shippingService = Model.IntlShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
        if (shippingService != null && shippingService.AdditionalShippingCost != null && !string.IsNullOrWhiteSpace(shippingService.AdditionalShippingCost.Value))
        {
            return decimal.Parse(shippingService.AdditionalShippingCost.Value, CultureInfo.InvariantCulture);
        }

        return null;
    }

    /// <summary>
    /// Same decision flow as SetShippingServiceCost, applied to the each-additional-item amount.
    /// </summary>
    private void SetShippingServiceAdditionalCost(decimal? amt, int sortOrderId)
    {
        if (Model.IntlShipping?.ShippingServices != null)
        {
            foreach (var service in Model.IntlShipping.ShippingServices)
            {
                if (service.SortOrder == sortOrderId)
                {
                    if (IsManagingProfile)
                    {
                        service.AdditionalShippingCost = new Amount { Value = amt.HasValue ? amt.Value.ToString(CultureInfo.InvariantCulture) : "0" };
                    }
                    else
                    {
                        var profileServiceAdditionalCost = (service.AdditionalShippingCost ??= new()
                        {
                            Value = "0"
                        });

                        ListingShippingCostOverride updateServiceCost;
                        // With a profile additional cost of 3, typing 4 stores an override of 4
                        // whose first-item cost is copied from the profile; typing 3 or 0, or
                        // clearing the field, goes back toward the profile value.
                        if (amt.HasValue && amt.Value > 0 && decimal.Parse(profileServiceAdditionalCost.Value, CultureInfo.InvariantCulture) != amt.Value)
                        {
                            var isNewOverride = GetExistingShippingCostOverrideResponse(sortOrderId) == null;
                            updateServiceCost = GetShippingCostOverrideResponse(sortOrderId);
                            updateServiceCost.ShippingServiceAdditionalCost = amt.Value;
                            if (isNewOverride)
                            {
                                // Seeds the other amount from the profile so a new override
                                // carries the profile's first-item cost instead of 0, unless the
                                // profile has none.
                                updateServiceCost.ShippingServiceCost = GetOriginalShippingServiceCost(sortOrderId) ?? 0;
                            }
                        }
                        else
                        {
                            var existingListingShippingServiceCost = GetExistingShippingCostOverrideResponse(sortOrderId);
                            if (existingListingShippingServiceCost != null)
                            {
                                // The override is removed only when both of its amounts equal the
                                // profile's; otherwise just its additional cost is reset, and any
                                // first-item override stays in place.
                                if (existingListingShippingServiceCost.ShippingServiceCost == decimal.Parse(service.ShippingCost?.Value ?? "0", CultureInfo.InvariantCulture) && existingListingShippingServiceCost.ShippingServiceAdditionalCost == decimal.Parse(profileServiceAdditionalCost.Value, CultureInfo.InvariantCulture))
                                {
                                    ShippingCostOverride.Remove(existingListingShippingServiceCost);
                                }
                                else
                                {
                                    existingListingShippingServiceCost.ShippingServiceAdditionalCost = decimal.Parse(profileServiceAdditionalCost.Value, CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns the region names stored on the slot as a set for the multi-select's SelectedValues;
    /// null means the slot has no service or no RegionSet.
    /// </summary>
    private HashSet<string> GetShipToLocations(int sortOrderId)
    {
        var shippingService = Model.IntlShipping?.ShippingServices?.FirstOrDefault(t => t.SortOrder == sortOrderId);
        if (shippingService != null && shippingService.ShipToLocations != null)
        {
            var shipToLocations = new HashSet<string>();
            foreach (var sl in shippingService.ShipToLocations.RegionIncluded)
            {
                shipToLocations.Add(sl.RegionName);
            }

            return shipToLocations;
        }

        return null;
    }

    /// <summary>
    /// Replaces the slot's RegionSet with a new one built from the chosen names in the order given;
    /// an empty selection leaves an empty RegionIncluded list, and a null one removes the
    /// RegionSet. A slot without a service is left as it is.
    /// </summary>
    private void SetShipToLocations(IEnumerable<string> locs, int sortOrderId)
    {
        var shippingService = Model.IntlShipping?.ShippingServices?.Where(t => t.SortOrder == sortOrderId).FirstOrDefault();
        if (shippingService != null)
        {
            if (locs != null)
            {
                shippingService.ShipToLocations = new RegionSet
                {
                    RegionIncluded = new List<Region>()
                };

                foreach (var loc in locs)
                {
                    shippingService.ShipToLocations.RegionIncluded.Add(new Region
                    {
                        RegionName = loc
                    });
                }
            }
            else
            {
                shippingService.ShipToLocations = null;
            }
        }
    }

    /// <summary>
    /// Handles a service pick for a slot. It first makes sure the policy has a list of shipping
    /// options with an INTERNATIONAL entry. A blank code, which is what clearing the select sends,
    /// removes the slot's service and compacts the remaining slots; any other code updates the
    /// slot's service or adds one with this sort order.
    /// </summary>
    private void SetShippingService(string shippingService, int sortOrderId)
    {
        if (Model.Policy.ShippingOptions == null)
        {
            Model.Policy.ShippingOptions = new List<ShippingOption>();
        }

        if (Model.Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == ShippingOptionTypeEnum.INTERNATIONAL.ToString()) == null)
        {
            Model.Policy.ShippingOptions.Add(new ShippingOption
            {
                OptionType = ShippingOptionTypeEnum.INTERNATIONAL.ToString(),
            });
        }

        // First finds a match here because the INTERNATIONAL entry was added just above when it
        // was missing.
        var shippingOption = Model.Policy.ShippingOptions.First(o => o.OptionType == ShippingOptionTypeEnum.INTERNATIONAL.ToString());

        if (string.IsNullOrWhiteSpace(shippingService))
        {
            // The slot's service is found before anything is removed, so nothing changes when the
            // slot was already empty.
            ShippingService ship = null;
            foreach (var service in shippingOption.ShippingServices)
            {
                if (service.SortOrder == sortOrderId)
                {
                    ship = service;
                    break;
                }
            }

            // Removing a service renumbers the rest as 1..n in list order, with no gaps. For
            // example, removing slot 2 of slots 1, 2, 3 turns slot 3 into slot 2. Listing
            // overrides keyed by priority are renumbered with them.
            if (ship != null)
            {
                shippingOption.ShippingServices.Remove(ship);

                var sortOrder = 0;
                foreach (var service in shippingOption.ShippingServices)
                {
                    sortOrder++;
                    service.SortOrder = sortOrder;
                }

                ListingShippingCostOverride.RemoveSlot(ShippingCostOverride, $"{ShippingOptionTypeEnum.INTERNATIONAL}", sortOrderId);
            }

            return;
        }

        shippingOption.ShippingServices ??= new List<ShippingService>();

        // An existing service keeps its sort order, costs and ship-to regions and only its code
        // changes; a new one starts with just a code and a slot, and its costs and regions come
        // from the other setters.
        var ss = Model.IntlShipping.ShippingServices.FirstOrDefault(t => t.SortOrder == sortOrderId);
        if (ss != null)
        {
            ss.ShippingServiceCode = shippingService;
        }
        else
        {
            Model.IntlShipping.ShippingServices.Add(new ShippingService
            {
                ShippingServiceCode = shippingService,
                SortOrder = sortOrderId,
            });
        }
    }

    /// <summary>
    /// Stores the chosen cost type and recomputes the grid flag. Selected codes stay on the policy;
    /// a code not flagged for the new type shows as an empty select because GetShippingService
    /// finds no match for it.
    /// </summary>
    private async Task OnShippingCostTypeChanged(string shippingCostType)
    {
        Model.InternationalShippingCostType = shippingCostType;

        IsSelectionOfShippingServicesEnabled = Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" || Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}";

        // InvokeAsync runs the re-render on the renderer's dispatcher so the fields for the new
        // type appear.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Find-or-create for a slot's international override: it creates the list when it is null and
    /// appends a new entry with the slot as priority when none matches, so callers always get an
    /// object to write into. Matching uses the raw priority, without the shift by 5 that the
    /// getters apply.
    /// </summary>
    private ListingShippingCostOverride GetShippingCostOverrideResponse(int sortOrderId)
    {
        ListingShippingCostOverride response = null;
        if (ShippingCostOverride == null)
        {
            ShippingCostOverride = new();
        }
        else
        {
            foreach (var service in ShippingCostOverride)
            {
                if (service.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.INTERNATIONAL}", StringComparison.InvariantCultureIgnoreCase) && service.ShippingServicePriority == sortOrderId)
                {
                    response = service;
                    break;
                }
            }
        }

        if (response == null)
        {
            response = new ListingShippingCostOverride
            {
                ShippingServiceType = $"{ShippingOptionTypeEnum.INTERNATIONAL}",
                ShippingServicePriority = sortOrderId
            };
            ShippingCostOverride.Add(response);
        }

        return response;
    }

    /// <summary>
    /// Lookup only: returns the slot's international override or null and never adds to the list,
    /// which lets the setters tell whether an override is new.
    /// </summary>
    private ListingShippingCostOverride GetExistingShippingCostOverrideResponse(int sortOrderId)
    {
        ListingShippingCostOverride response = null;

        if (ShippingCostOverride != null)
        {
            foreach (var service in ShippingCostOverride)
            {
                if (service.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.INTERNATIONAL}", StringComparison.InvariantCultureIgnoreCase) && service.ShippingServicePriority == sortOrderId)
                {
                    response = service;
                    break;
                }
            }
        }

        return response;
    }

    /// <summary>
    /// Drops every international override so each flat-rate slot shows the profile costs again;
    /// domestic entries stay. Matches are gathered into a separate list first because removing from
    /// ShippingCostOverride while enumerating it would throw InvalidOperationException.
    /// </summary>
    private void ResetCostsToProfileCosts()
    {
        if (ShippingCostOverride != null)
        {
            List<ListingShippingCostOverride> intlCostOverride = new List<ListingShippingCostOverride>();
            foreach (var service in ShippingCostOverride)
            {
                if (service.ShippingServiceType.Equals($"{ShippingOptionTypeEnum.INTERNATIONAL}", StringComparison.InvariantCultureIgnoreCase))
                {
                    intlCostOverride.Add(service);
                }
            }

            foreach (var service in intlCostOverride)
            {
                ShippingCostOverride.Remove(service);
            }
        }
    }

    /// <summary>
    /// Builds the UI by hand with RenderTreeBuilder. The numbers passed to each call are fixed
    /// sequence numbers that Blazor uses to diff renders; they repeat on each pass of the slot
    /// loop, as Blazor expects inside loops. Nothing renders before a successful init or when
    /// freight shipping or local pickup is on.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!isInitialized || !IsIntlShippingAvailable())
        {
            return;
        }

        // Header grid: the title, the cost-type radios and the Global Shipping switch, shown
        // whenever the component renders at all.
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerGrid =>
        {
            headerGrid.OpenComponent<MudItem>(3);
            headerGrid.AddComponentParameter(4, "xs", 12);
            headerGrid.AddAttribute(5, "ChildContent", (RenderFragment)(titleItem =>
            {
                titleItem.OpenComponent<MudText>(6);
                titleItem.AddComponentParameter(7, "Typo", Typo.h6);
                titleItem.AddAttribute(8, "ChildContent", (RenderFragment)(titleText => titleText.AddContent(9, "International Shipping")));
                titleItem.CloseComponent();
            }));
            headerGrid.CloseComponent();

            headerGrid.OpenComponent<MudItem>(11);
            headerGrid.AddComponentParameter(12, "xs", 12);
            headerGrid.AddAttribute(13, "ChildContent", (RenderFragment)(costTypeItem =>
            {
                costTypeItem.OpenComponent<MudRadioGroup<string>>(14);
                costTypeItem.AddComponentParameter(15, "Value", Model.InternationalShippingCostType);
                // Picking a radio goes through OnShippingCostTypeChanged so the grid flag follows
                // the new type.
                costTypeItem.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, OnShippingCostTypeChanged));
                costTypeItem.AddAttribute(17, "ChildContent", (RenderFragment)(radioGroup =>
                {
                    radioGroup.OpenComponent<MudRadio<string>>(18);
                    radioGroup.AddComponentParameter(19, "Color", Color.Primary);
                    radioGroup.AddComponentParameter(20, "Value", ShippingCostTypeEnum.FLAT_RATE.ToString());
                    radioGroup.AddComponentParameter(21, "Disabled", !IsEnabled);
                    radioGroup.AddComponentParameter(22, "ChildContent", (RenderFragment)(flatRadio => flatRadio.AddContent(23, "Flat")));
                    radioGroup.CloseComponent();

                    radioGroup.OpenComponent<MudRadio<string>>(25);
                    radioGroup.AddComponentParameter(26, "Color", Color.Primary);
                    radioGroup.AddComponentParameter(27, "Value", ShippingCostTypeEnum.CALCULATED.ToString());
                    radioGroup.AddComponentParameter(28, "Disabled", !IsEnabled);
                    radioGroup.AddComponentParameter(29, "ChildContent", (RenderFragment)(calculatedRadio => calculatedRadio.AddContent(30, "Calculated")));
                    radioGroup.CloseComponent();

                    radioGroup.OpenComponent<MudRadio<string>>(32);
                    radioGroup.AddComponentParameter(33, "Color", Color.Primary);
                    // Choosing NOT_SPECIFIED hides the services grid because
                    // IsSelectionOfShippingServicesEnabled becomes false.
                    radioGroup.AddComponentParameter(34, "Value", ShippingCostTypeEnum.NOT_SPECIFIED.ToString());
                    radioGroup.AddComponentParameter(35, "Disabled", !IsEnabled);
                    radioGroup.AddComponentParameter(36, "ChildContent", (RenderFragment)(noneRadio => noneRadio.AddContent(37, "No international shipping")));
                    radioGroup.CloseComponent();
                }));
                costTypeItem.CloseComponent();
            }));
            headerGrid.CloseComponent();

            headerGrid.OpenComponent<MudItem>(39);
            headerGrid.AddComponentParameter(40, "xs", 12);
            headerGrid.AddAttribute(41, "ChildContent", (RenderFragment)(globalShippingItem =>
            {
                globalShippingItem.OpenComponent<MudSwitch<bool>>(42);
                globalShippingItem.AddComponentParameter(43, "Color", Color.Primary);
                globalShippingItem.AddComponentParameter(44, "Disabled", !IsEnabled);
                globalShippingItem.AddComponentParameter(45, "Label", "Global Shipping Program");
                globalShippingItem.AddComponentParameter(46, "Value", Model.GlobalShipping);
                // Turning the switch on lowers the shown slots from 5 to 4 on the next render; a
                // service already in slot 5 stays on the policy but is no longer shown.
                globalShippingItem.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.GlobalShipping = value));
                globalShippingItem.CloseComponent();
            }));
            headerGrid.CloseComponent();
        }));
        builder.CloseComponent();

        // Services grid: one row per slot, then the rate table row and, for flat-rate listings,
        // the reset button.
        if (IsSelectionOfShippingServicesEnabled)
        {
            builder.OpenComponent<MudGrid>(48);
            builder.AddComponentParameter(49, "Spacing", 2);
            builder.AddAttribute(50, "ChildContent", (RenderFragment)(servicesGrid =>
            {
                // Listing mode adds a notice that cost edits apply to this listing only.
                if (!IsManagingProfile)
                {
                    servicesGrid.OpenComponent<MudItem>(51);
                    servicesGrid.AddComponentParameter(52, "xs", 12);
                    servicesGrid.AddAttribute(53, "ChildContent", (RenderFragment)(noticeItem =>
                    {
                        noticeItem.OpenComponent<MudInputLabel>(54);
                        noticeItem.AddComponentParameter(55, "Style", "color: blue; font-weight: bold");
                        noticeItem.AddAttribute(56, "ChildContent", (RenderFragment)(noticeText => noticeText.AddContent(57, "*** You can edit the international shipping cost(s) below just for this listing only. ***")));
                        noticeItem.CloseComponent();
                    }));
                    servicesGrid.CloseComponent();
                }

                // Slot count: 5, or 4 with Global Shipping on.
                var serviceCount = 5;
                if (Model.GlobalShipping)
                {
                    serviceCount = 4;
                }

                for (var index = 1; index <= serviceCount; index++)
                {
                    // Copy of the loop variable for the lambdas below, which run later at render
                    // time or on events; capturing index itself would give every slot its final
                    // value, 6 or 5.
                    var sortOrderIdTemp = index;

                    servicesGrid.OpenComponent<MudItem>(58);
                    servicesGrid.AddComponentParameter(59, "xs", 12);
                    // In listing flat-rate mode the widths are 3 + 2 + 2 + 2 + 2 + 1 = 12, and in
                    // profile flat-rate mode 6 + 2 + 2 + 2 = 12, so each slot fills one row on
                    // medium screens.
                    servicesGrid.AddComponentParameter(60, "md", IsManagingProfile ? 6 : 3);
                    servicesGrid.AddAttribute(61, "ChildContent", (RenderFragment)(serviceItem =>
                    {
                        serviceItem.OpenComponent<MudSelect<eBayShippingServiceResponse>>(62);
                        serviceItem.AddComponentParameter(63, "Placeholder", $"Shipping Service - {sortOrderIdTemp}");
                        serviceItem.AddComponentParameter(64, "Variant", Variant.Outlined);
                        serviceItem.AddComponentParameter(65, "Clearable", true);
                        serviceItem.AddComponentParameter(66, "Strict", true);
                        serviceItem.AddComponentParameter(67, "Disabled", !IsEnabled);
                        serviceItem.AddComponentParameter(68, "Value", GetShippingService(sortOrderIdTemp));
                        // Passes the picked entry's code, or null when the select is cleared,
                        // which SetShippingService treats as removing the slot.
                        serviceItem.AddComponentParameter(69, "ValueChanged", EventCallback.Factory.Create<eBayShippingServiceResponse>(this, selected => SetShippingService(selected?.ShippingService, sortOrderIdTemp)));
                        serviceItem.AddAttribute(70, "ChildContent", (RenderFragment)RenderShippingServiceItems);
                        serviceItem.CloseComponent();
                    }));
                    servicesGrid.CloseComponent();

                    // Cost fields exist only for flat rate; calculated shipping shows no per-slot
                    // cost fields.
                    if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}")
                    {
                        // Listing mode shows the profile amounts read-only next to the editable
                        // ones for comparison.
                        if (!IsManagingProfile)
                        {
                            servicesGrid.OpenComponent<MudItem>(79);
                            servicesGrid.AddComponentParameter(80, "xs", 12);
                            servicesGrid.AddComponentParameter(81, "md", 2);
                            servicesGrid.AddAttribute(82, "ChildContent", (RenderFragment)(profileCostItem =>
                            {
                                profileCostItem.OpenComponent<MudTextField<decimal?>>(83);
                                profileCostItem.AddComponentParameter(84, "Value", GetOriginalShippingServiceCost(sortOrderIdTemp));
                                profileCostItem.AddComponentParameter(85, "Label", "Cost (1st item) per Profile ");
                                profileCostItem.AddComponentParameter(86, "InputType", InputType.Number);
                                profileCostItem.AddComponentParameter(87, "Format", "N2");
                                profileCostItem.AddComponentParameter(88, "Disabled", true);
                                profileCostItem.AddComponentParameter(89, "Variant", Variant.Outlined);
                                profileCostItem.CloseComponent();
                            }));
                            servicesGrid.CloseComponent();

                            servicesGrid.OpenComponent<MudItem>(91);
                            servicesGrid.AddComponentParameter(92, "xs", 12);
                            servicesGrid.AddComponentParameter(93, "md", 2);
                            servicesGrid.AddAttribute(94, "ChildContent", (RenderFragment)(profileAdditionalCostItem =>
                            {
                                profileAdditionalCostItem.OpenComponent<MudTextField<decimal?>>(95);
                                profileAdditionalCostItem.AddComponentParameter(96, "Value", GetOriginalShippingServiceAdditionalCost(sortOrderIdTemp));
                                profileAdditionalCostItem.AddComponentParameter(97, "Label", "Cost (each additional item) per Profile ");
                                profileAdditionalCostItem.AddComponentParameter(98, "InputType", InputType.Number);
                                profileAdditionalCostItem.AddComponentParameter(99, "Format", "N2");
                                profileAdditionalCostItem.AddComponentParameter(100, "Disabled", true);
                                profileAdditionalCostItem.AddComponentParameter(101, "Variant", Variant.Outlined);
                                profileAdditionalCostItem.CloseComponent();
                            }));
                            servicesGrid.CloseComponent();
                        }

                        servicesGrid.OpenComponent<MudItem>(102);
                        servicesGrid.AddComponentParameter(103, "xs", 12);
                        servicesGrid.AddComponentParameter(104, "md", 2);
                        servicesGrid.AddAttribute(105, "ChildContent", (RenderFragment)(costItem =>
                        {
                            costItem.OpenComponent<MudNumericField<decimal?>>(106);
                            // Shows the slot's override in listing mode when one exists, and the
                            // profile cost otherwise; edits go to SetShippingServiceCost.
                            costItem.AddComponentParameter(107, "Value", GetShippingServiceCost(sortOrderIdTemp));
                            costItem.AddComponentParameter(108, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, amt => SetShippingServiceCost(amt, sortOrderIdTemp)));
                            costItem.AddComponentParameter(109, "Label", "Cost (1st item)");
                            costItem.AddComponentParameter(110, "Min", (decimal?)0.0m);
                            costItem.AddComponentParameter(111, "Format", "N2");
                            // The field is enabled once the slot has a service matching the
                            // current cost type; IsEnabled does not enter into it.
                            costItem.AddComponentParameter(112, "Disabled", GetShippingService(sortOrderIdTemp) == null);
                            costItem.AddComponentParameter(113, "Variant", Variant.Outlined);
                            costItem.CloseComponent();
                        }));
                        servicesGrid.CloseComponent();

                        servicesGrid.OpenComponent<MudItem>(115);
                        servicesGrid.AddComponentParameter(116, "xs", 12);
                        servicesGrid.AddComponentParameter(117, "md", 2);
                        servicesGrid.AddAttribute(118, "ChildContent", (RenderFragment)(additionalCostItem =>
                        {
                            additionalCostItem.OpenComponent<MudNumericField<decimal?>>(119);
                            // Same lookup for the additional cost, with edits going to
                            // SetShippingServiceAdditionalCost.
                            additionalCostItem.AddComponentParameter(120, "Value", GetShippingServiceAdditionalCost(sortOrderIdTemp));
                            additionalCostItem.AddComponentParameter(121, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, amt => SetShippingServiceAdditionalCost(amt, sortOrderIdTemp)));
                            additionalCostItem.AddComponentParameter(122, "Label", "Cost (each additional item)");
                            additionalCostItem.AddComponentParameter(123, "Min", (decimal?)0.0m);
                            additionalCostItem.AddComponentParameter(124, "Format", "N2");
                            additionalCostItem.AddComponentParameter(125, "Disabled", GetShippingService(sortOrderIdTemp) == null);
                            additionalCostItem.AddComponentParameter(126, "Variant", Variant.Outlined);
                            additionalCostItem.CloseComponent();
                        }));
                        servicesGrid.CloseComponent();
                    }

                    servicesGrid.OpenComponent<MudItem>(127);
                    servicesGrid.AddComponentParameter(128, "xs", 12);
                    servicesGrid.AddComponentParameter(129, "md", IsManagingProfile ? 2 : 1);
                    servicesGrid.AddAttribute(130, "ChildContent", (RenderFragment)(locationsItem =>
                    {
                        locationsItem.OpenComponent<MudSelect<string>>(131);
                        // SelectedValues are region names; each option's value is the location's
                        // Name, while its Value property is the shown text.
                        locationsItem.AddComponentParameter(132, "SelectedValues", GetShipToLocations(sortOrderIdTemp));
                        locationsItem.AddComponentParameter(133, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, locs => SetShipToLocations(locs, sortOrderIdTemp)));
                        locationsItem.AddComponentParameter(134, "Label", "Ship to Locations");
                        locationsItem.AddComponentParameter(135, "Variant", Variant.Outlined);
                        // Disabled when the component is disabled or the slot has no matching
                        // service, so regions cannot be set on an empty slot.
                        locationsItem.AddComponentParameter(136, "Disabled", !IsEnabled || GetShippingService(sortOrderIdTemp) == null);
                        locationsItem.AddComponentParameter(137, "MultiSelection", true);
                        locationsItem.AddComponentParameter(138, "SelectAll", true);
                        locationsItem.AddComponentParameter(139, "AnchorOrigin", Origin.BottomLeft);
                        locationsItem.AddComponentParameter(140, "TransformOrigin", Origin.TopLeft);
                        locationsItem.AddComponentParameter(141, "Strict", true);
                        locationsItem.AddAttribute(142, "ChildContent", (RenderFragment)(locationsSelect =>
                        {
                            foreach (var location in availableShipToLocations)
                            {
                                locationsSelect.OpenComponent<MudSelectItem<string>>(143);
                                locationsSelect.AddComponentParameter(144, "Value", location.Name);
                                locationsSelect.AddComponentParameter(145, "ChildContent", (RenderFragment)(locationText => locationText.AddContent(146, location.Value)));
                                locationsSelect.CloseComponent();
                            }
                        }));
                        locationsItem.CloseComponent();
                    }));
                    servicesGrid.CloseComponent();
                }

                servicesGrid.OpenComponent<MudItem>(147);
                servicesGrid.AddComponentParameter(148, "xs", 12);
                servicesGrid.AddAttribute(149, "ChildContent", (RenderFragment)(rateTableItem =>
                {
                    // Rate table row: the international rate table select and, for calculated
                    // shipping, the handling cost.
                    rateTableItem.OpenComponent<MudGrid>(150);
                    rateTableItem.AddComponentParameter(151, "Spacing", 1);
                    rateTableItem.AddAttribute(152, "ChildContent", (RenderFragment)(rateTableGrid =>
                    {
                        rateTableGrid.OpenComponent<MudItem>(153);
                        rateTableGrid.AddComponentParameter(154, "xs", 12);
                        rateTableGrid.AddComponentParameter(155, "md", 4);
                        rateTableGrid.AddComponentParameter(156, "Style", "margin-top:auto;");
                        rateTableGrid.AddAttribute(157, "ChildContent", (RenderFragment)(rateTableSelectItem =>
                        {
                            rateTableSelectItem.OpenComponent<MudSelect<string>>(158);
                            rateTableSelectItem.AddComponentParameter(159, "Label", "International rate table");
                            rateTableSelectItem.AddComponentParameter(160, "Variant", Variant.Outlined);
                            rateTableSelectItem.AddComponentParameter(161, "Clearable", true);
                            rateTableSelectItem.AddComponentParameter(162, "Strict", true);
                            rateTableSelectItem.AddComponentParameter(163, "Disabled", !IsEnabled);
                            rateTableSelectItem.AddComponentParameter(164, "Value", Model.InternationalRateTableId);
                            // Stores the chosen RateTableId straight on Model.
                            rateTableSelectItem.AddComponentParameter(165, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Model.InternationalRateTableId = value));
                            rateTableSelectItem.AddAttribute(166, "ChildContent", (RenderFragment)(rateTableSelect =>
                            {
                                foreach (var rateTable in AvailableIntlRateTables)
                                {
                                    rateTableSelect.OpenComponent<MudSelectItem<string>>(167);
                                    rateTableSelect.AddComponentParameter(168, "Value", rateTable.RateTableId);
                                    rateTableSelect.AddComponentParameter(169, "ChildContent", (RenderFragment)(rateTableText => rateTableText.AddContent(170, rateTable.Name)));
                                    rateTableSelect.CloseComponent();
                                }
                            }));
                            rateTableSelectItem.CloseComponent();
                        }));
                        rateTableGrid.CloseComponent();

                        // Handling cost is shown only for calculated shipping; under flat rate it
                        // is neither shown nor changed here.
                        if (Model.InternationalShippingCostType == ShippingCostTypeEnum.CALCULATED.ToString())
                        {
                            rateTableGrid.OpenComponent<MudItem>(171);
                            rateTableGrid.AddComponentParameter(172, "xs", 12);
                            rateTableGrid.AddComponentParameter(173, "md", 2);
                            rateTableGrid.AddAttribute(174, "ChildContent", (RenderFragment)(handlingCostItem =>
                            {
                                handlingCostItem.OpenComponent<MudNumericField<decimal?>>(175);
                                handlingCostItem.AddComponentParameter(176, "Label", "Handling cost");
                                handlingCostItem.AddComponentParameter(177, "Min", (decimal?)0.0m);
                                handlingCostItem.AddComponentParameter(178, "Format", "N2");
                                handlingCostItem.AddComponentParameter(179, "Disabled", !IsEnabled);
                                handlingCostItem.AddComponentParameter(180, "Variant", Variant.Outlined);
                                handlingCostItem.AddComponentParameter(181, "Value", Model.InternationalPackagingHandlingCosts);
                                handlingCostItem.AddComponentParameter(182, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.InternationalPackagingHandlingCosts = value));
                                handlingCostItem.CloseComponent();
                            }));
                            rateTableGrid.CloseComponent();
                        }
                    }));
                    rateTableItem.CloseComponent();
                }));
                servicesGrid.CloseComponent();

                // The reset button appears only for flat-rate listings, where cost overrides can
                // be entered; it calls ResetCostsToProfileCosts, and the callback's re-render then
                // shows the profile values.
                if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && !IsManagingProfile)
                {
                    servicesGrid.OpenComponent<MudItem>(183);
                    servicesGrid.AddComponentParameter(184, "xs", 12);
                    servicesGrid.AddAttribute(185, "ChildContent", (RenderFragment)(resetItem =>
                    {
                        resetItem.OpenComponent<MudTooltip>(186);
                        resetItem.AddComponentParameter(187, "Text", "Reset all international shipping prices to those specified in the Profile");
                        resetItem.AddAttribute(188, "ChildContent", (RenderFragment)(resetTooltip =>
                        {
                            resetTooltip.OpenComponent<MudButton>(189);
                            resetTooltip.AddComponentParameter(190, "Color", Color.Primary);
                            resetTooltip.AddComponentParameter(191, "Variant", Variant.Filled);
                            resetTooltip.AddComponentParameter(192, "Class", "ml-3");
                            resetTooltip.AddComponentParameter(193, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetCostsToProfileCosts));
                            resetTooltip.AddAttribute(194, "ChildContent", (RenderFragment)(resetText => resetText.AddContent(195, "Reset Costs to Profile Costs")));
                            resetTooltip.CloseComponent();
                        }));
                        resetItem.CloseComponent();
                    }));
                    servicesGrid.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Renders the options for each slot's service select, taking entries from the sorted catalog
    /// that carry the flag for the current cost type. Flat-rate options add the transit range when
    /// both bounds exist, plus the service code in brackets: a description of Economy with times 6
    /// and 10 and code X reads "Economy (6 to 10 business days) [X]". Calculated options show the
    /// description alone. Sequence numbers 71 to 78 follow the parent select's 70.
    /// </summary>
    private void RenderShippingServiceItems(RenderTreeBuilder builder)
    {
        foreach (var item in allIntlShippingServices)
        {
            if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.FLAT_RATE}" && item.IsForFlatShipping)
            {
                var description = item.Description;
                if (item.ShippingTimeMin.HasValue && item.ShippingTimeMax.HasValue)
                {
                    description += $" ({item.ShippingTimeMin} to {item.ShippingTimeMax} business days)";
                }
                description = description + " [" + item.ShippingService + "]";

                builder.OpenComponent<MudSelectItem<eBayShippingServiceResponse>>(71);
                builder.AddComponentParameter(72, "Value", item);
                builder.AddComponentParameter(73, "ChildContent", (RenderFragment)(flatText => flatText.AddContent(74, description)));
                builder.CloseComponent();
            }
            else if (Model.InternationalShippingCostType == $"{ShippingCostTypeEnum.CALCULATED}" && item.IsForCalculatedShipping)
            {
                builder.OpenComponent<MudSelectItem<eBayShippingServiceResponse>>(75);
                builder.AddComponentParameter(76, "Value", item);
                builder.AddComponentParameter(77, "ChildContent", (RenderFragment)(calculatedText => calculatedText.AddContent(78, item.Description)));
                builder.CloseComponent();
            }
        }
    }
}
