/*
 * Renders a profile-edit form whose text fields write directly into a single
 * UpdateCustomerRequest. That request is filled from the customer fetched during initialization
 * and sent back when Save is clicked. OnInitializedAsync loads the customer through ApiHelper and
 * copies five fields into Request. Each field's ValueChanged callback updates Request as the user
 * types, and OnSubmitClickAsync checks the required fields in order before posting Request.
 * Failures in either API call are reported through DisplayError, using the response's messages or
 * a fixed message when no response came back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route("/EditProfile")]
public class EditProfile : BasePage
{
    /// <summary>
    /// Init-only and never reassigned here, so loading, editing and saving all mutate the
    /// properties of this one object, and the bound fields and the submitted payload refer to the
    /// same instance.
    /// </summary>
    private UpdateCustomerRequest Request { get; init; } = new();

    public EditProfile()
        : base(true)
    {
    }


    protected override async Task OnInitializedAsync()
    {
        // The base initialization finishes before the customer request is made.
        await base.OnInitializedAsync().ConfigureAwait(false);

        ApiResponse? response = await ApiHelper.GetCustomer()
                                               .ConfigureAwait(false);

        // Only status 200 counts as success; any other status, including other 2xx codes such as
        // 204, goes to the error branch.
        if (response is not null && response.StatusCode == 200)
        {
            var customer = JTokenToDotNetObject.Convert<CustomerResponse>(response);

            // MiddleInitial is copied as well, although only EmailAddress, FirstName, LastName and
            // TelephoneNumber are required when saving.
            Request.EmailAddress    = customer.EmailAddress;
            Request.FirstName       = customer.FirstName;
            Request.MiddleInitial   = customer.MiddleInitial;
            Request.LastName        = customer.LastName;
            Request.TelephoneNumber = customer.TelephoneNumber;
        }
        else
        {
            // The else branch also catches a null response, which has no messages to show.
            if (response is null)
                DisplayError("Your profile could not be loaded. Please try again.");
            else
                DisplayError(response.GetErrorMessages());
            // InvokeAsync runs StateHasChanged on the component's dispatcher, which matters
            // because the ConfigureAwait(false) awaits above may resume on another thread.
            await InvokeAsync(StateHasChanged)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Bound to the Save button's OnClick, it validates the required fields and, only if all of
    /// them pass, sends Request to ApiHelper.UpdateCustomer.
    /// </summary>
    private async Task OnSubmitClickAsync()
    {
        // The info message is displayed even when validation then fails.
        DisplayInfo("Saving your account profile. Please wait...");

        // The checks stop at the first blank field, so one message is reported per click. For
        // example, blank first and last names yield only the first-name message. Values containing
        // only whitespace count as blank.
        string? message = null;
        if (string.IsNullOrWhiteSpace(Request.EmailAddress))
        {
            message = Localizer["E-mail must be entered"];
        }
        else if (string.IsNullOrWhiteSpace(Request.FirstName))
        {
            message = Localizer["First name must be entered"];
        }
        else if (string.IsNullOrWhiteSpace(Request.LastName))
        {
            message = Localizer["Last name must be entered"];
        }
        else if (string.IsNullOrWhiteSpace(Request.TelephoneNumber))
        {
            message = Localizer["Telephone must be entered"];
        }

        // message stays null when all four required fields are filled, and only then is the update
        // sent; the middle initial may be empty.
        if (!string.IsNullOrWhiteSpace(message))
        {
            DisplayError(message);
            return;
        }

        // The whole Request is sent, including fields the user did not change.
        var response = await ApiHelper.UpdateCustomer(Request)
                                      .ConfigureAwait(false);

        // The same 200-only rule as on load applies here.
        if (response is not null && response.StatusCode == 200)
        {
            DisplaySuccess("Your profile is successfully updated");
        }
        else
        {
            // A null response falls into this branch as well and has no messages to show.
            if (response is null)
                DisplayError("Your profile could not be saved. Please try again.");
            else
                DisplayError(response.GetErrorMessages());
            // The explicit re-render is marshalled through InvokeAsync for the same threading
            // reason as on load.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The render tree is built by hand with literal sequence numbers that increase in source
    /// order, which Blazor's diffing uses to match frames between renders. Gaps such as 11 or 25
    /// are harmless, but new frames need numbers that keep the order rather than reusing existing
    /// ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-6 my-4");
        // Each ChildContent is a RenderFragment lambda that gets its own builder (container, grid,
        // item, button), while the sequence numbers continue one shared numbering.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudText>(3);
            container.AddComponentParameter(4, "Typo", Typo.h4);
            container.AddComponentParameter(5, "GutterBottom", true);
            container.AddComponentParameter(6, "Class", "mb-12 text-center");
            container.AddComponentParameter(7, "ChildContent", (RenderFragment)(title =>
            {
                // AddContent emits encoded text, whereas AddMarkupContent inserts raw HTML, which
                // is why the styled spans use markup.
                title.AddContent(8, "Edit your ");
                title.AddMarkupContent(9, "<span class=\"clr-a\">Wonder</span>");
                title.AddMarkupContent(10, "<span class=\"clr-b\">Lister</span> Account Profile");
            }));
            container.CloseComponent();

            container.OpenComponent<MudGrid>(12);
            container.AddComponentParameter(13, "Spacing", 1);
            container.AddComponentParameter(14, "Class", "col-12 col-lg-6 col-md-7 mx-auto");
            container.AddComponentParameter(15, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(16);
                // With xs at 12, the e-mail field spans the full row at every width.
                grid.AddComponentParameter(17, "xs", 12);
                grid.AddComponentParameter(18, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(19);
                    item.AddComponentParameter(20, "Label", "E-mail");
                    item.AddComponentParameter(21, "Variant", Variant.Outlined);
                    item.AddComponentParameter(22, "Margin", Margin.Dense);
                    // This Value/ValueChanged pair is hand-written two-way binding: Value shows
                    // Request.EmailAddress, and ValueChanged writes edits back. Without the
                    // callback, typing would never reach Request.
                    item.AddComponentParameter(23, "Value", Request.EmailAddress);
                    item.AddComponentParameter(24, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Request.EmailAddress = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(26);
                grid.AddComponentParameter(27, "xs", 12);
                grid.AddComponentParameter(28, "sm", 12);
                // The three name fields each take md/lg 4, so they share one row on medium and
                // larger screens (3 × 4 = 12 columns) and stack on smaller ones.
                grid.AddComponentParameter(29, "md", 4);
                grid.AddComponentParameter(30, "lg", 4);
                grid.AddComponentParameter(31, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(32);
                    item.AddComponentParameter(33, "Label", "First name");
                    item.AddComponentParameter(34, "Variant", Variant.Outlined);
                    item.AddComponentParameter(35, "Margin", Margin.Dense);
                    item.AddComponentParameter(36, "Value", Request.FirstName);
                    item.AddComponentParameter(37, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Request.FirstName = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(39);
                grid.AddComponentParameter(40, "xs", 12);
                grid.AddComponentParameter(41, "sm", 12);
                grid.AddComponentParameter(42, "md", 4);
                grid.AddComponentParameter(43, "lg", 4);
                grid.AddComponentParameter(44, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(45);
                    item.AddComponentParameter(46, "Label", "Middle Initial");
                    item.AddComponentParameter(47, "Variant", Variant.Outlined);
                    item.AddComponentParameter(48, "Margin", Margin.Dense);
                    item.AddComponentParameter(49, "Value", Request.MiddleInitial);
                    item.AddComponentParameter(50, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Request.MiddleInitial = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(52);
                grid.AddComponentParameter(53, "xs", 12);
                grid.AddComponentParameter(54, "sm", 12);
                grid.AddComponentParameter(55, "md", 4);
                grid.AddComponentParameter(56, "lg", 4);
                grid.AddComponentParameter(57, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(58);
                    item.AddComponentParameter(59, "Label", "Last name");
                    item.AddComponentParameter(60, "Variant", Variant.Outlined);
                    item.AddComponentParameter(61, "Margin", Margin.Dense);
                    item.AddComponentParameter(62, "Value", Request.LastName);
                    item.AddComponentParameter(63, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Request.LastName = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(65);
                // The telephone field takes 8 of the 12 columns at all widths.
                grid.AddComponentParameter(66, "xs", 8);
                grid.AddComponentParameter(67, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(68);
                    item.AddComponentParameter(69, "Label", "Telephone");
                    item.AddComponentParameter(70, "Variant", Variant.Outlined);
                    item.AddComponentParameter(71, "Margin", Margin.Dense);
                    item.AddComponentParameter(72, "Value", Request.TelephoneNumber);
                    item.AddComponentParameter(73, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Request.TelephoneNumber = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(75);
                grid.AddComponentParameter(76, "xs", 12);
                grid.AddComponentParameter(77, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(78);
                    item.AddComponentParameter(79, "Variant", Variant.Filled);
                    item.AddComponentParameter(80, "Color", Color.Primary);
                    // Creating the callback with this as receiver makes Blazor re-render this
                    // component after OnSubmitClickAsync's task completes, so the success path
                    // also refreshes.
                    item.AddComponentParameter(81, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, OnSubmitClickAsync));
                    item.AddComponentParameter(82, "Size", Size.Large);
                    item.AddComponentParameter(83, "FullWidth", true);
                    item.AddComponentParameter(84, "Class", "mb-2");
                    item.AddComponentParameter(85, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddContent(86, "Save");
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
