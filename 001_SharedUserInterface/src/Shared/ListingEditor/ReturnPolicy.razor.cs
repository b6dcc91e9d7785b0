/*
 * Renders the return-policy part of the cascading editor's listing and opens a ReturnPolicies
 * dialog for the listing's eBay user and site. It re-renders when a site-changed or
 * eBay-user-changed message arrives for the same listing id, keeping what it shows in step with
 * edits made elsewhere.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using SharedUserInterface.Messages;
using SharedUserInterface.Pages;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor;
public partial class ReturnPolicy : BasePage
{
    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; } = null!;
    private ListingResponse Listing => SinglePageEditor.Listing;

    private bool ShowReturnPolicyDetails;

    private bool IsInitialized;

    public ReturnPolicy() : base(false)
    {
        // Registered with the weak-reference messenger, which does not keep the component alive.
        // Handlers compare ListingId, so messages about other listings are ignored, and they
        // re-render through InvokeAsync because messages can arrive from outside the renderer's
        // context.
        WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            { await InvokeAsync(StateHasChanged).ConfigureAwait(false); }
        });

        WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
            { await InvokeAsync(StateHasChanged).ConfigureAwait(false); }
        });
    }

    protected override async Task OnInitializedAsync()
    {
        ConsoleWriteLine($"Started {nameof(ReturnPolicy)}->{nameof(OnInitializedAsync)}()");

        await base.OnInitializedAsync().ConfigureAwait(false);
        IsInitialized = true;

        ConsoleWriteLine($"Completed {nameof(ReturnPolicy)}->{nameof(OnInitializedAsync)}()");
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        { ConsoleWriteLine($"{nameof(ReturnPolicy)}->{nameof(OnAfterRenderAsync)}()"); }

        return base.OnAfterRenderAsync(firstRender);
    }

    private async Task ShowReturnPoliciesDialog()
    {
        // Null user id or site is passed as an empty string; the keys name the dialog component's
        // parameters.
        Dictionary<string, object> parms = new();
        parms.Add("eBayUserId", Listing.eBayUserId ?? string.Empty);
        parms.Add("eBaySiteId", Listing.Site ?? string.Empty);

        await ShowComponentAsDialog(typeof(ReturnPolicies), "Return Policies", parms).ConfigureAwait(false);
    }
}
