/*
 * Renders a medium, indeterminate, primary-colored MudBlazor spinner inside a div with fixed
 * inline styles. With no parameters or state, every instance looks the same.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class Loading : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "container");
            __builder.AddAttribute(2, "style", "height:0%;width:80vw;left=0;margin-left:50%;margin-top:0px;");
            __builder.OpenComponent<MudProgressCircular>(3);
            __builder.AddComponentParameter(4, "Color", Color.Primary);
            // Indeterminate makes the circle spin continuously instead of showing a progress
            // value.
            __builder.AddComponentParameter(5, "Indeterminate", true);
            __builder.AddComponentParameter(6, "Size", Size.Medium);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
