using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

/// <summary>
/// Grid of listings, or of listing templates when IsTemplate is set (the ListingTemplates page
/// hosts it that way). Rows come a page at a time through continuation tokens, for the current
/// folder, layout, sort, search, account and site; the actions work on the selected rows, or on
/// every row matching the last query when "Select all" is ticked.
/// </summary>
[Route("/Listings")]
public partial class Listings : GridPage<ListingResponse>
{
    [Parameter] public bool IsTemplate { get; set; }

    protected override ViewTypeEnum ViewType => IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView;
    protected override FolderTypeEnum FolderType => IsTemplate ? FolderTypeEnum.ListingTemplates : FolderTypeEnum.Listings;
    protected override string RowName => IsTemplate ? "listing template" : "listing";
    private string Title => IsTemplate ? "Listing Templates" : "Listings";

    private List<(string, string, string)> ToolbarActions { get; } = [];
    private List<(string, string)> MenuActions { get; } = [];

    public Listings() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        BuildListOfActions();
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    protected override Task<ApiResponse> GetFolders() => IsTemplate ? ApiHelper.GetFoldersForListingTemplateView() : ApiHelper.GetFoldersForListingView();

    protected override Task<ApiResponse> GetSearchFields() => IsTemplate ? ApiHelper.GetSearchFieldsForListingTemplateView() : ApiHelper.GetSearchFieldsForListingView();

    protected override DialogParameters SortAndLayoutParameters() => new() { { nameof(SelectSortParameters.IsTemplate), IsTemplate } };

    /// <summary>
    /// Listing-only actions are left out for templates, and template-only ones for listings, as
    /// their requests carry no IsTemplate flag.
    /// </summary>
    private void BuildListOfActions()
    {
        ToolbarActions.Add(("New", ListingAction.NEW, Icons.Material.Filled.Add));
        ToolbarActions.Add(("Edit", ListingAction.EDIT, Icons.Material.Filled.Edit));
        ToolbarActions.Add(("Submit to eBay", ListingAction.SUBMIT, Icons.Material.Filled.Publish));
        ToolbarActions.Add(("Search", ListingAction.SearchBySingleField, Icons.Material.Filled.Search));
        ToolbarActions.Add(("Advanced search", ListingAction.SEARCH, Icons.Material.Filled.ManageSearch));
        ToolbarActions.Add(("Sort", ListingAction.SELECT_SORT, Icons.Material.Filled.Sort));
        ToolbarActions.Add(("Layout", ListingAction.SELECT_LAYOUT, Icons.Material.Filled.ViewColumn));
        ToolbarActions.Add(("Select account/site", ListingAction.SELECT_ACCOUNT_AND_SITE, Icons.Material.Filled.AccountCircle));

        MenuActions.Add((ListingAction.DUPLICATE, ListingAction.DUPLICATE));
        MenuActions.Add(IsTemplate ? (ListingAction.CREATE_LISTING, ListingAction.CREATE_LISTING) : (ListingAction.CREATE_TEMPLATE, ListingAction.CREATE_TEMPLATE));
        MenuActions.Add((ListingAction.BULKEDIT, ListingAction.BULKEDIT));
        MenuActions.Add((ListingAction.VERIFY, ListingAction.VERIFY));
        if (!IsTemplate)
        {
            MenuActions.Add((ListingAction.REFRESH, ListingAction.REFRESH));
            MenuActions.Add((ListingAction.END, ListingAction.END));
            MenuActions.Add((ListingAction.UNDO, ListingAction.UNDO));
            MenuActions.Add((ListingAction.TWEET, ListingAction.TWEET));
            MenuActions.Add((ListingAction.SHOW_BEST_OFFERS, ListingAction.SHOW_BEST_OFFERS));
            MenuActions.Add((ListingAction.RESPOND, ListingAction.RESPOND));
            MenuActions.Add(("View on eBay", ListingAction.VIEW_ON_EBAY));
            MenuActions.Add((ListingAction.SEND_TO_SHOPIFY, ListingAction.SEND_TO_SHOPIFY));
        }
        MenuActions.Add((ListingAction.DELETE, ListingAction.DELETE));
        MenuActions.Add((ListingAction.PREVIEW, ListingAction.PREVIEW));
        MenuActions.Add((ListingAction.MANAGE_PICTURES, ListingAction.MANAGE_PICTURES));
        MenuActions.Add((ListingAction.GENERATE_BARCODES, ListingAction.GENERATE_BARCODES));
        MenuActions.Add((ListingAction.CREATE_FROM_CSV, ListingAction.CREATE_FROM_CSV));
        MenuActions.Add((ListingAction.UPDATE_FROM_CSV, ListingAction.UPDATE_FROM_CSV));
        MenuActions.Add((ListingAction.EXPORT_TO_CSV, ListingAction.EXPORT_TO_CSV));
        MenuActions.Add((ListingAction.ADD_TO_FOLDER, ListingAction.ADD_TO_FOLDER));
        MenuActions.Add((ListingAction.REMOVE_FROM_FOLDER, ListingAction.REMOVE_FROM_FOLDER));
        MenuActions.Add((ListingAction.ADD_TO_WTL_FOLDER, ListingAction.ADD_TO_WTL_FOLDER));
        MenuActions.Add((ListingAction.REMOVE_FROM_WTL_FOLDER, ListingAction.REMOVE_FROM_WTL_FOLDER));
    }

