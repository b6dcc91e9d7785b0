/*
 * Dialog content that asks why a subscription is being cancelled. It collects a required reason
 * chosen from a fixed list plus free-text comments, both written into one
 * SubscriptionCancellationRequest. The constructor fills AvailableReasons, and BuildRenderTree
 * turns each entry into a select option and binds both inputs to request. The action buttons close
 * the MudDialog instance the component was opened in. The "Cancel Subscription" button runs
 * SaveButtonClicked, which returns request as an OK result only once a reason is set, while the
 * other button closes the dialog without it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DordaNix.Library.Api.Requests;
using MudBlazor;

namespace SharedUserInterface.Pages;

public class GetSubscriptionCancellationReason : SharedUserInterface.Shared.BasePage
{
    /// <summary>
    /// Maps each selectable reason to its display text. The enum value is the key, and the text is
    /// what the option shows.
    /// </summary>
    public Dictionary<CancelationReasonEnum, string> AvailableReasons { get; set; } = new Dictionary<CancelationReasonEnum, string>();
    /// <summary>
    /// Model bound to both inputs and returned to the caller on confirmation. It starts with no
    /// reason set.
    /// </summary>
    private SubscriptionCancellationRequest request { get; set; } = new SubscriptionCancellationRequest();

    public GetSubscriptionCancellationReason() : base(false)
    {
        AvailableReasons.Add(CancelationReasonEnum.DifficultToUse, "Difficult to use");
        AvailableReasons.Add(CancelationReasonEnum.Expensive, "Expensive");
        AvailableReasons.Add(CancelationReasonEnum.MissingNeededFeatures, "Missing needed features");
        AvailableReasons.Add(CancelationReasonEnum.PoorCustomerSupport, "Poor customer support");
        AvailableReasons.Add(CancelationReasonEnum.Slow, "Slow");
        AvailableReasons.Add(CancelationReasonEnum.Other, "Other");
    }

    #region Cascading Parameters
    /// <summary>
    /// Supplied by MudBlazor when this component is shown as dialog content. It is null otherwise,
    /// which is why the two button handlers call it through ?.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance? MudDialog { get; set; }

    #endregion

    /// <summary>
    /// Called on Dialog Load
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudContainer>(2);
            contentBuilder.AddAttribute(3, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudSelect<string>>(4);
                containerBuilder.AddAttribute(5, "Label", "Reason");
                containerBuilder.AddAttribute(6, "Variant", Variant.Outlined);
                containerBuilder.AddAttribute(7, "Dense", true);
                containerBuilder.AddAttribute(8, "Margin", Margin.Dense);
                containerBuilder.AddAttribute(9, "Required", true);
                // The select works on strings, so the stored reason is the enum member's name
                // rather than its numeric value.
                containerBuilder.AddAttribute(10, "Value", request.CancelationReason);
                containerBuilder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.CancelationReason = value));
                containerBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(selectBuilder =>
                {
                    foreach (CancelationReasonEnum key in AvailableReasons.Keys)
                    {
                        selectBuilder.OpenComponent<MudSelectItem<string>>(13);
                        // Each option's value is key.ToString(), for example
                        // "MissingNeededFeatures", while AvailableReasons[key] supplies the
                        // visible label "Missing needed features".
                        selectBuilder.AddAttribute(14, "Value", key.ToString());
                        selectBuilder.AddAttribute(15, "ChildContent", (RenderFragment)(itemBuilder =>
                        {
                            itemBuilder.AddContent(16, AvailableReasons[key]);
                        }));
                        selectBuilder.CloseComponent();
                    }
                }));
                containerBuilder.CloseComponent();

                containerBuilder.OpenComponent<MudTextField<string>>(18);
                containerBuilder.AddAttribute(19, "Label", "Comments");
                containerBuilder.AddAttribute(20, "Variant", Variant.Outlined);
                containerBuilder.AddAttribute(21, "Lines", 5);
                containerBuilder.AddAttribute(22, "Value", request.Comments);
                containerBuilder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, value => request.Comments = value));
                containerBuilder.CloseComponent();
            }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(24, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenElement(25, "div");
            actionsBuilder.AddAttribute(26, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");
            actionsBuilder.OpenComponent<MudButton>(27);
            actionsBuilder.AddAttribute(28, "Color", Color.Secondary);
            actionsBuilder.AddAttribute(29, "Variant", Variant.Outlined);
            actionsBuilder.AddAttribute(30, "Class", "mb-3");
            // This button confirms the cancellation; SaveButtonClicked validates before closing.
            actionsBuilder.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveButtonClicked));
            actionsBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(33, "Cancel Subscription");
            }));
            actionsBuilder.CloseComponent();
            actionsBuilder.OpenComponent<MudButton>(35);
            actionsBuilder.AddAttribute(36, "Color", Color.Primary);
            actionsBuilder.AddAttribute(37, "Variant", Variant.Filled);
            actionsBuilder.AddAttribute(38, "Class", "mb-3 ml-2");
            // The "Never mind" button is wired to CancelButtonClicked, which closes the dialog
            // without handing back request.
            actionsBuilder.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelButtonClicked));
            actionsBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddContent(41, "Never mind, I changed my mind");
            }));
            actionsBuilder.CloseComponent();
            actionsBuilder.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void Cancel()
    {
        MudDialog.Cancel();
    }

    private void SaveButtonClicked()
    {
        // A missing or whitespace-only reason keeps the dialog open and shows an error instead.
        if (string.IsNullOrWhiteSpace(request.CancelationReason))
        {
            DisplayError("Please select reason for cancellation");
            return;
        }

        // The caller receives the whole request, holding both the reason name and the comments, as
        // the dialog's result data.
        MudDialog?.Close(DialogResult.Ok(request));
    }

    private void CancelButtonClicked()
    {
        MudDialog?.Close();
    }
}
