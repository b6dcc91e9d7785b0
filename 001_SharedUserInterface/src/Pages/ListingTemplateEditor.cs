/*
 * Takes a comma-separated list of listing ids from the URL and renders a SinglePageEditor for them
 * with IsTemplate set. The route segment binds to SelectedListingIds, which is split into an array
 * again on each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Shared;
using SharedUserInterface.Shared.ListingEditor;
using System.Threading.Tasks;

namespace SharedUserInterface.Pages {
    [Route("/ListingTemplateEditor/{SelectedListingIds}")]
    public class ListingTemplateEditor : BasePage {
        [Parameter]
        public string SelectedListingIds { get; set; }

        public ListingTemplateEditor() : base(true) {
        }

        protected override async Task OnInitializedAsync() {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            // Empty entries are dropped, so "3,,7," gives ["3","7"].
            string[] ids = SelectedListingIds.Split(",", System.StringSplitOptions.RemoveEmptyEntries);
            // The fixed sequence numbers 0 to 2 let the renderer match frames between renders.
            __builder.OpenComponent<SinglePageEditor>(0);
            __builder.AddComponentParameter(1, "Ids", ids);
            __builder.AddComponentParameter(2, "IsTemplate", true);
            __builder.CloseComponent();
        }
    }
}
