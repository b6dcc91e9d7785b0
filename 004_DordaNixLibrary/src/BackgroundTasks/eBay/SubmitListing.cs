/*
 * Takes a queued request to submit one stored listing to eBay and carries it through to a finished
 * message status. The JSON body is turned into a QueueMessage, loaded into base-class state by
 * Init, and checked. The listing is loaded, a template is first copied into a real listing, and
 * the submission mode is chosen; a relist works on a fresh duplicate and first asks eBay whether
 * the original item still exists. The listing is built into an ItemType and sent with an Add,
 * Revise or Relist call. The result is written back to the listing, the template and the original
 * record, an import message may be queued, and the userError and codingError fields shared with
 * the base class are reported when the message is completed.
 */
using System.Globalization;
using System.Net;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;


namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Queue handler for listing submission; its run state (queueMessage, userError, codingError,
    /// authToken) lives in BaseFunction and is filled in by Init.
    /// </summary>
    public class SubmitListing : BaseFunction
    {
        /// <summary>
        /// All dependencies go straight to BaseFunction; this class adds only its own typed logger.
        /// </summary>
        public SubmitListing(IDbManager db,
                             IStringLocalizer<LocalizedMessages> localizer,
                             IConfiguration configuration,
                             ILoggerFactory loggerFactory,
                             ListingManager listingManager,
                             Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<SubmitListing>();
        }

        /// <summary>
        /// Entry point for a raw queue body: it logs the body, deserializes it and hands the
        /// result, which may be null, to the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            QueueMessage? qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs one submission; every return inside the outer try still reaches the finally that
        /// completes the message with whatever userError or codingError was set.
        /// </summary>
        public async Task RunAsync(QueueMessage? qm)
        {
            eBaySellerAccount? account;
  

            try
            {
                await Init(qm).ConfigureAwait(false);
                // If Init leaves queueMessage null, the run ends here and nothing is loaded or
                // sent.
                if (queueMessage == null) { return; }

                // ValidateRequest throws when ListingId is missing or not positive; the outer
                // catch then handles it, and the userError it set is still passed to the
                // completion call.
                ValidateRequest();

                RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                // ListingId has already been checked to hold a positive value, so the
                // null-forgiving Value access holds on every later use in this method.
                Listing? originalListing = await db.GetListingByIdAsync(queueMessage.CustomerId, 
                                                                        queueMessage.ListingId!.Value, 
                                                                        queueMessage.IsTemplate).ConfigureAwait(false);
                if (originalListing == null)
                {
                    // Each early return sets only a user-facing error, which the finally block
                    // records on the message.
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Listing Id: {0} can not be submitted as it does not exist", queueMessage.ListingId!.Value]);
                    return;
                }

                if (string.IsNullOrWhiteSpace(originalListing.Site))
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Listing Id: {0} can not be submitted as the eBay site is not specified", queueMessage.ListingId!.Value]);
                    return;
                }

                if (string.IsNullOrWhiteSpace(originalListing.eBayUserId))
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Listing Id: {0} can not be submitted as the eBay account is not specified", queueMessage.ListingId!.Value]);
                    return;
                }

                bool saveOriginalListing = false;

                // if the listing is a template, then first create a listing from the template and submit that listing
                if (queueMessage.IsTemplate)
                {
                    long newListingId = 0;
                    // Only the first duplication result is used; a null or empty list counts as a
                    // coding error because the template itself was found.
                    List<DuplicationResult>? duplicationResults = await lm.DuplicateAsync(queueMessage.CustomerId, queueMessage.ListingId!.Value, true, 1, true, false).ConfigureAwait(false);
                    if (duplicationResults != null && duplicationResults.Count > 0)
                    {
                        newListingId = duplicationResults[0].NewListingId;
                    }
                    else
                    {
                        codingError = UtilsType.CreateCodingError(queueMessage, localizer["Listing template was not be submitted because a listing could not be created"]);
                        return;
                    }

                    // From here on originalListing is the new non-template copy; the template
                    // record is reloaded later by queueMessage.ListingId with isTemplate true.
                    originalListing = await db.GetListingByIdAsync(queueMessage.CustomerId, newListingId, false).ConfigureAwait(false);
                    if (originalListing == null)
                    {
                        codingError = UtilsType.CreateCodingError(queueMessage, localizer["Listing template was not be submitted because the listing created was not found in db"]);
                        return;
                    }
                }
                else if (string.IsNullOrWhiteSpace(originalListing.eBayItemId))
                {
                    // A non-template listing with no eBay item id is given an unused id from the
                    // database; the value stays in memory and reaches storage only if this listing
                    // object is saved later.
                    originalListing.eBayItemId = await db.GetUnusedWLeBayIdAsync(queueMessage.CustomerId).ConfigureAwait(false);
                }

                // listing and originalListing point to the same object unless the relist branch
                // replaces listing with a duplicate, so in Add and Revise a change made through
                // either one affects both.
                Listing listing = originalListing;
                if (string.IsNullOrWhiteSpace(listing.UUID))
                {
                    listing.UUID = await db.GetUnusedUUIDAsync(queueMessage.CustomerId).ConfigureAwait(false);
                }

                // determine submission mode
                SubmissionModeEnum submissionMode = ListingManager.DetermineSubmissionMode(originalListing);
                if (submissionMode == SubmissionModeEnum.Unknown)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Listing Id: {0} can not be submitted as the submission mode could not be determined", queueMessage.ListingId!.Value]);
                    return;
                }

                // A relist always submits a new duplicate record, even when it switches to Add
                // because the original is known to be missing, so the original record keeps its
                // own eBay item id and history.
                if (submissionMode == SubmissionModeEnum.Relist)
                {
                    if (originalListing.IsMissingOneBay)
                    {
                        // if we have refreshed and found that the listing is missing then relist is not possible we need to switch to add
                        submissionMode = SubmissionModeEnum.Add;
                    }
                    // This DuplicateAsync overload returns a single result; null means no copy was
                    // made.
                    DuplicationResult? duplicationResult = await lm.DuplicateAsync(queueMessage.CustomerId, originalListing.ListingId, originalListing.IsTemplate, false, false).ConfigureAwait(false);
                    if (duplicationResult == null)
                    {
                        userError = UtilsType.CreateUserError(queueMessage, localizer["Listing could not be duplicated for Relisting, please try again after some time."]);
                        return;
                    }
                    listing = await db.GetListingByIdAsync(queueMessage.CustomerId, duplicationResult.NewListingId, queueMessage.IsTemplate).ConfigureAwait(false);

                    // A schedule is carried over only if it is more than one minute ahead: 30
                    // seconds ahead becomes null and the copy is submitted at once, while 10
                    // minutes ahead is kept.
                    listing.ScheduleTime = originalListing.ScheduleTime > DateTime.UtcNow.AddMinutes(1) ? originalListing.ScheduleTime : null;
                    // When IsMissingOneBay switched the mode to Add, no relist link is written; in
                    // both branches the original's schedule is cleared so it is not submitted
                    // again.
                    if (submissionMode == SubmissionModeEnum.Relist)
                    {
                        listing.RelistFromeBayItemId = originalListing.eBayItemId;
                        originalListing.RelistedAsListingId = listing.ListingId;
                        originalListing.ScheduleTime = null;
                        saveOriginalListing = true;
                    }
                    else
                    {
                        originalListing.ScheduleTime = null;
                        saveOriginalListing = true;
                    }
                }

                // Enum.Parse throws if Site does not name a SiteCodeType member, and that
                // exception ends in the outer catch as a coding error.
                SiteCodeType siteCode = Enum.Parse<SiteCodeType>(listing.Site!);
                eBayAPIManagerType apiManager = new(runTimeEnvironment, apiCredentials);

                // The seller account is looked up by the eBayUserId of the record actually being
                // submitted, which for a relist is the duplicate.
                account = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, listing.eBayUserId!).ConfigureAwait(false);
                if (account == null)
                {
                    // A missing account is treated as a coding error through the outer catch, not
                    // as a user error.
                    throw new Exception(localizer["Invalid eBay User Id {0} for Listing Id: {1}", listing.eBayUserId!, queueMessage.ListingId!.Value]);
                }

                // retrieve authtoken 
                await CreateAuthTokenFromAccount(account).ConfigureAwait(false);

                // if relisting then check that the original item still exists on eBay, otherwise switch to add
                TradingApiResponse tradingApiResponse;
                // The existence check is skipped when the original is already flagged as missing,
                // since the mode was switched to Add above.
                if (submissionMode == SubmissionModeEnum.Relist && !originalListing.IsMissingOneBay)
                {
                    tradingApiResponse = await apiManager.GetItemAsync(queueMessage.CustomerId, originalListing.eBayUserId!, authToken!, siteCode, originalListing.eBayItemId!).ConfigureAwait(false);
                    // The token is saved after each Trading API call here, as it is after the main
                    // submission call.
                    await SaveTokenInDbIfRequired().ConfigureAwait(false);
                    GetItemResponseType? itemResponse = (GetItemResponseType?)tradingApiResponse.Response;

                    AddApiCallUrl(queueMessage, tradingApiResponse);
                    if (!eBayAPIManagerType.IsSuccessful(itemResponse))
                    {
                        // Only a response with exactly one error whose code is "17" marks the
                        // original as missing and turns the relist into an Add; any other failure
                        // keeps Relist mode and the relist call still goes ahead.
                        if (itemResponse != null && itemResponse.Errors != null && itemResponse.Errors.Length == 1 && itemResponse.Errors[0].ErrorCode == "17")
                        {
                            originalListing.IsMissingOneBay = true;
                            listing.RelistFromeBayItemId = null;
                            saveOriginalListing = true;
                            submissionMode = SubmissionModeEnum.Add;
                        }
                    }
                }

                // create ItemType from Listing object
                List<string> deletedFields = [];

                ItemType? itemType = null;
                try
                {
                    itemType = await lm.CreateItemFromListingAsync(queueMessage.CustomerId, listing, deletedFields, submissionMode).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // If building the item fails, the error is saved on the listing instead of
                    // aborting with a coding error. For a template request, the copy is deleted and
                    // the template reloaded, so the error is written to the template record.
                    _log?.LogError(ex.Message, ex);
                    if (queueMessage.IsTemplate)
                    {
                        await db.DeleteListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                        listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId!.Value, isTemplate:true).ConfigureAwait(false);
                        // The reloaded template gets an empty eBayItemId so the saved error does
                        // not tie it to an item.
                        listing.eBayItemId = string.Empty;
                    }
                    listing.SubmissionError = ex.Message;
                    await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                    return;
                }
                
                // A builder that returns null without throwing is reported as a coding error
                // through the outer catch.
                if (itemType == null)
                {
                    throw new Exception(localizer["Could not create Item object for Listing Id: {0}", queueMessage.ListingId!.Value]);
                }

                if (submissionMode == SubmissionModeEnum.Revise)
                {
                    // Revise needs the existing eBay item id on the ItemType; Add clears it below
                    // because eBay assigns a new one.
                    itemType.ItemID = listing.eBayItemId;
                }
                
                // Send trading api request
                if (submissionMode == SubmissionModeEnum.Add)
                {
                    itemType.ItemID = null; 
                    tradingApiResponse = await apiManager.AddItemAsync(queueMessage.CustomerId, listing.eBayUserId!, authToken!, siteCode, itemType).ConfigureAwait(false);
                }
                else if (submissionMode == SubmissionModeEnum.Revise)
                {
                    // The customer preference is read on every revise and passed on so the price
                    // can be left unchanged on eBay.
                    bool doNotReviseEbayPrice = await DoNotRevisePriceAsync(queueMessage.CustomerId).ConfigureAwait(false); 

                    tradingApiResponse = await apiManager.ReviseItemAsync(queueMessage.CustomerId, listing.eBayUserId!, authToken!, siteCode, itemType, deletedFields, true, doNotReviseEbayPrice).ConfigureAwait(false);
                }
                else
                {
                    tradingApiResponse = await apiManager.RelistItemAsync(queueMessage.CustomerId, listing.eBayUserId!, authToken!, siteCode, itemType, deletedFields, true).ConfigureAwait(false);
                }
                await SaveTokenInDbIfRequired().ConfigureAwait(false);
                // Response is null when the call produced no parsed reply; in that case only
                // tradingApiResponse.ErrorMessage is available.
                AbstractResponseType? response = tradingApiResponse.Response;

                AddApiCallUrl(queueMessage, tradingApiResponse);

                
                // These fields are set before the success check, so both the failure path and the
                // success path save them.
                listing.IsLocallyEdited = false;
                listing.SubmissionError = null;
                listing.WaitingToUpload = false;
                listing.WLScheduleProcessedOn = DateTime.UtcNow;
                // Each entry is the round-trip ("O") UTC timestamp followed by "->" and the mode
                // name, for example ending in "->Relist".
                listing.SubmissionHistory.Add($"{DateTime.UtcNow:O}->{submissionMode}");

                bool insertRefreshListingQueueMessage = false;

                // Failure path: the error text is stored on the listing, and no follow-up message
                // is queued.
                if (!eBayAPIManagerType.IsSuccessful(response))
                {
                    if (response == null)
                    {
                        listing.SubmissionError = tradingApiResponse.ErrorMessage;
                    }
                    else
                    {
                        // GetAllMessages is called with true for errors and false for warnings;
                        // the stored SubmissionError is the errors joined with newlines.
                        userError = UtilsType.CreateUserError(queueMessage, eBayAPIManagerType.GetAllMessages(response, true));
                        userError.Warnings = eBayAPIManagerType.GetAllMessages(response, false);
                        listing.SubmissionError = string.Join(Environment.NewLine, userError.Errors);
                    }

                    // For a template request the failed copy is deleted and the error is moved
                    // onto the reloaded template, so the template shows the failure.
                    if (queueMessage.IsTemplate)
                    {
                        await db.DeleteListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                        listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId!.Value, isTemplate:true).ConfigureAwait(false);
                        listing.eBayItemId = string.Empty;
                        if (userError != null) { listing.SubmissionError = string.Join(Environment.NewLine, userError.Errors); }
                    }

                    // The original is saved even on failure so that its relist link, cleared
                    // schedule or missing-on-eBay flag is kept.
                    if (saveOriginalListing) { await db.SaveListingAsync(queueMessage.CustomerId, originalListing).ConfigureAwait(false); }

                    await SaveListingAndHandleError(queueMessage, listing).ConfigureAwait(false);
                    return;
                }


                listing.IsLocallyEdited = false;

                // Add and Relist may answer with either the auction or the fixed-price response
                // type; a success with a blank ItemID leaves the listing's eBay fields unchanged
                // and queues no follow-up message.
                if (submissionMode == SubmissionModeEnum.Add)
                {
                    if (response is AddItemResponseType)
                    {
                        AddItemResponseType aRsp = (AddItemResponseType)response;
                        if (!string.IsNullOrWhiteSpace(aRsp.ItemID))
                        {
                            insertRefreshListingQueueMessage = true;
                            listing.eBayItemId = aRsp.ItemID;
                            listing.StartTime = aRsp.StartTime;
                            listing.EndTime = aRsp.EndTime;
                            listing.ListingStatus = ListingStatusCodeType.Active.ToString();
                            listing.SubmitSequenceNumber = null;
                        }
                    }
                    else
                    {
                        // Any response that is not AddItemResponseType is cast to the fixed-price
                        // type; a different type would throw InvalidCastException, which the outer
                        // catch records as a coding error.
                        AddFixedPriceItemResponseType aRsp = (AddFixedPriceItemResponseType)response;
                        if (!string.IsNullOrWhiteSpace(aRsp.ItemID))
                        {
                            insertRefreshListingQueueMessage = true;
                            listing.eBayItemId = aRsp.ItemID;
                            listing.StartTime = aRsp.StartTime;
                            listing.EndTime = aRsp.EndTime;
                            listing.ListingStatus = ListingStatusCodeType.Active.ToString();
                            listing.SubmitSequenceNumber = null;
                        }
                    }
                }
                else if (submissionMode == SubmissionModeEnum.Relist)
                {
                    if (response is RelistItemResponseType)
                    {
                        RelistItemResponseType? aRsp = (RelistItemResponseType)response;
                        if (!string.IsNullOrWhiteSpace(aRsp.ItemID))
                        {
                            insertRefreshListingQueueMessage = true;
                            listing.eBayItemId = aRsp.ItemID;
                            listing.StartTime = aRsp.StartTime;
                            listing.EndTime = aRsp.EndTime;
                            listing.ListingStatus = ListingStatusCodeType.Active.ToString();
                            listing.SubmitSequenceNumber = null;
                        }
                    }
                    else
                    {
                        RelistFixedPriceItemResponseType aRsp = (RelistFixedPriceItemResponseType)response;
                        if (!string.IsNullOrWhiteSpace(aRsp.ItemID))
                        {
                            insertRefreshListingQueueMessage = true;
                            listing.eBayItemId = aRsp.ItemID;
                            listing.StartTime = aRsp.StartTime;
                            listing.EndTime = aRsp.EndTime;
                            listing.ListingStatus = ListingStatusCodeType.Active.ToString();
                            listing.SubmitSequenceNumber = null;
                        }
                    }
                }
                else
                {
                    // Revise only clears the sequence number and leaves
                    // insertRefreshListingQueueMessage false, so no follow-up message is queued
                    // for it.
                    listing.ReviseSequenceNumber = null;
                }

                try
                {
                    // The submitted record is saved first; for a template this is the new copy,
                    // which now carries the live eBay item id.
                    await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);

                    if (queueMessage.IsTemplate)
                    {
                        // The template is reloaded and reset so it carries no item id, times,
                        // status or error, and it is stamped with the time a listing was last
                        // created from it.
                        listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId!.Value, isTemplate:true).ConfigureAwait(false);
                        listing.eBayItemId = string.Empty;
                        listing.StartTime = null;
                        listing.EndTime = null;
                        listing.ListingStatus = null;
                        listing.SubmissionError = null;
                        listing.DateLastListingCreated = DateTime.UtcNow;
                        await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
                    }
                    if (saveOriginalListing) { await db.SaveListingAsync(queueMessage.CustomerId, originalListing).ConfigureAwait(false); }
                    // Errors are cleared only when every save above succeeds. If a save throws,
                    // the exception is recorded as a coding error and the refresh message in
                    // finally is still queued.
                    queueMessage.Errors.Clear();
                }
                catch (Exception ex) { codingError = await HandleException(queueMessage, ex).ConfigureAwait(false); }
                finally
                {
                    // This runs even if a save above threw, so a listing that is live on eBay
                    // still gets its follow-up message.
                    if (insertRefreshListingQueueMessage)
                    {
                        if (submissionMode == SubmissionModeEnum.Revise)
                        {
                            await db.SaveAndSendMessage(new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.RefreshListing)
                            {
                                ListingId = listing.ListingId,
                                IsUserInitiated = false }).ConfigureAwait(false);
                        }
                        else
                        {
                            // The ImportListing message identifies the item by site, seller and
                            // the new eBay item id, not by listing id.
                            await db.SaveAndSendMessage(new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.ImportListing)
                            {
                                Site = listing.Site!,
                                eBayUserId = listing.eBayUserId!,
                                eBayItemId = listing.eBayItemId!,
                                IsUserInitiated = false
                            }).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {

                // The message is always completed here, whether the run succeeded, returned early
                // or threw.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the listing after a failed submission; when Cosmos reports PreconditionFailed (the
        /// stored document changed since it was read) it reloads the stored copy and writes only
        /// the error, the edit flag and the eBay item id onto it.
        /// </summary>
        private async Task SaveListingAndHandleError(QueueMessage queueMessage, Listing listing)
        {
            try
            {
                await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
            }
            catch (CosmosException ex)
            {
                if (ex.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    // get the latest listing and then save only the flag for the submission error since the listing may also have a eBayItemId if revise was done
                    Listing? dbListing = await db.GetListingByIdAsync(queueMessage.CustomerId, listing.ListingId, listing.IsTemplate).ConfigureAwait(false);
                    // If the listing no longer exists in storage, nothing is saved.
                    if (dbListing != null)
                    {
                        dbListing.IsLocallyEdited = false;
                        dbListing.SubmissionError = listing.SubmissionError;
                        dbListing.eBayItemId = listing.eBayItemId;
                        await db.SaveListingAsync(queueMessage.CustomerId, dbListing).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a picture hosted on eBay into blob storage and points the picture at the new
        /// copy; it does nothing when the picture is null, has no uploaded path, or the path does
        /// not contain "ebay" (case-sensitive match).
        /// </summary>
        private async Task SavePictureInWLBlobStorageAsync(Picture? picture, string title)
        {
            if (picture == null || string.IsNullOrWhiteSpace(picture.UploadedPath))
            {
                return;
            }
            if (picture.UploadedPath.IndexOf("ebay") != -1)
            {
                string imageBlobUri = await SaveeBayImageInBlob(queueMessage.CustomerId, title, picture.UploadedPath).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(imageBlobUri))
                {
                    // The host in the blob URI is swapped before it is stored, and the local path
                    // is set to the same value; an empty URI leaves the picture unchanged.
                    picture.UploadedPath = imageBlobUri.Replace("imagestorage.example", "images.example");
                    picture.UploadedPathLocal = picture.UploadedPath;
                }
            }
        }

        private async Task<bool> DoNotRevisePriceAsync(string customerId)
        {
            var pref = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);
            return pref.DoNotUpdatePriceOneBay;
        }

        /// <summary>
        /// Throws when userError is set, whether by the ListingId check here or earlier, so
        /// RunAsync stops before loading anything.
        /// </summary>
        private void ValidateRequest()
        {
            if (!queueMessage.ListingId.HasValue || queueMessage.ListingId.Value <= 0)
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["ListingId must be a positive number"]);
            }

            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }


        /// <summary>
        /// Resolves the original image URL and its extension, downloads the bytes once, then makes
        /// at most two upload attempts: retryCount goes from 0 to 1 and from 1 to 2, and the loop
        /// stops when it passes maxRetryCount.
        /// </summary>
        private async Task<string> SaveeBayImageInBlob(string customerId, string title, string imageUrl)
        {
            bool removeSubDirectory = true;
            (string fileExtension, imageUrl) = await ListingManager.GetOriginalImageAndExtensionForBayImageAsync(imageUrl, removeSubDirectory).ConfigureAwait(false);

            byte[] imageData = await httpClient.GetByteArrayAsync(imageUrl).ConfigureAwait(false);

            BlobClient? blobClient = null;
            int retryCount = 0;
            int maxRetryCount = 1;

            while (retryCount <= maxRetryCount)
            {
                retryCount++;
                // Each attempt builds a new name with a millisecond timestamp, so a retry never
                // reuses the name of the failed attempt; title "Red Mug" with ".jpg" gives
                // "Red_Mug@yyyy-MM-dd_HH:mm:ss.fff.jpg".
                string fileNameInWhichToSave = title + "@" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + fileExtension;
                fileNameInWhichToSave = fileNameInWhichToSave.Replace("/", "_");
                fileNameInWhichToSave = fileNameInWhichToSave.Replace(" ", "_");
                fileNameInWhichToSave = fileNameInWhichToSave.Replace('"', '_');
                // Blobs are grouped into one folder per month: year times 100 plus month, so month
                // 7 of year Y gives Y*100+7.
                int yyyymm = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;


                var storageAccount = new BlobServiceClient(storageConnectionStringForImagesFolder);

                // Each customer has its own container, named by customer id and created with
                // public blob read access if it does not exist yet.
                BlobContainerClient customerContainerReference = storageAccount.GetBlobContainerClient($"{customerId}");
                _ = await customerContainerReference.CreateIfNotExistsAsync(PublicAccessType.Blob).ConfigureAwait(false);

                blobClient = customerContainerReference.GetBlobClient($"images_{yyyymm}/{fileNameInWhichToSave}");
                BlobHttpHeaders headers = new()
                {
                    ContentType = "image/jpg"
                };

                try
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        await stream.WriteAsync(imageData.AsMemory(0, imageData.Length)).ConfigureAwait(false);
                        // The stream must be rewound after writing, or the upload would start at
                        // the end and send no bytes.
                        stream.Seek(0, SeekOrigin.Begin);
                        _ = await blobClient.UploadAsync(stream, headers).ConfigureAwait(false);
                        break;
                    }
                }
                catch (Exception)
                {
                }
            }
            // The URI of the last blob client built is returned as a string.
            return $"{blobClient?.Uri}";
        }
    }
}
