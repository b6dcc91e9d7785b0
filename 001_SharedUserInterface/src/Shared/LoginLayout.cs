/*
 * Lays out pages inside a custom MudBlazor light theme. The constructor builds the theme once per
 * layout instance. BuildRenderTree passes it to MudThemeProvider, then renders the dialog,
 * snackbar and popover providers, and puts the routed page's Body last, inside MudMainContent.
 * MudBlazor dialogs, snackbars and popovers only display when their provider is present in the
 * tree, so pages using this layout get those services from here.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class LoginLayout : LayoutComponentBase
    {
        /// <summary>
        /// Set only in the constructor and read on each render. The provider therefore gets the
        /// same theme object every time, not a new one per render.
        /// </summary>
        private MudTheme WLCustomTheme;

        public LoginLayout()
        {
            // Colors are CSS strings, hex or rgba. Palette properties not set here keep
            // PaletteLight's defaults.
            MudTheme theme = new MudTheme();
            PaletteLight palette = new PaletteLight();
            palette.Secondary = "#52b44a";
            palette.Primary = "#5c75b8";
            palette.AppbarBackground = "#f0f0f0";
            palette.AppbarText = "#5e5e5e";
            palette.Black = "#5e5e5e";
            palette.White = "#FFFFFF";
            palette.Tertiary = "#1EC8A5";
            palette.Info = "#2196F3";
            palette.Success = "#00C853";
            palette.Warning = "#FF9800";
            palette.Error = "#F44336";
            palette.Dark = "#424242";
            palette.TextPrimary = "#424242";
            palette.TextSecondary = "rgba(0, 0, 0, 0.54)";
            palette.TextDisabled = "rgba(0, 0, 0, 0.38)";
            palette.ActionDefault = "rgba(0, 0, 0, 0.54)";
            palette.ActionDisabled = "rgba(0, 0, 0, 0.26)";
            palette.ActionDisabledBackground = "rgba(0, 0, 0, 0.12)";
            palette.Surface = "#ffffff";
            palette.Background = "#ffffff";
            palette.BackgroundGray = "#F5F5F5";
            palette.DrawerBackground = "#FFFFFF";
            palette.DrawerText = "#424242";
            palette.DrawerIcon = "#616161";
            palette.LinesDefault = "rgba(0, 0, 0, 0.12)";
            palette.LinesInputs = "#BDBDBD";
            palette.Divider = "#E0E0E0";
            palette.DividerLight = "rgba(0, 0, 0, 0.8)";
            // A fraction, not a color: 0.06 means a 6% overlay on hovered elements.
            palette.HoverOpacity = 0.06;
            palette.GrayDefault = "#9E9E9E";
            palette.GrayLight = "#BDBDBD";
            palette.GrayLighter = "#E0E0E0";
            palette.GrayDark = "#757575";
            palette.GrayDarker = "#616161";
            theme.PaletteLight = palette;
            // CSS lengths for the left and right drawer widths. They apply only where this
            // layout's pages show drawers.
            theme.LayoutProperties = new LayoutProperties
            {
                DrawerWidthLeft = "260px",
                DrawerWidthRight = "300px"
            };
            WLCustomTheme = theme;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudThemeProvider>(0);
            __builder.AddComponentParameter(1, "Theme", WLCustomTheme);
            __builder.CloseComponent();
            __builder.AddMarkupContent(2, "\r\n");
            __builder.OpenComponent<MudDialogProvider>(3);
            __builder.AddComponentParameter(4, "FullWidth", true);
            // Dialogs open full width and centered. BackdropClick false means a click outside a
            // dialog does not close it. The nullable casts match the parameter types the code
            // passes.
            __builder.AddComponentParameter(5, "Position", (DialogPosition?)DialogPosition.Center);
            __builder.AddComponentParameter(6, "BackdropClick", (bool?)false);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n");
            __builder.OpenComponent<MudSnackbarProvider>(8);
            __builder.CloseComponent();
            // Sequence 14 is this call site's own constant. The renderer matches frames by these
            // numbers, not by their order in the code.
            __builder.OpenComponent<MudPopoverProvider>(14);
            __builder.CloseComponent();
            __builder.AddMarkupContent(9, "\r\n\r\n");
            __builder.OpenComponent<MudMainContent>(10);
            __builder.AddAttribute(11, "ChildContent", (RenderFragment)(__builder2 =>
            {
                // Body is the routed page's content, supplied by LayoutComponentBase and wrapped
                // here in a plain div.
                __builder2.OpenElement(12, "div");
                __builder2.AddContent(13, Body);
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }
}
