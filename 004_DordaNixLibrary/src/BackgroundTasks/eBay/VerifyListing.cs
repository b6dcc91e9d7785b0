/*
 * Handles a queue message asking for an eBay listing or listing template to be verified without
 * submitting it. The message JSON is deserialized and initialised through the base function, and
 * the listing is loaded and checked for site, account and unsubmitted state. It is then converted
 * to an eBay item and sent to the verify call with the seller account's token. Either an error
 * text or the non-zero fees are stored on the listing. The finally block saves the listing,
 * mirrors its error into the message errors and marks the message completed with any user or
 * coding error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class VerifyListing : BaseFunction
    {
        public VerifyListing(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<VerifyListing>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await this.RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(Library.DataAccess.Models.QueueMessage qm)
        {
            // This is declared outside the try so that catch and finally can see it. It stays null
            // until the listing is loaded, which is how finally knows whether to save anything.
            Listing listing = null;
            try
            {
                await Init(qm).ConfigureAwait(false);
                // Verification runs only when the base Init has produced a queue message.
                if (queueMessage != null)
                {
                    ValidateRequest();

                    var envName = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                    var listingType = queueMessage.IsTemplate ? "Listing template" : "listing";
                    listing = await db.GetListingByIdAsync(queueMessage.CustomerId, queueMessage.ListingId.Value, queueMessage.IsTemplate).ConfigureAwait(false);
                    if (listing == null)
                    {
                        throw new Exception(localizer["{0} can not be verified as it does not exist", listingType]);
                    }

                    // A listing with any status is treated as already submitted and is rejected.
                    if (!string.IsNullOrWhiteSpace(listing.ListingStatus))
                    {
                        throw new Exception(localizer["{0} can not be verified as it has already been submitted", listingType]);
                    }

                    if (string.IsNullOrWhiteSpace(listing.Site))
                    {
                        throw new Exception(localizer["{0} can not be verified as the eBay site is not specified", listingType]);
                    }

                    if (string.IsNullOrWhiteSpace(listing.eBayUserId))
                    {
                        throw new Exception(localizer["{0} can not be verified as the eBay account is not specified", listingType]);
                    }

                    // This copies the listing's eBay account onto the message, so the message
                    // carries the account actually used.
                    queueMessage.eBayUserId = listing.eBayUserId;

                    var warnings = new List<String>();

                    var item = await lm.CreateItemFromListingAsync(queueMessage.CustomerId, listing, warnings).ConfigureAwait(false);
                    if (item == null)
                    {
                        throw new Exception(localizer["Could not create Item object"]);
                    }

                    //Get eBay site
                    SiteCodeType site = ((SiteCodeType)Enum.Parse(typeof(SiteCodeType), listing.Site));

                    // Create API request object
                    eBayAPIManagerType api = new eBayAPIManagerType(envName, apiCredentials);

                    // Set authToken from the given eBay user Id
                    eBaySellerAccount account = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, listing.eBayUserId).ConfigureAwait(false) ?? throw new Exception(localizer["Invalid eBay User Id {0}", listing.eBayUserId]);

                    // This sets the authToken field that the verify call on the next step sends.
                    await CreateAuthTokenFromAccount(account).ConfigureAwait(false);

                    var response = await api.VerifyAddItemAsync(queueMessage.CustomerId, listing.eBayUserId, authToken, site, item).ConfigureAwait(false);
                    if (!await ProcessApiResponse(response).ConfigureAwait(false))
                    {
                        // Without a parsed response, only the transport error message is
                        // available. Otherwise, every message in the response is joined one per
                        // line.
                        if (response.Response == null)
                        {
                            listing.SubmissionError = response.ErrorMessage;
                        }
                        else
                        {
                            var messages = eBayAPIManagerType.GetAllMessages(response.Response, true);
                            listing.SubmissionError = string.Join(Environment.NewLine, messages);
                        }

                        // Returning here still runs finally, so the listing is saved with its
                        // SubmissionError.
                        return;
                    }

                    FeeType[] fees = null;
                    // Any response that is not VerifyAddItemResponseType is assumed to be the
                    // fixed-price variant, and the cast throws into the catch if it is neither.
                    if (response.Response is VerifyAddItemResponseType verifyAddItemResponseType)
                    {
                        fees = verifyAddItemResponseType.Fees;
                    }
                    else
                    {
                        fees = ((VerifyAddFixedPriceItemResponseType)response.Response).Fees;
                    }

                    // A successful verification clears the earlier error and replaces the stored
                    // fees completely.
                    listing.SubmissionError = null;
                    listing.eBayFees.Clear();
                    foreach (FeeType fee in fees)
                    {
                        // Zero fees are skipped, and the others are rounded to two decimals, so
                        // 12.3456 is stored as 12.35.
                        if (fee.Fee.Value != 0.0)
                        {
                            listing.eBayFees.Add(fee.Name, Math.Round(fee.Fee.Value, 2));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the listing's error, so finally saves it and copies
                // it into the message errors.
                if (listing != null)
                {
                    listing.SubmissionError = ex.Message;
                }

                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                if (listing != null)
                {
                    // The listing is saved on every path once it has been loaded, whether
                    // verification succeeded, returned early or threw.
                    await this.db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);

                    if (!string.IsNullOrWhiteSpace(listing.SubmissionError))
                    {
                        queueMessage.Errors.Add(listing.SubmissionError);
                    }
                    else
                    {
                        queueMessage.Errors.Clear();
                    }
                }

                // The message is marked completed even after a failure, carrying whichever of
                // userError and codingError was set.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        private void ValidateRequest()
        {
            // A null ListingId passes this test, because a lifted comparison with null is false,
            // and then fails later when its Value is read.
            if (queueMessage.ListingId <= 0)
                this.userError = UtilsType.CreateUserError(queueMessage, localizer["ListingId must be a positive number"]);

            // Throwing sends control to the catch and finally, where userError is passed on when
            // the message is marked completed.
            if (this.userError != null)
                throw new Exception(localizer["Validation failed"]);
        }
    }
}
