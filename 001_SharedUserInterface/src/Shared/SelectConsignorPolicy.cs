/*
 * Renders a consignor policy picker: a dropdown of policies, with optional Manage and Refresh
 * actions. If the parent passes no list, the list is fetched once during initialization and stored
 * in AvailableConsignorPolicies. BuildRenderTree builds the markup by hand through nested fragment
 * methods and emits nothing until initialization ends. The select shows the chosen policy's name
 * by looking up the id in the current list. A choice updates SelectedConsignorPolicyId and is
 * reported through SelectedConsignorPolicyIdChanged, then OnChange.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Pages;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared;

public class SelectConsignorPolicy : BasePage
{
    public SelectConsignorPolicy() : base(true)
    {
    }

    /// <summary>
    /// Stays false until OnInitializedAsync ends, which suppresses rendering while the policy fetch
    /// is still awaited.
    /// </summary>
    private bool _isInitialized = false;

    [Parameter] public List<ConsignorPolicy>? AvailableConsignorPolicies { get; set; }

    [Parameter] public long? SelectedConsignorPolicyId { get; set; }
    [Parameter] public EventCallback<long?> SelectedConsignorPolicyIdChanged { get; set; }
    [Parameter] public EventCallback<long?> OnChange { get; set; }

    [Parameter] public bool AllowManage { get; set; } = true;

    protected async override Task OnInitializedAsync()
    {
        try
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            // A parent-supplied list, even an empty one, is kept and no request is made; only null
            // leads to a fetch.
            if (AvailableConsignorPolicies is null)
            {
                await LoadConsignorPolicies().ConfigureAwait(false);
            }
        }
        finally
        {
            // Set in finally so rendering can go ahead after a failed load too, while the
            // exception still propagates.
            _isInitialized = true;
        }

    }

    /// <summary>
    /// The list is replaced only when ProcessResponse accepts the response; on rejection the old
    /// list, possibly null, stays. Refresh calls this as well.
    /// </summary>
    private async Task LoadConsignorPolicies()
    {
        DordaNix.Library.Api.Responses.ApiResponse response = await ApiHelper.GetConsignorPolicies().ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            AvailableConsignorPolicies = JTokenToDotNetObject.Convert<List<DordaNix.Library.DataAccess.Models.ConsignorPolicy>>(response);
            ConsoleWriteLine($"# of available consignor policies: {AvailableConsignorPolicies.Count}");
        }

    }

    /// <summary>
    /// Order matters for binding parents: the local value is set first, then
    /// SelectedConsignorPolicyIdChanged delivers it, and only then does the optional OnChange run.
    /// A cleared select arrives here with null.
    /// </summary>
    private async Task OnSelectedValueChangedAsync(long? policyId)
    {
        SelectedConsignorPolicyId = policyId;
        await InvokeAsync(() => SelectedConsignorPolicyIdChanged.InvokeAsync(SelectedConsignorPolicyId)).ConfigureAwait(false);

        if (OnChange.HasDelegate)
        {
            await InvokeAsync(() => OnChange.InvokeAsync(SelectedConsignorPolicyId)).ConfigureAwait(false);
        }

    }

    private async Task ShowPageConsignorPoliciesAsync()
    {
        await ShowComponentAsDialog(typeof(ConsignorPolicies), "Consignor Policies", null).ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_isInitialized)
        {
            return;
        }

        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Spacing", 1);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderGridContent);
        builder.CloseComponent();
    }

    private void RenderGridContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "xs", 12);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderSelect);
        builder.CloseComponent();

        // With AllowManage false, the grid holds only the select and no Manage or Refresh actions.
        if (AllowManage)
        {
            builder.OpenComponent<MudItem>(19);
            builder.AddComponentParameter(20, "xs", 12);
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)RenderManageActions);
            builder.CloseComponent();
        }
    }

    private void RenderSelect(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<long?>>(6);
        builder.AddComponentParameter(7, "Value", SelectedConsignorPolicyId);
        builder.AddComponentParameter(8, "Label", "Select Consignor Policy");
        builder.AddComponentParameter(9, "Variant", Variant.Outlined);
        builder.AddComponentParameter(10, "Margin", Margin.Dense);
        // Clearing sets the value back to null, which goes through OnSelectedValueChangedAsync
        // like a normal choice.
        builder.AddComponentParameter(11, "Clearable", true);
        builder.AddComponentParameter(12, "Strict", true);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnSelectedValueChangedAsync));
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)RenderSelectItems);
        // MudBlazor 7 shows the value itself unless told how to show it: the policy's name.
        builder.AddComponentParameter(15, "ToStringFunc", new Func<long?, string>(id => AvailableConsignorPolicies?.FirstOrDefault(p => p.ConsignorPolicyId == id)?.PolicyName ?? string.Empty));
        // The name lookup just above scans the current list on each call. A null id, a null list,
        // or an id matching no policy all give an empty string; for example, after clearing, the
        // select shows no text.
        builder.CloseComponent();
    }

    private void RenderSelectItems(RenderTreeBuilder builder)
    {
        if (AvailableConsignorPolicies is null)
        {
            return;
        }

        foreach (ConsignorPolicy model in AvailableConsignorPolicies)
        {
            builder.OpenComponent<MudSelectItem<long?>>(15);
            builder.AddComponentParameter(16, "Value", (long?)model.ConsignorPolicyId);
            // The foreach variable is fresh on each pass, so each item's content keeps its own
            // policy's name.
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(18, model.PolicyName)));
            builder.CloseComponent();
        }
    }

    private void RenderManageActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudLink>(22);
        builder.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowPageConsignorPoliciesAsync()));
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(25, "Manage")));
        builder.CloseComponent();

        builder.AddMarkupContent(26, "\r\n            ");

        builder.OpenComponent<MudButton>(27);
        builder.AddComponentParameter(28, "Color", Color.Secondary);
        builder.AddComponentParameter(29, "Variant", Variant.Outlined);
        builder.AddComponentParameter(30, "Class", "ml-2");
        // Bound to this component, so the picker renders again once the reload finishes and shows
        // the new list.
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => LoadConsignorPolicies()));
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(33, "Refresh")));
        builder.CloseComponent();
    }
}
