/*
 * Renders only an h6 heading with a bottom gutter and bottom margin at its route; it holds no
 * state and starts no work.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Pages
{
    [Route("/RefreshListOfCharities")]
    public class RefreshListOfCharities : ComponentBase
    {
        /// <summary>
        /// Sequence numbers 0 to 5 mark each frame's fixed position for the renderer's diff.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mb-5");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh List Of Charities")));
            builder.CloseComponent();
        }
    }
}
