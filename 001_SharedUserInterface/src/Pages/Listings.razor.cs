using System.Reflection;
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
public partial class Listings : BasePage, IDisposable
{
    /// <summary>
    /// The token stored under page n starts page n + 1. Any change of folder, layout, sort, search,
    /// account, site or page size makes the tokens meaningless, so the map is cleared then.
    /// </summary>
    private readonly Dictionary<int, string?> _mapOfContinuationTokenByPageNumber = [];
    private readonly PropertyInfo[] props = typeof(ListingResponse).GetProperties();
    private MudTable<ListingResponse>? table;
    private HashSet<ListingResponse> selectedItems = [];
    private SearchModel? _searchModel;
    private bool isInitialized;
    private bool AllSelected;
    private bool ShowFolders;
    private bool ShowSearchBar;

    // Sent with every page request. Left empty at first, the server fills them with the last
    // used folder, layout, account and site and returns them with the page.
    private long? FolderId;
    private bool IsSystemFolder;
    private string? ViewName;
    private bool IsSystemView;
    private string? SortColumn;
    private bool SortAscending;
    private string? eBayUserId;
    private string? Site;

    [Parameter] public bool IsTemplate { get; set; }

    [Inject] private ComputeFolderCountsTimerService FolderCountsTimer { get; set; } = null!;

    private ViewTypeEnum ViewType => IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView;
    private FolderTypeEnum FolderType => IsTemplate ? FolderTypeEnum.ListingTemplates : FolderTypeEnum.Listings;
    private string Title => IsTemplate ? "Listing Templates" : "Listings";

    private FoldersViewResponse? Folders { get; set; }
    private SystemFolderData? CurrentSystemFolder { get; set; }
    private UserManagedFolderData? CurrentUserManagedFolder { get; set; }
    private DateTime? CountsLastUpdatedOn { get; set; }
    private List<ColumnProperty> AvailableSearchFields { get; set; } = [];
    private List<ColumnProperty> VisibleColumns { get; set; } = [];
    private List<ListingResponse>? Models { get; set; }
    private long TotalCount { get; set; }
    private string? Query { get; set; }

    private List<(string, string, string)> ToolbarActions { get; } = [];
    private List<(string, string)> MenuActions { get; } = [];

    public Listings() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        BuildListOfActions();

        Task<ApiResponse> getFoldersTask = IsTemplate ? ApiHelper.GetFoldersForListingTemplateView() : ApiHelper.GetFoldersForListingView();
        Task<ApiResponse> getSearchFieldsTask = IsTemplate ? ApiHelper.GetSearchFieldsForListingTemplateView() : ApiHelper.GetSearchFieldsForListingView();
        await Task.WhenAll(getFoldersTask, getSearchFieldsTask).ConfigureAwait(false);

