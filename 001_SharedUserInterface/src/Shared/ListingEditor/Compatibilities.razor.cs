/*
 * Lets a user build the vehicle compatibility table for the listing held by the cascading
 * SinglePageEditor. At start-up it loads eBay's search property names for the category's vehicle
 * type, then the values for the first name, then turns the listing's saved compatibilities into
 * table rows. The dropdowns fill one level at a time: picking values at one level clears every
 * deeper level and asks eBay for the next level, filtered by all the selections made so far.
 * Generate, KType entry and the saved rows all add to CompatibilityTable through
 * mapOfCompatibilityItemByItsValues, which keeps one row per key. A messenger handler registered
 * in the constructor repeats the load sequence when this listing's primary category details
 * change.
 */
#pragma warning disable BL0005
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Models;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor;

public partial class Compatibilities : BasePage
{
    /// <summary>
    /// Holds the values offered for each search display name, added in SearchNames order, so Count
    /// is the number of levels loaded so far and sets the next DisplaySequence. It is null when the
    /// category has no search names.
    /// </summary>
    private Dictionary<string, List<string>>? AvailableSearchValuesByDisplayName;

    /// <summary>
    /// Rows shown in the table. Every add and delete also updates
    /// mapOfCompatibilityItemByItsValues, so both hold the same rows.
    /// </summary>
    internal List<CompatibilityItem> CompatibilityTable { get; set; } = new List<CompatibilityItem>();
    /// <summary>
    /// Holds one entry per row, so a key that is already present is never added twice. For example,
    /// values "Ford", "", "Focus" give the key "Ford:Focus" because blank values are skipped. Rows
    /// entered as KTypes use the KType alone as their key.
    /// </summary>
    private Dictionary<string, CompatibilityItem> mapOfCompatibilityItemByItsValues = new Dictionary<string, CompatibilityItem>(); // Key is concatenation of the compatibility values
    /// <summary>
    /// Filled once in OnInitializedAsync and searched by GetValue, so GetValue must not run before
    /// initialization.
    /// </summary>
    private PropertyInfo[] props = null!;
    private readonly List<CompatibilityItem> SelectedRows = new List<CompatibilityItem>();
    /// <summary>
    /// Maps each display name to the values the user picked at that level. Only levels with at
    /// least one picked value are kept, and every level after a changed one is removed.
    /// </summary>
    private readonly Dictionary<string, List<string>> SelectedSearchValuesByDisplayName = new Dictionary<string, List<string>>();
    /// <summary>
    /// The vehicle type whose search names were last loaded. OnPrimaryCategoryDetailsChanged
    /// compares against it so that search names are not fetched again for the same type.
    /// </summary>
    private string? prevCompatibleVehicleType = null;

    /// <summary>
    /// SearchNames are the displayed eBay properties used to filter compatibilities
    /// </summary>
    internal List<eBayCompatibilitySearchName>? SearchNames { get; set; }
    private string? lastNamePopulated;
    private int idx;
    private MudTable<CompatibilityItem> table = null!;

    #region Parameters

