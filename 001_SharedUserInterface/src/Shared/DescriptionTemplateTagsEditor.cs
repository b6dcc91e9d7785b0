/*
 * Shows a MudBlazor dialog for creating or editing one description template tag, with fields for
 * its name, description and HTML content. The render tree is built by hand. Each input's
 * ValueChanged callback writes straight into Model, so Model holds the edits as they are typed
 * rather than having them copied back on Save. Save runs validation and closes the dialog with an
 * Ok result that carries no payload, while Cancel closes it with a Cancel result. The name field
 * is locked unless IsAdding is true, and validation requires a name only in that mode.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;
/// <summary>
/// Model must be set before the first render, because BuildRenderTree reads its properties
/// directly.
/// </summary>
public class DescriptionTemplateTagsEditor : BasePage
{
    [Parameter] // this is how we pass our DescriptionTemplateTag Object to this component
    public DescriptionTemplateTag Model { get; set; }
    [Parameter] // this is how we set if we are adding a new DescriptionTemplateTag
    public bool IsAdding { get; set; }
    [Parameter] // our callback to be called on close
    public EventCallback<bool> OnClose { get; set; }

    public DescriptionTemplateTagsEditor() : base(true)
    {
    }

    // validates the response from the child dialog - This is called when we are creating a NEW DescriptionTemplateTag
    private bool IsValidForNew()
    {
        // check if we have a Name (only editable while adding)
        if (IsAdding && string.IsNullOrWhiteSpace(Model.TagName))
        {
            // Checks run in the order Name, Description, HTML and stop at the first failure, so
            // each Save shows only one error; with both Description and HTML empty, only the
            // Description message appears.
            DisplayError("Name must be entered");
            return false;
        }
        // check if we have a Description
        if (string.IsNullOrWhiteSpace(Model.Description))
        {
            DisplayError("Description must be selected");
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
        // Same rules as for a new tag; TagName is checked only when adding, since it is the
        // only field locked after creation.
        return IsValidForNew();
    }

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diff uses to match frames between renders,
    /// so each call site must keep its number and the numbers must keep increasing through the
    /// method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Inline CSS gives the dialog content a scrollable height that follows 74vh but is held
        // between 28rem and 36rem. At widths of 530px or less the dialog fills the whole screen.
        builder.AddMarkupContent(0, "<style>\r\n        .mud-dialog-content {\r\n            min-height: 28rem;\r\n            max-height: clamp(28rem, 74vh, 36rem);\r\n            overflow: auto;\r\n        }\r\n\r\n        @media (max-width: 530px) {\r\n            .mud-dialog {\r\n                width: 100%;\r\n                height: 100vh;\r\n            }\r\n\r\n            .mud-dialog-content {\r\n                min-height: 28rem;\r\n                max-height: clamp(28rem, 74vh, 36rem);\r\n                overflow: auto;\r\n            }\r\n        }\r\n    </style>\r\n    ");
        builder.OpenComponent<MudBlazor.MudDialog>(1);
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(3);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                // tag name, only editable when adding
                grid.OpenComponent<MudItem>(5);
                // xs 12 spans all 12 grid columns, so each field takes a full row at every width.
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(8);
                    item.AddComponentParameter(9, "Margin", Margin.Dense);
                    item.AddComponentParameter(10, "Label", "Name");
                    item.AddComponentParameter(11, "Variant", Variant.Outlined);
                    // The field is disabled while editing, so an existing tag keeps its name; this
                    // matches IsValidForNew, which checks TagName only while adding.
                    item.AddComponentParameter(12, "Disabled", !IsAdding);
                    item.AddComponentParameter(13, "Value", Model.TagName);
                    // The callback is created with this as its receiver, so Blazor re-renders this
                    // component after each change and Value stays in step with Model.TagName.
                    item.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.TagName = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(15, "\r\n                ");

                // tag description
                grid.OpenComponent<MudItem>(16);
                grid.AddComponentParameter(17, "xs", 12);
                grid.AddAttribute(18, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(19);
                    item.AddComponentParameter(20, "Margin", Margin.Dense);
                    item.AddComponentParameter(21, "Label", "Description");
                    item.AddComponentParameter(22, "Variant", Variant.Outlined);
                    item.AddComponentParameter(23, "Value", Model.Description);
                    item.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { Model.Description = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(25, "\r\n                ");

                // heading for the html editor
                grid.OpenComponent<MudItem>(26);
                grid.AddComponentParameter(27, "xs", 12);
                grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(29);
                    item.AddComponentParameter(30, "Typo", Typo.h6);
                    item.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Tag HTML")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(33, "\r\n                ");

                // html editor
                grid.OpenComponent<MudItem>(34);
                grid.AddComponentParameter(35, "xs", 12);
                grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                {
                    // The rich text editor is bound like the text fields: Value goes in, and
                    // ValueChanged writes the edited HTML back into Model.HTMLContent.
                    item.OpenComponent<RichTextEditor>(37);
                    item.AddComponentParameter(38, "Value", Model.HTMLContent);
                    item.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { Model.HTMLContent = v; }));
                    item.AddComponentParameter(40, "PlaceholderText", "Enter HTML of description template tag");
                    item.AddComponentParameter(41, "MaxHeight", "300px;");
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(42, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(43, "div");
            // The buttons stack in a column on small screens and sit in a right-aligned row from
            // the md breakpoint up.
            actions.AddAttribute(44, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");
            actions.OpenComponent<MudButton>(45);
            actions.AddComponentParameter(46, "Color", Color.Primary);
            actions.AddComponentParameter(47, "Variant", Variant.Filled);
            actions.AddComponentParameter(48, "Class", "mb-3");
            actions.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            actions.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, "Save")));
            actions.CloseComponent();
            actions.AddMarkupContent(52, "\r\n                ");
            actions.OpenComponent<MudButton>(53);
            actions.AddComponentParameter(54, "Color", Color.Secondary);
            actions.AddComponentParameter(55, "Variant", Variant.Outlined);
            // The left margin applies only from md up; in the stacked layout the buttons sit one
            // under the other and need no gap beside them.
            actions.AddComponentParameter(56, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
            actions.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(58, "ChildContent", (RenderFragment)(text => text.AddContent(59, "Cancel")));
            actions.CloseComponent();
            actions.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// MudBlazor cascades this when the component is shown as dialog content; OnSave and OnCancel
    /// need it to close the dialog.
    /// </summary>
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// A failed check leaves the dialog open so the fields can be corrected. Only a passing check
    /// closes it, with Ok and a null payload, since the edits themselves already live in Model.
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

    /// <summary>
    /// Only closes the dialog; values typed so far were already written into Model and stay as they
    /// are.
    /// </summary>
    void OnCancel()
    {
        MudDialog.Close(DialogResult.Cancel());
    }
}
