/*
 * Renders the format-and-pricing section of the listing editor. Once initialization finishes, it
 * wraps a SelectFormatAndPricing component in two layout divs and gives it the cascaded editor's
 * current listing and that listing's available durations. The listing is read through the cascaded
 * SinglePageEditor rather than stored, and nothing is drawn until OnInitializedAsync has set
 * IsInitialized.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class FormatAndPricing : BasePage
    {
        /// <summary>
        /// Stays false until base initialization completes, so the render that happens while
        /// OnInitializedAsync is awaiting emits nothing.
        /// </summary>
        bool IsInitialized = false;

        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        /// <summary>
        /// Requires the cascaded SinglePageEditor; each read returns the editor's current listing.
        /// </summary>
        ListingResponse Listing
        {
            get
            {
                return SinglePageEditor.Listing;
            }
        }

        public FormatAndPricing() : base(false)
        {

        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started FormatAndPricing->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;
            ConsoleWriteLine("Completed FormatAndPricing->OnInitializedAsync()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Only re-renders are logged.
            if (!firstRender)
            {
                ConsoleWriteLine("FormatAndPricing->OnAfterRenderAsync()");
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsInitialized)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenComponent<SelectFormatAndPricing>(4);
            builder.AddComponentParameter(5, "Listing", Listing);
            // The durations come from the listing's EditorSupport, so both the listing and
            // EditorSupport must be set when this renders.
            builder.AddComponentParameter(6, "AvailableDurations", Listing.EditorSupport.AvailableDurations);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
