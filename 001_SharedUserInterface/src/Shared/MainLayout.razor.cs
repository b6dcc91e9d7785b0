/*
 * Builds the page shell shared by the app. It defines one light-palette MudBlazor theme and the
 * drawer widths, then renders the theme, dialog, snackbar and popover providers ahead of a
 * MudLayout that holds the top app bar and the routed page's content. The providers sit outside
 * the layout and are rendered on every page that uses this shell, so components inside any page
 * can open dialogs, snackbars and popups without adding providers of their own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    /// <summary>
    /// Acts as a layout: the router puts each page's content into Body, and this class places that
    /// content inside the main content area.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        // https://mudblazor.com/customization/colors
        // https://htmlcolorcodes.com/colors/shades-of-light-blue/
        // https://coolors.co/aeaab1-8f8b85-ff9800-1ec8a5-f7f6f5-f0f0f0-5e5e5e-5c75b8
        MudTheme WLCustomTheme = new()
        {
            PaletteLight = new PaletteLight()
            {
                //main color
                Secondary = "#52b44a",
                Primary = "#5c75b8",
                AppbarBackground = "#f0f0f0",
                AppbarText = "#5e5e5e",
                Black = "#5e5e5e",
                White = "#FFFFFF",
                Tertiary = "#1EC8A5",

                // Utility Colors
                Info = "#2196F3",
                Success = "#00C853",
                Warning = "#FF9800",
                Error = "#F44336",
                Dark = "#424242",

                // Text color
                TextPrimary = "#424242",
                TextSecondary = "rgba(0, 0, 0, 0.54)",
                TextDisabled = "rgba(0, 0, 0, 0.38)",

                // Action Color
                ActionDefault = "rgba(0, 0, 0, 0.54)",
                ActionDisabled = "rgba(0, 0, 0, 0.26)",
                ActionDisabledBackground = "rgba(0, 0, 0, 0.12)",

                // Background Color
                Surface = "#ffffff",
                Background = "#ffffff",
                BackgroundGray = "#F5F5F5",

                // Navigation Drawer Background Color
                DrawerBackground = "#FFFFFF",
                DrawerText = "#424242",
                DrawerIcon = "#616161",

                // Divider and Lines color
                LinesDefault = "rgba(0, 0, 0, 0.12)",
                LinesInputs = "#BDBDBD",
                Divider = "#E0E0E0",
                DividerLight = "rgba(0, 0, 0, 0.8)",

                // overlay
                HoverOpacity = 0.06,

                // Gray Colors
                GrayDefault = "#9E9E9E",
                GrayLight = "#BDBDBD",
                GrayLighter = "#E0E0E0",
                GrayDark = "#757575",
                GrayDarker = "#616161",
            },

            LayoutProperties = new LayoutProperties()
            {
                DrawerWidthLeft = "260px",
                DrawerWidthRight = "300px"
            },
        };

        /// <summary>
        /// The render tree is built by hand instead of from markup, so the sequence numbers passed
        /// to each call identify positions for diffing and must stay fixed across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudThemeProvider>(0);
            // Only PaletteLight is filled in on the theme, so the other MudBlazor palettes keep
            // their library defaults.
            builder.AddComponentParameter(1, "Theme", WLCustomTheme);
            builder.CloseComponent();
            // Whitespace-only markup between components; it adds a text node but nothing visible.
            builder.AddMarkupContent(2, "\r\n");
            builder.OpenComponent<MudDialogProvider>(3);
            // These three values become the defaults for every dialog opened through the provider:
            // full width, centred, and clicking the backdrop does not close it.
            builder.AddComponentParameter(4, "FullWidth", (bool?)true);
            builder.AddComponentParameter(5, "Position", (DialogPosition?)DialogPosition.Center);
            builder.AddComponentParameter(6, "BackdropClick", (bool?)false);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n");
            // No parameters are set, so snackbars use MudBlazor's default position and behaviour.
            builder.OpenComponent<MudSnackbarProvider>(8);
            builder.CloseComponent();
            // Every select, menu, tooltip and picker renders its popup through this provider.
            builder.OpenComponent<MudPopoverProvider>(20);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n\r\n");
            builder.OpenComponent<MudLayout>(10);
            // MudLayout receives its children as a RenderFragment, so the app bar and main content
            // are written through the nested builder passed to this lambda.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(layoutBuilder =>
            {
                // The app bar comes first inside MudLayout, above the main content region.
                layoutBuilder.OpenComponent<TopAppbar>(12);
                layoutBuilder.CloseComponent();
                layoutBuilder.AddMarkupContent(13, "\r\n\r\n    ");
                layoutBuilder.OpenComponent<MudMainContent>(14);
                layoutBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.OpenElement(16, "div");
                    contentBuilder.AddAttribute(17, "class", "content-container");
                    // Adds an attribute with no value under this exact name; a stylesheet selector
                    // written against it matches this div only while the name stays identical.
                    contentBuilder.AddAttribute(18, "b-q0okc19img");
                    // Body holds the current page's content from LayoutComponentBase and changes
                    // on each navigation, and the layout around it stays the same.
                    contentBuilder.AddContent(19, Body);
                    contentBuilder.CloseElement();
                }));
                layoutBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
