/*
 * Root Blazor component that MainWindow mounts into the host page, with its router built in code
 * rather than markup. The Router searches this assembly and the one holding
 * SharedUserInterface.Pages.Listings for routable pages. A matched route renders through RouteView
 * with MainLayout, and an unmatched one shows a short message inside the same layout.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace WLDesktopApp.wwwroot
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 12 identify each frame's place in the code for render diffing
            // and must stay unique and unchanged.
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            builder.AddAttribute(2, "AdditionalAssemblies", new Assembly[] { typeof(SharedUserInterface.Pages.Listings).Assembly });
            // When several routes could match a path, the most specific one is preferred.
            builder.AddAttribute(3, "PreferExactMatches", true);
            builder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
            {
                foundBuilder.OpenComponent<RouteView>(5);
                foundBuilder.AddAttribute(6, "RouteData", routeData);
                foundBuilder.AddAttribute(7, "DefaultLayout", typeof(SharedUserInterface.Shared.MainLayout));
                foundBuilder.CloseComponent();
            }));
            builder.AddAttribute(8, "NotFound", (RenderFragment)(notFoundBuilder =>
            {
                notFoundBuilder.OpenComponent<LayoutView>(9);
                notFoundBuilder.AddAttribute(10, "Layout", typeof(SharedUserInterface.Shared.MainLayout));
                notFoundBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(12, "<p>Sorry, there's nothing at this address.</p>");
                }));
                notFoundBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
