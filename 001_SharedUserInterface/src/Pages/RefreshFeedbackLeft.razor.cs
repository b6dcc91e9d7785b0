/*
 * Blazor page that lets the user pick accounts and starts one refresh-feedback-left API call per
 * account. OnAccountsSelected stores the chosen ids in SelectedAccounts, the start handler checks
 * that selection, and InitiateImportAsync sends every call at once, waits for all, and merges the
 * failures into one error message or shows a single success message.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;

namespace SharedUserInterface.Pages;

[Route("/RefreshFeedbackLeft")]
public partial class RefreshFeedbackLeft : BasePage
{
    public string[] SelectedAccounts { get; private set; }

    public bool IsStartImportButtonDisabled { get; private set; }

    public RefreshFeedbackLeft() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    private async Task OnStartImportClickedAsync()
    {
        // Set before the check and cleared in finally, so it ends false on every exit: the
        // empty-selection return, a finished import, or an exception.
        IsStartImportButtonDisabled = true;
        try
        {
            if (SelectedAccounts == null || SelectedAccounts.Length == 0)
            {
                DisplayError("At least one account must be selected");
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
        DisplayInfo("Initiating background task to Refresh Feedback Left");
        List<Task<DordaNix.Library.Api.Responses.ApiResponse>> tasks = new();
        foreach (var eBayUserId in SelectedAccounts)
        {
            tasks.Add(ApiHelper.RefreshFeedbackLeft(eBayUserId, RunTimeEnvironment));
        }

        // If any call faults, WhenAll rethrows here and no message is built; the awaits below only
        // read results that are already complete.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        string errorMessage = string.Empty;
        foreach (var task in tasks)
        {
            var response = await task.ConfigureAwait(false);

            if (!response.IsSuccessful)
            {
                // Each failed account adds its messages on their own line, so two failures out of
                // three give two lines. With no failures the text stays empty and success is
                // shown.
                errorMessage += response.GetErrorMessages() + Environment.NewLine;
            }
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            DisplayError(errorMessage);
        }
        else
        {
            DisplaySuccess("Successfully initiated background task to Refresh Feedback Left");
        }
    }


    /// <summary>
    /// Private Methods
    /// </summary>
    private void OnAccountsSelected(HashSet<string> selectedAccounts)
    {
        // The set rules out duplicate ids, so no account gets two calls. The array is a snapshot
        // taken when the selection changes.
        SelectedAccounts = selectedAccounts.ToArray();
    }
}
