/*
 * Renders the payment-policy part of the listing editor. The policy picker appears only when the
 * listing has both an eBay user id and a site; otherwise a hint names whichever is missing.
 * Messages about site or account changes for the same listing trigger a re-render, so this section
 * follows choices made elsewhere in the editor. The picker's instance is captured onto
 * SinglePageEditor so that an optional read-only details view can show the currently selected
 * policy, and a link opens a dialog for managing policies.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Pages;
using DordaNix.Library.Api.Requests;
using System.Threading.Tasks;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace SharedUserInterface.Shared.ListingEditor;

public partial class PaymentPolicy : BasePage
{
    /// <summary>
    /// Toggled by the Show details switch. It starts false, so the first render never reads the
    /// captured picker reference before that reference has been set.
    /// </summary>
    bool ShowPaymentPolicyDetails = false;
    bool IsInitialized = false;

    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; }

    /// <summary>
    /// Read through on every access, so the message handlers and the render compare against the
    /// editor's current listing.
    /// </summary>
    private ListingResponse Listing => SinglePageEditor.Listing;

    /// <summary>
    /// WeakReferenceMessenger holds its recipients weakly, so these subscriptions do not keep the
    /// component alive by themselves.
    /// </summary>
    public PaymentPolicy() : base(false)
    {

        WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
        {
            // Messages for other listings are ignored. InvokeAsync marshals StateHasChanged onto
            // the renderer's dispatcher, because the message may arrive from outside it.
            if (m.ListingId == Listing.ListingId)
            {
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        });

        WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            {
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        });
    }

    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine("Started PaymentPolicy->OnInitializedAsync()");

        await base.OnInitializedAsync().ConfigureAwait(false);

        IsInitialized = true;

        ConsoleWriteLine("Completed PaymentPolicy->OnInitializedAsync()");
    }

    /// <summary>
    /// Opens the PaymentPolicies page as a dialog for the listing's current account and site.
    /// </summary>
    private async Task ShowPaymentPoliciesDialog()
    {
        var parameters = new Dictionary<string, object>();
        // The keys come from nameof on the dialog's properties, so they stay in step with those
        // property names. Null account or site values are passed as empty strings.
        parameters.Add(nameof(SharedUserInterface.Pages.PaymentPolicies.eBayUserId), Listing.eBayUserId ?? string.Empty);
        parameters.Add(nameof(SharedUserInterface.Pages.PaymentPolicies.eBaySiteId), Listing.Site ?? string.Empty);

        await ShowComponentAsDialog(typeof(SharedUserInterface.Pages.PaymentPolicies), "Payment Policies", parameters).ConfigureAwait(false);
    }

    /// <summary>
    /// The branches cover the four combinations of a blank or non-blank account and site; only the
    /// case where both are set renders the picker.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsInitialized)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(Listing.eBayUserId) && !string.IsNullOrWhiteSpace(Listing.Site))
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SelectPaymentPolicy>(6);
                    item.AddComponentParameter(7, "AvailablePolicies", Listing.EditorSupport.AvailablePaymentPolicies);
                    item.AddComponentParameter(8, "eBayUserId", Listing.eBayUserId);
                    item.AddComponentParameter(9, "SiteId", Listing.Site);
                    // Re-renders this component when the picker reports a change, so the details
                    // view follows the new selection. The string argument is not used.
                    item.AddComponentParameter(10, "OnChange", EventCallback.Factory.Create<string>(this, StateHasChanged));
                    item.AddComponentParameter(11, "SelectedPolicyId", Listing.PaymentProfileId);
                    // The selected policy id is stored on the listing as PaymentProfileId.
                    item.AddComponentParameter(12, "SelectedPolicyIdChanged", EventCallback.Factory.Create<string>(this, value => Listing.PaymentProfileId = value));
                    // Stores the live picker instance on the editor, where the details view below
                    // and the editor itself can read its current selection.
                    item.AddComponentReferenceCapture(13, value => SinglePageEditor.SelectPaymentPolicyRef = (SelectPaymentPolicy)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(14);
                grid.AddComponentParameter(15, "xs", 12);
                grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                {
                    if (ShowPaymentPolicyDetails)
                    {
                        item.OpenComponent<ViewPaymentPolicy>(17);
                        item.AddComponentParameter(18, "IsEnabled", false);
                        // Reads CurrentlySelectedPolicy from the captured picker, with IsEnabled
                        // false so the details are display-only.
                        item.AddComponentParameter(19, "SelectedModel", SinglePageEditor.SelectPaymentPolicyRef.CurrentlySelectedPolicy);
                        item.CloseComponent();
                    }
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(20);
                grid.AddComponentParameter(21, "xs", 12);
                grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudLink>(23);
                    // Clicking Manage opens the payment policies dialog.
                    item.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPaymentPoliciesDialog));
                    item.AddAttribute(25, "ChildContent", (RenderFragment)(link => link.AddContent(26, "Manage")));
                    item.CloseComponent();

                    item.OpenComponent<MudSwitch<bool>>(27);
                    item.AddComponentParameter(28, "Class", "ml-sm-2 ml-md-3 ml-lg-4 mb-0");
                    item.AddComponentParameter(29, "Color", Color.Primary);
                    item.AddComponentParameter(30, "Label", "Show details");
                    item.AddComponentParameter(31, "Value", ShowPaymentPolicyDetails);
                    // Flipping the switch updates the flag and re-renders, which shows or hides
                    // the details view above.
                    item.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ShowPaymentPolicyDetails = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else if (string.IsNullOrWhiteSpace(Listing.eBayUserId) && string.IsNullOrWhiteSpace(Listing.Site))
        {
            // Shown when both the account and the site are blank.
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex");
            builder.OpenComponent<MudText>(35);
            builder.AddComponentParameter(36, "Color", Color.Info);
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, "Please select an eBay account and eBay site first.")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (string.IsNullOrWhiteSpace(Listing.eBayUserId))
        {
            // Reached only when the account is blank and the site is set.
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "d-flex");
            builder.OpenComponent<MudText>(41);
            builder.AddComponentParameter(42, "Color", Color.Info);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, "Please select an eBay account first.")));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (string.IsNullOrWhiteSpace(Listing.Site))
        {
            // Reached only when the account is set and the site is blank.
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "d-flex");
            builder.OpenComponent<MudText>(47);
            builder.AddComponentParameter(48, "Color", Color.Info);
            builder.AddAttribute(49, "ChildContent", (RenderFragment)(text => text.AddContent(50, "Please select eBay site first.")));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
