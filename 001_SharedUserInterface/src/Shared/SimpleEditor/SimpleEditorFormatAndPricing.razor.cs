/*
 * Renders the format and pricing section by passing the whole Listing, together with its
 * EditorSupport.AvailableDurations, to SelectFormatAndPricing inside a row wrapper. Nothing
 * renders while Listing is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor
{
    public class SimpleEditorFormatAndPricing : BasePage
    {
        public SimpleEditorFormatAndPricing() : base(false)
        {
        }

        [Parameter] public ListingResponse Listing { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Listing == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenComponent<SelectFormatAndPricing>(4);
            // The picker receives the listing object itself rather than copied values, so any
            // change it makes lands on the same instance the parent editor saves.
            builder.AddComponentParameter(5, "Listing", Listing);
            builder.AddComponentParameter(6, "AvailableDurations", Listing.EditorSupport.AvailableDurations);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
