/*
 * Renders an account picker that fetches the seller accounts and shows their user IDs in a
 * MudSelect, with Manage and Refresh actions below it. A Loading placeholder is shown until
 * OnInitializedAsync finishes. Accounts are fetched only when the parent supplies no
 * AvailableAccounts, and when exactly one account exists it is picked automatically. Picks made in
 * the select go through OnSelectedAccountChangedAsync or OnSelectedAccountsChangedAsync, which
 * store the value first and then raise the two-way binding callback and the optional OnChange or
 * OnMultiChange. GetMultiSelectionText both returns the select's summary text and fills the text
 * line rendered under it.
 */
namespace SharedUserInterface.Shared
{
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.AspNetCore.Components.Web;
	using MudBlazor;
	using Newtonsoft.Json;
	using SharedUserInterface.Helpers;
	using SharedUserInterface.Pages;
	using DordaNix.Library.Api.Responses;
	using DordaNix.Library.DataAccess.Models;

	[Route("/SelectAccount")]
	public class SelectAccount : BasePage
	{
		#region Private Fields

		/// <summary>
		/// Written only by GetMultiSelectionText, so the text line under the select shows nothing
		/// until MudSelect has asked for multi-selection text.
		/// </summary>
		string selectedText;
	
		#endregion Private Fields

		#region Public Properties

		[Parameter]
		public bool AllowMultiple { get; set; }
		[Parameter]
		public List<string>? AvailableAccounts { get; set; }
		[Parameter]
		public string? SelectedAccount { get; set; }
		[Parameter]
		public HashSet<string>? SelectedAccounts { get; set; }
		[Parameter]
		public EventCallback<string> SelectedAccountChanged { get; set; }
		[Parameter]
		public EventCallback<HashSet<string>?> SelectedAccountsChanged { get; set; }
		[Parameter]
		public EventCallback<string> OnChange { get; set; }
		[Parameter]
		public EventCallback<HashSet<string>> OnMultiChange { get; set; }

		#endregion Public Properties

		#region Private Properties

		/// <summary>
		/// Set only as the last step of OnInitializedAsync; while it is false, BuildRenderTree
		/// renders the Loading component alone.
		/// </summary>
		private bool IsInitialized { get; set; }

		#endregion Private Properties

		#region Protected Methods
		public SelectAccount() : base(true)
		{

		}

		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync().ConfigureAwait(false);

			// A parent that passes its own list skips both the storage read and the server call.
			if (AvailableAccounts == null)
			{
				await LoadAccounts().ConfigureAwait(false);
			}
			// Example: a loaded list ["A"] with SelectedAccount null sets "A" and raises the
			// change callbacks, but raises nothing if the parent already passed "A"; lists of zero
			// or two or more accounts leave the selection unchanged.
			if (AvailableAccounts?.Count == 1 && SelectedAccount != AvailableAccounts[0])
			{
				SelectedAccount = AvailableAccounts[0];
				await OnSelectedAccountChangedAsync(SelectedAccount).ConfigureAwait(false);
			}

			IsInitialized = true;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// The early return keeps the select from rendering before the account list has been
			// loaded.
			if (!IsInitialized)
			{
				builder.OpenComponent<Loading>(44);
				builder.CloseComponent();
				return;
			}

			builder.OpenComponent<MudGrid>(0);
			builder.AddAttribute(1, "Spacing", 1);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				// Account Selection
				gridBuilder.OpenComponent<MudItem>(3);
				gridBuilder.AddAttribute(4, "xs", 12);
				gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
				{
					itemBuilder.OpenComponent<MudSelect<string>>(6);
					itemBuilder.AddAttribute(7, "Label", "Select Account");
					itemBuilder.AddAttribute(8, "MultiSelection", AllowMultiple);
					itemBuilder.AddAttribute(9, "SelectAll", true);
					itemBuilder.AddAttribute(10, "AnchorOrigin", Origin.BottomLeft);
					itemBuilder.AddAttribute(11, "TransformOrigin", Origin.TopLeft);
					itemBuilder.AddAttribute(12, "Variant", Variant.Outlined);
					itemBuilder.AddAttribute(13, "Margin", Margin.Dense);
					itemBuilder.AddAttribute(14, "Strict", true);
					itemBuilder.AddAttribute(15, "Clearable", true);
					// Value and ValueChanged carry the single selection, and SelectedValues and
					// SelectedValuesChanged carry the set when MultiSelection is on.
					itemBuilder.AddAttribute(16, "Value", SelectedAccount);
					itemBuilder.AddAttribute(23, "SelectedValues", SelectedAccounts);
					itemBuilder.AddAttribute(17, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSelectedAccountChangedAsync));
					itemBuilder.AddAttribute(18, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, OnSelectedAccountsChangedAsync));
					// MudSelect passes in the values currently selected, and the returned count
					// text becomes the select's display text.
					itemBuilder.AddAttribute(19, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
					itemBuilder.AddAttribute(20, "ChildContent", (RenderFragment)(selectBuilder =>
					{
						// While the list is null, for example after a failed first load, the
						// select has no items.
						if (AvailableAccounts != null)
						{
							foreach (var account in AvailableAccounts)
							{
								selectBuilder.OpenComponent<MudSelectItem<string>>(21);
								selectBuilder.AddAttribute(22, "Value", account);
								selectBuilder.CloseComponent();
							}
						}
					}));
					itemBuilder.CloseComponent();

					itemBuilder.OpenComponent<MudText>(24);
					itemBuilder.AddAttribute(25, "Typo", Typo.body1);
					itemBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(textBuilder =>
					{
						textBuilder.AddContent(27, selectedText);
					}));
					itemBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();

