/*
 * Page at /FacebookAccount that renders only a fixed "coming soon" heading as raw markup, holding
 * no state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SharedUserInterface.Pages;

[Route("/FacebookAccount")]
public class FacebookAccount : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent( 0, "<h3>Facebook Account - coming soon</h3>");
        
    }

}
