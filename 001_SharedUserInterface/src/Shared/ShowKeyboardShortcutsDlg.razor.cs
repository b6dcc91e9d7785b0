/*
 * Shows a MudBlazor dialog with a two-column table of keyboard shortcuts, built in code with
 * RenderTreeBuilder rather than Razor markup. BuildRenderTree gives the dialog two fragments: one
 * for the table, whose rows come from a fixed list, and one for a single Ok button. When
 * IsTemplate is true, the End and Refresh rows are left out. The button cancels the cascaded
 * dialog instance.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared;

public class ShowKeyboardShortcutsDlg : BasePage
{
    /// <summary>
    /// If true, End and Refresh are not displayed.
    /// </summary>
    [Parameter] public bool IsTemplate { get; set; }

    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog; null! assumes it is set before OnCancel runs.
    /// </summary>
    [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;

    public ShowKeyboardShortcutsDlg() : base(true)
    {
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        // Each call site has its own fixed sequence number so the renderer can match frames when
        // it compares renders. The content fragment uses 2–19 and the actions fragment uses 20–26.
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderShortcutTable);
        builder.AddAttribute(20, "DialogActions", (RenderFragment)RenderDialogActions);
        builder.CloseComponent();
    }

    private void RenderShortcutTable(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSimpleTable>(2);
        builder.AddComponentParameter(3, "Style", "overflow-x: auto;");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderShortcutRows);
        builder.CloseComponent();
    }

    private void RenderShortcutRows(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(5, "<thead><tr><th>Keyboard shortcut</th><th>Function</th></tr></thead>");
        builder.OpenElement(6, "tbody");
        AddShortcutRow(builder, 7, "Alt+B", "Invoke Bulk Edit");
        AddShortcutRow(builder, 8, "Alt+D", "Invoke Duplicate");
        AddShortcutRow(builder, 9, "Alt+E", "Invoke Edit");
        AddShortcutRow(builder, 10, "Alt+Delete", "Invoke Delete");
        // A skipped row leaves a gap at sequence 11 (or 15), and the other rows keep their
        // numbers. Toggling IsTemplate therefore adds or removes only that row when renders are
        // compared.
        if (!IsTemplate)
        {
            AddShortcutRow(builder, 11, "Alt+End", "Invoke End");
        }
        AddShortcutRow(builder, 12, "Alt+L", "Invoke Select Layout");
        AddShortcutRow(builder, 13, "Alt+N", "Invoke New");
        AddShortcutRow(builder, 14, "Alt+P", "Invoke Manage Pictures");
        if (!IsTemplate)
        {
            AddShortcutRow(builder, 15, "Alt+R", "Invoke Refresh");
        }
        AddShortcutRow(builder, 16, "Alt+S", "Invoke Submit");
        AddShortcutRow(builder, 17, "Alt+T", "Search by Title contains");
        AddShortcutRow(builder, 18, "Alt+U", "Search by Sku contains");
        AddShortcutRow(builder, 19, "Alt+V", "Invoke Verify");
        builder.CloseElement();
    }

    private static void AddShortcutRow(RenderTreeBuilder builder, int sequence, string shortcut, string function)
    {
        // Each row is one markup frame, so a single sequence number covers the whole row.
        builder.AddMarkupContent(sequence, $"<tr><td>{shortcut}</td><td>{function}</td></tr>");
    }

    private void RenderDialogActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(21);
        builder.AddComponentParameter(22, "Color", Color.Primary);
        builder.AddComponentParameter(23, "Variant", Variant.Filled);
        builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(content => content.AddContent(26, "Ok")));
        builder.CloseComponent();
    }

    /// <summary>
    /// The Ok button closes the dialog through Cancel, so the caller gets a cancelled result.
    /// </summary>
    private void OnCancel() { MudDialog.Cancel(); }
}
