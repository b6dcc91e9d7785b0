/*
 * A Blazor editor component that loads one eBay listing or listing template at a time from the API
 * and lays its sections out as tabs or as expansion panels. It saves the edited listing back by
 * building a ListingRequest from it. Ids holds the records to walk through, and _listingIdx picks
 * the current one. Each load runs Show and then rebuilds ItemSpecificModels and Combinations from
 * the loaded Listing; Save copies them back into the request. WeakReferenceMessenger handlers,
 * filtered by ListingId, react to site, account and category changes. The component cascades
 * itself to every section it renders, so those sections can reach Listing and the shared helpers.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using System.ComponentModel.DataAnnotations;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared.ListingEditor;

/// <summary>
/// The CascadingValue opened in BuildRenderTree hands this instance to every nested section, so the
/// internal fields and methods below form the state those sections can read and change.
/// </summary>
public class SinglePageEditor : BasePage
{
    /// <summary>
    /// Cascaded only when the editor is hosted inside a MudDialog; it is null otherwise, which is
    /// why Close uses a null-conditional call.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    /// <summary>
    /// When true, InitializedAsync forces the tabbed view, and RenderEditor hides the title and the
    /// "Show as Tabs" switch and adds a Close button.
    /// </summary>
    [Parameter]
    [Required]
    public bool IsShownAsDialog { get; set; }

    /// <summary>
    /// Selects the template endpoint in Show, the template wording of the narratives and the dialog
    /// title text.
    /// </summary>
    [Parameter]
    [Required]
    public bool IsTemplate { get; set; }

    /// <summary>
    /// Set only in dialog mode. While true, RenderEditor does not render the switch, so the forced
    /// tabbed view cannot be turned off.
    /// </summary>
    private bool ForceShowTabbedView;
    /// <summary>
    /// Chooses RenderTabs over RenderExpansionPanels. It is read from UserPreferences on every load
    /// unless the editor is shown as a dialog.
    /// </summary>
    public bool ShowListingEditorInTabs { get; set; }

    /// <summary>
    /// Position in Ids of the record on screen. Only OnNextClick and OnPreviousClick change it, and
    /// they keep it within 0..Ids.Length-1.
    /// </summary>
    private int _listingIdx;
    /// <summary>
    /// Parses the current entry of Ids on every read, so a non-numeric entry throws FormatException
    /// and an empty Ids throws IndexOutOfRangeException. The private setter writes back into the
    /// array: after saving a new record with Id 0 that the server stores as 57, Ids[_listingIdx]
    /// becomes "57".
    /// </summary>
    public long Id
    {
        get => long.Parse(Ids[_listingIdx]);
        private set => Ids[_listingIdx] = value.ToString();
    }
    /// <summary>
    /// Listing or template ids as strings, in the order the Previous and Next buttons walk them.
    /// </summary>
    [Parameter]
    [Required]
    public string[] Ids { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Filled by OnSecondaryCategoryChanged and set to null when the site or the secondary category
    /// id is blank.
    /// </summary>
    internal eBayCategory? SecondaryCategoryDetails { get; set; } = default!;
    /// <summary>
    /// Names the primary category offers, split into required and optional ones.
    /// BuildModelsFromItemSpecificsResponse turns them into ItemSpecificModels.
    /// </summary>
    public ItemSpecificsResponse ItemSpecifics { get; set; } = default!;
    /// <summary>
    /// One model per item specific name, merged from the available names, the listing's chosen
    /// values and the variation combinations. SetItemSpecifics sorts it by name. Save reads
    /// SelectedValues from it.
    /// </summary>
    public List<SharedUserInterface.Models.ItemSpecific> ItemSpecificModels { get; set; } = new();
    /// <summary>
    /// Variation rows being edited. Show clears the list on every load, and
    /// UpdateModelsFromVariationsSelectedInListing then refills it from Listing.Variations.
    /// </summary>
    public List<Combination> Combinations { get; set; } = new();

    /// <summary>
    /// Up to three status lines rendered under the toolbar. A line that is null or blank is skipped
    /// together with its line break.
    /// </summary>
    private string? _narrative1;
    private string? _narrative2;
    private string? _narrative3;
    private string _title => IsTemplate ? "Listing Template Editor" : "Listing Editor";

    /// <summary>
    /// False while Show is fetching, which makes BuildRenderTree render the Loading component in
    /// place of the editor.
    /// </summary>
    private bool IsInitialized;
    internal bool HasCategoriesInitialized;
    /// <summary>
    /// Set once SetItemSpecifics has rebuilt and sorted the models.
    /// </summary>
    internal bool HasItemSpecificsInitialized;

    /// <summary>
    /// Null until the first successful Show. The message handlers and most methods dereference it
    /// without a check.
    /// </summary>
    internal ListingResponse Listing = null!;

    #region child components
    internal SelectPaymentPolicy SelectPaymentPolicyRef = null!;
    internal SelectShippingPolicy SelectShippingPolicyRef = null!;
    internal SelectReturnPolicy SelectReturnPolicyRef = null!;
    /// <summary>
    /// Assigned by the reference capture in RenderCompatibilities, so it stays null until that
    /// section has rendered. UpdateSelectedCompatibilities returns early while it is null.
    /// </summary>
    internal Compatibilities CompatibilitiesRef = null!;
    #endregion child components

    /// <summary>
    /// Registers three message handlers. Each handler compares the message's ListingId with the
    /// loaded Listing, so messages for other open editors are ignored. The messenger holds the
    /// recipient weakly, so these registrations do not keep the component alive.
    /// </summary>
    public SinglePageEditor() : base(true)
    {
        WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            {
                HandleSiteChanged(m.Site);
            }
        });

        WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            {
                HandleeBayUserIdChanged(m.eBayUserId);
            }
        });

        // The handler is an async lambda, and the IsPrimary flag on the message picks which
        // category lookup to run.
        WeakReferenceMessenger.Default.Register<CategoryChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            {
                if (m.IsPrimary)
                {
                    await OnPrimaryCategoryChanged().ConfigureAwait(false);
                }
                else
                {
                    await OnSecondaryCategoryChanged().ConfigureAwait(false);
                }

            }
        });
    }

    #region initialization and shutdown
    /// <summary>
    /// Runs the base initialization first and then the reusable load body that the navigation and
    /// Save paths also call.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine("Started SinglePageEditor->OnInitializedAsync()");
        await base.OnInitializedAsync().ConfigureAwait(false);

        await InitializedAsync().ConfigureAwait(false);

        ConsoleWriteLine("Completed SinglePageEditor->OnInitializedAsync()");
    }

    /// <summary>
    /// The body of OnInitializedAsync(). Refactored so that it can be used when Id is changed.
    /// </summary>
    protected async Task InitializedAsync()
    {
        // A page editor follows the stored preference. A dialog always uses tabs and pins that
        // choice through ForceShowTabbedView.
        if (!IsShownAsDialog)
        {
            ShowListingEditorInTabs = UserPreferences.Editor.ShowListingEditorInTabs;
        }
        else
        {
            ShowListingEditorInTabs = true;
            ForceShowTabbedView = true;
        }

        // When the API call fails, Show returns without assigning Listing. On a first load Listing
        // is still null here, and the item specific setup is skipped.
        await Show().ConfigureAwait(false);
        if (Listing is null) { return; }

        // Starts from the item specifics the server returned with the listing, so no separate
        // category request is needed on load.
        ItemSpecifics = Listing.EditorSupport.AvailableItemSpecifics;
        SetItemSpecifics();
    }
    #endregion initialization and shutdown

    #region methods
    #region display
    /// <summary>
    /// Sets IsInitialized to false so the Loading placeholder renders while the request runs. The
    /// finally block sets it back to true and re-renders even when the response is rejected or the
    /// call throws. InvokeAsync is needed because ConfigureAwait(false) may continue off the
    /// renderer's context.
    /// </summary>
    private async Task Show()
    {
        IsInitialized = false;

        try
        {
            ConsoleWriteLine($"Displaying ListingId: {Id}, IsTemplate: {IsTemplate}");
            ApiResponse? result;
            // Templates and listings are fetched from different endpoints, and both calls pass
            // true as their second argument. Both responses convert into the same ListingResponse
            // type.
            if (IsTemplate)
            {
                result = await ApiHelper.GetListingTemplateByListingTemplateId(Id, true).ConfigureAwait(false);
                // On a rejected response the errors are displayed and the method returns. The
                // finally block still runs, so the loading state is cleared.
                if (ProcessResponse(result) == false)
                {
                    DisplayError(result.GetErrorMessages()); return;
                }

                Listing = result.Convert<ListingResponse>();
            }
            else
            {
                result = await ApiHelper.GetListingByListingId(Id, true).ConfigureAwait(false);
                if (ProcessResponse(result) == false)
                { DisplayError(result.GetErrorMessages()); return; }

                Listing = result.Convert<ListingResponse>();
            }

            // Combinations is cleared after a new Listing arrives, so the variations of the newly
            // loaded record are rebuilt instead of being merged with those of the previous one.
            ShowNarratives();
            Combinations.Clear();
        }
        finally
        {
            IsInitialized = true;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// For a listing this builds status, last-refresh and error lines. For a template it builds the
    /// template id line and an error line.
    /// </summary>
    private void ShowNarratives()
    {
        if (IsTemplate == false)
        {
            // The status decides the wording. A blank status means the listing was never
            // submitted, the exact text "Active" means live, and any other value, for example
            // "Completed", is described as ended.
            if (string.IsNullOrWhiteSpace(Listing.ListingStatus))
            {
                _narrative1 = $"Listing Id: {Listing.ListingId}, Status: Not yet sent to eBay";
            }
            else if (Listing.ListingStatus == ListingStatusCodeType.Active.ToString())
            {
                _narrative1 = $"Listing Id: {Listing.ListingId}, Status: Active on eBay, Saving will send changes to eBay";
            }
            else
            {
                _narrative1 = $"Listing Id: {Listing.ListingId}, Status: Ended on eBay, Saving will create a new listing (but will not be sent to eBay)";
            }

            if (Listing.DateLastRefreshed != null)
            {
                // DateLastRefreshed is converted with AsLocalTime from the base page before it is
                // shown.
                _narrative2 = $"Last refreshed from eBay on {AsLocalTime(Listing.DateLastRefreshed.Value)}";
            }
            else
            {
                _narrative2 = null;
            }

            if (string.IsNullOrWhiteSpace(Listing.SubmissionError) == false)
            {
                _narrative3 = $"Error(s): {Listing.SubmissionError}";
            }
            else
            {
                _narrative3 = null;
            }
        }
        else
        {
            _narrative1 = $"Listing Template Id: {Listing.ListingId}";
            if (string.IsNullOrWhiteSpace(Listing.SubmissionError) == false)
            {
                _narrative2 = $"Error(s): {Listing.SubmissionError}";
            }
            else
            {
                _narrative2 = null;
            }
        }
    }
    #endregion display

    #region navigation
    /// <summary>
    /// With Ids of length 3, index 2 disables Next. With an empty Ids the bound is -1, so index 0
    /// also disables it.
    /// </summary>
    private bool IsNextDisabled
    {
        get { return _listingIdx >= (Ids.Length - 1); }
    }

    private bool IsPreviousDisabled
    {
        get { return _listingIdx <= 0; }
    }

    /// <summary>
    /// Moves to the next id and reruns the whole load body, which refetches the record and rebuilds
    /// the item specific models and combinations.
    /// </summary>
    private async Task OnNextClick(MouseEventArgs args)
    {
        if (_listingIdx < (Ids.Length - 1))
        {
            _listingIdx++;
            await InitializedAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Mirror of OnNextClick. The guard keeps _listingIdx from going below zero.
    /// </summary>
    private async Task OnPreviousClick(MouseEventArgs args)
    {
        if (_listingIdx > 0)
        {
            _listingIdx--;
            await InitializedAsync().ConfigureAwait(false);
        }
    }
    #endregion navigation

    #region saving
    /// <summary>
    /// Order matters here. The selected item specifics and compatibilities are first written into
    /// Listing, then Listing is copied into the request, so the request carries the editor's latest
    /// choices. Collections are then rebuilt one by one into their request types.
    /// </summary>
    private async Task Save()
    {
        ConsoleWriteLine("Saving Listing...");
        DisplayInfo("Saving. Please stand by...");

        UpdateSelectedItemSpecifics();
        UpdateSelectedCompatibilities();
        var request = UtilsType.CreateTargetFromSource<ListingRequest, ListingResponse>(Listing);
        // Shipping cost overrides are converted separately into their own request type.
        request.ShippingCostOverride = UtilsType.CreateTargetsFromSources<ShippingCostOverrideRequest, ListingShippingCostOverride>(Listing.ShippingCostOverride);

        #region variation pictures
        // Every variation group is sent, even one left with no pictures. A picture is kept when
        // either of its two uploaded paths is non-blank, so a group of 3 pictures with one fully
        // blank sends 2.
        request.VariationPictures = new List<VariationPictureRequest>();
        if (Listing.VariationPictures != null)
        {
            foreach (var variationPic in Listing.VariationPictures)
            {
                var variationPicReq = new VariationPictureRequest()
                {
                    VariationSpecificValue = variationPic.VariationSpecificValue,
                    Pictures = new List<PictureRequest>()
                };

                foreach (var pic in variationPic.Pictures)
                {
                    if (string.IsNullOrWhiteSpace(pic.UploadedPath) == false ||
                        string.IsNullOrWhiteSpace(pic.UploadedPathLocal) == false)
                    {
                        variationPicReq.Pictures.Add(new PictureRequest()
                        {
                            Sno = pic.Sno,
                            UploadedPath = pic.UploadedPath,
                            UploadedPathLocal = pic.UploadedPathLocal,
                            MediumPath = pic.MediumPath,
                            ThumbnailPath = pic.ThumbnailPath
                        });
                    }
                }

                request.VariationPictures.Add(variationPicReq);
            }
        }
        #endregion variation pictures

        //do not pass empty pictures or those with UploadedPath = "" to API
        #region pictures
        request.Pictures = new List<PictureRequest>();
        // The same filter applies to the main pictures. Null Listing.Pictures sends an empty list.
        if (Listing.Pictures != null)
        {
            foreach (var pic in Listing.Pictures)
            {
                if (string.IsNullOrWhiteSpace(pic.UploadedPath) == false ||
                    string.IsNullOrWhiteSpace(pic.UploadedPathLocal) == false)
                {
                    request.Pictures.Add(new PictureRequest()
                    {
                        Sno = pic.Sno,
                        UploadedPath = pic.UploadedPath,
                        UploadedPathLocal = pic.UploadedPathLocal,
                        MediumPath = pic.MediumPath,
                        ThumbnailPath = pic.ThumbnailPath
                    });
                }
            }
        }
        #endregion pictures

        #region Variations
        // Variations are built from Combinations, which hold the user's edits, and not from
        // Listing.Variations.
        UpdateSelectedVariations(request);
        #endregion Variations

        #region ItemSpecifics
        // Listing.ItemSpecifics has just been rebuilt by UpdateSelectedItemSpecifics, so each
        // selected name/value pair becomes one request entry.
        request.ItemSpecifics = new List<ListingItemSpecific>();
        if (Listing.ItemSpecifics != null)
        {
            foreach (var itemSpecific in Listing.ItemSpecifics)
            {
                var itemSpecificRequest = new ListingItemSpecific()
                {
                    Name = itemSpecific.Name,
                    Value = itemSpecific.Value
                };
                request.ItemSpecifics.Add(itemSpecificRequest);
            }
        }
        #endregion ItemSpecifics

        #region Compatibility
        // Listing.Compatibilities was rebuilt by UpdateSelectedCompatibilities when that section
        // was active. Otherwise the loaded values are sent unchanged.
        request.Compatibilities = new List<CompatibilityRequest>();
        if (Listing.Compatibilities != null)
        {
            foreach (var compatibility in Listing.Compatibilities)
            {
                var compatibilityRequest = new CompatibilityRequest()
                {
                    CompatibilityID = compatibility.CompatibilityID,
                    CompatibilityNotes = compatibility.CompatibilityNotes,
                    CompatibilityValues = compatibility.CompatibilityValues
                };
                request.Compatibilities.Add(compatibilityRequest);
            }
        }
        #endregion Compatibility

        ConsoleWriteLine($"AdTemplateId is: {Listing.AdTemplateId}");
        ApiResponse? result;
        // A ListingId of 0 marks a record the server has not stored yet, so it is created. Any
        // other id is updated.
        if (request.ListingId == 0)
        {
            result = await ApiHelper.CreateListing(request).ConfigureAwait(false);
        }
        else
        {
            result = await ApiHelper.UpdateListing(request).ConfigureAwait(false);
        }

        if (ProcessResponse(result) == false)
        {
            DisplayError(result.GetErrorMessages()); return;
        }

        // The server's copy replaces the local one, so any values the server set or changed are
        // shown.
        Listing = result.Convert<ListingResponse>();

        // Broadcasts the saved listing so any recipient registered for CloseSimpleEditorMessage
        // can react.
        _ = WeakReferenceMessenger.Default.Send(new CloseSimpleEditorMessage(Listing));

        DisplaySuccess("Successfully saved.");

        //Re-initialize everything after saving, in case any listing data has changed by the server when saving
        Id = Listing.ListingId;
        // Reloads by the id just written into Ids[_listingIdx], so a newly created listing is
        // fetched by its server-assigned id rather than by 0.
        await InitializedAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// With no models, Listing.ItemSpecifics is left as loaded. Otherwise it is replaced with one
    /// entry per selected value, so a model named Color with SelectedValues Red and Blue yields two
    /// entries. A model with no selected values contributes nothing, and nameless or null models
    /// are skipped.
    /// </summary>
    private void UpdateSelectedItemSpecifics()
    {
        if (ItemSpecificModels == null || ItemSpecificModels.Count == 0) { return; }

        Listing.ItemSpecifics = new List<ListingItemSpecific>();
        foreach (var itemSpecificModel in ItemSpecificModels)
        {
            if (itemSpecificModel == null) { continue; }
            if (string.IsNullOrWhiteSpace(itemSpecificModel.Name)) { continue; }

            foreach (string selectedValue in itemSpecificModel.SelectedValues)
            {
                var itemSpecific = new ListingItemSpecific()
                {
                    Name = itemSpecificModel.Name,
                    Value = selectedValue,
                };
                Listing.ItemSpecifics.Add(itemSpecific);
            }
        }
    }

    /// <summary>
    /// One VariationRequest per combination. Only the identifier field that matches ProductIdType
    /// receives ProductIdValue: a type of "EAN" with value "123" sets EAN to "123" and leaves UPC,
    /// ISBN and MPN null.
    /// </summary>
    private void UpdateSelectedVariations(ListingRequest request)
    {
        if (Combinations == null) { return; }

        request.Variations = new List<VariationRequest>();
        foreach (var combination in Combinations)
        {
            var variationRequest = new VariationRequest()
            {
                VariationId = combination.Id,
                SKU = combination.SKU,
                StartPrice = combination.Price,
                Quantity = combination.QuantityAvailable,
                NamesAndValues = new List<NameAndValue>(),

                UPC = combination.ProductIdType == ProductIdTypeEnum.UPC.ToString() ? combination.ProductIdValue : null,
                ISBN = combination.ProductIdType == ProductIdTypeEnum.ISBN.ToString() ? combination.ProductIdValue : null,
                EAN = combination.ProductIdType == ProductIdTypeEnum.EAN.ToString() ? combination.ProductIdValue : null,
                MPN = combination.ProductIdType == ProductIdTypeEnum.MPN.ToString() ? combination.ProductIdValue : null,

                OriginalRetailPrice = combination.OriginalRetailPrice
            };

            // Every name in the combination's ValueByName becomes one NameAndValue, read back
            // through the combination's indexer.
            foreach (var name in combination.ValueByName.Keys)
            {
                var nameAndValue = new NameAndValue()
                {
                    Name = name,
                    Value = combination[name]
                };
                variationRequest.NamesAndValues.Add(nameAndValue);
            }

            request.Variations.Add(variationRequest);
        }
    }

    /// <summary>
    /// Runs only when the primary category has a CompatibleVehicleType and the compatibilities
    /// section has been captured. Otherwise Listing.Compatibilities keeps its loaded value. In each
    /// table row, a KType outranks the positional property values.
    /// </summary>
    private void UpdateSelectedCompatibilities()
    {
        if (Listing.EditorSupport.PrimaryCategoryDetails == null) { return; }
        if (string.IsNullOrWhiteSpace(Listing.EditorSupport.PrimaryCategoryDetails.CompatibleVehicleType)) { return; }

        if (CompatibilitiesRef == null) { return; }

        Listing.Compatibilities = new List<CompatibilityResponse>();
        // En undvantag fr K-Type
        foreach (var compatibilityItem in CompatibilitiesRef.CompatibilityTable)
        {
            var compatibility = new CompatibilityResponse()
            {
                CompatibilityID = compatibilityItem.CompatibilityId,
                CompatibilityNotes = compatibilityItem.Notes,
                CompatibilityValues = new List<NameAndValue>(),
            };

            // A row with a KType is sent as a single name/value pair named "KType", and its
            // property values are ignored.
            if (!string.IsNullOrWhiteSpace(compatibilityItem.KType))
            {
                var kTypeValue = new NameAndValue()
                {
                    Name = "KType",
                    Value = compatibilityItem.KType,
                };

                compatibility.CompatibilityValues.Add(kTypeValue);
                Listing.Compatibilities.Add(compatibility);
            }
            else
            {
                // SearchNames position i is paired with PropertyValue i, and a missing value
                // becomes an empty string. With SearchNames Make and Model, the row sends
                // Make=PropertyValue1 and Model=PropertyValue2. When SearchNames is null, the
                // lifted comparison i <= null is false, so the row is added with no values.
                for (int i = 1; i <= CompatibilitiesRef.SearchNames?.Count; i++)
                {
                    var propertyValue = new NameAndValue()
                    {
                        Name = CompatibilitiesRef.SearchNames[i - 1].Name,
                    };

                    if (i == 1)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue1 ?? string.Empty;
                    }
                    else if (i == 2)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue2 ?? string.Empty;
                    }
                    else if (i == 3)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue3 ?? string.Empty;
                    }
                    else if (i == 4)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue4 ?? string.Empty;
                    }
                    else if (i == 5)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue5 ?? string.Empty;
                    }
                    else if (i == 6)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue6 ?? string.Empty;
                    }
                    else if (i == 7)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue7 ?? string.Empty;
                    }
                    else if (i == 8)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue8 ?? string.Empty;
                    }
                    else if (i == 9)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue9 ?? string.Empty;
                    }
                    else if (i == 10)
                    {
                        propertyValue.Value = compatibilityItem.PropertyValue10 ?? string.Empty;
                    }

                    compatibility.CompatibilityValues.Add(propertyValue);
                }

                Listing.Compatibilities.Add(compatibility);
            }
        }
    }
    #endregion saving

    #region Respond to various events
    /// <summary>
    /// Clears the store category and the payment, shipping and return profile selections when the
    /// account changes. The new user id itself is not stored by this method.
    /// </summary>
    public void HandleeBayUserIdChanged(string eBayUserId)
    {
        Listing.Storefront_StoreCategoryId = null;
        Listing.Storefront_StoreCategory2Id = null;
        Listing.PaymentProfileId = null;
        Listing.ShippingProfileId = null;
        Listing.ReturnProfileId = null;
    }

    /// <summary>
    /// Clears both category ids and the three profile ids. It then sends one CategoryChangedMessage
    /// per category, differing only in the last argument. Any recipient registered for that
    /// message, including this component's own handler, receives them.
    /// </summary>
    internal void HandleSiteChanged(string site)
    {
        ConsoleWriteLine($"Started SinglePageEditor->HandleSiteChangedAsync({site})");

        Listing.PrimaryCategoryId = null;
        Listing.SecondaryCategory_CategoryId = null;
        Listing.PaymentProfileId = null;
        Listing.ShippingProfileId = null;
        Listing.ReturnProfileId = null;

        WeakReferenceMessenger.Default.Send(new CategoryChangedMessage(Listing.ListingId, null, true));
        WeakReferenceMessenger.Default.Send(new CategoryChangedMessage(Listing.ListingId, null, false));

        ConsoleWriteLine($"Completed SinglePageEditor->HandleSiteChangedAsync({site})");
    }

    /// <summary>
    /// Keeps PrimaryCategoryDetails and the item specifics in step with Listing.Site and
    /// PrimaryCategoryId. Details are fetched only when the cached ones belong to another site or
    /// category. The finally block sends PrimaryCategoryDetailsChangedMessage on every exit,
    /// including early returns and failures. The completion log line is reached only on the normal
    /// path.
    /// </summary>
    internal async Task OnPrimaryCategoryChanged()
    {
        ConsoleWriteLine($"Started SinglePageEditor->OnPrimaryCategoryChanged() for Listing.PrimaryCategoryId: {Listing.PrimaryCategoryId}");

        try
        {
            //PrimaryCategoryId was just set to null
            if (string.IsNullOrWhiteSpace(Listing.Site) || string.IsNullOrWhiteSpace(Listing.PrimaryCategoryId))
            {
                Listing.EditorSupport.PrimaryCategoryDetails = null;
                return;
            }

            // The cache is reused when site and category match. For example, the same site with
            // category "123" already cached skips the request.
            if (Listing.EditorSupport.PrimaryCategoryDetails == null ||
                Listing.EditorSupport.PrimaryCategoryDetails.SiteId != Listing.Site ||
                Listing.EditorSupport.PrimaryCategoryDetails.CategoryId != Listing.PrimaryCategoryId)
            {
                {
                    var result = await ApiHelper.GetCategoryDetails(Listing.Site, Listing.PrimaryCategoryId).ConfigureAwait(false);
                    if (ProcessResponse(result) == false)
                    {
                        DisplayError(result.GetErrorMessages()); return;
                    }

                    Listing.EditorSupport.PrimaryCategoryDetails = result.Convert<eBayCategory>();
                }
            }

            //only handle item specifics if it is the leaf node
            if (Listing.EditorSupport.PrimaryCategoryDetails.LeafCategory)
            {
                // Item specifics are fetched, with false as the last argument, only when the
                // cached ones belong to another site or category. The fetched result is stored in
                // EditorSupport as the new cache.
                if (Listing.EditorSupport.AvailableItemSpecifics != null &&
                    Listing.EditorSupport.AvailableItemSpecifics.SiteId == Listing.Site &&
                    Listing.EditorSupport.AvailableItemSpecifics.CategoryId == Listing.PrimaryCategoryId)
                {
                    ItemSpecifics = Listing.EditorSupport.AvailableItemSpecifics;
                }
                else
                {
                    var result = await ApiHelper.GetItemSpecifics(Listing.Site, Listing.PrimaryCategoryId, false).ConfigureAwait(false);
                    if (ProcessResponse(result) == false)
                    {
                        DisplayError(result.GetErrorMessages()); return;
                    }

                    ItemSpecifics = result.Convert<ItemSpecificsResponse>();
                    Listing.EditorSupport.AvailableItemSpecifics = ItemSpecifics;
                }

                // Rebuilds the models against the new name set, carrying over the listing's
                // existing choices.
                SetItemSpecifics();
            }
        }
        finally
        {
            WeakReferenceMessenger.Default.Send(new PrimaryCategoryDetailsChangedMessage(Listing.ListingId));
        }

        ConsoleWriteLine($"Completed SinglePageEditor->OnPrimaryCategoryChanged() for Listing.PrimaryCategoryId: {Listing.PrimaryCategoryId}");
    }

    /// <summary>
    /// Unlike the primary category, the secondary one is always refetched and is only stored in
    /// SecondaryCategoryDetails. Blank site or category clears it.
    /// </summary>
    internal async Task OnSecondaryCategoryChanged()
    {
        ConsoleWriteLine("Started SinglePageEditor->OnSecondaryCategoryChanged()");

        if (string.IsNullOrWhiteSpace(Listing.Site) || string.IsNullOrWhiteSpace(Listing.SecondaryCategory_CategoryId))
        {
            SecondaryCategoryDetails = null;
            ConsoleWriteLine("eBayDetails->OnSecondaryCategoryChanged(): Listing's Site or PrimaryCategoryId is not set");
            return;
        }

        var result = await ApiHelper.GetCategoryDetails(Listing.Site, Listing.SecondaryCategory_CategoryId).ConfigureAwait(false);
        if (ProcessResponse(result) == false)
        {
            DisplayError(result.GetErrorMessages()); return;
        }

        SecondaryCategoryDetails = result.Convert<eBayCategory>();

        ConsoleWriteLine("Completed SinglePageEditor->OnSecondaryCategoryChanged()");
    }
    #endregion Respond to various events

    #region Board helpers - ItemSpecifics
    /// <summary>
    /// Wired to SelectItemSpecifics in the tabbed view. It requests the item specifics with true as
    /// the last argument, replaces the cached AvailableItemSpecifics and rebuilds the models.
    /// </summary>
    private async Task RefreshItemSpecifics()
    {
        DisplayInfo("Refreshing item specifics from eBay...");
        var result = await ApiHelper.GetItemSpecifics(Listing.Site, Listing.PrimaryCategoryId, true).ConfigureAwait(false);
        if (ProcessResponse(result) == false)
        {
            DisplayError(result.GetErrorMessages()); return;
        }

        ItemSpecifics = result.Convert<ItemSpecificsResponse>();
        Listing.EditorSupport.AvailableItemSpecifics = ItemSpecifics;

        SetItemSpecifics();

        DisplayInfo("Item specifics refreshed from eBay.");
    }

    /// <summary>
    /// The steps run in a fixed order. First fresh models are built from the available names. Then
    /// the listing's chosen values are laid over them, adding user-created models for names the
    /// category does not offer. Then the listing's variations are added to Combinations, and
    /// finally the combination values are applied. Sorting uses string.CompareTo on Name.
    /// </summary>
    private async Task SetItemSpecifics()
    {
        BuildModelsFromItemSpecificsResponse();
        UpdateModelsFromItemSpecificsSelectedInListing();
        UpdateModelsFromVariationsSelectedInListing();
        UpdateModelsFromCombinations();

        ItemSpecificModels.Sort(delegate (SharedUserInterface.Models.ItemSpecific x, SharedUserInterface.Models.ItemSpecific y) { return x.Name.CompareTo(y.Name); });
        HasItemSpecificsInitialized = true;
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces ItemSpecificModels with one model per required name, then one per optional name. A
    /// null AvailableVariationNames on the response is replaced with an empty list before it is
    /// used for the IsVariationName lookups.
    /// </summary>
    private void BuildModelsFromItemSpecificsResponse()
    {
        this.ItemSpecificModels = new List<Models.ItemSpecific>();
        if (this.ItemSpecifics == null) { return; }

        if (this.ItemSpecifics.AvailableVariationNames == null)
        {
            this.ItemSpecifics.AvailableVariationNames = new List<string>();
        }

        // Required names get an empty list when AvailableValues is null. Their null counts become
        // 0 and IsUserCreated defaults to false.
        foreach (var itemSpecific in this.ItemSpecifics.RequiredItemSpecificNames)
        {
            var model = new Models.ItemSpecific()
            {
                AvailableValues = itemSpecific.AvailableValues ?? new List<string>(),

                IsUserCreated = itemSpecific.IsUserCreated ?? false,
                SelectionMode = itemSpecific.SelectionMode,
                MaxValues = itemSpecific.MaxValues ?? 0,
                MinValues = itemSpecific.MinValues ?? 0,
                Name = itemSpecific.Name,
                IsRequired = true,

                IsVariationName = this.ItemSpecifics.AvailableVariationNames.Contains(itemSpecific.Name)
            };
            this.ItemSpecificModels.Add(model);
        }

        foreach (var itemSpecific in this.ItemSpecifics.OptionalItemSpecificNames)
        {
            var model = new Models.ItemSpecific()
            {
                AvailableValues = itemSpecific.AvailableValues,

                IsUserCreated = itemSpecific.IsUserCreated ?? false,
                SelectionMode = itemSpecific.SelectionMode,
                MaxValues = itemSpecific.MaxValues ?? 0,
                MinValues = itemSpecific.MinValues ?? 0,
                Name = itemSpecific.Name,
                IsRequired = false,
                IsVariationName = ItemSpecifics.AvailableVariationNames.Contains(itemSpecific.Name),
            };
            ItemSpecificModels.Add(model);
        }
    }

    /// <summary>
    /// Matches names case-insensitively through FindItemSpecificByName and skips duplicate values.
    /// Listing entries Color=Red and Color=Blue give one model with SelectedValues [Red, Blue].
    /// Names the category lacks become new user-created models.
    /// </summary>
    internal void UpdateModelsFromItemSpecificsSelectedInListing()
    {
        if (Listing.ItemSpecifics == null) { return; }

        foreach (var itemSpecificInListing in Listing.ItemSpecifics)
        {
            var model = FindItemSpecificByName(itemSpecificInListing.Name);
            if (model != null)
            {
                model.IsSelected = true;
                // Marks the model as used by item specifics or by variations according to the
                // listing entry's flag.
                model.IsUsedByItemSpecifics = itemSpecificInListing.IsUsedByVariations == false;
                model.IsUsedByVariations = itemSpecificInListing.IsUsedByVariations;
                if (model.SelectedValues.Contains(itemSpecificInListing.Value) == false)
                {
                    model.SelectedValues.Add(itemSpecificInListing.Value);
                }
            }
            else
            {
                model = new Models.ItemSpecific
                {
                    Name = itemSpecificInListing.Name,
                    IsUserCreated = true,
                    IsSelected = true,
                    IsUsedByItemSpecifics = itemSpecificInListing.IsUsedByVariations == false,
                    IsUsedByVariations = itemSpecificInListing.IsUsedByVariations
                };
                model.SelectedValues.Add(itemSpecificInListing.Value);
                ItemSpecificModels.Add(model);
            }
        }
    }

    /// <summary>
    /// Adds a Combination for each listing variation whose VariationId is not already in
    /// Combinations. Since Show clears Combinations first, each load rebuilds the list once.
    /// </summary>
    private void UpdateModelsFromVariationsSelectedInListing()
    {
        if (Listing.Variations == null) { return; }

        foreach (var selectedVariation in Listing.Variations)
        {
            var combination = Combinations.FirstOrDefault(x => x.Id == selectedVariation.VariationId);
            if (combination == null)
            {
                combination = new Combination
                {
                    Id = selectedVariation.VariationId,
                    SKU = selectedVariation.SKU,
                    QuantityAvailable = selectedVariation.Quantity,
                    QuantitySold = selectedVariation.QuantitySold ?? 0,
                    Price = selectedVariation.StartPrice ?? 0,
                    OriginalRetailPrice = selectedVariation.OriginalRetailPrice
                };

                foreach (var cc in selectedVariation.NamesAndValues)
                {
                    combination.ValueByName.Add(cc.Name, cc.Value);
                }

                // The first non-blank identifier wins, in the order UPC, ISBN, EAN, MPN. A
                // variation with both UPC and EAN keeps only the UPC.
                if (!string.IsNullOrWhiteSpace(selectedVariation.UPC))
                {
                    combination.ProductIdType = ProductIdTypeEnum.UPC.ToString();
                    combination.ProductIdValue = selectedVariation.UPC;
                }
                else if (!string.IsNullOrWhiteSpace(selectedVariation.ISBN))
                {
                    combination.ProductIdType = ProductIdTypeEnum.ISBN.ToString();
                    combination.ProductIdValue = selectedVariation.ISBN;
                }
                else if (!string.IsNullOrWhiteSpace(selectedVariation.EAN))
                {
                    combination.ProductIdType = ProductIdTypeEnum.EAN.ToString();
                    combination.ProductIdValue = selectedVariation.EAN;
                }
                else if (!string.IsNullOrWhiteSpace(selectedVariation.MPN))
                {
                    combination.ProductIdType = ProductIdTypeEnum.MPN.ToString();
                    combination.ProductIdValue = selectedVariation.MPN;
                }

                Combinations.Add(combination);
            }
        }

        UpdateModelsFromCombinations();
    }

    /// <summary>
    /// Gathers the distinct values per name across all combinations. Combinations {Color:Red,
    /// Size:S} and {Color:Blue, Size:S} give Color [Red, Blue] and Size [S]. A matching model's
    /// SelectedValues is replaced by that list rather than merged, and names with no model are
    /// ignored.
    /// </summary>
    internal void UpdateModelsFromCombinations()
    {
        var namesAndValues = new Dictionary<string, List<string>>();
        foreach (var combination in Combinations)
        {
            foreach (var name in combination.ValueByName.Keys)
            {
                var value = combination.ValueByName[name];
                if (namesAndValues.ContainsKey(name))
                {
                    if (namesAndValues[name].Contains(value) == false)
                    {
                        namesAndValues[name].Add(value);
                    }
                }
                else
                {
                    namesAndValues.Add(name, new List<string>() { value });
                }
            }
        }

        foreach (var name in namesAndValues.Keys)
        {
            var model = FindItemSpecificByName(name);
            if (model != null)
            {
                model.IsSelected = true;
                model.IsUsedByVariations = true;
                model.SelectedValues = namesAndValues[name];
            }
        }
    }

    /// <summary>
    /// Sends one ItemSpecificUsageChangedMessage per name, with true as the last argument, for the
    /// current listing.
    /// </summary>
    internal void OnItemSpecificUsedByItemSpecifics(List<string> itemSpecificNamesUsedByItemSpecifics)
    {
        foreach (var name in itemSpecificNamesUsedByItemSpecifics)
        {
            _ = WeakReferenceMessenger.Default.Send(new ItemSpecificUsageChangedMessage(Listing.ListingId, name, true));
        }
    }

    /// <summary>
    /// Removes the first name that matches exactly (case-sensitive) from the required list, or
    /// failing that from the optional list. No match leaves both lists unchanged.
    /// </summary>
    private void RemoveName(string nameInUse)
    {
        bool found = false;

        eBayItemSpecificName nameToBeRemoved = null!;
        foreach (var name in ItemSpecifics.RequiredItemSpecificNames)
        {
            if (name.Name.Equals(nameInUse))
            {
                nameToBeRemoved = name;
                found = true;
                break;
            }
        }
        if (found)
        {
            ItemSpecifics.RequiredItemSpecificNames.Remove(nameToBeRemoved);
        }
        else
        {
            foreach (var name in ItemSpecifics.OptionalItemSpecificNames)
            {
                if (name.Name.Equals(nameInUse))
                {
                    nameToBeRemoved = name;
                    break;
                }
            }

            if (nameToBeRemoved != null)
            {
                ItemSpecifics.OptionalItemSpecificNames.Remove(nameToBeRemoved);
            }
        }
    }

    /// <summary>
    /// Compares names case-insensitively with ToLowerInvariant and returns the first match. When
    /// nothing matches it returns null despite the non-nullable return type, so callers compare the
    /// result with null.
    /// </summary>
    public Models.ItemSpecific FindItemSpecificByName(string name)
    {
        foreach (var itemSpecific in ItemSpecificModels)
        {
            if (itemSpecific.Name.ToLowerInvariant() == name.ToLowerInvariant())
            {
                return itemSpecific;
            }
        }
        return null!;
    }
    #endregion Board helpers - ItemSpecifics

    #region Board helpers - General
    /// <summary>
    /// One flag per expansion panel index 0 through 15, bound two-way by ExpansionPanel. The size
    /// must cover the highest index used in RenderExpansionPanelList.
    /// </summary>
    bool[] IsPanelExpanded = new bool[] { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false };
    /// <summary>
    /// Clears every flag, then navigates to the current URI with the fragment "#id0", the id
    /// ExpansionPanel gives panel 0. The Replace stops the fragment from piling up: ".../edit#id0"
    /// becomes ".../edit#id0", not ".../edit#id0#id0".
    /// </summary>
    private void CollapseAll()
    {
        for (int i = 0; i < IsPanelExpanded.Length; i++)
        {
            IsPanelExpanded[i] = false;
        }

        NavigationManager.NavigateTo(NavigationManager.Uri.ToString().Replace("#id0", "") + "#id0");
    }

    /// <summary>
    /// Only sets the flags. The re-render after the click event shows every panel open.
    /// </summary>
    private void ExpandAll()
    {
        for (int i = 0; i < IsPanelExpanded.Length; i++)
        {
            IsPanelExpanded[i] = true;
        }
    }
    #endregion Board helpers - General

    #region Dialog events
    /// <summary>
    /// Cancels the hosting dialog. Outside a dialog MudDialog is null and nothing happens.
    /// </summary>
    private void Close() => MudDialog?.Cancel();
    #endregion Dialog events

    #region Show as Tabs
    /// <summary>
    /// Switches the layout and stores the choice in the user preferences through
    /// SavePreferencesAsync, so later page editors open the same way.
    /// </summary>
    private async Task OnShowTabbedViewChanged(bool showListingEditorInTabs)
    {
        ShowListingEditorInTabs = showListingEditorInTabs;

        UserPreferences.Editor.ShowListingEditorInTabs = ShowListingEditorInTabs;
        await SavePreferencesAsync(false).ConfigureAwait(false);
    }
    #endregion Show as Tabs

    #region rendering
    /// <summary>
    /// SVG markup strings passed as the Icon values of the toolbar buttons and as the tab scroll
    /// icons.
    /// </summary>
    private const string PreviousIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M11.67 3.87L9.9 2.1 0 12l9.9 9.9 1.77-1.77L3.54 12z\"/>";
    private const string NextIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><polygon points=\"6.23,20.23 8,22 18,12 8,2 6.23,3.77 14.46,12\"/></g>";
    private const string CollapseAllIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,20c-4.41,0-8-3.59-8-8s3.59-8,8-8s8,3.59,8,8S16.41,20,12,20 M12,22c5.52,0,10-4.48,10-10c0-5.52-4.48-10-10-10 C6.48,2,2,6.48,2,12C2,17.52,6.48,22,12,22L12,22z M11,12l0,4h2l0-4h3l-4-4l-4,4H11z\"/></g>";
    private const string ExpandAllIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M12,4c4.41,0,8,3.59,8,8s-3.59,8-8,8s-8-3.59-8-8S7.59,4,12,4 M12,2C6.48,2,2,6.48,2,12c0,5.52,4.48,10,10,10 c5.52,0,10-4.48,10-10C22,6.48,17.52,2,12,2L12,2z M13,12l0-4h-2l0,4H8l4,4l4-4H13z\"/></g>";
    private const string SaveIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";
    private const string FirstTabIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 6h2v12H6zm3.5 6l8.5 6V6z\"/>";
    private const string LastTabIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 18l8.5-6L6 6v12zM16 6v12h2V6h-2z\"/>";

    /// <summary>
    /// Shows the Loading component until Show has finished. After that it wraps the whole editor in
    /// a CascadingValue carrying this instance, so sections rendered by RenderEditor can receive
    /// it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsInitialized)
        {
            builder.OpenComponent<Loading>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<CascadingValue<SinglePageEditor>>(1);
        builder.AddComponentParameter(2, "Value", this);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)RenderEditor);
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders a top toolbar, the narrative lines, the layout switch, the sections and a bottom
    /// button row. Collapse and Expand appear only in the panel layout, and Close appears only in a
    /// dialog.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12 px-0 px-lg-3 px-md-3 mx-auto bg-f");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mb-2 d-flex justify-content-end px-2");
        if (!IsShownAsDialog)
        {
            builder.OpenComponent<MudText>(4);
            builder.AddComponentParameter(5, "Typo", Typo.h5);
            builder.AddComponentParameter(6, "GutterBottom", false);
            builder.AddComponentParameter(7, "Color", Color.Secondary);
            builder.AddComponentParameter(8, "ChildContent", TextContent(_title));
            builder.CloseComponent();
        }
        builder.OpenComponent<MudSpacer>(9);
        builder.CloseComponent();
        builder.AddContent(10, IconButtonWithTooltip("Load Previous Listing", PreviousIcon, Color.Secondary, "Previous",
            EventCallback.Factory.Create<MouseEventArgs>(this, OnPreviousClick), IsPreviousDisabled));
        builder.AddContent(11, IconButtonWithTooltip("Load Next Listing", NextIcon, Color.Secondary, "Next",
            EventCallback.Factory.Create<MouseEventArgs>(this, OnNextClick), IsNextDisabled));
        if (!ShowListingEditorInTabs)
        {
            builder.AddContent(12, IconButtonWithTooltip("Collapse all", CollapseAllIcon, Color.Secondary, "Collapse all",
                EventCallback.Factory.Create<MouseEventArgs>(this, CollapseAll), false));
            builder.AddContent(13, IconButtonWithTooltip("Expand all", ExpandAllIcon, Color.Secondary, "Expand all",
                EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAll), false));
        }
        builder.AddContent(14, IconButtonWithTooltip("Save", SaveIcon, Color.Primary, "Save",
            EventCallback.Factory.Create<MouseEventArgs>(this, Save), false));
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "mb-2");
        if (!string.IsNullOrWhiteSpace(_narrative1))
        {
            builder.AddContent(17, _narrative1);
        }
        if (!string.IsNullOrWhiteSpace(_narrative2))
        {
            builder.AddMarkupContent(18, "<br>");
            builder.AddContent(19, _narrative2);
        }
        if (!string.IsNullOrWhiteSpace(_narrative3))
        {
            builder.AddMarkupContent(20, "<br>");
            builder.AddContent(21, _narrative3);
        }
        builder.CloseElement();

        // The switch is hidden in dialog mode, where the tabbed view is forced.
        if (!ForceShowTabbedView)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "mb-2");
            builder.OpenComponent<MudSwitch<bool>>(24);
            builder.AddComponentParameter(25, "Color", Color.Primary);
            builder.AddComponentParameter(26, "Label", "Show as Tabs");
            builder.AddComponentParameter(27, "Value", ShowListingEditorInTabs);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnShowTabbedViewChanged));
            builder.AddComponentParameter(29, "Class", "mt-4");
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (ShowListingEditorInTabs)
        {
            builder.AddContent(30, RenderTabs);
        }
        else
        {
            builder.AddContent(31, RenderExpansionPanels);
        }
        builder.CloseElement();

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-12 px-0 px-lg-3 px-md-3 mx-auto bg-f");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "my-2 d-flex justify-content-end px-2");
        builder.AddContent(36, ButtonWithTooltip("Load Previous Listing", "Previous", Color.Secondary, Variant.Text, null,
            EventCallback.Factory.Create<MouseEventArgs>(this, OnPreviousClick), IsPreviousDisabled));
        builder.AddContent(37, ButtonWithTooltip("Load Next Listing", "Next", Color.Secondary, Variant.Text, "ml-3",
            EventCallback.Factory.Create<MouseEventArgs>(this, OnNextClick), IsNextDisabled));
        if (!ShowListingEditorInTabs)
        {
            builder.AddContent(38, ButtonWithTooltip("Collapse all", "Collapse all", Color.Secondary, Variant.Text, "ml-3",
                EventCallback.Factory.Create<MouseEventArgs>(this, CollapseAll)));
            builder.AddContent(39, ButtonWithTooltip("Expand all", "Expand all", Color.Secondary, Variant.Text, "ml-3",
                EventCallback.Factory.Create<MouseEventArgs>(this, ExpandAll)));
        }
        builder.AddContent(40, ButtonWithTooltip("Save", "Save", Color.Primary, Variant.Filled, "ml-3",
            EventCallback.Factory.Create<MouseEventArgs>(this, Save)));
        if (IsShownAsDialog)
        {
            builder.AddContent(41, ButtonWithTooltip("Close without Saving", "Close", Color.Secondary, Variant.Filled, "ml-3",
                EventCallback.Factory.Create<MouseEventArgs>(this, Close)));
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// KeepPanelsAlive keeps every tab's content rendered while switching tabs, so sections such as
    /// Compatibilities stay alive and keep their state.
    /// </summary>
    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTabs>(0);
        builder.AddComponentParameter(1, "Elevation", 4);
        builder.AddComponentParameter(2, "Rounded", true);
        builder.AddComponentParameter(3, "KeepPanelsAlive", true);
        builder.AddComponentParameter(4, "Position", Position.Top);
        builder.AddComponentParameter(5, "Border", true);
        builder.AddComponentParameter(6, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(7, "Class", "mt-8");
        builder.AddComponentParameter(8, "PanelClass", "pa-6");
        builder.AddComponentParameter(9, "Color", Color.Primary);
        builder.AddComponentParameter(10, "PrevIcon", FirstTabIcon);
        builder.AddComponentParameter(11, "NextIcon", LastTabIcon);
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)RenderTabPanels);
        builder.CloseComponent();
    }

    /// <summary>
    /// Sections follow the user's Hide preferences. Weights &amp; Dimensions shows only when
    /// neither weight nor dimensions is hidden. This layout uses SelectFormatAndPricing with
    /// explicit parameters and item specifics with a refresh callback, while the panel layout uses
    /// FormatAndPricing and SelectItemSpecifics without parameters.
    /// </summary>
    private void RenderTabPanels(RenderTreeBuilder builder)
    {
        builder.AddContent(0, TabPanel("Main details", Component<MainDetails>()));
        builder.AddContent(1, TabPanel("Pictures", Component<Pictures>()));
        builder.AddContent(2, TabPanel("Account & Site", Component<AccountAndSite>()));
        builder.AddContent(3, TabPanel("eBay Categories", Component<Categories>()));
        builder.AddContent(4, TabPanel("Store Categories", Component<StoreCategories>()));
        builder.AddContent(5, TabPanel("Format & Pricing", RenderSelectFormatAndPricing));
        builder.AddContent(6, TabPanel("Payment Policy", Component<PaymentPolicy>()));
        builder.AddContent(7, TabPanel("Shipping Policy", RenderShippingPolicy));
        builder.AddContent(8, TabPanel("Return Policy", Component<ReturnPolicy>()));
        builder.AddContent(9, TabPanel("Item Specifics", RenderSelectItemSpecificsWithRefresh));
        if (!UserPreferences.Editor.HideVariations)
        {
            builder.AddContent(10, TabPanel("Variations", Component<Variations>()));
        }
        if (!UserPreferences.Editor.HideCompatibilities)
        {
            builder.AddContent(11, TabPanel("Compatibilities", RenderCompatibilities));
        }
        builder.AddContent(12, TabPanel("Listing Options", Component<ListingOptions>()));
        if (!UserPreferences.Editor.HideWeight && !UserPreferences.Editor.HideDimensions)
        {
            builder.AddContent(13, TabPanel("Weights & Dimensions", Component<WeightsAndDimensions>()));
        }
        if (!UserPreferences.Editor.HideUniqueIDs)
        {
            builder.AddContent(14, TabPanel("Identifiers", Component<Identifiers>()));
        }
        if (!UserPreferences.Editor.HideCustomFields)
        {
            builder.AddContent(15, TabPanel("Custom Fields", Component<CustomFields>()));
        }
    }

    /// <summary>
    /// MultiExpansion lets several panels stay open at once, each tracked by its own
    /// IsPanelExpanded slot.
    /// </summary>
    private void RenderExpansionPanels(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudExpansionPanels>(0);
        builder.AddComponentParameter(1, "MultiExpansion", true);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderExpansionPanelList);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each index passed to ExpansionPanel is both its IsPanelExpanded slot and the number in its
    /// element id.
    /// </summary>
    private void RenderExpansionPanelList(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ExpansionPanel(0, "Main details", Component<MainDetails>()));
        builder.AddContent(1, ExpansionPanel(1, "Pictures", Component<Pictures>()));
        builder.AddContent(2, ExpansionPanel(2, "Account & Site", Component<AccountAndSite>()));
        builder.AddContent(3, ExpansionPanel(3, "eBay Categories", Component<Categories>()));
        builder.AddContent(4, ExpansionPanel(4, "Store Categories", Component<StoreCategories>()));
        builder.AddContent(5, ExpansionPanel(5, "Format & Pricing", Component<FormatAndPricing>()));
        builder.AddContent(6, ExpansionPanel(6, "Payment Policy", Component<PaymentPolicy>()));
        builder.AddContent(7, ExpansionPanel(7, "Shipping Policy", RenderShippingPolicy));
        builder.AddContent(8, ExpansionPanel(8, "Return Policy", Component<ReturnPolicy>()));
        builder.AddContent(9, ExpansionPanel(9, "Item Specifics", Component<SelectItemSpecifics>()));
        if (!UserPreferences.Editor.HideVariations)
        {
            builder.AddContent(10, ExpansionPanel(10, "Variations", Component<Variations>()));
        }
        if (!UserPreferences.Editor.HideCompatibilities)
        {
            builder.AddContent(11, ExpansionPanel(11, "Compatibilities", RenderCompatibilities));
        }
        builder.AddContent(12, ExpansionPanel(12, "Listing Options", Component<ListingOptions>()));
        if (!UserPreferences.Editor.HideWeight && !UserPreferences.Editor.HideDimensions)
        {
            builder.AddContent(13, ExpansionPanel(13, "Weights & Dimensions", Component<WeightsAndDimensions>()));
        }
        if (!UserPreferences.Editor.HideUniqueIDs)
        {
            builder.AddContent(14, ExpansionPanel(14, "Identifiers", Component<Identifiers>()));
        }
        if (!UserPreferences.Editor.HideCustomFields)
        {
            builder.AddContent(15, ExpansionPanel(15, "Custom Fields", Component<CustomFields>()));
        }
    }

    /// <summary>
    /// Binds the panel's Expanded state two-way to IsPanelExpanded[index] and gives it the id
    /// "id{index}", which the "#id0" fragment in CollapseAll targets. Each panel's lambda captures
    /// its own index.
    /// </summary>
    private RenderFragment ExpansionPanel(int index, string title, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudExpansionPanel>(0);
        builder.AddComponentParameter(1, "id", $"id{index}");
        builder.AddComponentParameter(2, "Expanded", IsPanelExpanded[index]);
        builder.AddComponentParameter(3, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool value) => IsPanelExpanded[index] = value));
        builder.AddComponentParameter(4, "TitleContent", (RenderFragment)(titleBuilder =>
        {
            titleBuilder.OpenElement(0, "div");
            titleBuilder.AddAttribute(1, "class", "d-flex");
            titleBuilder.OpenComponent<MudText>(2);
            titleBuilder.AddComponentParameter(3, "Typo", Typo.h6);
            titleBuilder.AddComponentParameter(4, "ChildContent", TextContent(title));
            titleBuilder.CloseComponent();
            titleBuilder.CloseElement();
        }));
        builder.AddComponentParameter(5, "ChildContent", content);
        builder.CloseComponent();
    };

    private static RenderFragment TabPanel(string text, RenderFragment content) => builder =>
    {
        builder.OpenComponent<MudTabPanel>(0);
        builder.AddComponentParameter(1, "Text", text);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders the component with no parameters. Such a section gets the editor only through the
    /// cascaded value.
    /// </summary>
    private static RenderFragment Component<TComponent>() where TComponent : IComponent => builder =>
    {
        builder.OpenComponent<TComponent>(0);
        builder.CloseComponent();
    };

    private static RenderFragment TextContent(string? text) => builder => builder.AddContent(0, text);

    /// <summary>
    /// Passes the listing and the durations from EditorSupport as parameters.
    /// </summary>
    private void RenderSelectFormatAndPricing(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectFormatAndPricing>(0);
        builder.AddComponentParameter(1, "Listing", Listing);
        builder.AddComponentParameter(2, "AvailableDurations", Listing.EditorSupport.AvailableDurations);
        builder.CloseComponent();
    }

    /// <summary>
    /// Blazor matches parameter names at runtime, so "AvailableStoargeLocations" must match the
    /// ShippingPolicy parameter exactly as spelled.
    /// </summary>
    private void RenderShippingPolicy(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ShippingPolicy>(0);
        builder.AddComponentParameter(1, "AvailableStoargeLocations", Listing.EditorSupport.AvailableStorageLocations);
        builder.CloseComponent();
    }

    private void RenderSelectItemSpecificsWithRefresh(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SelectItemSpecifics>(0);
        builder.AddComponentParameter(1, "RefreshItemSpecifics", EventCallback.Factory.Create(this, RefreshItemSpecifics));
        builder.CloseComponent();
    }

    /// <summary>
    /// Captures the rendered instance into CompatibilitiesRef, which UpdateSelectedCompatibilities
    /// reads during Save.
    /// </summary>
    private void RenderCompatibilities(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Compatibilities>(0);
        builder.AddComponentReferenceCapture(1, value => CompatibilitiesRef = (Compatibilities)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// An icon button wrapped in a tooltip. The title and disabled state are passed through to
    /// MudIconButton.
    /// </summary>
    private static RenderFragment IconButtonWithTooltip(string tooltip, string icon, Color color, string title, EventCallback<MouseEventArgs> onClick, bool disabled) => builder =>
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.OpenComponent<MudIconButton>(0);
            buttonBuilder.AddComponentParameter(1, "Icon", icon);
            buttonBuilder.AddComponentParameter(2, "Color", color);
            buttonBuilder.AddComponentParameter(3, "OnClick", onClick);
            buttonBuilder.AddComponentParameter(4, "Title", title);
            buttonBuilder.AddComponentParameter(5, "Disabled", disabled);
            buttonBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// A text button wrapped in a tooltip. It is enabled unless disabled is passed, and a null
    /// cssClass adds no class.
    /// </summary>
    private static RenderFragment ButtonWithTooltip(string tooltip, string text, Color color, Variant variant, string? cssClass, EventCallback<MouseEventArgs> onClick, bool disabled = false) => builder =>
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", tooltip);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(buttonBuilder =>
        {
            buttonBuilder.OpenComponent<MudButton>(0);
            buttonBuilder.AddComponentParameter(1, "Color", color);
            buttonBuilder.AddComponentParameter(2, "Variant", variant);
            buttonBuilder.AddComponentParameter(3, "Class", cssClass);
            buttonBuilder.AddComponentParameter(4, "OnClick", onClick);
            buttonBuilder.AddComponentParameter(5, "Disabled", disabled);
            buttonBuilder.AddComponentParameter(6, "ChildContent", TextContent(text));
            buttonBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    };
    #endregion rendering
    #endregion Methods
}
