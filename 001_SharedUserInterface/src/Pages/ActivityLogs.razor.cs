/*
 * Shows activity log records from an API in a paged, sortable table that moves between pages with
 * continuation tokens instead of offsets. The table calls ServerReload, which works out whether
 * the sort or page changed. GotoPage then picks or rebuilds the token for the page before it, and
 * GetPage fetches one page and stores the token it returns under that page's number. Request,
 * PageNumber, the token map and isFirstServerReload are shared state. Filtering (OnShow),
 * re-sorting and deleting reset this state so the next fetch starts again from page one.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;

[Route("/ActivityLogs")]
public partial class ActivityLogs : Shared.BasePage
{
  private long TotalCount;
  private bool isInitialized;
  private bool isFirstServerReload = true;
  private MudTable<ActivityLog>? table;
  private bool ShowDetails;
  private ActivityLog? showHideDetails;
  private bool AllSelected;
  private bool ShowLoader;
  private int nbrOfVisibleColumns = 6;

  public string? Query { get; private set; }
  private List<ActivityLog>? Models { get; set; }
  private HashSet<ActivityLog>? SelectedRecords { get; set; }
  private List<string> AvailableActivityTypes { get; set; } = [];
  private GetActivityLogsRequest Request { get; set; } = new GetActivityLogsRequest();
  /// <summary>
  /// Maps a page number to the token returned when that page was fetched, which is the token needed
  /// to fetch the next page; the stored value is null when the response carries none.
  /// </summary>
  private Dictionary<int, string?> MapOfContinuationTokenByPageNumber { get; } = [];

  public ActivityLogs() : base(true)
  {
    // The enum names are sorted so the type list shows them alphabetically, not in declaration
    // order.
    PageSize = 25;
    foreach (var activityTypeName in Enum.GetNames<ActivityTypeEnum>())
    {
      AvailableActivityTypes.Add(activityTypeName);
    }
    AvailableActivityTypes.Sort();
  }

  protected async override Task OnInitializedAsync()
  {
    ConsoleWriteLine("ActivityLogs->OnInitializedAsync() started");
    await base.OnInitializedAsync().ConfigureAwait(false);
    isInitialized = true;
  }

  private async Task GotoPage(int pageNumber)
  {
    // Page 1 always starts with no token; any other page reuses the token stored for the page
    // before it.
    if (pageNumber == 1)
    {
      Request.ContinuationToken = null;
      await GetPage().ConfigureAwait(false);
    }
    else if (MapOfContinuationTokenByPageNumber.ContainsKey(pageNumber - 1))
    {
      Request.ContinuationToken = MapOfContinuationTokenByPageNumber[pageNumber - 1];
      await GetPage().ConfigureAwait(false);
    }
    else
    {
      // The token for page n-1 is unknown, so pages are fetched one by one from the highest
      // visited page. Example: pages 1 and 2 were visited and page 5 is requested; page 3 is
      // fetched with page 2's token, page 4 with page 3's, and then page 5 is fetched with page
      // 4's.
      var maxPagenoVisitedSoFar = 0;
      foreach (var pageno in MapOfContinuationTokenByPageNumber.Keys)
      {
        if (pageno > maxPagenoVisitedSoFar)
        {
          maxPagenoVisitedSoFar = pageno;
        }
      }

      ConsoleWriteLine($"Max pageno visited so far: {maxPagenoVisitedSoFar}");
      Request.ContinuationToken = maxPagenoVisitedSoFar > 0 ? MapOfContinuationTokenByPageNumber[maxPagenoVisitedSoFar] : null;

      // When nothing has been visited, the maximum is 0, the token is null and the walk starts at
      // page 1.
      for (var i = maxPagenoVisitedSoFar + 1; i < pageNumber; i++)
      {
        PageNumber = i;
        ConsoleWriteLine($"Fetching page: {i}");
        await GetPage(doNotUpdateModels: true).ConfigureAwait(false);
        // If that fetch failed, nothing was stored, so the next fetch is sent with a null token.
        Request.ContinuationToken = MapOfContinuationTokenByPageNumber.GetValueOrDefault(i);
      }
      PageNumber = pageNumber;
      await GetPage().ConfigureAwait(false);
    }
  }

  /// <summary>
  /// When doNotUpdateModels is true, only the token and counts move forward and the rows on screen
  /// stay as they are. On a failed response the error is shown and no state changes.
  /// </summary>
  private async Task GetPage(bool doNotUpdateModels = false)
  {
    Request.MaxItemsToFetch = PageSize;
    var response = await ApiHelper.GetActivityLogs(Request).ConfigureAwait(false);
    if (!ProcessResponse(response))
    {
      DisplayError(response.GetErrorMessages());
      return;
    }

    if (!doNotUpdateModels)
    {
      Models = JTokenToDotNetObject.Convert<List<ActivityLog>>(response)!;
      await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    // A page keeps the first token recorded for it; later fetches of the same page do not
    // overwrite it.
    if (!MapOfContinuationTokenByPageNumber.ContainsKey(PageNumber))
    {
      MapOfContinuationTokenByPageNumber.Add(PageNumber, response.ContinuationToken);
    }

    TotalCount = response.TotalDocumentCount;
    Query = response.Query;
  }

  private async Task DeleteSelectedActivityLogsAsync()
  {
    // With AllSelected, an empty selection is allowed because the server gets the last query
    // instead of ids.
    if (AllSelected == false)
    {
      if (SelectedRecords == null || SelectedRecords.Count == 0)
      {
        DisplayError("Please select at least one activity");
        return;
      }
    }

    ShowLoader = true;
    DisplayInfo("Processing request");

    try
    {
      List<string>? listOfSelectedActivityIds = null;
      if (AllSelected == false)
      {
        listOfSelectedActivityIds = [];
        foreach (var record in SelectedRecords!)
        {
          listOfSelectedActivityIds.Add(record.id);
        }
      }

      var request = new DeleteActivityLogsRequest()
      {
        ActivityIds = AllSelected ? null : listOfSelectedActivityIds!.ToArray(),
        ProcessAllEligible = AllSelected,
        Query = Query,
      };
      var response = await ApiHelper.DeleteActivityLogs(request).ConfigureAwait(false);
      if (ProcessResponse(response))
      {
        DisplaySuccess("Request succesfully completed");
      }
      else
      {
        DisplayError(response.GetErrorMessages());
      }

      // Makes the next ServerReload fetch again instead of returning the cached Models.
      isFirstServerReload = true;

      // Moving to page 1 makes the table reload by itself; when it is already on page 1 nothing
      // would move, so the reload is started directly.
      if (PageNumber != 1)
      {
        PageNumber = 1;
        table!.NavigateTo(PageNumber);
      }
      else
      {
        await ReloadTable(table!).ConfigureAwait(false);
      }
    }
    finally
    {
      ShowLoader = false;
    }
  }

  private int GetTotalNumberOfPages()
  {
    // Rounds up: 51 records at 25 per page give 2 + 1 = 3 pages, and 50 give exactly 2.
    return (TotalCount % PageSize) > 0 ? (int)TotalCount / PageSize + 1 : (int)TotalCount / PageSize;
  }

  private void OnAllSelectedChanged(bool allSelected)
  {
    AllSelected = allSelected;

    // Unchecking "all" leaves the table's current selection as it is.
    if (AllSelected)
    {
      table!.SelectedItems.Clear();
      if (table.Items != null)
      {
        foreach (var item in table.Items)
        {
          table.SelectedItems.Add(item);
        }
      }
    }
  }

  private async Task<TableData<ActivityLog>?> ServerReload(TableState state)
  {
    ConsoleWriteLine("ActivityLogs->ServerReload() started, Sortby: " + state.SortLabel);

    var sortColumn = "";
    var sortAscending = false;

    table!.SelectedItems.Clear();

    if (!string.IsNullOrWhiteSpace(state.SortLabel))
    {
      // A label that matches none of these columns leaves sortColumn empty.
      if (state.SortLabel == nameof(ActivityLog.ActivityType))
      {
        sortColumn = nameof(ActivityLog.ActivityType);
      }
      else if (state.SortLabel == nameof(ActivityLog.Status))
      {
        sortColumn = nameof(ActivityLog.Status);
      }
      else if (state.SortLabel == nameof(ActivityLog.ProcessingStartTime))
      {
        sortColumn = nameof(ActivityLog.ProcessingStartTime);
      }
      else if (state.SortLabel == nameof(ActivityLog.ProcessingEndTime))
      {
        sortColumn = nameof(ActivityLog.ProcessingEndTime);
      }

      sortAscending = state.SortDirection == SortDirection.Ascending;

      // Any sort change makes every stored token invalid, so paging starts over from page 1.
      if (sortColumn != Request.SortColumn || sortAscending != Request.SortAscending)
      {
        ConsoleWriteLine("ActivityLogs->ServerReload() sort changed");
        Request.SortColumn = sortColumn;
        Request.SortAscending = sortAscending;
        Request.ContinuationToken = null;
        MapOfContinuationTokenByPageNumber.Clear();
        PageNumber = 1;
        isFirstServerReload = true;

        // state.Page is zero-based. On the first page the table is reloaded directly; otherwise
        // moving to page 0 causes another ServerReload, and this call returns the current Models.
        if (state.Page == 0)
        {
          await ReloadTable(table).ConfigureAwait(false);
        }
        else
        {
          table.NavigateTo(0);
        }
        return new TableData<ActivityLog>() { TotalItems = (int)TotalCount, Items = Models };
      }
    }

    if (isFirstServerReload == false)
    {
      //the ServerReload method is invoked by the MudTable component even when the data does not need to be refeteched
      //we ensure below that if the page size and the page to be fetched have not changed then there is no need check the database
      if (PageSize == state.PageSize && PageNumber == state.Page + 1)
      {
        return new TableData<ActivityLog>() { TotalItems = (int)TotalCount, Items = Models };
      }
    }
    else
    {
      isFirstServerReload = false;
    }

    // PageNumber is one-based, while the table's page index starts at 0.
    PageSize = state.PageSize;
    PageNumber = state.Page + 1;
    ConsoleWriteLine($"ActivityLogs->ServerReload() Fetching page: {PageNumber}");
    await GotoPage(PageNumber);

    return new TableData<ActivityLog>() { TotalItems = (int)TotalCount, Items = Models };
  }

  private void ShowHideDetails(ActivityLog activityLog, bool on)
  {
    showHideDetails = activityLog;
    ShowDetails = on;
  }

  private async Task OnShow()
  {
    // Checks the date range before anything is reset, so bad input leaves the current page
    // untouched.
    if (Request.From != null && Request.To != null && Request.From! > Request.To)
    {
      DisplayError("From date can not be after the To date");
      return;
    }

    // New filters make the stored tokens invalid, so they are cleared and the selection and
    // details panel are reset.
    isFirstServerReload = true;
    Request.ContinuationToken = null;
    MapOfContinuationTokenByPageNumber.Clear();
    AllSelected = false;
    ShowDetails = false;
    await ReloadTable(table).ConfigureAwait(false);
  }

  private void OnRowClicked(TableRowClickEventArgs<ActivityLog> args)
  {
    ConsoleWriteLine("Row clicked...");
    // Clicking any row closes the details panel.
    ShowDetails = false;
  }
}
