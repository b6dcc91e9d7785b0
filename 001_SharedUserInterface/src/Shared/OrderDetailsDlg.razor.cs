/*
 * Builds the dialog's markup once initialization has finished. It renders a MudDialog whose
 * content is an OrderDetails component bound to OrderId, and whose action row holds five buttons.
 * Save calls OnSave, and Cancel closes the dialog through the cascaded dialog instance. Mark Paid,
 * Mark Shipped and Enter Tracking Info call their own handlers; the first two are disabled by the
 * paid and shipped flags. Parameters and state come from the class's other partial declaration.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared;

public partial class OrderDetailsDlg
{
    /// <summary>
    /// This holds the OrderDetails instance, which the reference capture assigns when that child is
    /// rendered.
    /// </summary>
    private OrderDetails OrderDetailsRef;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing renders until initialization has finished; OrderDetails loads the order's
        // transactions by its OrderId.
        if (isInitialized)
        {
            // The integers are sequence numbers that the renderer uses to match frames between
            // renders. Each must stay unique and constant for its call site, so new frames need
            // fresh numbers rather than a renumbering.
            __builder.OpenComponent<MudDialog>(0);
            __builder.AddComponentParameter(1, "Class", "w-sm-100 h-sm-100");
            __builder.AddAttribute(2, "DialogContent", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<OrderDetails>(3);
                // Only the id is passed, not Order, so OrderDetails receives OrderId even when the
                // dialog was given an Order directly.
                __builder2.AddComponentParameter(4, "OrderId", OrderId);
                __builder2.AddComponentReferenceCapture(5, __value => OrderDetailsRef = (OrderDetails)__value);
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(6, "DialogActions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenComponent<MudButton>(7);
                __builder2.AddComponentParameter(8, "Color", Color.Primary);
                __builder2.AddComponentParameter(9, "Variant", Variant.Filled);
                // Because this is the receiver, the click is dispatched through this component's
                // own event handling.
                __builder2.AddComponentParameter(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                __builder2.AddAttribute(11, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(12, "Save")));
                __builder2.CloseComponent();
                // Whitespace between the buttons keeps the spacing of the markup source.
                __builder2.AddMarkupContent(13, "\r\n            ");
                __builder2.OpenComponent<MudButton>(14);
                __builder2.AddComponentParameter(15, "Color", Color.Secondary);
                __builder2.AddComponentParameter(16, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMarkPaid));
                // The flag is read on each render, so a new PaidTime shows here only after the
                // dialog renders again.
                __builder2.AddComponentParameter(18, "Disabled", IsOrderPaid);
                __builder2.AddAttribute(19, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(20, "Mark Paid")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(21, "\r\n            ");
                __builder2.OpenComponent<MudButton>(22);
                __builder2.AddComponentParameter(23, "Color", Color.Secondary);
                __builder2.AddComponentParameter(24, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMarkShipped));
                // The Mark Shipped button is disabled once ShippedTime is set, mirroring Mark
                // Paid.
                __builder2.AddComponentParameter(26, "Disabled", IsOrderShipped);
                __builder2.AddAttribute(27, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(28, "Mark Shipped")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(29, "\r\n            ");
                __builder2.OpenComponent<MudButton>(30);
                __builder2.AddComponentParameter(31, "Color", Color.Secondary);
                __builder2.AddComponentParameter(32, "Variant", Variant.Outlined);
                __builder2.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEnterTrackingInfo));
                // There is no Disabled parameter here, so Enter Tracking Info is enabled whatever
                // the order's state.
                __builder2.AddAttribute(34, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(35, "Enter Tracking Info")));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(36, "\r\n            ");
                __builder2.OpenComponent<MudButton>(37);
                __builder2.AddComponentParameter(38, "Color", Color.Secondary);
                __builder2.AddComponentParameter(39, "Variant", Variant.Outlined);
                // OnCancel closes the dialog with a canceled result through the cascaded
                // MudDialogInstance.
                __builder2.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                __builder2.AddAttribute(41, "ChildContent", (RenderFragment)(__builder3 => __builder3.AddContent(42, "Cancel")));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
        }
    }
}
