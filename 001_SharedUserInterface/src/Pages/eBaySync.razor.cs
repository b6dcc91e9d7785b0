/*
 * Lays out a tabbed page where each tab hosts one sync or refresh component, with no parameters
 * passed to any of them. The first eight tabs are always present, and five more are added only
 * when SharedAppState.IsDesktop is true at render time. A leading style block adjusts the vertical
 * margins of the tab toolbar, and the MudTabs settings set rounding, slider color and the column's
 * width classes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages
{
    /// <summary>
    /// Routed page whose behavior lies entirely in its rendering; it keeps no state and overrides
    /// no lifecycle methods.
    /// </summary>
    [Route("/eBaySync")]
    public class EbaySync : BasePage
    {
        public EbaySync() : base(true)
        {
        }

        /// <summary>
        /// Emits the style block, then a single MudTabs whose panels appear as tabs in the order
        /// they are added. Sequence numbers are fixed per call site so Blazor's diff can match
        /// frames between renders. The desktop-only panels use their own range, 61 to 89, so adding
        /// or dropping them does not shift the numbers of the panels before them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Raw markup added on each render. A style element in the page applies document-wide,
            // so every element with this toolbar class is affected while the page is shown.
            __builder.AddMarkupContent(0, "<style>    \r\n    .mud-tabs-toolbar-inner{\r\n        margin-top:6px;\r\n        margin-bottom:6px;\r\n    }\r\n</style>\r\n");
            __builder.OpenComponent<MudTabs>(1);
            __builder.AddComponentParameter(2, "Rounded", true);
            // ApplyEffectsToContainer makes Rounded apply to the surrounding container, not only
            // to the tab strip.
            __builder.AddComponentParameter(3, "ApplyEffectsToContainer", true);
            // Tab headers stay left-aligned, and SliderColor colors the indicator under the active
            // tab.
            __builder.AddComponentParameter(4, "Centered", false);
            __builder.AddComponentParameter(5, "Class", "col-12 col-lg-6 col-md-7 mx-auto pa-6");
            __builder.AddComponentParameter(6, "SliderColor", Color.Secondary);
            // With KeepPanelsAlive left at its default, MudTabs renders only the active panel's
            // content. Each child component below is therefore created when its tab is opened, not
            // all at page load.
            __builder.AddAttribute(7, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // Text is the tab caption and ToolTip repeats it as hover text. Every panel
                // follows this pattern, with one child component as its content.
                __builder2.OpenComponent<MudTabPanel>(8);
                __builder2.AddComponentParameter(9, "Text", "Import Listings");
                __builder2.AddComponentParameter(10, "ToolTip", "Import Listings");
                __builder2.AddAttribute(11, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<ImportListings>(12);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(13, "\r\n    ");
                __builder2.OpenComponent<MudTabPanel>(14);
                __builder2.AddComponentParameter(15, "Text", "Import Orders");
                __builder2.AddComponentParameter(16, "ToolTip", "Import Orders");
                __builder2.AddAttribute(17, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<ImportOrders>(18);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(19, "\r\n    ");
                // Import tabs come first; the refresh tabs follow.
                __builder2.OpenComponent<MudTabPanel>(20);
                __builder2.AddComponentParameter(21, "Text", "Import Best Offers");
                __builder2.AddComponentParameter(22, "ToolTip", "Import Best Offers");
                __builder2.AddAttribute(23, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<ImportBestOffers>(24);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(25, "\r\n    ");
                // The fee, preference, store, profile and feedback refresh tabs that follow are
                // present on every platform, unlike the group added at the end.
                __builder2.OpenComponent<MudTabPanel>(26);
                __builder2.AddComponentParameter(27, "Text", "Refresh eBay Fees");
                __builder2.AddComponentParameter(28, "ToolTip", "Refresh eBay Fees");
                __builder2.AddAttribute(29, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefresheBayFees>(30);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(31, "\r\n    ");
                __builder2.OpenComponent<MudTabPanel>(32);
                __builder2.AddComponentParameter(33, "Text", "Refresh User Preferences");
                __builder2.AddComponentParameter(34, "ToolTip", "Refresh User Preferences");
                __builder2.AddAttribute(35, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefreshUserPreferences>(36);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(37, "\r\n    ");
                __builder2.OpenComponent<MudTabPanel>(38);
                __builder2.AddComponentParameter(39, "Text", "Refresh Store");
                __builder2.AddComponentParameter(40, "ToolTip", "Refresh Store");
                __builder2.AddAttribute(41, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefreshStore>(42);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(43, "\r\n    ");
                __builder2.OpenComponent<MudTabPanel>(44);
                __builder2.AddComponentParameter(45, "Text", "Refresh Profiles");
                __builder2.AddComponentParameter(46, "ToolTip", "Refresh Profiles");
                __builder2.AddAttribute(47, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefreshProfiles>(48);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(49, "\r\n    ");
                __builder2.OpenComponent<MudTabPanel>(50);
                __builder2.AddComponentParameter(51, "Text", "Refresh Feedback Received");
                __builder2.AddComponentParameter(52, "ToolTip", "Refresh Feedback Received");
                __builder2.AddAttribute(53, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefreshFeedbackReceived>(54);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(55, "\r\n    ");
                // Last panel common to all platforms; every panel after it depends on IsDesktop.
                __builder2.OpenComponent<MudTabPanel>(56);
                __builder2.AddComponentParameter(57, "Text", "Refresh Feedback Left");
                __builder2.AddComponentParameter(58, "ToolTip", "Refresh Feedback Left");
                __builder2.AddAttribute(59, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<RefreshFeedbackLeft>(60);
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                // Checked on each render. When it is false, the five panels below are absent
                // entirely, so their components are never created.
                if (SharedAppState.IsDesktop)
                {
                    // First desktop-only tab. Its sequence numbers continue from 61, so they never
                    // collide with those of the shared panels.
                    __builder2.OpenComponent<MudTabPanel>(61);
                    __builder2.AddComponentParameter(62, "Text", "Refresh eBay Details");
                    __builder2.AddComponentParameter(63, "ToolTip", "Refresh eBay Details");
                    __builder2.AddAttribute(64, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RefresheBayDetails>(65);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(66, "\r\n        ");
                    __builder2.OpenComponent<MudTabPanel>(67);
                    __builder2.AddComponentParameter(68, "Text", "Refresh Categories and Features");
                    __builder2.AddComponentParameter(69, "ToolTip", "Refresh Categories and Features");
                    __builder2.AddAttribute(70, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RefreshCategoriesAndFeatures>(71);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(72, "\r\n        ");
                    __builder2.OpenComponent<MudTabPanel>(73);
                    __builder2.AddComponentParameter(74, "Text", "Refresh Item Condition Policies");
                    __builder2.AddComponentParameter(75, "ToolTip", "Refresh Item Condition Policies");
                    __builder2.AddAttribute(76, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RefreshItemConditionPolicies>(77);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(78, "\r\n        ");
                    __builder2.OpenComponent<MudTabPanel>(79);
                    __builder2.AddComponentParameter(80, "Text", "Refresh Compatibilities");
                    __builder2.AddComponentParameter(81, "ToolTip", "Refresh Compatibilities");
                    __builder2.AddAttribute(82, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RefreshCompatibilities>(83);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(84, "\r\n        ");
                    // Final tab of the desktop group. The tab list ends here whether or not the
                    // group was added.
                    __builder2.OpenComponent<MudTabPanel>(85);
                    __builder2.AddComponentParameter(86, "Text", "Refresh Themes and Designs");
                    __builder2.AddComponentParameter(87, "ToolTip", "Refresh Themes and Designs");
                    __builder2.AddAttribute(88, "ChildContent", (RenderFragment)((__builder3) =>
                    {
                        __builder3.OpenComponent<RefreshThemesAndDesigns>(89);
                        __builder3.CloseComponent();
                    }
                    ));
                    __builder2.CloseComponent();
                }
            }
            ));
            __builder.CloseComponent();
        }

    }
}
