/*
 * Renders a MudBlazor dialog in one of two modes picked by IsConfirmDialog. It shows either a
 * delete prompt with a Delete button, or a text field prefilled from FolderName with a Save
 * button, and both modes also get a Cancel button. It talks to its host only through the cascaded
 * MudDialogInstance: Delete closes with Ok(true), Save closes with Ok holding the typed name, and
 * Cancel cancels. The text field's reference is captured while rendering, so FolderTxt is set only
 * in edit mode and stays at its default in confirm mode, where no Save button exists to read it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared;
public class ManageFoldersDialog : BasePage
{
    /// <summary>
    /// Cascaded by the surrounding dialog when this component is shown through MudBlazor's dialog
    /// service; default! only silences nullability warnings, so every button handler needs it to be
    /// set.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = default!;

    /// <summary>
    /// Handed to the text field one way, with no change callback, so typing does not update
    /// FolderName; Save reads the field's reference instead.
    /// </summary>
    [Parameter] public string FolderName { get; set; } = default!;

    [Parameter] public bool IsConfirmDialog { get; set; }

    /// <summary>
    /// Filled in by the reference capture on the text field during render; it is never assigned in
    /// confirm mode.
    /// </summary>
    private MudTextField<string> FolderTxt = default!;

    public ManageFoldersDialog() : base(true)
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudContainer>(2);
            contentBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                // In confirm mode the lambda returns early after the prompt, so the text field
                // below is never rendered and FolderTxt is never captured.
                if (IsConfirmDialog)
                {
                    containerBuilder.OpenComponent<MudText>(4);
                    containerBuilder.AddComponentParameter(5, "Typo", Typo.h6);
                    containerBuilder.AddComponentParameter(6, "GutterBottom", true);
                    containerBuilder.AddComponentParameter(7, "Color", Color.Secondary);
                    containerBuilder.AddComponentParameter(8, "Class", "pt-0 pt-lg-3 pt-md-3");
                    containerBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(10, "Are you sure to delete?");
                    }));
                    containerBuilder.CloseComponent();
                    return;
                }
                containerBuilder.OpenComponent<MudTextField<string>>(11);
                containerBuilder.AddComponentParameter(12, "Placeholder", "Enter Folder Name");
                containerBuilder.AddComponentParameter(13, "Text", FolderName);
                // Stores the rendered MudTextField instance so SaveButtonClicked can read what the
                // user typed.
                containerBuilder.AddComponentReferenceCapture(14, value => FolderTxt = (MudTextField<string>)value);
                containerBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(15, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenElement(16, "div");
            actionsBuilder.AddAttribute(17, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");
            // Repeats the mode test from the content section, so Delete appears only with the
            // prompt and Save only with the text field.
            if (IsConfirmDialog)
            {
                actionsBuilder.OpenComponent<MudButton>(18);
                actionsBuilder.AddComponentParameter(19, "Color", Color.Primary);
                actionsBuilder.AddComponentParameter(20, "Variant", Variant.Filled);
                actionsBuilder.AddComponentParameter(21, "Class", "mb-3");
                actionsBuilder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteButtonClicked));
                actionsBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(24, "Delete");
                }));
                actionsBuilder.CloseComponent();
            }
            else
            {
                actionsBuilder.OpenComponent<MudButton>(25);
                actionsBuilder.AddComponentParameter(26, "Color", Color.Primary);
                actionsBuilder.AddComponentParameter(27, "Variant", Variant.Filled);
                actionsBuilder.AddComponentParameter(28, "Class", "mb-3");
                actionsBuilder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveButtonClicked));
                actionsBuilder.AddAttribute(30, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(31, "Save");
                }));
                actionsBuilder.CloseComponent();
            }
            // Cancel is rendered in both modes, after whichever primary button was chosen.
            actionsBuilder.OpenComponent<MudButton>(32);
            actionsBuilder.AddComponentParameter(33, "Color", Color.Secondary);
            actionsBuilder.AddComponentParameter(34, "Variant", Variant.Outlined);
            actionsBuilder.AddComponentParameter(35, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
            actionsBuilder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(38, "Cancel");
            }));
            actionsBuilder.CloseComponent();
            actionsBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Closes the dialog as canceled, so the caller receives a canceled result and no data.
    /// </summary>
    private void Cancel() =>
        MudDialog.Cancel();

    private void SaveButtonClicked()
    {
        var folderName = FolderTxt.Text;
        // A null Text leaves the dialog open and does nothing; an empty string is not null, so an
        // empty field closes the dialog with Ok("").
        if (folderName is not null) MudDialog.Close(DialogResult.Ok(folderName));
    }

    /// <summary>
    /// The result carries only true and no folder name, so the caller has to know which folder the
    /// confirmation was for.
    /// </summary>
    private void DeleteButtonClicked() =>
        MudDialog.Close(DialogResult.Ok(true));
}
