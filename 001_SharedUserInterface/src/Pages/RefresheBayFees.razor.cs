/*
 * Blazor page that starts a fee-refresh API call for each selected account over a date range. The
 * constructor seeds a default range, the picker and OnAccountsSelected update the range and
 * SelectedAccounts, and the start handler validates the accounts, both range ends and their order
 * before copying the range into StartDate and EndDate. InitiateImportAsync then builds one request
 * per account from those values, sends them together, and reports either the merged failure
 * messages or one success message.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;

namespace SharedUserInterface.Pages;

[Route("/RefresheBayFees")]
public partial class RefresheBayFees : BasePage
{
    /// <summary>
    /// Seeded in the constructor with the default range; the picker binds to it, so user edits and
    /// Clear land here and may leave it, or its Start or End, null.
    /// </summary>
    private DateRange _dateRange;
    private MudDateRangePicker _picker;

    public string[] SelectedAccounts { get; private set; }
    /// <summary>
    /// Read by InitiateImportAsync when building requests, so it must be copied from _dateRange
    /// before that call. EndDate below works the same way.
    /// </summary>
    private DateTime StartDate { get; set; }
    private DateTime EndDate { get; set; }

    public bool IsStartImportButtonDisabled { get; private set; }

    public RefresheBayFees() : base(true)
    {
        EndDate = DateTime.Now;
        // The default range ends at the current local time and starts 119 days earlier, keeping
        // the time of day at both ends.
        StartDate = EndDate.AddDays(-119);
        _dateRange = new DateRange(StartDate, EndDate);
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    private async Task OnStartImportClickedAsync()
    {
        // Disabled for the whole run; finally re-enables it on every exit, including each
        // validation return.
        IsStartImportButtonDisabled = true;
        try
        {
            if (SelectedAccounts == null || SelectedAccounts.Length == 0)
            {
                DisplayError("At least one account must be selected");
                return;
            }

            // The null-conditional covers both a cleared range and a missing start with one check.
            if (_dateRange?.Start == null)
            {
                DisplayError("Start date must be specified");
                return;
            }

            if (!_dateRange.End.HasValue)
            {
                DisplayError("End date must be specified");
                return;
            }
            
            // Copying only after all checks pass means a rejected click leaves the previous
            // StartDate and EndDate unchanged.
            StartDate = _dateRange.Start.Value;
            EndDate = _dateRange.End.Value;
            // Equal dates pass, so a range that starts and ends at the same moment is accepted.
            if (StartDate > EndDate)
            {
                DisplayError("Start date can not be later than end date");
                return;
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
        // Returns without any message when no accounts are held.
        if (SelectedAccounts is null)
        {
            return;
        }

        DisplayInfo("Initiating background task to Refresh eBay Fees");
        List<Task<DordaNix.Library.Api.Responses.ApiResponse>> tasks = new();
        foreach (var eBayUserId in SelectedAccounts)
        {
            // Every request carries the same date range; only the account id differs between them.
            var request = new RefresheBayFeesRequest
            {
                eBayUserId = eBayUserId,
                StartDate = StartDate,
                EndDate = EndDate,
                RunTimeEnvironment = RunTimeEnvironment
            };

            tasks.Add(ApiHelper.RefresheBayFees(request));
        }

        // One faulted call makes WhenAll throw, so no message is shown here and the exception
        // reaches the click handler.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        string errorMessage = string.Empty;
        foreach (var task in tasks)
        {
            var response = await task.ConfigureAwait(false);

            if (!response.IsSuccessful)
            {
                // Each failed account adds one line of messages; an empty result leads to the
                // success message.
                errorMessage += response.GetErrorMessages() + Environment.NewLine;
            }
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            DisplayError(errorMessage);
        }
        else
        {
            DisplaySuccess("Successfully initiated background task to Refresh eBay Fees");
        }
    }


    /// <summary>
    /// Private Methods
    /// </summary>
    private void OnAccountsSelected(HashSet<string> selectedAccounts)
    {
        // The set keeps ids distinct, so each account gets one request.
        SelectedAccounts = selectedAccounts.ToArray();
    }
}
