/*
 * Loads the application's preferences for administrators or users allowed to manage preferences,
 * and saves edits once a backup directory is given and exists. Initialization checks permission,
 * fetches preferences through the API helper and converts the response into the preferences model.
 * Saving first validates or creates the backup directory, then hands off to the base page's save
 * routine.
 */
using Microsoft.AspNetCore.Components;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;
using SharedUserInterface.Shared;
using SharedUserInterface.Helpers;
using System.Net.Http.Headers;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;

[Route("/Preferences")]
public partial class Preferences : BasePage
{
    private readonly List<int> AvailablePictureSizes = new List<int>() { 32, 64, 128, 256 };
    private bool isPermitted = false;
    private bool isInitialized = false;
    #region Initialization 
    public Preferences() : base(true)
    {
    }
    #endregion Initialization

    /// <summary>
    /// Gets data about user's preferences
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManagePreferences;

            if (!isPermitted)
            {
                DisplayError("You are not permitted to view this page.");
                return;
            }

            ApiResponse response = await ApiHelper.GetPreferences().ConfigureAwait(false);
            if (!ProcessResponse(response)) { return; }

            UserPreferences = JTokenToDotNetObject.Convert<DordaNix.Library.DataAccess.Models.Preferences>(response);
        }
        finally
        {
            // Runs on every exit path (permission denial, rejected response, thrown exception or
            // success), so the initialized flag is set even when no preferences were loaded.
            isInitialized = true;
        }
    }

    /// <summary>
    /// Saves changes to preferences
    /// </summary>
    private async Task HandleSave()
    {
        if (string.IsNullOrWhiteSpace(UserPreferences.Database.BackupDirectory))
        {
            DisplayError("Backup directory must be specified.");
            return;
        }

        bool exists = Directory.Exists(UserPreferences.Database.BackupDirectory);

        // A missing directory is created rather than rejected; only a failed creation stops the
        // save, with an error saying the directory does not exist.
        if (!exists)
        {
            try
            {
                Directory.CreateDirectory(UserPreferences.Database.BackupDirectory);
            }
            catch
            {
                DisplayError("Specified Backup Directory does not exist");
                return;
            }
        }

        await SavePreferencesAsync(true).ConfigureAwait(false);
    }
}
