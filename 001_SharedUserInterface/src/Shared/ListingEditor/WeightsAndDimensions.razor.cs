/*
 * Weights-and-dimensions section of the listing editor: reads its listing from a cascaded
 * SinglePageEditor and offers English and Metric measurement systems.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json.Serialization;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.ListingEditor;

public partial class WeightsAndDimensions : BasePage
{
    [CascadingParameter]
    public SinglePageEditor? SinglePageEditor { get; set; }

    /// <summary>
    /// Throws if no SinglePageEditor is cascaded, but a null Listing still comes back as null.
    /// </summary>
    protected ListingResponse? Listing => SinglePageEditor!.Listing!;

    protected List<string> AvailableMeasurementSystems { get; set; } = ["English", "Metric"];

    private bool IsInitialized { get; set; } = false;

    public WeightsAndDimensions() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine("Started WeightsAndDimensions->OnInitializedAsync()");

        // Stays false while the base initialization is awaited, and turns true only after it
        // completes.
        IsInitialized = false;

        await base.OnInitializedAsync().ConfigureAwait(false);

        IsInitialized = true;

        ConsoleWriteLine("Completed WeightsAndDimensions->OnInitializedAsync()");
    }

    /// <param name="firstRender"></param>
    protected override Task OnAfterRenderAsync(bool firstRender)
    {

        // Logs only on re-renders, so the first render passes through silently.
        if (!firstRender)
            ConsoleWriteLine("WeightsAndDimensions->OnAfterRenderAsync()");

        return base.OnAfterRenderAsync(firstRender);
    }
}
