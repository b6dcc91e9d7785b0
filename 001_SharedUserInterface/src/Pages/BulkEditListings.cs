/*
 * Renders the shared BulkEdit component for listings, using Ids, AllSelected and Query supplied as
 * component parameters. IsTemplate is passed as false. If nothing is selected, it shows an error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;
[Route("/BulkEditListings")]
public class BulkEditListings : BasePage
{
    [Parameter]
    public List<long> Ids { get; set; }
    [Parameter]
    public bool AllSelected { get; set; }

    [Parameter]
    public string Query { get; set; }
    
    bool isInitialized;

    public BulkEditListings() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {

        }
        finally
        {
            // Set after the base initialization completes, and also if it throws, so nothing
            // renders before that.
            isInitialized = true;
        }
    }

    protected override void BuildRenderTree (RenderTreeBuilder __builder)
    {
        if (isInitialized)
            if (AllSelected || (Ids != null && Ids.Count > 0))
            {
                    __builder.OpenComponent<Shared.BulkEdit>(0);
                    __builder.AddAttribute(1, "IdsToEdit", Ids);
                    __builder.AddAttribute(2, "AllSelected", AllSelected);
                    __builder.AddAttribute(3, "Query", Query);
                    __builder.AddAttribute(4, "IsTemplate", false);
                    __builder.CloseComponent();
            }
            else
                DisplayError("No listings selected");
    }
}
