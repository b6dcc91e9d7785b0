/*
 * Renders a "Need help?" banner with a filled primary button leading to the contact page. The
 * content is fixed. On small screens the heading and button stack in a column; from the md
 * breakpoint up they sit in a row, spread to the two ends.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class NeedHelp : BasePage
    {
        /// <summary>
        /// Passes false to the BasePage constructor. NeedHelp adds no state or parameters of its
        /// own.
        /// </summary>
        public NeedHelp()
            : base(false)
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bg-m py-4");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "container text-center clr-i");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "d-flex flex-column flex-lg-row flex-md-row justify-content-between align-items-center");
            // The bottom margin on the heading applies only to the stacked layout. mb-lg-0 and
            // mb-md-0 remove it once the row layout begins.
            __builder.AddMarkupContent(6, "<h3 class=\"mb-4 mb-lg-0 mb-md-0\" style=\"letter-spacing:1px;\">Need help?</h3>\r\n            ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "w-sm-100");
            __builder.OpenComponent<MudButton>(9);
            __builder.AddComponentParameter(10, "Variant", Variant.Filled);
            __builder.AddComponentParameter(11, "Color", Color.Primary);
            // Setting Href makes MudButton render as a link, so a click navigates in the same tab
            // instead of raising a click event.
            __builder.AddComponentParameter(12, "Href", "/Contact-us");
            __builder.AddAttribute(13, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(14, "Contact Us");
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
