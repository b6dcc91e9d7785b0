/*
 * Backs a contact-support form. OnInitializedAsync prefills the e-mail address. OnSubmit checks
 * the required fields and may ask, through the messenger, for the database to be sent. On desktop
 * it attaches zipped log files and appends version and system details to the message. It then
 * posts a copy of the form to ApiHelper.ContactUs and shows the outcome.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.Messages;

namespace SharedUserInterface.Pages;

public partial class Contactus : BasePage
{
    /// <summary>
    /// Holds the form input; OnSubmit sends a new model built from it, so the appended version text
    /// never changes this field's Message.
    /// </summary>
    readonly ContactUsRequest request = new();

    public Contactus() : base(false)
    { }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // With no logged-in user the address stays empty, and OnSubmit rejects it until one is
        // typed.
        request.EmailAddress = LoggedInUser?.EmailAddress ?? string.Empty;
    }

    private async Task OnSubmit()
    {
        // Checks run in order and stop at the first failure, so only one error shows per attempt.
        if (string.IsNullOrWhiteSpace(request.EmailAddress))
        {
            DisplayError("E-mail must be entered");
            return;
        }
        else if (string.IsNullOrWhiteSpace(request.Category))
        {
            DisplayError("Category must be selected");
            return;
        }
        else if (string.IsNullOrWhiteSpace(request.Subject))
        {
            DisplayError("Subject must be entered");
            return;
        }
        else if (string.IsNullOrWhiteSpace(request.Message))
        {
            DisplayError("Message must be entered");
            return;
        }
        else if (request.UploadDatabase)
        {
            // The database send message goes out before the contact call and does not depend on
            // that call succeeding.
            if (!SharedAppState.IsDatabaseOnLocalComputer)
            {
                DisplayError("To send database, you must be on the computer that has the database");
                return;
            }
            WeakReferenceMessenger.Default.Send(new SendDatabaseToServerMessage());
        }

        // GetLogFilesDataAsync returns null on any exception, so Attachment can be null while
        // AttachmentFileName is still set.
        if (SharedAppState.IsDesktop)
        {
            //add logs to request
            request.Attachment = GetLogFilesDataAsync();
            request.AttachmentFileName = "LogFiles_" + SharedAppState.CustomerId + ".zip";
        }

        DisplayInfo("Sending message to support.");

        ContactUsRequest model = new()
        {
            EmailAddress = request.EmailAddress,
            Category = request.Category,
            Subject = request.Subject,
            Message = request.Message,
            UploadDatabase = request.UploadDatabase,
            IsDesktop = SharedAppState.IsDesktop,
            Attachment = request.Attachment,
            AttachmentFileName = request.AttachmentFileName
        };

        if (SharedAppState.IsDesktop)
        {
            model.Message += Environment.NewLine + Environment.NewLine + "DordaNix Desktop app version: " + SharedAppState.WLVersionInUse;
            model.Message += Environment.NewLine + Environment.NewLine + "Installed Mongo Db version: " + MongoDbManager.GetMongoVersionInfo();
            model.Message += Environment.NewLine + Environment.NewLine + UtilsType.GetSystemInfoAsString();
        }
        var response = await ApiHelper.ContactUs(model).ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            DisplaySuccess("Message sent");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Copies every file under the logs folder, including subfolders, into one flat temp folder,
    /// where same-named files overwrite each other. It zips that folder, reads the bytes and
    /// deletes the zip.
    /// </summary>
    static byte[] GetLogFilesDataAsync()
    {
        try
        {
            string userFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string logsFolderPath = Path.Combine(userFolderPath, "DordaNix\\logs");

            //Make sure logs folder exists
            if (!Directory.Exists(logsFolderPath))
            {
                Directory.CreateDirectory(logsFolderPath);
            }

            string projectFolderPath = Path.Combine(userFolderPath, "DordaNix");
            // The zip path below is joined by plain concatenation, so without the trailing
            // backslash it would become "DordaNixlogs.zip".
            if (!projectFolderPath.EndsWith('\\'))
            {
                projectFolderPath += "\\";
            }

            string tempFolderPath = Path.Combine(projectFolderPath, "temp");
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }

            foreach (string filePath in Directory.GetFiles(logsFolderPath, "*", SearchOption.AllDirectories))
            {
                string destFilePath = Path.Combine(tempFolderPath, Path.GetFileName(filePath));
                File.Copy(filePath, destFilePath, true);
            }

            string zipFilePath = projectFolderPath + "logs.zip";

            //Delete any existing zip files
            if (File.Exists(zipFilePath))
            {
                // ZipFile.CreateFromDirectory throws if the target file already exists.
                File.Delete(zipFilePath);
            }
            // false puts the files at the archive root rather than under a "temp" folder.
            System.IO.Compression.ZipFile.CreateFromDirectory(tempFolderPath, zipFilePath, System.IO.Compression.CompressionLevel.Optimal, false);

            if (File.Exists(zipFilePath))
            {
                var zipFileData = File.ReadAllBytes(zipFilePath);
                // Only the bytes are returned; the zip file on disk is removed each time.
                File.Delete(zipFilePath);
                return zipFileData;
            }
        }
        catch
        { }
        return null;
    }
}
