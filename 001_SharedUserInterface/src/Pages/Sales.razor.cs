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
/// Grid of orders, one row per order line item. Rows come a page at a time through continuation
/// tokens, for the current folder, layout, sort and search; the actions work on the selected rows,
/// or on every row matching the last query when "Select all" is ticked.
/// </summary>
[Route("/Sales")]
public partial class Sales : BasePage, IDisposable
{
    /// <summary>
    /// The token stored under page n starts page n + 1; cleared whenever what is shown changes.
    /// </summary>
    private readonly Dictionary<int, string?> _mapOfContinuationTokenByPageNumber = [];
    private readonly PropertyInfo[] props = typeof(TransactionResponse).GetProperties();
    private MudTable<TransactionResponse>? table;
    private HashSet<TransactionResponse> selectedItems = [];
    private SearchModel? _searchModel;
    private bool isInitialized;
    private bool AllSelected;
    private bool ShowFolders;
    private bool ShowSearchBar;

    // Sent with every page request. Left empty at first, the server fills them with the last
    // used folder, layout, account and site and returns them with the page.
    private long? FolderId;
    private bool? IsSystemFolder;
    private string? ViewName;
    private bool IsSystemView;
    private string? SortColumn;
    private bool SortAscending;
    private string? eBayUserId;
    private string? Site;

    [Inject] private ComputeFolderCountsTimerService FolderCountsTimer { get; set; } = null!;

    private ViewTypeEnum ViewType => ViewTypeEnum.TransactionView;
    private string Title => "Sales";

    private FoldersViewResponse? Folders { get; set; }
    private SystemFolderData? CurrentSystemFolder { get; set; }
    private UserManagedFolderData? CurrentUserManagedFolder { get; set; }
    private DateTime? CountsLastUpdatedOn { get; set; }
    private List<ColumnProperty> AvailableSearchFields { get; set; } = [];
    private List<ColumnProperty> VisibleColumns { get; set; } = [];
    private List<TransactionResponse>? Models { get; set; }
    private long TotalCount { get; set; }
    private string? Query { get; set; }

    private List<(string, string, string)> ToolbarActions { get; } =
    [
        (SalesAction.ORDER_DETAILS, SalesAction.ORDER_DETAILS, Icons.Material.Filled.Info),
        (SalesAction.REFRESH, SalesAction.REFRESH, Icons.Material.Filled.Refresh),
        ("Search", SalesAction.SearchBySingleField, Icons.Material.Filled.Search),
        ("Advanced search", SalesAction.SEARCH, Icons.Material.Filled.ManageSearch),
        ("Sort", ListingAction.SELECT_SORT, Icons.Material.Filled.Sort),
        ("Layout", ListingAction.SELECT_LAYOUT, Icons.Material.Filled.ViewColumn),
    ];

    private List<(string, string)> MenuActions { get; } =
    [
        (SalesAction.MARK_PAID, SalesAction.MARK_PAID),
        (SalesAction.MARK_SHIPPED, SalesAction.MARK_SHIPPED),
        (SalesAction.ENTER_TRACKING_INFO, SalesAction.ENTER_TRACKING_INFO),
        (SalesAction.LEAVE_FEEDBACK, SalesAction.LEAVE_FEEDBACK),
        (SalesAction.GENERATE_INVOICES, SalesAction.GENERATE_INVOICES),
        (SalesAction.PICK_TICKET, SalesAction.PICK_TICKET),
        (SalesAction.ARCHIVE, SalesAction.ARCHIVE),
        (SalesAction.UNARCHIVE, SalesAction.UNARCHIVE),
        (SalesAction.EXPORT_TO_EXCEL, SalesAction.EXPORT_TO_EXCEL),
        (SalesAction.ADD_TO_FOLDER, SalesAction.ADD_TO_FOLDER),
        (SalesAction.REMOVE_FROM_FOLDER, SalesAction.REMOVE_FROM_FOLDER),
    ];

    public Sales() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        Task<ApiResponse> getFoldersTask = ApiHelper.GetFoldersForSalesView();
        Task<ApiResponse> getSearchFieldsTask = ApiHelper.GetSearchFieldsForTransactionView();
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
        FolderCountsTimer.StartExecuting(FolderTypeEnum.Sales, TimeSpan.FromMinutes(10));

