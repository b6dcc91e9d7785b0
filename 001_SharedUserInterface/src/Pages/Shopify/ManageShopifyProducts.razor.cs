/*
 * Renders a Blazor page that lists Shopify products from the server one page at a time, filtered
 * by a chosen system or user-managed folder. From it the user can create, edit, publish,
 * un-publish and import products, and attach pictures to them. OnInitializedAsync loads search
 * fields, sort fields, layouts and the folder tree in parallel, and until it finishes
 * BuildRenderTree shows only a loading indicator. The MudTable pulls each page through Read,
 * GotoPage and ShowListingsAsync, which build a request from the current folder, layout, sort and
 * pending search, and keep the continuation token returned for each page so later pages can be
 * reached. Folder selection clears those tokens and returns the table to page one; toolbar buttons
 * go through HandleToolbarItemClicked to dialogs or API calls that act on the selected rows or,
 * with the select-all box, on everything the last query matched.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace SharedUserInterface.Pages.Shopify;


/// <summary>
/// Builds its whole UI in code through BuildRenderTree rather than Razor markup; PageNumber and
/// PageSize, read and written throughout, decide which slice of the listing is requested.
/// </summary>
[Route("/ManageShopifyProducts")]
public class ManageShopifyProducts : BasePage
{
    /// <summary>
    /// Maps a page number to the continuation token the server returned with that page, which is
    /// the token that fetches the following page. ShowListingsAsync fills it and both folder
    /// handlers empty it, because a folder change starts a new listing from page one.
    /// </summary>
    private readonly Dictionary<int, string?> _mapOfContinuationTokenByPageNumber = [];
    /// <summary>
    /// Holds every system folder in the tree, nested subfolders included, keyed by FolderId; it is
    /// filled once in OnInitializedAsync and used to pick folder 1 as the starting folder.
    /// </summary>
    private readonly Dictionary<long, SystemFolderData> _mapOfSystemFolderDataByItsId = [];
    /// <summary>
    /// Flattened lookup of the user-managed folder tree by FolderId, built the same way as the
    /// system map.
    /// </summary>
    private readonly Dictionary<long, UserManagedFolderData> _mapOfUserManagedFolderDataByItsId = [];
    /// <summary>
    /// Reflected once per page instance and handed to GetValue for every cell, so rendering rows
    /// doesn't repeat the reflection lookup.
    /// </summary>
    private readonly PropertyInfo[] props = typeof(ShopifyProduct).GetProperties();

    /// <summary>
    /// Token sent with the next ShowListingsAsync request; null means start from the first page.
    /// GotoPage sets it before each request, and a successful response overwrites it with the next
    /// token.
    /// </summary>
    private string? _continuationToken;
    /// <summary>
    /// At most one of these two is non-null: each folder handler sets one and clears the other, and
    /// ShowListingsAsync checks the system folder first.
    /// </summary>
    private SystemFolderData? _currentSystemFolder;
    private UserManagedFolderData? _currentUserManagedFolder;

    /// <summary>
    /// _searchModel is a pending search that goes out with the next request only; ShowListingsAsync
    /// copies it into _lastSearchModel through SaveSearchModel before clearing it.
    /// </summary>
    private SearchModel? _lastSearchModel;
    private SearchModel? _searchModel;
    /// <summary>
    /// True while the footer's select-all box is checked; publishing then targets every product
    /// matching Query instead of listed ids. Read resets it on every page load, and while it is set
    /// the pagination control is disabled.
    /// </summary>
    private bool AllSelected;
    private bool isInitialized;

    /// <summary>
    /// Count of data columns rendered in the header, recomputed on each header render and reused by
    /// the footer's colspan.
    /// </summary>
    private int nbrOfVisibleColumns;

    /// <summary>
    /// Two-way bound to the MudTable's SelectedItems; GetSelectedIds reads product ids from it.
    /// </summary>
    private HashSet<ShopifyProduct> selectedItems = [];
    /// <summary>
    /// Assigned by the component reference capture when MudTable is created, so it is null until
    /// the table has rendered; the folder, publish and select-all handlers dereference it.
    /// </summary>
    private MudTable<ShopifyProduct>? table;

    public ManageShopifyProducts() : base(true)//Require login = true
    {
        SortColumn = "Title";//Sort column is title, always
        SortAscending = true;//Sort ascending is true, always
    }

    public bool SortAscending { get; set; }
    public string SortColumn { get; set; }

    private List<ViewResponse> AvailableLayouts { get; set; }
    /// <summary>
    /// When set, supplies ViewName and IsSystemView to every listing request; AvailableLayouts
    /// holds the choices, sorted by ViewName.
    /// </summary>
    private ViewResponse SelectedLayout { get; set; }
    public FoldersViewResponse Folders { get; set; }
    public List<UserManagedFolderData> UserManagedFolders { get; set; }
    public List<SystemFolderData> SystemFolders { get; set; }

    public List<ColumnProperty> AvailableSearchFields { get; private set; }

    public string SelectedSearchField { get; set; }

    public List<ColumnProperty> AvailableSortFields { get; private set; }

    public IEnumerable<ShopifyProduct> Models { get; set; }
    public List<ColumnProperty> ColumnProperties { get; private set; }

    /// <summary>
    /// Query text echoed back by the last listing response that updated the models;
    /// PublishSelectedProducts sends it when acting on all matching products.
    /// </summary>
    public string Query { get; private set; }

    /// <summary>
    /// Total matching documents, refreshed only when page 1 is loaded; it drives the page count,
    /// the footer counter and the select-all label.
    /// </summary>
    public long TotalCount { get; set; }

    public string[] SelectedFiles { get; private set; }

    /// <summary>
    /// Starts four independent API calls together, waits for all of them, then reads them in a
    /// fixed order. The first failing response shows its error and returns before isInitialized is
    /// set, so the page keeps showing Loading. An exception, including a faulted task rethrown by
    /// WhenAll, is only logged, and isInitialized is then still set to true.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await base.OnInitializedAsync();
            //User folders
            ConsoleWriteLine("Manage Shopify Products component initializing...");

            // All four requests are in flight at once; none depends on another's result.
            Task<ApiResponse> getFoldersTask = ApiHelper.GetListOfFoldersForShopifyView();
            Task<ApiResponse> getSearchFieldsTask = ApiHelper.GetSearchFieldsForShopifyView();
            Task<ApiResponse> getSortFieldsTask = ApiHelper.GetListOfSortFieldsForShopifyView();
            Task<ApiResponse> getLayoutsTask = ApiHelper.GetListOfLayoutsForShopifyView();
            // After this line every task has completed, so the awaits below just unwrap results
            // without waiting.
            await Task.WhenAll([getFoldersTask, getSearchFieldsTask, getSortFieldsTask, getLayoutsTask]);

            // Results are applied in order, so a failure in search fields stops sort fields,
            // layouts and folders from being applied at all.
            ApiResponse response = await getSearchFieldsTask.ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages()); return;
            }

            AvailableSearchFields = JTokenToDotNetObject.Convert<List<ColumnProperty>>(response);
            ConsoleWriteLine($"# of available search fields: {AvailableSearchFields.Count}");

            //Sorting in ascending order
            AvailableSearchFields.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));


            //Sort fields
            response = await getSortFieldsTask.ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages()); return;
            }

            AvailableSortFields = JTokenToDotNetObject.Convert<List<ColumnProperty>>(response);
            ConsoleWriteLine($"# of available sort fields: {AvailableSortFields.Count}");

            //Sorting in ascending order
            AvailableSortFields.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));


            //Layouts
            response = await getLayoutsTask.ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages()); return;
            }

            AvailableLayouts = JTokenToDotNetObject.Convert<List<ViewResponse>>(response);

            ConsoleWriteLine($"# of available layouts: {AvailableLayouts.Count}");

            //Sorting in ascending order
            AvailableLayouts.Sort((x, y) => x.ViewName.CompareTo(y.ViewName));


            //System folders
            response = await getFoldersTask.ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                // Folders goes unchanged to the SelectFolder component in BuildRenderTree, while
                // its two lists feed the id maps below.
                Folders = JTokenToDotNetObject.Convert<FoldersViewResponse>(response);

                SystemFolders = Folders.SystemFolders;
                UserManagedFolders = Folders.UserManagedFolders;

                // Each root is walked recursively, so subfolders at any depth end up in the flat
                // map.
                foreach (SystemFolderData fd in SystemFolders)
                {
                    CreateMapOfSystemFolderDataByItsId(fd);
                }

                foreach (UserManagedFolderData fd in UserManagedFolders)
                {
                    CreateMapOfUserManagedFolderDataByItsId(fd);
                }


                // The indexer throws KeyNotFoundException when no system folder has FolderId 1;
                // the catch then logs it and the page renders with no current folder, so listing
                // requests carry no FolderId.
                _currentSystemFolder = _mapOfSystemFolderDataByItsId[1];//Default is main system folder
            }
            else
            {
                DisplayError(response.GetErrorMessages());
                return;
            }
        }
        catch (Exception e)
        {
            ConsoleWriteLine($"Exception: {e}");
        }

        isInitialized = true;
    }

    /// <summary>
    /// Depth-first walk that stores fd and then each of its subfolders. A repeated FolderId keeps
    /// the folder stored first and logs both titles, but the duplicate's subfolders are still
    /// visited. Example: root 1 with children 2 and 3, where 3 holds 4, yields keys 1, 2, 3, 4 in
    /// that order.
    /// </summary>
    private void CreateMapOfSystemFolderDataByItsId(SystemFolderData fd)
    {
        if (!_mapOfSystemFolderDataByItsId.ContainsKey(fd.FolderId))
        {
            _mapOfSystemFolderDataByItsId.Add(fd.FolderId, fd);
        }
        else
        {
            ConsoleWriteLine($"Duplicate FolderId: {fd.FolderId}, Titles: {fd.Title}, {_mapOfSystemFolderDataByItsId[fd.FolderId].Title}");
        }

        foreach (SystemFolderData subFolder in fd.SubFolders)
        {
            CreateMapOfSystemFolderDataByItsId(subFolder);
        }
    }

    /// <summary>
    /// Mirrors CreateMapOfSystemFolderDataByItsId for user-managed folders, with the same
    /// first-wins rule on duplicate ids and the same recursion into subfolders.
    /// </summary>
    private void CreateMapOfUserManagedFolderDataByItsId(UserManagedFolderData fd)
    {
        if (!_mapOfUserManagedFolderDataByItsId.ContainsKey(fd.FolderId))
        {
            _mapOfUserManagedFolderDataByItsId.Add(fd.FolderId, fd);
        }
        else
        {
            ConsoleWriteLine($"Duplicate FolderId: {fd.FolderId}, Titles: {fd.Title}, {_mapOfUserManagedFolderDataByItsId[fd.FolderId].Title}");
        }

        foreach (UserManagedFolderData subFolder in fd.SubFolders)
        {
            CreateMapOfUserManagedFolderDataByItsId(subFolder);
        }
    }

    /// <summary>
    /// Asks the server to import products; the outcome is only reported as a message, and the table
    /// is not reloaded here.
    /// </summary>
    private async Task ImportProducts()
    {
        DisplayInfo("Importing products from Shopify");

        ApiResponse response = await ApiHelper.ImportShopifyProducts().ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            DisplaySuccess("Shopify products successfully imported");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// action must match one of the strings passed to AddToolbarButton in BuildRenderTree exactly;
    /// any other value falls to default and does nothing.
    /// </summary>
    private async Task HandleToolbarItemClicked(string action)
    {
        switch (action)
        {
            case "Add Product":
                await CreateNewProduct().ConfigureAwait(false);
                break;

            case "Edit Product":
                await EditSelectedProducts().ConfigureAwait(false);
                break;

            case "Publish":
                await PublishSelectedProducts(true).ConfigureAwait(false);
                break;

            case "Un-Publish":
                await PublishSelectedProducts(false).ConfigureAwait(false);
                break;

            case "Import Products":
                await ImportProducts().ConfigureAwait(false);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Opens ShopifyEditor as a dialog through ShowComponentAsDialog, passing the id as the
    /// SelectedProductIds parameter by name.
    /// </summary>
    private async Task CreateNewProduct()
    {
        //Create a shopify product with Id == 0
        Dictionary<string, object?> param = new()
        {
            { nameof(ShopifyEditor.SelectedProductIds), "0" }
        };

        await ShowComponentAsDialog(typeof(ShopifyEditor), "Shopify Editor", param).ConfigureAwait(false);
    }

    /// <summary>
    /// Passes every selected product id to a single ShopifyEditor dialog as one CSV string in
    /// SelectedProductIds, so several products open in the same editor.
    /// </summary>
    private async Task EditSelectedProducts()
    {
        List<string> selectedIds = GetSelectedIds();
        // GetSelectedIds never returns null, so an empty selection is what leads to this message.
        if (selectedIds is null || selectedIds.Count == 0)
        {
            DisplayError(Localizer["Please select at least one product to edit"]);
            return;
        }
        string csvIds = UtilsType.CollectionToCSV(selectedIds, false, true)!;
        Dictionary<string, object?> param = new()
        {
            { nameof(ShopifyEditor.SelectedProductIds), csvIds }
        };

        await ShowComponentAsDialog(typeof(ShopifyEditor), "Shopify Editor", param).ConfigureAwait(false);
    }

    /// <summary>
    /// With AllSelected no ids are sent: ProcessAllEligible plus the last Query let the server
    /// choose the products, so the whole result set is targeted rather than only the rows on
    /// screen. Otherwise only the selected rows' ids go out. Success shows no message and does not
    /// reload the table.
    /// </summary>
    private async Task PublishSelectedProducts(bool publish)
    {
        // Select-all passes this guard even with no rows checked, because the server then chooses
        // the products.
        if (!AllSelected && table.SelectedItems.Count == 0)
        {
            DisplayError("Please select at least one product");
            return;
        }
        PublishShopifyProductsRequest request = new()
        {
            ShopifyProductIds = AllSelected ? null : GetSelectedIds(),
            ProcessAllEligible = AllSelected,
            Query = Query,
            ToPublish = publish
        };

        ApiResponse? response = await ApiHelper.PublishShopifyProduct(request).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
            // response is declared nullable, hence the null-conditional when reading its errors.
            DisplayError(response?.GetErrorMessages());
        }
    }

    /// <summary>
    /// Collects the id of each product in the bound selection, in HashSet enumeration order; an
    /// empty selection gives an empty list, never null.
    /// </summary>
    private List<string> GetSelectedIds()
    {
        var ret = new List<string>();

        foreach (ShopifyProduct item in selectedItems)
        {
            ret.Add(item.id);
        }
        return ret;
    }

    /// <summary>
    /// Reused for each file drop and cleared at the start of OnInputFileChanged, so only the latest
    /// drop is uploaded.
    /// </summary>
    private List<IBrowserFile> files = [];

    /// <summary>
    /// Uploads the dropped files and, only if none of the uploads fails and at least one URL comes
    /// back, sends those URLs as the product's Pictures. Oversized files are skipped without
    /// failing the rest, so a drop of one valid and one oversized file still updates the product
    /// with the one picture.
    /// </summary>
    private async Task OnInputFileChanged(InputFileChangeEventArgs e, string shopifyProductId)
    {
        files.Clear();

        // Accepts up to 50 files; a larger drop makes GetMultipleFiles throw
        // InvalidOperationException before the loop starts.
        foreach (IBrowserFile? file in e.GetMultipleFiles(50))
        {
            try
            {
                files.Add(file);
            }
            catch (Exception ex)
            {
                DisplayError("Error uploading file. File: " + file.Name + " Error: " + ex.Message);
            }
        }

        // null means at least one upload failed; an empty list means every file was skipped for
        // size, and in both cases the product is left unchanged.
        List<string>? uploadedUrls = await Upload(files).ConfigureAwait(false);
        if (uploadedUrls is not null and { Count: > 0 })//Pictures are uploaded to server, now update the Shopify Product
        {
            UpdateShopifyProductPicturesRequest updateRequest = new()
            {
                ShopifyProductId = shopifyProductId,
                Pictures = uploadedUrls
            };

            // The server receives the full list of new URLs under Pictures, which the success
            // message describes as replacing the product's pictures.
            ApiResponse response = await ApiHelper.UpdateShopifyProductPictures(updateRequest).ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                DisplaySuccess("Pictures successfully replaced for Shopify Product Id: " + shopifyProductId);
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }
    }

    /// <summary>
    /// Reads each accepted file fully into memory, compresses it with UtilsType.CompressAsync and
    /// flags IsGZipped, then starts its upload without awaiting, so uploads overlap while later
    /// files are read. It then awaits the tasks in start order and returns the URLs in file order,
    /// or null if any upload reports failure.
    /// </summary>
    private async Task<List<string>?> Upload(IList<IBrowserFile> files)
    {
        var UploadedUrls = new List<string>();

        var tasks = new List<Task<ApiResponse>>();
        var mapOfFileNameByTask = new Dictionary<Task<ApiResponse>, string>();
        foreach (IBrowserFile file in files)
        {
            // 7 * 1024 * 1024 is 7,340,032 bytes; a file of exactly that size passes, while one
            // byte more is skipped with an error and counts as neither uploaded nor failed.
            if (file.Size > 7 * 1024 * 1024)//Validate size
            {
                DisplayError(file.Name + " exceeds max picture size of: 2 MB");
                continue;
            }

            // OpenReadStream's default limit is 512,000 bytes, so passing the same 7 MB limit lets
            // every file that passed the check above be read.
            using var stream = file.OpenReadStream(7 * 1024 * 1024);
            using var ms = new MemoryStream();
            // Both streams are disposed at the end of each loop pass by their using declarations;
            // ToArray copies the bytes out before that.
            await stream.CopyToAsync(ms).ConfigureAwait(false);

            UploadFileRequest uploadedFile = new()
            {
                FileName = file.Name,
                FileContent = await UtilsType.CompressAsync(ms.ToArray()).ConfigureAwait(false),
                IsGZipped = true,
                RunTimeEnvironment = RunTimeEnvironment.ToString()
            };

            // The task is kept, not awaited, so the next file is read while this upload is still
            // running.
            Task<ApiResponse?> task = ApiHelper.UploadImage(uploadedFile);
            tasks.Add(task);
            mapOfFileNameByTask.Add(task, file.Name);
        }

        int nbrFailed = 0;

        foreach (Task<ApiResponse?> task in tasks)
        {
            // Awaiting in start order keeps UploadedUrls in the same order as the accepted files.
            ApiResponse response = await task.ConfigureAwait(false);
            var fileName = mapOfFileNameByTask[task];
            // A failed response only increments the counter; the loop still waits for every other
            // upload.
            if (!response.IsSuccessful)
            {
                nbrFailed++;
            }
            else//Uploaded to server
            {
                var uploadPictureResponse = JTokenToDotNetObject.Convert<UploadPictureResponse>(response);
                UploadedUrls.Add(uploadPictureResponse.FullURL);
            }
        }

        // One failure discards all URLs collected so far, so the product is not updated with a
        // partial set.
        if (nbrFailed > 0)
        {
            DisplayError($"{nbrFailed} pictures failed to upload, please try again.");
            return null;
        }
        return UploadedUrls;
    }

    /// <summary>
    /// Switches the listing to a system folder: it clears the user folder, forgets all continuation
    /// tokens and the selection, and returns to page 1. On a later page, NavigateTo makes MudTable
    /// call ServerData, which runs Read; when the table is already on page 0 it reloads explicitly
    /// through ReloadTable instead.
    /// </summary>
    private async Task OnSystemFolderSelectedAsync(SystemFolderData folder)
    {
        _currentSystemFolder = folder;
        _currentUserManagedFolder = null;
        PageNumber = 1;
        _mapOfContinuationTokenByPageNumber.Clear();

        table.SelectedItems.Clear();

        if (table.CurrentPage != 0)
        {
            table.NavigateTo(Page.First);//Goes to page 1, which will load the reload table
        }
        else
        {
            await this.ReloadTable(table).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same reset as OnSystemFolderSelectedAsync, with the user-managed folder set and the system
    /// folder cleared, so ShowListingsAsync sends this folder's id with IsSystemFolder false.
    /// </summary>
    private async Task OnUserManagedFolderSelectedAsync(UserManagedFolderData folder)
    {
        ConsoleWriteLine($"User managed folder selected: '{folder.Title}'");
        _currentUserManagedFolder = folder;
        _currentSystemFolder = null;
        PageNumber = 1;
        _mapOfContinuationTokenByPageNumber.Clear();

        table.SelectedItems.Clear();

        if (table.CurrentPage != 0)
        {
            table.NavigateTo(Page.First);//Goes to page 1, which will load the reload table
        }
        else
        {
            await this.ReloadTable(table).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// ServerData callback for MudTable. state.Page is zero-based, so index 2 loads PageNumber 3
    /// through GotoPage, which leaves the results in Models and TotalCount; those are packed into
    /// TableData, with TotalCount narrowed to int. Each load clears AllSelected.
    /// </summary>
    private async Task<TableData<ShopifyProduct>> Read(TableState state)
    {
        AllSelected = false;

        PageNumber = state.Page + 1;
        DateTime startTime = DateTime.Now;
        ConsoleWriteLine($"Fetching Page #: {PageNumber}, PageSize: {PageSize}");
        await GotoPage(PageNumber).ConfigureAwait(false);
        DateTime endTime = DateTime.Now;

        ConsoleWriteLine($"Fetched Page #: {PageNumber}, PageSize: {PageSize}, Total Count: {TotalCount} in {(endTime - startTime).TotalSeconds} secs");

        var ret = new TableData<ShopifyProduct>
        {
            TotalItems = (int)TotalCount,
            Items = Models
        };

        return ret;
    }

    /// <summary>
    /// Pages are reached through continuation tokens, so page N needs the token saved after page
    /// N-1. Page 1 starts with no token, and a saved token for N-1 is used directly. Otherwise the
    /// walk resumes from the highest page with a saved token, fetching each missing page without
    /// touching Models to record its token, then fetches N. Example: tokens saved for pages 1 and
    /// 2, target 5: start from page 2's token, fetch 3 and 4 silently, then show page 5.
    /// </summary>
    private async Task GotoPage(int pageNumber)
    {
        ConsoleWriteLine($"Invoked GotoPage({pageNumber})");
        if (pageNumber == 1)
        {
            _continuationToken = null;
            await ShowListingsAsync().ConfigureAwait(false);
        }
        else if (_mapOfContinuationTokenByPageNumber.ContainsKey(pageNumber - 1))
        {
            _continuationToken = _mapOfContinuationTokenByPageNumber[pageNumber - 1];
            await ShowListingsAsync().ConfigureAwait(false);
        }
        else
        {
            //Need to fetch each page until we reach to the page number we wish to see
            var maxPageVisitedSoFar = 0;

            foreach (int pageVisited in _mapOfContinuationTokenByPageNumber.Keys)
            {
                if (pageVisited > maxPageVisitedSoFar)
                {
                    maxPageVisitedSoFar = pageVisited;
                }
            }

            ConsoleWriteLine($"Max pageno visited so far: {maxPageVisitedSoFar}");
            // With no saved pages the walk starts at page 1 with no token.
            _continuationToken = maxPageVisitedSoFar > 0 ? _mapOfContinuationTokenByPageNumber[maxPageVisitedSoFar] : null;
            for (var pageno = maxPageVisitedSoFar + 1; pageno < pageNumber; pageno++)
            {
                // PageNumber must follow the page being fetched, because ShowListingsAsync stores
                // the returned token under PageNumber.
                PageNumber = pageno;
                ConsoleWriteLine($"Fetching page: {pageno}");
                await ShowListingsAsync(doNotUpdateModels: true).ConfigureAwait(false);
            }

            PageNumber = pageNumber;
            await ShowListingsAsync().ConfigureAwait(false);
        }
    }


    /// <summary>
    /// Builds one ShowShopifyProductsRequest from current state and sends it. On success it stores
    /// the returned continuation token under PageNumber, keeping the first token stored for a page.
    /// With doNotUpdateModels it only advances the token, which GotoPage uses to step over pages. A
    /// failed response leaves the token and models unchanged, and the table's selection is cleared
    /// either way.
    /// </summary>
    private async Task ShowListingsAsync(bool doNotUpdateModels = false)
    {
        bool? optIsSystemFolder = null;
        long? optFolderId = null;
        var request = new ShowShopifyProductsRequest
        {
            MaxItemsToFetch = PageSize,
        };

        if (SelectedLayout != null)
        {
            request.ViewName = SelectedLayout.ViewName;
            request.IsSystemView = SelectedLayout.IsSystem;
        }

        // The system folder wins if both were set; with neither, FolderId and IsSystemFolder stay
        // unset on the request.
        if (_currentSystemFolder != null)
        {
            optIsSystemFolder = true;
            optFolderId = _currentSystemFolder.FolderId;
        }
        else if (_currentUserManagedFolder != null)
        {
            optIsSystemFolder = false;
            optFolderId = _currentUserManagedFolder.FolderId;
        }

        if (optFolderId.HasValue)
        {
            request.FolderId = optFolderId;
            request.IsSystemFolder = optIsSystemFolder.Value;
        }

        // A null or whitespace token is treated as the start of the listing, so no token is sent.
        if (!string.IsNullOrWhiteSpace(_continuationToken))
        {
            request.ContinuationToken = _continuationToken;
        }

        //Sorting
        if (!string.IsNullOrWhiteSpace(SortColumn))
        {
            // Unless changed elsewhere, these are Title and ascending, as set in the constructor.
            request.SortColumn = SortColumn;
            request.SortAscending = SortAscending;
        }

        // SaveSearchModel runs before the pending search is consumed, so _lastSearchModel holds a
        // copy of what this request sends; with no pending search it is reset to null.
        SaveSearchModel();
        if (_searchModel != null)
        {
            request.SearchParams = _searchModel;
            request.IncludeArchived = true;//All search criteria are sent

            // Cleared so the search goes out once; later page requests are built without
            // SearchParams.
            _searchModel = null;
        }

        DateTime startTime = DateTime.Now;
        ApiResponse? apiResponse = await ApiHelper.ShowShopifyProducts(request).ConfigureAwait(false);
        DateTime endTime = DateTime.Now;
        ConsoleWriteLine($"API response time: {(endTime - startTime).TotalMilliseconds} ms");


        if (ProcessResponse(apiResponse))
        {
            if (!doNotUpdateModels)
            {
                Models = JTokenToDotNetObject.Convert<List<ShopifyProduct>>(apiResponse);
                ColumnProperties = apiResponse.ColumnProperties;
                Query = apiResponse.Query;

                // Only page 1 refreshes TotalCount, so later pages keep the count reported with
                // the first page of the listing.
                if (PageNumber == 1)
                {
                    TotalCount = apiResponse.TotalDocumentCount;
                }
                // InvokeAsync runs StateHasChanged on the renderer's context, which the
                // ConfigureAwait(false) continuations above may have left.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
            _continuationToken = apiResponse.ContinuationToken;

            // The first token wins for a page; fetching the same page again keeps the stored token
            // until a folder change clears the map.
            if (!_mapOfContinuationTokenByPageNumber.ContainsKey(PageNumber))
            {
                _mapOfContinuationTokenByPageNumber.Add(PageNumber, _continuationToken);
            }
        }

        table.SelectedItems.Clear();
    }

    /// <summary>
    /// Takes a snapshot of the pending search into _lastSearchModel as a separate SearchModel with
    /// its own SearchConditions collection, so clearing or editing _searchModel afterwards leaves
    /// the snapshot's collection as it was.
    /// </summary>
    private void SaveSearchModel()
    {
        if (_searchModel != null)
        {
            _lastSearchModel = new SearchModel
            {
                MustSatisfyAllConditions = _searchModel.MustSatisfyAllConditions,
                SearchWithinFolder = _searchModel.SearchWithinFolder,
                SearchConditions = new(_searchModel.SearchConditions)
            };
        }
        else
        {
            _lastSearchModel = null;
        }
    }

    /// <summary>
    /// Reverse of SaveSearchModel: rebuilds a pending _searchModel from the snapshot so the next
    /// ShowListingsAsync sends the same search again, or clears the pending search when there is no
    /// snapshot.
    /// </summary>
    private void LoadLastSearchModel()
    {
        if (_lastSearchModel != null)
        {
            _searchModel = new SearchModel
            {
                MustSatisfyAllConditions = _lastSearchModel.MustSatisfyAllConditions,
                SearchWithinFolder = _lastSearchModel.SearchWithinFolder,
                SearchConditions = new(_lastSearchModel.SearchConditions)
            };
        }
        else
        {
            _searchModel = null;
        }
    }

    /// <summary>
    /// Renders with RenderTreeBuilder calls: a Loading component until initialization finishes,
    /// then a grid holding the folder picker, title and toolbar, followed by the server-paged
    /// MudTable. Sequence numbers are fixed literals per call site, as Blazor's diffing expects;
    /// each local helper reuses its own numbers every time it is called.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returning here means the grid and table, and with them the table reference, don't exist
        // until isInitialized is set.
        if (!isInitialized)
        {
            builder.OpenComponent<Loading>(0);
            builder.CloseComponent();
            return;
        }

        //Adds a toolbar button with its tooltip
        void AddToolbarButton(RenderTreeBuilder toolbarBuilder, string tooltip, string icon, string action)
        {
            // icon is SVG path markup handed to MudIconButton's Icon; action is captured by the
            // click lambda and is the string HandleToolbarItemClicked switches on.
            toolbarBuilder.OpenComponent<MudTooltip>(40);
            toolbarBuilder.AddComponentParameter(41, "Text", tooltip);
            toolbarBuilder.AddComponentParameter(42, "Placement", Placement.End);
            toolbarBuilder.AddComponentParameter(43, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudIconButton>(44);
                tooltipBuilder.AddComponentParameter(45, "Icon", icon);
                tooltipBuilder.AddComponentParameter(46, "Color", Color.Primary);
                tooltipBuilder.AddComponentParameter(47, "Size", Size.Medium);
                tooltipBuilder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleToolbarItemClicked(action)));
                tooltipBuilder.CloseComponent();
            }));
            toolbarBuilder.CloseComponent();
        }

        //Adds a data cell of the row
        void AddCell(RenderTreeBuilder rowBuilder, string attributeName, string attributeValue, string dataLabel, RenderFragment content)
        {
            // attributeName lets callers put either Style or Class on the MudTd with
            // attributeValue; dataLabel is the label MudTable shows beside the cell when rows
            // stack below the Sm breakpoint.
            rowBuilder.OpenComponent<MudTd>(150);
            rowBuilder.AddComponentParameter(151, attributeName, attributeValue);
            rowBuilder.AddComponentParameter(152, "DataLabel", dataLabel);
            rowBuilder.AddComponentParameter(153, "ChildContent", content);
            rowBuilder.CloseComponent();
        }

        //Adds a text shown as note in red below the title
        void AddNote(RenderTreeBuilder cellBuilder, string? note)
        {
            // Emits a line break, then the note in red italics; a Title cell calls this up to
            // twice, once for a submission error and once for the local-edit warning.
            cellBuilder.OpenComponent<MudText>(160);
            cellBuilder.AddComponentParameter(161, "ChildContent", (RenderFragment)(noteBuilder => noteBuilder.AddMarkupContent(162, "<br>")));
            cellBuilder.CloseComponent();

            cellBuilder.OpenComponent<MudText>(163);
            cellBuilder.AddComponentParameter(164, "Typo", Typo.subtitle2);
            cellBuilder.AddComponentParameter(165, "Style", "white-space:break-spaces;font-style:italic;color:red;");
            cellBuilder.AddComponentParameter(166, "ChildContent", (RenderFragment)(noteBuilder => noteBuilder.AddContent(167, note)));
            cellBuilder.CloseComponent();
        }

        builder.OpenComponent<MudGrid>(1);
        builder.AddComponentParameter(2, "Spacing", 1);
        builder.AddComponentParameter(3, "Style", "position:relative;");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(5);
            gridBuilder.AddComponentParameter(6, "xs", 12);
            gridBuilder.AddComponentParameter(7, "md", 3);
            gridBuilder.AddComponentParameter(8, "Style", "display:flex;flex-direction:row;");
            gridBuilder.AddComponentParameter(9, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<SelectFolder>(10);
                itemBuilder.AddComponentParameter(11, "ViewType", ViewTypeEnum.ShopifyProductsView);
                itemBuilder.AddComponentParameter(12, "Folders", Folders);
                itemBuilder.AddComponentParameter(13, "ShowFolders", true);
                // The folder picker calls back into the selection handlers, which reset paging and
                // reload the table.
                itemBuilder.AddComponentParameter(14, "OnSystemFolderSelected", EventCallback.Factory.Create<SystemFolderData>(this, OnSystemFolderSelectedAsync));
                itemBuilder.AddComponentParameter(15, "OnUserManagedFolderSelected", EventCallback.Factory.Create<UserManagedFolderData>(this, OnUserManagedFolderSelectedAsync));
                itemBuilder.CloseComponent();

                itemBuilder.OpenComponent<MudText>(16);
                itemBuilder.AddComponentParameter(17, "Typo", Typo.h5);
                itemBuilder.AddComponentParameter(18, "GutterBottom", false);
                itemBuilder.AddComponentParameter(19, "Style", "margin-block:auto");
                itemBuilder.AddComponentParameter(20, "Color", Color.Primary);
                itemBuilder.AddComponentParameter(21, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(22, "Manage Shopify Products")));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(23);
            gridBuilder.AddComponentParameter(24, "xs", 12);
            gridBuilder.AddComponentParameter(25, "md", 9);
            gridBuilder.AddComponentParameter(26, "Class", "grid-flex-container");
            gridBuilder.AddComponentParameter(27, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudToolBar>(28);
                itemBuilder.AddComponentParameter(29, "Class", "table-toolbar");
                itemBuilder.AddComponentParameter(30, "ChildContent", (RenderFragment)(toolbarBuilder =>
                {
                    // Each action string here must match a case in HandleToolbarItemClicked.
                    AddToolbarButton(toolbarBuilder, "Create",
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>",
                        "Add Product");
                    AddToolbarButton(toolbarBuilder, "Edit",
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>",
                        "Edit Product");
                    AddToolbarButton(toolbarBuilder, "Publish selected products",
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M5 4v2h14V4H5zm0 10h4v6h6v-6h4l-7-7-7 7z\"/>",
                        "Publish");
                    AddToolbarButton(toolbarBuilder, "UnPublish selected products",
                        "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M21.19,21.19L2.81,2.81L1.39,4.22l2.27,2.27C2.61,8.07,2,9.96,2,12c0,5.52,4.48,10,10,10c2.04,0,3.93-0.61,5.51-1.66 l2.27,2.27L21.19,21.19z M10.59,16.6l-4.24-4.24l1.41-1.41l2.83,2.83l0.18-0.18l1.41,1.41L10.59,16.6z M13.59,10.76l-7.1-7.1 C8.07,2.61,9.96,2,12,2c5.52,0,10,4.48,10,10c0,2.04-0.61,3.93-1.66,5.51l-5.34-5.34l2.65-2.65l-1.41-1.41L13.59,10.76z\"/>",
                        "Un-Publish");
                    AddToolbarButton(toolbarBuilder, "Import products from Shopify",
                        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M9 3L5 6.99h3V14h2V6.99h3L9 3zm7 14.01V10h-2v7.01h-3L15 21l4-3.99h-3z\"/>",
                        "Import Products");
                }));
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<ShopifyProduct>>(60);
        // The lambda drops the CancellationToken MudTable passes and calls Read with the
        // TableState only.
        builder.AddComponentParameter(61, "ServerData", new Func<TableState, CancellationToken, Task<TableData<ShopifyProduct>>>((state, token) => Read(state)));
        builder.AddComponentParameter(62, "MultiSelection", true);
        builder.AddComponentParameter(63, "Striped", true);
        builder.AddComponentParameter(64, "RowsPerPage", PageSize);
        builder.AddComponentParameter(65, "Breakpoint", Breakpoint.Sm);
        builder.AddComponentParameter(66, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<ShopifyProduct>>(this, OnRowClicked));
        builder.AddComponentParameter(67, "Bordered", true);
        builder.AddComponentParameter(68, "Dense", true);
        builder.AddComponentParameter(69, "Hover", true);
        builder.AddComponentParameter(70, "Height", "75vh");
        builder.AddComponentParameter(71, "Style", "border:none;border-top:1px solid var(--a-clr);");
        builder.AddComponentParameter(72, "RowStyleFunc", new Func<ShopifyProduct, int, string>((product, index) => SetRowStyle<ShopifyProduct>(table, product)));
        builder.AddComponentParameter(73, "FixedHeader", true);
        builder.AddComponentParameter(74, "FixedFooter", true);
        builder.AddComponentParameter(75, "Virtualize", true);
        builder.AddComponentParameter(76, "draggable", "true");
        builder.AddComponentParameter(77, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, HandleDragStart));
        // SelectedItems and SelectedItemsChanged form a two-way binding: whenever the table's
        // selection changes, selectedItems is replaced with the table's set.
        builder.AddComponentParameter(78, "SelectedItems", selectedItems);
        builder.AddComponentParameter(79, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<ShopifyProduct>>(this, value => selectedItems = value));
        builder.AddComponentParameter(80, "HeaderContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<MudTh>(81);
            headerBuilder.AddComponentParameter(82, "Style", "white-space:nowrap;");
            headerBuilder.AddComponentParameter(83, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(84, "Drop Pictures")));
            headerBuilder.CloseComponent();

            headerBuilder.OpenComponent<MudTh>(85);
            headerBuilder.AddComponentParameter(86, "Style", "white-space:nowrap;");
            headerBuilder.AddComponentParameter(87, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(88, "# of Pictures")));
            headerBuilder.CloseComponent();

            // Hidden columns and Thumbnail are skipped exactly as in the row template, so header
            // and cells stay aligned; nbrOfVisibleColumns is counted here for the footer.
            if (ColumnProperties != null)
            {
                nbrOfVisibleColumns = 0;
                foreach (ColumnProperty cp in ColumnProperties)
                {
                    if (cp.IsHidden || cp.PropertyName == "Thumbnail")
                    {
                        continue;
                    }

                    nbrOfVisibleColumns++;
                    headerBuilder.OpenComponent<MudTh>(89);
                    headerBuilder.AddComponentParameter(90, "Style", "white-space:nowrap;");
                    headerBuilder.AddComponentParameter(91, "ChildContent", (RenderFragment)(thBuilder => thBuilder.AddContent(92, cp.ColumnTitle)));
                    headerBuilder.CloseComponent();
                }
            }
        }));
        // Each row starts with two fixed cells, a picture cell and a picture count, followed by
        // one cell per visible ColumnProperty. A product with images shows its first image's Src,
        // or a placeholder when that Src is blank; a product without images gets an InputFile drop
        // zone, so pictures can only be dropped onto products that have none.
        builder.AddComponentParameter(100, "RowTemplate", (RenderFragment<ShopifyProduct>)(shopifyProduct => rowBuilder =>
        {
            // Copied to a local so the drop zone's OnChange lambda keeps this row's product id.
            string shopifyProductId = shopifyProduct.id;
            List<ShopifyProductImage>? images = shopifyProduct.Images;
            if (images != null && images.Count > 0)
            {
                string thumbnail = images[0].Src;
                rowBuilder.OpenComponent<MudTd>(101);
                rowBuilder.AddComponentParameter(102, "Style", "width:54px; vertical-align:middle;");
                rowBuilder.AddComponentParameter(103, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    if (!string.IsNullOrWhiteSpace(thumbnail))
                    {
                        cellBuilder.OpenElement(104, "img");
                        cellBuilder.AddAttribute(105, "src", thumbnail);
                        cellBuilder.AddAttribute(106, "alt", "thumbnail");
                        cellBuilder.AddAttribute(107, "height", "64");
                        cellBuilder.AddAttribute(108, "loading", "lazy");
                        cellBuilder.CloseElement();
                    }
                    else
                    {
                        cellBuilder.AddMarkupContent(109, "<img src=\"_content/SharedUserInterface/assets/media/NoImage.png\" alt=\"no image\" height=\"64\" loading=\"lazy\">");
                    }
                }));
                rowBuilder.CloseComponent();
            }
            else
            {
                rowBuilder.OpenComponent<MudTd>(110);
                rowBuilder.AddComponentParameter(111, "DataLabel", "Drop Pictures");
                rowBuilder.AddComponentParameter(112, "Style", "padding:0px;text-align:center;");
                rowBuilder.AddComponentParameter(113, "ChildContent", (RenderFragment)(cellBuilder =>
                {
                    cellBuilder.OpenElement(114, "div");
                    cellBuilder.AddAttribute(115, "Class", "file-input-zone");
                    cellBuilder.OpenComponent<InputFile>(116);
                    // The handler receives this row's id, so uploaded URLs are attached to the
                    // product the files were dropped on.
                    cellBuilder.AddComponentParameter(117, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => OnInputFileChanged(e, shopifyProductId)));
                    cellBuilder.AddComponentParameter(118, "multiple", true);
                    cellBuilder.AddComponentParameter(119, "class", "file-input-zone");
                    cellBuilder.CloseComponent();
                    cellBuilder.AddContent(120, "Drop pictures");
                    cellBuilder.CloseElement();
                }));
                rowBuilder.CloseComponent();
            }

            rowBuilder.OpenComponent<MudTd>(121);
            rowBuilder.AddComponentParameter(122, "Style", "white-space:nowrap;text-align:right;");
            rowBuilder.AddComponentParameter(123, "DataLabel", "# of Pictures");
            // A null Images list counts as 0.
            rowBuilder.AddComponentParameter(124, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(125, shopifyProduct.Images != null ? shopifyProduct.Images.Count : 0)));
            rowBuilder.CloseComponent();

            // Before the first successful listing there are no column definitions, so only the two
            // fixed cells render.
            if (ColumnProperties == null)
            {
                return;
            }

            foreach (ColumnProperty columnProperty in ColumnProperties)
            {
                if (columnProperty.IsHidden || columnProperty.PropertyName == "Thumbnail")
                {
                    continue;
                }

                string propertyName = columnProperty.PropertyName;
                // GetValue reads the named property through the cached props; Convert.ToString
                // turns a null result into an empty string, which the blank checks below rely on.
                string? propertyValue = Convert.ToString(GetValue(shopifyProduct, propertyName, props));

                // Amounts are parsed back from their string form with the current culture and
                // shown with two decimals and group separators, e.g. 1234.5 renders as 1,234.50
                // under en-US; non-numeric text makes Convert.ToDecimal throw FormatException.
                if (columnProperty.DataType == DataTypeEnum.Amount)
                {
                    if (string.IsNullOrWhiteSpace(propertyValue))
                    {
                        AddCell(rowBuilder, "Style", "white-space:nowrap", columnProperty.ColumnTitle, cellBuilder => cellBuilder.AddContent(130, propertyValue));
                    }
                    else
                    {
                        decimal amount = Convert.ToDecimal(propertyValue);
                        AddCell(rowBuilder, "Style", "white-space:nowrap;text-align:right;", columnProperty.ColumnTitle, cellBuilder => cellBuilder.AddContent(131, amount.ToString("N2")));
                    }
                }
                else if (columnProperty.DataType == DataTypeEnum.DateTime)
                {
                    AddCell(rowBuilder, "Style", "white-space:nowrap", columnProperty.ColumnTitle, cellBuilder => cellBuilder.AddContent(132, AsLocalTime(propertyValue)));
                }
                else if (columnProperty.DataType == DataTypeEnum.Number)
                {
                    AddCell(rowBuilder, "Style", "white-space:nowrap;text-align:right;", columnProperty.ColumnTitle, cellBuilder => cellBuilder.AddContent(133, propertyValue));
                }
                else if (propertyName == "Title")
                {
                    // Read into locals before the cell lambda so the fragment uses this row's
                    // values.
                    string? submissionError = shopifyProduct.SubmissionError;
                    bool isLocallyEdited = shopifyProduct.IsLocallyEdited;

                    AddCell(rowBuilder, "Class", "column-title", columnProperty.ColumnTitle, cellBuilder =>
                    {
                        // Plain text when there is nothing to flag; otherwise the title goes into
                        // a MudText followed by one red note per flag.
                        if (string.IsNullOrWhiteSpace(submissionError) && !isLocallyEdited)
                        {
                            cellBuilder.AddContent(134, propertyValue);
                            return;
                        }

                        cellBuilder.OpenComponent<MudText>(135);
                        cellBuilder.AddComponentParameter(136, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(137, propertyValue)));
                        cellBuilder.CloseComponent();

                        if (!string.IsNullOrWhiteSpace(submissionError))
                        {
                            AddNote(cellBuilder, submissionError);
                        }

                        if (isLocallyEdited)
                        {
                            AddNote(cellBuilder, "This product will not automatically refresh from Shopify as this product has changes that are not yet on Shopify. Though, you can manually refresh it.");
                        }
                    });
                }
                else
                {
                    // Any other data type renders the raw string with the column-title class.
                    AddCell(rowBuilder, "Class", "column-title", columnProperty.ColumnTitle, cellBuilder => cellBuilder.AddContent(138, propertyValue));
                }
            }
        }));
        builder.AddComponentParameter(170, "NoRecordsContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudText>(171);
            contentBuilder.AddComponentParameter(172, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(173, "No matching records found")));
            contentBuilder.CloseComponent();
        }));
        builder.AddComponentParameter(174, "LoadingContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudText>(175);
            contentBuilder.AddComponentParameter(176, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(177, "Loading...")));
            contentBuilder.CloseComponent();
        }));
        // MudTablePager is kept only for its page-size selector, with its own page number and
        // navigation hidden; MudPagination supplies the page buttons instead.
        builder.AddComponentParameter(178, "PagerContent", (RenderFragment)(pagerBuilder =>
        {
            pagerBuilder.OpenElement(179, "div");
            pagerBuilder.AddAttribute(180, "style", "display:flex;padding-left:12px;flex-wrap:wrap");

            pagerBuilder.OpenComponent<MudTablePager>(181);
            pagerBuilder.AddComponentParameter(182, "Style", "box-shadow:none;");
            pagerBuilder.AddComponentParameter(183, "PageSizeOptions", AvailablePageSizes);
            pagerBuilder.AddComponentParameter(184, "HorizontalAlignment", HorizontalAlignment.Left);
            pagerBuilder.AddComponentParameter(185, "HidePageNumber", true);
            pagerBuilder.AddComponentParameter(186, "HidePagination", true);
            pagerBuilder.CloseComponent();

            pagerBuilder.OpenComponent<MudPagination>(187);
            // Disabled while AllSelected is set; any page load through Read would clear that flag.
            pagerBuilder.AddComponentParameter(188, "Disabled", AllSelected);
            pagerBuilder.AddComponentParameter(189, "ShowPreviousButton", true);
            pagerBuilder.AddComponentParameter(190, "ShowNextButton", true);
            pagerBuilder.AddComponentParameter(191, "ShowFirstButton", true);
            pagerBuilder.AddComponentParameter(192, "BoundaryCount", 1);
            pagerBuilder.AddComponentParameter(193, "MiddleCount", 1);
            pagerBuilder.AddComponentParameter(194, "Count", GetTotalNumberOfPages());
            // MudPagination is one-based and NavigateTo is zero-based, so choosing 3 navigates to
            // index 2, which Read turns back into PageNumber 3.
            pagerBuilder.AddComponentParameter(195, "SelectedChanged", EventCallback.Factory.Create<int>(this, pageNumber => table.NavigateTo(pageNumber - 1)));
            pagerBuilder.CloseComponent();

            pagerBuilder.CloseElement();
        }));
        builder.AddComponentParameter(196, "FooterContent", (RenderFragment)(footerBuilder =>
        {
            footerBuilder.OpenComponent<MudTd>(197);
            // Spans the counted data columns plus one; before any columns are known this is 1.
            footerBuilder.AddComponentParameter(198, "colspan", nbrOfVisibleColumns + 1);
            footerBuilder.AddComponentParameter(199, "Style", "height:50px;margin-top:16px;");
            footerBuilder.AddComponentParameter(200, "Class", "mud-typography-body1");
            footerBuilder.AddComponentParameter(201, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.OpenComponent<MudGrid>(202);
                cellBuilder.AddComponentParameter(203, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(204);
                    gridBuilder.AddComponentParameter(205, "xs", 12);
                    gridBuilder.AddComponentParameter(206, "Style", "display:flex;");
                    gridBuilder.AddComponentParameter(207, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudText>(208);
                        itemBuilder.AddComponentParameter(209, "ChildContent", (RenderFragment)(textBuilder =>
                        {
                            // With select-all the numerator is TotalCount, e.g. 250 / 250, even
                            // though only the loaded page's rows are checked; otherwise it is the
                            // number of checked rows.
                            textBuilder.AddContent(210, AllSelected ? TotalCount : table.SelectedItems.Count);
                            textBuilder.AddContent(211, " / ");
                            textBuilder.AddContent(212, TotalCount);
                        }));
                        itemBuilder.CloseComponent();

                        itemBuilder.OpenComponent<MudCheckBox<bool>>(213);
                        itemBuilder.AddComponentParameter(214, "Class", "ml-2");
                        itemBuilder.AddComponentParameter(215, "Label", $"Select all {TotalCount}");
                        itemBuilder.AddComponentParameter(216, "Value", AllSelected);
                        itemBuilder.AddComponentParameter(217, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnAllSelectedChanged));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                cellBuilder.CloseComponent();
            }));
            footerBuilder.CloseComponent();
        }));
        // Stores the MudTable instance in table when the renderer creates it; until then table is
        // null.
        builder.AddComponentReferenceCapture(218, value => table = (MudTable<ShopifyProduct>)value);
        builder.CloseComponent();
    }

    #region "Local functions"

    private void OnRowClicked(TableRowClickEventArgs<ShopifyProduct> args)
    {
    }

    private void HandleDragStart()
    {
    }

    /// <summary>
    /// Ceiling division of TotalCount by PageSize: 101 items at 25 per page gives 4 full pages plus
    /// a remainder of 1, so 5 pages; 100 gives exactly 4; 0 gives 0.
    /// </summary>
    private int GetTotalNumberOfPages()
    {
        return TotalCount % PageSize > 0 ? (int)(TotalCount / PageSize) + 1 : (int)(TotalCount / PageSize);
    }

    /// <summary>
    /// Checking the box selects every row on the loaded page and sets AllSelected, so publishing
    /// targets all matches. Unchecking only clears the flag and leaves the previously checked rows
    /// selected.
    /// </summary>
    private void OnAllSelectedChanged(bool allSelected)
    {
        AllSelected = allSelected;
        if (AllSelected)
        {
            table.SelectedItems.Clear();
            if (table.Items != null)
            {
                foreach (ShopifyProduct? item in table.Items)
                {
                    table.SelectedItems.Add(item);
                }
            }
        }
    }

    #endregion
}
