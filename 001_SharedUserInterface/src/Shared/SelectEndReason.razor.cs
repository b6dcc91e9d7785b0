/*
 * Shows a MudBlazor dialog where the user picks one end reason from a fixed list of radio buttons.
 * The radio group writes the choice into SelectedEndReason. That value then decides whether OK is
 * enabled, and OK returns it as the dialog result. Cancel closes the dialog without a result. Both
 * buttons act through the dialog instance that MudBlazor cascades in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess;

namespace SharedUserInterface.Shared;

public class SelectEndReason : ComponentBase
{
    [Parameter] public EventCallback<string> OnEndReasonSelected { get; set; }
    
    [Parameter] public string SelectedEndReason { get; set; }
    
    [Parameter] public EventCallback<string> SelectedEndReasonChanged { get; set; }

    /// <summary>
    /// Filled once in the constructor, and the order of the Add calls is the order shown on screen.
    /// Name is the visible label, while Value is the code that is stored and returned.
    /// </summary>
    public List<NameAndValue> AvailableEndReasons { get; set; } = new();

    public SelectEndReason()
    {
        // For example, ticking "The item was lost or broken" sets SelectedEndReason to
        // "LostOrBroken".
        AvailableEndReasons.Add(new NameAndValue { Name = "The item was lost or broken", Value = "LostOrBroken" });
        AvailableEndReasons.Add(new NameAndValue
            { Name = "The item is no longer available for sale", Value = "NotAvailable" });
        AvailableEndReasons.Add(new NameAndValue
            { Name = "There was an error in start price, Buy It Now price or reserve price", Value = "Incorrect" });
        AvailableEndReasons.Add(new NameAndValue
            { Name = "There was an error in the listing (other than price)", Value = "OtherListingError" });
        AvailableEndReasons.Add(new NameAndValue
            { Name = "Sell to highest bidder (Applies to Auctions only)", Value = "SellToHighBidder" });
        AvailableEndReasons.Add(new NameAndValue { Name = "Sold", Value = "Sold" });
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderEndReasons);
        builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
        builder.CloseComponent();
    }

    private void RenderEndReasons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudRadioGroup<string>>(0);
        builder.AddComponentParameter(1, "Value", SelectedEndReason);
        // Because the callback is created with this component as its receiver, each change
        // re-renders the component. That re-render refreshes the OK button's Disabled state
        // straight away.
        builder.AddComponentParameter(2, "ValueChanged",
            EventCallback.Factory.Create<string>(this, value => SelectedEndReason = value));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            // The sequence numbers repeat on each pass, which Blazor accepts. Without keys,
            // though, items are matched by position if the list ever changes.
            foreach (var endReason in AvailableEndReasons)
            {
                content.OpenElement(0, "div");
                content.OpenComponent<MudRadio<string>>(1);
                content.AddComponentParameter(2, "Value", endReason.Value);
                content.AddComponentParameter(3, "ChildContent",
                    (RenderFragment)(label => label.AddContent(0, endReason.Name)));
                content.CloseComponent();
                content.CloseElement();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "Variant", Variant.Filled);
        // OK stays disabled while no reason is chosen, so OkClicked only runs with a non-blank
        // SelectedEndReason in normal use. It is passed on every render: a parameter left out
        // keeps its last value.
        builder.AddComponentParameter(3, "Disabled", string.IsNullOrWhiteSpace(SelectedEndReason));
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClicked));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(0, "OK")));
        builder.CloseComponent();

        // Numbering continues at 6 so the Cancel button's frames stay distinct from the OK
        // button's.
        builder.OpenComponent<MudButton>(6);
        builder.AddComponentParameter(7, "Color", Color.Secondary);
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
        builder.CloseComponent();
    }
    
    /// <summary>
    /// Supplied only when the component is shown through MudBlazor's dialog service. Otherwise it
    /// is null, and the null-conditional calls turn both buttons into no-ops.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance? MudDialog { get; set; }

    void Cancel() => MudDialog?.Cancel();

    
    private void OkClicked()
    {
        // The result carries the Value code, such as "Sold", not the display Name.
        MudDialog?.Close(DialogResult.Ok(SelectedEndReason));
    }
}
