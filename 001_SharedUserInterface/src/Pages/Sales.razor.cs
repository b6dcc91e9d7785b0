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
public partial class Sales : GridPage<TransactionResponse>
{
    protected override ViewTypeEnum ViewType => ViewTypeEnum.TransactionView;
    protected override FolderTypeEnum FolderType => FolderTypeEnum.Sales;
    protected override string RowName => "order";
    private string Title => "Sales";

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

    protected override Task<ApiResponse> GetFolders() => ApiHelper.GetFoldersForSalesView();

    protected override Task<ApiResponse> GetSearchFields() => ApiHelper.GetSearchFieldsForTransactionView();

    protected override DialogParameters SortAndLayoutParameters() => new() { { nameof(SelectSortParameters.IsSales), true } };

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
        ApiResponse response = await ApiHelper.ExportTransactions(new ExportTransactionsRequest { StartDate = dates[0], EndDate = dates[1].Date.AddDays(1) }).ConfigureAwait(false);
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

    #endregion Selection

    protected override Task<ApiResponse> GetPage(int pageNumber, string? continuationToken) => ApiHelper.GetTransactions(new ShowSalesRequest
    {
        MaxItemsToFetch = PageSize,
        PageNumber = pageNumber,
        ContinuationToken = continuationToken,
        FolderId = FolderId,
        IsSystemFolder = IsSystemFolder,
        ViewName = ViewName,
        IsSystemView = IsSystemView,
        SortColumn = SortColumn,
        SortAscending = SortAscending,
        eBayUserId = eBayUserId,
        eBaySiteId = Site,
        SearchParams = _searchModel,
    });
}