        isInitialized = true;
    }

    public void Dispose()
    {
        FolderCountsTimer.JobExecuted -= OnFolderCountsJobExecuted;
        FolderCountsTimer.Dispose();
    }

    private async Task HandleActionAsync(string action)
    {
        switch (action)
        {
            case SalesAction.ORDER_DETAILS:
                if (GetSingleSelection() is TransactionResponse order)
                {
                    await ShowDialogAndGetResult<OrderDetailsDlg>(SalesAction.ORDER_DETAILS, new DialogParameters { { nameof(OrderDetailsDlg.OrderId), order.OrderId }, { nameof(OrderDetailsDlg.Order), order } }).ConfigureAwait(false);
                    await RefreshAsync().ConfigureAwait(false);
                }
                break;
            case SalesAction.MARK_PAID:
                if (GetSingleSelection() is TransactionResponse toMarkPaid)
                {
                    await ShowDialogAndGetResult<MarkOrderAsPaid>(SalesAction.MARK_PAID, new DialogParameters { { nameof(MarkOrderAsPaid.OrderId), toMarkPaid.OrderId } }).ConfigureAwait(false);
                    await RefreshAsync().ConfigureAwait(false);
                }
                break;
            case SalesAction.MARK_SHIPPED:
                if (GetSingleSelection() is TransactionResponse toMarkShipped)
                {
                    await ShowDialogAndGetResult<MarkOrderAsShipped>(SalesAction.MARK_SHIPPED, new DialogParameters { { nameof(MarkOrderAsShipped.OrderId), toMarkShipped.OrderId } }).ConfigureAwait(false);
                    await RefreshAsync().ConfigureAwait(false);
                }
                break;
            case SalesAction.ENTER_TRACKING_INFO: await EnterTrackingInfoAsync().ConfigureAwait(false); break;
            case SalesAction.LEAVE_FEEDBACK: await LeaveFeedbackAsync().ConfigureAwait(false); break;
            case SalesAction.GENERATE_INVOICES: await ShowForSelectedOrdersAsync(typeof(ShowGeneratedInvoices), "Invoices").ConfigureAwait(false); break;
            case SalesAction.PICK_TICKET: await ShowForSelectedOrdersAsync(typeof(PickTicketReport), "Pick Ticket").ConfigureAwait(false); break;
            case SalesAction.REFRESH:
                await RunOnSelectionAsync(() => ApiHelper.RefreshOrders(RunTimeEnvironment, GetSelectedOrderIds(), AllSelected, Query), "Refresh queued").ConfigureAwait(false);
                break;
            case SalesAction.ARCHIVE:
                await RunOnSelectionAsync(() => ApiHelper.ArchiveOrders(GetSelectedOrderIds(), AllSelected, Query, true), "Orders archived").ConfigureAwait(false);
                break;
            case SalesAction.UNARCHIVE:
                await RunOnSelectionAsync(() => ApiHelper.ArchiveOrders(GetSelectedOrderIds(), AllSelected, Query, false), "Orders unarchived").ConfigureAwait(false);
                break;
            case SalesAction.EXPORT_TO_EXCEL: await ExportAsync().ConfigureAwait(false); break;
            case SalesAction.ADD_TO_FOLDER: await AddToFolderAsync().ConfigureAwait(false); break;
            case SalesAction.REMOVE_FROM_FOLDER: await RemoveFromFolderAsync().ConfigureAwait(false); break;
            case SalesAction.SearchBySingleField: ShowSearchBar = !ShowSearchBar; break;
            case SalesAction.SEARCH: await AdvancedSearchAsync().ConfigureAwait(false); break;
            case ListingAction.SELECT_SORT: await SelectSortAsync().ConfigureAwait(false); break;
            case ListingAction.SELECT_LAYOUT: await SelectLayoutAsync().ConfigureAwait(false); break;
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
    /// EnterTrackingInfoDlg returns its editors by order line item; each one's tracking rows are
    /// sent for that line item.
    /// </summary>
    private async Task EnterTrackingInfoAsync()
    {
        if (selectedItems.Count == 0)
        {
            DisplayError("Please select at least one order");
            return;
        }

        DialogResult result = await ShowDialogAndGetResult<EnterTrackingInfoDlg>(SalesAction.ENTER_TRACKING_INFO, new DialogParameters { { nameof(EnterTrackingInfoDlg.Transactions), selectedItems.ToList() } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        foreach (var (orderLineItemId, enterTrackingInfo) in (Dictionary<string, EnterTrackingInfo>)result.Data)
        {
            var request = new TrackingInfoRequest
            {
                RunTimeEnvironment = RunTimeEnvironment,
                TrackingNumbers = enterTrackingInfo.TrackingInfos.Select(trackingInfo => trackingInfo.TrackingNumber).ToList(),
                ShippingCarriers = enterTrackingInfo.TrackingInfos.Select(trackingInfo => trackingInfo.ShippingCarrier).ToList(),
            };
            ApiResponse response = await ApiHelper.UpdateTrackingInfo(orderLineItemId, request).ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                DisplaySuccess($"Tracking info updated for order line item {orderLineItemId}");
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }

        await RefreshAsync().ConfigureAwait(false);
    }

    private async Task LeaveFeedbackAsync()
    {
        if (GetSingleSelection() is not TransactionResponse transaction)
        {
            return;
        }

        DialogResult result = await ShowDialogAndGetResult<GetFeedbackComments>(SalesAction.LEAVE_FEEDBACK, new DialogParameters { { nameof(GetFeedbackComments.Title), transaction.Title } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        var request = (LeaveFeedbackRequest)result.Data;
        request.OrderLineItemId = transaction.OrderLineItemId;
        request.TransactionId = transaction.TransactionId;
        request.TargetUser = transaction.BuyerUserId;
        ApiResponse response = await ApiHelper.LeaveFeedback(request).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess("Feedback successfully left");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// ShowGeneratedInvoices and PickTicketReport read the orders from the shared app state.
    /// </summary>
    private async Task ShowForSelectedOrdersAsync(Type componentType, string title)
    {
        if (!HasSelection())
        {
            return;
        }

        await SharedAppState.AddStateAsync(AppStateKeyEnum.OrderIds, string.Join(",", GetSelectedOrderIds() ?? [])).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.AllSelected, AllSelected).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.Query, Query!).ConfigureAwait(false);
        await ShowComponentAsDialog(componentType, title).ConfigureAwait(false);
    }

    /// <summary>
    /// GetDateRange returns the start and end dates in that order.
    /// </summary>
    private async Task ExportAsync()
    {
        DialogResult result = await ShowDialogAndGetResult<GetDateRange>(SalesAction.EXPORT_TO_EXCEL, new DialogParameters { { nameof(GetDateRange.StartDate), DateTime.Today }, { nameof(GetDateRange.EndDate), DateTime.Today } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        var dates = (DateTime[])result.Data;
        DisplayInfo("Exporting. Please wait...");
        ApiResponse response = await ApiHelper.ExportTransactions(new ExportTransactionsRequest { StartDate = dates[0], EndDate = dates[1] }).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess("Exported to: " + JTokenToDotNetObject.Convert<string>(response));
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

        DialogResult result = await ShowDialogAndGetResult<SelectUserManagedFolderDlg>(SalesAction.ADD_TO_FOLDER, new DialogParameters { { nameof(SelectUserManagedFolderDlg.ViewType), ViewType } }).ConfigureAwait(false);
        if (result.Canceled)
        {
            return;
        }

        long folderId = (long)result.Data;
        await RunOnSelectionAsync(() => ApiHelper.AddTransactionsToFolderAsync(GetSelectedOrderLineItemIds(), folderId, AllSelected, Query), "Added to folder").ConfigureAwait(false);
    }

    private async Task RemoveFromFolderAsync()
    {
        if (CurrentUserManagedFolder == null)
        {
            DisplayError("Please select one of your folders first");
            return;
        }

        long folderId = CurrentUserManagedFolder.FolderId;
        await RunOnSelectionAsync(() => ApiHelper.RemoveTransactionsFromFolder(GetSelectedOrderLineItemIds(), folderId, AllSelected, Query), "Removed from folder").ConfigureAwait(false);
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
        DialogResult result = await ShowDialogAndGetResult<SelectSortParameters>("Sort", new DialogParameters { { nameof(SelectSortParameters.IsSales), true } }).ConfigureAwait(false);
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
        DialogResult result = await ShowDialogAndGetResult<SelectLayout>("Layout", new DialogParameters { { nameof(SelectLayout.IsSales), true } }).ConfigureAwait(false);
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
    private async Task ComputeFolderCountsAsync(bool isUserInitiated)
    {
        ApiResponse response = await ApiHelper.ComputeFolderCounts(new ComputeFolderCountsRequest { FolderType = FolderTypeEnum.Sales, IsUserInitiated = isUserInitiated }).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        if (isUserInitiated)
        {
            DisplaySuccess("Folder counts computation queued");
        }

        response = await ApiHelper.GetFolderCounts(new GetFolderCountsRequest { FolderType = FolderTypeEnum.Sales, eBayUserId = eBayUserId, Site = Site }).ConfigureAwait(false);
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
        await SharedAppState.AddStateAsync(AppStateKeyEnum.DraggedOrderIds, GetSelectedOrderLineItemIds() ?? []).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.AllSelected, AllSelected).ConfigureAwait(false);
        await SharedAppState.AddStateAsync(AppStateKeyEnum.Query, Query!).ConfigureAwait(false);
    }

    #endregion Actions

    #region Selection

    /// <summary>
    /// Orders are sent by OrderId, each once; folders hold order line items. With "Select all"
    /// ticked no ids are sent; the server takes every row matching Query.
    /// </summary>
    private List<string>? GetSelectedOrderIds() => AllSelected ? null : selectedItems.Select(transaction => transaction.OrderId).Distinct().ToList();

    private List<string>? GetSelectedOrderLineItemIds() => AllSelected ? null : selectedItems.Select(transaction => transaction.OrderLineItemId).ToList();

    private bool HasSelection()
    {
        if (!AllSelected && selectedItems.Count == 0)
        {
            DisplayError("Please select at least one order");
            return false;
        }

        return true;
    }

    private TransactionResponse? GetSingleSelection()
    {
        if (selectedItems.Count != 1)
        {
            DisplayError("Please select one order");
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

    private async Task<TableData<TransactionResponse>> Read(TableState state)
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
        return new TableData<TransactionResponse> { TotalItems = (int)TotalCount, Items = Models };
    }

    /// <summary>
    /// Pages are reached only through the token of the page before, so a jump ahead fetches the
    /// pages in between without showing them, to collect their tokens.
    /// </summary>
    private async Task GotoPage(int pageNumber)
    {
        if (pageNumber == 1 || _mapOfContinuationTokenByPageNumber.ContainsKey(pageNumber - 1))
        {
            await ShowSalesAsync(pageNumber).ConfigureAwait(false);
            return;
        }

        int maxPageVisitedSoFar = _mapOfContinuationTokenByPageNumber.Keys.DefaultIfEmpty(0).Max();
        for (int pageno = maxPageVisitedSoFar + 1; pageno < pageNumber; pageno++)
        {
            await ShowSalesAsync(pageno, doNotUpdateModels: true).ConfigureAwait(false);
        }

        await ShowSalesAsync(pageNumber).ConfigureAwait(false);
    }

    private async Task ShowSalesAsync(int pageNumber, bool doNotUpdateModels = false)
    {
        var request = new ShowSalesRequest
        {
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
            eBaySiteId = Site,
            SearchParams = _searchModel,
        };

        ApiResponse response = await ApiHelper.GetTransactions(request).ConfigureAwait(false);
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

        Models = JTokenToDotNetObject.Convert<List<TransactionResponse>>(response);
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

    private string? CellText(TransactionResponse transaction, ColumnProperty columnProperty)
    {
        string? value = Convert.ToString(GetValue(transaction, columnProperty.PropertyName, props));
        return columnProperty.DataType is DataTypeEnum.DateTime or DataTypeEnum.Date ? AsLocalTime(value) : value;
    }
}
