/*
 * Shows a MudBlazor dialog for creating or editing a description template: a title, plus HTML
 * edited in a rich text editor into which stored tags can be inserted. On initialization it loads
 * the available tags through the API helper, sorts them by Description for the picker, and records
 * the starting HTML. Inputs write straight into Model as they change, and the Insert button calls
 * into the editor through a captured component reference. Save validates the title and HTML, then
 * closes with an empty Ok result. Cancel puts back the recorded HTML before closing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;
public class DescriptionTemplatesEditor : BasePage
{
    [Parameter] // this is how we pass our DescriptionTemplate Object to this component
    public DescriptionTemplate Model { get; set; }
    [Parameter] // this is how we set if we are adding a new DescriptionTemplate
    public bool IsAdding { get; set; }
    [Parameter] // our callback to be called on close
    public EventCallback<bool> OnClose { get; set; }

    /// <summary>
    /// Stays null until the tag fetch succeeds; BuildRenderTree leaves the picker out while it is
    /// null, so a failed fetch shows no picker.
    /// </summary>
    List<DescriptionTemplateTag> AvailableTags;
    /// <summary>
    /// Holds the picker's current choice; it stays null until a tag is chosen, and while it is null
    /// Insert does nothing.
    /// </summary>
    DescriptionTemplateTag SelectedTag;
    /// <summary>
    /// Holds the HTML as it was when the dialog opened; OnCancel uses it to restore
    /// Model.HTMLContent.
    /// </summary>
    string originalHTML;

    /// <summary>
    /// Filled by the reference capture in BuildRenderTree once the editor renders; OnInsertTagClick
    /// inserts into the editor through it.
    /// </summary>
    RichTextEditor htmlEditor;

    public DescriptionTemplatesEditor() : base(true)
    {
    }

    /// <summary>
    /// Runs base initialization first, then the tag fetch, and only then captures originalHTML;
    /// Model must already be set here because Model.HTMLContent is read.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // calling await on the base class to help avoid issues with early processing
        await base.OnInitializedAsync().ConfigureAwait(false);
        // getting all tags we can insert
        await GetListOfAvailableTags().ConfigureAwait(false);
        originalHTML = Model.HTMLContent;
    }

    private async Task GetListOfAvailableTags()
    {
        var resp = await ApiHelper.GetDescriptionTemplateTags().ConfigureAwait(false);

        // ProcessResponse decides success; on failure the response's error messages are shown and
        // AvailableTags stays null.
        if (ProcessResponse(resp))
        {
            AvailableTags = JTokenToDotNetObject.Convert<List<DescriptionTemplateTag>>(resp);
            // Sorts by Description with string CompareTo, so the picker lists tags by their
            // description, for example "Footer" before "Header".
            AvailableTags.Sort((x, y) => x.Description.CompareTo(y.Description));
        }
        else
        {
            DisplayError(resp.GetErrorMessages());
        }
    }

    // validates the response from the child dialog - This is called when we are creating a NEW Description Template
    private bool IsValidForNew()
    {
        // check if we have a Title
        if (string.IsNullOrWhiteSpace(Model.Title))
        {
            // Title is checked before HTML and the first failure stops the check, so with both
            // empty only the title message is shown.
            DisplayError("Title must be selected");
            return false;
        }
        // check if we have Html
        if (string.IsNullOrWhiteSpace(Model.HTMLContent))
        {
            DisplayError("HTML must be entered");
            return false;
        }
        // return true since we have all the data we need
        return true;
    }

    // validates the response from the child dialog - This is called when we are editing
    private bool IsValidForEdit()
    {
        // Editing a template applies the same rules as creating one.
        return IsValidForNew();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // The dialog spans the window width less 64px and 80% of the viewport height, leaving room
        // for the 50vh editor below the title and tag picker.
        builder.AddComponentParameter(1, "Style", "max-width:calc(100% - 64px);height:80vh;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                // title of the template
                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(8);
                    item.AddComponentParameter(9, "Margin", Margin.Dense);
                    item.AddComponentParameter(10, "Label", "Title");
                    item.AddComponentParameter(11, "Variant", Variant.Outlined);
                    item.AddComponentParameter(12, "Value", Model.Title);
                    item.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Title = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(14, "\r\n            ");

                // list of tags we can insert
                grid.OpenComponent<MudItem>(15);
                grid.AddComponentParameter(16, "xs", 12);
                // On md and wider the picker takes 10 of the 12 columns and the Insert button the
                // other 2, so they share a row; below md each takes a full row.
                grid.AddComponentParameter(17, "md", 10);
                grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                {
                    // The picker renders only after the tags have loaded. The Insert button beside
                    // it renders either way.
                    if (AvailableTags != null)
                    {
                        item.OpenComponent<MudSelect<DescriptionTemplateTag>>(19);
                        item.AddComponentParameter(20, "Margin", Margin.Dense);
                        item.AddComponentParameter(21, "Label", "Tags you can insert");
                        item.AddComponentParameter(22, "Variant", Variant.Outlined);
                        item.AddComponentParameter(23, "Value", SelectedTag);
                        item.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<DescriptionTemplateTag>(this, value => { SelectedTag = value; }));
                        item.AddAttribute(25, "ChildContent", (RenderFragment)(select =>
                        {
                            foreach (var tag in AvailableTags)
                            {
                                // Every item in the loop reuses sequence 26; Blazor matches
                                // repeated frames by sequence and position, so a fixed number
                                // inside a loop is expected.
                                select.OpenComponent<MudSelectItem<DescriptionTemplateTag>>(26);
                                // Each option's value is the tag object itself, so SelectedTag
                                // receives the chosen instance from AvailableTags.
                                select.AddComponentParameter(27, "Value", tag);
                                select.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, tag.Description)));
                                select.CloseComponent();
                            }
                        }));
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(30, "\r\n            ");

                // insert button
                grid.OpenComponent<MudItem>(31);
                grid.AddComponentParameter(32, "xs", 12);
                grid.AddComponentParameter(33, "md", 2);
                grid.AddComponentParameter(34, "Style", "margin-top:4px");
                grid.AddAttribute(35, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(36);
                    item.AddComponentParameter(37, "Color", Color.Secondary);
                    item.AddComponentParameter(38, "Variant", Variant.Outlined);
                    item.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnInsertTagClick));
                    item.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Insert")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(42, "\r\n            ");

                // html editor
                grid.OpenComponent<MudItem>(43);
                grid.AddComponentParameter(44, "xs", 12);
                grid.AddAttribute(45, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudPaper>(46);
                    // The fixed 50vh paper height gives the editor its area inside the 80vh
                    // dialog.
                    item.AddComponentParameter(47, "Style", "height:50vh;");
                    item.AddAttribute(48, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<RichTextEditor>(49);
                        paper.AddComponentParameter(50, "Value", Model.HTMLContent);
                        paper.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Model.HTMLContent = v; }));
                        paper.AddComponentParameter(52, "PlaceholderText", "Enter HTML of description template");
                        // The reference is assigned during rendering, so htmlEditor is null until
                        // the editor has rendered for the first time.
                        paper.AddComponentReferenceCapture(53, value => { htmlEditor = (RichTextEditor)value; });
                        paper.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(54, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(55);
            actions.AddComponentParameter(56, "Color", Color.Primary);
            actions.AddComponentParameter(57, "Variant", Variant.Filled);
            actions.AddComponentParameter(58, "Class", "my-3");
            actions.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            actions.AddAttribute(60, "ChildContent", (RenderFragment)(text => text.AddContent(61, "Save")));
            actions.CloseComponent();
            actions.AddMarkupContent(62, "\r\n        ");
            actions.OpenComponent<MudButton>(63);
            actions.AddComponentParameter(64, "Color", Color.Secondary);
            actions.AddComponentParameter(65, "Variant", Variant.Outlined);
            actions.AddComponentParameter(66, "Class", "ml-0 ml-lg-3 ml-md-3 my-3");
            actions.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, "Cancel")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }

    [CascadingParameter] MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// A failed check leaves the dialog open for correction; a passing check closes it with Ok and
    /// a null payload, since the edits already live in Model.
    /// </summary>
    void OnSave()
    {
        if (IsAdding)
        {
            if (IsValidForNew())
            {
                MudDialog.Close(DialogResult.Ok<object>(null));
            }
        }
        else
        {
            if (IsValidForEdit())
            {
                MudDialog.Close(DialogResult.Ok<object>(null));
            }
        }
    }

    void OnCancel()
    {
        // Restores the HTML captured at initialization; a null original becomes an empty string,
        // so a template that opened with null HTML holds "" after Cancel.
        Model.HTMLContent = originalHTML ?? string.Empty;
        MudDialog.Close(DialogResult.Cancel());
    }

    /// <summary>
    /// Does nothing until a tag is selected. A system tag goes in as a placeholder of the form
    /// [[TagName]], so TagName Price inserts [[Price]]; any other tag inserts its own stored HTML.
    /// </summary>
    async Task OnInsertTagClick()
    {
        if (SelectedTag != null)
        {
            if (SelectedTag.IsSystem)
            {
                await htmlEditor.InsertText($"[[{SelectedTag.TagName}]]");
            }
            else
            {
                await htmlEditor.InsertText(SelectedTag.HTMLContent);
            }
        }
    }
}
