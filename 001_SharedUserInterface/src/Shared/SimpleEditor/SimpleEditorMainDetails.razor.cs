/*
 * Blazor code-behind that takes a nullable listing from its parent and hands both lifecycle hooks
 * to its base page.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor;

public partial class SimpleEditorMainDetails : BasePage
{
    [Parameter]
    public ListingResponse? Listing { get; set; }

    public SimpleEditorMainDetails() : base(false) { }

    protected async override Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Forwards firstRender unchanged so the base can tell the first render apart from later ones.
    /// </summary>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender).ConfigureAwait(false);
    }
}
