/*
 * Page component for starting order imports: the user picks one or more accounts, chooses between
 * importing everything or only orders within a date range, and presses Start Import. The click
 * handler checks the inputs and then builds one ImportOrdersRequest per selected account, sends
 * them all through ApiHelper at once, and shows either the combined error messages or a single
 * success message. The markup is built by hand in BuildRenderTree, and child components write back
 * into the page's fields through value-changed callbacks. SelectedAccounts, SelectedOption and
 * _dateRange are read only when the button is clicked.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route("/ImportOrders")]
public class ImportOrders : BasePage
{
	/// <summary>
	/// Set only by OnAccountsSelected, so it stays null until the account selector first reports a
	/// change.
	/// </summary>
	public string[]? SelectedAccounts { get; private set; }
	/// <summary>
	/// Holds either "All" or "WithinDateRange", which are the two radio values, and is compared as
	/// an exact string in the handler, the request builder and the render tree.
	/// </summary>
	private string SelectedOption { get; set; } = "All";
	/// <summary>
	/// The picker's current range, replaced whenever the picker raises DateRangeChanged; its Start
	/// and End are copied out only on click.
	/// </summary>
	private DateRange _dateRange;
	/// <summary>
	/// Assigned by the reference capture, which exists only while the date range picker is
	/// rendered.
	/// </summary>
	private MudDateRangePicker _picker = null!;
	private DateTime? StartDate { get; set; }
	private DateTime? EndDate { get; set; }

	public bool IsStartImportButtonDisabled { get; private set; }
	
	
	public ImportOrders() : base(true)
	{
		// The default range ends at the current time and starts 119 days earlier, and _dateRange
		// is seeded from it so the picker opens with that span.
		EndDate = DateTime.Now;
		StartDate = EndDate.Value.AddDays(-119);
		_dateRange = new DateRange(StartDate, EndDate);
	}

	protected override async Task OnInitializedAsync()
    {
		await base.OnInitializedAsync().ConfigureAwait(false);
    }
	private async Task OnStartImportClickedAsync()
	{
		// In "All" mode the dates are cleared, so the requests built later carry no From or To.
		if(SelectedOption.Equals("All"))
		{
			StartDate = null;
			EndDate = null;
        }
        else
        {
            // The null-conditional turns a missing range into null dates, which the checks below
            // report to the user.
            StartDate = _dateRange?.Start;
            EndDate = _dateRange?.End;
        }

        // The finally block resets this flag on every exit, including the validation returns.
        IsStartImportButtonDisabled = true;
        try
        {
            // Accounts are checked first; the date checks apply only in range mode, because in
            // "All" mode both dates were just nulled.
            if (SelectedAccounts == null || SelectedAccounts.Length == 0)
            {
                DisplayError("At least one account must be selected");
                return;
            }

            if (SelectedOption == "WithinDateRange")
            {
                if (StartDate == null)
                {
                    DisplayError("Start date must be selected");
                    return;
                }
                if (EndDate == null)
                {
                    DisplayError("End date must be selected");
                    return;
                }
                // Both values are known to be non-null here, so this compares the actual dates.
                if (StartDate > EndDate)
                {
                    DisplayError("Start date can not be later than end date");
                    return;
                }
            }

            await InitiateImportAsync().ConfigureAwait(false);
        }
        finally
        {
            IsStartImportButtonDisabled = false;
        }
    }

	private async Task InitiateImportAsync()
	{
		// SelectedAccounts is checked again here because the method does not rely on the caller
		// having checked it.
		if(SelectedAccounts == null)
		{
			return;
		}

        DisplayInfo("Initiating background task to Import Orders");
		List<ImportOrdersRequest> requests = [];
		ImportOrdersRequest? importOrdersRequest = null;
		foreach (var account in SelectedAccounts)
		{
			if(SelectedOption == "All")
			{
				importOrdersRequest = new ImportOrdersRequest
				{
					eBayUserID = account,
                    RunTimeEnvironment = RunTimeEnvironment
                };
			}
			else if (SelectedOption == "WithinDateRange")
			{
				// The null-forgiving operators depend on OnStartImportClickedAsync having rejected
				// missing dates before this is called.
				var startDate = StartDate!.Value;
				var endDate = EndDate!.Value;
				importOrdersRequest = new ImportOrdersRequest
				{
                    eBayUserID = account,
                    RunTimeEnvironment = RunTimeEnvironment,
                    From = startDate,
                    To = endDate
                };
            }


			if (importOrdersRequest != null)
			{
				requests.Add(importOrdersRequest);
			}
		}

		// Every call is started before any of them is awaited, so the imports for all accounts run
		// at the same time.
		List<Task<ApiResponse>> tasks = new();
		foreach (var request in requests)
		{
			tasks.Add(ApiHelper.ImportOrders(request));
		}
		await Task.WhenAll(tasks).ConfigureAwait(false);

		string errorMessage = string.Empty;
		// After WhenAll each task has already finished, so awaiting it here only reads its
		// response.
		foreach (var task in tasks)
		{
			var response = await task.ConfigureAwait(false);
			if (!response.IsSuccessful)
			{
                // Each failed account adds its messages on a line of its own; for example, two
                // failures give two lines in one error popup.
                errorMessage += response.GetErrorMessages() + Environment.NewLine;
            }
			
		}

		// A single failure anywhere shows the error; the success message appears only if every
		// response succeeded.
		if(!string.IsNullOrWhiteSpace(errorMessage))
		{
			DisplayError(errorMessage);
		}
		else
		{
            DisplaySuccess("Successfully initiated background task to Import Orders");
        }
	}

	/// <summary>
	/// The sequence numbers are fixed for each source position, which Blazor's diffing needs in
	/// order to match elements between renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudText>(0);
		builder.AddAttribute(1, "Typo", Typo.h6);
		builder.AddAttribute(2, "GutterBottom", true);
		builder.AddAttribute(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, "Import Orders")));
		builder.CloseComponent();
		builder.AddMarkupContent(6, "\r\n\r\n");

		builder.OpenComponent<SelectAccount>(7);
		builder.AddAttribute(8, "AllowMultiple", true);
		builder.AddAttribute(9, "OnMultiChange", EventCallback.Factory.Create<HashSet<string>>(this, OnAccountsSelected));
		builder.CloseComponent();
		builder.AddMarkupContent(10, "\r\n\r\n");

		builder.OpenComponent<MudRadioGroup<string>>(11);
		builder.AddAttribute(12, "Value", SelectedOption);
		builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedOption = value));
		builder.AddAttribute(14, "ChildContent", (RenderFragment)(options =>
		{
			options.OpenComponent<MudRadio<string>>(15);
			options.AddAttribute(16, "Value", "All");
			options.AddAttribute(17, "Color", Color.Primary);
			options.AddAttribute(18, "ChildContent", (RenderFragment)(label => label.AddContent(19, "Import all there is to import from eBay")));
			options.CloseComponent();
			options.AddMarkupContent(20, "\r\n    ");
			options.OpenComponent<MudRadio<string>>(21);
			options.AddAttribute(22, "Value", "WithinDateRange");
			options.AddAttribute(23, "Color", Color.Secondary);
			options.AddAttribute(24, "ChildContent", (RenderFragment)(label => label.AddContent(25, "Orders within specified Date range")));
			options.CloseComponent();
		}));
		builder.CloseComponent();

		// The picker is added to the tree only in range mode, so switching back to "All" removes
		// it.
		if (SelectedOption == "WithinDateRange")
		{
			builder.OpenElement(26, "div");
			builder.OpenComponent<MudDateRangePicker>(27);
			builder.AddAttribute(28, "Label", "Select start and end dates");
			builder.AddAttribute(29, "Rounded", true);
			builder.AddAttribute(30, "Color", Color.Primary);
			builder.AddAttribute(31, "PickerVariant", PickerVariant.Dialog);
			builder.AddAttribute(32, "Variant", Variant.Outlined);
			builder.AddAttribute(33, "Editable", true);
			builder.AddAttribute(34, "DateRange", _dateRange);
			builder.AddAttribute(35, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => _dateRange = value));
			// Custom picker actions: Cancel closes the picker with false, Ok closes it with true,
			// and Clear calls ClearAsync on the captured picker.
			builder.AddAttribute(36, "PickerActions", (RenderFragment<MudPicker<DateTime?>>)(context => actions =>
			{
				actions.OpenComponent<MudButton>(37);
				actions.AddAttribute(38, "Class", "mr-auto align-self-start");
				actions.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.ClearAsync(true)));
				actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Clear")));
				actions.CloseComponent();
				actions.AddMarkupContent(42, "\r\n                ");
				actions.OpenComponent<MudButton>(43);
				actions.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync(false)));
				actions.AddAttribute(45, "ChildContent", (RenderFragment)(text => text.AddContent(46, "Cancel")));
				actions.CloseComponent();
				actions.AddMarkupContent(47, "\r\n                ");
				actions.OpenComponent<MudButton>(48);
				actions.AddAttribute(49, "Color", Color.Primary);
				actions.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync(true)));
				actions.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "Ok")));
				actions.CloseComponent();
			}));
			// Captures the rendered picker so that the action buttons above can call it.
			builder.AddComponentReferenceCapture(53, picker => _picker = (MudDateRangePicker)picker);
			builder.CloseComponent();
			builder.CloseElement();
		}

		builder.OpenElement(54, "div");
		builder.AddAttribute(55, "class", "col-12 px-0");
		builder.OpenComponent<MudButton>(56);
		builder.AddAttribute(57, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartImportClickedAsync));
		builder.AddAttribute(58, "Color", Color.Primary);
		builder.AddAttribute(59, "Variant", Variant.Filled);
		builder.AddAttribute(60, "FullWidth", true);
		// Reflects the flag that the click handler sets, so the button is disabled while an import
		// is running.
		builder.AddAttribute(61, "Disabled", IsStartImportButtonDisabled);
		builder.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, "Start Import")));
		builder.CloseComponent();
		builder.CloseElement();
	}

	void OnAccountsSelected(HashSet<string> selectedAccounts)
	{
		// The set is copied into an array, so the order of the accounts follows the set's
		// enumeration order.
		this.SelectedAccounts = selectedAccounts.ToArray();
	}
}
