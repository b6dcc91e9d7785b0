/*
 * Renders an editor for one fulfillment (shipping) policy by building the Blazor render tree by
 * hand, and saves the edited policy through ApiHelper. BuildRenderTree always draws a title bar.
 * Once OnInitializedAsync has set isInitialized and a SelectedModel is bound, it also draws a grid
 * of child editors and input fields, all handed the same SelectedModel object. The switch and text
 * fields write their values straight back into that object. Save cleans up the shipping options,
 * creates or updates the policy, and on success navigates to the policy list. IsEnabled controls
 * whether the two Save buttons appear and whether the inputs are disabled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.eBayApi.AccountApi;
using static MudBlazor.CategoryTypes;

namespace SharedUserInterface.Shared;

/// <summary>
/// Represents the view component for managing shipping policies.
/// </summary>
public class ViewShippingPolicy : BasePage
{
    /// <summary>
    /// Gets or sets the selected fulfillment policy model.
    /// </summary>
    [Parameter]
    public WLFulfillmentPolicy? SelectedModel { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the user is managing a profile.
    /// </summary>
    [Parameter]
    public bool IsManagingProfile { get; set; }

    /// <summary>
    /// Gets or sets the list of shipping cost overrides.
    /// </summary>
    [Parameter]
    public List<ListingShippingCostOverride>? ShippingCostOverride { get; set; }

    /// <summary>
    /// Gets a value indicating whether the view is disabled.
    /// </summary>
    private bool IsDisabled => !IsEnabled;

    /// <summary>
    /// Gets or sets a value indicating whether the view is enabled.
    /// </summary>
    [Parameter]
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="ViewShippingPolicy"/> class.
    /// </summary>
    public ViewShippingPolicy() : base(false)
    {
    }

    /// <summary>
    /// Gets a value indicating whether the component is initialized.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// Called when the component is initialized asynchronously.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        // The base initialization is awaited first, so the flag is only set after it finishes.
        await base.OnInitializedAsync().ConfigureAwait(false);
        // BuildRenderTree checks this flag, and until it is true only the header row renders, with
        // no editor grid.
        isInitialized = true;
    }

    /// <summary>
    /// Saves the shipping policy.
    /// </summary>
    /// <returns>A <see cref="Task{TResult}"/> representing the asynchronous operation.</returns>
    private async Task<bool> Save()
    {
        // With no bound model, Save returns false without showing any message or calling the API.
        if (SelectedModel == null) return false;

        // The info message is shown before the awaited API call, so the user sees feedback while
        // the request runs.
        DisplayInfo("Saving. Please stand by...");

        // A null ShippingOptions list skips the cleanup and is saved as is. Save returns false
        // before this point when no model is bound, so SelectedModel is non-null here.
        if (SelectedModel.Policy.ShippingOptions != null)
        {
            // If price type isn't calculated, then we need to make sure the PackageHandlingCost amount is null
            foreach (var option in SelectedModel.Policy.ShippingOptions!)
            {
                // The string comparison is ordinal and case-sensitive, so only the exact value
                // "CALCULATED" keeps its handling cost; for example, "FLAT_RATE" or "calculated"
                // both clear it.
                if (option.CostType != "CALCULATED")
                {
                    // The option is changed in place on SelectedModel, so the cleared handling
                    // cost stays in the model even if the API call below fails.
                    option.PackageHandlingCost = null!;
                }
            }
        }

        ApiResponse? response = null;

        // A null, empty or whitespace-only FulfillmentPolicyId means the policy has no id yet and
        // is created. Any other value sends an update for that id. The same SelectedModel is
        // passed in both cases.
        if (string.IsNullOrWhiteSpace(SelectedModel!.Policy.FulfillmentPolicyId))
        {
            // then this is a new policy that needs to be sent to eBay
            response = await ApiHelper.CreateShippingPolicy(RunTimeEnvironment, SelectedModel!).ConfigureAwait(false);
        }
        else
        {
            // then this is an existing policy that needs to be updated on the eBay API
            response = await ApiHelper.UpdateShippingPolicy(RunTimeEnvironment, SelectedModel!).ConfigureAwait(false);
        }

        // Success is decided only by ProcessResponse. When it returns false, the response's error
        // messages are shown, no navigation happens, and the edited model remains on screen.
        if(!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return false;
        };

        // Since we are here then the response was a success.
        // Redirect to ShippingPoliciesById
        NavigationManager.NavigateTo($"/ShippingPolicies/{SelectedModel.eBayUserId}/{SelectedModel.SiteId}", false, false);

        // The success message is issued after NavigateTo was called. With forceLoad false and
        // replace false, that call is a client-side navigation that adds a history entry. For
        // example, eBayUserId "abc" and SiteId 0 lead to "/ShippingPolicies/abc/0".
        DisplaySuccess("Policy successfully saved");
        return true;
    }

    /// <summary>
    /// Builds the layout of the component.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each sequence number is a fixed literal per source position, and Blazor's diffing uses
        // these numbers to match frames between renders. They must stay constant and unique within
        // the method; the gaps in the numbering do no harm.
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "Class", "py-4 my-4 mud-elevation-1");
        builder.AddComponentParameter(2, "Style", "max-width: unset");
        // Child content is passed as a RenderFragment attribute named ChildContent, and each
        // nested lambda gets its own builder for that subtree.
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "mb-4 d-flex justify-content-between align-items-center px-2");
            content.OpenComponent<MudText>(6);
            content.AddComponentParameter(7, "Typo", Typo.h5);
            content.AddComponentParameter(8, "GutterBottom", false);
            content.AddComponentParameter(9, "Color", Color.Secondary);
            content.AddAttribute(10, "ChildContent", (RenderFragment)(title => title.AddContent(11, "Shipping Policy details")));
            content.CloseComponent();

            // The top Save icon button appears only when the view is enabled. When IsEnabled is
            // false, the header holds just the title.
            if (IsEnabled)
            {
                content.OpenElement(12, "div");
                content.AddAttribute(13, "class", "d-flex justify-content-between align-items-center");
                content.OpenComponent<MudIconButton>(14);
                // The Icon parameter is given raw SVG path markup rather than a named icon
                // constant.
                content.AddComponentParameter(15, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                content.AddComponentParameter(16, "Color", Color.Primary);
                content.AddComponentParameter(17, "Title", "Save");
                // Save is wrapped as a Func<Task>, so the click's MouseEventArgs and Save's bool
                // result are both discarded. Because the receiver is this, the component
                // re-renders after the handler completes.
                content.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Save)));
                content.CloseComponent();
                content.CloseElement();
            }

            content.CloseElement();

            // The whole editor grid is skipped until initialization has finished and a model is
            // bound, so a null SelectedModel renders only the header and the Save buttons.
            if (isInitialized && SelectedModel != null)
            {
                content.OpenComponent<MudGrid>(19);
                content.AddAttribute(20, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(21);
                    grid.AddComponentParameter(22, "xs", 12);
                    grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<SelectExcludeShipToLocations>(24);
                        // The child receives the SelectedModel reference itself, not a copy, so it
                        // sees the same object that Save later sends.
                        item.AddComponentParameter(25, "Model", SelectedModel);
                        item.AddComponentParameter(26, "IsEnabled", IsEnabled);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(28);
                    grid.AddComponentParameter(29, "xs", 12);
                    grid.AddAttribute(30, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<SelectDomesticShippingServices>(31);
                        item.AddComponentParameter(32, "Model", SelectedModel);
                        item.AddComponentParameter(33, "ShippingCostOverride", ShippingCostOverride);
                        item.AddComponentParameter(34, "IsManagingProfile", IsManagingProfile);
                        item.AddComponentParameter(35, "IsEnabled", IsEnabled);
                        // The callback is wired to StateHasChanged, so this component re-renders
                        // when it fires and re-checks the condition that shows or hides the
                        // international services section.
                        item.AddComponentParameter(36, "OnIntlShippingAvailabilityChanged", EventCallback.Factory.Create(this, StateHasChanged));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // Comparing with "!= true" treats null like false. The international section
                    // is hidden only when LocalPickup or FreightShipping is exactly true; for
                    // example, LocalPickup true with FreightShipping null hides it, while both
                    // null shows it.
                    if (SelectedModel.Policy.LocalPickup != true && SelectedModel.Policy.FreightShipping != true)
                    {
                        grid.OpenComponent<MudItem>(37);
                        grid.AddComponentParameter(38, "xs", 12);
                        grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<SelectIntlShippingServices>(40);
                            item.AddComponentParameter(41, "Model", SelectedModel);
                            item.AddComponentParameter(42, "ShippingCostOverride", ShippingCostOverride);
                            item.AddComponentParameter(43, "IsManagingProfile", IsManagingProfile);
                            item.AddComponentParameter(44, "IsEnabled", IsEnabled);
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }

                    grid.OpenComponent<MudItem>(45);
                    grid.AddComponentParameter(46, "xs", 12);
                    grid.AddAttribute(47, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudSwitch<bool>>(48);
                        item.AddComponentParameter(49, "Color", Color.Primary);
                        // IsDisabled is the negation of IsEnabled, so every input here is disabled
                        // whenever the Save buttons are hidden.
                        item.AddComponentParameter(50, "Disabled", IsDisabled);
                        item.AddComponentParameter(51, "Label", "Set as Default?");
                        item.AddComponentParameter(52, "Value", SelectedModel.IsDefault);
                        // The switch writes IsDefault directly into SelectedModel, and nothing
                        // reaches the API until Save runs.
                        item.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { SelectedModel.IsDefault = value; }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(55);
                    grid.AddComponentParameter(56, "xs", 12);
                    // In MudBlazor's 12-column grid, the name field spans the full width on
                    // extra-small screens and a third of the row from medium upward.
                    grid.AddComponentParameter(57, "md", 4);
                    grid.AddAttribute(58, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(59);
                        item.AddComponentParameter(60, "Label", "Profile name");
                        item.AddComponentParameter(61, "Variant", Variant.Outlined);
                        item.AddComponentParameter(62, "Disabled", IsDisabled);
                        item.AddComponentParameter(63, "Margin", Margin.Dense);
                        item.AddComponentParameter(64, "Value", SelectedModel.PolicyName);
                        // As with the other inputs, the typed name is stored in
                        // SelectedModel.PolicyName and is only persisted when Save is clicked.
                        item.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SelectedModel.PolicyName = value; }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(67);
                    grid.AddComponentParameter(68, "xs", 12);
                    grid.AddAttribute(69, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudTextField<string>>(70);
                        item.AddComponentParameter(71, "Label", "Profile description");
                        item.AddComponentParameter(72, "Variant", Variant.Outlined);
                        item.AddComponentParameter(73, "Disabled", IsDisabled);
                        item.AddComponentParameter(74, "Margin", Margin.Dense);
                        // Setting Lines to 3 turns the description into a three-line text area.
                        item.AddComponentParameter(75, "Lines", 3);
                        item.AddComponentParameter(76, "Value", SelectedModel.PolicyDesc);
                        item.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SelectedModel.PolicyDesc = value; }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                content.CloseComponent();
            }

            // The footer Save button appears under the same IsEnabled rule as the header button
            // and calls the same Save method, so both buttons run identical logic.
            if (IsEnabled)
            {
                content.OpenElement(78, "div");
                content.AddAttribute(79, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100 mt-5");
                content.OpenComponent<MudButton>(80);
                content.AddComponentParameter(81, "Color", Color.Primary);
                content.AddComponentParameter(82, "Variant", Variant.Filled);
                content.AddComponentParameter(83, "Class", "mb-3");
                content.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Save)));
                content.AddAttribute(85, "ChildContent", (RenderFragment)(label => label.AddContent(86, "Save")));
                content.CloseComponent();
                content.CloseElement();
            }
        }));
        // This closes the MudContainer opened at the top of the method. Every Open call must be
        // matched by a Close call, or the render tree is malformed.
        builder.CloseComponent();
    }
}
