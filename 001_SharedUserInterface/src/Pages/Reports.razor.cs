/*
 * Renders the reports page at /Reports as a single centered, rounded MudTabs container with three
 * tab panels, hosting SalesReport, SalesTaxReport and ConsignorReport in that order. The page
 * holds no state and no handlers of its own; it only builds the render tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/Reports")]
public class Reports : BasePage
{
    public Reports() : base(true) { }

    /// <summary>
    /// The integer passed to each builder call is a sequence number the Blazor renderer uses to
    /// match frames between renders; each must stay fixed and unique in this method, so adding a
    /// tab means giving its frames new numbers rather than reusing existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The style element is emitted as raw markup ahead of the tabs and adds vertical margin to
        // MudBlazor's tab toolbar; because it is a plain style block, it affects every element
        // with that class on the page.
        builder.AddMarkupContent(0, "<style>    \r\n    .mud-tabs-toolbar-inner{\r\n        margin-top:6px;\r\n        margin-bottom:6px;\r\n    }\r\n</style>\r\n\r\n");
        builder.OpenComponent<MudTabs>(1);
        builder.AddComponentParameter(2, "Rounded", true);
        builder.AddComponentParameter(3, "ApplyEffectsToContainer", true);
        builder.AddComponentParameter(4, "Class", "col-12 col-lg-6 col-md-7 mx-auto pa-6");
        builder.AddComponentParameter(5, "Centered", true);
        builder.AddComponentParameter(6, "SliderColor", Color.Secondary);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<MudTabPanel>(8);
            tabs.AddComponentParameter(9, "Text", "Sales Report");
            tabs.AddAttribute(10, "ChildContent", (RenderFragment)(panel =>
            {
                // Each panel hosts its report component with no parameters.
                panel.OpenComponent<SalesReport>(11);
                panel.CloseComponent();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(12, "\r\n    ");
            tabs.OpenComponent<MudTabPanel>(13);
            tabs.AddComponentParameter(14, "Text", "Sales Tax Report");
            tabs.AddAttribute(15, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<SalesTaxReport>(16);
                panel.CloseComponent();
            }));
            tabs.CloseComponent();
            tabs.AddMarkupContent(17, "\r\n    ");
            tabs.OpenComponent<MudTabPanel>(18);
            tabs.AddComponentParameter(19, "Text", "Consignor Report");
            tabs.AddAttribute(20, "ChildContent", (RenderFragment)(panel =>
            {
                panel.OpenComponent<ConsignorReport>(21);
                panel.CloseComponent();
            }));
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