				// Manage And Refresh Actions
				gridBuilder.OpenComponent<MudItem>(29);
				gridBuilder.AddAttribute(30, "xs", 12);
				gridBuilder.AddAttribute(31, "ChildContent", (RenderFragment)(itemBuilder =>
				{
					itemBuilder.OpenComponent<MudLink>(32);
					// Only opens ManageeBayAccounts in a dialog; the list shown here is not
					// reloaded when the dialog closes.
					itemBuilder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowPageManageeBayAccountsAsync()));
					itemBuilder.AddAttribute(34, "ChildContent", (RenderFragment)(linkBuilder =>
					{
						linkBuilder.AddContent(35, "Manage");
					}));
					itemBuilder.CloseComponent();

					itemBuilder.OpenComponent<MudButton>(37);
					itemBuilder.AddAttribute(38, "Color", Color.Secondary);
					itemBuilder.AddAttribute(39, "Variant", Variant.Outlined);
					itemBuilder.AddAttribute(40, "Class", "ml-2");
					// Reloads through LoadAccounts but skips the cached copy, so the server is asked
					// and a successful result replaces the stored copy.
					itemBuilder.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, e => LoadAccounts(true)));
					itemBuilder.AddAttribute(42, "ChildContent", (RenderFragment)(buttonBuilder =>
					{
						buttonBuilder.AddContent(43, "Refresh");
					}));
					itemBuilder.CloseComponent();
				}));
				gridBuilder.CloseComponent();
			}));
			builder.CloseComponent();
		}

		#endregion Protected Methods

		#region Internal Methods

		/// <summary>
		/// Reads the account list from browser storage first and calls the server only when nothing
		/// is cached or a refresh is requested, then stores the server result for the next load.
		/// </summary>
		internal async Task LoadAccounts(bool refresh = false)
		{
			List<eBaySellerAccount>? response = null;

			// See If Saved In Storage
			var message = refresh ? null : await Storage.GetItemAsync($"{CachedDataItemKey.AvailableAccounts}").ConfigureAwait(false);
			// A cached copy is refreshed here only on request, so an account added elsewhere
			// appears once the stored item is gone or Refresh is clicked.
			if (message != null)
			{
				// The cached string is the JSON this method stored after an earlier successful
				// server call.
				response = JsonConvert.DeserializeObject<List<eBaySellerAccount>>(message)!;
			}
			else
			{
				var apiResponse = await ApiHelper.GetListOfeBayAccounts().ConfigureAwait(false);
				// On failure the response stays null, so AvailableAccounts keeps its previous
				// value and nothing is written to storage.
				if (ProcessResponse(apiResponse))
				{
					// Convert Results To List
					response = response = JTokenToDotNetObject.Convert<List<eBaySellerAccount>>(apiResponse);
					await Storage.SetItemAsync($"{CachedDataItemKey.AvailableAccounts}", JsonConvert.SerializeObject(response)).ConfigureAwait(false);
				}
				else
				{
					DisplayError(apiResponse.GetErrorMessages());
				}
			}

			// The list is replaced, not merged, with one UserId per account; an empty result gives
			// an empty list rather than null.
			if(response is not null)
			{
				AvailableAccounts = new();
				foreach (var account in response)
				{
					AvailableAccounts.Add(account.UserId!);
				}
			}
		}

		/// <summary>
		/// The property is set before any callback runs, so the parent and the next render see the
		/// same value; invoking an EventCallback that has no delegate does nothing.
		/// </summary>
		private async Task OnSelectedAccountChangedAsync(string account)
		{
			// Update Data Binding And Invoke Callback On Main Thread
			SelectedAccount = account;

			// InvokeAsync runs the callback through the component's dispatcher, because the awaits
			// before it may have resumed elsewhere.
			await InvokeAsync(() =>
			{
				return SelectedAccountChanged.InvokeAsync(SelectedAccount);
			}).ConfigureAwait(false);

			// Invoke Optional Callback
			if (OnChange.HasDelegate)
			{
				await InvokeAsync(() =>
				{
					return OnChange.InvokeAsync(SelectedAccount);
				}).ConfigureAwait(false);
			}
		}

		private async Task OnSelectedAccountsChangedAsync(IEnumerable<string> accountsChanged)
		{
			// Update Data Binding And Invoke Callback On Main Thread
			HashSet<string> accountsUpdated = new(accountsChanged);
			SelectedAccounts = accountsUpdated;

			await InvokeAsync(() =>
			{
				return SelectedAccountsChanged.InvokeAsync(SelectedAccounts);
			}).ConfigureAwait(false);

			// Invoke Optional Callback
			if (OnMultiChange.HasDelegate)
			{
				await InvokeAsync(() =>
				{
					return OnMultiChange.InvokeAsync(SelectedAccounts);
				}).ConfigureAwait(false);
			}
		}

		async Task ShowPageManageeBayAccountsAsync()
		{
			await ShowComponentAsDialog(typeof(ManageeBayAccounts), "eBay Accounts", null).ConfigureAwait(false);
		}
		
#endregion Internal Methods

		#region Public Properties

		[Parameter]
		public bool IsAccountSelectionEnabled { get; set; } = true;

		#endregion Public Properties

		/// <summary>
		/// Example: with three accounts selected this returns "Selected: 3", logs "3 accounts
		/// selected", and leaves the same text in selectedText for the line under the select.
		/// </summary>
		string? GetMultiSelectionText(List<string> selectedValues)
		{
			ConsoleWriteLine($"{selectedValues.Count} accounts selected");
			selectedText = $"Selected: {selectedValues.Count}";
			return selectedText;
		}
	}
}
