/*
 * Imports eBay orders for one seller account, one GetOrders page per queue message, and chains
 * further pages by queuing follow-up messages. The Service Bus entry point deserializes the
 * message and hands it to the main run, which sends a disable message for the autorun function,
 * initializes shared state (queueMessage, authToken, apiCredentials), calls the API and saves the
 * page. Failed pages are re-queued for the same or the next page depending on RetryCount. When the
 * run ends the message is always marked completed. If the run stops for good, an enable message is
 * sent, and a new account may get a completion email.
 */
using System.Text;
using WLWebApp.Resources;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// This class/function imports orders for an eBay Account.
    /// It uses the last ImportOrders message from the queue with status new as input.
    /// For importing orders, it invokes the GetOrders API.
    /// </summary>
    public class ImportOrdersForUser : BaseFunction
    {
        /// <summary>
        /// Passes all services to the base class and only adds a logger typed to this class.
        /// </summary>
        public ImportOrdersForUser(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration,
            ILoggerFactory loggerFactory, Core.ListingManager listingManager, Core.Api api) :
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<ImportOrdersForUser>();
        }

        /// <summary>
        /// Service Bus entry point; the queue name is resolved from the ServiceBusQueueName setting
        /// and the connection from WLConnection.
        /// </summary>
        public async override Task RunAsync([ServiceBusTrigger(queueName: "%ServiceBusQueueName%",
            Connection = "WLConnection")] string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            // A null or malformed body yields null here, and the overload below dereferences it at
            // once.
            QueueMessage? qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage? qm)
        {
            var autorunDisabled = false;
            // Sent before the try block, so the disable message goes out even if Init or any later
            // step throws.
            SendMessageToDisableFunction<AutoRunImportOrdersForUserMessage>(qm!.CustomerId, qm!.eBayUserId!);
            try
            {
                // Init fills the shared fields used below; if it leaves queueMessage null, the run
                // ends and only the finally block runs.
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    return;
                }

                // Only records userError, which is later passed to the completed-status update;
                // processing continues after it.
                ValidateRequest();

                if (!Helpers.OkToImportOrders(queueMessage.CustomerId))
                    return;

                _log?.LogInformation("Importing orders for Customer Id: {customerId}, eBayUserId: {eBayUserId}", queueMessage.CustomerId, queueMessage.eBayUserId);
                RunTimeEnvironmentEnum env = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                // RegistrationSite must match a SiteCodeType name exactly, or Enum.Parse throws
                // and the outer catch records a coding error.
                SiteCodeType siteid = Enum.Parse<SiteCodeType>(authToken!.RegistrationSite);
                var eBayApiManager = new eBayAPIManagerType(env, apiCredentials);
                var pageNumber = queueMessage.PageNumber ?? 1;
                // Written back so that the page number travels with the message into any follow-up
                // message queued from it.
                queueMessage.PageNumber = pageNumber;

                _log?.LogInformation("Invoking API GetOrders for Customer Id: {CustomerId}, eBayUserId: {eBayUserId}, Page #: {pageNumber}", 
                    queueMessage.CustomerId, queueMessage.eBayUserId, pageNumber);

                if (!queueMessage.EndDate.HasValue)
                    queueMessage.EndDate = DateTime.UtcNow;

                // The default window is 30 days less 10 minutes, ending at EndDate: for an EndDate
                // of day 31 at 12:00 the start is day 1 at 12:10.
                if (!queueMessage.StartDate.HasValue)
                    queueMessage.StartDate = queueMessage.EndDate.Value.AddDays(-1 * 30).AddMinutes(10);

                TradingApiResponse res = await eBayApiManager.GetOrdersAsync(queueMessage.CustomerId, queueMessage.eBayUserId!,
                    authToken!, siteid, null,
                    queueMessage.StartDate, queueMessage.EndDate, false, false, pageNumber).ConfigureAwait(false);

                // The response is kept in lastResponse before processing, and the orders are read
                // from it below.
                var lastResponse = res;

                (var isSuccess, var errorCodes) = await ProcessApiResponseReturningAllErrorCodes(lastResponse).ConfigureAwait(false);

                // Retry rule by RetryCount: 0 to 2 retries the same page, 3 to 9 skips to the next
                // page, and 10 or more stops and lets the finally block re-enable autorun.
                if (!isSuccess)
                {
                    // Errors 340 and 10007 end the import and re-enable autorun. Other failures
                    // keep autorun off unless no retry remains.
                    if(errorCodes.Contains("340")) // Seller exceeded max number of pages
                    {
                        // Setting this flag makes the finally block send the enable message for
                        // the autorun function.
                        autorunDisabled = true;
                    }
                    else if(errorCodes.Contains("10007")) // internal error to ebay
                    {
                        // don't retry
                        autorunDisabled = true;
                    }
                    else if (this.queueMessage.RetryCount < 10)
                    {
                        if (queueMessage.RetryCount < 3)
                        {
                            await InsertSamePageMessage().ConfigureAwait(false);
                        }
                        else
                        {
                            await InsertNextPageMessage().ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        autorunDisabled = true;
                    }
                    
                    return;
                }

                // The cast assumes a successful GetOrders call always carries a
                // GetOrdersResponseType.
                var response = (GetOrdersResponseType)lastResponse.Response!;
                int retryCount = 0;

                try
                {
                    await SaveOrdersInDb(queueMessage.CustomerId, response, false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Up to three save attempts re-queue the same page; after that the exception
                    // is rethrown to the outer catch, which records it as a coding error.
                    if (this.queueMessage.RetryCount < 3)
                    {
                        await InsertSamePageMessage().ConfigureAwait(false);
                        return;
                    }
                    else
                    {
                        // throw the original exception
                        // don't hide it inside AggregateException
                        throw;
                    }
                }

                // at this point, the current page has been processed succesfully
                // so clear the errors for it
                queueMessage.Errors!.Clear();

                // HasMoreOrders is used only when the response marks it as specified; otherwise
                // the page is treated as the last.
                if (response.HasMoreOrdersSpecified && response.HasMoreOrders)
                {
                    await InsertNextPageMessage().ConfigureAwait(false);
                }
                else
                {
                    autorunDisabled = true; // stop if there are no more orders to import

                    // ok at last we're done with this account, 
                    // so record up to when its orders have been imported
                    int maxRetries = 3;
                    // retryCount only increases inside the catch, so a successful pass leaves
                    // through break; after three Cosmos failures the loop ends without updating
                    // the account or throwing.
                    for (retryCount = 0; retryCount < maxRetries;)
                    {
                        try
                        {
                            var acct = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId!).ConfigureAwait(false);
                            if (acct is not null)
                            {
                                // OrdersImportedUpto only moves forward; an older EndDate from a
                                // re-run never overwrites a later value.
                                if (acct.OrdersImportedUpto is null || acct.OrdersImportedUpto < queueMessage.EndDate)
                                {
                                    acct.OrdersImportedUpto = queueMessage.EndDate;
                                    await db.SaveeBaySellerAccount(queueMessage.CustomerId, acct).ConfigureAwait(false);
                                }
                            }

                            break;
                        }
                        catch (Microsoft.Azure.Cosmos.CosmosException)
                        {
                            // Back-off grows linearly: 1 s, 2 s and then 3 s before the loop gives
                            // up.
                            await Task.Delay(++retryCount * 1000).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // HandleException returns the coding error that the finally block stores with the
                // message status.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every path, including early returns, so each processed message is marked
                // completed with whatever errors were recorded.
                await db.SetMessageStatusToCompletedAsync(queueMessage!, userError, codingError).ConfigureAwait(false);

                if (autorunDisabled)
                    SendMessageToEnableFunction<AutoRunImportOrdersForUserMessage>(queueMessage!.CustomerId, queueMessage.eBayUserId!);
            
                // The completion email is considered only for a new account whose import has
                // stopped.
                if (autorunDisabled && queueMessage.IsNewAccount)
                {
                    // Any failure in the lookup or the email is swallowed, so it cannot replace an
                    // exception or result coming out of the try block.
                    try
                    {
                        PaginationOption pagination = new PaginationOption()
                        {
                            MaxItemsToFetch = -1,
                        };

                        // Looks up this account's ImportOrdersForUser messages with the filters
                        // passed here; an empty result means no follow-up import message was found
                        // and the email may be sent.
                        var msgs = await db.GetAllMessagesForCustomer(queueMessage.CustomerId, false, null, null,
                            queueMessage.eBayUserId, MessageTypeEnum.ImportOrdersForUser.ToString(), null, null,
                            true, pagination)
                            .ConfigureAwait(false);

                        if (msgs!.Count == 0)
                        {
                            await SendOrdersImportedForeBayAccountEmailToCustomer(queueMessage).ConfigureAwait(false);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void ValidateRequest()
        {
            // A blank or whitespace-only seller id counts as missing.
            if (string.IsNullOrWhiteSpace(queueMessage!.eBayUserId))
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
        }

        private async Task SendOrdersImportedForeBayAccountEmailToCustomer(QueueMessage queueMessage)
        {
            var customer = await db.GetOnlineCustomerById(queueMessage.CustomerId).ConfigureAwait(false);

            // No customer record means no email is sent and nothing is reported.
            if (customer != null)
            {
                var em = new Api.Requests.SendEmailRequest
                {
                    From = "support@listingtool.example",
                    To = customer.EmailAddress!,
                    Cc = "support@listingtool.example",
                    Subject = "Import of orders for eBay account '" + queueMessage.eBayUserId + "' completed",
                    IsHtml = false
                };

                var sb = new StringBuilder();
                sb.Append($"Hello {customer.FirstName},");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                // The product name in the body depends on whether the customer record is marked as
                // desktop.
                sb.Append($"This email is to inform you that all orders for your ebay account '{queueMessage.eBayUserId}' have been imported from eBay " +
                    $"into DordaNix {(customer.IsDesktop ? "Desktop." : "Online.")}");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append($"Kind regards,");
                sb.Append(Environment.NewLine);
                sb.Append("DordaNix Customer Support");
                sb.Append(Environment.NewLine);
                sb.Append("support@listingtool.example");
                em.MessageBody = sb.ToString();
                    
                // The plain-text body assembled above is sent with the sender, copy and subject
                // set on the request.
                await UtilsType.SendEmail(em).ConfigureAwait(false);
            }
        }
    }
}
