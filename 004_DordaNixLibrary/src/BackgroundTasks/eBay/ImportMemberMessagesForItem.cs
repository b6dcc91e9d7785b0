/*
 * Imports an eBay listing's member questions into the database when a queued request arrives. The
 * JSON request is deserialized, initialised and validated, and the stored listing is loaded and
 * checked. For an active listing, every page of member messages is fetched from the eBay Trading
 * API and the usable questions are collected. The item's stored messages are then replaced with
 * that set. Whatever the outcome, the queue message is marked completed with any user or coding
 * error recorded.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using UTypes = DordaNix.Library.UtilsType;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Background task that replaces the stored member questions for one eBay item with the current
    /// set returned by eBay.
    /// </summary>
    public class ImportMemberMessagesForItem: BaseFunction
    {
        public ImportMemberMessagesForItem(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory,listingManager, api)
        {
            // The logger is typed to this class so log entries carry its category name.
            _log = GetLogger<ImportMemberMessagesForItem>();
        }

        /// <summary>
        /// Entry point for a raw queue payload: the JSON is logged, deserialized to a QueueMessage
        /// and passed to the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);

        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init fills the shared state used below (queueMessage, credentials, token); if it
                // leaves queueMessage null the method returns, and the finally block still runs.
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                    return;

                ValidateRequest();

                var item = await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, queueMessage.eBayItemId).ConfigureAwait(false);

                if (item == null)
                    throw new Exception(localizer["eBayItemId does not exist"]);

                if (!Enum.TryParse(item.Site, out SiteCodeType siteCode))
                    throw new Exception(localizer["eBay site associated with the listing is invalid"]);

                // Listings that are not Active import nothing; the message is still marked
                // completed.
                if (item.ListingStatus == ListingStatusCodeType.Active.ToString())
                {
                    var memberMessagesFromApi = new List<MemberMessage>();
                    var pageNumber = 0;
                    var runTimeEnvironment = UTypes.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                    eBayAPIManagerType eBayAPIManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                    // Paging loop: pageNumber starts at 0, so the first request asks for page 1.
                    // With TotalNumberOfPages = 3, pages 1, 2 and 3 are fetched; after page 3 the
                    // check 3 > 3 fails and the save runs. The loop ends only through return or
                    // break, since pageNumber stays at 1 or more.
                    do
                    {
                        var nextPageNumber = pageNumber + 1;

                        TradingApiResponse apiResponse = await eBayAPIManager.GetMemberMessagesAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, default, default, queueMessage.eBayItemId, nextPageNumber).ConfigureAwait(false);

                        pageNumber = nextPageNumber;

                        var ret = await ProcessApiResponse(apiResponse).ConfigureAwait(false);

                        // When ProcessApiResponse reports failure, nothing is saved and the
                        // finally block records completion.
                        if (!ret)
                            return;

                        var response = (GetMemberMessagesResponseType)apiResponse.Response;

                        if (response.MemberMessage != null)
                        {
                            foreach (var memberMessage in response.MemberMessage)
                            {
                                // Messages without an item, a question or a non-blank ItemID are
                                // skipped; for the rest only the first recipient is kept.
                                if (memberMessage.Item != null && memberMessage.Question != null && !string.IsNullOrWhiteSpace(memberMessage.Item.ItemID))
                                {
                                    var msg = new MemberMessage()
                                    {
                                        eBayItemId = memberMessage.Item.ItemID,
                                        SenderUserId = memberMessage.Question.SenderID,
                                        SenderEmail = memberMessage.Question.SenderEmail,
                                        RecipientUserId = memberMessage.Question.RecipientID[0],
                                        Subject = memberMessage.Question.Subject,
                                        Body = memberMessage.Question.Body,
                                        MessageId = memberMessage.Question.MessageID,
                                        MessageStatus = memberMessage.MessageStatus.ToString(),
                                        CreationDate = memberMessage.CreationDate
                                    };

                                    memberMessagesFromApi.Add(msg);
                                }
                            }
                        }

                        // More pages remain, so continue returns to the loop condition (always
                        // true here) and fetches the next page before anything is written.
                        if (response.PaginationResult != null && response.PaginationResult.TotalNumberOfPagesSpecified && response.PaginationResult.TotalNumberOfPages > pageNumber)
                            continue;

                        // Every delete for the stored messages and every save for the fetched ones
                        // is started, then all are awaited together.
                        var tasks = new List<Task>();

                        var messagesFromDb = await db.GetAllMemberMessagesForItem(queueMessage.CustomerId, queueMessage.eBayItemId);

                        //Delete existing messages in DB.
                        foreach (var msg in messagesFromDb)
                        {
                            tasks.Add(db.DeleteMemberMessage(queueMessage.CustomerId, msg));
                        }

                        //Save new messages
                        foreach (var msg in memberMessagesFromApi)
                        {
                            tasks.Add(db.SaveMemberMessage(queueMessage.CustomerId, msg));
                        }

                        await Task.WhenAll(tasks).ConfigureAwait(false);

                        // Errors gathered during the run are cleared once the replacement
                        // finishes.
                        queueMessage.Errors.Clear();
                        break;
                    }
                    while (pageNumber > 0);
                    
                }
            }
            catch (Exception ex)
            {
                // Any exception, including validation failures, becomes the coding error passed on
                // when the status is set.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Both checks run; if both IDs are blank, userError holds the item-ID message because it
        /// is assigned last. A set userError turns into an exception that RunAsync catches.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UTypes.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }

            if (string.IsNullOrWhiteSpace(queueMessage.eBayItemId))
            {
                userError = UTypes.CreateUserError(queueMessage, localizer["eBayItemId is not specified"]);
            }

            if(userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}
