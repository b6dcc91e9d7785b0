/*
 * Renders a fixed site footer with no parameters or state, in one BuildRenderTree pass. It has two
 * parts: a banner with a heading and a button that opens a demo-booking page in a new tab, and a
 * content area. The content area holds a logo, a caption, a phone link, two social-media icon
 * links and a legal column. Each Open call is paired with a Close in strict nesting order, so
 * moving a Close call regroups every element after it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class Footer : ComponentBase
    {
        /// <summary>
        /// Blazor runs this on every render. The first argument of each builder call is a sequence
        /// number that the renderer's diffing uses to match frames between renders, so each call
        /// site keeps its own constant number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "footer");
            __builder.AddAttribute(1, "class", "footer mb-0 pb-10 pt-5");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "d-flex justify-content-center");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "container bg-f sec-schedule-demo py-5 shadow");
            __builder.AddAttribute(6, "data-aos", "fade-up");
            __builder.AddAttribute(7, "data-aos-duration", "800");
            __builder.AddAttribute(8, "data-aos-delay", "300");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "row");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "col d-flex flex-lg-row flex-column justify-content-between align-items-center px-5");
            // A component's parameters are set one by one. Its content goes in as a ChildContent
            // RenderFragment, a lambda that runs later with its own builder (__builder2).
            __builder.OpenComponent<MudText>(13);
            __builder.AddComponentParameter(14, "Typo", Typo.h5);
            __builder.AddComponentParameter(15, "Class", "clr-f fw-400 mb-lg-0 mb-4");
            __builder.AddAttribute(16, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(17, "Schedule a Demo to Learn More ");
            }));
            __builder.CloseComponent();
            // A whitespace-only markup frame keeps the spacing between the heading and the button
            // row, as in HTML source.
            __builder.AddMarkupContent(18, "\r\n                    ");
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "d-flex");
            __builder.OpenComponent<MudButton>(21);
            __builder.AddComponentParameter(22, "Variant", Variant.Filled);
            __builder.AddComponentParameter(23, "Color", Color.Primary);
            __builder.AddComponentParameter(24, "Href", "https://demo-booking.example");
            // Target "_blank" opens the booking page in a new tab and leaves the app loaded.
            __builder.AddComponentParameter(25, "Target", "_blank");
            __builder.AddAttribute(26, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(27, "Schedule a Demo");
            }));
            __builder.CloseComponent();
            // These five closes run innermost first: button row, column, row, banner container,
            // centering div. The footer element stays open, so the content area below still
            // renders inside it.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n\r\n    ");
            __builder.OpenElement(29, "div");
            __builder.AddAttribute(30, "class", "container footer-content pt-3 pb-5");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "row");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "col-lg mb-3");
            // A raw markup frame is one opaque block that the diff compares as a whole. The
            // _content/SharedUserInterface/ prefix is the static-asset path of a Razor class
            // library named SharedUserInterface.
            __builder.AddMarkupContent(35, "<div class=\"img-bx mb-3\" style=\"width: 170px;\"><img src=\"_content/SharedUserInterface/assets/media/logo.svg\" class=\"img-fluid\"></div>\r\n                ");
            __builder.OpenElement(36, "div");
            __builder.AddAttribute(37, "class", "d-flex txt flex-column mb-3");
            __builder.OpenComponent<MudText>(38);
            __builder.AddAttribute(39, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(40, "eBay Listings Management Platform");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(41, "\r\n                    ");
            __builder.OpenComponent<MudLink>(42);
            // A tel: link lets phones start a call to the number shown as the link text.
            __builder.AddComponentParameter(43, "Href", "tel:+15550100123");
            __builder.AddAttribute(44, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(45, "\r\n                        +1 (555) 010-0123\r\n                    ");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n                ");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "d-flex txt mb-4");
            __builder.OpenComponent<MudLink>(49);
            __builder.AddComponentParameter(50, "Href", "https://www.facebook.com/example.page");
            __builder.AddComponentParameter(51, "Target", "_blank");
            // MudLink declares no data-aos parameter, so these values go through MudBlazor's
            // captured unmatched attributes and end up on the rendered anchor. The delays of 300
            // here and 400 on the next icon stagger the two animations.
            __builder.AddComponentParameter(52, "data-aos", "zoom-in");
            __builder.AddComponentParameter(53, "data-aos-delay", "300");
            __builder.AddAttribute(54, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(55, "<i class=\"fab fa-facebook-f\" style=\"font-size: 1.7rem;\"></i>");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(56, "\r\n                    ");
            __builder.OpenComponent<MudLink>(57);
            __builder.AddComponentParameter(58, "Href", "https://twitter.com/example_account");
            __builder.AddComponentParameter(59, "Target", "_blank");
            __builder.AddComponentParameter(60, "data-aos", "zoom-in");
            __builder.AddComponentParameter(61, "data-aos-delay", "400");
            __builder.AddAttribute(62, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(63, "<i class=\"fab fa-twitter fa-2x ml-4\"></i>");
            }));
            __builder.CloseComponent();
            // Closes the icon row, then the logo column, so the legal column becomes its sibling
            // in the same row.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "\r\n            ");
            // The legal column is static HTML with plain anchors that open in new tabs. Blazor
            // does not diff inside it.
            __builder.AddMarkupContent(65, "<div class=\"col-lg-2\"><ul><li><h6 class=\"clr-f\">Legal</h6></li>\r\n                    <li class=\"footer-item\"><a href=\"/PrivacyPolicy\" target=\"_blank\">Privacy Policy</a></li>\r\n                    <li class=\"footer-item\"><a href=\"/Privacy Policy for California Residents.docx\" target=\"_blank\">CA Privacy Policy</a></li></ul></div>");
            // Closes, in order, the content row, the content container and the footer element
            // opened at sequence 0.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
