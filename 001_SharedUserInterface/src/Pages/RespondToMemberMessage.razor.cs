/*
 * Shows a dialog with the member's question in a read-only field above a field for the reply. OK
 * sends the reply back through the cascaded dialog instance, and Cancel dismisses the dialog. The
 * reply field updates Response through its TextChanged callback, and OkClicked checks and returns
 * that value. Both button handlers use MudDialog, which MudBlazor cascades when this component is
 * opened through its dialog service.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/RespondToMemberMessage")]
public class RespondToMemberMessage : BasePage
{
    /// <summary>
    /// Set by the hosting dialog, not by the caller; Cancel and OkClicked both call it, so it must
    /// be present before either button is clicked.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
    [Parameter] public string Question { get; set; }
    /// <summary>
    /// Starts as null and changes only through the reply field's TextChanged callback.
    /// </summary>
    public string Response { get; set; }

    public RespondToMemberMessage() : base(true) { }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    void OkClicked()
    {
        // A null, empty or whitespace-only reply such as "   " is rejected and the dialog stays
        // open. Any other text closes the dialog with DialogResult.Ok carrying the text untrimmed,
        // so " yes " comes back with its spaces.
        if (string.IsNullOrWhiteSpace(Response)) DisplayError("Response must be entered");
        else MudDialog.Close(DialogResult.Ok(Response));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddComponentParameter(1, "Style", "max-height: 100vh;max-width:100vw;");
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(3);
            content.AddComponentParameter(4, "Spacing", 1);
            content.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(6);
                grid.AddComponentParameter(7, "xs", 12);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(9);
                    item.AddComponentParameter(10, "Placeholder", "Question");
                    item.AddComponentParameter(11, "Variant", Variant.Outlined);
                    item.AddComponentParameter(12, "Margin", Margin.Dense);
                    // Disabled keeps the question read-only, so the callback that writes back to
                    // Question does not receive user edits.
                    item.AddComponentParameter(13, "Disabled", true);
                    // Ten lines make the field a multi-line text area, which fits longer messages.
                    item.AddComponentParameter(14, "Lines", 10);
                    item.AddComponentParameter(15, "Text", Question);
                    item.AddComponentParameter(16, "TextChanged", EventCallback.Factory.Create<string>(this, value => Question = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(17, "\r\n            ");
                grid.OpenComponent<MudItem>(18);
                grid.AddComponentParameter(19, "xs", 12);
                grid.AddAttribute(20, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(21);
                    item.AddComponentParameter(22, "Placeholder", "Response");
                    item.AddComponentParameter(23, "Variant", Variant.Outlined);
                    item.AddComponentParameter(24, "Margin", Margin.Dense);
                    item.AddComponentParameter(25, "Lines", 10);
                    item.AddComponentParameter(26, "Text", Response);
                    // This callback is the only path by which typed text reaches Response.
                    item.AddComponentParameter(27, "TextChanged", EventCallback.Factory.Create<string>(this, value => Response = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(28, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(29);
            actions.AddComponentParameter(30, "Color", Color.Primary);
            actions.AddComponentParameter(31, "Variant", Variant.Filled);
            // Creating the callback with this as receiver makes the component re-render after
            // OkClicked runs, so the result of a rejected reply can show without closing the
            // dialog.
            actions.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClicked));
            actions.AddAttribute(33, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(34, "\r\n            OK\r\n        ")));
            actions.CloseComponent();
            actions.AddMarkupContent(35, "\r\n        ");
            actions.OpenComponent<MudButton>(36);
            actions.AddComponentParameter(37, "Color", Color.Secondary);
            actions.AddComponentParameter(38, "Variant", Variant.Outlined);
            actions.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actions.AddAttribute(40, "ChildContent", (RenderFragment)(button => button.AddMarkupContent(41, "\r\n            Cancel\r\n        ")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
