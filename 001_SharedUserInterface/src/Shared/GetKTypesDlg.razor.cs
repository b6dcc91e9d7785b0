/*
 * Shows a dialog with a multi-line text box where the user types comma-separated KTypes, and
 * returns them to the caller as a string array. The text field writes into the private kTypes
 * field. When Done is pressed, that text is split on commas, and the dialog closes with the pieces
 * only if at least one non-empty piece exists. Cancel closes it with a cancelled result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared;

public class GetKTypesDlg : BasePage
{
    public GetKTypesDlg() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Sequence numbers must stay fixed per source position for Blazor's diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(2);
            content.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(4);
                grid.AddAttribute(5, "Style", "width:100%");
                grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(7);
                    item.AddAttribute(8, "Label", "KTypes");
                    item.AddAttribute(9, "Placeholder", "Comma separated values");
                    item.AddAttribute(10, "Variant", Variant.Outlined);
                    item.AddAttribute(11, "Margin", Margin.Dense);
                    item.AddAttribute(12, "Lines", 10);
                    item.AddAttribute(13, "Value", kTypes);
                    item.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, value => kTypes = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        __builder.AddAttribute(15, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(16);
            actions.AddAttribute(17, "Color", Color.Primary);
            actions.AddAttribute(18, "Variant", Variant.Filled);
            actions.AddAttribute(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDone));
            actions.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, "Done")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(22);
            actions.AddAttribute(23, "Color", Color.Secondary);
            actions.AddAttribute(24, "Variant", Variant.Outlined);
            actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, "Cancel")));
            actions.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    [CascadingParameter] 
    private MudDialogInstance MudDialog { get; set; } = null!;

    /// <summary>
    /// Holds the raw text from the field; it stays null until the user types, which OnDone treats
    /// as empty.
    /// </summary>
    private string kTypes = null!;

    private void OnCancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// Null text becomes empty, and empty pieces between commas are dropped, but the pieces are not
    /// trimmed. "12,,34" gives ["12","34"], while "12, 34" gives ["12"," 34"]. Input of only commas
    /// gives zero pieces and is rejected with the dialog left open. Whitespace-only pieces such as
    /// " " are kept.
    /// </summary>
    private void OnDone()
    {
        var _kTypes = (kTypes ?? string.Empty).Split(",", StringSplitOptions.RemoveEmptyEntries);
        if (_kTypes.Length == 0)
        {
            DisplayError("Please enter at least one KType");
            return;
        }
        MudDialog.Close(MudBlazor.DialogResult.Ok(_kTypes));
    }
}
