using System.Reflection;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

/// <summary>
/// What the Listings and Sales grids share: folders and their counts, search, sort, layout,
/// selection, and rows fetched a page at a time through continuation tokens. A grid gives its
/// folders, search fields, page request and the name of its rows.
/// </summary>
public abstract class GridPage<TRow> : BasePage
    where TRow : class
{
    /// <summary>
    /// The token stored under page n starts page n + 1. Any change of folder, layout, sort, search,
    /// account, site or page size makes the tokens meaningless, so the map is cleared then.
    /// </summary>
    private readonly Dictionary<int, string?> _mapOfContinuationTokenByPageNumber = [];
    private readonly PropertyInfo[] props = typeof(TRow).GetProperties();
    protected MudTable<TRow>? table;
    protected HashSet<TRow> selectedItems = [];
    protected SearchModel? _searchModel;
    protected bool isInitialized;
    protected bool AllSelected;
    protected bool ShowFolders;
    protected bool ShowSearchBar;

    // Sent with every page request. Left empty at first, the server fills them with the last
    // used folder, layout, account and site and returns them with the page.
    protected long? FolderId;
    protected bool? IsSystemFolder;
    protected string? ViewName;
    protected bool IsSystemView;
    protected string? SortColumn;
    protected bool SortAscending;
    protected string? eBayUserId;
    protected string? Site;

    [Inject] private ComputeFolderCountsTimerService FolderCountsTimer { get; set; } = null!;

    protected abstract ViewTypeEnum ViewType { get; }
    protected abstract FolderTypeEnum FolderType { get; }

    /// <summary>
    /// The rows as the "Please select" messages name them, e.g. "listing".
    /// </summary>
    protected abstract string RowName { get; }

    protected FoldersViewResponse? Folders { get; set; }
    protected SystemFolderData? CurrentSystemFolder { get; set; }
    protected UserManagedFolderData? CurrentUserManagedFolder { get; set; }
    protected DateTime? CountsLastUpdatedOn { get; set; }
    protected List<ColumnProperty> AvailableSearchFields { get; set; } = [];
    protected List<ColumnProperty> VisibleColumns { get; set; } = [];
    protected List<TRow>? Models { get; set; }
    protected long TotalCount { get; set; }
    protected string? Query { get; set; }

    protected GridPage(bool isRoutablePage) : base(isRoutablePage)
    {
    }

    protected abstract Task<ApiResponse> GetFolders();

    protected abstract Task<ApiResponse> GetSearchFields();

    /// <summary>
    /// Asks for one page of rows with the current folder, layout, sort, search, account and site.
    /// </summary>
    protected abstract Task<ApiResponse> GetPage(int pageNumber, string? continuationToken);

    /// <summary>
    /// The parameter that tells SelectSortParameters and SelectLayout which grid they serve; both
    /// name it alike.
    /// </summary>
    protected abstract DialogParameters SortAndLayoutParameters();

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        Task<ApiResponse> getFoldersTask = GetFolders();
        Task<ApiResponse> getSearchFieldsTask = GetSearchFields();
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

    public override void Dispose()
    {
        base.Dispose();
        FolderCountsTimer.JobExecuted -= OnFolderCountsJobExecuted;
        FolderCountsTimer.Dispose();
    }

    #region Actions

    /// <summary>
    /// Checks the selection, sends the request, reports the response and reloads the current page.
    /// </summary>
    protected async Task RunOnSelectionAsync(Func<Task<ApiResponse>> send, string successMessage)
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

    protected async Task AdvancedSearchAsync()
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

    protected async Task OnSearchAsync(SearchModel searchModel)
    {
        _searchModel = searchModel;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    protected async Task SelectSortAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectSortParameters>("Sort", SortAndLayoutParameters()).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        var sortParameters = (SortParameters)result.Data;
        SortColumn = sortParameters.SortColumn;
        SortAscending = sortParameters.SortAscending;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    protected async Task SelectLayoutAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<SelectLayout>("Layout", SortAndLayoutParameters()).ConfigureAwait(false);
        if (result.Canceled || result.Data is not ViewResponse layout)
        {
            return;
        }

        ViewName = layout.ViewName;
        IsSystemView = layout.IsSystem;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The user's "Compute Counts" and the timer queue a recount; the counts already stored are
    /// then shown in the folder tree.
    /// </summary>
    protected async Task ComputeFolderCountsAsync(bool isUserInitiated)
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

    #endregion Actions

    #region Selection

    protected bool HasSelection()
    {
        if (!AllSelected && selectedItems.Count == 0)
        {
            DisplayError($"Please select at least one {RowName}");
            return false;
        }

        return true;
    }

    protected TRow? GetSingleSelection()
    {
        if (selectedItems.Count != 1)
        {
            DisplayError($"Please select one {RowName}");
            return null;
        }

        return selectedItems.First();
    }

    protected void OnAllSelectedChanged(bool allSelected)
    {
        AllSelected = allSelected;
        if (AllSelected && Models != null)
        {
            selectedItems = [.. Models];
        }
    }

    #endregion Selection

    #region Paging

    protected async Task OnSystemFolderSelectedAsync(SystemFolderData folder)
    {
        CurrentSystemFolder = folder;
        CurrentUserManagedFolder = null;
        FolderId = folder.FolderId;
        IsSystemFolder = true;
        _searchModel = null;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    protected async Task OnUserManagedFolderSelectedAsync(UserManagedFolderData folder)
    {
        CurrentUserManagedFolder = folder;
        CurrentSystemFolder = null;
        FolderId = folder.FolderId;
        IsSystemFolder = false;
        _searchModel = null;
        await ReloadFromFirstPageAsync().ConfigureAwait(false);
    }

    protected async Task ReloadFromFirstPageAsync()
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
    protected async Task RefreshAsync()
    {
        foreach (int pageno in _mapOfContinuationTokenByPageNumber.Keys.Where(pageno => pageno >= PageNumber).ToList())
        {
            _mapOfContinuationTokenByPageNumber.Remove(pageno);
        }

        await ReloadTable(table!).ConfigureAwait(false);
    }

    protected async Task<TableData<TRow>> Read(TableState state)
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
        return new TableData<TRow> { TotalItems = (int)TotalCount, Items = Models };
    }

    /// <summary>
    /// Pages are reached only through the token of the page before, so a jump ahead fetches the
    /// pages in between without showing them, to collect their tokens.
    /// </summary>
    private async Task GotoPage(int pageNumber)
    {
        if (pageNumber == 1 || _mapOfContinuationTokenByPageNumber.ContainsKey(pageNumber - 1))
        {
            await ShowPageAsync(pageNumber).ConfigureAwait(false);
            return;
        }

        int maxPageVisitedSoFar = _mapOfContinuationTokenByPageNumber.Keys.DefaultIfEmpty(0).Max();
        for (int pageno = maxPageVisitedSoFar + 1; pageno < pageNumber; pageno++)
        {
            await ShowPageAsync(pageno, doNotUpdateModels: true).ConfigureAwait(false);
        }

        await ShowPageAsync(pageNumber).ConfigureAwait(false);
    }

    private async Task ShowPageAsync(int pageNumber, bool doNotUpdateModels = false)
    {
        ApiResponse response = await GetPage(pageNumber, pageNumber == 1 ? null : _mapOfContinuationTokenByPageNumber[pageNumber - 1]).ConfigureAwait(false);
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

        Models = JTokenToDotNetObject.Convert<List<TRow>>(response);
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

    protected int GetTotalNumberOfPages()
    {
        return TotalCount % PageSize > 0 ? (int)(TotalCount / PageSize) + 1 : (int)(TotalCount / PageSize);
    }

    #endregion Paging

    protected string? CellText(TRow row, ColumnProperty columnProperty)
    {
        string? value = Convert.ToString(GetValue(row!, columnProperty.PropertyName, props));
        return columnProperty.DataType is DataTypeEnum.DateTime or DataTypeEnum.Date ? AsLocalTime(value) : value;
    }
}
