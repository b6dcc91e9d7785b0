/*
 * Shows the user-defined invoice template tags in a table with Add, Edit and Delete toolbar
 * buttons, backed by API calls through ApiHelper. OnInitializedAsync builds the two table columns
 * and calls Show, which loads the list into AvailableModels; until that list exists the page
 * renders only a Loading component. Add and Edit put a new or copied tag in SelectedModel, open
 * InvoiceTemplateTagsEditor with it, and on confirm call SaveAsync, which creates or updates
 * depending on isAdding. Delete asks for confirmation first. Every successful change reloads the
 * whole list through Show. SelectedModel is shared between the table's selection binding and these
 * handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages;

[Route("/InvoiceTemplateTags")]
public class InvoiceTemplateTags : BasePage
{
    private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
    private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
    private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

    /// <summary>
    /// Stays null until a fetch succeeds, and null is what makes the page render Loading. If the
    /// first fetch fails, the page keeps showing Loading.
    /// </summary>
    private List<InvoiceTemplateTag> AvailableModels;
    /// <summary>
    /// Holds the table's selected row, or the new or copied instance handed to the editor dialog.
    /// SaveAsync reads its fields after the dialog closes.
    /// </summary>
    private InvoiceTemplateTag SelectedModel { get; set; }
    /// <summary>
    /// Set by OnAddClick and OnEditClick just before the dialog opens; SaveAsync uses it to choose
    /// between create and update.
    /// </summary>
    private bool isAdding;
    private readonly List<ColumnProperty> AvailableColumns = [];
    /// <summary>
    /// Read once in the constructor and passed to GetValue for every cell, so reflection over
    /// InvoiceTemplateTag is not repeated on each render.
    /// </summary>
    private readonly System.Reflection.PropertyInfo[] props;
    /// <summary>
    /// Filled in by the reference capture in BuildRenderTree and passed to SetRowStyle for each
    /// row.
    /// </summary>
    private MudTable<InvoiceTemplateTag> table;

    public InvoiceTemplateTags() : base(true)
    {
        var type = typeof(InvoiceTemplateTag);
        props = type.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        BuildListOfColumns();
        // On a new page instance AvailableModels is null, so the first initialization always
        // fetches.
        if (AvailableModels == null || AvailableModels.Count == 0)
        {
            await Show().ConfigureAwait(false);
        }
    }

    private async Task Show()
    {
        var response_o = await ApiHelper.GetUserDefinedInvoiceTemplateTags().ConfigureAwait(false);
        // ProcessResponse decides success; only then is the JSON response converted into the tag
        // list.
        if (ProcessResponse(response_o))
        {
            AvailableModels = JTokenToDotNetObject.Convert<List<InvoiceTemplateTag>>(response_o);
            ConsoleWriteLine($"# of available user defined description template tags: {AvailableModels.Count}");
        }
        else
        {
            DisplayError(response_o.GetErrorMessages());
        }
    }

    /// <summary>
    /// The order of these entries sets both the header order and the cell order. PropertyName
    /// serves as the sort label and as the property looked up by GetValue. Each call appends, so a
    /// second call would duplicate both columns.
    /// </summary>
    private void BuildListOfColumns()
    {
        var colProp = new ColumnProperty
        {
            PropertyName = "TagName",
            ColumnTitle = Localizer["Tag Name"],
            DataType = DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableColumns.Add(colProp);

        colProp = new ColumnProperty
        {
            PropertyName = "Description",
            ColumnTitle = Localizer["Description"],
            DataType = DordaNix.Library.Types.DataTypeEnum.String
        };
        AvailableColumns.Add(colProp);
    }

    private async Task<bool> SaveAsync()
    {
        // Only these three fields are sent; the request is built from whatever the editor left in
        // SelectedModel.
        InvoiceTemplateTagRequest request = new()
        {
            TagName = SelectedModel.TagName,
            Description = SelectedModel.Description,
            HTMLContent = SelectedModel.HTMLContent
        };

        // An update is keyed by the TagName of the edited copy, not by the row originally
        // selected.
        var response_o = isAdding ? await ApiHelper.CreateInvoiceTemplateTag(request).ConfigureAwait(false)
                                    : await ApiHelper.UpdateInvoiceTemplateTag(SelectedModel.TagName, request).ConfigureAwait(false);

        if (!ProcessResponse(response_o))
        {
            DisplayError(response_o.GetErrorMessages());
            return false;
        }

        // Reloads the full list from the server instead of patching the local list.
        // StateHasChanged runs through InvokeAsync because ConfigureAwait(false) can resume
        // outside the renderer's context.
        await Show().ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        DisplaySuccess("Invoice Template Tag successfully saved");

        return true;
    }

    private async Task Delete()
    {
        var response_o = await ApiHelper.DeleteInvoiceTemplateTag(SelectedModel.TagName).ConfigureAwait(false);
        if (!ProcessResponse(response_o))
        {
            DisplayError("An error occurred while deleting. Error: " + response_o.GetErrorMessages());
            return;
        }

        // The deleted tag is no longer a row, so Edit and Delete need a new choice.
        SelectedModel = null;
        await Show().ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        DisplaySuccess("Invoice Template Tag successfully deleted");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            // Loading uses sequence 68, above every other number in this method, so it cannot
            // collide with the table or toolbar frames.
            if (AvailableModels == null)
            {
                content.OpenComponent<Loading>(68);
                content.CloseComponent();
                return;
            }

            content.OpenComponent<MudGrid>(3);
            content.AddComponentParameter(4, "Spacing", 1);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddComponentParameter(7, "xs", 12);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudToolBar>(9);
                    item.AddAttribute(10, "ChildContent", (RenderFragment)(toolbar =>
                    {
                        toolbar.OpenComponent<MudSpacer>(11);
                        toolbar.CloseComponent();
                        // The starting numbers are 10 apart because RenderToolbarButton uses
                        // sequence through sequence+8. The three buttons therefore take 13–21,
                        // 23–31 and 33–41, which ends below the table's 42.
                        RenderToolbarButton(toolbar, 13, "Add", AddIcon, OnAddClick);
                        RenderToolbarButton(toolbar, 23, "Edit", EditIcon, OnEditClick);
                        RenderToolbarButton(toolbar, 33, "Delete", DeleteIcon, OnDeleteClick);
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();

            content.OpenComponent<MudTable<InvoiceTemplateTag>>(42);
            content.AddComponentParameter(43, "Items", AvailableModels);
            content.AddComponentParameter(44, "Dense", false);
            content.AddComponentParameter(45, "Hover", true);
            content.AddComponentParameter(46, "Striped", true);
            content.AddComponentParameter(47, "Outlined", true);
            content.AddComponentParameter(48, "FixedHeader", true);
            content.AddComponentParameter(49, "Height", "60vh");
            content.AddComponentParameter(50, "Virtualize", true);
            content.AddComponentParameter(51, "Style", "border:none;border-top:1px solid var(--a-clr);");
            // The row index is ignored; styling depends only on the captured table and the row
            // model.
            content.AddComponentParameter(52, "RowStyleFunc", new Func<InvoiceTemplateTag, int, string>((model, index) => SetRowStyle(table, model)));
            // SelectedItem and SelectedItemChanged together bind the table selection two-way to
            // SelectedModel.
            content.AddComponentParameter(53, "SelectedItem", SelectedModel);
            content.AddComponentParameter(54, "SelectedItemChanged", EventCallback.Factory.Create<InvoiceTemplateTag>(this, value => SelectedModel = value));
            content.AddComponentParameter(55, "HeaderContent", (RenderFragment)RenderHeader);
            // Each row model is turned into a fragment that renders one MudTd for each entry in
            // AvailableColumns.
            content.AddComponentParameter(62, "RowTemplate", (RenderFragment<InvoiceTemplateTag>)(model => row => RenderRow(row, model)));
            content.AddComponentReferenceCapture(67, reference => table = (MudTable<InvoiceTemplateTag>)reference);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Uses nine consecutive sequence numbers from the starting value. For example, 13 gives the
    /// tooltip 13, Text 14, ChildContent 15, the icon button 16 and its parameters 17–21.
    /// </summary>
    private void RenderToolbarButton(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddComponentParameter(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(sequence + 3);
            tooltip.AddComponentParameter(sequence + 4, "Icon", icon);
            tooltip.AddComponentParameter(sequence + 5, "Color", Color.Primary);
            tooltip.AddComponentParameter(sequence + 6, "Size", Size.Medium);
            tooltip.AddComponentParameter(sequence + 7, "Class", "mx-2");
            tooltip.AddComponentParameter(sequence + 8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        foreach (var columnProperty in AvailableColumns)
        {
            // A column without a PropertyName gets an empty sort label rather than null.
            var sortLabel = columnProperty.PropertyName ?? "";
            builder.OpenComponent<MudTh>(56);
            builder.AddAttribute(57, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTableSortLabel<InvoiceTemplateTag>>(58);
                header.AddComponentParameter(59, "SortLabel", sortLabel);
                header.AddAttribute(60, "ChildContent", (RenderFragment)(label => label.AddContent(61, columnProperty.ColumnTitle)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    private void RenderRow(RenderTreeBuilder builder, InvoiceTemplateTag model)
    {
        foreach (var columnProperty in AvailableColumns)
        {
            builder.OpenComponent<MudTd>(63);
            builder.AddComponentParameter(64, "DataLabel", columnProperty.ColumnTitle);
            // The displayed value is read by property name through the cached props array, so
            // PropertyName must match an InvoiceTemplateTag property.
            builder.AddAttribute(65, "ChildContent", (RenderFragment)(cell => cell.AddContent(66, GetValue(model, columnProperty.PropertyName, props))));
            builder.CloseComponent();
        }
    }

    private async Task OnAddClick()
    {
        isAdding = true;
        // Starts from a blank tag; whatever the editor puts on this instance is what SaveAsync
        // sends.
        SelectedModel = new InvoiceTemplateTag();

        var parameters = new DialogParameters
        {
            { "Model", SelectedModel },
            { "IsAdding", isAdding }
        };

        var result = await this.ShowDialogAndGetResult<InvoiceTemplateTagsEditor>("Add Invoice Template Tag", parameters);

        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        // Cleared whether the dialog was saved or cancelled, so Edit and Delete require a fresh
        // selection in the table.
        SelectedModel = null;
    }

    private async Task OnEditClick()
    {
        // Set before the null check; when no row is selected, the method returns without opening a
        // dialog.
        isAdding = false;
        if (SelectedModel is null)
        {
            DisplayError("Please select a tag");
            return;
        }

        // The editor gets a copy, so a cancelled edit leaves the row shown in the table untouched.
        SelectedModel = SelectedModel.CreateTargetFromSource<InvoiceTemplateTag, InvoiceTemplateTag>();
        var parameters = new DialogParameters
        {
            { "Model", SelectedModel },
            { "IsAdding", isAdding }
        };

        var result = await this.ShowDialogAndGetResult<InvoiceTemplateTagsEditor>("Edit Invoice Template Tag", parameters);

        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        // Dropping the copy here also clears the table selection on the next render.
        SelectedModel = null;
    }

    private async Task OnDeleteClick()
    {
        if (SelectedModel is null)
        {
            DisplayError("Please select a tag");
            return;
        }

        // The message names the tag about to be removed so the user can confirm the right row.
        var options = new MessageBoxOptions
        {
            Title = "Confirm delete",
            Message = "Are you sure you want to delete tag '" + SelectedModel.TagName + "'",
            YesText = "Yes, I'm sure'",
            NoText = "No, I changed my mind"
        };

        var result = await ShowDialogMessageBox(options);
        // The dialog result is compared with true, so both a "No" answer and a dismissed dialog
        // skip the delete.
        if (result == true)
        {
            // Delete acts on SelectedModel, which here is still the table's selected row because
            // this path makes no copy.
            await Delete();
        }
    }
}
