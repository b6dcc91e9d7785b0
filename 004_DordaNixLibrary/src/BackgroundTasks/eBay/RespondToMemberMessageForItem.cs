/*
 * Sends a seller's reply to an eBay member message about an active item and, once eBay accepts it,
 * removes the stored member message. The string entry point deserializes the queue message and
 * passes it on. The QueueMessage entry point initializes shared state and validates the required
 * fields. It then checks that the listing exists, has a valid site and is active, and replies
 * through the Trading API. Every exception becomes the coding error, and the message status is
 * recorded as completed in all cases.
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
    public class RespondToMemberMessageForItem : BaseFunction
    {
        public RespondToMemberMessageForItem(global::DordaNix.Library.DataAccess.IDbManager db, Microsoft.Extensions.Localization.IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, Microsoft.Extensions.Configuration.IConfiguration configuration, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, ListingManager listingManager, global::DordaNix.Library.Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RespondToMemberMessageForItem>();
        }

        /// <summary>
        /// This function is an Azure function
        /// </summary>
        /// <param name="mySbMsg"></param>
        /// <returns></returns>
        public async override Task RunAsync(string mySbMsg)
        {
            if (_log != null) _log.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// This function is meant to be called the Dordanix Azure functions and by eBay API of the Dordanix Web App
        /// </summary>
        /// <param name="qm"></param>
        /// <returns></returns>
        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                await Init(qm).ConfigureAwait(false);
                // A null queueMessage after Init means there is nothing to process; the finally
                // block still runs.
                if (this.queueMessage == null) return;

                ValidateRequest();

                // The listing is looked up by the message's eBayItemId, and a missing listing
                // stops the reply before any eBay call.
                Listing listing = (await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, queueMessage.eBayItemId, null, null, true).ConfigureAwait(false));

                if (listing == null)
                {
                    throw new Exception(localizer["eBayItemId does not exist"]);
                }

                SiteCodeType siteCode;
                // Enum.TryParse accepts the stored site name, such as "US"; a failed parse is
                // reported as an invalid site.
                if (!SiteCodeType.TryParse(listing.Site, out siteCode))
                {
                    throw new Exception(localizer["eBay site associated with the listing is invalid"]);
                }

                // Status is compared as text with the enum name, so only a listing stored as
                // "Active" can be answered.
                if (listing.ListingStatus != ListingStatusCodeType.Active.ToString())
                {
                    throw new Exception(localizer["Listing is not an Active listing"]);
                }

                eBayAPIManagerType apiManager = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId), apiCredentials);

                // A reply about an item goes to the member who asked (ReplyToMemberMessageAsync
                // requires the recipient when an item id is given).
                MemberMessage memberMessage = await db.GetMemberMessagesById(queueMessage.CustomerId, queueMessage.MemberMessageId).ConfigureAwait(false);
                // When no stored message matches MemberMessageId, a null recipient is passed on to
                // the API manager.
                TradingApiResponse apiResponse = await apiManager.ReplyToMemberMessageAsync(queueMessage.CustomerId, queueMessage.eBayUserId, this.authToken, siteCode, queueMessage.MemberMessageId, memberMessage?.SenderUserId, queueMessage.eBayItemId, queueMessage.ReplyToMemberMessage).ConfigureAwait(false);

                if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false)) return;

                AddMemberMessageRTQResponseType response = (AddMemberMessageRTQResponseType)apiResponse.Response;

                // The stored message is deleted only after eBay accepted the reply, so a failed
                // reply leaves it in place.
                if (memberMessage != null)
                {
                    await db.DeleteMemberMessage(queueMessage.CustomerId, memberMessage).ConfigureAwait(false);
                }

                queueMessage.Errors.Clear();
            }
            catch (Exception ex)
            {
                // Validation, lookup and API failures all land here and become the coding error
                // stored with the status.
                this.codingError = await HandleException(this.queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }

            return;
        }

        /// <summary>
        /// Checks the three fields a reply needs, each missing or blank one recording a localized
        /// user error, then throws once if any check failed so the catch records the failure.
        /// </summary>
        private void ValidateRequest()
        {
            if (String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }
            if (String.IsNullOrWhiteSpace(queueMessage.eBayItemId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayItemId is not specified"]);
            }
            if (String.IsNullOrWhiteSpace(queueMessage.ReplyToMemberMessage))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["ReplyToMemberMessage is not specified"]);
            }

            if(userError is not null)
            {
                throw new Exception(localizer["Validation failed"]);
            }

            return;
        }


    }

}
