/*
 * A Blazor component that shows a slide-out drawer with two folder trees, user-managed folders and
 * system folders, opened and closed by an icon button with a tooltip. On initialization, if the
 * parent passed no folder data, it fetches the folders for ViewType through ApiHelper. It then
 * walks both trees recursively to index each folder by FolderId and to apply the expansion state
 * stored on desktop. Selecting a folder clears the selection of the other kind and forwards the
 * choice to the parent. Expanding or collapsing a folder updates the indexed object and saves the
 * expanded ids of both kinds again. Dropping dragged items onto a user-managed folder reads the
 * dragged ids and the selection mode from shared app state and calls one of three add-to-folder
 * APIs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared;

public class SelectFolder : BasePage
{
    /// <summary>
    /// SVG path markup given as the Icon of the drawer toggle button.
    /// </summary>
    private const string MenuIconPath = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";
    /// <summary>
    /// SVG path markup given as the Icon of every node in both trees.
    /// </summary>
    private const string FolderIconPath = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>";

    /// <summary>
    /// When still null at initialization, this is filled from the API using ViewType; both
    /// Available* properties read from it.
    /// </summary>
    [Parameter] public FoldersViewResponse? Folders { get; set; }
    /// <summary>
    /// Selects which folder list is fetched, and keys the stored expansion state so each view keeps
    /// its own expanded folders.
    /// </summary>
    [Parameter] public ViewTypeEnum ViewType { get; set; }

    [Parameter] public EventCallback<SystemFolderData> OnSystemFolderSelected { get; set; }
    [Parameter] public EventCallback<UserManagedFolderData> OnUserManagedFolderSelected { get; set; }
    [Parameter] public EventCallback OnComputeFolderCounts { get; set; }

    /// <summary>
    /// Two-way bindable with ShowFoldersChanged. Only ToggleShowFolders notifies the parent; the
    /// drawer's own OpenChanged updates this value locally.
    /// </summary>
    [Parameter] public bool ShowFolders { get; set; } = false;
    [Parameter] public EventCallback<bool> ShowFoldersChanged { get; set; }

    /// <summary>
    /// Rendered as-is under the "Counts last updated on" label; null renders no text.
    /// </summary>
    [Parameter] public DateTime? CountsLastUpdatedOn { get; set; }

    /// <summary>
    /// Recomputed on every access and null while Folders is null; the render then skips the
    /// matching tree but keeps its heading.
    /// </summary>
    private List<SystemFolderData>? AvailableSystemFolders => Folders?.SystemFolders;
    /// <summary>
    /// After either selection handler runs, at most one of SelectedSystemFolder and
    /// SelectedUserManagedFolder is non-null.
    /// </summary>
    [Parameter] public SystemFolderData? SelectedSystemFolder { get; set; }
    private List<UserManagedFolderData>? AvailableUserManagedFolders => Folders?.UserManagedFolders;
    [Parameter] public UserManagedFolderData? SelectedUserManagedFolder { get; set; }

    /// <summary>
    /// Filled by the recursive CreateMap* walks with the folder objects found in the trees, keyed
    /// by FolderId; on a duplicate id the first one visited is kept. The expansion handlers look
    /// folders up here, and SaveFoldersExpansionState reads the Expanded flags from here.
    /// </summary>
    private readonly Dictionary<long, SystemFolderData> _mapOfSystemFolderDataByItsId = [];
    private readonly Dictionary<long, UserManagedFolderData> _mapOfUserManagedFolderDataByItsId = [];
    /// <summary>
    /// Bound to Disabled of the Compute Counts button.
    /// </summary>
    public bool IsComputeCountsDisabled { get; private set; } = false;

    public SelectFolder() : base(false)
    {
    }

    /// <summary>
    /// The fetch must finish before UpdateExpansionState runs, because the maps are built from
    /// Folders. If the fetch fails, the error is shown and the maps stay empty, so later expand and
    /// collapse events change nothing and save nothing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        if (Folders == null)
        {
            // Reached only when the parent supplied no Folders.
            ApiResponse apiResponse = await ApiHelper.GetListOfFoldersForView(ViewType).ConfigureAwait(false);
            if (ProcessResponse(apiResponse))
            {
                Folders = SharedUserInterface.Helpers.JTokenToDotNetObject.Convert<FoldersViewResponse>(apiResponse);
            }
            else
            {
                DisplayError(apiResponse.GetErrorMessages());
                return;
            }
        }

        // Builds the id maps and applies any stored expansion state, whether Folders came from the
        // parent or from the fetch.
        await UpdateExpansionState().ConfigureAwait(false);
    }


    /// <summary>
    /// Drop handler for user-managed folder nodes. It works out what was dragged from shared app
    /// state, picks the add-to-folder API and reports the result as a success or error message.
    /// </summary>
    private async Task HandleDropAsync(UserManagedFolderData umfd)
    {
        if (umfd == null)
        {
            ConsoleWriteLine("HandleDrop->umfd was null");
            return;

        }

        ConsoleWriteLine($"HandleDrop->Dropping on folder {umfd.Title}");
        ApiResponse? response;

        // Before the selection mode is checked, the kind of item comes from which keys exist. Both
        // flags may be false, which means listings.
        bool isTemplate = await SharedAppState.HasKeyAsync(AppStateKeyEnum.DraggedListingTemplateIds).ConfigureAwait(false);
        bool isSales = await SharedAppState.HasKeyAsync(AppStateKeyEnum.DraggedOrderIds).ConfigureAwait(false);
        List<long>? objIds = null;
        List<string>? orderIds = null;

        // Convert.ToBoolean on a missing (null) state value gives false, so a missing AllSelected
        // key takes the explicit-id path.
        bool allSelected = Convert.ToBoolean(await SharedAppState.GetStateAsync(AppStateKeyEnum.AllSelected).ConfigureAwait(false));
        string query = Convert.ToString(await SharedAppState.GetStateAsync(AppStateKeyEnum.Query).ConfigureAwait(false));
        if (allSelected == false)
        {
            // Explicit ids are taken in priority order: listing template ids, then listing ids,
            // then order ids. The first non-null value wins; if none exists, the drop is ignored
            // without a message.
            object? o = await SharedAppState.GetStateAsync(AppStateKeyEnum.DraggedListingTemplateIds).ConfigureAwait(false);
            if (o != null)
            {
                // A direct cast, so a stored value of another type throws an InvalidCastException
                // here.
                objIds = (List<long>?)o;
            }
            else
            {
                o = await SharedAppState.GetStateAsync(AppStateKeyEnum.DraggedListingIds).ConfigureAwait(false);
                if (o != null)
                {
                    objIds = (List<long>?)o;
                }
                else
                {
                    o = await SharedAppState.GetStateAsync(AppStateKeyEnum.DraggedOrderIds).ConfigureAwait(false);
                    if (o != null)
                    {
                        orderIds = (List<string>?)o;
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }
        else
        {

            // With everything selected no ids are sent, so the kind comes from
            // DraggedIdsAreListingTemplates; when that key is absent the drop is treated as sales.
            // isSales may already be true from the key check above, and sales takes precedence
            // below.
            if (await SharedAppState.HasKeyAsync(AppStateKeyEnum.DraggedIdsAreListingTemplates).ConfigureAwait(false) == true)
            {
                isTemplate = Convert.ToBoolean(await SharedAppState.GetStateAsync(AppStateKeyEnum.DraggedIdsAreListingTemplates).ConfigureAwait(false));
            }
            else
            {
                isSales = true;
            }
        }

        ConsoleWriteLine($"allSelected: {allSelected}, query: {query}, isTemplate: {isTemplate}, isSales: {isSales}, # of objIds: {(objIds == null ? "all" : objIds.Count)}, # of orderIds: {(orderIds == null ? "all" : orderIds.Count)}");


        // Precedence is sales, then templates, then listings. Example: allSelected false and only
        // DraggedListingIds set gives isTemplate false, isSales false and objIds equal to those
        // ids, so AddListingsToFolder is called.
        if (isSales)
        {
            // With allSelected true, orderIds and objIds stay null, and the API receives
            // allSelected and query to choose the items itself.
            response = await ApiHelper.AddTransactionsToFolderAsync(orderIds, umfd.FolderId, allSelected, query);
        }
        else if (isTemplate)
        {
            response = await ApiHelper.AddTemplatesToFolder(objIds, umfd.FolderId, allSelected, query);
        }
        else
        {
            response = await ApiHelper.AddListingsToFolder(objIds, umfd.FolderId, allSelected, query);
        }

        if (ProcessResponse(response))
        {
            // The count shown is the TotalDocumentCount the API reports, not the number of ids
            // sent.
            DisplaySuccess($"{response.TotalDocumentCount} items successfully added to folder {umfd.Title}");
        }
        else
        {
            // Falls back to an empty message when the response is null.
            DisplayError(response?.GetErrorMessages() ?? "");
        }
    }

    /// <summary>
    /// Returns a new set on every render call; a null folder list becomes an empty set. Folders
    /// that compare as equal are collapsed into one entry.
    /// </summary>
    private HashSet<SystemFolderData> GetSystemFolders()
    {
        return new HashSet<SystemFolderData>(AvailableSystemFolders ?? []);
    }

    /// <summary>
    /// Gives the child nodes for the ItemTemplate, so the tree nests by recursion through
    /// SubFolders.
    /// </summary>
    private HashSet<SystemFolderData> GetSystemSubFolders(SystemFolderData folder)
    {
        return new HashSet<SystemFolderData>(folder.SubFolders);
    }

    private HashSet<UserManagedFolderData> GetUserManagedFolders()
    {
        return new HashSet<UserManagedFolderData>(AvailableUserManagedFolders ?? []);
    }

    private HashSet<UserManagedFolderData> GetUserManagedSubFolders(UserManagedFolderData folder)
    {
        return new HashSet<UserManagedFolderData>(folder.SubFolders);
    }

    /// <summary>
    /// Appends the count when the feature flag is on or on desktop, for example "Inbox" with Count
    /// 12 becomes "Inbox (12)"; otherwise only the title is shown.
    /// </summary>
    private string GetTitleToDisplay(UserManagedFolderData umfd)
    {
        return SharedNonUIConstants.IsFeatureShowFolderCountsEnabled() || SharedAppState.IsDesktop ? $"{umfd.Title} ({umfd.Count})" : $"{umfd.Title}";
    }
    private string GetTitleToDisplay(SystemFolderData sfd)
    {
        return SharedAppState.IsDesktop || SharedNonUIConstants.IsFeatureShowFolderCountsEnabled() ? $"{sfd.Title} ({sfd.Count})" : $"{sfd.Title}";
    }

    /// <summary>
    /// Re-selecting the current folder does nothing. Otherwise the user-managed selection is
    /// cleared so only one folder is active. The parent callback is started without being awaited,
    /// so its failures are not observed here.
    /// </summary>
    private void OnSelectedSystemFolder(SystemFolderData folder)
    {
        if (folder == SelectedSystemFolder)
        {
            return;
        }

        SelectedSystemFolder = folder;
        SelectedUserManagedFolder = null;
        ConsoleWriteLine("System folder selected: " + folder?.Title);
        if (OnSystemFolderSelected.HasDelegate == true)
        {
            InvokeAsync(() => { OnSystemFolderSelected.InvokeAsync(folder); }).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The tree can report null when a selection is cleared. If nothing was selected that matches
    /// and returns early; otherwise both selections become null and null is passed to the parent.
    /// The same folder reported again leaves the selection unchanged.
    /// </summary>
    private void OnSelectedUserManagedFolder(UserManagedFolderData? folder)
    {
        if (folder == SelectedUserManagedFolder)
        {
            ConsoleWriteLine("User managed folder deselected");
            return;
        }
        SelectedSystemFolder = null;
        SelectedUserManagedFolder = folder;
        ConsoleWriteLine("User managed folder selected: " + folder?.Title);
        if (OnUserManagedFolderSelected.HasDelegate == true)
        {
            InvokeAsync(async () => await OnUserManagedFolderSelected.InvokeAsync(folder).ConfigureAwait(false));
        }
    }

    /// <summary>
    /// Flips the drawer state and notifies the parent without awaiting the callback.
    /// </summary>
    private void ToggleShowFolders()
    {
        ShowFolders = !ShowFolders;
        InvokeAsync(() => { ShowFoldersChanged.InvokeAsync(ShowFolders); });
    }

    /// <summary>
    /// Awaits the parent's handler so that it finishes before the click event completes; this
    /// component computes nothing itself.
    /// </summary>
    private async Task OnComputeCounts()
    {

        if (OnComputeFolderCounts.HasDelegate == true)
        {
            await OnComputeFolderCounts.InvokeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stored expansion state is read only on desktop with a database available. Otherwise both id
    /// lists stay empty and every folder starts collapsed. Any exception, such as a null folder
    /// list, is logged and swallowed so initialization still completes, possibly with partly filled
    /// maps.
    /// </summary>
    private async Task UpdateExpansionState()
    {
        try
        {

            if (Folders == null)
            {
                return;
            }
            List<SystemFolderData> SystemFolders = Folders.SystemFolders;
            List<UserManagedFolderData> UserManagedFolders = Folders.UserManagedFolders;


            List<long> expandedSystemFolderIds = [];
            List<long> expandedUserFolderIds = [];
            if (SharedAppState.IsDesktop == true && SharedAppState.Db != null)
            {
                // The boolean picks the folder kind: true for system folders, false for
                // user-managed, matching the save calls.
                expandedSystemFolderIds = await SharedAppState.Db.GetFolderExpansionStateForViewAsync(SharedAppState.CustomerId, true, ViewType).ConfigureAwait(false);
                expandedUserFolderIds = await SharedAppState.Db.GetFolderExpansionStateForViewAsync(SharedAppState.CustomerId, false, ViewType).ConfigureAwait(false);
            }

            foreach (SystemFolderData sfd in SystemFolders)
            {
                CreateMapOfSystemFolderDataByItsId(sfd, expandedSystemFolderIds);
            }

            foreach (UserManagedFolderData umfd in UserManagedFolders)
            {
                CreateMapOfUserManagedFolderDataByItsId(umfd, expandedUserFolderIds);
            }
        }
        catch (Exception ex)
        {
            ConsoleWriteLine($"Exception: {ex}");
        }
    }

    /// <summary>
    /// Only folders found in the map are updated. The mapped object is changed rather than the
    /// argument, then the full expanded set of both kinds is saved.
    /// </summary>
    private async Task OnSystemFolderExpandedChanged(SystemFolderData sfd, bool isExpanded)
    {
        if (_mapOfSystemFolderDataByItsId.TryGetValue(sfd.FolderId, out SystemFolderData? foundSfd) == true)
        {
            foundSfd.Expanded = isExpanded;
            await SaveFoldersExpansionState().ConfigureAwait(false);
        }
    }
    private async Task OnUserManagedFolderExpandedChanged(UserManagedFolderData umfd, bool isExpanded)
    {
        if (_mapOfUserManagedFolderDataByItsId.TryGetValue(umfd.FolderId, out UserManagedFolderData? foundUmfd) == true)
        {
            foundUmfd.Expanded = isExpanded;
            await SaveFoldersExpansionState().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both lists are rebuilt from the maps and written on every change. Off desktop the ids are
    /// gathered but nothing is stored. The shared list is cleared only after the system-folder save
    /// has been awaited.
    /// </summary>
    private async Task SaveFoldersExpansionState()
    {
        List<long> expandedFolderIds = [];
        if (Folders != null)
        {
            foreach (long fId in _mapOfSystemFolderDataByItsId.Keys)
            {
                SystemFolderData fd = _mapOfSystemFolderDataByItsId[fId];
                if (fd.Expanded == true)
                {
                    expandedFolderIds.Add(fd.FolderId);
                }
            }

            if (SharedAppState.IsDesktop == true && SharedAppState.Db != null)
            {
                await SharedAppState.Db.SaveFolderExpansionStateForViewAsync(SharedAppState.CustomerId, expandedFolderIds, true, ViewType).ConfigureAwait(false);
            }

            expandedFolderIds.Clear();

            foreach (long fId in _mapOfUserManagedFolderDataByItsId.Keys)
            {
                UserManagedFolderData fd = _mapOfUserManagedFolderDataByItsId[fId];
                if (fd.Expanded == true)
                {
                    expandedFolderIds.Add(fd.FolderId);
                }
            }
            if (SharedAppState.IsDesktop == true && SharedAppState.Db != null)
            {
                await SharedAppState.Db.SaveFolderExpansionStateForViewAsync(SharedAppState.CustomerId, expandedFolderIds, false, ViewType).ConfigureAwait(false);
            }
        }
    }
    /// <summary>
    /// Pre-order depth-first walk. Example: with stored ids [5], folder 5 gets Expanded true and
    /// every other folder visited gets false. Expanded is set on every node visited, duplicates
    /// included, but only the first node with a given id enters the map.
    /// </summary>
    private void CreateMapOfSystemFolderDataByItsId(SystemFolderData fd, List<long> expandedSystemFolderIds)
    {
        if (expandedSystemFolderIds.Contains(fd.FolderId))
        {
            fd.Expanded = true;
        }
        else
        {
            fd.Expanded = false;
        }
        if (_mapOfSystemFolderDataByItsId.TryGetValue(fd.FolderId, out SystemFolderData? foundFd) == false)
        {
            _mapOfSystemFolderDataByItsId.Add(fd.FolderId, fd);
        }
        else
        {
            ConsoleWriteLine($"Duplicate FolderId: {fd.FolderId}, Titles: {fd.Title}, {foundFd.Title}");
        }
        foreach (SystemFolderData sfd in fd.SubFolders)
        {
            CreateMapOfSystemFolderDataByItsId(sfd, expandedSystemFolderIds);
        }
    }

    /// <summary>
    /// Same walk for user-managed folders. The returned map is the shared field, and the caller
    /// does not use it.
    /// </summary>
    private Dictionary<long, UserManagedFolderData> CreateMapOfUserManagedFolderDataByItsId(UserManagedFolderData fd, List<long> expandedUserFolderIds)
    {
        if (expandedUserFolderIds.Contains(fd.FolderId))
        {
            fd.Expanded = true;
        }
        else
        {
            fd.Expanded = false;
        }

        if (_mapOfUserManagedFolderDataByItsId.TryGetValue(fd.FolderId, out UserManagedFolderData? foundFd) == false)
        {
            _mapOfUserManagedFolderDataByItsId.Add(fd.FolderId, fd);
        }
        else
        {
            ConsoleWriteLine($"Duplicate FolderId: {fd.FolderId}, Titles: {fd.Title}, {foundFd.Title}");
        }

        foreach (UserManagedFolderData ufd in fd.SubFolders)
        {
            CreateMapOfUserManagedFolderDataByItsId(ufd, expandedUserFolderIds);
        }

        return _mapOfUserManagedFolderDataByItsId;
    }

    /// <summary>
    /// The tree is built by hand. Sequence numbers are literals that increase within each builder,
    /// and each nested RenderFragment starts again at 0. Blazor's diffing matches elements by these
    /// numbers, so they must stay constant per position and not be computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddAttribute(1, "Text", ShowFolders ? "Hide Folders" : "Show Folders");
        builder.AddAttribute(2, "Placement", Placement.Left);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIconButton>(0);
            tooltipBuilder.AddAttribute(1, "Icon", MenuIconPath);
            tooltipBuilder.AddAttribute(2, "Color", Color.Primary);
            tooltipBuilder.AddAttribute(3, "Edge", Edge.Start);
            tooltipBuilder.AddAttribute(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleShowFolders));
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        // Open follows ShowFolders. OpenChanged only sets the local value and does not raise
        // ShowFoldersChanged.
        builder.OpenComponent<MudDrawer>(4);
        builder.AddAttribute(5, "Color", Color.Surface);
        builder.AddAttribute(6, "Class", "bg-l pt-3 pt-lg-16 pt-md-16 pl-lg-3 pl-md-3 pl-sm-1");
        builder.AddAttribute(7, "Style", "top: 72px;max-height:calc(100% - 100px);");
        builder.AddAttribute(8, "Open", ShowFolders);
        builder.AddAttribute(9, "OpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { ShowFolders = value; }));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(drawerBuilder =>
        {
            drawerBuilder.OpenComponent<MudText>(0);
            drawerBuilder.AddAttribute(1, "GutterBottom", true);
            drawerBuilder.AddAttribute(2, "Style", "font-size:small; font-style:italic");
            drawerBuilder.AddAttribute(3, "Class", "pt-0 pt-lg-3 pt-md-3");
            drawerBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddMarkupContent(0, "Folder counts are approximate. They are updated every 10 minutes.");
            }));
            drawerBuilder.CloseComponent();

            drawerBuilder.OpenComponent<MudText>(5);
            drawerBuilder.AddAttribute(6, "GutterBottom", true);
            drawerBuilder.AddAttribute(7, "Style", "font-size:small; font-style:italic");
            drawerBuilder.AddAttribute(8, "Class", "pt-0 pt-lg-3 pt-md-3");
            drawerBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddMarkupContent(0, "Counts last updated on: <br>");
                // A non-null DateTime is written using the current culture's formatting.
                textBuilder.AddContent(1, CountsLastUpdatedOn);
            }));
            drawerBuilder.CloseComponent();

            drawerBuilder.OpenElement(10, "div");
            drawerBuilder.OpenComponent<MudButton>(11);
            drawerBuilder.AddAttribute(12, "Variant", Variant.Filled);
            drawerBuilder.AddAttribute(13, "Color", Color.Primary);
            // Runs the parent's count computation through OnComputeCounts.
            drawerBuilder.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnComputeCounts));
            drawerBuilder.AddAttribute(15, "Disabled", IsComputeCountsDisabled);
            drawerBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(0, "Compute Counts");
            }));
            drawerBuilder.CloseComponent();
            drawerBuilder.CloseElement();

            drawerBuilder.OpenComponent<MudText>(17);
            drawerBuilder.AddAttribute(18, "Typo", Typo.h6);
            drawerBuilder.AddAttribute(19, "GutterBottom", true);
            drawerBuilder.AddAttribute(20, "Color", Color.Secondary);
            drawerBuilder.AddAttribute(21, "Class", "pt-0 pt-lg-3 pt-md-3");
            drawerBuilder.AddAttribute(22, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddMarkupContent(0, "My Folders");
            }));
            drawerBuilder.CloseComponent();

            // The "My Folders" heading is always shown; the tree is shown only when the list
            // exists.
            if (AvailableUserManagedFolders != null)
            {
                drawerBuilder.OpenComponent<MudTreeView<UserManagedFolderData>>(23);
                drawerBuilder.AddAttribute(24, "Items", GetUserManagedFolders().ToTreeItems());
                drawerBuilder.AddAttribute(25, "Color", Color.Primary);
                drawerBuilder.AddAttribute(26, "SelectedValue", SelectedUserManagedFolder);
                drawerBuilder.AddAttribute(27, "SelectedValueChanged", EventCallback.Factory.Create<UserManagedFolderData>(this, OnSelectedUserManagedFolder));
                drawerBuilder.AddAttribute(28, "Style", "overflow:revert;");
                // Each node gets its text, child nodes and expansion from its folder object, and
                // expansion changes go to the handler that saves state.
                drawerBuilder.AddAttribute(29, "ItemTemplate", (RenderFragment<TreeItemData<UserManagedFolderData>>)(item => itemBuilder =>
                {
                    var context = item.Value!;
                    itemBuilder.OpenComponent<MudTreeViewItem<UserManagedFolderData>>(0);
                    itemBuilder.AddAttribute(1, "Text", GetTitleToDisplay(context));
                    itemBuilder.AddAttribute(2, "Items", GetUserManagedSubFolders(context).ToTreeItems());
                    itemBuilder.AddAttribute(3, "Value", context);
                    itemBuilder.AddAttribute(4, "Icon", FolderIconPath);
                    itemBuilder.AddAttribute(5, "IconColor", Color.Primary);
                    itemBuilder.AddAttribute(6, "Expanded", context.Expanded);
                    itemBuilder.AddAttribute(7, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool b) => OnUserManagedFolderExpandedChanged(context, b)));
                    // Calling preventDefault on dragover lets the browser fire drop on this node.
                    // Only user-managed nodes accept drops, and the drop passes this node's folder
                    // to HandleDropAsync.
                    itemBuilder.AddAttribute(8, "ondragover", "event.preventDefault();");
                    itemBuilder.AddAttribute(9, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDropAsync(context)));
                    itemBuilder.CloseComponent();
                }));
                drawerBuilder.CloseComponent();
            }

            drawerBuilder.OpenComponent<MudText>(30);
            drawerBuilder.AddAttribute(31, "Typo", Typo.h6);
            drawerBuilder.AddAttribute(32, "GutterBottom", true);
            drawerBuilder.AddAttribute(33, "Color", Color.Secondary);
            drawerBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(0, "System Folders");
            }));
            drawerBuilder.CloseComponent();

            // System folder nodes have no drag or drop handlers, so items cannot be dropped on
            // them.
            if (AvailableSystemFolders != null)
            {
                drawerBuilder.OpenComponent<MudTreeView<SystemFolderData>>(35);
                drawerBuilder.AddAttribute(36, "Items", GetSystemFolders().ToTreeItems());
                drawerBuilder.AddAttribute(37, "Color", Color.Primary);
                drawerBuilder.AddAttribute(38, "SelectedValue", SelectedSystemFolder);
                drawerBuilder.AddAttribute(39, "SelectedValueChanged", EventCallback.Factory.Create<SystemFolderData>(this, OnSelectedSystemFolder));
                drawerBuilder.AddAttribute(40, "Style", "overflow:revert;");
                drawerBuilder.AddAttribute(41, "ItemTemplate", (RenderFragment<TreeItemData<SystemFolderData>>)(item => itemBuilder =>
                {
                    var context = item.Value!;
                    itemBuilder.OpenComponent<MudTreeViewItem<SystemFolderData>>(0);
                    itemBuilder.AddAttribute(1, "Text", GetTitleToDisplay(context));
                    itemBuilder.AddAttribute(2, "Items", GetSystemSubFolders(context).ToTreeItems());
                    itemBuilder.AddAttribute(3, "Value", context);
                    itemBuilder.AddAttribute(4, "Icon", FolderIconPath);
                    itemBuilder.AddAttribute(5, "IconColor", Color.Primary);
                    itemBuilder.AddAttribute(6, "Expanded", context.Expanded);
                    itemBuilder.AddAttribute(7, "ExpandedChanged", EventCallback.Factory.Create<bool>(this, (bool b) => OnSystemFolderExpandedChanged(context, b)));
                    itemBuilder.CloseComponent();
                }));
                drawerBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