    /// <summary>
    /// Every Listing read goes through this editor, so it must be supplied before
    /// OnInitializedAsync runs.
    /// </summary>
    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; } = null!;
    /// <summary>
    /// The Save button appears only when a parent binds this callback (see ToShowSaveButton).
    /// </summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    #endregion Parameters

    #region Private Properties

    /// <summary>
    /// Read from the editor on each access, so a category change made elsewhere is seen on the next
    /// read.
    /// </summary>
    private ListingResponse Listing => SinglePageEditor.Listing;
    /// <summary>
    /// Set to true only after the whole initialization sequence has finished.
    /// </summary>
    private bool IsInitialized { get; set; } = false;
    /// <summary>
    /// False when the category details have not been loaded.
    /// </summary>
    private bool IsKTypeSupported => Listing.EditorSupport.PrimaryCategoryDetails?.SupportsKTypes ?? false;

    #endregion Private Properties
    /// <summary>
    /// The handler runs on the messenger's calling thread. Because WeakReferenceMessenger keeps
    /// only a weak reference to this recipient, the registration does not keep the component alive.
    /// </summary>
    public Compatibilities() : base(false)
    {
        // Register the message handler that receives PrimaryCategoryDetailsChanged messages. The handler is a simple lambda function
        WeakReferenceMessenger.Default.Register<PrimaryCategoryDetailsChangedMessage>(this, async (r, m) =>
        {
            // The default messenger is shared by every open editor, so messages for other listings
            // are ignored.
            if (m.ListingId == Listing.ListingId)
            {
                // Names and values are reloaded first, because the table rebuild below maps values
                // to columns through SearchNames.
                await OnPrimaryCategoryDetailsChanged().ConfigureAwait(false);

                BuildCompatibilityTableFromSelectedCompatibilities();

                // StateHasChanged is routed through InvokeAsync so it runs on the renderer's
                // context rather than the messenger's thread.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        });
    }

    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine("Started Compatibilities->OnInitializedAsync()");
        // Records the starting type so that a later change message carrying the same type does not
        // trigger a reload.
        prevCompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails?.CompatibleVehicleType;

        await base.OnInitializedAsync().ConfigureAwait(false);

        var type = typeof(CompatibilityItem);
        // Cached so that GetValue can look up properties by name without calling reflection on
        // every cell.
        props = type.GetProperties();

        // From the primary category id, get the names of properties to select for compatibilities
        await PopulateAvailableSearchNames().ConfigureAwait(false);

        // Get the default values in the drop down list boxes - like make, year
        await PopulateDefaultSearchValues().ConfigureAwait(false);

        // Runs last because it needs SearchNames to place each value in its column.
        BuildCompatibilityTableFromSelectedCompatibilities();

        IsInitialized = true;

        ConsoleWriteLine("Completed Compatibilities->OnInitializedAsync()");
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        // Logs only the renders after the first one.
        if (firstRender == false)
            ConsoleWriteLine("Compatibilities->OnAfterRenderAsync()");

        return base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// Reloads search names and first-level values only for a leaf category that has a vehicle type
    /// different from the last one loaded. For example, a previous type A with a new type A skips
    /// the reload, while a new type B reloads. If the new category has no vehicle type, the loaded
    /// names and values stay as they were. The recorded type is updated in every case.
    /// </summary>
    internal async Task OnPrimaryCategoryDetailsChanged()
    {
        // Populate the search names again since the primary category id has changed to one that supports compatibilities
        if (Listing.EditorSupport.PrimaryCategoryDetails != null && Listing.EditorSupport.PrimaryCategoryDetails.LeafCategory &&
            string.IsNullOrWhiteSpace(Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType) == false)
        {
            // Only get the search names if the prev compat vehicle type is blank or different
            if (string.IsNullOrWhiteSpace(prevCompatibleVehicleType) || Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType != prevCompatibleVehicleType)
            {
                await PopulateAvailableSearchNames().ConfigureAwait(false);
                await PopulateDefaultSearchValues().ConfigureAwait(false);
            }
        }
        if (Listing.EditorSupport.PrimaryCategoryDetails == null)
        {
            // Storing an empty string makes the next category that has a vehicle type count as
            // changed.
            prevCompatibleVehicleType = string.Empty;
        }
        else
        {
            prevCompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType;
        }
    }

    /// <summary>
    /// Call eBay GetCompatibilityPropertyNames to get the names of the properties
    /// displayed in the dropdown lists to compose a search for compatibilities
    /// </summary>
    /// <returns></returns>
    private async Task PopulateAvailableSearchNames()
    {
        // With no category details, SearchNames keeps its current value.
        if (Listing.EditorSupport.PrimaryCategoryDetails == null)
            return;

        if (string.IsNullOrWhiteSpace(Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType) == false)
        {
            var response = await ApiHelper.GetCompatibilitySearchNames(Listing.Site, Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType).ConfigureAwait(false);

            // When ProcessResponse returns false, SearchNames keeps its previous value.
            if (ProcessResponse(response))
            {
                SearchNames = response.Convert<List<eBayCompatibilitySearchName>>();
            }
        }
        else
        {
            // A null value makes PopulateDefaultSearchValues and
            // BuildCompatibilityTableFromSelectedCompatibilities skip their work.
            SearchNames = null;
        }
    }

    /// <summary>
    /// Gets default compatibilities for the selected category from eBay. 
    /// The DisplaySequence is 1
    /// The PropertyNames to filter compatibilities are blank so we get all compatibilities.
    /// We just take the PropertyValues1 and use them in the dropdown list box for the #1 name.
    /// </summary>
    /// <returns></returns>
    private async Task PopulateDefaultSearchValues()
    {
        // Level 1 needs no property filters, so only the site, the vehicle type and
        // DisplaySequence 1 are sent.
        if (SearchNames != null && SearchNames.Count > 0)
        {
            // Get the first set of compatibility values - we're going to build a map of SearchName:AvailableSearchValue
            eBayCompatibilitySearchValueRequest request = new eBayCompatibilitySearchValueRequest()
            {
                SiteId = Listing.Site,
                CompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails!.CompatibleVehicleType!,
                DisplaySequence = 1
            };

            var response = await ApiHelper.GetCompatibilitySearchValues(request).ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                eBayCompatibilitySearchValueResponse? res = response.Convert<eBayCompatibilitySearchValueResponse>();
                // Replaces the whole dictionary with a single entry. This resets Count to 1, so
                // the next level request uses DisplaySequence 2.
                AvailableSearchValuesByDisplayName = new Dictionary<string, List<string>>() { { SearchNames![0].DisplayName!, res!.PropertyValues1.ToList() } };
            }
        }
        else
        {
            AvailableSearchValuesByDisplayName = null;
        }
    }

    /// <summary>
    /// Builds a Compatibility Table of Key:Value pairs where the Key are the values of the selected SearchNames in order and the Value is the Notes
    /// Many of the Keys feature different value combos which is why the table is built via unique Keys.
    /// </summary>
    private void BuildCompatibilityTableFromSelectedCompatibilities()
    {
        // Without search names there is no column order, so the current table is left unchanged.
        if (SearchNames == null)
            return;

        if (SearchNames.Count == 0)
            return;

        // When the listing has no compatibilities, the current table and map are kept.
        if (Listing.Compatibilities != null && Listing.Compatibilities.Count > 0)
        {
            // Both collections are replaced together, so rebuilding after a category change does
            // not duplicate rows. Rows added in this session are dropped.
            CompatibilityTable = new List<CompatibilityItem>();
            mapOfCompatibilityItemByItsValues = new Dictionary<string, CompatibilityItem>();

            ConsoleWriteLine($"# of compatibilities: {Listing.Compatibilities.Count}");
            foreach (var c in Listing.Compatibilities)
            {
                var item = new CompatibilityItem()
                {
                    CompatibilityId = c.CompatibilityID,
                    Notes = c.CompatibilityNotes!
                };

                // The key joins every non-blank value in stored order, including KType. For
                // example, "2010", "", "Ford" gives "2010:Ford".
                string concatenatedCompatibilityValues = string.Empty;

                // Iterate through all the CompatibilityResponse.CompatibilityValues - name/value pairs
                foreach (var r in c.CompatibilityValues)
                {
                    var value = r.Value;

                    // A KType value fills the KType column and also becomes part of the key.
                    if (r.Name == "KType")
                    {
                        item.KType = value;
                    }
                    if (string.IsNullOrWhiteSpace(value) == false)
                    {
                        // The first non-blank value is added without a leading colon.
                        if (string.IsNullOrWhiteSpace(concatenatedCompatibilityValues))
                        {
                            concatenatedCompatibilityValues = concatenatedCompatibilityValues + value!;
                        }
                        else
                        {
                            concatenatedCompatibilityValues = concatenatedCompatibilityValues + ":" + value!;
                        }
                    }
                }

                // There are possiblely more than 10 displayed properties - only save 10 of them here.

                var idx = -1;
                // Each search name's position decides its column, so only the first ten names get
                // a column. A value can match the search name's Name or its DisplayName. When no
                // value matches, that column stays unset.
                foreach (var name in SearchNames)
                {
                    idx++;
                    foreach (var nameAndValue in c.CompatibilityValues)
                    {
                        var value = nameAndValue.Value;

                        // Example: SearchNames [Make, Model] with values {Model:"X", Make:"Y"}.
                        // When idx is 0, Make matches "Y" and fills PropertyValue1. When idx is 1,
                        // Model matches "X" and fills PropertyValue2. The first match ends the
                        // inner loop.
                        if (nameAndValue.Name != name.Name && nameAndValue.Name != name.DisplayName)
                            continue;

                        if (idx == 0)
                        {
                            item.PropertyValue1 = value;
                            break;
                        }
                        else if (idx == 1)
                        {
                            item.PropertyValue2 = value;
                            break;
                        }
                        else if (idx == 2)
                        {
                            item.PropertyValue3 = value;
                            break;
                        }
                        else if (idx == 3)
                        {
                            item.PropertyValue4 = value;
                            break;
                        }
                        else if (idx == 4)
                        {
                            item.PropertyValue5 = value;
                            break;
                        }
                        else if (idx == 5)
                        {
                            item.PropertyValue6 = value;
                            break;
                        }
                        else if (idx == 6)
                        {
                            item.PropertyValue7 = value;
                            break;
                        }
                        else if (idx == 7)
                        {
                            item.PropertyValue8 = value;
                            break;
                        }
                        else if (idx == 8)
                        {
                            item.PropertyValue9 = value;
                            break;
                        }
                        else if (idx == 9)
                        {
                            item.PropertyValue10 = value;
                            break;
                        }
                    }
                }
                // The Key is a concatenation of all the compatibility values
                if (mapOfCompatibilityItemByItsValues.ContainsKey(concatenatedCompatibilityValues) == false)
                {
                    CompatibilityTable.Add(item);
                    mapOfCompatibilityItemByItsValues.Add(concatenatedCompatibilityValues, item);
                }
            }
        }
    }

    /// <summary>
    /// Values at the levels after the changed one were filtered by the old selection, so both
    /// dictionaries lose them. For example, with names [Year, Make, Model], changing Make removes
    /// Model's values and selections and keeps Year's.
    /// </summary>
    private async Task OnSelectedValuesChanged(string name, IEnumerable<string> selectedValuesChanged)
    {
        var selValues = selectedValuesChanged.ToArray();

        if (selValues != null)
            ConsoleWriteLine($"Selected name: {name}, # of values selected: {selValues.Length}");
        else
            ConsoleWriteLine($"Selected name: {name}, # of values selected: 0");

        var deleteValues = false;

        // The loop sets deleteValues at the changed name and then removes every later name.
        foreach (var searchName in SearchNames!)
        {
            if (searchName.DisplayName == name)
            {
                deleteValues = true;
                continue;
            }
            else if (deleteValues)
            {
                ConsoleWriteLine($"Deleted available values for name: {searchName.DisplayName}");
                if (AvailableSearchValuesByDisplayName != null && AvailableSearchValuesByDisplayName.ContainsKey(searchName.DisplayName!))
                    AvailableSearchValuesByDisplayName.Remove(searchName.DisplayName!);
                if (SelectedSearchValuesByDisplayName != null && SelectedSearchValuesByDisplayName.ContainsKey(searchName.DisplayName!))
                    SelectedSearchValuesByDisplayName.Remove(searchName.DisplayName!);
            }
        }

        // Update the dictionary of selected values for the given search name
        if (SelectedSearchValuesByDisplayName.ContainsKey(name) == true)
        {
            if (selValues != null && selValues.Length > 0)
            {
                SelectedSearchValuesByDisplayName[name] = new List<string>(selValues);
            }
            else
            {
                SelectedSearchValuesByDisplayName.Remove(name);
            }
        }
        else
        {
            if (selValues != null && selValues.Length > 0)
            {
                SelectedSearchValuesByDisplayName.Add(name, new List<string>(selValues));
            }
        }
        // The next level is fetched only when something is selected at this level.
        if (selValues?.Length > 0)
        {
            await ProcessSelectedValuesChangedAsync(name).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// For the selected name, if there are more search names to select, then get the available values for the next search name in the list
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private async Task ProcessSelectedValuesChangedAsync(string name)
    {
        // When the changed name is the last search name, there is no deeper level to load.
        var lastName = SearchNames![^1];
        if (lastName!.DisplayName == name)
        {
            // No more searchnames to display - we've displayed all we need to.
        }
        else
        {
            await PopulateAvailableSearchValuesAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A user clicked the NEXT button on the listing LHS so we should display the next property in the list.
    /// If the user hasn't selected a value for a displayed property, do not do anything.
    /// </summary>
    /// <returns></returns>
    private async Task PopulateAvailableSearchValuesAsync()
    {
        // The next level is the number of loaded levels plus one. For example, with Year and Make
        // loaded, Count is 2 and DisplaySequence is 3.
        eBayCompatibilitySearchValueRequest request = new eBayCompatibilitySearchValueRequest()
        {
            SiteId = Listing.Site,
            CompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails!.CompatibleVehicleType!,
            DisplaySequence = 1 + AvailableSearchValuesByDisplayName!.Count
        };

        var idx = 0;
        // Selected values are sent in SearchNames order as PropertyValues1 to 9. Building stops at
        // the first name with no selection, so later selections are not sent.
        foreach (var searchName in SearchNames!)
        {
            idx++;

            if (SelectedSearchValuesByDisplayName.ContainsKey(searchName.DisplayName!) == false)
                break;

            if (idx == 1)
                request.PropertyValues1 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 2)
                request.PropertyValues2 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 3)
                request.PropertyValues3 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 4)
                request.PropertyValues4 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 5)
                request.PropertyValues5 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 6)
                request.PropertyValues6 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 7)
                request.PropertyValues7 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 8)
                request.PropertyValues8 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 9)
                request.PropertyValues9 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
        }

        var response = await ApiHelper.GetCompatibilitySearchValues(request).ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            var res = response.Convert<eBayCompatibilitySearchValueResponse>();

            // The response's PropertyValuesN matching DisplaySequence N is stored under
            // SearchNames[N-1]. For example, sequence 3 stores res.PropertyValues3 under the third
            // display name. Dictionary.Add throws if that display name is already a key.
            if (request.DisplaySequence == 1)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues1.ToList());
            else if (request.DisplaySequence == 2)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues2.ToList());
            else if (request.DisplaySequence == 3)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues3.ToList());
            else if (request.DisplaySequence == 4)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues4.ToList());
            else if (request.DisplaySequence == 5)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues5.ToList());
            else if (request.DisplaySequence == 6)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues6.ToList());
            else if (request.DisplaySequence == 7)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues7.ToList());
            else if (request.DisplaySequence == 8)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues8.ToList());
            else if (request.DisplaySequence == 9)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues9.ToList());
            else if (request.DisplaySequence == 10)
                AvailableSearchValuesByDisplayName.Add(SearchNames[request.DisplaySequence - 1].DisplayName!, res.PropertyValues10.ToList());
        }
    }

    /// <summary>
    /// The Next button follows the same path as a selection change: it loads the next level unless
    /// name is the last search name.
    /// </summary>
    private async Task OnNextClickedAsync(string name)
    {
        await ProcessSelectedValuesChangedAsync(name).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the filters in the same way as PopulateAvailableSearchValuesAsync and adds each
    /// returned compatibility whose key is new. Rows created here have no id or notes.
    /// </summary>
    private async Task OnGenerateClickedAsync()
    {
        eBayCompatibilityRequest request = new eBayCompatibilityRequest()
        {
            SiteId = Listing.Site,
            CompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails!.CompatibleVehicleType!
        };

        var idx = 0;
        foreach (var searchName in SearchNames!)
        {
            idx++;

            if (SelectedSearchValuesByDisplayName.ContainsKey(searchName.DisplayName!) == false)
                break;

            if (idx == 1)
                request.PropertyValues1 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 2)
                request.PropertyValues2 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 3)
                request.PropertyValues3 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 4)
                request.PropertyValues4 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 5)
                request.PropertyValues5 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 6)
                request.PropertyValues6 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 7)
                request.PropertyValues7 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 8)
                request.PropertyValues8 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
            else if (idx == 9)
                request.PropertyValues9 = SelectedSearchValuesByDisplayName[searchName.DisplayName!]!.ToArray();
        }

        var response = await ApiHelper.GetCompatibilities(request).ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            List<eBayCompatibilityResponse>? res = response.Convert<List<eBayCompatibilityResponse>>();

            foreach (var c in res!)
            {
                // Build a key of concatenated values e.g. "xxx:xxx:xxx"
                string concatenatedCompatibilityValues = string.Empty;
                // Uses the same key rule as the saved rows: the non-blank values joined with ":".
                foreach (var nameValue in c.PropertyValues)
                {
                    if (string.IsNullOrWhiteSpace(nameValue) == false)
                    {
                        if (string.IsNullOrWhiteSpace(concatenatedCompatibilityValues))
                        {
                            concatenatedCompatibilityValues = concatenatedCompatibilityValues + nameValue;
                        }
                        else
                        {
                            concatenatedCompatibilityValues = concatenatedCompatibilityValues + ":" + nameValue;
                        }
                    }
                }


                if (mapOfCompatibilityItemByItsValues.ContainsKey(concatenatedCompatibilityValues) == false)
                {
                    // Build a new compatibility item
                    var item = new CompatibilityItem();

                    // Capture the map
                    idx = 0;
                    // Columns are filled by position from PropertyValues, including blank values,
                    // up to ten. Any further values are ignored.
                    foreach (var nameValue in c.PropertyValues)
                    {
                        idx++;
                        if (idx == 1)
                            item.PropertyValue1 = nameValue;
                        else if (idx == 2)
                            item.PropertyValue2 = nameValue;
                        else if (idx == 3)
                            item.PropertyValue3 = nameValue;
                        else if (idx == 4)
                            item.PropertyValue4 = nameValue;
                        else if (idx == 5)
                            item.PropertyValue5 = nameValue;
                        else if (idx == 6)
                            item.PropertyValue6 = nameValue;
                        else if (idx == 7)
                            item.PropertyValue7 = nameValue;
                        else if (idx == 8)
                            item.PropertyValue8 = nameValue;
                        else if (idx == 9)
                            item.PropertyValue9 = nameValue;
                        else if (idx == 10)
                            item.PropertyValue10 = nameValue;
                    }

                    CompatibilityTable.Add(item);
                    mapOfCompatibilityItemByItsValues.Add(concatenatedCompatibilityValues, item);
                }
            }
        }
    }

    /// <summary>
    /// Clearing both collections keeps them in step and lets every combination be added again.
    /// </summary>
    private void OnClearCompatibilityTable(MouseEventArgs args)
    {
        ConsoleWriteLine("Clearing table");
        CompatibilityTable.Clear();
        mapOfCompatibilityItemByItsValues.Clear();
    }

    private async Task OnSaveAsSetAsync()
    {
        // A null or canceled dialog result ends the save without a request.
        var retVal = await ShowDialogAndGetResult<GetCompatibilitySetNameDlg>("Enter Compatibility Set Name").ConfigureAwait(false);

        if (retVal == null) return;
        if (retVal.Canceled)
            return;

        string setName = (string)retVal.Data;

        // Save as a compatibility set
        CompatibilitySetRequest req = new CompatibilitySetRequest()
        {
            Name = setName,
            IsTemplate = Listing.IsTemplate,
            ListingOrTemplateId = Listing.ListingId,
            CompatibleVehicleType = Listing.EditorSupport.PrimaryCategoryDetails?.CompatibleVehicleType ?? string.Empty
        };

        var response = await ApiHelper.CreateCompatibilitySet(req).ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            var compatSet = response.Convert<CompatibilitySet>();
            // The returned set id is stored on the listing.
            Listing.CSId = compatSet!.CSId;
            DisplaySuccess("Compatibility set successfully saved");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    private async Task OnSaveAsync(MouseEventArgs args)
    {
        // Invoked only when a parent bound OnSave, on the renderer's context.
        if (OnSave.HasDelegate)
            await InvokeAsync(() => OnSave.InvokeAsync()).ConfigureAwait(false);
    }

    private bool ToShowSaveButton()
    {
        return OnSave.HasDelegate;
    }

    /// <summary>
    /// Each entered KType becomes a row with only its KType set and uses the KType as its key. For
    /// example, entering "123", "123", "456" adds two rows.
    /// </summary>
    private async Task OnEnterKTypesClicked()
    {
        var retVal = await this.ShowDialogAndGetResult<GetKTypesDlg>("Enter KTypes");

        if (retVal == null)
            return;
        if (retVal.Canceled)
            return;

        string[] KTypes = (string[])retVal.Data;

        // Add to Compatibility Table
        foreach (var k in KTypes)
        {
            CompatibilityItem item = new CompatibilityItem()
            {
                KType = k
            };

            if (mapOfCompatibilityItemByItsValues.ContainsKey(k) == false)
            {
                CompatibilityTable.Add(item);
                mapOfCompatibilityItemByItsValues.Add(k, item);
            }
        }
    }

    #region "Private Functions"
    /// <summary>
    /// Required when multiselect=true. If multiselect=true, one must override this for each multiselect component because OnSelectedValuesChanged
    /// handler is not aware of the search name displayed and using to call the other overload 
    /// OnSelectedValuesChanged(name, selectedValues) in turn.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="selectedValues"></param>
    /// <returns></returns>
    private async Task OnSelectedValuesChanged(string name, HashSet<string> selectedValues)
    {
        // ToArray returns an array, which is not a HashSet, so this call goes to the IEnumerable
        // overload rather than back into this method.
        await OnSelectedValuesChanged(name, selectedValues.ToArray());
    }

    /// <summary>
    /// Gets the value of a specific ConpatibilityItem object's property
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    private object GetValue(CompatibilityItem instance, string propertyName)
    {
        // Get the PropertyInfo object for the specified property
        PropertyInfo? found = (from x in props where x.Name == propertyName select x).FirstOrDefault();

        // Check if the property was found
        if (found != null)
        {
            // Get the value of the property for the instance object
            return found.GetValue(instance);
        }

        return null;
    }

    private void DeleteCompatibilityItem(CompatibilityItem item)
    {
        CompatibilityTable.Remove(item);
        // The map has no reverse lookup, so the key is found by scanning for the entry that holds
        // this same instance. An item that is not in the map gives a default entry whose Key is
        // null, so nothing is removed from the map.
        var key = mapOfCompatibilityItemByItsValues.FirstOrDefault(kv => ReferenceEquals(kv.Value, item)).Key;
        if (key != null)
            mapOfCompatibilityItemByItsValues.Remove(key);
    }

    #endregion "Private Functions"
}
