/*
 * Imports one page of a seller's eBay listings per queue message and turns each item not yet
 * stored into its own ImportListing message. RunAsync first sends a message disabling the
 * automatic import for the account. It then loads and validates the request, checks the seller
 * account and customer, fetches the requested page and queues a follow-up message while eBay
 * reports more items. The finally block marks the message completed. The customer email, the
 * webhook and re-enabling the automatic import follow only the last page, though an empty page
 * also re-enables it.
 */
using System.Text;
using MongoDB.Driver.Core.Servers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Types;
using DordaNix.Library.Core;
using WLWebApp.Resources;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Api.Requests;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class ImportListingsForUser : BaseFunction
    {
        private const int maxActiveListingsToImportDuringTrial = 0;
        private const int maxListingsToImportDuringTrial = 0;
        private const int ThirtyMinutesInMills = 1800000;

        /// <summary>
        /// Every dependency is passed on to BaseFunction; only the logger is created here, typed to
        /// this class.
        /// </summary>
        public ImportListingsForUser(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) 
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<ImportListingsForUser>();
        }

        /// <summary>
        /// The payload is logged before it is deserialized, so a message that fails to parse still
        /// appears in the log.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            QueueMessage qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage qm)
        {   
            var sendSuspensionEmailToCustomer = false;
            // Disabling the automatic import first keeps it from running for this account while
            // pages are in progress. It is re-enabled only on an empty page or after the last
            // page.
            SendMessageToDisableFunction<AutoRunImportListingsForUserMessage>(qm.CustomerId, qm.eBayUserId);
            try
            {
                // After Init, queueMessage is checked; when it is null the method returns, and the
                // finally block still runs.
                await Init(qm).ConfigureAwait(false);

                if(queueMessage == null) return;

                //This will throw if there are any errors esp., relating to if either the start date range or the end date range is specified
                ValidateRequest();

                // The token's registration site must parse as a SiteCodeType member; otherwise the
                // run fails through the catch block with a localized message.
                if(!Enum.TryParse(authToken.RegistrationSite, out SiteCodeType siteCodeType))
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid", 
                            queueMessage.Site, queueMessage.eBayUserId]);

                List<Task> recordsSaveAndSendMessageTasks = new List<Task>();
                
                const int perPage = 200;

                //when page number is not specified select the first page
                queueMessage.PageNumber ??= 1;
                // The default is written back onto queueMessage itself, so later code reading
                // queueMessage.PageNumber sees 1 rather than null.
                int pageNumber = queueMessage.PageNumber.Value;

                //Determine the eBay environment
                RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                //create the eBayAPIManager instance
                eBayAPIManagerType eBayAPIManagerType = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                //Check we have an eBay account
                eBaySellerAccount? eBaySellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                // An account flagged for re-authentication is treated like a missing one: both
                // throw, land in the catch block and are reported to support.
                if(eBaySellerAccount == null || eBaySellerAccount.NeedsReAuth)
                    throw new Exception("No eBay a/c or a/c needs reauthentication: " + queueMessage.eBayUserId + " for Customer Id: " + queueMessage.CustomerId);

                //Check the Customer
                Customer? customer = await db.GetOnlineCustomerById(queueMessage.CustomerId).ConfigureAwait(false);
                if(customer == null)
                    throw new Exception("No customer with Id: " + queueMessage.CustomerId);

                //Check whether the listings being imported are ended or active:                
                bool importingEndedItems = qm.EndDateFrom < qm.EndDateTo && qm.EndDateTo < DateTime.UtcNow;

                //During trial, do not import if a customer has too many active items
                if(customer.InTrialPeriod && importingEndedItems == false)
                {
                    int noOfActiveListings = -1;
                    if(noOfActiveListings >= 0)
                    {
                        queueMessage.InfoMessages.Add($"During trial period, maximum number of active listings that can be imported from eBay is {maxActiveListingsToImportDuringTrial}. You currently have: {noOfActiveListings}");
                        // Returning here leaves sendSuspensionEmailToCustomer false, so no
                        // customer email, webhook or re-enable follows.
                        return;
                    }
                }
         
                //During trial, do not import if a customer has too many items in total
                if(customer.InTrialPeriod)
                {
                    int noOfListings = -1;
                    if(noOfListings >= 0)
                    {
                        queueMessage.InfoMessages.Add($"During trial period, maximum number of listings that can be imported from eBay is {maxListingsToImportDuringTrial}. You currently have: {noOfListings}");
                        return;
                    }
                }                

                _log?.LogInformation("Initiating Api call: GetSellerListAsync for Page #: {pageNumber}, eBayUserId: {eBayUserId}", queueMessage.PageNumber, queueMessage.eBayUserId);   
                // Filters by whichever date range was given; ValidateRequest has already ensured
                // that the start range and the end range are not both used.
                TradingApiResponse tradingApiResponse = 
                        await eBayAPIManagerType.GetSellerListAsync(queueMessage.CustomerId, queueMessage.eBayUserId, 
                        authToken, siteCodeType, queueMessage.StartDateFrom, queueMessage.StartDateTo, 
                        queueMessage.EndDateFrom, queueMessage.EndDateTo, pageNumber).ConfigureAwait(false);

                //Handle any errors returned by eBay api
                var (hasErrors, errorCodes) = await ProcessApiResponseReturningAllErrorCodes(tradingApiResponse, "340").ConfigureAwait(false);            
                // When the first tuple value is false, the page's items are never read. A
                // non-empty code list without 340 requeues the same page while RetryCount is 0, 1
                // or 2, then moves on to the next page. A list containing 340, or an empty list,
                // just returns. The completion flag stays false on all of these paths.
                if(hasErrors == false)
                {
                    if(errorCodes != null && errorCodes.Count > 0 && errorCodes.Contains("340") == false)
                    {
                        if(queueMessage.RetryCount < 3)
                        {
                            //insert an identical message with retry incremented by 1 to the database
                            await InsertSamePageMessage().ConfigureAwait(false);
                        }
                        else
                        {
                            //Insert a next page message
                            await InsertNextPageMessage().ConfigureAwait(false);
                        }
                    }
                    return;
                }

                // The cast expects GetSellerListAsync to have put a GetSellerListResponseType in
                // Response; any other type throws into the catch block.
                var response = (GetSellerListResponseType)tradingApiResponse.Response;                

                // A page with no items ends the import here and re-enables the automatic run,
                // without setting the completion flag, so no email or webhook follows.
                if (response.ItemArray == null)
                {
                    queueMessage.Errors.Clear();
                    SendMessageToEnableFunction<AutoRunImportListingsForUserMessage>(queueMessage.CustomerId, queueMessage.eBayUserId);
                    return;
                }

                // A message without a RootMessageId uses its own id as the root. Each item message
                // gets that root, plus this message as its parent.
                var rootMessageId = string.IsNullOrWhiteSpace(queueMessage.RootMessageId) ? queueMessage.id : queueMessage.RootMessageId;
                foreach (var autoPayItem in response.ItemArray)
                {
                    // Items already stored for this customer are skipped, so re-running a page
                    // queues no duplicate item imports.
                    if(await db.DoesListingExist(queueMessage.CustomerId, autoPayItem.ItemID).ConfigureAwait(false)) continue;

                    var importListingMessage = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.ImportListing)
                    {
                        eBayUserId = queueMessage.eBayUserId,
                        Site = autoPayItem.Site.ToString(), 
                        eBayItemId = autoPayItem.ItemID,
                        ParentMessageId = queueMessage.id,
                        RootMessageId = rootMessageId,
                        TotalNumberOfPages = queueMessage.TotalNumberOfPages,
                        CheckForValidSubscription = queueMessage.CheckForValidSubscription,
                        IsSavedInDb = queueMessage.IsSavedInDb,
                        IsNewAccount = queueMessage.IsNewAccount
                    };
                    // Saves are started without awaiting so the page's item messages are written
                    // concurrently. A failure in any of them surfaces from Task.WhenAll into the
                    // catch block.
                    recordsSaveAndSendMessageTasks.Add(db.SaveAndSendMessage(importListingMessage));
                }

                if (recordsSaveAndSendMessageTasks.Count > 0)
                    await Task.WhenAll(recordsSaveAndSendMessageTasks).ConfigureAwait(false);

                queueMessage.Errors.Clear();

                //Insert another page import message if there are more items to import
                if (response.HasMoreItemsSpecified && response.HasMoreItems)
                    await InsertNextPageMessage().ConfigureAwait(false);
                else
                    sendSuspensionEmailToCustomer = true;

                //Update the TotalNumberOfPages to the value returned by eBay which is more accurate
                if (response.PaginationResult != null) queueMessage.TotalNumberOfPages = response.PaginationResult.TotalNumberOfPages;

                _log?.LogInformation("ImportListings()->completed. CustomerId: {CustomerId}, eBayUserId: {eBayUserId}", queueMessage.CustomerId, queueMessage.eBayUserId);
            }
            catch (Exception e)
            {
                // The result is kept in codingError so the finally block records it alongside any
                // userError set during validation.
                codingError = await HandleException(queueMessage, e).ConfigureAwait(false);

                // Support is emailed for every exception caught here, including the validation
                // failure thrown by ValidateRequest.
                await UtilsType.SendExceptionOccurredEmailToSupport(nameof(ImportListingsForUser), e, queueMessage).ConfigureAwait(false);
            }
            finally
            {
                // Runs on every path, including the early returns, so the message is marked
                // completed with whichever errors were recorded.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
                // The flag is set only when eBay reports no more items, so these follow-ups run
                // once per import rather than once per page.
                if(sendSuspensionEmailToCustomer && queueMessage != null)
                { 
                    // Only new accounts or user-initiated imports get the email; for other runs
                    // the webhook and re-enable still happen.
                    if(queueMessage.IsNewAccount || queueMessage.IsUserInitiated)
                        await SendListingsImportedForeBayAccountEmailToCustomer(queueMessage).ConfigureAwait(false);

                    await ExecuteWebhook().ConfigureAwait(false);
                    SendMessageToEnableFunction<AutoRunImportListingsForUserMessage>(queueMessage.CustomerId, queueMessage.eBayUserId);
                }
            }
        }

        /// <summary>
        /// Notifies an external endpoint that the account's listings are ready, skipping imports of
        /// ended listings. Up to three GET attempts are made, stopping at the first success status.
        /// </summary>
        private async Task ExecuteWebhook() 
        {
            var execute = true;

            // Both end dates set and already past marks an import of ended listings. If either end
            // date is null, the lifted comparison is false and execute stays true.
            if(queueMessage.EndDateFrom != null 
                && queueMessage.EndDateFrom < DateTime.UtcNow 
                && queueMessage.EndDateTo != null 
                && queueMessage.EndDateTo < DateTime.UtcNow) 
            {
                execute = false;
            }

            // The webhook applies only to the one customer Id compared here; for any other
            // customer the method does nothing.
            if (queueMessage.CustomerId == "80576614") 
            {
                if(!execute)
                    return;

                string url = $"https://www.customer-webhook.example/ebayListingReady.cfm?uid={queueMessage.eBayUserId}";
                var retryCount = 0;

                while(retryCount < 3) 
                {
                    retryCount++;
                    var response = await httpClient.GetAsync(url).ConfigureAwait(false);
                    if (response.IsSuccessStatusCode)
                        break;

                    // The wait grows with the square of the attempt count. Failure 1 waits 1000
                    // ms, failure 2 waits 4000 ms and failure 3 waits 9000 ms, after which
                    // retryCount is 3 and the loop ends.
                    await Task.Delay(retryCount*retryCount*1000).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Checks run in order, and each failure overwrites userError, so only the last failing
        /// check's message is kept; the throw comes after all checks. Example: EndDateFrom later
        /// than EndDateTo, with StartDateFrom also set, ends with the "not both" error.
        /// </summary>
        private void ValidateRequest()
        {        
            //Check eBayUserId is valid
            if(string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            
            //Start date range specified
            if(queueMessage.StartDateFrom != null && queueMessage.StartDateTo != null)
            {
                // A range with only one bound set is not compared, so it passes this check.
                if(queueMessage.StartDateFrom > queueMessage.StartDateTo)
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Start date range is invalid"]);                    
            }

            //End date range specified
            if(queueMessage.EndDateFrom != null && queueMessage.EndDateTo != null)
            {
                if(queueMessage.EndDateFrom > queueMessage.EndDateTo)
                    userError = UtilsType.CreateUserError(queueMessage, localizer["End date range is invalid"]);                            
            }

            //Both Start and End date range have been specified
            if((queueMessage.StartDateFrom != null || queueMessage.StartDateTo != null) && (queueMessage.EndDateFrom != null || queueMessage.EndDateTo != null))
                userError = UtilsType.CreateUserError(queueMessage, localizer["Specify one of either the start date range or the End date range, but not both"]);

            // The exception is caught in RunAsync, which passes userError on to
            // SetMessageStatusToCompletedAsync.
            if(userError != null) throw new Exception(localizer["Validation failed"]);
        }

        /// <summary>
        /// Reloads the customer rather than reusing the one read in RunAsync; when none is found,
        /// no email is sent.
        /// </summary>
        private async Task SendListingsImportedForeBayAccountEmailToCustomer(QueueMessage queueMessage)
        {
            var customer = await db.GetOnlineCustomerById(queueMessage.CustomerId).ConfigureAwait(false);

            if(customer != null)
            {   
                var importingActiveListings = true;                 

                // Same ended-listing test as ExecuteWebhook; it selects "completed" instead of
                // "active" in the subject and body.
                if(queueMessage.EndDateFrom != null 
                    && queueMessage.EndDateFrom < DateTime.UtcNow 
                    && queueMessage.EndDateTo != null 
                    && queueMessage.EndDateTo < DateTime.UtcNow) 
                {
                    importingActiveListings = false;
                }

                SendEmailRequest request = new SendEmailRequest()
                {
                    From = "support@listings-app.example",
                    To = customer.EmailAddress,
                    Cc = "support@listings-app.example"
                };

                // Example: EndDateFrom and EndDateTo both in the past give the subject "Import of
                // your completed Listings from eBay completed".
                request.Subject = "Import of your " + (importingActiveListings ? "active" : "completed")  + " Listings from eBay completed";
                request.IsHtml = false;
                StringBuilder sb = new StringBuilder();
                sb.Append($"Hello {customer.FirstName},");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);                
                // The closing word follows customer.IsDesktop, giving "Desktop." when it is true
                // and "Online." otherwise.
                sb.Append($"This email is to inform you that all your " +  
                        (importingActiveListings ? "active" : "completed") +
                        $" listings for your ebay account '{queueMessage.eBayUserId}' have been imported from eBay " +
                        $"into DordaNix " + (customer.IsDesktop ? "Desktop." : "Online."));
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("Kind regards,");
                sb.Append(Environment.NewLine);
                sb.Append("DordaNix Customer Support");
                sb.Append(Environment.NewLine);
                sb.Append("support@listings-app.example");
                request.MessageBody = sb.ToString();
                await UtilsType.SendEmail(request).ConfigureAwait(false);
            }
        }
    }
}
