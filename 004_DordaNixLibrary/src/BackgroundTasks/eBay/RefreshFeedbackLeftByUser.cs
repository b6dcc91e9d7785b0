/*
 * Processes a queued job that reads one page of the feedback the seller left for others through
 * the eBay Trading API, marks the matching stored transactions as having that feedback, and queues
 * the next page while the current page keeps producing changes. The string entry point
 * deserializes the message and passes it to the typed RunAsync, which calls Init and then works
 * from fields inherited from the base class, such as queueMessage, authToken, userError and
 * codingError. Saves run concurrently. A save rejected by an optimistic concurrency check is
 * retried once on a freshly read copy. The finally block marks the message completed, whatever the
 * outcome.
 */
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.BackgroundTasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using WLWebApp.Resources;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using FeedbackDetailType = DordaNix.Library.FeedbackDetailType;
using GetFeedbackResponseType = DordaNix.Library.GetFeedbackResponseType;
using CosmosException = Microsoft.Azure.Cosmos.CosmosException;

namespace DordaNix.Library.BackgroundTasks.eBay;

public class RefreshFeedbackLeftByUser : BaseFunction
{

	public RefreshFeedbackLeftByUser(IDbManager db,
                                     IStringLocalizer<LocalizedMessages> localizer,
                                     IConfiguration configuration,
                                     ILoggerFactory loggerFactory,
                                     ListingManager listingManager,
                                     Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<RefreshFeedbackLeftByUser>();
    }