        ApiResponse response = await getFoldersTask.ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }
        Folders = JTokenToDotNetObject.Convert<FoldersViewResponse>(response);

        response = await getSearchFieldsTask.ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }
        AvailableSearchFields = JTokenToDotNetObject.Convert<List<ColumnProperty>>(response)!;
        AvailableSearchFields.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));

        // SelectFolder says the counts are updated every 10 minutes; the timer raises that job.
        FolderCountsTimer.JobExecuted += OnFolderCountsJobExecuted;
        FolderCountsTimer.StartExecuting(FolderType, TimeSpan.FromMinutes(10));

        isInitialized = true;
    }

    public void Dispose()
    {
        FolderCountsTimer.JobExecuted -= OnFolderCountsJobExecuted;
        FolderCountsTimer.Dispose();
    }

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
                    await ShowComponentAsDialog(typeof(ListMemberMessages), "Member Messages", new() { { nameof(ListMemberMessages.eBayItemId), toRespond.eBayItemId }, { nameof(ListMemberMessages.ItemTitle), toRespond.Title } }).ConfigureAwait(false);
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
    /// Checks the selection, sends the request, reports the response and reloads the current page.
    /// </summary>
    private async Task RunOnSelectionAsync(Func<Task<ApiResponse>> send, string successMessage)
    {
        if (!HasSelection())
        {
            return;
        }

        DisplayInfo("Processing request");
        ApiResponse response = await send().ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess(successMessage);
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }

        await RefreshAsync().ConfigureAwait(false);
    }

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

    private async Task AdvancedSearchAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectSearchFields>("Search", new DialogParameters
        {
            { nameof(SelectSearchFields.ViewType), ViewType },
            { nameof(SelectSearchFields.AvailableSearchFields), AvailableSearchFields },
            { nameof(SelectSearchFields.Folders), Folders },
        }).ConfigureAwait(false);
        if (!result.Canceled)
        {
            await OnSearchAsync((SearchModel)result.Data).ConfigureAwait(false);
        }
    }

    private async Task OnSearchAsync(SearchModel searchModel)
    {
        _searchModel = searchModel;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    private async Task SelectSortAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectSortParameters>("Sort", new DialogParameters { { nameof(SelectSortParameters.IsTemplate), IsTemplate } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        var sortParameters = (SortParameters)result.Data;
        SortColumn = sortParameters.SortColumn;
        SortAscending = sortParameters.SortAscending;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    private async Task SelectLayoutAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectLayout>("Layout", new DialogParameters { { nameof(SelectLayout.IsTemplate), IsTemplate } }).ConfigureAwait(false);
        if (result.Canceled || result.Data is not ViewResponse layout)
        {
            return;
        }

        ViewName = layout.ViewName;
        IsSystemView = layout.IsSystem;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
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
    /// The user's "Compute Counts" and the timer queue a recount; the counts already stored are
    /// then shown in the folder tree.
    /// </summary>
    private async Task ComputeFolderCountsAsync(bool isUserInitiated)
    {
        ApiResponse response = await ApiHelper.ComputeFolderCounts(new ComputeFolderCountsRequest { FolderType = FolderType, IsUserInitiated = isUserInitiated }).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        if (isUserInitiated)
        {
            DisplaySuccess("Folder counts computation queued");
        }

        response = await ApiHelper.GetFolderCounts(new GetFolderCountsRequest { FolderType = FolderType, eBayUserId = eBayUserId, Site = Site }).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            ApplyFolderCounts(response);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    private void OnFolderCountsJobExecuted(object? sender, JobExecutedEventArgs e)
    {
        _ = InvokeAsync(() => ComputeFolderCountsAsync(false));
    }

    private void ApplyFolderCounts(ApiResponse response)
    {
        CountsLastUpdatedOn = response.CountsLastUpdatedOn;
        if (Folders != null)
        {
            ApplyCounts(Folders.SystemFolders, response.SystemFolderCountsByFolderId, folder => folder.SubFolders);
            ApplyCounts(Folders.UserManagedFolders, response.UserFolderCountsByFolderId, folder => folder.SubFolders);
        }
    }

    private static void ApplyCounts<T>(List<T> folders, Dictionary<long, long> countsByFolderId, Func<T, List<T>> subFolders)
        where T : BaseFolderData
    {
        foreach (T folder in folders)
        {
            if (countsByFolderId.TryGetValue(folder.FolderId, out long count))
            {
                folder.Count = $"{count}";
            }

            ApplyCounts(subFolders(folder), countsByFolderId, subFolders);
        }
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

    private bool HasSelection()
    {
        if (!AllSelected && selectedItems.Count == 0)
        {
            DisplayError(IsTemplate ? "Please select at least one listing template" : "Please select at least one listing");
            return false;
        }

        return true;
    }

    private ListingResponse? GetSingleSelection()
    {
        if (selectedItems.Count != 1)
        {
            DisplayError(IsTemplate ? "Please select one listing template" : "Please select one listing");
            return null;
        }

        return selectedItems.First();
    }

    private void OnAllSelectedChanged(bool allSelected)
    {
        AllSelected = allSelected;
        if (AllSelected && Models != null)
        {
            selectedItems = [.. Models];
        }
    }

    #endregion Selection

    #region Paging

    private async Task OnSystemFolderSelectedAsync(SystemFolderData folder)
    {
        CurrentSystemFolder = folder;
        CurrentUserManagedFolder = null;
        FolderId = folder.FolderId;
        IsSystemFolder = true;
        _searchModel = null;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    private async Task OnUserManagedFolderSelectedAsync(UserManagedFolderData folder)
    {
        CurrentUserManagedFolder = folder;
        CurrentSystemFolder = null;
        FolderId = folder.FolderId;
        IsSystemFolder = false;
        _searchModel = null;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    private async Task ReloadFromFirstPageAsync()
    {
        _mapOfContinuationTokenByPageNumber.Clear();
        PageNumber = 1;
        AllSelected = false;
        if (table!.CurrentPage != 0)
        {
            table.NavigateTo(Page.First);
        }
        else
        {
            await ReloadTable(table).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reloads the page shown. Tokens from this page on may no longer hold after the change, so
    /// they are dropped and fetched again.
    /// </summary>
    private async Task RefreshAsync()
    {
        foreach (int pageno in _mapOfContinuationTokenByPageNumber.Keys.Where(pageno => pageno >= PageNumber).ToList())
        {
            _mapOfContinuationTokenByPageNumber.Remove(pageno);
        }

        await ReloadTable(table!).ConfigureAwait(false);
    }

    private async Task<TableData<ListingResponse>> Read(TableState state)
    {
        if (PageSize != state.PageSize)
        {
            _mapOfContinuationTokenByPageNumber.Clear();
        }

        PageSize = state.PageSize;
        PageNumber = state.Page + 1;
        AllSelected = false;
        selectedItems.Clear();
        await GotoPage(PageNumber).ConfigureAwait(false);
        return new TableData<ListingResponse> { TotalItems = (int)TotalCount, Items = Models };
    }

    /// <summary>
    /// Pages are reached only through the token of the page before, so a jump ahead fetches the
    /// pages in between without showing them, to collect their tokens.
    /// </summary>
    private async Task GotoPage(int pageNumber)
    {
        if (pageNumber == 1 || _mapOfContinuationTokenByPageNumber.ContainsKey(pageNumber - 1))
        {
            await ShowListingsAsync(pageNumber).ConfigureAwait(false);
            return;
        }

        int maxPageVisitedSoFar = _mapOfContinuationTokenByPageNumber.Keys.DefaultIfEmpty(0).Max();
        for (int pageno = maxPageVisitedSoFar + 1; pageno < pageNumber; pageno++)
        {
            await ShowListingsAsync(pageno, doNotUpdateModels: true).ConfigureAwait(false);
        }

        await ShowListingsAsync(pageNumber).ConfigureAwait(false);
    }

    private async Task ShowListingsAsync(int pageNumber, bool doNotUpdateModels = false)
    {
        var request = new ShowListingsRequest
        {
            IsTemplate = IsTemplate,
            MaxItemsToFetch = PageSize,
            PageNumber = pageNumber,
            ContinuationToken = pageNumber == 1 ? null : _mapOfContinuationTokenByPageNumber[pageNumber - 1],
            FolderId = FolderId,
            IsSystemFolder = IsSystemFolder,
            ViewName = ViewName,
            IsSystemView = IsSystemView,
            SortColumn = SortColumn,
            SortAscending = SortAscending,
            eBayUserId = eBayUserId,
            Site = Site,
            SearchParams = _searchModel,
        };

        ApiResponse response = await ApiHelper.GetListings(request).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        _mapOfContinuationTokenByPageNumber[pageNumber] = response.ContinuationToken;
        if (doNotUpdateModels)
        {
            return;
        }

        Models = JTokenToDotNetObject.Convert<List<ListingResponse>>(response);
        VisibleColumns = response.ColumnProperties.Where(cp => !cp.IsHidden).ToList();
        TotalCount = response.TotalDocumentCount;
        Query = response.Query;
        FolderId = response.FolderId;
        IsSystemFolder = response.IsSystemFolder;
        ViewName = response.ViewName;
        SortColumn = response.SortColumn;
        SortAscending = response.SortAscending;
        eBayUserId = response.eBayUserId;
        Site = response.Site;
        ApplyFolderCounts(response);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    private int GetTotalNumberOfPages()
    {
        return TotalCount % PageSize > 0 ? (int)(TotalCount / PageSize) + 1 : (int)(TotalCount / PageSize);
    }

    #endregion Paging

    private string? CellText(ListingResponse listing, ColumnProperty columnProperty)
    {
        string? value = Convert.ToString(GetValue(listing, columnProperty.PropertyName, props));
        return columnProperty.DataType is DataTypeEnum.DateTime or DataTypeEnum.Date ? AsLocalTime(value) : value;
    }
}
