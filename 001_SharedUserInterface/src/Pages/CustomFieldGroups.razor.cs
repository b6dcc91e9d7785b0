/*
 * Shows a page of custom field groups: a one-column table of groups and, once a group with a
 * non-blank name is selected, a second table of that group's custom fields. The render tree is
 * built by hand in BuildRenderTree and its helpers. Cells are filled through reflection, using
 * property arrays cached in the constructor and column lists set up in OnInitializedAsync. Add and
 * Edit open an editor dialog and both finish in SaveAsync, which picks create or update from the
 * isAdding flag. Delete asks for confirmation first. Saving and deleting both reload the whole
 * list through Get, and SelectedCustomFieldGroup is the shared state linking the selection, the
 * dialogs and the API calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;
[Route("/CustomFieldGroups")]
public class CustomFieldGroups : BasePage
{
    #region Fields

    /// <summary>
    /// SVG path markup passed as the Icon attribute of the toolbar buttons built in RenderToolbar.
    /// </summary>
    private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

    /// <summary>
    /// Null until Get succeeds. BuildRenderTree shows the Loading component while it is null, so a
    /// failed first load leaves the loading view in place.
    /// </summary>
    private List<CustomFieldGroup> AvailableCustomFieldGroups;
    /// <summary>
    /// Set by OnAddClick or OnEditClick before the dialog opens, then read by SaveAsync to choose
    /// between create and update. It keeps its last value between clicks.
    /// </summary>
    private bool isAdding;
    /// <summary>
    /// Each property array is read once per page instance in the constructor and handed to
    /// RenderCells for every row, so reflection is not repeated on each render.
    /// </summary>
    private readonly System.Reflection.PropertyInfo[] props;
    private readonly System.Reflection.PropertyInfo[] customFieldDataProps;
    /// <summary>
    /// Filled by the reference capture in RenderGroupTable. OnEditClick and OnDeleteClick read its
    /// SelectedItem, and SetRowStyle receives it for each row.
    /// </summary>
    private MudTable<CustomFieldGroup> table;
    private MudTable<CustomFieldData> table2;

    #endregion

    #region Private Properties

    /// <summary>
    /// Bound two-way to the group table's selected row. A non-null value with a non-blank name
    /// makes BuildRenderTree show the custom field table.
    /// </summary>
    private CustomFieldGroup SelectedCustomFieldGroup { get; set; }
    private List<ColumnProperty> AvailableColumns { get; } = new();
    private List<ColumnProperty> AvailableCustomFieldColumns { get; } = new();

    #endregion

    #region Methods

    public CustomFieldGroups() : base(true)
    {
        var t = typeof(CustomFieldGroup);
        props = t.GetProperties();

        t = typeof(CustomFieldData);
        customFieldDataProps = t.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // Columns are built before the first fetch so the headers exist once data arrives. Get
        // runs only while no groups are held yet.
        BuildListOfColumns();
        if (AvailableCustomFieldGroups == null || AvailableCustomFieldGroups.Count == 0)
        {
            await Get().ConfigureAwait(false);
        }
        
    }
    private void BuildListOfColumns()
    {
        // Clearing first keeps repeated calls from duplicating columns. The group table ends up
        // with one column and the custom field table with two, each pairing a property name that
        // GetValue looks up with a localized title.
        AvailableColumns.Clear();
        AvailableCustomFieldColumns.Clear();
        var col = new ColumnProperty
        {
            PropertyName = "CFGroupName",
            ColumnTitle = Localizer["Custom Field Group Name"],
            DataType = DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableColumns.Add(col);
        col = new ColumnProperty
        {
            PropertyName = "CFType",
            ColumnTitle = Localizer["Custom Field Type"],
            DataType = DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableCustomFieldColumns.Add(col);
        col = new ColumnProperty
        {
            PropertyName = "CFName",
            ColumnTitle = Localizer["Custom Field Name"],
            DataType = DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableCustomFieldColumns.Add(col);
    }
    private async Task Get()
    {
        // On success the response replaces the group list. On failure the list is left as it was
        // and the errors are shown.
        var response = await ApiHelper.GetCustomFieldGroups().ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            AvailableCustomFieldGroups = JTokenToDotNetObject.Convert<List<CustomFieldGroup>>(response);
            ConsoleWriteLine($"# of available custom field groups: {AvailableCustomFieldGroups.Count}");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }
    private async Task<bool> SaveAsync()
    {
        // Only the selected group's name and custom fields are sent, and the same request shape
        // serves both create and update.
        var req = new CustomFieldGroupRequest
        {
            CFGroupName = SelectedCustomFieldGroup.CFGroupName,
            CustomFields = SelectedCustomFieldGroup.CustomFields,
        };
        var response = isAdding ?
            await ApiHelper.CreateCustomFieldGroups(req).ConfigureAwait(false) :
            await ApiHelper.UpdateCustomFieldGroups(req).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return false;
        }
        // Reloading after success keeps the table in step with the server. InvokeAsync is used
        // because ConfigureAwait(false) can resume off the renderer's context, where
        // StateHasChanged must not be called directly.
        await Get().ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        DisplaySuccess($"Custom Field Group successfully saved");
        return true;
    }
    private async Task Delete()
    {
        var response = await ApiHelper.DeleteCustomFieldGroup(SelectedCustomFieldGroup.CFGroupName).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());
            return;
        }
        await Get().ConfigureAwait(false);
        // Clearing the selection after the reload hides the custom field table, since
        // BuildRenderTree renders it only for a selected group.
        SelectedCustomFieldGroup = null;
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        DisplaySuccess($"Custom Field Group successfully deleted");
    }
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so diffing stays stable. Each helper owns a
        // separate range: toolbar 3 to 41, group table 42 to 65, custom field table 66 to 94,
        // Loading 95.
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            if (AvailableCustomFieldGroups != null)
            {
                RenderToolbar(content);
                RenderGroupTable(content);
                if (SelectedCustomFieldGroup != null && !string.IsNullOrWhiteSpace(SelectedCustomFieldGroup.CFGroupName))
                {
                    RenderCustomFieldTable(content);
                }
            }
            else
            {
                content.OpenComponent<Loading>(95);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(3);
        builder.AddAttribute(4, "Spacing", 1);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(6);
            grid.AddAttribute(7, "xs", 12);
            grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudToolBar>(9);
                item.AddAttribute(10, "ChildContent", (RenderFragment)(bar =>
                {
                    bar.OpenComponent<MudSpacer>(11);
                    bar.CloseComponent();
                    // Each button uses nine sequence numbers from its start, so starts set ten
                    // apart never overlap.
                    RenderToolButton(bar, 13, "Add", AddIcon, OnAddClick);
                    RenderToolButton(bar, 23, "Edit", EditIcon, OnEditClick);
                    RenderToolButton(bar, 33, "Delete", DeleteIcon, OnDeleteClick);
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
    private void RenderToolButton(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
    {
        // For the Add button starting at 13: tooltip 13, text 14, content 15, icon button 16, then
        // Icon, Color, Size, Class and OnClick on 17 to 21.
        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddAttribute(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(tip =>
        {
            tip.OpenComponent<MudIconButton>(sequence + 3);
            tip.AddAttribute(sequence + 4, "Icon", icon);
            tip.AddAttribute(sequence + 5, "Color", Color.Primary);
            tip.AddAttribute(sequence + 6, "Size", Size.Medium);
            tip.AddAttribute(sequence + 7, "Class", "mx-2");
            // Creating the callback with this as receiver makes Blazor re-render the page after
            // the handler's task completes.
            tip.AddAttribute(sequence + 8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tip.CloseComponent();
        }));
        builder.CloseComponent();
    }
    private void RenderGroupTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<CustomFieldGroup>>(42);
        builder.AddAttribute(43, "Items", AvailableCustomFieldGroups);
        builder.AddAttribute(44, "MultiSelection", false);
        // The table field is read inside the lambda each time a row is styled, so it sees the
        // reference captured at sequence 65 rather than the field's value at this moment.
        builder.AddAttribute(45, "RowStyleFunc", new Func<CustomFieldGroup, int, string>((d, i) => SetRowStyle(table, d)));
        builder.AddAttribute(46, "Hover", true);
        builder.AddAttribute(47, "Bordered", true);
        builder.AddAttribute(48, "Dense", true);
        builder.AddAttribute(49, "Striped", true);
        builder.AddAttribute(50, "Style", "max-height: 84vh; z-index: 1;");
        builder.AddAttribute(51, "SelectedItem", SelectedCustomFieldGroup);
        // Selecting a row writes straight to SelectedCustomFieldGroup. The callback then
        // re-renders the page, which brings up the custom field table.
        builder.AddAttribute(52, "SelectedItemChanged", EventCallback.Factory.Create<CustomFieldGroup>(this, value => SelectedCustomFieldGroup = value));
        // The sort label's type argument matches the row type, CustomFieldGroup; only the
        // column list and property array drive the cells.
        builder.AddAttribute(53, "HeaderContent", (RenderFragment)(header => RenderHeaders<CustomFieldGroup>(header, AvailableColumns, 54)));
        // Rows are rendered from AvailableColumns with the cached CustomFieldGroup properties,
        // starting at 61. RenderCells uses four numbers per column, ending at 64 before the
        // capture at 65.
        builder.AddAttribute(60, "RowTemplate", (RenderFragment<CustomFieldGroup>)(context => row => RenderCells(row, context, AvailableColumns, props, 61)));
        builder.AddComponentReferenceCapture(65, value => table = (MudTable<CustomFieldGroup>)value);
        builder.CloseComponent();
    }
    private void RenderCustomFieldTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(66);
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(bar =>
        {
            bar.OpenComponent<MudText>(68);
            bar.AddAttribute(69, "Typo", Typo.h5);
            bar.AddAttribute(70, "GutterBottom", false);
            bar.AddAttribute(71, "Color", Color.Primary);
            bar.AddAttribute(72, "ChildContent", (RenderFragment)(text => text.AddContent(73, "Custom Fields in Group '" + SelectedCustomFieldGroup.CFGroupName + "'")));
            bar.CloseComponent();
        }));
        builder.CloseComponent();
        // The field table is a sibling placed after the heading toolbar. It lists the selected
        // group's CustomFields directly, without a separate fetch.
        builder.OpenComponent<MudTable<CustomFieldData>>(75);
        builder.AddAttribute(76, "Items", SelectedCustomFieldGroup.CustomFields);
        builder.AddAttribute(77, "RowStyleFunc", new Func<CustomFieldData, int, string>((d, i) => SetRowStyle(table2, d)));
        builder.AddAttribute(78, "Bordered", true);
        builder.AddAttribute(79, "Dense", true);
        builder.AddAttribute(80, "Striped", true);
        builder.AddAttribute(81, "Style", "max-height: 84vh; z-index: 1;");
        builder.AddAttribute(82, "HeaderContent", (RenderFragment)(header => RenderHeaders<CustomFieldData>(header, AvailableCustomFieldColumns, 83)));
        builder.AddAttribute(89, "RowTemplate", (RenderFragment<CustomFieldData>)(context => row => RenderCells(row, context, AvailableCustomFieldColumns, customFieldDataProps, 90)));
        builder.AddComponentReferenceCapture(94, value => table2 = (MudTable<CustomFieldData>)value);
        builder.CloseComponent();
    }
    private static void RenderHeaders<TSort>(RenderTreeBuilder builder, List<ColumnProperty> columns, int sequence)
    {
        foreach (var columnProperty in columns)
        {
            // A null property name becomes an empty sort label. The loop reuses the same sequence
            // numbers for every column, and each lambda captures its own column because foreach
            // declares a fresh variable per iteration.
            var sortLabel = columnProperty.PropertyName ?? "";
            builder.OpenComponent<MudTh>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(th =>
            {
                th.OpenComponent<MudTableSortLabel<TSort>>(sequence + 2);
                th.AddAttribute(sequence + 3, "SortLabel", sortLabel);
                th.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(label => label.AddContent(sequence + 5, columnProperty.ColumnTitle)));
                th.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
    private static void RenderCells(RenderTreeBuilder builder, object context, List<ColumnProperty> columns, System.Reflection.PropertyInfo[] properties, int sequence)
    {
        foreach (var columnProperty in columns)
        {
            builder.OpenComponent<MudTd>(sequence);
            builder.AddAttribute(sequence + 1, "DataLabel", columnProperty.ColumnTitle);
            // The cell text comes from GetValue, given the row object, the column's property name
            // and the cached property array. For example, the CFName column on a CustomFieldData
            // row uses customFieldDataProps.
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(td => td.AddContent(sequence + 3, GetValue(context, columnProperty.PropertyName, properties))));
            builder.CloseComponent();
        }
    }
    private async Task OnAddClick()
    {
        isAdding = true;
        // A fresh group becomes the selection before the dialog opens and is passed to the editor.
        // SaveAsync later reads the name and fields from SelectedCustomFieldGroup after the dialog
        // closes.
        SelectedCustomFieldGroup = new CustomFieldGroup();
        var parameters = new MudBlazor.DialogParameters();
        parameters.Add("CustomFieldGroup", SelectedCustomFieldGroup);
        parameters.Add("IsAdding", isAdding);
        var dialogResult = await ShowDialogAndGetResult<CustomFieldGroupsEditor>("Add Custom Field Group", parameters);
        // A cancelled dialog skips saving, but the new group stays as the selection.
        if (!dialogResult.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }
    }
    private async Task OnEditClick()
    {
        isAdding = false;
        // The guard checks the table's own selection, while the dialog and SaveAsync use
        // SelectedCustomFieldGroup, which is set from the table through SelectedItemChanged.
        if (table.SelectedItem == null)
        {
            DisplayError("Please select a group");
            return;
        }
        var parameters = new MudBlazor.DialogParameters();
        parameters.Add("CustomFieldGroup", SelectedCustomFieldGroup);
        parameters.Add("IsAdding", isAdding);
        var dialogResult = await ShowDialogAndGetResult<CustomFieldGroupsEditor>("Edit Custom Field Group", parameters);
        if (!dialogResult.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }
    }
    private async Task OnDeleteClick()
    {
        if (table.SelectedItem == null)
        {
            DisplayError("Please select a group");
            return;
        }
        // The message names the selected group so the user sees which one will be removed.
        var options = new MudBlazor.MessageBoxOptions
        {
            Title = "Confirm delete",
            Message = $"Are you sure you want to delete custom field group '{SelectedCustomFieldGroup.CFGroupName}'",
            YesText = "Yes, I'm sure'",
            NoText = "No, I changed my mind",
        };
        var answer = await ShowDialogMessageBox(options);
        // Only an answer equal to true leads to Delete. Any other result leaves the group
        // untouched.
        if (answer == true)
        {
            await Delete();
        }
    }
    #endregion
}