    public async override Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
        await RunAsync(qm).ConfigureAwait(false);
    }

    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            try
            {
                await Init(qm).ConfigureAwait(false);

                // When Init leaves no queueMessage, the run stops here, but the finally block
                // still records completion.
                if (queueMessage == null)
                {
                    return;
                }

                // A blank eBayUserId sets userError and throws, so control jumps to the catch, and
                // the finally block passes userError on.
                ValidateRequest();

                // the eBay registration site should be more reliable than the site an order was initially placed on
                if (!Enum.TryParse(authToken.RegistrationSite, out SiteCodeType siteCode))
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid", authToken.RegistrationSite, queueMessage.eBayUserId]);

                var api = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId), apiCredentials);

                // A missing page number means page 1. It is written back so the message records
                // which page this run handled.
                int pageNumber = queueMessage.PageNumber ?? 1;
                queueMessage.PageNumber = pageNumber;

                // Keyed by OrderLineItemID, so each order line is looked up and saved at most once
                // per page.
                var mapOfFeedbackLeft = new Dictionary<string, FeedbackDetailType>();
                bool anyFeedbackUpdated = false;

                TradingApiResponse apiResponse = await GetFeedbackAsync(api, authToken, siteCode, pageNumber).ConfigureAwait(false);
                // The page is read only when ProcessApiResponse accepts the response. Otherwise
                // nothing is recorded and no next page is queued.
                if (await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    var resp = (GetFeedbackResponseType)apiResponse.Response;

                    if (resp.FeedbackDetailArray != null)
                    {
                        foreach (var feedbackDetail in resp.FeedbackDetailArray)
                        {
                            // Details without an OrderLineItemID are skipped, and the first detail
                            // wins on duplicates. For example, two details for line "A" keep only
                            // the first one's comment.
                            if (!string.IsNullOrWhiteSpace(feedbackDetail.OrderLineItemID) && !mapOfFeedbackLeft.ContainsKey(feedbackDetail.OrderLineItemID))
                            {
                                mapOfFeedbackLeft.Add(feedbackDetail.OrderLineItemID, feedbackDetail);
                            }
                        }

                        anyFeedbackUpdated = await UpdateDbAsync(queueMessage.CustomerId, mapOfFeedbackLeft).ConfigureAwait(false);
                    }
                    // Errors are cleared after any accepted response, even when the page had no
                    // feedback details.
                    queueMessage.Errors.Clear();

                    // Paging continues only if more pages exist and this page changed something.
                    // For example, with 3 pages in total, page 3 stops. Page 1 with no new
                    // feedback also stops, even though pages 2 and 3 remain.
                    if (resp.PaginationResult != null && resp.PaginationResult.TotalNumberOfPages > pageNumber && anyFeedbackUpdated)
                    {
                        // process the next page
                       await InsertNextPageMessage().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // The value returned by HandleException becomes codingError, which the finally
                // block stores with the message status.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Returns true as soon as any transaction is modified in memory, even if its save later fails.
    /// </summary>
    private async Task<bool> UpdateDbAsync(string customerId, Dictionary<string, FeedbackDetailType> mapOfFeedbackLeft)
    {
        var saveTasks = new List<Task>();

        bool anyFeedbackUpdated = false;       

        // mapping of save transaction task to the transaction being updated.  this is helpful when there is an optimistic concurrency check and a transaction is saved more than once
        var mapOfTransactionByTask = new Dictionary<Task, Transaction>(); 

        foreach (var orderLineItemId in mapOfFeedbackLeft.Keys)
        {
            // Lookups are awaited one at a time. Saves are only started here and are awaited
            // together afterwards.
            var transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, orderLineItemId);
            // Transactions whose feedback is already recorded are not saved again. If every line
            // on the page is like this, the method returns false and paging ends.
            if (transaction != null && !IsFeedbackRecorded(transaction))
            {
                RecordFeedback(transaction, mapOfFeedbackLeft[orderLineItemId].CommentText, $"{mapOfFeedbackLeft[orderLineItemId].CommentType}");
                anyFeedbackUpdated = true;
                var task = db.SaveTransaction(customerId, transaction);                

                saveTasks.Add(task);
                // The task key lets a failed save be traced back to the transaction object that
                // carries the new comment values.
                mapOfTransactionByTask.Add(task, transaction);
            }
        }

        try
        {
            // WhenAll rethrows only one failure, so the loop below inspects every task's own
            // exception.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);
        }
        catch (Exception)
        {
            foreach (var t in saveTasks)
            {
                if (t.Exception != null)
                {
                    foreach (var exception in t.Exception.InnerExceptions)
                    {
                        // Only HTTP 412 (PreconditionFailed) failures are retried. Other failures
                        // end here without a retry.
                        if (exception is CosmosException ce && ce.StatusCode == HttpStatusCode.PreconditionFailed)
                        {
                            // there was an optimistic concurrency check failure.  in this case fetch the transaction again and save it if the protected fields can be updated
                            var original = mapOfTransactionByTask[t];

                            // Re-reads the current stored copy. If the transaction no longer
                            // exists, the retry is skipped.
                            var transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, original.OrderLineItemId);

                            if (transaction != null)
                            {
                                // only update protected fields
                                // The comment values come from the first attempt's object, because
                                // the re-read copy does not carry the new feedback.
                                CopyFeedback(original, transaction);
                                // The retry is awaited directly, so a second failure propagates to
                                // the catch in RunAsync.
                                await db.SaveTransaction(customerId, transaction).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
        }

        return anyFeedbackUpdated;
    }

    /// <summary>
    /// The page of feedback this job records; RefreshFeedbackReceivedByUser reads the other direction.
    /// </summary>
    protected virtual Task<TradingApiResponse> GetFeedbackAsync(eBayAPIManagerType api, AuthToken authToken, SiteCodeType siteCode, int pageNumber)
        => api.GetFeedbackLeftByMeForOthersAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, orderLineItemID: null, pageNbr: pageNumber);

    /// <summary>
    /// A subclass overrides this hook, together with RecordFeedback and CopyFeedback, to track a
    /// different feedback flag.
    /// </summary>
    protected virtual bool IsFeedbackRecorded(Transaction transaction) => transaction.FeedbackLeft;

    /// <summary>
    /// Sets the flag and both comment fields together, so a recorded transaction always carries the
    /// comment that came with it.
    /// </summary>
    protected virtual void RecordFeedback(Transaction transaction, string? commentText, string? commentType)
    {
        transaction.FeedbackLeft = true;
        transaction.FeedbackLeft_CommentText = commentText;
        transaction.FeedbackLeft_CommentType = commentType;
    }

    /// <summary>
    /// Reapplies the comment values from the rejected copy onto the re-read one, leaving the
    /// re-read copy's other fields as they are.
    /// </summary>
    protected virtual void CopyFeedback(Transaction from, Transaction to) => RecordFeedback(to, from.FeedbackLeft_CommentText, from.FeedbackLeft_CommentType);

    private void ValidateRequest()
    {
        if (String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
        {
            userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
        }

        // The userError check is separate from the eBayUserId check, so any userError already
        // present at this point also fails validation.
        if (userError != null)
            throw new Exception(localizer["Validation failed"]);

    }

}
