/*
 * Imports a single eBay listing into the database when it is not stored yet. RunAsync parses the
 * queue message, runs Init, validates site, seller and item id, and returns early with errors
 * cleared when a listing with that item id already exists. Otherwise it calls GetItem for the
 * customer's runtime environment and, if ProcessApiResponse accepts the reply, passes the item and
 * the response timestamp to SaveItemInDbFromeBaysResponse. Exceptions are routed through
 * HandleException, and the finally block marks the message completed.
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
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class ImportListing : BaseFunction
    {
        public ImportListing(IDbManager db,
                             IStringLocalizer<LocalizedMessages> localizer,
                             IConfiguration configuration,
                             ILoggerFactory loggerFactory,
                             ListingManager listingManager, 
                             Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<ImportListing>();
        }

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
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    //
                    // This situation can come to pass when the sender sends
                    // us a poison message. We cannot process the message so
                    // discard it.
                    //
                    return;
                }

                ValidateRequest();

                // Site was already checked in ValidateRequest; it is parsed again here to obtain
                // siteCode for the API call.
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCode))
                {
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid", queueMessage.Site, queueMessage.eBayUserId]);
                }

                var existingItem = await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, queueMessage.eBayItemId).ConfigureAwait(false);
                // An already stored listing counts as success: it is neither fetched again nor
                // updated.
                if (existingItem != null)
                {
                    queueMessage.Errors.Clear();
                    return;
                }

                var environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                var eBayApi = new eBayAPIManagerType(environment, apiCredentials);

                var apiResponse = await eBayApi.GetItemAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, queueMessage.eBayItemId).ConfigureAwait(false);

                // A rejected response ends the run without saving anything.
                if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    return;
                }

                // The cast expects a GetItemResponseType; any other type throws into the catch
                // block.
                var response = (GetItemResponseType)apiResponse.Response;
                await SaveItemInDbFromeBaysResponse(response.Item, response.Timestamp, true).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Every failed check overwrites userError, so only the last failing message remains; an
        /// empty Site fails both site checks and ends with the not-valid message. Any failure
        /// throws, so RunAsync's catch block handles it.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.Site))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);
            }
            if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCodeType))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Site specified is not a valid value"]);
            }

            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }

            if (string.IsNullOrWhiteSpace(queueMessage.eBayItemId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayItemId is not specified"]);
            }

            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}
