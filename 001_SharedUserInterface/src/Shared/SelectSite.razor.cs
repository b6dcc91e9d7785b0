/*
 * A Blazor component, also routable at /SelectSite, that shows a site dropdown in single- or
 * multi-select mode, plus a Manage link and a Refresh button. If the parent supplies no site list,
 * the list comes from browser storage or from the API. When exactly one site exists and it is not
 * already selected, that site is chosen automatically and the change callbacks are raised. Single
 * choices are reported through SelectedSiteChanged and OnChange, and multiple choices through
 * SelectedSitesChanged and OnMultiChange. Nothing renders until initialization completes,
 * including the optional load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Newtonsoft.Json;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;
using SharedUserInterface.Pages;
using DordaNix.Library.Api;

#pragma warning disable CA1416 // Validate platform compatibility

namespace SharedUserInterface.Shared;
[Route("/SelectSite")]
public class SelectSite : BasePage
{
	#region Parameters

	[Parameter] public bool AllowMultiple { get; set; }

	[Parameter] public bool IsSiteSelectionEnabled { get; set; } = true;

	[Parameter] public List<string> AvailableSites { get; set; }

	[Parameter] public string SelectedSite { get; set; }

	[Parameter]
	public EventCallback<string> SelectedSiteChanged { get; set; }

	[Parameter] public HashSet<string> SelectedSites { get; set; }

	[Parameter]
	public EventCallback<HashSet<string>> SelectedSitesChanged { get; set; }

	[Parameter] public EventCallback<string> OnChange { get; set; }
	[Parameter] public EventCallback<HashSet<string>> OnMultiChange { get; set; }

	#endregion

	#region Properties

	/// <summary>
	/// Signals when the component is done initializing
	/// </summary>
	private bool IsInitialized { get; set; }

	#endregion

	#region Constructor

	public SelectSite()
		: base(false)
	{
	}

	#endregion

	#region OnInitialized

	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync().ConfigureAwait(false);

		IsInitialized = false;
		try
		{
			// A list passed in by the parent is used as is and never triggers a load here.
			if (AvailableSites == null)
			{
				await LoadSites().ConfigureAwait(false);
			}

			// Example: with AvailableSites ["US"] and SelectedSite null, SelectedSite becomes "US"
			// and the parent is notified. With two or more sites, or when "US" is already
			// selected, nothing happens.
			if (AvailableSites != null && AvailableSites.Count == 1 && SelectedSite != AvailableSites[0])
			{
				SelectedSite = AvailableSites[0];
				await OnSiteChangedAsync(SelectedSite).ConfigureAwait(false);
			}
		}
		finally
		{
			IsInitialized = true;
		}
	}

    /// <summary>
    /// Fills AvailableSites from the stored copy or, failing that, from the API. On API success the
    /// result is written back to storage; on failure an error is shown. It is internal so other
    /// components in this assembly can trigger a load.
    /// </summary>
    internal async Task LoadSites(bool refresh = false)
	{

		eBaySiteResponse response = null;
		// The site list is cached in browser storage under a fixed key. Once that entry exists,
		// the API is no longer asked for the list unless a refresh is requested.
		string storageData = refresh ? null : await Storage.GetItemAsync($"{CachedDataItemKey.AvailableSites}").ConfigureAwait(false);
		if (storageData != null)
		{
			response = JsonConvert.DeserializeObject<eBaySiteResponse>(storageData);
		}
		else
		{
			var apiResponse = await ApiHelper.GetListOfSites().ConfigureAwait(false);

			if (ProcessResponse(apiResponse))
			{
				response = JTokenToDotNetObject.Convert<eBaySiteResponse>(apiResponse);

				await Storage.SetItemAsync($"{CachedDataItemKey.AvailableSites}", JsonConvert.SerializeObject(response)).ConfigureAwait(false);
			}
			else
			{
				DisplayError(apiResponse.GetErrorMessages());
			}
		}

		// A null response leaves the current list untouched rather than clearing it.
		if (response != null)
		{
			AvailableSites = response.Sites;
		}
	}

	#endregion

	#region Events

	/// <summary>
	/// Unlike the multi-select handler, this does not assign SelectedSite itself. It raises the
	/// binding callback first, then OnChange only if a handler is attached.
	/// </summary>
	private async Task OnSiteChangedAsync(string site)
	{
		await InvokeAsync(() =>
		{
			return SelectedSiteChanged.InvokeAsync(site);

		}).ConfigureAwait(false);

		if (OnChange.HasDelegate)
		{
			await InvokeAsync(() =>
			{
				return OnChange.InvokeAsync(site);

			}).ConfigureAwait(false);
		}
	}

	private async Task OnSelectedSitesChangedAsync(IEnumerable<string> sites)
	{
		// Copying into a new set collapses duplicates and hands the parent a set of its own rather
		// than the select's enumerable.
		SelectedSites = new HashSet<string>(sites);

		await InvokeAsync(() =>
		{
			return SelectedSitesChanged.InvokeAsync(SelectedSites);

		}).ConfigureAwait(false);

		if (OnMultiChange.HasDelegate)
		{
			await InvokeAsync(() =>
			{
				return OnMultiChange.InvokeAsync(SelectedSites);

			}).ConfigureAwait(false);
		}
	}

	private async Task ShowPageManageeBaySitesAsync()
	{
		// Opens the site management page inside a dialog titled "eBay Sites".
		await ShowComponentAsDialog(typeof(EBaySites), "eBay Sites").ConfigureAwait(false);
	}

	#endregion

	#region Rendering

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Nothing is drawn until initialization, including any site load, has finished.
		if (!IsInitialized) return;

		builder.OpenComponent<MudGrid>(0);
		builder.AddComponentParameter(1, "Spacing", 1);
		builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
		{
			gridBuilder.OpenComponent<MudItem>(3);
			gridBuilder.AddComponentParameter(4, "xs", 12);
			gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
			{
				itemBuilder.OpenComponent<MudSelect<string>>(6);
				itemBuilder.AddComponentParameter(7, "Label", "Select Site");
				itemBuilder.AddComponentParameter(8, "Variant", Variant.Outlined);
				itemBuilder.AddComponentParameter(9, "Margin", Margin.Dense);
				itemBuilder.AddComponentParameter(10, "Strict", true);
				itemBuilder.AddComponentParameter(11, "Dense", true);
				itemBuilder.AddComponentParameter(12, "Clearable", true);
				// Both the single-value and multi-value change callbacks are wired, so the same
				// markup serves either mode as chosen by AllowMultiple.
				itemBuilder.AddComponentParameter(13, "MultiSelection", AllowMultiple);
				itemBuilder.AddComponentParameter(14, "SelectAll", true);
				itemBuilder.AddComponentParameter(15, "AnchorOrigin", Origin.BottomLeft);
				itemBuilder.AddComponentParameter(16, "TransformOrigin", Origin.TopLeft);
				itemBuilder.AddComponentParameter(17, "Value", SelectedSite);
				itemBuilder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSiteChangedAsync));
				itemBuilder.AddComponentParameter(19, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, OnSelectedSitesChangedAsync));
				// GetMultiSelectionText both returns the caption and stores it in selectedText for
				// the text element below.
				itemBuilder.AddComponentParameter(20, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
				itemBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(sitesBuilder =>
				{
					if (AvailableSites == null) return;

					foreach (string site in AvailableSites)
					{
						sitesBuilder.OpenComponent<MudSelectItem<string>>(22);
						sitesBuilder.AddComponentParameter(23, "Value", site);
						sitesBuilder.CloseComponent();
					}
				}));
				itemBuilder.CloseComponent();
				itemBuilder.AddMarkupContent(24, "\r\n            ");
				itemBuilder.OpenComponent<MudText>(25);
				itemBuilder.AddComponentParameter(26, "Typo", Typo.body1);
				// selectedText is set only by GetMultiSelectionText, so this text stays empty
				// until the select asks for a multi-selection caption.
				itemBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(28, selectedText)));
				itemBuilder.CloseComponent();
			}));
			gridBuilder.CloseComponent();
			gridBuilder.AddMarkupContent(29, "\r\n        ");
			gridBuilder.OpenComponent<MudItem>(30);
			gridBuilder.AddComponentParameter(31, "xs", 12);
			gridBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(itemBuilder =>
			{
				itemBuilder.OpenComponent<MudLink>(33);
				itemBuilder.AddComponentParameter(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => ShowPageManageeBaySitesAsync()));
				itemBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(linkBuilder => linkBuilder.AddContent(36, "Manage")));
				itemBuilder.CloseComponent();
				itemBuilder.AddMarkupContent(37, "\r\n            ");
				itemBuilder.OpenComponent<MudButton>(38);
				itemBuilder.AddComponentParameter(39, "Color", Color.Secondary);
				itemBuilder.AddComponentParameter(40, "Variant", Variant.Outlined);
				itemBuilder.AddComponentParameter(41, "Class", "ml-2");
				// Refresh calls the same loader but skips the cached entry, so the API is asked
				// and a successful result replaces the stored entry.
				itemBuilder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => LoadSites(true)));
				itemBuilder.AddAttribute(43, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(44, "Refresh")));
				itemBuilder.CloseComponent();
			}));
			gridBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	#endregion

	/// <summary>
	/// Last caption produced for a multi-selection, read during rendering.
	/// </summary>
	private string selectedText;
	/// <summary>
	/// Logs the count and builds the caption, adding "s" only when more than one site is selected:
	/// 1 gives "1 site selected", 3 gives "3 sites selected", and 0 gives "0 site selected".
	/// </summary>
	private string GetMultiSelectionText(List<string> selectedValues)
	{
		ConsoleWriteLine($"{selectedValues.Count} sites selected");
		selectedText = $"{selectedValues.Count} site{(selectedValues.Count > 1 ? "s" : "")} selected";
		return selectedText;
	}

}
