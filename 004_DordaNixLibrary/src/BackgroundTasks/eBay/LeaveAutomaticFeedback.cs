using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay;

/// <summary>
/// Leaves the feedback chosen by the automatic feedback rule (SalesManager.InsertLeaveAutomaticFeedbackIfNeededAsync)
/// for the buyer of one order line item, and records it on the transaction.
/// </summary>
public class LeaveAutomaticFeedback : BaseFunction
{
    public LeaveAutomaticFeedback(IDbManager db,
                                  IStringLocalizer<LocalizedMessages> localizer,
                                  IConfiguration configuration,
                                  ILoggerFactory loggerFactory,
                                  ListingManager listingManager,
                                  Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<LeaveAutomaticFeedback>();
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
                // The message names only the order line item; the seller account is the transaction's.
                var transaction = string.IsNullOrWhiteSpace(qm.OrderLineItemId) ? null
                    : await db.GetTransactionByOrderLineItemIdAsync(qm.CustomerId, qm.OrderLineItemId).ConfigureAwait(false);
                if (transaction != null && string.IsNullOrWhiteSpace(qm.eBayUserId))
                {
                    qm.eBayUserId = transaction.SellerUserId;
                }

                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    return;
                }

                if (transaction == null)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Order line item {0} not found", queueMessage.OrderLineItemId ?? ""].Value);
                    throw new Exception(localizer["Validation failed"]);
                }

                // Feedback is left once per transaction.
                if (transaction.FeedbackLeft)
                {
                    return;
                }

                if (!Enum.TryParse(authToken.RegistrationSite, out SiteCodeType siteCode))
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid", authToken.RegistrationSite, queueMessage.eBayUserId]);

                if (!Enum.TryParse(queueMessage.CommentType, out CommentTypeCodeType commentType))
                    commentType = CommentTypeCodeType.Positive;

                var api = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId), apiCredentials);

                TradingApiResponse apiResponse = await api.LeaveFeedbackForTransactionAsync(queueMessage.CustomerId,
                                                                                          queueMessage.eBayUserId,
                                                                                          authToken,
                                                                                          siteCode,
                                                                                          transaction.BuyerUserId,
                                                                                          transaction.ItemId,
                                                                                          transaction.TransactionId,
                                                                                          queueMessage.CommentText,
                                                                                          commentType).ConfigureAwait(false);
                if (await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    transaction.FeedbackLeft = true;
                    transaction.FeedbackLeft_CommentText = queueMessage.CommentText;
                    transaction.FeedbackLeft_CommentType = $"{commentType}";
                    await db.SaveTransaction(queueMessage.CustomerId, transaction).ConfigureAwait(false);

                    queueMessage.Errors.Clear();
                }
            }
            catch (Exception ex)
            {
                codingError = await HandleException(queueMessage ?? qm, ex).ConfigureAwait(false);
            }
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage ?? qm, userError, codingError).ConfigureAwait(false);
        }
    }
}
