/*
 * Lists user-defined description template tags in a MudBlazor table and lets the user add, edit or
 * delete them through an editor dialog and a confirmation box. Initialization builds the two
 * column definitions, then Show fetches the tag list from the API into AvailableModels; until that
 * list is non-null the page renders only a loading component. The toolbar handlers set isAdding
 * and SelectedModel, open the dialog, and on confirmation SaveAsync sends a create or update
 * request keyed by tag name. Show then reloads the whole list and the page re-renders. The table's
 * selected-row binding is what fills SelectedModel for Edit and Delete.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

[Route("/DescriptionTemplateTags")]
public class DescriptionTemplateTags : BasePage
{
    /// <summary>
    /// SVG path markup passed unchanged as the Icon parameter of the three toolbar buttons built in
    /// RenderToolBarContent.
    /// </summary>
    const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
    const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

    /// <summary>
    /// Property metadata of DescriptionTemplateTag, read once per page instance and handed to
    /// GetValue so each cell can look up its value by the column's PropertyName.
    /// </summary>
    readonly PropertyInfo[] props;

    /// <summary>
    /// Null until the first successful load, and while null the page renders only the loading
    /// component; every successful Show replaces the whole list.
    /// </summary>
    List<DescriptionTemplateTag> AvailableModels;
    /// <summary>
    /// Set by the table's SelectedItemChanged callback or by OnAddClick, and cleared after each add
    /// or edit dialog; Edit and Delete refuse to run while it is null.
    /// </summary>
    private DescriptionTemplateTag SelectedModel { get; set; }
    /// <summary>
    /// Shared by the header and row renderers, so header cells and data cells always come out in
    /// the same order.
    /// </summary>
    List<ColumnProperty> AvailableColumns { get; } = new();
    /// <summary>
    /// Captured from the rendered table and passed to SetRowStyle for every row.
    /// </summary>
    MudTable<DescriptionTemplateTag> table;

    /// <summary>
    /// Chooses create versus update in SaveAsync; set by the Add or Edit handler just before its
    /// dialog opens.
    /// </summary>
    bool isAdding;

    public DescriptionTemplateTags() : base(true)
    {
        Type t = typeof(DescriptionTemplateTag);
        props = t.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        BuildListOfColumns();

        // Loads only when no list is present yet; a list that loaded with zero tags also counts as
        // empty and is fetched again.
        if (AvailableModels == null || AvailableModels.Count == 0)
        {
            await Show().ConfigureAwait(false);
        }
    }

    async Task Show()
    {
        var response = await ApiHelper.GetUserDefinedDescriptionTemplateTags().ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            AvailableModels = Helpers.JTokenToDotNetObject.Convert<List<DescriptionTemplateTag>>(response);
            ConsoleWriteLine($"# of available user defined description template tags: {AvailableModels.Count}");
        }
        else
        {
            // On failure AvailableModels keeps its previous value, so if the first load fails the
            // page stays on the loading component.
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// PropertyName must match a DescriptionTemplateTag property name because RenderRow looks
    /// values up by it, and ColumnTitle is the localized header text. It appends to the list, so
    /// calling it a second time would duplicate both columns.
    /// </summary>
    void BuildListOfColumns()
    {
        ColumnProperty tmp = new()
        {
            PropertyName = "TagName",
            ColumnTitle = Localizer["Tag Name"],
            DataType = global::DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableColumns.Add(tmp);

        tmp = new()
        {
            PropertyName = "Description",
            ColumnTitle = Localizer["Description"],
            DataType = global::DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableColumns.Add(tmp);
    }

    /// <summary>
    /// Copies the edited fields into a request and returns true only when the API reports success,
    /// in which case the list is reloaded before the success message is shown.
    /// </summary>
    async Task<bool> SaveAsync()
    {
        DescriptionTemplateTagRequest request = new()
        {
            TagName = SelectedModel.TagName,
            Description = SelectedModel.Description,
            HTMLContent = SelectedModel.HTMLContent
        };

        ApiResponse response;
        if (isAdding) //Add
        {
            response = await ApiHelper.CreateDescriptionTemplateTag(request).ConfigureAwait(false);
        }
        else  //Edit
        {
            // The update is addressed by the model's TagName as it stands after the dialog.
            response = await ApiHelper.UpdateDescriptionTemplateTag(SelectedModel.TagName, request).ConfigureAwait(false);
        }

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return false;
        }
        else
        {
            // Reloading replaces AvailableModels; StateHasChanged goes through InvokeAsync because
            // ConfigureAwait(false) means execution may not resume on the renderer's context.
            await Show().ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);

            DisplaySuccess("Description Template Tag successfully saved");
            return true;
        }
    }

    /// <summary>
    /// Deletes by SelectedModel.TagName, so the caller must ensure SelectedModel is not null; on
    /// success the list is reloaded and re-rendered like after a save.
    /// </summary>
    async Task Delete()
    {
        var response = await ApiHelper.DeleteDescriptionTemplateTag(SelectedModel.TagName).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());
        }
        else
        {
            await Show().ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            DisplaySuccess("Description Template Tag successfully deleted");
        }
    }

    /// <summary>
    /// Wraps all page content in a padded container; the content itself comes from
    /// RenderContainerContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderContainerContent);
        builder.CloseComponent();
    }

    void RenderContainerContent(RenderTreeBuilder builder)
    {
        // Before the first successful load only the loading indicator is emitted, and the toolbar
        // and table are skipped.
        if (AvailableModels == null)
        {
            builder.OpenComponent<Loading>(68);
            builder.CloseComponent();
            return;
        }

        // The toolbar sits in a single full-width grid item above the table.
        builder.OpenComponent<MudGrid>(3);
        builder.AddComponentParameter(4, "Spacing", 1);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(6);
            gridBuilder.AddComponentParameter(7, "xs", 12);
            gridBuilder.AddComponentParameter(8, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudToolBar>(9);
                itemBuilder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderToolBarContent);
                itemBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<DescriptionTemplateTag>>(42);
        builder.AddComponentParameter(43, "Items", AvailableModels);
        builder.AddComponentParameter(44, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<DescriptionTemplateTag>>(this, _ => OnRowClick()));
        builder.AddComponentParameter(45, "Bordered", true);
        builder.AddComponentParameter(46, "Dense", true);
        builder.AddComponentParameter(47, "Hover", true);
        builder.AddComponentParameter(48, "Striped", true);
        builder.AddComponentParameter(49, "Height", "60vh");
        builder.AddComponentParameter(50, "FixedHeader", true);
        builder.AddComponentParameter(51, "Style", "border:none;border-top:1px solid var(--a-clr);");
        // The row index is ignored; the style depends only on the captured table and the row's
        // tag.
        builder.AddComponentParameter(52, "RowStyleFunc", new Func<DescriptionTemplateTag, int, string>((item, index) => SetRowStyle(table, item)));
        // Two-way selection binding: the table reads SelectedModel and writes the clicked row back
        // into it, which is how Edit and Delete learn their target.
        builder.AddComponentParameter(53, "SelectedItem", SelectedModel);
        builder.AddComponentParameter(54, "SelectedItemChanged", EventCallback.Factory.Create<DescriptionTemplateTag>(this, value => { SelectedModel = value; }));
        builder.AddComponentParameter(55, "HeaderContent", (RenderFragment)RenderHeaderContent);
        // Each row is rendered by RenderRow with that row's tag as context.
        builder.AddComponentParameter(62, "RowTemplate", (RenderFragment<DescriptionTemplateTag>)(context => rowBuilder => RenderRow(rowBuilder, context)));
        builder.AddComponentReferenceCapture(67, value => table = (MudTable<DescriptionTemplateTag>)value);
        builder.CloseComponent();
    }

    void RenderToolBarContent(RenderTreeBuilder builder)
    {
        // The spacer takes the free width, so the three buttons follow it in Add, Edit, Delete
        // order.
        builder.OpenComponent<MudSpacer>(11);
        builder.CloseComponent();

        AddToolBarButton(builder, "Add", AddIcon, OnAddClick);
        AddToolBarButton(builder, "Edit", EditIcon, OnEditClick);
        AddToolBarButton(builder, "Delete", DeleteIcon, OnDeleteClick);
    }

    /// <summary>
    /// Renders one icon button inside a tooltip that shows text. The handler becomes an
    /// EventCallback bound to this component, so the page re-renders after the handler's task
    /// completes.
    /// </summary>
    void AddToolBarButton(RenderTreeBuilder builder, string text, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(13);
        builder.AddComponentParameter(14, "Text", text);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(tooltipBuilder =>
        {
            tooltipBuilder.OpenComponent<MudIconButton>(16);
            tooltipBuilder.AddComponentParameter(17, "Icon", icon);
            tooltipBuilder.AddComponentParameter(18, "Color", Color.Primary);
            tooltipBuilder.AddComponentParameter(19, "Size", Size.Medium);
            tooltipBuilder.AddComponentParameter(20, "Class", "mx-2");
            tooltipBuilder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltipBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One sortable header cell per column, in AvailableColumns order; the sort label is the
    /// property name, or an empty string when that is null.
    /// </summary>
    void RenderHeaderContent(RenderTreeBuilder builder)
    {
        foreach (ColumnProperty columnProperty in AvailableColumns)
        {
            string sortLabel = columnProperty.PropertyName ?? "";
            builder.OpenComponent<MudTh>(56);
            builder.AddComponentParameter(57, "ChildContent", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenComponent<MudTableSortLabel<DescriptionTemplateTag>>(58);
                headerBuilder.AddComponentParameter(59, "SortLabel", sortLabel);
                headerBuilder.AddComponentParameter(60, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(61, columnProperty.ColumnTitle)));
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// One cell per column: GetValue reads the named property from the tag through props, and
    /// DataLabel repeats the column title on the cell.
    /// </summary>
    void RenderRow(RenderTreeBuilder builder, DescriptionTemplateTag context)
    {
        foreach (ColumnProperty columnProperty in AvailableColumns)
        {
            builder.OpenComponent<MudTd>(63);
            builder.AddComponentParameter(64, "DataLabel", columnProperty.ColumnTitle);
            builder.AddComponentParameter(65, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(66, GetValue(context, columnProperty.PropertyName, props))));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Starts from a fresh tag for the dialog to fill in. SaveAsync runs only if the dialog was not
    /// cancelled, and the selection is cleared afterwards either way.
    /// </summary>
    async Task OnAddClick()
    {
        isAdding = true;
        SelectedModel = new();

        // The dialog receives this same object, so the values entered there are the ones SaveAsync
        // copies into the request.
        DialogParameters parameters = new() { { "Model", SelectedModel }, { "IsAdding", isAdding } };
        DialogResult frmDialog = await this.ShowDialogAndGetResult<DescriptionTemplateTagsEditor>("Add Description Template Tag", parameters);
        if (!frmDialog.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        SelectedModel = null;
    }

    async Task OnEditClick()
    {
        // isAdding is reset before the null check, so the next save is treated as an update.
        isAdding = false;

        if (SelectedModel == null)
        {
            DisplayError("Please select a tag");
            return;
        }

        DialogParameters parameters = new() { { "Model", SelectedModel }, { "IsAdding", isAdding } };
        DialogResult frmDialog = await this.ShowDialogAndGetResult<DescriptionTemplateTagsEditor>("Edit Description Template Tag", parameters);
        if (!frmDialog.Canceled)
        {
            await SaveAsync().ConfigureAwait(false); //Don't need the returned data, as we reload the API data
        }

        SelectedModel = null;
    }

    /// <summary>
    /// Asks for confirmation first; only an explicit true deletes, while false or null does
    /// nothing.
    /// </summary>
    async Task OnDeleteClick()
    {
        if (SelectedModel == null)
        {
            DisplayError("Please select a tag");
            return;
        }

        MessageBoxOptions options = new()
        {
            Title = "Confirm delete",
            Message = "Are you sure you want to delete tag '" + SelectedModel.TagName + "'",
            YesText = "Yes, I'm sure'",
            NoText = "No, I changed my mind"
        };
        bool? yesNo = await ShowDialogMessageBox(options);

        if (yesNo == true)
        {
            await Delete();
        }
    }

    void OnRowClick() { }
}
