/*
 * Holds fixed user-facing status messages and an upload size limit as compile-time constants.
 */
namespace SharedUserInterface.Helpers;

public static class Constants
{
    /// <summary>
    /// Const values are copied into each calling assembly at compile time, so another assembly sees
    /// an edited value only after it is rebuilt.
    /// </summary>
    public const string RequestSuccessfullySubmitted
        = "Request successfully submitted. You can check the status using the menu option 'Activity Log'";

    public const string SuccessfullyAddedListingsToFolder = "Selected listings successfully added to selected folder";
    public const string SuccessfullyRemovedListingsFromFolder = "Selected listings successfully removed from selected folder";
    public const string SuccessfullyAddedListingsToWaitingToUploadFolder = "Selected listings successfully added to Waiting to Upload folder";
    public const string SuccessfullyRemovedListingsFromWaitingToUploadFolder = "Selected listings successfully removed from Waiting to Upload folder";
    public const string SuccessfullyTweeted = "Selected listings successfully tweeted";
    /// <summary>
    /// Both creation messages tell the user that new items land in the 'Work In Progress' system
    /// folder.
    /// </summary>
    public const string SuccessfullyCreatedTemplates = "Listing templates successfully created. They are in 'Work In Progress' system folder";
    public const string UndoWasSuccessful = "Changes made to selected listing(s) were successfully removed";

    public const string SuccessfullyAddedTemplatesToFolder = "Selected listings successfully added to selected folder";
    public const string SuccessfullyRemovedTemplatesFromFolder = "Selected listings successfully removed from selected folder";
    public const string SuccessfullyCreatedListings = "Listings successfully created. They are in 'Work In Progress' system folder";

    /// <summary>
    /// 7340032 is 7 × 1024 × 1024, so the limit is counted in bytes using binary megabytes.
    /// </summary>
    public const long MaxFileSizeAllowed = 7340032; // 7 MB
}
