/*
 * Offers a dropdown of the seller's return policies for one listing and pushes the selected policy
 * ID back to the parent via two-way binding. The first load uses the eBayUserId and SiteId
 * parameters. Site-changed and user-changed messages for the same listing trigger a reload with
 * the new value. Loads reuse the list cached on the listing's EditorSupport when it matches the
 * user and site, otherwise fetch from the API and cache the result there. Rendering is suppressed
 * until initialization completes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Shared.ListingEditor;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

/// <summary>Dropdown for choosing one of the seller's return policies.</summary>
public class SelectReturnPolicy : BasePage
{
    /// <summary>
    /// Cascaded from the surrounding editor. Listing and the message filters depend on it, so the
    /// component must be placed inside a SinglePageEditor.
    /// </summary>
    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; }
    

    private ListingResponse Listing => SinglePageEditor.Listing;
    
    /// <summary>
    /// Initial seller account and site. Later changes arrive as message arguments and leave these
    /// properties as they were.
    /// </summary>
    [Parameter]
    public string eBayUserId { get; set; }
    [Parameter]
    public string SiteId { get; set; }

    /// <summary>
    /// Options for the dropdown. Each load overwrites this list, with an empty list when the user
    /// or site is blank.
    /// </summary>
    [Parameter]
    public List<WLReturnPolicy> AvailablePolicies { get; set;} = new List<WLReturnPolicy>();

    /// <summary>
    /// Getter which fetches the currently selected return policy, if any.
    /// </summary>
    public WLReturnPolicy CurrentlySelectedPolicy
    {
        get
        {
            // A null list or blank selection yields null without searching.
            if (AvailablePolicies == null || string.IsNullOrWhiteSpace(SelectedPolicyId))
                return null;

            WLReturnPolicy returnValue = null;
            // The loop has no break, so it runs to the end and returns the last policy whose
            // PolicyId matches. If none match, it returns null.
            foreach (WLReturnPolicy model in AvailablePolicies)
            {
                if (model.PolicyId == SelectedPolicyId)
                {
                    returnValue = model;
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// A policy ID which indicates the currently selected policy ID.
    /// </summary>
    [Parameter] 
    public string SelectedPolicyId { get; set; }

    /// <summary>
    /// An <see cref="EventCallback"/> for binding the <see cref="SelectedPolicyId"/> parameter.
    /// </summary>
    [Parameter] 
    public EventCallback<string> SelectedPolicyIdChanged { get; set; }

    /// <summary>
    /// An <see cref="EventCallback"/> for following actions to <see cref="SelectedPolicyId"/>.
    /// </summary>
    [Parameter] 
    public EventCallback<string> OnChange { get;set; }

    /// <summary>
    /// BuildRenderTree checks this flag and returns early until the first load is done.
    /// </summary>
    private bool IsInitialized { get; set; } = false;
    
    public SelectReturnPolicy() : base(false)
    {
        #region Register messages

        // Handlers receive messages for all listings and react only when the ListingId equals this
        // listing's.
        WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
                await OnSiteChangedAsync(m.Site).ConfigureAwait(false);
        });
        
        WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId == Listing.ListingId)
                await OneBayUserIdChangedAsync(m.eBayUserId).ConfigureAwait(false);
        });

        #endregion
    }
    
    protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            
            IsInitialized = false;
            // Setting the flag in finally lets the dropdown render even if the first load throws.
            try
            {
                await OnSiteOreBayUserIdChangedAsync(eBayUserId, SiteId).ConfigureAwait(false);
            }
            finally
            {
                IsInitialized = true;
            }
        }
        
        /// <summary>
        /// One argument replaces either the site or the user, and the other comes from the current
        /// parameter.
        /// </summary>
        public Task OnSiteChangedAsync(string siteId) => OnSiteOreBayUserIdChangedAsync(eBayUserId, siteId);
        public Task OneBayUserIdChangedAsync(string eBayUserId) => OnSiteOreBayUserIdChangedAsync(eBayUserId, SiteId);
        
        private async Task OnSiteOreBayUserIdChangedAsync(string eBayUserId, string siteId)
        {
            try
            {
                // Both values are needed for a lookup. If either is blank the list is emptied, and
                // the finally block still re-renders.
                if (string.IsNullOrWhiteSpace(eBayUserId) || string.IsNullOrWhiteSpace(siteId))
                {
                    AvailablePolicies = new List<WLReturnPolicy>();
                    return;
                }

                // The get policies method also fetches the return policies. They don't have multisites at the moment.
                string siteToUse = siteId;
                // siteToUse only affects the cache comparison, and the API call is given siteId
                // unchanged. For example, with siteId "UK" a cached list whose first entry has
                // SiteId "Europe" is reused.
                if (siteId == SiteCodeType.UK.ToString())
                    siteToUse = "Europe";
                
                // Only the first cached policy is compared. A null or empty cache always falls
                // through to the API.
                if (Listing != null && Listing.EditorSupport.AvailableReturnPolicies is {Count: > 0} &&
                    Listing.EditorSupport.AvailableReturnPolicies[0].eBayUserId == eBayUserId &&
                    Listing.EditorSupport.AvailableReturnPolicies[0].SiteId == siteToUse)
                {
                    AvailablePolicies = Listing.EditorSupport.AvailableReturnPolicies;
                    return;
                }
                
                var apiResponse = await ApiHelper.GetReturnPoliciesForSeller(eBayUserId, siteId, false).ConfigureAwait(false);
                // When the response fails, the error is shown and AvailablePolicies keeps its
                // previous contents.
                if (!ProcessResponse(apiResponse))
                {
                    DisplayError(apiResponse.GetErrorMessages());
                    return;
                }

                AvailablePolicies = JTokenToDotNetObject.Convert<List<WLReturnPolicy>>(apiResponse);
                
                // Store it to our listing response for caching.
                if (Listing != null)
                    Listing.EditorSupport.AvailableReturnPolicies = AvailablePolicies;
            }
            finally
            {
                // Re-renders after every path, early returns included. InvokeAsync marshals back
                // to the renderer, because ConfigureAwait(false) may have left its synchronization
                // context.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
        
        private async Task OnPolicyChangedAsync(string policyId)
        {
            // The local value changes first, then the binding callback runs, then OnChange if one
            // is attached.
            SelectedPolicyId = policyId;

            await InvokeAsync(() => SelectedPolicyIdChanged.InvokeAsync(SelectedPolicyId)).ConfigureAwait(false);

            if (OnChange.HasDelegate)
            {
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedPolicyId)).ConfigureAwait(false);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsInitialized)
                return;

            // Sequence numbers are fixed literals for render diffing. Every item in the loop
            // reuses 10 to 13.
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddComponentParameter(1, "Value", SelectedPolicyId);
            builder.AddComponentParameter(2, "Label", "Select Return Policy");
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "Margin", Margin.Dense);
            builder.AddComponentParameter(5, "Strict", true);
            builder.AddComponentParameter(6, "Clearable", true);
            builder.AddComponentParameter(7, "MultiSelection", false);
            // A choice made in the select is handled by OnPolicyChangedAsync.
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, OnPolicyChangedAsync));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                if (AvailablePolicies == null)
                    return;

                // One item per policy, valued by PolicyId and labelled with PolicyName.
                foreach (WLReturnPolicy model in AvailablePolicies)
                {
                    itemsBuilder.OpenComponent<MudSelectItem<string>>(10);
                    itemsBuilder.AddComponentParameter(11, "Value", model.PolicyId);
                    itemsBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(textBuilder =>
                    {
                        textBuilder.AddContent(13, model.PolicyName);
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
}
