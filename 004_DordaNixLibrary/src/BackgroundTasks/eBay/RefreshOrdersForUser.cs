/*
 * Imports one eBay user's orders over a date window, one GetOrdersAsync page per queue message.
 * Missing window bounds default to now and to thirty days minus ten minutes before it. A failed
 * call may requeue the same page or the next one, depending on RetryCount and eBay's error codes.
 * A successful page is saved, and while eBay reports more orders the next page is queued instead
 * of finishing. Only the last page moves the account's OrdersRefreshedUpto mark to the window end,
 * and the finally block always records completion.
 */
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshOrdersForUser : BaseFunction
    {
        private readonly Helpers helpers;
        private readonly SalesManager sm;

        public RefreshOrdersForUser(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshOrdersForUser>();
            this.helpers = new Helpers(db, localizer, apiCredentials);
            this.sm = new SalesManager(db, localizer, apiCredentials);
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var customerMetadataUpdate = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(customerMetadataUpdate).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await Init(qm).ConfigureAwait(false);
                if (queueMessage is null)
                    return;

                ValidateRequest();

                // Customers failing OkToImportOrders complete without an eBay call.
                if (Helpers.OkToImportOrders(queueMessage.CustomerId) is false)
                    return;

                var runtimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                // The site comes from the RegistrationSite of authToken, a base-class field that
                // must already be filled when this runs; an unknown name makes Enum.Parse throw.
                var ebaySite = Enum.Parse<SiteCodeType>(authToken.RegistrationSite);
                var apiManager = new eBayAPIManagerType(runtimeEnvironment, apiCredentials);

                // A missing page number means page 1; writing it back keeps the page on the
                // message itself.
                var page = queueMessage.PageNumber ?? 1;
                queueMessage.PageNumber = page;

                if (queueMessage.EndDate is null)
                    queueMessage.EndDate = DateTime.UtcNow;
                if (queueMessage.StartDate is null)
                    queueMessage.StartDate = queueMessage.EndDate.Value.AddDays(-30).AddMinutes(10);

                var apiResponse = await apiManager.GetOrdersAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, ebaySite, null, queueMessage.StartDate, queueMessage.EndDate, true, true, page).ConfigureAwait(false);

                var (success, errors) = await ProcessApiResponseReturningAllErrorCodes(apiResponse).ConfigureAwait(false);
                if (success is false)
                {
                    // Errors 340 and 10007 end the run without any requeue.
                    if (errors.Contains("340")) // OrderIds are same - Message from API : Data for passed in parameter <OrderID> and <OrderIDArray> is same.
                        return;

                    if (errors.Contains("10007"))
                        return;

                    // For other errors, RetryCount 0 to 2 retries the same page, 3 to 9 queues the
                    // next page instead, and 10 or more stops; e.g. a page failing at RetryCount 4
                    // is not retried and the following page is queued.
                    if (queueMessage.RetryCount >= 10)
                        return;

                    if (queueMessage.RetryCount < 3)
                    { 
                        await InsertSamePageMessage().ConfigureAwait(false);
                        return;
                    }
                    
                    await InsertNextPageMessage().ConfigureAwait(false);
                    return;
                }

                var getOrdersResponse = (GetOrdersResponseType)apiResponse.Response;
                try
                {
                    await SaveOrdersInDb(queueMessage.CustomerId, getOrdersResponse, true).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // Up to three retries resend the same page; after that the exception goes to
                    // HandleException. On a requeue the run ends here without queuing the next page
                    // or moving the mark.
                    if (queueMessage.RetryCount < 3)
                    {
                        await InsertSamePageMessage().ConfigureAwait(false);
                        return;
                    }
                    else
                        throw;
                }
                queueMessage.Errors.Clear();

                // HasMoreOrders counts only when HasMoreOrdersSpecified is true; queuing the next
                // page returns before the mark below is touched, so only the final page moves it
                // to this message's EndDate.
                if ((getOrdersResponse.HasMoreOrdersSpecified is true) && (getOrdersResponse.HasMoreOrders is true))
                {
                    await InsertNextPageMessage().ConfigureAwait(false);
                    return;
                }

                await UpdateRefreshStatusForAccount(queueMessage.EndDate.Value).ConfigureAwait(false);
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

        /// <summary>
        /// Moves OrdersRefreshedUpto forward only: a stored value equal to or later than till is
        /// left alone, and a missing account returns. After a PreconditionFailed the account is
        /// reread and till is written without that comparison; a second failure propagates, and
        /// other CosmosExceptions are swallowed.
        /// </summary>
        private async Task UpdateRefreshStatusForAccount(DateTime till)
        {
            // refresh from DB since we need latest Etag
            var dbAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
            if (dbAccount is null)
                return;

            if (dbAccount.OrdersRefreshedUpto is null || dbAccount.OrdersRefreshedUpto < till)
            {
                // we are setting the value till where we have refreshed to
                dbAccount.OrdersRefreshedUpto = till;
                try
                {
                    await db.SaveeBaySellerAccount(queueMessage.CustomerId, dbAccount).ConfigureAwait(false);
                }
                catch (CosmosException ce)
                {
                    if (ce.StatusCode == HttpStatusCode.PreconditionFailed)
                    {
                        // this means the account had already been updated by another service
                        // let us retry once
                        dbAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                        if (dbAccount is not null)
                        { 
                            dbAccount.OrdersRefreshedUpto = till;
                            await db.SaveeBaySellerAccount(queueMessage.CustomerId, dbAccount).ConfigureAwait(false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets userError when eBayUserId is blank, without throwing; the run continues and the
        /// error reaches SetMessageStatusToCompletedAsync in finally.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(this.queueMessage, localizer["eBayUserId is not specified"]);
            }
        }
    }
}
