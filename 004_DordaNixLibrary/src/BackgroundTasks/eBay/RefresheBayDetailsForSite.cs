/*
 * Refreshes the stored eBay site metadata for one site, driven by a queue message. The string
 * entry point deserializes the message and passes it to the typed RunAsync. That method validates
 * the message, resolves the site code and seller account, builds an auth token and calls
 * GeteBayDetails once. Each section of the response then goes to its own Process method, and the
 * methods are awaited one after another. Most sections become numbered eBayDetail rows followed by
 * pruning of higher-numbered rows, while the return policy and shipping services are saved through
 * their own db methods. The queueMessage, userError and codingError members are shared with the
 * base class, and the typed RunAsync's finally block reports the message as completed with
 * whatever errors were recorded.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using ShippingPackageDetails = DordaNix.Library.DataAccess.Models.ShippingPackageDetails;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Background task built on BaseFunction. Members used here but not declared in this class,
    /// such as db, localizer, queueMessage, userError, codingError, authToken, apiCredentials, Init
    /// and HandleException, come from that base class.
    /// </summary>
    public class RefresheBayDetailsForSite : BaseFunction
    {
        /// <summary>
        /// Hands every dependency straight to the base constructor. The logger is then created for
        /// this class, so its log entries are categorised under RefresheBayDetailsForSite.
        /// </summary>
        public RefresheBayDetailsForSite(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            // Every use of _log goes through the null-conditional operator, so a null logger only
            // suppresses logging and never throws.
            _log = GetLogger<RefresheBayDetailsForSite>();
        }

        /// <summary>
        /// String entry point used by the queue trigger. It logs the raw text and then delegates. A
        /// malformed payload makes DeserializeObject throw here, outside the try block of the typed
        /// overload, so the exception reaches the caller and no completion status is written. A
        /// payload that is the JSON literal null produces a null QueueMessage, which is still
        /// passed on.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            var queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

            // ConfigureAwait(false) lets the continuation resume on any thread. Nothing after the
            // await depends on a captured context.
            await RunAsync(queueMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Typed entry point that runs the whole refresh. Every early return, and every exception,
        /// still passes through the finally block, so the completion status is written on every
        /// path that enters the try.
        /// </summary>
        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init must run before anything else here. The checks below read the base-class
                // queueMessage member, not the qm parameter.
                await Init(qm).ConfigureAwait(false);

                // With no message after Init there is nothing to process. The return still runs
                // the finally block.
                if (queueMessage == null)
                {
                    return;
                }

                // ValidateRequest does not return a result; it throws when Site or eBayUserId is
                // blank. That sends control to the catch block rather than to a normal return.
                ValidateRequest();
                // Site must match a SiteCodeType member name, and this TryParse overload is
                // case-sensitive. On failure the method sets a localized userError and returns
                // before contacting eBay, so the finally block records it as a user error.
                if (Enum.TryParse<SiteCodeType>(queueMessage.Site, out var siteCode) == false)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not a valid site"]);
                    return;
                }

                // The runtime environment is chosen per customer id. It is handed, together with
                // the credentials, to the API manager built below.
                var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
                // The seller account is looked up by the customer id and eBay user id pair. A null
                // result becomes a localized user error and ends the run without an API call.
                var eBaySellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                if (eBaySellerAccount == null)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                    return;
                }

                // This call must finish before the API manager is created and GeteBayDetails is
                // called, because it prepares the authToken that the call sends.
                await CreateAuthTokenFromAccount(eBaySellerAccount).ConfigureAwait(false);
                eBayAPIManagerType eBayAPI = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                // A single call fetches every detail section for siteCode. Each Process method
                // below reads only its own property of the response.
                var apiResponse = await eBayAPI.GeteBayDetailsAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode).ConfigureAwait(false);
                // ProcessApiResponse decides whether the response can be used. When it returns
                // false the method stops here, and the finally block still marks the message
                // completed with any errors recorded so far.
                if (await ProcessApiResponse(apiResponse).ConfigureAwait(false) == false)
                {
                    return;
                }


                // The cast throws InvalidCastException if Response holds another type. The catch
                // block below handles it like any other failure.
                var geteBayDetailsResponse = (GeteBayDetailsResponseType)apiResponse.Response;
                // Sections are awaited strictly in this order, so each one finishes its saves and
                // pruning before the next starts. An exception in any section skips all later
                // sections, while rows already written by earlier sections remain.
                await ProcessCountryDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessCurrencyDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessDispatchTimeMaxDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessExcludeShippingLocationDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessItemSpecificDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessListingFeatureDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessListingStartPriceDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessPaymentOptionDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessRecoupmentPolicyDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessRegionDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessRegionOfOriginDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessReturnPolicyDetailsAsync(siteCode, geteBayDetailsResponse).ConfigureAwait(false);
                await ProcessShippingCategoryDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessShippingLocationDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessShippingPackageDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessShippingServiceDetailsAsync(siteCode, geteBayDetailsResponse).ConfigureAwait(false);
                await ProcessSiteDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessTaxJurisdictionAsync(siteCode, geteBayDetailsResponse);
                await ProcessTimeZoneDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessUnitOfMeasurementDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessURLDetailsAsync(siteCode, geteBayDetailsResponse);
                await ProcessVariationDetailsAsync(siteCode, geteBayDetailsResponse);

               // Errors on the message are cleared only after every section has succeeded. Early
               // returns and the catch path leave them in place for the completion call.
               queueMessage.Errors.Clear();
            }
            catch (Exception ex)
            {
                // The result of HandleException is kept in codingError, separately from userError,
                // and both go to the completion call in the finally block.
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
                // The exception and its stack trace are logged as two separate entries.
                _log?.LogError("Exception: {ex}", ex);
                _log?.LogError("Stack trace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                // Runs after success, an early return or an exception, so every message that
                // reaches this method is marked completed, carrying userError, codingError or
                // neither.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Shows the pattern most Process methods share. Each country entry becomes an eBayDetail
        /// keyed by site, detail type and a 1-based DetailId taken from its position in the
        /// response, with the country code in ExtraInfo. For example, if the site had 12 country
        /// rows and the response now holds 10, rows 1 to 10 are saved and
        /// DeleteDetailsGreaterThanIdAsync removes 11 and 12. A null CountryDetails skips both
        /// saving and pruning, so the stored rows stay as they were.
        /// </summary>
        private async Task ProcessCountryDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType geteBayDetailsResponseType)
        {
            var detailType = EbayDetailsDetailTypeEnum.CountryDetails;
            if (geteBayDetailsResponseType.CountryDetails != null)
            {
                var saveTasks = new List<Task>();
                // detailID is both the id of the current entry and, after the loop, the number of
                // entries, which becomes the pruning threshold. An empty array leaves it at 0, so
                // every stored row of this type is deleted.
                int detailID = 0;
                foreach (CountryDetailsType countryDetails in geteBayDetailsResponseType.CountryDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = countryDetails.Description,
                        ExtraInfo = countryDetails.Country.ToString(),
                        Version = countryDetails.DetailVersion,
                        UpdateTime = countryDetails.UpdateTime
                    };

                    // Saves are started without being awaited, so they run concurrently and are
                    // collected in saveTasks.
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }


                // Pruning starts only after all saves have completed. If any save faults, awaiting
                // WhenAll rethrows the exception and pruning for this section does not run.
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbering and pruning as countries. ExtraInfo holds the string form of each entry's
        /// Currency value, and Description holds eBay's text.
        /// </summary>
        private async Task ProcessCurrencyDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.CurrencyDetails;
            if (apiResponse.CurrencyDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (CurrencyDetailsType currencyDetails in apiResponse.CurrencyDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = currencyDetails.Description,
                        ExtraInfo = currencyDetails.Currency.ToString(),
                        Version = currencyDetails.DetailVersion,
                        UpdateTime = currencyDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same scheme as the other sections. ++detailID inside the initializer increments before
        /// the value is used, so ids still start at 1 and the final detailID equals the entry
        /// count. ExtraInfo holds DispatchTimeMax as text.
        /// </summary>
        private async Task ProcessDispatchTimeMaxDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.DispatchTimeMaxDetails;
            if (apiResponse.DispatchTimeMaxDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (DispatchTimeMaxDetailsType dispatchTimeMaxDetails in apiResponse.DispatchTimeMaxDetails)
                {
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = dispatchTimeMaxDetails.Description,
                        ExtraInfo = dispatchTimeMaxDetails.DispatchTimeMax.ToString(),
                        Version = dispatchTimeMaxDetails.DetailVersion,
                        UpdateTime = dispatchTimeMaxDetails.UpdateTime
                    };
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }



        /// <summary>
        /// ExtraInfo packs two fields as key=value pairs joined by ";|;", the separator used by
        /// every packed string in this class. A null field concatenates as empty text: Location A
        /// with a null Region gives "Location=A;|;Region=".
        /// </summary>
        private async Task ProcessExcludeShippingLocationDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ExcludeShippingLocationDetails;
            if (apiResponse.ExcludeShippingLocationDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var excludeShippingLocationDetailsType in apiResponse.ExcludeShippingLocationDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = excludeShippingLocationDetailsType.Description,
                        ExtraInfo = "Location=" + excludeShippingLocationDetailsType.Location +
                                    ";|;Region=" + excludeShippingLocationDetailsType.Region,
                        Version = excludeShippingLocationDetailsType.DetailVersion,
                        UpdateTime = excludeShippingLocationDetailsType.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }

                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// These entries carry no description, so Description holds the four limits as packed
        /// key=value pairs and ExtraInfo is null. With hypothetical limits 10, 20, 30 and 40 the
        /// text is
        /// "MaxCharactersPerName=10;|;MaxCharactersPerValue=20;|;MaxItemSpecificsPerItem=30;|;MaxValuesPerName=40".
        /// </summary>
        private async Task ProcessItemSpecificDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ItemSpecificDetails;
            if (apiResponse.ItemSpecificDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var itemSpecificDetails in apiResponse.ItemSpecificDetails)
                {
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = "MaxCharactersPerName=" + itemSpecificDetails.MaxCharactersPerName +
                                      ";|;MaxCharactersPerValue=" + itemSpecificDetails.MaxCharactersPerValue +
                                      ";|;MaxItemSpecificsPerItem=" + itemSpecificDetails.MaxItemSpecificsPerItem +
                                      ";|;MaxValuesPerName=" + itemSpecificDetails.MaxValuesPerName,
                        ExtraInfo = null,
                        Version = itemSpecificDetails.DetailVersion,
                        UpdateTime = itemSpecificDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Description packs eight feature fields, in a fixed key order, as key=value pairs. Each
        /// value is rendered through string concatenation, and ExtraInfo is left null.
        /// </summary>
        private async Task ProcessListingFeatureDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ListingFeatureDetails;
            if (apiResponse.ListingFeatureDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var listingFeatureDetails in apiResponse.ListingFeatureDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = "BoldTitle=" + listingFeatureDetails.BoldTitle +
                                      ";|;Border=" + listingFeatureDetails.Border +
                                      ";|;FeaturedFirst=" + listingFeatureDetails.FeaturedFirst +
                                      ";|;FeaturedPlus=" + listingFeatureDetails.FeaturedPlus +
                                      ";|;GiftIcon=" + listingFeatureDetails.GiftIcon +
                                      ";|;Highlight=" + listingFeatureDetails.Highlight +
                                      ";|;HomePageFeatured=" + listingFeatureDetails.HomePageFeatured +
                                      ";|;ProPack=" + listingFeatureDetails.ProPack,
                        ExtraInfo = null,
                        Version = listingFeatureDetails.DetailVersion,
                        UpdateTime = listingFeatureDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// ExtraInfo packs the listing type, the minimum Buy It Now percent, and the start price
        /// split into its amount and currencyID. StartPrice is dereferenced directly, so an entry
        /// without one throws NullReferenceException, which ends the run through the catch in
        /// RunAsync.
        /// </summary>
        private async Task ProcessListingStartPriceDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ListingStartPriceDetails;
            if (apiResponse.ListingStartPriceDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var listingStartingPriceDetails in apiResponse.ListingStartPriceDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = listingStartingPriceDetails.Description,
                        ExtraInfo = "ListingType=" + listingStartingPriceDetails.ListingType +
                                    ";|;MinBuyItNowPricePercent=" + listingStartingPriceDetails.MinBuyItNowPricePercent +
                                    ";|;StartPrice=" + listingStartingPriceDetails.StartPrice.Value +
                                    ";|;StartPriceCurrency=" + listingStartingPriceDetails.StartPrice.currencyID,
                        Version = listingStartingPriceDetails.DetailVersion,
                        UpdateTime = listingStartingPriceDetails.UpdateTime
                    };
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbered-row scheme. ExtraInfo holds the string form of PaymentOption, and
        /// Description holds eBay's text.
        /// </summary>
        private async Task ProcessPaymentOptionDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.PaymentOptionDetails;
            if (apiResponse.PaymentOptionDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var paymentOptionDetails in apiResponse.PaymentOptionDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = paymentOptionDetails.Description,
                        ExtraInfo = paymentOptionDetails.PaymentOption.ToString(),
                        Version = paymentOptionDetails.DetailVersion,
                        UpdateTime = paymentOptionDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Description is null for these rows. The two enforcement flags are packed into ExtraInfo
        /// as "EnforcedOnListingSite=...;|;EnforcedOnRegistrationSite=...".
        /// </summary>
        private async Task ProcessRecoupmentPolicyDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.RecoupmentPolicyDetails;
            if (apiResponse.RecoupmentPolicyDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var recoupmentPolicyDetails in apiResponse.RecoupmentPolicyDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = null,
                        ExtraInfo = "EnforcedOnListingSite=" + recoupmentPolicyDetails.EnforcedOnListingSite +
                                    ";|;EnforcedOnRegistrationSite=" + recoupmentPolicyDetails.EnforcedOnRegistrationSite,
                        Version = recoupmentPolicyDetails.DetailVersion,
                        UpdateTime = recoupmentPolicyDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbered-row scheme. ExtraInfo holds RegionID as text, and each DetailId reflects
        /// the region's position in the response.
        /// </summary>
        private async Task ProcessRegionDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.RegionDetails;
            if (apiResponse.RegionDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                if (apiResponse.RegionDetails != null)
                {
                    foreach (var regionDetails in apiResponse.RegionDetails)
                    {
                        detailID++;
                        var eBayDetail = new eBayDetail
                        {
                            SiteId = eBaySiteId.ToString(),
                            DetailType = detailType.ToString(),
                            DetailId = detailID.ToString(),
                            Description = regionDetails.Description,
                            ExtraInfo = regionDetails.RegionID.ToString(),
                            Version = regionDetails.DetailVersion,
                            UpdateTime = regionDetails.UpdateTime
                        };

                        saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                    }
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbered-row scheme. ExtraInfo holds the string form of RegionOfOrigin.
        /// </summary>
        private async Task ProcessRegionOfOriginDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.RegionOfOriginDetails;
            if (apiResponse.RegionOfOriginDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var regionOfOriginDetails in apiResponse.RegionOfOriginDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = regionOfOriginDetails.Description,
                        ExtraInfo = regionOfOriginDetails.RegionOfOrigin.ToString(),
                        Version = regionOfOriginDetails.DetailVersion,
                        UpdateTime = regionOfOriginDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The return policy is kept as one eBayReturnPolicy object per site holding several
        /// name/value lists, not as numbered rows. The stored policy for the site is deleted before
        /// the response is examined, so a response without ReturnPolicyDetails leaves the site with
        /// no policy.
        /// </summary>
        private async Task ProcessReturnPolicyDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            await db.DeleteeBayReturnPolicy(eBaySiteId.ToString());

            if (apiResponse.ReturnPolicyDetails != null)
            {
                var returnPolicyDetails = apiResponse.ReturnPolicyDetails;
                // If the db still returns a policy for the site, that object is filled in.
                // Otherwise a new one is created, and either way every field below is overwritten.
                var existingReturnPolicy = await db.GeteBayReturnPolicyForSiteAsync(eBaySiteId.ToString());
                var eBayReturnPolicy = existingReturnPolicy ?? new eBayReturnPolicy();

                eBayReturnPolicy.SiteId = eBaySiteId.ToString();
                // Each list is replaced with a fresh one, so options from an earlier run are not
                // carried over. A null section in the response leaves its list empty rather than
                // null.
                eBayReturnPolicy.RefundDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.Refund != null)
                {
                    // Each option maps the option code to Name and eBay's description to Value.
                    // The same mapping is used for every list below.
                    foreach (var refundOption in returnPolicyDetails.Refund)
                    {
                        NameAndValue nameAndValueRefundOption = new NameAndValue
                        {
                            Name = refundOption.RefundOption,
                            Value = refundOption.Description,
                        };
                        eBayReturnPolicy.RefundDetailsAsNameValue.Add(nameAndValueRefundOption);
                    }
                }

                eBayReturnPolicy.ReturnsWithinDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.ReturnsWithin != null)
                {
                    foreach (var returnsWithinOption in returnPolicyDetails.ReturnsWithin)
                    {
                        NameAndValue nameAndValueReturnsWithinOption = new NameAndValue
                        {
                            Name = returnsWithinOption.ReturnsWithinOption,
                            Value = returnsWithinOption.Description,
                        };
                        eBayReturnPolicy.ReturnsWithinDetailsAsNameValue.Add(nameAndValueReturnsWithinOption);
                    }
                }

                eBayReturnPolicy.ReturnsAcceptedDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.ReturnsAccepted != null)
                {
                    foreach (var returnsAcceptedDetails in returnPolicyDetails.ReturnsAccepted)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = returnsAcceptedDetails.ReturnsAcceptedOption,
                            Value = returnsAcceptedDetails.Description,
                        };
                        eBayReturnPolicy.ReturnsAcceptedDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }

                // Description is stored as text: the string form of the response value when
                // DescriptionSpecified is true, otherwise bool.FalseString, the string "False".
                eBayReturnPolicy.Description = returnPolicyDetails.DescriptionSpecified ? returnPolicyDetails.Description.ToString() : bool.FalseString;

                eBayReturnPolicy.WarrantyOfferedDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.WarrantyOffered != null)
                {
                    foreach (var warrantyOfferedDetails in returnPolicyDetails.WarrantyOffered)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = warrantyOfferedDetails.WarrantyOfferedOption,
                            Value = warrantyOfferedDetails.Description,
                        };
                        eBayReturnPolicy.WarrantyOfferedDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }

                eBayReturnPolicy.WarrantyTypeDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.WarrantyType != null)
                {
                    foreach (var warrantyTypeDetails in returnPolicyDetails.WarrantyType)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = warrantyTypeDetails.WarrantyTypeOption,
                            Value = warrantyTypeDetails.Description,
                        };
                        eBayReturnPolicy.WarrantyTypeDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }

                eBayReturnPolicy.WarrantyDurationDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.WarrantyDuration != null)
                {
                    foreach (var warrantyDurationDetails in returnPolicyDetails.WarrantyDuration)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = warrantyDurationDetails.WarrantyDurationOption,
                            Value = warrantyDurationDetails.Description,
                        };
                        eBayReturnPolicy.WarrantyDurationDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }


                // EAN is kept only when EANSpecified is true and is null otherwise.
                eBayReturnPolicy.EAN = returnPolicyDetails.EANSpecified ? returnPolicyDetails.EAN : null;

                eBayReturnPolicy.ShippingCostPaidByDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.ShippingCostPaidBy != null)
                {
                    foreach (var shippingCostPaidByDetails in returnPolicyDetails.ShippingCostPaidBy)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = shippingCostPaidByDetails.ShippingCostPaidByOption,
                            Value = shippingCostPaidByDetails.Description,
                        };
                        eBayReturnPolicy.ShippingCostPaidByDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }


                eBayReturnPolicy.RestockingFeeValueDetailsAsNameValue = new List<NameAndValue>();
                if (returnPolicyDetails.RestockingFeeValue != null)
                {
                    foreach (var restockingFeeValueDetails in returnPolicyDetails.RestockingFeeValue)
                    {
                        NameAndValue nameAndValueReturnsAccepted = new NameAndValue
                        {
                            Name = restockingFeeValueDetails.RestockingFeeValueOption,
                            Value = restockingFeeValueDetails.Description,
                        };
                        eBayReturnPolicy.RestockingFeeValueDetailsAsNameValue.Add(nameAndValueReturnsAccepted);
                    }
                }


                // A single save happens after all lists are built, so the whole policy is written
                // in one call.
                await db.SaveeBayReturnPolicy(eBayReturnPolicy).ConfigureAwait(false);
            }

        }

        private async Task ProcessShippingCategoryDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ShippingCategoryDetails;
            if (apiResponse.ShippingCategoryDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var shippingCategoryDetails in apiResponse.ShippingCategoryDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = shippingCategoryDetails.Description,
                        ExtraInfo = shippingCategoryDetails.ShippingCategory.ToString(),
                        Version = shippingCategoryDetails.DetailVersion,
                        UpdateTime = shippingCategoryDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }



        private async Task ProcessShippingLocationDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ShippingLocationDetails;
            if (apiResponse.ShippingLocationDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var shippingLocationDetails in apiResponse.ShippingLocationDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = shippingLocationDetails.Description,
                        ExtraInfo = shippingLocationDetails.ShippingLocation.ToString(),
                        Version = shippingLocationDetails.DetailVersion,
                        UpdateTime = shippingLocationDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        private async Task ProcessShippingPackageDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.ShippingPackageDetails;
            if (apiResponse.ShippingPackageDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var shippingPackageDetails in apiResponse.ShippingPackageDetails)
                {
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = shippingPackageDetails.Description,
                        ExtraInfo = "DefaultValue=" + shippingPackageDetails.DefaultValue +
                                    ";|;DimensionsSupported=" + shippingPackageDetails.DimensionsSupported +
                                    ";|;PackageID=" + shippingPackageDetails.PackageID +
                                    ";|;ShippingPackage=" + shippingPackageDetails.ShippingPackage,
                        Version = shippingPackageDetails.DetailVersion,
                        UpdateTime = shippingPackageDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Shipping services are stored as typed eBayShippingService records keyed by
        /// ShippingServiceId rather than as numbered rows. A null section returns at once, before
        /// anything is deleted. Otherwise the method deletes the site's services, reads back what
        /// the db returns, upserts one record per response entry, and finally deletes every record
        /// read from the db whose id did not appear in the response.
        /// </summary>
        private async Task ProcessShippingServiceDetailsAsync(SiteCodeType siteCode, GeteBayDetailsResponseType apiResponse)
        {
            if (apiResponse.ShippingServiceDetails == null) return;

            // Delete all existing Shipping Services for the site
            await db.DeleteeBayShippingServicesForSiteAsync(siteCode.ToString()).ConfigureAwait(false);
            // The records returned here, read after the bulk delete, become the lookup map used
            // for the upserts below.
            var existingShippingServices = await db.GetAllShippingServicesForSiteAsync(siteCode.ToString(), null);

            // Maps each ShippingServiceId to its stored record. Dictionary.Add throws
            // ArgumentException if two stored records share an id, and that ends the run through
            // the catch in RunAsync.
            var mapOfShippingServiceInDbById = new Dictionary<int, eBayShippingService>();
            foreach (var ss in existingShippingServices)
            {
                mapOfShippingServiceInDbById.Add(ss.ShippingServiceId, ss);
            }


            var saveTasks = new List<Task>();
            foreach (var shippingServiceDetails in apiResponse.ShippingServiceDetails)
            {
                eBayShippingService? shippingService;

                // Single Shipping Service Upsert
                if (mapOfShippingServiceInDbById.ContainsKey(shippingServiceDetails.ShippingServiceID) == true)
                {
                    shippingService = mapOfShippingServiceInDbById[shippingServiceDetails.ShippingServiceID];
                    mapOfShippingServiceInDbById.Remove(shippingServiceDetails.ShippingServiceID);
                }
                else
                {
                    shippingService = new eBayShippingService();
                }


                // SiteId and ShippingServiceId are always assigned, so reused and new records
                // alike carry the current site and the response id.
                shippingService.SiteId = siteCode.ToString();
                shippingService.ShippingServiceId = shippingServiceDetails.ShippingServiceID;
                shippingService.Description = shippingServiceDetails.Description;
                // Each boolean becomes true only when its Specified flag is set and the value is
                // true, so a flag omitted by eBay is stored as false. The same rule applies to
                // every flag below.
                shippingService.ExpeditedService = shippingServiceDetails.ExpeditedServiceSpecified && shippingServiceDetails.ExpeditedService == true;
                shippingService.InternationalService = shippingServiceDetails.InternationalServiceSpecified && shippingServiceDetails.InternationalService == true;
                shippingService.ShippingService = shippingServiceDetails.ShippingService;
                // Shipping times and MappedToShippingServiceId become null when eBay did not
                // specify them, instead of taking the default value of their underlying type.
                shippingService.ShippingTimeMax = shippingServiceDetails.ShippingTimeMaxSpecified ? shippingServiceDetails.ShippingTimeMax : null;
                shippingService.ShippingTimeMin = shippingServiceDetails.ShippingTimeMinSpecified ? shippingServiceDetails.ShippingTimeMin : null;
                // The service code is stored as the string form of the value when it is specified,
                // and as null otherwise.
                shippingService.ShippingServiceCode = shippingServiceDetails.ShippingServiceCodeSpecified ? shippingServiceDetails.ShippingServiceCode.ToString() : null;
                shippingService.DimensionsRequired = shippingServiceDetails.DimensionsRequiredSpecified && shippingServiceDetails.DimensionsRequired == true;
                shippingService.ValidForSellingFlow = shippingServiceDetails.ValidForSellingFlowSpecified && shippingServiceDetails.ValidForSellingFlow == true;
                shippingService.SurchargeApplicable = shippingServiceDetails.SurchargeApplicableSpecified && shippingServiceDetails.SurchargeApplicable == true;
                shippingService.CODService = shippingServiceDetails.CODServiceSpecified && shippingServiceDetails.CODService == true;
                shippingService.MappedToShippingServiceId = shippingServiceDetails.MappedToShippingServiceIDSpecified ? shippingServiceDetails.MappedToShippingServiceID : null;
                shippingService.CostGroupFlat = shippingServiceDetails.CostGroupFlat;
                shippingService.WeightRequired = shippingServiceDetails.WeightRequiredSpecified && shippingServiceDetails.WeightRequired == true;
                shippingService.ShippingCategory = shippingServiceDetails.ShippingCategory;

                // Maps each listed shipping type onto three flags. Flat, Calculated and Freight
                // each set their own flag. The mixed types depend on InternationalService, which
                // is assigned above and must stay before this loop.
                // FlatDomesticCalculatedInternational sets calculated for an international service
                // and flat for a domestic one. CalculatedDomesticFlatInternational does the
                // reverse, and FreightFlat gives flat when international and freight otherwise. A
                // service that lists several types can end up with more than one flag set.
                if (shippingServiceDetails.ServiceType != null)
                {
                    foreach (var serviceType in shippingServiceDetails.ServiceType)
                    {
                        if (serviceType == ShippingTypeCodeType.Flat)
                            shippingService.IsForFlatShipping = true;

                        if (serviceType == ShippingTypeCodeType.FlatDomesticCalculatedInternational)
                        {
                            if (shippingService.InternationalService == true)
                                shippingService.IsForCalculatedShipping = true;
                            else
                                shippingService.IsForFlatShipping = true;
                        }

                        if (serviceType == ShippingTypeCodeType.Calculated)
                            shippingService.IsForCalculatedShipping = true;

                        if (serviceType == ShippingTypeCodeType.CalculatedDomesticFlatInternational)
                        {
                            if (shippingService.InternationalService == true)
                                shippingService.IsForFlatShipping = true;
                            else
                                shippingService.IsForCalculatedShipping = true;
                        }

                        if (serviceType == ShippingTypeCodeType.Freight)
                            shippingService.IsForFreightShipping = true;

                        if (serviceType == ShippingTypeCodeType.FreightFlat)
                        {
                            if (shippingService.InternationalService == true)
                                shippingService.IsForFlatShipping = true;
                            else
                                shippingService.IsForFreightShipping = true;
                        }

                    }
                }

                if (shippingServiceDetails.ShippingServicePackageDetails != null)
                {
                    // The array is sized to the response array, and index fills it in order. Each
                    // package keeps only its name text and whether dimensions are required, with
                    // that flag following the same Specified rule as the service flags.
                    shippingService.ShippingServicePackageDetails = new ShippingServicePackageDetails[shippingServiceDetails.ShippingServicePackageDetails.Length];
                    int index = 0;

                    foreach (var shippingServicePackageDetails in shippingServiceDetails.ShippingServicePackageDetails)
                    {
                        shippingService.ShippingServicePackageDetails[index] = new ShippingServicePackageDetails
                        {
                            DimensionsRequired = shippingServicePackageDetails.DimensionsRequiredSpecified && shippingServicePackageDetails.DimensionsRequired == true,
                            Name = shippingServicePackageDetails.Name.ToString()
                        };
                        index++;
                    }
                }

                if (shippingServiceDetails.ShippingCarrier != null)
                {
                    // Carriers are copied as their string forms into an array of the same length,
                    // preserving response order.
                    shippingService.SupportedShippingCarriers = new string[shippingServiceDetails.ShippingCarrier.Length];
                    int index = 0;

                    foreach (var shippingCarrier in shippingServiceDetails.ShippingCarrier)
                    {
                        shippingService.SupportedShippingCarriers[index] = shippingCarrier.ToString();
                        index++;
                    }
                }

                // Saves for all services run concurrently. Each save receives either a reused
                // record or a new one.
                saveTasks.Add(db.SaveeBayShippingServiceAsync(shippingService));
            }

            // Every upsert completes before any leftover record is deleted.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);

            // After multiple upserts for Shipping Services, we should remain with some shipping services
            // in the dic that we got from DB therefore we should delete them.
            if (mapOfShippingServiceInDbById.Count > 0)
            {
                // Leftover records are deleted one at a time, each awaited in turn, unlike the
                // concurrent saves above.
                foreach (var shippingServiceWeWantToDelete in mapOfShippingServiceInDbById.Values)
                {
                    await db.DeleteeBayShippingServiceAsync(shippingServiceWeWantToDelete).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Writes one eBayDetail per deprecation announcement of a single shipping service, nested
        /// under a parent detail. DetailId is the 1-based position, then "-&gt;", the parent's
        /// DetailType, ":" and the parent's DetailId. The second announcement under a parent with
        /// type ShippingServiceDetails and id 7 gets "2-&gt;ShippingServiceDetails:7". Version and
        /// UpdateTime come from the shipping service rather than from the announcement.
        /// </summary>
        private async Task ProcessShippingService_DeprecationDetails_DetailsAsync(SiteCodeType eBaySiteId, ShippingServiceDetailsType shippingServiceDetails, eBayDetail parentDetails)
        {
            var detailType = EbayDetailsDetailTypeEnum.ShippingServiceDetails_DeprecationDetails;
            if (shippingServiceDetails.DeprecationDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var announcementMessageType in shippingServiceDetails.DeprecationDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString() + "->" + parentDetails.DetailType + ":" + parentDetails.DetailId,
                        Description = null
                    };

                    // ExtraInfo starts as null, and concatenation treats null as empty text, so
                    // the result begins with "AnnouncementStartTime=". Unlike the other packed
                    // strings, this one ends with a trailing ";|;".
                    eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + "AnnouncementStartTime=" + announcementMessageType.AnnouncementStartTime +
                                        ";|;EventTime=" + announcementMessageType.EventTime +
                                        ";|;MessageType=" + announcementMessageType.MessageType + ";|;";

                    eBayDetail.Version = shippingServiceDetails.DetailVersion;
                    eBayDetail.UpdateTime = shippingServiceDetails.UpdateTime;
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same compound DetailId scheme as the deprecation helper, with one row per package entry
        /// of a shipping service. ExtraInfo becomes "DimensionsRequired=...;|;Name=..." with no
        /// trailing separator. DimensionsRequired is written as the raw value without its Specified
        /// flag.
        /// </summary>
        private async Task ProcessShippingService_ShippingServicePackageDetails_DetailsAsync(SiteCodeType eBaySiteId, ShippingServiceDetailsType shippingServiceDetails, eBayDetail parentDetails)
        {
            var detailType = EbayDetailsDetailTypeEnum.ShippingServiceDetails_ShippingServicePackageDetails;
            if (shippingServiceDetails.ShippingServicePackageDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;

                foreach (var shippingServicePackageDetails in shippingServiceDetails.ShippingServicePackageDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString() + "->" + parentDetails.DetailType + ":" + parentDetails.DetailId,
                        Description = null
                    };

                    eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + "DimensionsRequired=" + shippingServicePackageDetails.DimensionsRequired +
                                        ";|;Name=" + shippingServicePackageDetails.Name;

                    eBayDetail.Version = shippingServiceDetails.DetailVersion;
                    eBayDetail.UpdateTime = shippingServiceDetails.UpdateTime;
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }

                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }



        /// <summary>
        /// Description is null for these rows. ExtraInfo packs the site name and its numeric SiteID
        /// as "Site=...;|;SiteID=...".
        /// </summary>
        private async Task ProcessSiteDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.SiteDetails;
            if (apiResponse.SiteDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var siteDetails in apiResponse.SiteDetails)
                {
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = null,
                        ExtraInfo = "Site=" + siteDetails.Site +
                                    ";|;SiteID=" + siteDetails.SiteID,
                        Version = siteDetails.DetailVersion,
                        UpdateTime = siteDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbered-row scheme. ExtraInfo packs the jurisdiction id and name, and Description
        /// is null.
        /// </summary>
        private async Task ProcessTaxJurisdictionAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.TaxJurisdiction;
            if (apiResponse.TaxJurisdiction != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var taxJurisdiction in apiResponse.TaxJurisdiction)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = null,
                        ExtraInfo = "JurisdictionID=" + taxJurisdiction.JurisdictionID +
                                    ";|;JurisdictionName=" + taxJurisdiction.JurisdictionName,
                        Version = taxJurisdiction.DetailVersion,
                        UpdateTime = taxJurisdiction.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// ExtraInfo packs six time zone fields in a fixed order, ending with TimeZoneID.
        /// Description is null.
        /// </summary>
        private async Task ProcessTimeZoneDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.TimeZoneDetails;
            if (apiResponse.TimeZoneDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var timezoneDetails in apiResponse.TimeZoneDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = null,
                        ExtraInfo = "DaylightSavingsInEffect=" + timezoneDetails.DaylightSavingsInEffect +
                                    ";|;DaylightSavingsLabel=" + timezoneDetails.DaylightSavingsLabel +
                                    ";|;DaylightSavingsOffset=" + timezoneDetails.DaylightSavingsOffset +
                                    ";|;StandardLabel=" + timezoneDetails.StandardLabel +
                                    ";|;StandardOffset=" + timezoneDetails.StandardOffset +
                                    ";|;TimeZoneID=" + timezoneDetails.TimeZoneID,
                        Version = timezoneDetails.DetailVersion,
                        UpdateTime = timezoneDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds one row per unit entry whose ExtraInfo has two halves joined by "||". Two units
        /// with suggested texts A and B, and alternates a1 and a2 for A and b1 for B, give
        /// "SuggestedTexts=A;|;B||AlternateTexts=a1,a2;|;b1".
        /// </summary>
        private async Task ProcessUnitOfMeasurementDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.UnitOfMeasurementDetails;
            if (apiResponse.UnitOfMeasurementDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var unitOfMeasurementDetails in apiResponse.UnitOfMeasurementDetails)
                {
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = null,
                        ExtraInfo = string.Empty
                    };

                    // isFirstPass makes ";|;" appear only between items and never before the
                    // first. It is reset before the second loop.
                    bool isFirstPass = true;

                    // When the entry has no units, ExtraInfo stays string.Empty and neither key is
                    // written.
                    if (unitOfMeasurementDetails.UnitOfMeasurement != null && unitOfMeasurementDetails.UnitOfMeasurement.Length > 0)
                    {
                        eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + "SuggestedTexts=";

                        foreach (var unitOfMeasurement in unitOfMeasurementDetails.UnitOfMeasurement)
                        {
                            if (isFirstPass == true)
                                isFirstPass = false;
                            else
                                eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + ";|;";

                            eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + unitOfMeasurement.SuggestedText;
                        }

                        // "||" separates the suggested-text half from the alternate-text half and
                        // is distinct from the ";|;" item separator.
                        eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + "||";
                        isFirstPass = true;
                        eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + "AlternateTexts=";

                        foreach (var unitOfMeasurement in unitOfMeasurementDetails.UnitOfMeasurement)
                        {
                            if (isFirstPass == true)
                                isFirstPass = false;
                            else
                                eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + ";|;";

                            // Alternate texts are appended each followed by a comma, and TrimEnd
                            // then removes the trailing comma. A unit with no alternate texts adds
                            // nothing, so nothing is trimmed.
                            foreach (string alternateText in unitOfMeasurement.AlternateText)
                            {
                                eBayDetail.ExtraInfo = eBayDetail.ExtraInfo + alternateText + ",";
                            }

                            eBayDetail.ExtraInfo = eBayDetail.ExtraInfo.TrimEnd(',');
                        }
                    }

                    eBayDetail.Version = unitOfMeasurementDetails.DetailVersion;
                    eBayDetail.UpdateTime = unitOfMeasurementDetails.UpdateTime;
                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same numbered-row scheme. ExtraInfo packs the URL and its URLType, and Description is
        /// null.
        /// </summary>
        private async Task ProcessURLDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.URLDetails;
            if (apiResponse.URLDetails != null)
            {
                var saveTasks = new List<Task>();
                int detailID = 0;
                foreach (var uRLDetails in apiResponse.URLDetails)
                {
                    detailID++;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = detailID.ToString(),
                        Description = null,
                        ExtraInfo = "URL=" + uRLDetails.URL +
                                    ";|;URLType=" + uRLDetails.URLType,
                        Version = uRLDetails.DetailVersion,
                        UpdateTime = uRLDetails.UpdateTime
                    };

                    saveTasks.Add(db.SaveeBayDetailAsync(eBayDetail));
                }
                await Task.WhenAll(saveTasks).ConfigureAwait(false);
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// VariationDetails is a single object, not an array, so exactly one row with DetailId 1 is
        /// written and awaited directly. Pruning with a threshold of 1 then removes any
        /// higher-numbered rows of this type.
        /// </summary>
        private async Task ProcessVariationDetailsAsync(SiteCodeType eBaySiteId, GeteBayDetailsResponseType apiResponse)
        {
            var detailType = EbayDetailsDetailTypeEnum.VariationDetails;
            if (apiResponse.VariationDetails != null)
            {
                // detailID ends at 1 after the increment in the initializer. The bare braces below
                // only scope the locals.
                int detailID = 0;
                {
                    var variationDetails = apiResponse.VariationDetails;
                    var eBayDetail = new eBayDetail
                    {
                        SiteId = eBaySiteId.ToString(),
                        DetailType = detailType.ToString(),
                        DetailId = (++detailID).ToString(),
                        Description = null,
                        ExtraInfo = "MaxNamesPerVariationSpecificsSet=" + variationDetails.MaxNamesPerVariationSpecificsSet.ToString() +
                                    ";|;MaxValuesPerVariationSpecificsSetName=" + variationDetails.MaxValuesPerVariationSpecificsSetName.ToString() +
                                    ";|;MaxVariationsPerItem=" + variationDetails.MaxVariationsPerItem.ToString(),
                        Version = variationDetails.DetailVersion,
                        UpdateTime = variationDetails.UpdateTime
                    };

                    await db.SaveeBayDetailAsync(eBayDetail).ConfigureAwait(false);
                }
                await DeleteDetailsGreaterThanIdAsync(eBaySiteId, detailType, detailID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads every stored row of this site and detail type and deletes those whose DetailId,
        /// parsed as an integer, is greater than detailID. With detailID 0, every row of the type
        /// is removed. int.Parse throws FormatException for a DetailId that is not a plain integer,
        /// which ends the run through RunAsync's catch. A null result from the db skips the step.
        /// </summary>
        private async Task DeleteDetailsGreaterThanIdAsync(SiteCodeType eBaySiteId, EbayDetailsDetailTypeEnum detailType, int detailID)
        {
            var eBayDetails = await db.GetAlleBayDetailsByTypeAsync(eBaySiteId.ToString(), detailType.ToString()).ConfigureAwait(false);

            if (eBayDetails != null)
            {
                // Deletions are started together and awaited as a group, so the method returns
                // only after all of them finish.
                var deleteTasks = new List<Task>();
                foreach (var ebayDetail in eBayDetails)
                {
                    if (int.Parse(ebayDetail.DetailId) > detailID)
                    {
                        deleteTasks.Add(db.DeleteeBayDetailAsync(ebayDetail));
                    }
                }
                await Task.WhenAll(deleteTasks).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Both checks always run, so when both fields are blank userError ends up holding the
        /// eBayUserId message because it is assigned last. Any error makes the method throw.
        /// RunAsync's catch then stores a codingError from HandleException as well, and the message
        /// is completed with both.
        /// </summary>
        private void ValidateRequest()
        {
            if (String.IsNullOrWhiteSpace(queueMessage.Site))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);
            }

            if (String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }

            // userError is tested instead of local flags, so any userError already set on entry
            // also causes the throw.
            if (userError != null)
                throw new Exception(localizer["Validation failed"]);
        }
    }
}
