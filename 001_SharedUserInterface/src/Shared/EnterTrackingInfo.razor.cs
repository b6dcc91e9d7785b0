/*
 * Shows a form for one transaction's shipment tracking entries: its title and order line item id,
 * then one row per entry. Each row has a tracking number field, a carrier field, an "Add another"
 * button and a "Remove" button. OnInitializedAsync copies Transaction.ShipmentTrackingInfo into
 * TrackingInfos and only then sets isInitialized, and BuildRenderTree draws nothing until that
 * flag is set. Because the collection is a copy of the list, adding or removing rows leaves the
 * transaction's own list unchanged. Field edits, however, are written into the TrackingInfo
 * objects themselves, which that list may also hold.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

public class EnterTrackingInfo : BasePage {
	/// <summary>
	/// Must be set before initialisation, because OnInitializedAsync reads its ShipmentTrackingInfo
	/// without a null check.
	/// </summary>
	[Parameter] public TransactionResponse Transaction { get; set; }

	public ObservableCollection<TrackingInfo> TrackingInfos { get; set; }

	/// <summary>
	/// The base initialisation is awaited before TrackingInfos is assigned, so a render can happen
	/// in between. This flag stops BuildRenderTree from running before the collection exists.
	/// </summary>
	private bool isInitialized = false;

	public EnterTrackingInfo() : base(true) { }

	protected override async Task OnInitializedAsync() {
		await base.OnInitializedAsync().ConfigureAwait(false);

		if (Transaction.ShipmentTrackingInfo != null) {
			TrackingInfos = new ObservableCollection<TrackingInfo>(Transaction.ShipmentTrackingInfo);
		} else {
			TrackingInfos = new ObservableCollection<TrackingInfo>();
		}

		isInitialized = true;
	}

	/// <summary>
	/// Always appends a blank entry at the end, whichever row's button was clicked.
	/// </summary>
	private void AddAnotherTracking() {
		TrackingInfos.Add(new TrackingInfo());
	}

	/// <summary>
	/// Removes the first entry equal to ti. If ti is not in the collection, nothing changes.
	/// </summary>
	private void RemoveTracking(MouseEventArgs args, TrackingInfo ti) {
		TrackingInfos.Remove(ti);
	}

	/// <summary>
	/// Returns false as soon as any entry has a null, empty or whitespace tracking number or
	/// carrier. An empty collection returns true.
	/// </summary>
	private bool IsAddAnotherEnabled() {
		bool enabled = true;
		foreach (TrackingInfo info in TrackingInfos) {
			if (string.IsNullOrWhiteSpace(info.TrackingNumber) || string.IsNullOrWhiteSpace(info.ShippingCarrier)) {
				enabled = false;
				break;
			}
		}
		return enabled;
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		if (!isInitialized) {
			return;
		}

		builder.OpenComponent<MudGrid>(0);
		builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid => {
			grid.OpenComponent<MudItem>(2);
			// Title and id share one row at md width (6 + 6 = 12 columns) and stack at xs.
			grid.AddComponentParameter(3, "xs", 12);
			grid.AddComponentParameter(4, "md", 6);
			grid.AddAttribute(5, "ChildContent", (RenderFragment)(item => {
				item.AddContent(6, "Title: ");
				item.AddContent(7, Transaction.Title);
			}));
			grid.CloseComponent();
			grid.AddMarkupContent(8, "\r\n        ");
			grid.OpenComponent<MudItem>(9);
			grid.AddComponentParameter(10, "xs", 12);
			grid.AddComponentParameter(11, "md", 6);
			grid.AddAttribute(12, "ChildContent", (RenderFragment)(item => {
				item.AddContent(13, "Order Line Item Id: ");
				item.AddContent(14, Transaction.OrderLineItemId);
			}));
			grid.CloseComponent();

			// If the last row was removed, or no tracking info existed, this puts back one blank
			// entry. The form therefore always shows at least one row. Note that this changes
			// component state during rendering.
			if (TrackingInfos == null || TrackingInfos.Count == 0) {
				TrackingInfos = new ObservableCollection<TrackingInfo>();
				TrackingInfos.Add(new TrackingInfo());
			}

			// Each entry emits four items with md=3, which fill one 12-column row (4 × 3). Every
			// iteration reuses sequence numbers 15–57 without a key, so the diff matches rows by
			// position.
			foreach (TrackingInfo ti in TrackingInfos) {
				grid.OpenComponent<MudItem>(15);
				grid.AddComponentParameter(16, "xs", 12);
				grid.AddComponentParameter(17, "md", 3);
				grid.AddAttribute(18, "ChildContent", (RenderFragment)(item => {
					item.OpenComponent<MudTextField<string>>(19);
					item.AddComponentParameter(20, "Label", "Tracking #");
					item.AddComponentParameter(21, "Variant", Variant.Outlined);
					item.AddComponentParameter(22, "Margin", Margin.Dense);
					item.AddComponentParameter(23, "Value", ti.TrackingNumber);
					// Writes into the captured entry object. Creating the callback with this makes
					// the component re-render after the value changes.
					item.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { ti.TrackingNumber = newValue; }));
					item.CloseComponent();
				}));
				grid.CloseComponent();
				grid.AddMarkupContent(25, "\r\n            ");
				grid.OpenComponent<MudItem>(26);
				grid.AddComponentParameter(27, "xs", 12);
				grid.AddComponentParameter(28, "md", 3);
				grid.AddAttribute(29, "ChildContent", (RenderFragment)(item => {
					item.OpenComponent<MudTextField<string>>(30);
					item.AddComponentParameter(31, "Label", "Shipping Carrier");
					item.AddComponentParameter(32, "Variant", Variant.Outlined);
					item.AddComponentParameter(33, "Margin", Margin.Dense);
					item.AddComponentParameter(34, "Value", ti.ShippingCarrier);
					item.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, (string newValue) => { ti.ShippingCarrier = newValue; }));
					item.CloseComponent();
				}));
				grid.CloseComponent();
				grid.AddMarkupContent(36, "\r\n            ");
				grid.OpenComponent<MudItem>(37);
				grid.AddComponentParameter(38, "xs", 12);
				grid.AddComponentParameter(39, "md", 3);
				grid.AddAttribute(40, "ChildContent", (RenderFragment)(item => {
					item.OpenComponent<MudButton>(41);
					item.AddComponentParameter(42, "Color", Color.Primary);
					item.AddComponentParameter(43, "Variant", Variant.Outlined);
					item.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAnotherTracking));
					item.AddAttribute(45, "ChildContent", (RenderFragment)(button => button.AddContent(46, "Add another")));
					item.CloseComponent();
				}));
				grid.CloseComponent();
				grid.AddMarkupContent(47, "\r\n            ");
				grid.OpenComponent<MudItem>(48);
				grid.AddComponentParameter(49, "xs", 12);
				grid.AddComponentParameter(50, "md", 3);
				grid.AddAttribute(51, "ChildContent", (RenderFragment)(item => {
					item.OpenComponent<MudButton>(52);
					item.AddComponentParameter(53, "Color", Color.Warning);
					item.AddComponentParameter(54, "Variant", Variant.Outlined);
					// The lambda captures this iteration's ti, so each Remove button removes its
					// own row.
					item.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => { RemoveTracking(e, ti); }));
					item.AddAttribute(56, "ChildContent", (RenderFragment)(button => button.AddContent(57, "Remove")));
					item.CloseComponent();
				}));
				grid.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}
}
