/*
 * A Blazor component that shows a dropdown of shipping policies for one seller account and site,
 * and reports the chosen policy id to its parent. The list is loaded when the component
 * initializes. It is loaded again whenever a messenger message for the same listing reports a new
 * site or seller account. Each load first reuses the policies stored on the editor's listing if
 * they match the seller and marketplace; otherwise it asks the API and stores the result back on
 * the listing. A selection updates SelectedPolicyId, then raises the two-way binding callback and
 * the optional OnChange callback.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Shared.ListingEditor;
using DordaNix.Library;
using DordaNix.Library.Api;

namespace SharedUserInterface.Shared;

public class SelectShippingPolicy : BasePage
{
	#region Cascading Parameters

	[CascadingParameter] public SinglePageEditor SinglePageEditor { get; set; }

	/// <summary>
	/// Null when no editor is cascaded, so every use below checks it before touching the listing.
	/// </summary>
	private ListingResponse Listing { get => SinglePageEditor?.Listing;}

	#endregion

	#region Parameters
	[Parameter] public string eBayUserId { get; set; }
	[Parameter] public string SiteId { get; set; }
	[Parameter]
	public string SelectedPolicyId { get; set; }

	[Parameter]
	public EventCallback<string> SelectedPolicyIdChanged { get; set; }

	[Parameter] public EventCallback<string> OnChange { get; set; }

	[Parameter] public List<WLFulfillmentPolicy> AvailablePolicies { get; set; }=new();
	#endregion

	#region Properties
	/// <summary>
	/// Signals when the component is done initializing
	/// </summary>
	private bool IsInitialized { get; set; }

	/// <summary>
	/// Returns the first policy whose id equals SelectedPolicyId, or null when the list is missing,
	/// no id is set, or no policy matches.
	/// </summary>
	public WLFulfillmentPolicy CurrentlySelectedPolicy
    {
		get
		{
			if (AvailablePolicies == null || string.IsNullOrWhiteSpace(SelectedPolicyId)) return null;

			WLFulfillmentPolicy selectedPolicy = null;
			foreach (WLFulfillmentPolicy policy in AvailablePolicies)
			{
				if (policy.PolicyId == SelectedPolicyId)
				{
					selectedPolicy = policy;
					break;
				}
			}
			return selectedPolicy;
		}
	}

	#endregion

	#region Contructor
	public SelectShippingPolicy():base(false)
	{
		// Messages are filtered by listing id, so changes made in another listing's editor do not
		// reload this dropdown.
		WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this,async (r, m) =>
		{
			if (Listing != null && m.ListingId == Listing.ListingId)
			{
				await OnSiteChangedAsync(m.Site).ConfigureAwait(false);
			}

		});

		WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
		{
			if (Listing != null && m.ListingId == Listing.ListingId)
			{
				await OneBayUserIdChangedAsync(m.eBayUserId).ConfigureAwait(false);
			}

		});
	}
	#endregion
	#region OnInitialized

	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync().ConfigureAwait(false);

		IsInitialized = false;
		try
		{
			await OnSiteOreBayUserIdChangedAsync(eBayUserId,SiteId).ConfigureAwait(false);
		}
		finally
		{
			IsInitialized = true;
		}
	}

	/// <summary>
	/// The new site is used for this load only; the SiteId parameter keeps its value, and the
	/// current seller id is reused.
	/// </summary>
	public Task OnSiteChangedAsync(string siteId)
	{
		return OnSiteOreBayUserIdChangedAsync(eBayUserId, siteId);
	}

	public Task OneBayUserIdChangedAsync(string eBayUserId)
	{
		return OnSiteOreBayUserIdChangedAsync(eBayUserId, SiteId);
	}

	private async Task OnSiteOreBayUserIdChangedAsync(string eBayUserId, string siteId)
	{
		try
		{
			// A missing seller or site clears the list instead of leaving policies from an earlier
			// pair visible.
			if (string.IsNullOrWhiteSpace(eBayUserId) || string.IsNullOrWhiteSpace(siteId))
			{
				AvailablePolicies = new List<WLFulfillmentPolicy>();
				return;
			}

			// A custom site code is compared as US when checking the cached policies, while the
			// API call below still receives the original siteId; for example "CustomCode" matches
			// a cached list tagged "US".
			var marketplace = siteId;
			if (siteId == $"{SiteCodeType.CustomCode}")
			{
				marketplace = $"{SiteCodeType.US}";
			}

			// Only the first cached policy is checked, and the whole list is treated as belonging
			// to that seller and marketplace; an empty cached list never counts as a match.
			if(Listing!=null && Listing.EditorSupport.AvailableShippingPolicies!=null && Listing.EditorSupport.AvailableShippingPolicies.Count > 0 
				&& Listing.EditorSupport.AvailableShippingPolicies[0].eBayUserId==eBayUserId
				&& Listing.EditorSupport.AvailableShippingPolicies[0].SiteId==marketplace)
			{
				AvailablePolicies = Listing.EditorSupport.AvailableShippingPolicies;
				return;
			}

			var response = await ApiHelper.GetShippingPoliciesForSeller(eBayUserId, siteId, false).ConfigureAwait(false);
			// On failure the error is shown and AvailablePolicies keeps whatever it held before.
			if (ProcessResponse(response) == false)
			{
				DisplayError(response.GetErrorMessages());
				return;
			}
			AvailablePolicies = JTokenToDotNetObject.Convert<List<WLFulfillmentPolicy>>(response);

			if (Listing != null)
			{
				Listing.EditorSupport.AvailableShippingPolicies = AvailablePolicies;
			}
		}
		finally
		{
			// Runs on every path, including the early returns and failures, so the dropdown always
			// re-renders. InvokeAsync is used because messenger callbacks and
			// ConfigureAwait(false) continuations may not be on the renderer's context.
			await InvokeAsync(StateHasChanged).ConfigureAwait(false);
		}
	}
	#endregion

	#region Events

	private async Task OnPolicyChangedAsync(string policyId)
	{
		// Assigned before the callbacks so they and the next render see the new id.
		SelectedPolicyId = policyId;
		await InvokeAsync(() =>
		{
			return SelectedPolicyIdChanged.InvokeAsync(SelectedPolicyId);

		}).ConfigureAwait(false);

		if (OnChange.HasDelegate)
		{
			await InvokeAsync(() =>
			{
				return OnChange.InvokeAsync(SelectedPolicyId);

			}).ConfigureAwait(false);
		}
	}
	#endregion

	#region Rendering

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Nothing is drawn until the first policy load has finished.
		if (!IsInitialized) return;

		builder.OpenComponent<MudSelect<string>>(0);
		builder.AddComponentParameter(1, "Value", SelectedPolicyId);
		builder.AddComponentParameter(2, "Label", "Select Shipping Policy");
		builder.AddComponentParameter(3, "Variant", Variant.Outlined);
		builder.AddComponentParameter(4, "Margin", Margin.Dense);
		builder.AddComponentParameter(5, "Strict", true);
		builder.AddComponentParameter(6, "Clearable", true);
		builder.AddComponentParameter(7, "MultiSelection", false);
		builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, OnPolicyChangedAsync));
		// Each item's value is the policy id and its visible text is the policy name.
		builder.AddAttribute(9, "ChildContent", (RenderFragment)(itemsBuilder =>
		{
			if (AvailablePolicies == null) return;

			foreach (WLFulfillmentPolicy policy in AvailablePolicies)
			{
				itemsBuilder.OpenComponent<MudSelectItem<string>>(10);
				itemsBuilder.AddComponentParameter(11, "Value", policy.PolicyId);
				itemsBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(13, policy.PolicyName)));
				itemsBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	#endregion
}
