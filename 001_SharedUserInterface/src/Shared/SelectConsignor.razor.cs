/*
 * Renders a consignor picker: a dropdown of consignors, with optional Manage and Refresh actions.
 * If the parent passes no list, the list is fetched once during initialization and kept in
 * AvailableConsignors. BuildRenderTree builds the markup by hand, nesting grid, items, select and
 * select items through separate fragment methods, and emits nothing until initialization ends. A
 * choice updates SelectedConsignorId and is reported through SelectedConsignorIdChanged, then
 * OnChange.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Pages;
using SharedUserInterface.Helpers;


namespace SharedUserInterface.Shared;

public class SelectConsignor : BasePage
{
    public SelectConsignor() : base(true)
    {
    }

    /// <summary>
    /// Set only when OnInitializedAsync ends. While it is false BuildRenderTree emits nothing, so
    /// the render that happens during the awaited fetch shows no empty dropdown.
    /// </summary>
    private bool _isInitialized = false;

    [Parameter] public List<Consignor>? AvailableConsignors { get; set; }

    [Parameter] public long? SelectedConsignorId { get; set; }
    [Parameter] public EventCallback<long?> SelectedConsignorIdChanged { get; set; }
    [Parameter] public EventCallback<long?> OnChange { get; set; }

    [Parameter] public bool AllowManage { get; set; } = true;

    protected async override Task OnInitializedAsync()
    {
        try
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            // A list supplied by the parent is used as is and no request is made. Only null
            // triggers the fetch, so an empty list stays empty.
            if (AvailableConsignors is null)
            {
                await LoadConsignors().ConfigureAwait(false);
            }
        }
        finally
        {
            // Set in finally so the component can render whether or not loading succeeded; an
            // exception still propagates afterwards.
            _isInitialized = true;
        }

    }

    /// <summary>
    /// Replaces AvailableConsignors only when ProcessResponse accepts the response; otherwise the
    /// previous list, possibly still null, is kept. The Refresh button also calls this.
    /// </summary>
    private async Task LoadConsignors()
    {
        DordaNix.Library.Api.Responses.ApiResponse response = await ApiHelper.GetConsignors().ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            AvailableConsignors = JTokenToDotNetObject.Convert<List<DordaNix.Library.DataAccess.Models.Consignor>>(response);
            ConsoleWriteLine($"# of available consignors: {AvailableConsignors.Count}");
        }

    }

    /// <summary>
    /// Handles the select's ValueChanged, including a clear to null. The local value is set first,
    /// then the paired Changed callback lets a binding parent receive the id, and last the optional
    /// OnChange notifies.
    /// </summary>
    private async Task OnSelectedValueChangedAsync(long? consignorId)
    {
        SelectedConsignorId = consignorId;
        await InvokeAsync(() => SelectedConsignorIdChanged.InvokeAsync(SelectedConsignorId)).ConfigureAwait(false);

        if (OnChange.HasDelegate)
        {
            await OnChange.InvokeAsync(SelectedConsignorId).ConfigureAwait(false);
        }

    }

    private async Task ShowPageConsignorsAsync()
    {
        await ShowComponentAsDialog(typeof(Consignors), "Consignors", null).ConfigureAwait(false);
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

        // When AllowManage is false, the whole second grid item with Manage and Refresh is left
        // out.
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
        builder.AddComponentParameter(7, "Value", SelectedConsignorId);
        builder.AddComponentParameter(8, "Label", "Select Consignor");
        builder.AddComponentParameter(9, "Variant", Variant.Outlined);
        builder.AddComponentParameter(10, "Margin", Margin.Dense);
        builder.AddComponentParameter(11, "Strict", true);
        // Clearing resets the selection to null, which reaches OnSelectedValueChangedAsync like
        // any other choice.
        builder.AddComponentParameter(12, "Clearable", true);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnSelectedValueChangedAsync));
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)RenderSelectItems);
        builder.CloseComponent();
    }

    private void RenderSelectItems(RenderTreeBuilder builder)
    {
        if (AvailableConsignors is null)
        {
            return;
        }

        foreach (Consignor model in AvailableConsignors)
        {
            builder.OpenComponent<MudSelectItem<long?>>(15);
            builder.AddComponentParameter(16, "Value", (long?)model.ConsignorId);
            // Each loop pass gets its own model variable, so every item shows its own consignor's
            // name.
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(itemBuilder => itemBuilder.AddContent(18, model.ConsignorName)));
            builder.CloseComponent();
        }
    }

    private void RenderManageActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudLink>(22);
        builder.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowPageConsignorsAsync()));
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(25, "Manage")));
        builder.CloseComponent();

        builder.AddMarkupContent(26, "\r\n            ");

        builder.OpenComponent<MudButton>(27);
        builder.AddComponentParameter(28, "Color", Color.Secondary);
        builder.AddComponentParameter(29, "Variant", Variant.Outlined);
        builder.AddComponentParameter(30, "Class", "ml-2");
        // The callback is bound to this component, so it renders again once the reload task
        // finishes and a new list appears.
        builder.AddComponentParameter(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => LoadConsignors()));
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(33, "Refresh")));
        builder.CloseComponent();
    }
}
