/*
 * Renders one service card in a Bootstrap grid column: an image beside a link and a text element.
 * The card is full width below the lg breakpoint and half width from lg up. It takes no
 * parameters, so every instance shows the same image, link target and styling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class ServicesCard : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            // col-12 col-lg-6 puts one card per row on small screens and two side by side from lg
            // up.
            __builder.AddAttribute(1, "class", "col-12 col-lg-6 my-3");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "service-cards shadow bg-f");
            __builder.OpenElement(4, "div");
            // From the sm breakpoint up, the image sits left of the text, aligned to the top and
            // left. Below sm they stack vertically and are centered.
            __builder.AddAttribute(5, "class", "d-flex flex-sm-row align-items-sm-start text-sm-left flex-column align-items-center text-center");
            // The image path is relative, so it resolves against the page's base URL. It does not
            // use the class library's _content prefix.
            __builder.AddMarkupContent(6, "<div class=\"img-bx mr-sm-4\"><img src=\"assets/media/undraw_at_home_octe.svg\" class=\"img-fluid\"></div>\r\n            ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "d-flex flex-column txt-content");
            __builder.OpenComponent<MudLink>(9);
            __builder.AddComponentParameter(10, "Typo", Typo.h6);
            __builder.AddComponentParameter(11, "Class", "clr-a fw-400 mb-2");
            // The link goes to the /affordable page and opens it in a new tab.
            __builder.AddComponentParameter(12, "Href", "/affordable");
            __builder.AddComponentParameter(13, "Target", "_blank");
            __builder.CloseComponent();
            __builder.AddMarkupContent(14, "\r\n                ");
            __builder.OpenComponent<MudText>(15);
            __builder.AddComponentParameter(16, "Class", "clr-n");
            // Closes the text column, flex row, card and grid column, in that order.
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