    private async Task HandleActionAsync(string action)
    {
        switch (action)
        {
            case ListingAction.NEW: await OpenEditorAsync("0").ConfigureAwait(false); break;
            case ListingAction.EDIT: await EditAsync().ConfigureAwait(false); break;
            case ListingAction.SUBMIT: await SubmitAsync().ConfigureAwait(false); break;
            case ListingAction.SearchBySingleField: ShowSearchBar = !ShowSearchBar; break;
            case ListingAction.SEARCH: await AdvancedSearchAsync().ConfigureAwait(false); break;
            case ListingAction.SELECT_SORT: await SelectSortAsync().ConfigureAwait(false); break;
            case ListingAction.SELECT_LAYOUT: await SelectLayoutAsync().ConfigureAwait(false); break;
            case ListingAction.SELECT_ACCOUNT_AND_SITE: await SelectAccountAndSiteAsync().ConfigureAwait(false); break;
            case ListingAction.DUPLICATE:
                await RunOnSelectionAsync(() => ApiHelper.DuplicateListings(new DuplicateListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, IsTemplate = IsTemplate, IsUserInitiated = true }), "Duplication queued").ConfigureAwait(false);
                break;
            case ListingAction.CREATE_TEMPLATE:
                await RunOnSelectionAsync(() => ApiHelper.CreateListingTemplates(new CreateListingTemplatesFromListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Listing templates created").ConfigureAwait(false);
                break;
            case ListingAction.CREATE_LISTING:
                await RunOnSelectionAsync(() => ApiHelper.CreateListings(new CreateListingTemplatesFromListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Listings created").ConfigureAwait(false);
                break;
            case ListingAction.BULKEDIT: await BulkEditAsync().ConfigureAwait(false); break;
            case ListingAction.VERIFY:
                await RunOnSelectionAsync(() => ApiHelper.VerifyListings(new VerifyListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, IsTemplate = IsTemplate }), "Verification queued").ConfigureAwait(false);
                break;
            case ListingAction.REFRESH:
                await RunOnSelectionAsync(() => ApiHelper.RefreshListings(new RefreshListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Refresh queued").ConfigureAwait(false);
                break;
            case ListingAction.END: await EndAsync().ConfigureAwait(false); break;
            case ListingAction.UNDO:
                await RunOnSelectionAsync(() => ApiHelper.UndoChangesToListings(new UndoChangesListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Changes undone").ConfigureAwait(false);
                break;
            case ListingAction.SEND_TO_SHOPIFY:
                await RunOnSelectionAsync(() => ApiHelper.SendToShopify(new SendToShopifyRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Sent to Shopify").ConfigureAwait(false);
                break;
            case ListingAction.TWEET:
                await RunOnSelectionAsync(() => ApiHelper.TweetListings(new TweetListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query }), "Tweets queued").ConfigureAwait(false);
                break;
            case ListingAction.DELETE:
                await RunOnSelectionAsync(() => ApiHelper.DeleteListings(new DeleteListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, IsTemplate = IsTemplate }), "Deletion queued").ConfigureAwait(false);
                break;
            case ListingAction.SHOW_BEST_OFFERS:
                if (HasSelection())
                {
                    await ShowComponentAsDialog(typeof(BestOffers), "Best Offers", new() { { nameof(BestOffers.ListingIds), GetSelectedIds() } }).ConfigureAwait(false);
                }
                break;
            case ListingAction.RESPOND:
                if (GetSingleSelection() is ListingResponse toRespond)
                {
                    await ShowDialogAndGetResult<ListMemberMessages>("Member Messages", new DialogParameters { { nameof(ListMemberMessages.eBayItemId), toRespond.eBayItemId }, { nameof(ListMemberMessages.ItemTitle), toRespond.Title } }).ConfigureAwait(false);
                }
                break;
            case ListingAction.VIEW_ON_EBAY:
                if (GetSingleSelection() is ListingResponse toView)
                {
                    await BlazorOpen(toView.ViewItemURL).ConfigureAwait(false);
                }
                break;
            case ListingAction.PREVIEW:
                if (GetSingleSelection() is ListingResponse toPreview)
                {
                    await ShowComponentAsDialog(typeof(PreviewListingDescription), "Preview", new() { { nameof(PreviewListingDescription.Id), toPreview.ListingId }, { nameof(PreviewListingDescription.IsTemplate), IsTemplate } }).ConfigureAwait(false);
                }
                break;
            case ListingAction.MANAGE_PICTURES:
                if (GetSingleSelection() is ListingResponse withPictures)
                {
                    await ShowDialogAndGetResult<ManagePictures>("Pictures", new DialogParameters { { nameof(ManagePictures.ListingId), withPictures.ListingId }, { nameof(ManagePictures.IsTemplate), IsTemplate } }).ConfigureAwait(false);
                    await RefreshAsync().ConfigureAwait(false);
                }
                break;
            case ListingAction.GENERATE_BARCODES:
                if (HasSelection())
                {
                    await ShowComponentAsDialog(typeof(GenerateBarCodes), "Generate BarCodes", new() { { nameof(GenerateBarCodes.IsTemplate), IsTemplate }, { nameof(GenerateBarCodes.Ids), SelectedIdsOrNull() }, { nameof(GenerateBarCodes.AllSelected), AllSelected }, { nameof(GenerateBarCodes.Query), Query } }).ConfigureAwait(false);
                }
                break;
            case ListingAction.CREATE_FROM_CSV: await FromCsvAsync(true).ConfigureAwait(false); break;
            case ListingAction.UPDATE_FROM_CSV: await FromCsvAsync(false).ConfigureAwait(false); break;
            case ListingAction.EXPORT_TO_CSV: await ExportAsync().ConfigureAwait(false); break;
            case ListingAction.ADD_TO_FOLDER: await AddToFolderAsync().ConfigureAwait(false); break;
            case ListingAction.REMOVE_FROM_FOLDER: await RemoveFromFolderAsync().ConfigureAwait(false); break;
            case ListingAction.ADD_TO_WTL_FOLDER:
                await RunOnSelectionAsync(() => ApiHelper.AddListingsToWaitingToUploadFolder(IsTemplate, SelectedIdsOrNull(), AllSelected, Query), "Added to Waiting to Upload folder").ConfigureAwait(false);
                break;
            case ListingAction.REMOVE_FROM_WTL_FOLDER:
                await RunOnSelectionAsync(() => ApiHelper.RemoveListingsFromWaitingToUploadFolder(IsTemplate, SelectedIdsOrNull(), AllSelected, Query), "Removed from Waiting to Upload folder").ConfigureAwait(false);
                break;
            default:
                break;
        }
    }

    #region Actions

    /// <summary>
    /// Id "0" opens the editor on a new listing, the way the editors treat ListingId 0.
    /// </summary>
    private async Task OpenEditorAsync(string csvIds)
    {
        Dictionary<string, object> param = new() { { nameof(ListingEditor.SelectedListingIds), csvIds } };
        if (IsTemplate)
        {
            await ShowComponentAsDialog(typeof(ListingTemplateEditor), "Listing Template Editor", param).ConfigureAwait(false);
        }
        else
        {
            await ShowComponentAsDialog(typeof(ListingEditor), "Listing Editor", param).ConfigureAwait(false);
        }

        await RefreshAsync().ConfigureAwait(false);
    }

    private async Task EditAsync()
    {
        if (selectedItems.Count == 0)
        {
            DisplayError(IsTemplate ? "Please select at least one listing template to edit" : "Please select at least one listing to edit");
            return;
        }

        // One listing opens in the simple editor unless the user's preferences disable it.
        if (selectedItems.Count == 1 && !UserPreferences.Editor.DisableSimpleEditor)
        {
            await ShowComponentAsDialog(typeof(Shared.SimpleEditor.SimpleEditor), "Simple Editor", new() { { nameof(Shared.SimpleEditor.SimpleEditor.ListingId), GetSelectedIds()[0] }, { nameof(Shared.SimpleEditor.SimpleEditor.IsTemplate), IsTemplate } }).ConfigureAwait(false);
            await RefreshAsync().ConfigureAwait(false);
            return;
        }

        await OpenEditorAsync(string.Join(",", GetSelectedIds())).ConfigureAwait(false);
    }

    /// <summary>
    /// Unless the user hid the scheduling options, GetSchedulingParameters asks when to submit: None
    /// submits now, WL schedules on this program and Ebay schedules on eBay, with the interval
    /// between listings in seconds.
    /// </summary>
    private async Task SubmitAsync()
    {
        if (!HasSelection())
        {
            return;
        }

        var request = new SubmitListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, IsTemplate = IsTemplate };
        if (!UserPreferences.HideSchedulingOptions)
        {
            DialogResult result = await ShowDialogAndGetResult<GetSchedulingParameters>("Submit").ConfigureAwait(false);
            if (result.Canceled)
            {
                return;
            }

            var schedulingParameters = (SchedulingParameters)result.Data;
            if (schedulingParameters.SchedulingOption != $"{SchedulingType.None}")
            {
                request.ScheduleOnWL = schedulingParameters.SchedulingOption == $"{SchedulingType.WL}";
                request.ScheduleDateTimeUTC = schedulingParameters.FinalScheduledDate;
                request.IncrementScheduleDateTimeInSecs = (schedulingParameters.hours * 60 * 60) + (schedulingParameters.minutes * 60) + schedulingParameters.seconds;
            }
        }

        await RunOnSelectionAsync(() => ApiHelper.SubmitListings(request), "Submission queued").ConfigureAwait(false);
    }

    private async Task EndAsync()
    {
        if (!HasSelection())
        {
            return;
        }

        DialogResult result = await ShowDialogAndGetResult<SelectEndReason>("Select end reason").ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        await RunOnSelectionAsync(() => ApiHelper.EndListings(new EndListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, EndReason = (string)result.Data }), "End queued").ConfigureAwait(false);
    }

    /// <summary>
    /// BulkEditListings takes the selection as parameters, BulkEditListingTemplates reads it from
    /// the shared app state.
    /// </summary>
    private async Task BulkEditAsync()
    {
        if (!HasSelection())
        {
            return;
        }

        if (IsTemplate)
        {
            await SharedAppState.AddStateAsync(AppStateKeyEnum.BulkEditListingTemplatesIds, GetSelectedIds()).ConfigureAwait(false);
            await SharedAppState.AddStateAsync(AppStateKeyEnum.AllSelected, AllSelected).ConfigureAwait(false);
            await SharedAppState.AddStateAsync(AppStateKeyEnum.Query, Query!).ConfigureAwait(false);
            await ShowComponentAsDialog(typeof(BulkEditListingTemplates), "Bulk Edit").ConfigureAwait(false);
        }
        else
        {
            await ShowComponentAsDialog(typeof(BulkEditListings), "Bulk Edit", new() { { nameof(BulkEditListings.Ids), GetSelectedIds() }, { nameof(BulkEditListings.AllSelected), AllSelected }, { nameof(BulkEditListings.Query), Query! } }).ConfigureAwait(false);
        }

        await RefreshAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The CSV files are uploaded by UploadFiles; the URLs of those that uploaded are handed on.
    /// </summary>
    private async Task FromCsvAsync(bool forCreate)
    {
        DialogResult result = await ShowDialogAndGetResult<UploadFiles>(forCreate ? ListingAction.CREATE_FROM_CSV : ListingAction.UPDATE_FROM_CSV,
            new DialogParameters { { nameof(UploadFiles.ShowHelpContent), forCreate }, { nameof(UploadFiles.ForCreate), forCreate } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        List<string> urls = ((Dictionary<string, string>)result.Data).Values.Where(url => !string.IsNullOrWhiteSpace(url)).ToList();
        if (urls.Count == 0)
        {
            return;
        }

        ApiResponse response = forCreate
            ? await ApiHelper.CreateListingsFromCsv(new CreateListingsFromCsvRequest { IsTemplate = IsTemplate, Urls = urls }).ConfigureAwait(false)
            : await ApiHelper.UpdateListingsFromCsv(new UpdateListingsFromCsvRequest { IsTemplate = IsTemplate, Urls = urls }).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess("Request queued. You can check the progress status using the menu option 'Activity Logs'");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    private async Task ExportAsync()
    {
        if (!HasSelection())
        {
            return;
        }

        DisplayInfo("Exporting. Please wait...");
        ApiResponse response = await ApiHelper.ExportToExcel(new ExportListingsRequest { ListingIds = SelectedIdsOrNull(), ProcessAllEligible = AllSelected, Query = Query, IsTemplate = IsTemplate, IsDesktop = SharedAppState.IsDesktop }).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess("Exported to: " + string.Join(", ", JTokenToDotNetObject.Convert<List<string>>(response)!));
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    private async Task AddToFolderAsync()
    {
        if (!HasSelection())
        {
            return;
        }

        DialogResult result = await ShowDialogAndGetResult<SelectUserManagedFolderDlg>("Add to Folder", new DialogParameters { { nameof(SelectUserManagedFolderDlg.ViewType), ViewType } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        long folderId = (long)result.Data;
        await RunOnSelectionAsync(() => IsTemplate
            ? ApiHelper.AddTemplatesToFolder(SelectedIdsOrNull(), folderId, AllSelected, Query)
            : ApiHelper.AddListingsToFolder(SelectedIdsOrNull(), folderId, AllSelected, Query), "Added to folder").ConfigureAwait(false);
    }

    private async Task RemoveFromFolderAsync()
    {
        if (CurrentUserManagedFolder == null)
        {
            DisplayError("Please select one of your folders first");
            return;
        }

        long folderId = CurrentUserManagedFolder.FolderId;
        await RunOnSelectionAsync(() => IsTemplate
            ? ApiHelper.RemoveTemplatesFromFolder(SelectedIdsOrNull(), folderId, AllSelected, Query)
            : ApiHelper.RemoveListingsFromFolder(SelectedIdsOrNull(), folderId, AllSelected, Query), "Removed from folder").ConfigureAwait(false);
    }

    /// <summary>
    /// The dialog returns "account:site".
    /// </summary>
    private async Task SelectAccountAndSiteAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectAccountAndSiteDlg>("Select account/site", new DialogParameters
        {
            { nameof(SelectAccountAndSiteDlg.SelectedAccount), eBayUserId },
            { nameof(SelectAccountAndSiteDlg.SelectedSite), Site },
        }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        string[] accountAndSite = ((string)result.Data).Split(':');
        eBayUserId = accountAndSite[0];
        Site = accountAndSite[1];
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// SelectFolder reads what is being dragged from the shared app state when it is dropped on a
    /// folder.
    /// </summary>
    private async Task HandleDragStartAsync(DragEventArgs args)
    {
        await SharedAppState.AddStateAsync(IsTemplate ? AppStateKeyEnum.DraggedListingTemplateIds : AppStateKeyEnum.DraggedListingIds, GetSelectedIds()).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.DraggedIdsAreListingTemplates, IsTemplate).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.AllSelected, AllSelected).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.Query, Query!).ConfigureAwait(false);
    }

    #endregion Actions

    #region Selection

    private List<long> GetSelectedIds() => selectedItems.Select(listing => listing.ListingId).ToList();

    /// <summary>
    /// With "Select all" ticked no ids are sent; the server takes every row matching Query.
    /// </summary>
    private List<long>? SelectedIdsOrNull() => AllSelected ? null : GetSelectedIds();

    #endregion Selection

    protected override Task<ApiResponse> GetPage(int pageNumber, string? continuationToken) => ApiHelper.GetListings(new ShowListingsRequest
    {
        IsTemplate = IsTemplate,
        MaxItemsToFetch = PageSize,
        PageNumber = pageNumber,
        ContinuationToken = continuationToken,
        FolderId = FolderId,
        IsSystemFolder = IsSystemFolder ?? false,
        ViewName = ViewName,
        IsSystemView = IsSystemView,
        SortColumn = SortColumn,
        SortAscending = SortAscending,
        eBayUserId = eBayUserId,
        Site = Site,
        SearchParams = _searchModel,
    });
}
