/*
 * Refreshes a single eBay order named by the message's OrderId. It reads the stored transactions
 * for that order to find the eBay site and seller, asks GetOrdersAsync for just that order id, and
 * saves the response through SaveOrdersInDb. When saving fails it requeues the same page for up to
 * three retries before letting the exception reach HandleException. Customers failing
 * OkToImportOrders are skipped, and the finally block always marks the message completed.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshOrder : BaseFunction
    {
        private readonly Helpers helpers;
        private readonly SalesManager sm;

        public RefreshOrder(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshOrder>();
            this.helpers = new Helpers(db, localizer, apiCredentials);
            this.sm = new SalesManager(db, localizer, apiCredentials);
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var customerMetadataUpdate = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(customerMetadataUpdate).ConfigureAwait(false);
        }

        private async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await Init(qm).ConfigureAwait(false);
                if (queueMessage is null)
                    return;

                ValidateRequest();

                // Customers for whom OkToImportOrders is false end here with the message completed
                // and nothing fetched.
                if (Helpers.OkToImportOrders(queueMessage.CustomerId) is false)
                    return;

                await RefreshSingleOrder(queueMessage).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        private async Task RefreshSingleOrder(QueueMessage queueMessage)
        {
            var allTransactions = await db.GetAllTransactionsByOrderIdAsync(queueMessage.CustomerId, queueMessage.OrderId).ConfigureAwait(false);
            // An order with no stored transactions has nothing to look up and completes without an
            // eBay call.
            if (allTransactions is null || allTransactions.Count == 0)
                return;

            var runtimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

            // Site and seller come from the first transaction only; a ListingSiteId that is not a
            // SiteCodeType name throws.
            var ebaySite = (SiteCodeType)Enum.Parse(typeof(SiteCodeType), allTransactions[0].ListingSiteId);
            var ebayUserId = string.Empty;
            // A blank SellerUserId leaves ebayUserId as an empty string rather than null.
            if (string.IsNullOrWhiteSpace(allTransactions[0].SellerUserId) is false)
                ebayUserId = allTransactions[0].SellerUserId;

            var apiManager = new eBayAPIManagerType(runtimeEnvironment, apiCredentials);

            // Null, zero or negative page numbers become 1, and the value is written back to the
            // message.
            if (queueMessage.PageNumber is null || queueMessage.PageNumber <= 0)
                queueMessage.PageNumber = 1;

            var apiResponse = await apiManager.GetOrdersAsync(queueMessage.CustomerId, ebayUserId, authToken, ebaySite, new string[] { queueMessage.OrderId }, null, null, true, true, queueMessage.PageNumber.Value).ConfigureAwait(false);

            // A false result ends the run without saving; the message is still completed in
            // finally.
            var success = await ProcessApiResponse(apiResponse).ConfigureAwait(false);
            if (success is false)
            {
                return;
            }

            var getOrdersResponse = (GetOrdersResponseType)apiResponse.Response;
            try
            {
                await SaveOrdersInDb(queueMessage.CustomerId, getOrdersResponse, false, queueMessage.id).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // RetryCount 0, 1 or 2 requeues the same page and execution continues to the
                // Errors.Clear below; at 3 or more the exception is rethrown.
                if (queueMessage.RetryCount < 3)
                    await InsertSamePageMessage().ConfigureAwait(false);
                else
                    throw;
            }
            queueMessage.Errors.Clear();
        }

        /// <summary>
        /// Sets userError for a blank OrderId without throwing, so RunAsync continues; the error is
        /// handed to SetMessageStatusToCompletedAsync.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.OrderId))
            {
                userError = UtilsType.CreateUserError(this.queueMessage, localizer["OrderId to refresh is not specified"]);
            }
        }
    }
}
