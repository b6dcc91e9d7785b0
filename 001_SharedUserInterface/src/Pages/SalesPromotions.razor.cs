/*
 * Registers a routed page at /SalesPromotions. On initialization it fills AvailableColumns with
 * five column definitions whose titles come from Localizer. Its render output is one fixed
 * heading, and the column list is not read during rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using SharedUserInterface.Shared;

using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;
[Route("/SalesPromotions")]
public class SalesPromotions : BasePage
{

    private List<ColumnProperty> AvailableColumns { get; set; } = [];

    public SalesPromotions() : base(true)
    {
    }

    /// <summary>
    /// The base initialization is awaited before the column list is built, so anything the base
    /// sets up during initialization is in place first.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        BuildListOfColumns();

    }
    /// <summary>
    /// Each entry pairs a data property name with a localized title, and all five are typed as
    /// String, including the start and end times. The list is never cleared, so a second call would
    /// append five duplicate entries.
    /// </summary>
    private void BuildListOfColumns()
    {
        ColumnProperty property = new()
        {
            PropertyName = "PromotionalSaleName",
            ColumnTitle = Localizer["Promotion name"],
            DataType = DataTypeEnum.String,

        };
        AvailableColumns.Add(property);

        property = new()
        {
            PropertyName = "eBayUserId",
            ColumnTitle = Localizer["eBay account"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(property);

        property = new()
        {
            PropertyName = "PromotionalSaleStartTime",
            ColumnTitle = Localizer["Start time"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(property);

        property = new()
        {
            PropertyName = "PromotionalSaleEndTime",
            ColumnTitle = Localizer["End time"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(property);
        property = new()
        {
            PropertyName = "Status",
            ColumnTitle = Localizer["Status"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(property);

    }

    /// <summary>
    /// The page renders a single markup block at sequence 0 and nothing else.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Sales Promotion - Coming soon</h3>");
    }

}
