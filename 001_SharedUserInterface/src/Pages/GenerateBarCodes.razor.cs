/*
 * Asks the API for barcode data for a set of listings when the page initialises and shows the
 * reply as a table, one row per item, ending in a QR code image. The route supplies IsTemplate,
 * while the selection comes in through the Ids, AllSelected and Query parameters.
 * OnInitializedAsync turns these into a GenerateBarCodesRequest and stores the converted reply in
 * response. BuildRenderTree shows a spinner while response is null and the table once it is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Pages;

[Route("/GenerateBarCodes/{IsTemplate:bool}")]
public class GenerateBarCodes : SharedUserInterface.Shared.BasePage
{
    /// <summary>
    /// Width used for every QR code image in the table.
    /// </summary>
    private readonly int imageWidth = 200;
    private GenerateBarCodesResponse? response;

    [Parameter]
    public bool IsTemplate { get; set; }

    [Parameter]
    public List<long>? Ids { get; set; }

    [Parameter]
    public bool AllSelected { get; set; }

    [Parameter]
    public string? Query { get; set; }

    public GenerateBarCodes() : base(true) { }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        // When AllSelected is true, the explicit id list is replaced by null and
        // ProcessAllEligible is set, so the request carries either ids or the all flag, not both.
        // Query is passed in either case.
        GenerateBarCodesRequest request = new GenerateBarCodesRequest()
        {
            ListingIds = AllSelected ? null : Ids,
            IsTemplate = IsTemplate,
            ProcessAllEligible = AllSelected,
            Query = Query
        };

        ApiResponse apiResponse = await ApiHelper.GenerateBarCodes(request);
        // On failure response stays null, so the spinner keeps showing alongside the error.
        if (ProcessResponse(apiResponse))
        {
            response = JTokenToDotNetObject.Convert<GenerateBarCodesResponse>(apiResponse);
        }
        else
        {
            DisplayError(apiResponse.GetErrorMessages());
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>BarCodes</h3>");
        if (response == null)
        {
            builder.OpenComponent<MudProgressCircular>(1);
            builder.AddAttribute(2, "Color", Color.Primary);
            builder.AddAttribute(3, "Indeterminate", true);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudTable<BarCodeData>>(4);
        // Each element of response.BarCodes becomes one row through RowTemplate.
        builder.AddAttribute(5, "Items", response.BarCodes);
        builder.AddAttribute(6, "Hover", true);
        builder.AddAttribute(7, "Breakpoint", Breakpoint.Sm);
        builder.AddAttribute(8, "Dense", true);
        builder.AddAttribute(9, "Striped", true);
        builder.AddAttribute(10, "HeaderContent", (RenderFragment)(headerBuilder =>
        {
            // The header start sequences are four apart because AddHeaderCell uses sequence,
            // sequence + 1 and sequence + 2. For example, Title at 15 uses 15, 16 and 17, leaving
            // no overlap with Id Type at 19.
            AddHeaderCell(headerBuilder, 11, "Listing Id");
            AddHeaderCell(headerBuilder, 15, "Title");
            AddHeaderCell(headerBuilder, 19, "Id Type");
            AddHeaderCell(headerBuilder, 23, "Id Value");
            AddHeaderCell(headerBuilder, 27, "QR Code");
        }));
        builder.AddAttribute(30, "RowTemplate", (RenderFragment<BarCodeData>)(context => rowBuilder =>
        {
            rowBuilder.OpenComponent<MudTd>(31);
            rowBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(33, context.ListingId);
            }));
            rowBuilder.CloseComponent();
            rowBuilder.OpenComponent<MudTd>(35);
            rowBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(37, context.Title);
            }));
            rowBuilder.CloseComponent();
            rowBuilder.OpenComponent<MudTd>(39);
            rowBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(41, context.IDType);
            }));
            rowBuilder.CloseComponent();
            rowBuilder.OpenComponent<MudTd>(43);
            rowBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.AddContent(45, context.IDValue);
            }));
            rowBuilder.CloseComponent();
            rowBuilder.OpenComponent<MudTd>(47);
            rowBuilder.AddAttribute(48, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.OpenElement(49, "img");
                // QRCode is treated as base64 PNG data and embedded inline as a data URL, so no
                // separate image request is needed.
                cellBuilder.AddAttribute(50, "src", "data:image/png;base64, " + context.QRCode);
                // With imageWidth at 200, this yields the attribute value "200 px".
                cellBuilder.AddAttribute(51, "width", imageWidth.ToString() + " px");
                cellBuilder.AddAttribute(52, "alt", "QR Code");
                cellBuilder.AddAttribute(53, "loading", "lazy");
                cellBuilder.CloseElement();
            }));
            rowBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits one MudTh header cell with its text, using three consecutive sequence numbers that
    /// start at the given one.
    /// </summary>
    private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(cellBuilder =>
        {
            cellBuilder.AddContent(sequence + 2, text);
        }));
        builder.CloseComponent();
    }
}
