/*
 * Code-behind that receives the listing and offers two measurement system choices, English and
 * Metric, for the component's markup to use.
 */
using Microsoft.AspNetCore.Components;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor;
public partial class SimpleEditorWeightsAndDimensions : BasePage
{
    [Parameter]
    public ListingResponse Listing { get; set; } = null!;

    private List<string> AvailableMeasurementSystems { get; set; } = new()
    {
        "English",
        "Metric"
    };
    public SimpleEditorWeightsAndDimensions() : base(false)
    {
    }
}
