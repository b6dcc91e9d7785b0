/*
 * Renders a two-step password reset form and sends each step to the web API through ApiHelper. At
 * first the page shows an e-mail field and a button that requests a one-time code. When that
 * request succeeds, the stored response switches the render to a code field and a reset button,
 * and the e-mail field becomes read-only. The reset step copies the typed code into the shared
 * request object, sends it, and on success navigates to the login page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route ("/Reset-Password")]
public class ResetPassword : BasePage
{
    /// <summary>
    /// Built once in the constructor and reused by both steps: the e-mail field writes into it
    /// directly, and the code is added just before the reset call.
    /// </summary>
    private readonly ResetPasswordRequest ResetPasswordRequest;
    private string Otp { get; set; }
    /// <summary>
    /// Stays null until a code request succeeds; BuildRenderTree only checks it for null to choose
    /// which controls to show, and nothing else here reads its contents.
    /// </summary>
    private ResetPasswordOTPResponse otpResponse;
    /// <summary>
    /// Cleared after a code is sent, so the address cannot be changed between the code request and
    /// the reset.
    /// </summary>
    private bool IsEmailEditable = true;


    public ResetPassword() : base(true)
    {
        // IsDesktop is read from SharedAppState once, at construction, and is not refreshed later.
        ResetPasswordRequest = new ResetPasswordRequest() { IsDesktop = SharedAppState.IsDesktop };
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Runs when the send button is clicked; the button is only rendered while otpResponse is null.
    /// </summary>
    async Task SendOTPByEmail()
    {
        // Whitespace counts as empty, so an address of "  " is rejected before any API call.
        if (string.IsNullOrWhiteSpace(ResetPasswordRequest.EmailAddress))
        {
            DisplayError(msg: Localizer["Please Enter Email"]);
            return;
        }
        DisplayInfo(msg: $"Sending email with OTP...");

        ResetPasswordOTPRequest request = new() { EmailAddress = ResetPasswordRequest.EmailAddress };
        ApiResponse response = await ApiHelper.ResetPasswordOTP(request: request);

        if (response.IsSuccessful)
        {
            // Setting otpResponse here is what moves the page to its second step; a failed call
            // leaves it null so the send button stays and can be retried.
            otpResponse = JTokenToDotNetObject.Convert<ResetPasswordOTPResponse>(response);
            DisplaySuccess(msg: $"An email has been sent containing an OTP to reset your password");
            IsEmailEditable = false;
            // Forces a re-render so the new otpResponse and IsEmailEditable values reach the tree.
            await InvokeAsync(StateHasChanged);
        }
        else
        {
            DisplayError(msg: response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Runs when the reset button is clicked, which is only rendered after a code request has
    /// succeeded.
    /// </summary>
    async Task ResetPasswordByEmail()
    {
        if (string.IsNullOrWhiteSpace(ResetPasswordRequest.EmailAddress))
        {
            DisplayError(msg: Localizer["Please Enter Email"]);
            return;
        }
        // The web API checks the code it mailed; it is not sent back to the screen.
        ResetPasswordRequest.Otp = Otp;
        DisplayInfo(msg: $"Sending email with new password...");
        ApiResponse response = await ApiHelper.ResetPassword(request: ResetPasswordRequest);
        if (response.IsSuccessful)
        {
            DisplaySuccess(msg: $"An email has been sent containing your new password");
            // Navigation happens only on success; on failure the user stays on the code step with
            // the same request object.
            NavigationManager.NavigateTo(uri: "/login");
        }
        else
        {
            DisplayError(msg: response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Written directly against RenderTreeBuilder; the sequence numbers are fixed literals that
    /// Blazor's diffing matches between renders, so they must stay constant and unique rather than
    /// computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "Class", "my-auto");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudText>(3);
            container.AddComponentParameter(4, "GutterBottom", true);
            container.AddComponentParameter(5, "Class", "mb-12 text-center");
            container.AddAttribute(6, "ChildContent", (RenderFragment)(title =>
            {
                title.AddMarkupContent(7, "<h1>Reset <span class=\"clr-a\">Wonder</span><span class=\"clr-b\">Lister</span>\r\n        Account Password</h1>");
            }));
            container.CloseComponent();
            container.AddMarkupContent(8, "\r\n\r\n    ");
            container.OpenElement(9, "div");
            container.AddAttribute(10, "class", "col-12 col-lg-6 col-md-8 mx-auto");
            container.OpenComponent<MudText>(11);
            container.AddAttribute(12, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(13, "Don't have an account? ");
                text.OpenComponent<MudLink>(14);
                text.AddComponentParameter(15, "Href", "/register");
                text.AddAttribute(16, "ChildContent", (RenderFragment)(link => link.AddContent(17, "Sign Up")));
                text.CloseComponent();
            }));
            container.CloseComponent();
            container.AddMarkupContent(18, "\r\n\r\n        ");
            container.OpenComponent<MudTextField<string>>(19);
            container.AddComponentParameter(20, "Label", "E-mail");
            container.AddComponentParameter(21, "Variant", Variant.Outlined);
            container.AddComponentParameter(22, "Class", "my-6");
            // Inverted because the component takes ReadOnly while this page tracks editability.
            container.AddComponentParameter(23, "ReadOnly", !IsEmailEditable);
            container.AddComponentParameter(24, "Value", ResetPasswordRequest.EmailAddress);
            // Writes straight into the request, so both API calls see the latest typed address
            // without a separate bind step.
            container.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ResetPasswordRequest.EmailAddress = value));
            container.CloseComponent();
            if (otpResponse == null)
            {
                container.OpenComponent<MudButton>(26);
                container.AddComponentParameter(27, "Variant", Variant.Filled);
                container.AddComponentParameter(28, "Color", Color.Primary);
                container.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SendOTPByEmail));
                container.AddComponentParameter(30, "Size", Size.Large);
                container.AddComponentParameter(31, "FullWidth", true);
                container.AddAttribute(32, "ChildContent", (RenderFragment)(button => button.AddContent(33, "Send Email with OTP")));
                container.CloseComponent();
            }
            else
            {
                // This branch uses sequence numbers 34–48, separate from the send button's 26–33,
                // so the differ treats the two steps as distinct content when otpResponse changes.
                container.OpenComponent<MudTextField<string>>(34);
                container.AddComponentParameter(35, "Label", "Enter OTP from E-mail");
                container.AddComponentParameter(36, "Variant", Variant.Outlined);
                container.AddComponentParameter(37, "Class", "my-6");
                container.AddComponentParameter(38, "Value", Otp);
                // Keeps Otp in step with the field so ResetPasswordByEmail reads the current
                // input.
                container.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Otp = value));
                container.CloseComponent();
                container.AddMarkupContent(40, "\r\n            ");
                container.OpenComponent<MudButton>(41);
                container.AddComponentParameter(42, "Variant", Variant.Filled);
                container.AddComponentParameter(43, "Color", Color.Primary);
                container.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPasswordByEmail));
                container.AddComponentParameter(45, "Size", Size.Large);
                container.AddComponentParameter(46, "FullWidth", true);
                container.AddAttribute(47, "ChildContent", (RenderFragment)(button => button.AddContent(48, "Reset my Password")));
                container.CloseComponent();
            }
            container.CloseElement();
        }));
        builder.CloseComponent();
    }
}
