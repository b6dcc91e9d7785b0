/*
 * Loads the selected template ids, the all-selected flag and the search query from shared app
 * state, then renders the shared BulkEdit component in template mode. If nothing is selected, it
 * shows an error instead. Nothing is rendered until loading has finished.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/BulkEditListingTemplates")] 
public class BulkEditListingTemplates : BasePage
{
    public List<long> Ids { get; set; }

    /// <summary>
    /// Stays false when no all-selected entry is stored, because the null result is skipped before
    /// the cast.
    /// </summary>
    bool allSelected;
    string query;

    bool isInitialized;

    public BulkEditListingTemplates() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        try
        {
            var result = await SharedUserInterface.Helpers.SharedAppState.GetStateAsync(SharedUserInterface.Helpers.AppStateKeyEnum.BulkEditListingTemplatesIds).ConfigureAwait(false);
            // A direct cast, so a null entry leaves Ids null, and a stored value of another type
            // throws InvalidCastException.
            Ids = (List<long>)result;
            var allSelectedResult = await SharedUserInterface.Helpers.SharedAppState.GetStateAsync(SharedUserInterface.Helpers.AppStateKeyEnum.AllSelected).ConfigureAwait(false);
            if(allSelectedResult!=null)
                allSelected = (bool)allSelectedResult;

            var queryResult = await SharedUserInterface.Helpers.SharedAppState.GetStateAsync(SharedUserInterface.Helpers.AppStateKeyEnum.Query).ConfigureAwait(false);
            query = (string)queryResult;
        }
        finally
        {
            // Set in finally so the page renders even if a state read throws; then Ids may be null
            // and the error branch shows.
            isInitialized = true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (isInitialized)
            if (allSelected || (Ids != null && Ids.Count>0))
            {
                        __builder.OpenComponent<Shared.BulkEdit>(0);
                        __builder.AddAttribute(1, "IdsToEdit", Ids);
                        __builder.AddAttribute(2, "AllSelected", allSelected);
                        __builder.AddAttribute(3, "Query", query);
                        // True tells BulkEdit that these ids refer to listing templates rather
                        // than listings.
                        __builder.AddAttribute(4, "IsTemplate", true);
                        __builder.CloseComponent();
            }
            else
                DisplayError("No listing templates selected");
    }
}
