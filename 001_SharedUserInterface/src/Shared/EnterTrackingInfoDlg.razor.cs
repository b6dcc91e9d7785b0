/*
 * Hosts a MudBlazor dialog with one EnterTrackingInfo form per transaction. Each form registers
 * itself by order line item id through a component reference capture that assigns to etiRef, whose
 * setter adds it to TrackingInfoByOrderLineItemId. Save closes the dialog with an Ok result
 * carrying that dictionary of live form components, from which the caller can read each
 * TrackingInfos. Cancel cancels the dialog without a result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

public class EnterTrackingInfoDlg : BasePage {
    [Parameter] public List<TransactionResponse> Transactions { get; set; }

	[CascadingParameter] private MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Keyed by each transaction's OrderLineItemId. Dictionary.Add throws if two transactions share
    /// an id, if the same component is captured twice, or if an id is null.
    /// </summary>
    public Dictionary<string, EnterTrackingInfo> TrackingInfoByOrderLineItemId = new Dictionary<string, EnterTrackingInfo>();

	public EnterTrackingInfoDlg() : base(true) { }

    protected override async Task OnInitializedAsync() {
		await base.OnInitializedAsync().ConfigureAwait(false);
    }

    private void OnCancel() {
		MudDialog.Cancel();
	}

    /// <summary>
    /// Acts as a write-only sink for the reference capture, and reading it always yields null. Only
    /// the setter does any work, adding the assigned component under its transaction's id.
    /// </summary>
    private EnterTrackingInfo etiRef {
        get {
            return null;
        }
        set {
            EnterTrackingInfo eti = value;
            TrackingInfoByOrderLineItemId.Add(eti.Transaction.OrderLineItemId, eti);
        }
    }

    private void OnSave() {
        // The result holds the component instances themselves, so the caller sees the current
        // values of their TrackingInfos.
        MudDialog.Close(DialogResult.Ok(TrackingInfoByOrderLineItemId));
    }

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		// Removes the small dialog's width cap and keeps the content between 26rem and 37rem tall,
		// scrolling when content overflows. At 530px wide or less, the dialog takes the full
		// screen.
		builder.AddMarkupContent(0, "<style>\r\n    .mud-dialog-width-sm {\r\n        max-width: unset;\r\n    }\r\n    .mud-dialog-content {\r\n        min-height: 26rem;\r\n        max-height: clamp(26rem, 65vh, 37rem);\r\n        overflow: auto;\r\n    }\r\n\r\n    @media (max-width: 530px) {\r\n        .mud-dialog {\r\n            width: 100%;\r\n            height: 100vh;\r\n        }\r\n\r\n        .mud-dialog-content {\r\n            min-height: 26rem;\r\n            max-height: clamp(26rem, 65vh, 37rem);\r\n            overflow: auto;\r\n        }\r\n    }\r\n</style>\r\n\r\n");
		builder.OpenComponent<MudDialog>(1);
		builder.AddAttribute(2, "DialogContent", (RenderFragment)(content => {
			content.OpenComponent<MudContainer>(3);
			content.AddAttribute(4, "ChildContent", (RenderFragment)(container => {
				// A null list renders an empty container, and Save then returns an empty
				// dictionary.
				if (Transactions != null) {
					foreach (TransactionResponse transaction in Transactions) {
						container.OpenComponent<EnterTrackingInfo>(5);
						container.AddComponentParameter(6, "Transaction", transaction);
						// Runs when each child is created and passes the instance through etiRef's
						// setter to register it.
						container.AddComponentReferenceCapture(7, component => { etiRef = (EnterTrackingInfo)component; });
						container.CloseComponent();
					}
				}
			}));
			content.CloseComponent();
		}));
		builder.AddAttribute(8, "DialogActions", (RenderFragment)(actions => {
			actions.OpenComponent<MudButton>(9);
			actions.AddComponentParameter(10, "Color", Color.Primary);
			actions.AddComponentParameter(11, "Variant", Variant.Filled);
			actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
			actions.AddAttribute(13, "ChildContent", (RenderFragment)(button => button.AddContent(14, "Save")));
			actions.CloseComponent();
			actions.AddMarkupContent(15, "\r\n        ");
			actions.OpenComponent<MudButton>(16);
			actions.AddComponentParameter(17, "Color", Color.Secondary);
			actions.AddComponentParameter(18, "Variant", Variant.Outlined);
			actions.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
			actions.AddAttribute(20, "ChildContent", (RenderFragment)(button => button.AddContent(21, "Cancel")));
			actions.CloseComponent();
		}));
		builder.CloseComponent();
	}
}
