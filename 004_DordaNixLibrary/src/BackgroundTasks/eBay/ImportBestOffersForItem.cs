/*
 * Rebuilds the stored best-offer list of one listing from the eBay API, driven by a queue message.
 * The raw JSON is deserialized and handed to the typed RunAsync, which runs Init, validates the
 * eBay user and item ids, loads the listing and parses its site code. Only when the listing has at
 * least one best offer and no bids does it clear the stored offers, page through GetBestOffers
 * mapping each offer into a ListingBestOffer, and save the listing once after the last page.
 * Exceptions go through HandleException, and the finally block marks the message completed with
 * userError and codingError on every path.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class ImportBestOffersForItem : BaseFunction
    {
        public ImportBestOffersForItem(IDbManager db,
                                       IStringLocalizer<LocalizedMessages> localizer,
                                       IConfiguration configuration,
                                       ILoggerFactory loggerFactory,
                                       ListingManager listingManager,
                                       Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<ImportBestOffersForItem>();
        }

        /// <summary>
        /// Entry point for raw queue text: logs it, deserializes it with Json.NET and forwards the
        /// result, which may be null, to the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            await RunAsync(qm).ConfigureAwait(false);
        }

        public async Task RunAsync(QueueMessage? qm)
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

                //
                // Validate request.
                //
                ValidateRequest();

                //
                // Check the validity of the listing id sent to us.
                //
                var listing = await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, queueMessage.eBayItemId).ConfigureAwait(false) ?? throw new Exception(localizer["eBayItemId does not exist"]);

                // listing.Site must name a SiteCodeType member; a failed parse throws so the catch
                // block records it, with the site and listing id in the message.
                if (!Enum.TryParse(listing.Site, out SiteCodeType siteCode))
                {
                    throw new Exception(localizer["eBay site: {0} associated with Listing Id: {1} is invalid", listing.Site, listing.ListingId]);
                }

                //
                // Sanity check: Make sure that the Listing Id we received is for a valid active listing.
                // Any Listing related to an unlaunched WL-... item id would not qualify.
                //
                if (string.IsNullOrWhiteSpace(listing.ListingStatus) &&
                    listing.eBayItemId.StartsWith("WL-"))
                {
                    // Returning here skips the import, but the finally block still marks the
                    // message completed.
                    return;
                }
                else if ((listing.BestOfferCount ?? 0) > 0 &&
                         (listing.BidCount ?? 0) == 0)
                {
                    //
                    // Empty existing list (if any)
                    //
                    listing.BestOffers.Clear();

                    // paginationNumber starts at 0 and is pre-incremented in the call, so the
                    // first request asks for page 1; with TotalNumberOfPages 3 the loop requests
                    // pages 1, 2 and 3 and saves after page 3.
                    int paginationNumber = 0;
                    var environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                    var eBayApi = new eBayAPIManagerType(environment, apiCredentials);
                    do
                    {
                        var apiResponse = await eBayApi.GetBestOffersAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, queueMessage.eBayItemId, null, null, ++paginationNumber).ConfigureAwait(false);

                        // When ProcessApiResponse reports failure the loop ends without saving, so
                        // the cleared list and any offers gathered from earlier pages stay in
                        // memory only.
                        if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                        {
                            break;
                        }

                        // The cast expects a GetBestOffersResponseType; any other response type
                        // throws InvalidCastException into the catch block.
                        var response = (GetBestOffersResponseType)apiResponse.Response;
                        if (response.BestOfferArray != null)
                        {
                            foreach (var bestOffer in response.BestOfferArray)
                            {
                                var listingBestOffer = new ListingBestOffer();
                                listingBestOffer.BestOfferId = bestOffer.BestOfferID;

                                // Each Specified flag tells whether the optional field was present
                                // in the reply; when it is false the ListingBestOffer keeps its
                                // default value.
                                if (bestOffer.ExpirationTimeSpecified)
                                {
                                    listingBestOffer.ExpirationTime = bestOffer.ExpirationTime;
                                }
                                listingBestOffer.BuyerUserId = bestOffer.Buyer.UserID;
                                if (bestOffer.Price != null)
                                {
                                    // Only the numeric amount is copied.
                                    listingBestOffer.Price = Convert.ToDecimal(bestOffer.Price.Value);
                                }
                                if (bestOffer.StatusSpecified)
                                {
                                    // Enum values are stored as their names through string
                                    // interpolation.
                                    listingBestOffer.Status = $"{bestOffer.Status}";
                                }
                                if (bestOffer.QuantitySpecified)
                                {
                                    listingBestOffer.Quantity = bestOffer.Quantity;
                                }
                                listingBestOffer.BuyerMessage = bestOffer.BuyerMessage;
                                listingBestOffer.SellerMessage = bestOffer.SellerMessage;
                                if (bestOffer.BestOfferCodeTypeSpecified)
                                {
                                    listingBestOffer.BestOfferCodeType = $"{bestOffer.BestOfferCodeType}";
                                }
                                listingBestOffer.CallStatus = bestOffer.CallStatus;
                                if (bestOffer.NewBestOfferSpecified)
                                {
                                    listingBestOffer.NewBestOffer = bestOffer.NewBestOffer;
                                }
                                if (bestOffer.ImmediatePayEligibleSpecified)
                                {
                                    listingBestOffer.ImmediatePayEligible = bestOffer.ImmediatePayEligible;
                                }

                                listing.BestOffers.Add(listingBestOffer);
                            }
                        }

                        // Continues only when the reply states a page count larger than the pages
                        // fetched so far; after page 1 of 2 it loops, and a reply without
                        // TotalNumberOfPagesSpecified counts as the last page.
                        if (response.PaginationResult is
                            { 
                                TotalNumberOfPagesSpecified: true,
                                TotalNumberOfPages: var totalNumberOfPages } &&
                            totalNumberOfPages > paginationNumber)
                        {
                            continue;
                        }

                        //
                        // Update listing in db
                        //
                        await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);

                        // Clears errors gathered on the message before it is marked completed, so
                        // a finished import records no errors.
                        queueMessage.Errors.Clear();
                        break;
                    }
                    while (true);
                }
            }
            catch (Exception e)
            {
                // The value returned by HandleException becomes codingError, which the finally
                // block passes on with the completion status.
                codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
            }
            finally
            {
                // Runs after normal completion, after the early returns and after a caught
                // exception.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each failed check overwrites userError, so when both ids are missing only the item-id
        /// message remains; any failure throws, sending RunAsync to its catch block with userError
        /// set.
        /// </summary>
        private void ValidateRequest()
        {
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
