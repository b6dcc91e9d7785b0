/*
 * Route page that takes comma-separated listing ids from the URL and renders SinglePageEditor for
 * them with IsTemplate false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUserInterface.Pages;

[Route("/ListingEditor/{SelectedListingIds}")]
public class ListingEditor : Shared.BasePage
{
    [Parameter] public string SelectedListingIds { get; set; }

    public ListingEditor() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Empty entries are dropped, so "3,,7" gives the two ids "3" and "7".
        var ids = SelectedListingIds.Split(",", StringSplitOptions.RemoveEmptyEntries);
        builder.OpenComponent<Shared.ListingEditor.SinglePageEditor>(0);
        builder.AddComponentParameter(1, "Ids", ids);
        builder.AddComponentParameter(2, "IsTemplate", false);
        builder.CloseComponent();
    }
}
