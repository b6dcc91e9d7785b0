/*
 * Shows a table of return policies for a chosen eBay account and site, with an optional count
 * column, and lets permitted users add, edit or delete policies. The render tree is built by hand:
 * a filter grid, then a toolbar and table only once a list has been fetched. AvailableModels is
 * the shared state that drives this, since it stays null until ShowProfilesAsync fetches through
 * Show and is cleared again whenever the account, site or count choice changes. BuildListOfColumns
 * fills availableColumns, which both the header and the row renderers walk in the same order. The
 * toolbar opens ReturnPolicyEditor in a dialog for add and edit, and deletes after a confirmation
 * box.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

/// <summary>
/// The second route fills eBayUserId and eBaySiteId from the URL, so the filters arrive
/// preselected.
/// </summary>
[Route("/ReturnPolicies")]
[Route("/ReturnPolicies/{eBayUserId}/{eBaySiteId}")]
public class ReturnPolicies : BasePage
{
    #region Public Parameters
    /// <summary>
    /// Bound to the route segment and updated by the SelectAccount callback, which first clears the
    /// loaded list and the selection when the value actually differs.
    /// </summary>
    [Parameter] public string? eBayUserId { get; set; }
    [Parameter] public string? eBaySiteId { get; set; }

    /// <summary>
    /// Drives both the request sent by Show and whether BuildListOfColumns adds the count column,
    /// so the two stay consistent.
    /// </summary>
    [Parameter] public bool IncludeCounts { get; set; }

    #endregion Public Parameters

    #region Private Properties
    /// <summary>
    /// True only while ShowProfilesAsync is running, which disables the button so a second fetch
    /// cannot start on top of the first.
    /// </summary>
    private bool DisableShowPoliciesButton;
    /// <summary>
    /// Null means nothing has been fetched for the current choices, and rendering then stops after
    /// the filter grid.
    /// </summary>
    private List<WLReturnPolicy>? AvailableModels;
    private WLReturnPolicy? SelectedModel;
    /// <summary>
    /// Property metadata for WLReturnPolicy, read once per instance in the constructor and handed
    /// to GetValue for both cell text and sort keys.
    /// </summary>
    private readonly System.Reflection.PropertyInfo[] props;
    /// <summary>
    /// Ordered column definitions shared by RenderHeader and RenderRow. It is null until
    /// BuildListOfColumns runs, which is why those methods use the null-forgiving operator.
    /// </summary>
    private List<ColumnProperty>? availableColumns;

    /// <summary>
    /// Computed once during initialisation; the only thing that reads it is the choice of whether
    /// to render the toolbar.
    /// </summary>
    private bool isPermitted;
    private bool isInitialized;

    /// <summary>
    /// Filled by the reference capture in RenderTable and passed to SetRowStyle for each row.
    /// </summary>
    private MudTable<WLReturnPolicy>? table;

    /// <summary>
    /// SVG path markup handed as the Icon parameter of the toolbar buttons.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

    #endregion Private Properties

    #region Constructors
    /// <summary>
    /// Reflection runs here once per instance rather than on every render or sort.
    /// </summary>
    public ReturnPolicies() : base(true) { props = typeof(WLReturnPolicy).GetProperties(); }

    #endregion Constructors

    #region Overriden Methods
    /// <summary>
    /// The base initialisation is awaited before LoggedInUser is read. The finally block sets
    /// isInitialized even if that read or the column build throws, so the page leaves the loading
    /// indicator; the exception still propagates.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageBusinessProfiles;

            BuildListOfColumns();
        }
        finally { isInitialized = true; }
    }

    /// <summary>
    /// Sequence numbers are fixed literals for each source position, which the Blazor diff relies
    /// on, so keep them constant when editing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(container =>
        {
            // Until initialisation finishes, only the Loading component renders and nothing that
            // reads availableColumns runs.
            if (!isInitialized)
            {
                container.OpenComponent<Loading>(114);
                container.CloseComponent();
                return;
            }

            container.OpenComponent<MudGrid>(3);
            container.AddComponentParameter(4, "ChildContent", (RenderFragment)(grid =>
            {
                RenderItem(grid, item =>
                {
                    item.OpenComponent<SelectAccount>(9);
                    item.AddComponentParameter(10, "SelectedAccount", eBayUserId);
                    // Comparing before assigning means reselecting the same account keeps the list
                    // and selection.
                    item.AddComponentParameter(11, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBayUserId) { AvailableModels = null; SelectedModel = null; } eBayUserId = value; }));
                    item.CloseComponent();
                });

                RenderItem(grid, item =>
                {
                    item.OpenComponent<SelectSite>(17);
                    item.AddComponentParameter(18, "SelectedSite", eBaySiteId);
                    item.AddComponentParameter(19, "SelectedSiteChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBaySiteId) { AvailableModels = null; SelectedModel = null; } eBaySiteId = value; }));
                    item.CloseComponent();
                });

                RenderItem(grid, item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(25);
                    item.AddComponentParameter(26, "Value", IncludeCounts);
                    item.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnIncludeCountsChanged));
                    item.AddComponentParameter(28, "Label", "Include counts also?");
                    item.CloseComponent();
                });

                RenderItem(grid, item =>
                {
                    // For example, with an account chosen but no site, disabled is true; it
                    // becomes false only when both are set and no fetch is running.
                    var disabled = String.IsNullOrWhiteSpace(eBayUserId) || String.IsNullOrWhiteSpace(eBaySiteId) || DisableShowPoliciesButton;

                    item.OpenComponent<MudButton>(34);
                    item.AddComponentParameter(35, "Class", "mt-1");
                    item.AddComponentParameter(36, "Variant", Variant.Filled);
                    item.AddComponentParameter(37, "Color", Color.Primary);
                    item.AddComponentParameter(38, "Disabled", disabled);
                    item.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowProfilesAsync));
                    item.AddComponentParameter(40, "ChildContent", (RenderFragment)(button => button.AddContent(41, "Show Policies")));
                    item.CloseComponent();
                });
            }));
            container.CloseComponent();

            // Returning here leaves out the toolbar and table until Show assigns a list.
            if (AvailableModels is null) { return; }

            if (isPermitted)
            {
                container.OpenComponent<MudToolBar>(42);
                container.AddComponentParameter(43, "ChildContent", (RenderFragment)(toolBar =>
                {
                    toolBar.OpenComponent<MudSpacer>(44);
                    toolBar.CloseComponent();

                    RenderToolButton(toolBar, "Add", AddIcon, OnAddClick);
                    RenderToolButton(toolBar, "Edit", EditIcon, OnEditClick);
                    RenderToolButton(toolBar, "Delete", DeleteIcon, OnDeleteClick);
                }));
                container.CloseComponent();
            }

            RenderTable(container);
        }));
        builder.CloseComponent();
    }

    #endregion Overriden Methods

    #region Rendering
    /// <summary>
    /// Each filter takes all 12 columns on extra-small screens and 3 of 12 from md up, so the four
    /// filters share one row.
    /// </summary>
    private static void RenderItem(RenderTreeBuilder builder, RenderFragment content)
    {
        builder.OpenComponent<MudItem>(5);
        builder.AddComponentParameter(6, "xs", 12);
        builder.AddComponentParameter(7, "md", 3);
        builder.AddComponentParameter(8, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Creating the EventCallback with this as receiver makes the page re-render after the click
    /// handler completes.
    /// </summary>
    private void RenderToolButton(RenderTreeBuilder builder, string text, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(46);
        builder.AddComponentParameter(47, "Text", text);
        builder.AddComponentParameter(48, "Placement", Placement.End);
        builder.AddComponentParameter(49, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(50);
            tooltip.AddComponentParameter(51, "Icon", icon);
            tooltip.AddComponentParameter(52, "Color", Color.Primary);
            tooltip.AddComponentParameter(53, "Size", Size.Medium);
            tooltip.AddComponentParameter(54, "Class", "mx-2");
            tooltip.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<WLReturnPolicy>>(78);
        builder.AddComponentParameter(79, "Items", AvailableModels);
        builder.AddComponentParameter(80, "Dense", false);
        builder.AddComponentParameter(81, "Hover", true);
        builder.AddComponentParameter(82, "Bordered", true);
        builder.AddComponentParameter(83, "Striped", true);
        builder.AddComponentParameter(84, "FixedHeader", true);
        builder.AddComponentParameter(85, "Height", "60vh");
        builder.AddComponentParameter(86, "HorizontalScrollbar", true);
        builder.AddComponentParameter(87, "Style", "border:none;border-top:1px solid var(--a-clr);");
        // The row index is ignored; the style depends only on the captured table reference and the
        // row model.
        builder.AddComponentParameter(88, "RowStyleFunc", (Func<WLReturnPolicy, int, string>)((model, index) => SetRowStyle<WLReturnPolicy>(table, model)));
        builder.AddComponentParameter(89, "SelectedItem", SelectedModel);
        // The selection is stored so Edit and Delete can act on it, and it is passed back as
        // SelectedItem so the highlight survives re-renders.
        builder.AddComponentParameter(90, "SelectedItemChanged", EventCallback.Factory.Create<WLReturnPolicy>(this, model => { SelectedModel = model; }));
        builder.AddComponentParameter(91, "HeaderContent", (RenderFragment)RenderHeader);
        builder.AddComponentParameter(99, "RowTemplate", (RenderFragment<WLReturnPolicy>)(model => row => RenderRow(row, model)));
        builder.AddComponentParameter(105, "NoRecordsContent", (RenderFragment)(content => RenderText(content, "No matching records found")));
        builder.AddComponentParameter(109, "LoadingContent", (RenderFragment)(content => RenderText(content, "Loading...")));
        // The reference is refreshed on every render, so table may still be null during the very
        // first RowStyleFunc calls.
        builder.AddComponentReferenceCapture(113, reference => table = (MudTable<WLReturnPolicy>)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// One sortable header per column. When PropertyName is null, an empty string stands in as the
    /// sort label.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder)
    {
        foreach (var columnProperty in availableColumns!)
        {
            var sortLabel = columnProperty.PropertyName ?? "";

            builder.OpenComponent<MudTh>(92);
            builder.AddComponentParameter(93, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTableSortLabel<WLReturnPolicy>>(94);
                header.AddComponentParameter(95, "SortLabel", sortLabel);
                // Each lambda captures that iteration's columnProperty, because C# gives every
                // foreach iteration its own variable, so every column sorts by its own property.
                header.AddComponentParameter(96, "SortBy", (Func<WLReturnPolicy, object>)(x => GetValue(x, columnProperty.PropertyName, props)));
                header.AddComponentParameter(97, "ChildContent", (RenderFragment)(label => label.AddContent(98, columnProperty.ColumnTitle)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Walks the same availableColumns list as RenderHeader, so cells line up with headers.
    /// DataLabel repeats the column title for each cell.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, WLReturnPolicy model)
    {
        foreach (var column in availableColumns!)
        {
            builder.OpenComponent<MudTd>(100);
            builder.AddComponentParameter(101, "Style", "white-space:nowrap;");
            builder.AddComponentParameter(102, "DataLabel", column.ColumnTitle);
            builder.AddComponentParameter(103, "ChildContent", (RenderFragment)(cell => cell.AddContent(104, GetValue(model, column.PropertyName, props))));
            builder.CloseComponent();
        }
    }

    private static void RenderText(RenderTreeBuilder builder, string text)
    {
        builder.OpenComponent<MudText>(106);
        builder.AddComponentParameter(107, "ChildContent", (RenderFragment)(content => content.AddContent(108, text)));
        builder.CloseComponent();
    }

    #endregion Rendering

    #region OnXYZ Methods
    /// <summary>
    /// Clearing the list hides rows that were fetched under the old count setting; the user must
    /// press Show Policies again. Rebuilding the columns adds or removes the count column to match.
    /// </summary>
    private void OnIncludeCountsChanged(bool includeCounts)
    {
        IncludeCounts = includeCounts;

        AvailableModels = null;

        BuildListOfColumns();
    }

    /// <summary>
    /// The order of the Add calls is the column order. Without counts there are 10 columns; with
    /// counts, "# of Active Listings" is inserted second, making 11. Titles go through Localizer,
    /// and the sort labels use property names.
    /// </summary>
    private void BuildListOfColumns()
    {
        availableColumns = new List<ColumnProperty>();

        var column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.PolicyName), ColumnTitle = Localizer["Policy Name"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);

        if (IncludeCounts)
        {
            column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.CountofListings), ColumnTitle = Localizer["# of Active Listings"], DataType = DataTypeEnum.Number };
            availableColumns.Add(column);
        }

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.PolicyDesc), ColumnTitle = Localizer["Return Description"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.AreReturnsAccepted), ColumnTitle = Localizer["Domestic Returns Accepted?"], DataType = DataTypeEnum.Boolean };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.ReturnPeriod), ColumnTitle = Localizer["Return Period (in days)"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.IsShippingCostPaidByBuyer), ColumnTitle = Localizer["Shipping Cost Paid By Buyer?"], DataType = DataTypeEnum.Boolean };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.AreIntlReturnsAccepted), ColumnTitle = Localizer["International Returns Accepted?"], DataType = DataTypeEnum.Boolean };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.IntlReturnPeriod), ColumnTitle = Localizer["International Return Period (in days)"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.IsIntlShippingCostPaidByBuyer), ColumnTitle = Localizer["International Shipping Cost Paid By Buyer?"], DataType = DataTypeEnum.Boolean };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.PolicyDesc), ColumnTitle = Localizer["Policy Description"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);

        column = new ColumnProperty() { PropertyName = nameof(WLReturnPolicy.PolicyId), ColumnTitle = Localizer["Policy Id"], DataType = DataTypeEnum.String };
        availableColumns.Add(column);
    }

    /// <summary>
    /// Both filters are checked again here, with a user-visible error, because the handler can run
    /// even though the button's disabled state is computed at render time. The finally block
    /// re-enables the button even if the fetch throws.
    /// </summary>
    private async Task ShowProfilesAsync()
    {
        if (String.IsNullOrWhiteSpace(eBayUserId)) { DisplayError("Please select an eBay account"); return; }
        if (String.IsNullOrWhiteSpace(eBaySiteId)) { DisplayError("Please select eBay site"); return; }

        try
        {
            DisableShowPoliciesButton = true;

            // StateHasChanged goes through InvokeAsync because continuations after
            // ConfigureAwait(false) may run off the renderer's context. This render shows the
            // disabled button before the request starts.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);

            await Show().ConfigureAwait(false);
        }
        finally
        {
            DisableShowPoliciesButton = false;

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Called both from ShowProfilesAsync and after a delete, so it repeats the filter guards
    /// silently. When ProcessResponse returns false, AvailableModels keeps its previous value.
    /// </summary>
    private async Task Show()
    {
        if (String.IsNullOrWhiteSpace(eBayUserId)) { return; }
        if (String.IsNullOrWhiteSpace(eBaySiteId)) { return; }

        DisplayInfo("Fetching policies...");

        var apiResponse = await ApiHelper.GetReturnPoliciesForSeller(eBayUserId, eBaySiteId, IncludeCounts);

        if (!ProcessResponse(apiResponse)) { return; }

        AvailableModels = JTokenToDotNetObject.Convert<List<WLReturnPolicy>>(apiResponse);
    }

    /// <summary>
    /// Uses the currently selected account, site and policy id, then refetches the list through
    /// Show so the table reflects the deletion before the success message appears. SelectedModel is
    /// not reset here.
    /// </summary>
    private async Task Delete()
    {
        if (SelectedModel is null) { return; }

        DisplayInfo("Deleting selected policy. Please stand by...");

        var apiResponse = await ApiHelper.DeleteReturnPolicy(eBayUserId!, eBaySiteId!, SelectedModel.PolicyId, RunTimeEnvironment).ConfigureAwait(false);

        if (!ProcessResponse(apiResponse)) { DisplayError("An error occurred while deleting. Error: " + apiResponse.GetErrorMessages()); return; }

        await Show().ConfigureAwait(false);

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        DisplaySuccess("Policy successfully deleted");
    }

    /// <summary>
    /// The dialog gets the same three parameters as Edit, except PolicyId is the literal "0"
    /// instead of a selected policy's id. The list is not refetched after the dialog returns.
    /// </summary>
    private async Task OnAddClick()
    {
        var parameters = new Dictionary<string, object> { { nameof(eBayUserId), eBayUserId ?? String.Empty }, { nameof(eBaySiteId), eBaySiteId ?? String.Empty }, { nameof(ReturnPolicyEditor.PolicyId), "0" } };

        await ShowComponentAsDialog(typeof(ReturnPolicyEditor), "Add Return Policy", parameters).ConfigureAwait(false);
    }

    private async Task OnEditClick()
    {
        if (SelectedModel is null) { DisplayError("Please select a policy"); return; }

        var parameters = new Dictionary<string, object> { { nameof(eBayUserId), eBayUserId ?? String.Empty }, { nameof(eBaySiteId), eBaySiteId ?? String.Empty }, { nameof(ReturnPolicyEditor.PolicyId), SelectedModel.PolicyId } };

        await ShowComponentAsDialog(typeof(ReturnPolicyEditor), "Edit Return Policy", parameters).ConfigureAwait(false);
    }

    /// <summary>
    /// The message box returns a nullable bool, so a dismissed dialog (null) and an explicit "no"
    /// both skip the delete; only an explicit true calls Delete.
    /// </summary>
    private async Task OnDeleteClick()
    {
        if (SelectedModel is null) { DisplayError("Please select a policy"); return; }

        var options = new MessageBoxOptions { Title = "Delete Policy?", Message = $"Are you sure you want to delete policy '{SelectedModel.PolicyName}'", YesText = "Yes, I'm sure'", NoText = "Never mind" };

        var dialogYesNoResult = await ShowDialogMessageBox(options);

        if (dialogYesNoResult.HasValue && dialogYesNoResult.Value)
        {
            await Delete().ConfigureAwait(false);

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    #endregion OnXYZ Methods
}
