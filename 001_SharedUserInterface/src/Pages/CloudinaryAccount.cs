/*
 * Renders the Cloudinary account settings page, loads the stored settings through the API when the
 * page initialises, and saves edits back through the API. The single response field holds both the
 * loaded data and the live editing model: the three text fields write straight into it, and
 * SaveAsync reads from it. Until initialisation assigns that field, the render tree draws only an
 * empty container. Saving checks the three values in a fixed order, copies them into a request,
 * and shows either a success message or the API's error messages.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages
{
    [Route("/CloudinaryAccount")]
    public class CloudinaryAccount : Shared.BasePage
    {
        /// <summary>
        /// Holds the loaded settings and also the form's editing model. It is null until
        /// OnInitializedAsync assigns it, and BuildRenderTree depends on that null to hold back the
        /// form.
        /// </summary>
        private CloudinaryAccountResponse response;

        public CloudinaryAccount() : base(true) { }

        /// <summary>
        /// Runs the base page's initialisation before making this page's own API call. Afterwards
        /// the response field is never left null: it holds either the converted API data or a blank
        /// object.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            ApiResponse apiResponse = await ApiHelper.GetCloudinaryAccount().ConfigureAwait(false);

            // The converted API data is used only when ProcessResponse accepts the reply.
            // Otherwise the page still gets a usable model.
            if (ProcessResponse(apiResponse))
            {
                this.response = Helpers.JTokenToDotNetObject.Convert<CloudinaryAccountResponse>(apiResponse);
            }
            else
            {
                // A blank model lets the form render with empty fields, so a user with no stored
                // account can still enter one and save it.
                this.response = new CloudinaryAccountResponse { };
            }
        }

        /// <summary>
        /// Both save controls call this method. The buttons are only rendered once response is
        /// non-null, so the method can read its fields without a null check. The checks stop at the
        /// first failure, so only one message shows at a time. For example, if the cloud name and
        /// the API key are both blank, only the cloud name message appears. A value of only spaces
        /// counts as missing.
        /// </summary>
        async Task SaveAsync()
        {
            if (string.IsNullOrWhiteSpace(this.response.CloudName))
            {
                DisplayError("Cloud name must be entered");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.response.APIKey))
            {
                DisplayError("API Key must be entered");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.response.APISecret))
            {
                DisplayError("API Secret must be entered");
                return;
            }

            // The values are copied exactly as typed, with no trimming. Whitespace around a value
            // that passed the checks is sent as it is.
            CloudinaryAccountRequest request = new CloudinaryAccountRequest
            {
                CloudName = this.response.CloudName,
                APIKey = this.response.APIKey,
                APISecret = this.response.APISecret
            };

            ApiResponse apiResponse = await ApiHelper.CreateCloudinaryAccount(request).ConfigureAwait(false);

            // ProcessResponse decides success. On failure, the messages come from the same
            // ApiResponse object.
            if (ProcessResponse(apiResponse))
            {
                DisplaySuccess("Account successfully saved");
            }
            else
            {
                DisplayError(apiResponse.GetErrorMessages());
            }
        }

        /// <summary>
        /// The sequence numbers passed to each builder call are fixed per call site. This lets the
        /// renderer match frames between renders. When adding calls, give them new constant numbers
        /// that stay unique within this method rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                // Before OnInitializedAsync has set response, the container renders with no
                // children. This keeps the field bindings below from reading a null model.
                if (this.response == null)
                {
                    return;
                }

                // The header row splits the 12-column grid into 11 columns for the title and 1 for
                // the save icon, so the two sit on one line.
                container.OpenComponent<MudGrid>(3);
                container.AddComponentParameter(4, "Spacing", 1);
                container.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    grid.AddComponentParameter(7, "xs", 11);
                    grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(9);
                        item.AddComponentParameter(10, "Typo", Typo.h5);
                        item.AddComponentParameter(11, "Style", "text-align:center");
                        item.AddComponentParameter(12, "GutterBottom", false);
                        item.AddComponentParameter(13, "Color", Color.Secondary);
                        item.AddAttribute(14, "ChildContent", (RenderFragment)(text => text.AddContent(15, "Cloudinary Account")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(17);
                    grid.AddComponentParameter(18, "xs", 1);
                    grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudIconButton>(20);
                        // The icon is passed as inline SVG path markup rather than a named icon
                        // constant.
                        item.AddComponentParameter(21, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                        item.AddComponentParameter(22, "Color", Color.Primary);
                        item.AddComponentParameter(23, "Title", "Save");
                        // Creating the callback with this as its receiver lets the page re-render
                        // after SaveAsync finishes, so messages and state changes show up.
                        item.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();

                // The form grid sets items to xs 12 and md 6, so the fields stack on small screens
                // and sit two per row from the medium breakpoint up.
                container.OpenComponent<MudGrid>(26);
                container.AddAttribute(27, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(28);
                    grid.AddComponentParameter(29, "xs", 12);
                    grid.AddComponentParameter(30, "md", 6);
                    grid.AddAttribute(31, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(32);
                        item.AddComponentParameter(33, "Label", "Cloud name");
                        item.AddComponentParameter(34, "Margin", Margin.Dense);
                        item.AddComponentParameter(35, "Variant", Variant.Outlined);
                        item.AddComponentParameter(36, "Value", this.response.CloudName);
                        // This two-way binding writes each keystroke's committed value straight
                        // into the shared response object. No separate copy is kept, so an unsaved
                        // edit stays in the model until the page is recreated.
                        item.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => this.response.CloudName = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(39);
                    grid.AddComponentParameter(40, "xs", 12);
                    grid.AddComponentParameter(41, "md", 6);
                    grid.AddAttribute(42, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(43);
                        item.AddComponentParameter(44, "Label", "API key");
                        item.AddComponentParameter(45, "Margin", Margin.Dense);
                        item.AddComponentParameter(46, "Variant", Variant.Outlined);
                        item.AddComponentParameter(47, "Value", this.response.APIKey);
                        // This follows the same binding pattern as the cloud name field. SaveAsync
                        // reads this property when it validates and builds the request.
                        item.AddComponentParameter(48, "ValueChanged", EventCallback.Factory.Create<string>(this, value => this.response.APIKey = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(50);
                    grid.AddComponentParameter(51, "xs", 12);
                    grid.AddComponentParameter(52, "md", 6);
                    grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(54);
                        item.AddComponentParameter(55, "Label", "API Secret");
                        item.AddComponentParameter(56, "Margin", Margin.Dense);
                        item.AddComponentParameter(57, "Variant", Variant.Outlined);
                        item.AddComponentParameter(58, "Value", this.response.APISecret);
                        // The secret is bound like the other fields and shown as a plain text
                        // field.
                        item.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, value => this.response.APISecret = value));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(61);
                    grid.AddComponentParameter(62, "xs", 12);
                    grid.AddAttribute(63, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenElement(64, "div");
                        // The flex classes stack the content in a column and centre it on small
                        // screens. On medium and large screens they switch to a row aligned to the
                        // end.
                        item.AddAttribute(65, "class", "col-12 d-flex flex-column flex-lg-row flex-md-row justify-content-center justify-content-lg-end justify-content-md-end ");
                        item.OpenComponent<MudButton>(66);
                        item.AddComponentParameter(67, "Variant", Variant.Filled);
                        item.AddComponentParameter(68, "Color", Color.Primary);
                        // The margin classes go with the layout switch above: a top margin when
                        // stacked on small screens, and a left margin instead on medium and large
                        // screens.
                        item.AddComponentParameter(69, "Class", "mt-3 mt-lg-0 mt-md-0 ml-0 ml-lg-3 ml-md-3");
                        item.AddComponentParameter(70, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm2 16H5V5h11.17L19 7.83V19zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zM6 6h9v4H6z\"/>");
                        // This is the second entry point to the same SaveAsync handler as the
                        // header icon, so both controls run identical validation and saving.
                        item.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                        item.AddAttribute(72, "ChildContent", (RenderFragment)(button => button.AddContent(73, "Save")));
                        item.CloseComponent();
                        item.CloseElement();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(75);
                    grid.AddComponentParameter(76, "xs", 12);
                    grid.AddAttribute(77, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(78);
                        item.AddComponentParameter(79, "Typo", Typo.body1);
                        // The text is added as markup content, so the line breaks and indentation
                        // inside the string go into the output as written.
                        item.AddAttribute(80, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(81, "\r\n                    You can get above information from your Cloudinary account dashboard after\r\n                    you have logged in to your Cloudinary account.\r\n                ")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(83);
                    grid.AddComponentParameter(84, "xs", 12);
                    grid.AddAttribute(85, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(86);
                        item.AddComponentParameter(87, "Typo", Typo.h6);
                        item.AddAttribute(88, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(89, "\r\n                    So, what is Cloudinary?\r\n                ")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(91);
                    grid.AddComponentParameter(92, "xs", 12);
                    grid.AddAttribute(93, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(94);
                        item.AddComponentParameter(95, "Typo", Typo.body1);
                        // This is fixed descriptive text. It does not depend on the loaded account
                        // data, so it renders the same whether or not the API call succeeded.
                        item.AddAttribute(96, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(97, "\r\n                    Cloudinary is a cloud based service that lets you host your pictures and videos\r\n                    for free. The links (URLs) generated by Cloudinary service are suitable for use\r\n                    in almost all types of eCommerce channels like eBay, Amazon, Shopify, etsy and\r\n                    others.\r\n                ")));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(99);
                    grid.AddComponentParameter(100, "xs", 12);
                    grid.AddAttribute(101, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(102);
                        item.AddComponentParameter(103, "Typo", Typo.body1);
                        item.AddAttribute(104, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddMarkupContent(105, "\r\n                    For details, please visit ");
                            text.OpenComponent<MudLink>(106);
                            // The Target value of _blank opens the external site in a new browser
                            // tab, so the user keeps the unsaved form.
                            text.AddComponentParameter(107, "Href", "https://Cloudinary.com");
                            text.AddComponentParameter(108, "Target", "_blank");
                            text.AddAttribute(109, "ChildContent", (RenderFragment)(link => link.AddContent(110, "Cloudinary.com")));
                            text.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
