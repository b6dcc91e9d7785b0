/*
 * Lists invoice templates in a table and offers Add, Edit, Delete and Preview buttons above it.
 * OnInitializedAsync sets up the columns and loads the list through Show, and the page shows a
 * Loading component until that list exists. Clicking a row sets SelectedModel, which Edit, Delete
 * and Preview read. Add and Edit first set isAdding and SelectedModel, then open the editor dialog
 * on that model, and SaveAsync uses both fields to choose between a create call and an update
 * call. Every successful save or delete calls Show again, which replaces the whole list.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using Syncfusion.Blazor.RichTextEditor;
using System.Reflection;
using DordaNix.Library.Api.Requests;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using static MudBlazor.CategoryTypes;
using static MudBlazor.Colors;

namespace SharedUserInterface.Pages;

[Route("/InvoiceTemplates")]
public class InvoiceTemplates : BasePage
{
    /// <summary>
    /// Stays null until a load succeeds, and the render path shows Loading while it is null, so a
    /// failed first load leaves the spinner on screen.
    /// </summary>
    private List<InvoiceTemplate>? AvailableModels;
    /// <summary>
    /// Null until a row is chosen, so the "Please select a template" checks stop Edit, Delete and
    /// Preview.
    /// </summary>
    private InvoiceTemplate? SelectedModel { get; set; }
    /// <summary>
    /// Drives both the header cells and the row cells, so a column added here shows up in both
    /// places.
    /// </summary>
    private List<ColumnProperty> AvailableColumns { get; } = new List<ColumnProperty>();
    /// <summary>
    /// Set by OnAddClick and OnEditClick before the dialog opens, and read by SaveAsync to choose
    /// between create and update.
    /// </summary>
    private bool isAdding;
    /// <summary>
    /// Read once per page instance and reused for every cell, so rendering does not repeat the
    /// reflection for each row.
    /// </summary>
    private readonly PropertyInfo[] props;
    /// <summary>
    /// Set by the component reference capture in RenderTable and passed to SetRowStyle for each
    /// row.
    /// </summary>
    private MudTable<InvoiceTemplate>? table;

    public InvoiceTemplates() : base(true)
    {
        var type = typeof(InvoiceTemplate);
        // GetProperties returns the public properties, which GetValue later matches against each
        // column's PropertyName.
        props = type.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        BuildListOfColumns();

        // On the first init the list is always null, so it is fetched; an empty list is also
        // treated as not loaded.
        if (AvailableModels == null || AvailableModels.Count == 0)
        {
            await Show().ConfigureAwait(false);
        }
    }

    private async Task Show()
    {
        // The list is replaced only when the call succeeds; on failure the earlier list and rows
        // stay as they were.
        ApiResponse response = await ApiHelper.GetInvoiceTemplates().ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            AvailableModels = JTokenToDotNetObject.Convert<List<InvoiceTemplate>>(response);
            ConsoleWriteLine($"# of available invoice templates: {AvailableModels.Count}");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    private void BuildListOfColumns()
    {
        // The table has one column only. A new column needs a PropertyName that matches an
        // InvoiceTemplate property, because cells are read by reflection on that name and the sort
        // label uses the same name.
        ColumnProperty column1 = new()
        {
            PropertyName = "Title",
            ColumnTitle = Localizer["Title"],
            DataType = DataTypeEnum.String
        };

        AvailableColumns.Add(column1);
    }

    private async Task<bool> SaveAsync()
    {
        // Only Title and HTMLContent go in the request body; for an update, TemplateId is passed
        // as a separate argument.
        InvoiceTemplateRequest request = new InvoiceTemplateRequest()
        {
            Title = SelectedModel.Title,
            HTMLContent = SelectedModel.HTMLContent
        };

        ApiResponse response;
        // For example, after OnAddClick isAdding is true, so a create is sent; after OnEditClick
        // it is false, so the copy's TemplateId is updated.
        if (isAdding)
        {
            response = await ApiHelper.CreateInvoiceTemplate(request).ConfigureAwait(false);
        }
        else
        {
            response = await ApiHelper
                .UpdateInvoiceTemplate(SelectedModel.TemplateId, request)
                .ConfigureAwait(false);
        }

        // On failure the method returns before reloading, so the table still shows its earlier
        // rows.
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());

            return false;
        }

        // Reloads the list so the table shows what the server now holds instead of the local
        // edited copy.
        await Show().ConfigureAwait(false);

        // After ConfigureAwait(false) the code may not be on the renderer's context, so
        // InvokeAsync sends StateHasChanged through the component's dispatcher.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        DisplaySuccess("Invoice Template successfully saved");

        return true;
    }

    private async Task Delete()
    {
        // OnDeleteClick has already rejected a null selection before this runs.
        ApiResponse response = await ApiHelper.DeleteInvoiceTemplate(SelectedModel.TemplateId).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
            DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());
            return;
        }

        // The deleted template is no longer a row, so Edit, Delete and Preview need a new choice.
        SelectedModel = null;
        await Show().ConfigureAwait(false);

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        DisplaySuccess("Invoice Template successfully deleted");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals for each source position, and Blazor's diff matches
        // frames between renders by them, so they must not be computed at run time.
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            // The toolbar and the table appear together, and only once a list exists.
            if (AvailableModels != null)
            {
                RenderToolbar(content);
                RenderTable(content);
            }
            else
            {
                content.OpenComponent<Loading>(78);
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
                item.AddAttribute(10, "ChildContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudSpacer>(11);
                    toolbar.CloseComponent();

                    // Each callback is created with this component as receiver, so Blazor
                    // re-renders the page after the handler finishes.
                    RenderToolButton(toolbar, "Add",
                        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));

                    RenderToolButton(toolbar, "Edit",
                        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnEditClick));

                    RenderToolButton(toolbar, "Delete",
                        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClick));

                    RenderToolButton(toolbar, "Preview",
                        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M19,3H5C3.89,3,3,3.9,3,5v14c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.11,3,19,3z M19,19H5V7h14V19z M13.5,13 c0,0.83-0.67,1.5-1.5,1.5s-1.5-0.67-1.5-1.5c0-0.83,0.67-1.5,1.5-1.5S13.5,12.17,13.5,13z M12,9c-2.73,0-5.06,1.66-6,4 c0.94,2.34,3.27,4,6,4s5.06-1.66,6-4C17.06,10.66,14.73,9,12,9z M12,15.5c-1.38,0-2.5-1.12-2.5-2.5c0-1.38,1.12-2.5,2.5-2.5 c1.38,0,2.5,1.12,2.5,2.5C14.5,14.38,13.38,15.5,12,15.5z\"/></g>",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnPreviewClick));
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Puts an icon button inside a tooltip that shows the text; icon is raw SVG markup handed to
    /// MudIconButton.
    /// </summary>
    private static void RenderToolButton(RenderTreeBuilder builder, string text, string icon, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenComponent<MudTooltip>(13);
        builder.AddAttribute(14, "Text", text);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(16);
            tooltip.AddAttribute(17, "Icon", icon);
            tooltip.AddAttribute(18, "Color", Color.Primary);
            tooltip.AddAttribute(19, "Size", Size.Medium);
            tooltip.AddAttribute(20, "Class", "mx-2");
            tooltip.AddAttribute(21, "OnClick", onClick);
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTable<InvoiceTemplate>>(52);
        // Show swaps in a new list object, and the next render passes that new list to the table
        // here.
        builder.AddAttribute(53, "Items", AvailableModels);
        builder.AddAttribute(54, "Bordered", false);
        builder.AddAttribute(55, "Hover", true);
        builder.AddAttribute(56, "Dense", true);
        builder.AddAttribute(57, "Striped", true);
        builder.AddAttribute(58, "FixedHeader", true);
        builder.AddAttribute(59, "Height", "60vh");
        // Together with the fixed Height, virtualization renders only the rows that are visible
        // instead of every template.
        builder.AddAttribute(60, "Virtualize", true);
        builder.AddAttribute(61, "Style", "border:none;border-top:1px solid var(--a-clr);");
        // On the first render table is still null, because the reference is captured after the
        // component is built; SetRowStyle receives it as it is.
        builder.AddAttribute(62, "RowStyleFunc", new Func<InvoiceTemplate, int, string>((item, index) => SetRowStyle(table, item)));
        builder.AddAttribute(63, "SelectedItem", SelectedModel);
        // Clicking a row stores that template in SelectedModel, which becomes the target of Edit,
        // Delete and Preview.
        builder.AddAttribute(64, "SelectedItemChanged", EventCallback.Factory.Create<InvoiceTemplate>(this, value => { SelectedModel = value; }));
        builder.AddAttribute(65, "HeaderContent", (RenderFragment)(header =>
        {
            foreach (ColumnProperty columnProperty in AvailableColumns)
            {
                // A column without a PropertyName gets an empty sort label instead of null.
                string sortLabel = columnProperty.PropertyName ?? "";

                header.OpenComponent<MudTh>(66);
                header.AddAttribute(67, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudTableSortLabel<InvoiceTemplate>>(68);
                    cell.AddAttribute(69, "SortLabel", sortLabel);
                    cell.AddAttribute(70, "ChildContent", (RenderFragment)(label => label.AddContent(71, columnProperty.ColumnTitle)));
                    cell.CloseComponent();
                }));
                header.CloseComponent();
            }
        }));
        builder.AddAttribute(72, "RowTemplate", (RenderFragment<InvoiceTemplate>)(context => row =>
        {
            foreach (ColumnProperty columnProperty in AvailableColumns)
            {
                row.OpenComponent<MudTd>(73);
                row.AddAttribute(74, "DataLabel", columnProperty.ColumnTitle);
                // GetValue looks up the column's property on this row by name, using the cached
                // props.
                row.AddAttribute(75, "ChildContent", (RenderFragment)(cell => cell.AddContent(76, GetValue(context, columnProperty.PropertyName, props))));
                row.CloseComponent();
            }
        }));
        builder.AddComponentReferenceCapture(77, value => table = (MudTable<InvoiceTemplate>)value);
        builder.CloseComponent();
    }

    private async Task OnAddClick()
    {
        // Set before the dialog so that the editor and the later SaveAsync both see add mode.
        isAdding = true;

        // A blank template becomes the dialog's Model, and whatever the dialog leaves in it is
        // what SaveAsync sends.
        SelectedModel = new InvoiceTemplate();

        DialogParameters parameters = new()
        {
            { "Model", SelectedModel },
            { "IsAdding", isAdding }
        };

        var result = await ShowDialogAndGetResult<InvoiceTemplatesEditor>("Add Invoice Template", parameters);

        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        // Cleared whether the dialog was saved or cancelled, so the next Edit, Delete or Preview
        // needs a fresh row choice.
        SelectedModel = null;
    }

    private async Task OnEditClick()
    {
        // Set even when the null check below returns early, so add mode never carries over from an
        // earlier click.
        isAdding = false;
        if (SelectedModel == null)
        {
            DisplayError("Please select a template");
            return;
        }

        // The editor gets a copy, so a cancelled edit leaves the row shown in the table untouched.
        SelectedModel = SelectedModel.CreateTargetFromSource<InvoiceTemplate, InvoiceTemplate>();
        DialogParameters parameters = new()
        {
            { "Model", SelectedModel },
            { "IsAdding", isAdding }
        };

        // The dialog edits the copy, and SaveAsync reads the same copy through SelectedModel.
        var result = await ShowDialogAndGetResult<InvoiceTemplatesEditor>("Edit Invoice Template", parameters);
        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        // Drops the copy; the table row no longer counts as selected for the toolbar.
        SelectedModel = null;
    }

    private async Task OnDeleteClick()
    {
        if (SelectedModel == null)
        {
            DisplayError("Please select a template");
            return;
        }

        MessageBoxOptions options = new MessageBoxOptions()
        {
            Title = "Confirm delete",
            Message = "Are you sure you want to delete template '" + SelectedModel.Title + "'",
            YesText = "Yes, I'm sure'",
            NoText = "No, I changed my mind",
        };

        // A null result, such as a dismissed box, is treated like No: only an explicit true
        // deletes.
        bool? dialogResult = await ShowDialogMessageBox(options);
        if (dialogResult == true)
        {
            await Delete();
        }
    }
    private void OnPreviewClick()
    {
        if (SelectedModel == null)
        {
            DisplayError("Please select a template");
            return;
        }

        // Preview opens a separate page keyed by TemplateId; no API call is made from here.
        NavigationManager.NavigateTo($"/PreviewInvoiceTemplate/{SelectedModel.TemplateId}");
    }
}
