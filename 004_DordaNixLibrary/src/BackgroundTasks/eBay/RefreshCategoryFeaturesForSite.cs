using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using DordaNix.Library.eBayApi;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.Api;
using DordaNix.Library.BackgroundTasks;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using Library.Models.Ebay.XML;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Queue-driven background job built on BaseFunction. It declares no fields of its own, so db,
    /// localizer, queueMessage, userError, codingError, authToken, apiCredentials and _log all come
    /// from the base class. Because these are instance fields, an instance carries the state of the
    /// message it is running, and ValidateRequest reads and writes the same fields the typed
    /// RunAsync uses.
    /// </summary>
    public class RefreshCategoryFeaturesForSite : BaseFunction
    {
        /// <summary>
        /// Passes every dependency unchanged to BaseFunction and then creates a logger for this
        /// class; the work itself starts in RunAsync.
        /// </summary>
        public RefreshCategoryFeaturesForSite(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            // The logger is typed to this class, so its entries carry this category name. Every
            // later use goes through _log?., so the job still runs if GetLogger yields null.
            _log = GetLogger<RefreshCategoryFeaturesForSite>();
        }

        /// <summary>
        /// Entry point for a raw queue payload. The text is logged before parsing, so the original
        /// payload appears in the log whatever the deserializer makes of it.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            // Newtonsoft maps the JSON onto QueueMessage by property name. A payload that is the
            // JSON literal null gives a null qm, which is passed on unchanged to the typed
            // overload.
            QueueMessage? qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            // ConfigureAwait(false) lets the continuation run without returning to a captured
            // synchronization context. The overload below does all the validation, API work and
            // status reporting.
            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// Typed entry point, also callable directly with a message that is already built. Control
        /// runs in this order: Init, ValidateRequest, site parse, account and environment
        /// resolution, token creation, version check, and only then the full refresh. Each failure
        /// path either sets userError or lets an exception reach the catch. No statement returns
        /// early, so every path ends in the finally block.
        /// </summary>
        public async Task RunAsync(QueueMessage qm)
        {
            // The outer try exists only for its finally, so the completion status is still written
            // even when HandleException or the logging inside the catch throws.
            try
            {
                // Any exception from Init, validation, the API calls or the database saves lands
                // in the catch below and becomes codingError instead of leaving this method.
                try
                {
                    // Init receives the deserialized message. The code after it reads the
                    // inherited queueMessage field rather than qm, so Init must have set that
                    // field for any work to happen.
                    await Init(qm).ConfigureAwait(false);

                    // When queueMessage is still null after Init, the whole job is skipped and
                    // only the finally block runs.
                    if (queueMessage != null)
                    {
                        // Throws when Site or eBayUserId is blank, after recording userError, so
                        // nothing below runs with a blank site or user id.
                        ValidateRequest();

                        SiteCodeType siteId;
                        // This Enum.TryParse overload matches the Site string against SiteCodeType
                        // member names case-sensitively. Example: a Site spelled exactly like a
                        // member name parses, but the same name in different letter case takes the
                        // error branch.
                        if (!Enum.TryParse(queueMessage.Site, out siteId))
                        {
                            // Only userError is set here and nothing is thrown, so the finally
                            // block reports the message completed with this user error and with
                            // codingError left as it was.
                            userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not a valid site"]);
                        }
                        else
                        {
                            // Customer id, user id and environment are captured before the Unknown
                            // branch below can overwrite them on queueMessage. The compatibility
                            // refresh message queued at the end is built from these original
                            // values, not the rewritten ones.
                            var customerId = queueMessage.CustomerId;
                            var eBayUserId = queueMessage.eBayUserId;
                            // The environment is worked out from the original customer id. It
                            // decides whether the substitute account is needed and also which
                            // environment the follow-up compatibility message names.
                            var customerEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                            // apiEnvironment starts equal to the customer's environment and
                            // changes only in the Unknown branch. It is the value used to build
                            // the API manager.
                            var apiEnvironment = customerEnvironment;

                            // For any known environment, the message keeps its own customer and
                            // eBay user id, and that pair identifies the seller account looked up
                            // below.
                            if (customerEnvironment == RunTimeEnvironmentEnum.Unknown)
                            {
                                // As in the sibling site jobs, only a customer with no known environment
                                // gets the substitute system account.
                                var userIds = (await DetermineUserIdToUseForeBaySpecificApiCall(null)
                                    .ConfigureAwait(false));
                                // The returned tuple is read as the customer id in Item1 and the
                                // eBay user id in Item2.
                                var apiCustomerId = userIds.Item1;
                                var apiUserId = userIds.Item2;
                                // The API environment follows the resolved account, so the call
                                // goes to the system account's endpoint.
                                apiEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(apiCustomerId);

                                // Writing the resolved ids back onto queueMessage makes every
                                // later step use the substitute account rather than the
                                // requester's: the account lookup, both API calls and the
                                // completion record.
                                queueMessage.CustomerId = apiCustomerId;
                                queueMessage.eBayUserId = apiUserId;
                                // The environment is stored on the message as the enum member's
                                // name via string interpolation, the same text form that
                                // customerEnvironment.ToString() gives the follow-up message.
                                queueMessage.RunTimeEnvironment = $"{apiEnvironment}";
                            }
                            // The log line uses the parsed siteId, so it shows the enum member
                            // rather than the raw Site string.
                            _log?.LogInformation("Started RefreshCategoryFeaturesForSite: {siteCode}", siteId);

                            // The lookup uses queueMessage's ids, which after the Unknown branch
                            // belong to the substitute account. A null result means no seller
                            // account matches that customer and user pair.
                            var sellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                            if (sellerAccount == null)
                            {
                                // As with an invalid site, this only records a user error. No API
                                // call is made and the finally block completes the message.
                                userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                            }
                            else
                            {
                                // Called before either API call, both of which are passed the
                                // inherited authToken field below.
                                await CreateAuthTokenFromAccount(sellerAccount).ConfigureAwait(false);
                                // The manager is built for apiEnvironment, not
                                // customerEnvironment. This matters when the Unknown branch resolved
                                // the account to a different environment.
                                var apiMgr = new eBayAPIManagerType(apiEnvironment, apiCredentials);

                                // Progress goes to standard output here, in addition to the
                                // structured log lines.
                                await Console.Out.WriteLineAsync("Getting category features version from eBay...").ConfigureAwait(false);

                                // A version-only request comes first so the full feature download
                                // below can be skipped when the stored version is current. The
                                // result is a TradingApiResponse whose Response is read as
                                // GetCategoryFeaturesResponseType once ProcessApiResponse accepts
                                // it.
                                TradingApiResponse result = await apiMgr.GetCategoryFeaturesVersionAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteId).ConfigureAwait(false);
                                // Nothing further happens unless ProcessApiResponse returns true.
                                // On false, the job falls through to the finally block without any
                                // of the saves below.
                                if (await ProcessApiResponse(result).ConfigureAwait(false))
                                {
                                    // Let's check to see if we even need to update the category features.
                                    var response = (GetCategoryFeaturesResponseType)result.Response;
                                    // Only CategoryVersion is read from this first response. It is
                                    // kept in latestVersion and written to the site property at
                                    // the end of a successful refresh.
                                    var latestVersion = response.CategoryVersion;

                                    // The site property is fetched by the raw queueMessage.Site
                                    // string. When the lookup returns null, the comparison below
                                    // cannot match, so the full refresh runs.
                                    var siteProperty = await db.GeteBaySitePropertyForSiteAsync(queueMessage.Site).ConfigureAwait(false);
                                    // Example: stored version 120 and latest 120 skip the refresh,
                                    // while stored 119 and latest 120, or no stored row, run it.
                                    // The version is written only after all feature and duration
                                    // saves have finished, so a run that throws partway leaves the
                                    // old version and the next run refreshes again.
                                    if (siteProperty != null && siteProperty.LatestCategoryFeaturesVersion == latestVersion)
                                    {
                                        // No change in version of category features. Don't need to update category features.
                                        // Clear out the error messages
                                        queueMessage.Errors.Clear();
                                    }
                                    else
                                    {

                                        // Second call with the same account, token and site, now
                                        // for the full category features. The variable result is
                                        // reused, so from here on it holds this response rather
                                        // than the version response.
                                        result = await apiMgr.GetCategoryFeaturesAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteId).ConfigureAwait(false);
                                        // A rejected full response ends the job like a rejected
                                        // version response: nothing is saved and the stored
                                        // version is unchanged, so a later message for this site
                                        // runs the refresh again.
                                        if (await ProcessApiResponse(result).ConfigureAwait(false))
                                        {
                                            // The full response supplies the three parts used
                                            // below: Category, SiteDefaults and
                                            // FeatureDefinitions.
                                            var geCategoryFeaturesResponse = (GetCategoryFeaturesResponseType)result.Response;
                                            // One task list collects database operations so they
                                            // run concurrently. It is awaited with Task.WhenAll
                                            // and cleared between phases.
                                            var tasks = new List<Task>();

                                            // Process feature category for each category
                                            if (geCategoryFeaturesResponse.Category != null)
                                            {
                                                // item is declared outside the loop so the same
                                                // variable can be reused for the site-defaults row
                                                // after it.
                                                eBayCategoryFeature? item = null;
                                                foreach (CategoryFeatureType category in geCategoryFeaturesResponse.Category)
                                                {
                                                    // Each category gets a fresh entity. Properties that
                                                    // UpdateCategoryFeatureData sets only conditionally,
                                                    // such as the shipping-cost amounts and
                                                    // PaymentMethod, therefore keep the entity's
                                                    // defaults rather than values from a previous
                                                    // category.
                                                    item = new eBayCategoryFeature();
                                                    UpdateCategoryFeatureData(queueMessage.Site, item, category);
                                                    // The save is started but not awaited here, so all
                                                    // category saves overlap. Example: 3 categories
                                                    // queue 3 saves, the defaults row makes 4, and all 4
                                                    // are awaited together below.
                                                    tasks.Add(db.SaveeBayCategoryFeature(item));
                                                }

                                                // Process site default feature category as well. 
                                                item = new eBayCategoryFeature();
                                                // The SiteDefaults overload writes CategoryId "0"
                                                // for this row. It is saved only inside this block,
                                                // that is, only when the response has a Category
                                                // array.
                                                UpdateCategoryFeatureData(queueMessage.Site, item, geCategoryFeaturesResponse.SiteDefaults);
                                                tasks.Add(db.SaveeBayCategoryFeature(item));
                                                // If any save fails, Task.WhenAll throws after all
                                                // of them finish. The remaining steps are then
                                                // skipped and the exception reaches the catch.
                                                await Task.WhenAll(tasks).ConfigureAwait(false);
                                            }

                                            // Process feature defintions
                                            if (geCategoryFeaturesResponse.FeatureDefinitions != null)
                                            {
                                                // The list still holds the completed category saves.
                                                // Clearing it means the next WhenAll waits only on
                                                // the delete tasks.
                                                tasks.Clear();
                                                // Wipe out existing listing duration records before adding new ones.
                                                var listingDurations = geCategoryFeaturesResponse.FeatureDefinitions.ListingDurations;
                                                // Listing durations arrive grouped into sets, each
                                                // with a durationSetID and a list of Duration
                                                // strings. This first pass only removes the rows
                                                // already stored for each set id named in the
                                                // response.
                                                foreach (ListingDurationDefinitionType ldf in listingDurations.ListingDuration)
                                                {
                                                    // The lookups are awaited one set at a time, while
                                                    // the deletes they return are only queued. The site
                                                    // is passed as siteId.ToString(), the parsed enum's
                                                    // name, not the raw queueMessage.Site.
                                                    var existingRecords = await db.GetAlleBayListingDurationsByDurationSetIdAsync(siteId.ToString(), ldf.durationSetID.ToString());
                                                    foreach (var item in existingRecords)
                                                    {
                                                        // Each existing row becomes its own delete task.
                                                        tasks.Add(db.DeleteeBayListingDurationAsync(item));
                                                    }
                                                }
                                                // Every delete is awaited before the first save is
                                                // queued, so the old rows are gone before any new
                                                // ones are written.
                                                await Task.WhenAll(tasks).ConfigureAwait(false);
                                                tasks.Clear();

                                                // Save new ones.
                                                foreach (ListingDurationDefinitionType ldf in listingDurations.ListingDuration)
                                                {
                                                    // Each Duration string becomes its own row. Example:
                                                    // a set with durationSetID 4 and durations "A" and
                                                    // "B" gives two eBayListingDuration rows for this
                                                    // site, both with DurationSetId 4.
                                                    foreach (string duration in ldf.Duration)
                                                    {
                                                        var ld = new eBayListingDuration()
                                                        {
                                                            SiteId = siteId.ToString(),
                                                            DurationSetId = ldf.durationSetID,
                                                            Duration = duration
                                                        };
                                                        tasks.Add(db.SaveeBayListingDurationAsync(ld));
                                                    }
                                                }
                                                // Only after this wait are the errors cleared and
                                                // the new version recorded.
                                                await Task.WhenAll(tasks).ConfigureAwait(false);
                                            }

                                            // Clear out errors messages
                                            queueMessage.Errors.Clear();

                                            // update site properties for this site
                                            if (siteProperty == null)
                                            {
                                                // No row was found for this site, so a new one is
                                                // created. SaveeBaySiteProperty below receives it
                                                // the same way as a fetched row.
                                                siteProperty = new eBaySiteProperty();
                                            }

                                            // SiteId is set on every run: a new row gets it, and a
                                            // fetched row keeps the value it was looked up by.
                                            siteProperty.SiteId = queueMessage.Site;
                                            // Storing the version from the first response
                                            // completes the refresh. The next message for this
                                            // site compares against it and skips the download
                                            // while eBay reports the same version.
                                            siteProperty.LatestCategoryFeaturesVersion = latestVersion;
                                            // Records the UTC time of this refresh.
                                            siteProperty.LastUpdatedOn = DateTime.UtcNow;
                                            // This save is awaited before the compatibility
                                            // lookup, so the new version is already stored if
                                            // queuing the follow-up message fails.
                                            await db.SaveeBaySiteProperty(siteProperty).ConfigureAwait(false);
                                            // The site's compatible vehicle types decide whether a
                                            // compatibility refresh is queued. Only whether the
                                            // list is null and its count are used.
                                            var compatibilityVersion = await db.GetAllCompatibleVehicleTypesAsync(queueMessage.Site).ConfigureAwait(false);
                                            // Example: a null or empty list queues nothing, and a
                                            // list with one or more entries queues exactly one
                                            // message. This check runs only after a full refresh,
                                            // never when the version was unchanged.
                                            if (compatibilityVersion != null && compatibilityVersion.Count > 0)
                                            {
                                                // The follow-up message uses the customer, user and
                                                // environment captured before the Unknown branch, so it
                                                // targets the original requester. It is flagged as
                                                // not user-initiated and carries the setup flags
                                                // through.
                                                var refreshCompatibilitiesEvent = new QueueMessage(customerId, customerEnvironment.ToString(), MessageTypeEnum.RefreshCompatibilitiesForSite)
                                                {
                                                    Site = queueMessage.Site,
                                                    eBayUserId = eBayUserId,
                                                    IsInInitialSetup = queueMessage.IsInInitialSetup,
                                                    IsNewAccount = queueMessage.IsNewAccount,
                                                    IsUserInitiated = false
                                                };
                                                // SaveAndSendMessage receives the new message, and
                                                // this job does not wait for the compatibility
                                                // refresh itself.
                                                await db.SaveAndSendMessage(refreshCompatibilitiesEvent).ConfigureAwait(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HandleException receives the message and the exception, and its return value
                    // becomes codingError, which the finally block passes on. The exception thrown
                    // by ValidateRequest also ends up here.
                    codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
                    // The exception and its stack trace are logged as two separate error entries.
                    _log?.LogError("Exception: {ex}", ex);
                    _log?.LogError("Stack trace: {ex.StackTrace}", ex.StackTrace);
                }
            }
            finally
            {
                // Runs on every path (success, user error, validation exception or coding error)
                // and hands both error fields to the database together with the message. Because
                // the Unknown branch may have rewritten queueMessage, in that case the status is
                // written with the substitute customer and user id.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copies one CategoryFeatureType from the response onto an eBayCategoryFeature entity,
        /// property by property. Three conventions apply. Optional value fields are taken only when
        /// their matching Specified flag is true, and are otherwise set to null. Some optional
        /// fields are stored as the value's ToString() text, or string.Empty when unspecified.
        /// Arrays are flattened into single delimited strings. Money amounts and PaymentMethod are
        /// written only when present; RunAsync always passes a new entity.
        /// </summary>
        private static void UpdateCategoryFeatureData(string site, eBayCategoryFeature featureInDb, CategoryFeatureType categoryFeature)
        {
            // The site is the raw Site string from the message, while CategoryId comes from the
            // response.
            featureInDb.SiteId = site;
            featureInDb.CategoryId = categoryFeature.CategoryID;
            // String convention: a specified value is stored as its ToString() text, and an
            // unspecified one as string.Empty, so an empty string in this column means the
            // response did not specify the value.
            featureInDb.AdFormatEnabled = (categoryFeature.AdFormatEnabledSpecified ? categoryFeature.AdFormatEnabled.ToString() : string.Empty);
            featureInDb.AttributeConversionEnabled = (categoryFeature.AttributeConversionEnabledSpecified ? categoryFeature.AttributeConversionEnabled.ToString() : string.Empty);
            // Nullable convention: the value is copied when its Specified flag is true, and null
            // is stored otherwise. The flag is needed because an unset value-type field still
            // holds its default, so an omitted setting would otherwise look like an explicit one.
            featureInDb.BestOfferAutoAcceptEnabled = (categoryFeature.BestOfferAutoAcceptEnabledSpecified ? categoryFeature.BestOfferAutoAcceptEnabled : null);
            featureInDb.BestOfferAutoDeclineEnabled = (categoryFeature.BestOfferAutoDeclineEnabledSpecified ? categoryFeature.BestOfferAutoDeclineEnabled : null);
            featureInDb.BestOfferCounterEnabled = (categoryFeature.BestOfferCounterEnabledSpecified ? categoryFeature.BestOfferCounterEnabled : null);
            featureInDb.BestOfferEnabled = (categoryFeature.BestOfferEnabledSpecified ? categoryFeature.BestOfferEnabled : null);
            featureInDb.BuyerGuaranteeEnabled = (categoryFeature.BuyerGuaranteeEnabledSpecified ? categoryFeature.BuyerGuaranteeEnabled : null);
            featureInDb.ClassifiedAdAutoAcceptEnabled = (categoryFeature.ClassifiedAdAutoAcceptEnabledSpecified ? categoryFeature.ClassifiedAdAutoAcceptEnabled : null);
            featureInDb.ClassifiedAdAutoDeclineEnabled = (categoryFeature.ClassifiedAdAutoDeclineEnabledSpecified ? categoryFeature.ClassifiedAdAutoDeclineEnabled : null);
            featureInDb.ClassifiedAdBestOfferEnabled = (categoryFeature.ClassifiedAdBestOfferEnabledSpecified ? categoryFeature.ClassifiedAdBestOfferEnabled.ToString() : string.Empty);
            featureInDb.ClassifiedAdCompanyNameEnabled = (categoryFeature.ClassifiedAdCompanyNameEnabledSpecified ? categoryFeature.ClassifiedAdCompanyNameEnabled : null);
            featureInDb.ClassifiedAdContactByAddressEnabled = (categoryFeature.ClassifiedAdContactByAddressEnabledSpecified ? categoryFeature.ClassifiedAdContactByAddressEnabled : null);
            featureInDb.ClassifiedAdContactByEmailEnabled = (categoryFeature.ClassifiedAdContactByEmailEnabledSpecified ? categoryFeature.ClassifiedAdContactByEmailEnabled : null);
            featureInDb.ClassifiedAdContactByPhoneEnabled = (categoryFeature.ClassifiedAdContactByPhoneEnabledSpecified ? categoryFeature.ClassifiedAdContactByPhoneEnabled : null);
            featureInDb.ClassifiedAdCounterOfferEnabled = (categoryFeature.ClassifiedAdCounterOfferEnabledSpecified ? categoryFeature.ClassifiedAdCounterOfferEnabled : null);
            featureInDb.ClassifiedAdPaymentMethodEnabled = (categoryFeature.ClassifiedAdPaymentMethodEnabledSpecified ? categoryFeature.ClassifiedAdPaymentMethodEnabled.ToString() : string.Empty);
            featureInDb.ClassifiedAdPayPerLeadEnabled = (categoryFeature.ClassifiedAdPayPerLeadEnabledSpecified ? categoryFeature.ClassifiedAdPayPerLeadEnabled : null);
            featureInDb.ClassifiedAdPhoneCount = (categoryFeature.ClassifiedAdPhoneCountSpecified ? categoryFeature.ClassifiedAdPhoneCount : null);
            featureInDb.ClassifiedAdShippingMethodEnabled = (categoryFeature.ClassifiedAdShippingMethodEnabledSpecified ? categoryFeature.ClassifiedAdShippingMethodEnabled : null);
            featureInDb.ClassifiedAdStreetCount = (categoryFeature.ClassifiedAdStreetCountSpecified ? categoryFeature.ClassifiedAdStreetCount : null);
            featureInDb.CombinedFixedPriceTreatmentEnabled = (categoryFeature.CombinedFixedPriceTreatmentEnabledSpecified ? categoryFeature.CombinedFixedPriceTreatmentEnabled : null);
            // Copied directly with no Specified check, so the response value is stored as it is.
            featureInDb.CompatibleVehicleType = (categoryFeature.CompatibleVehicleType);
            featureInDb.ConditionEnabled = (categoryFeature.ConditionEnabledSpecified ? categoryFeature.ConditionEnabled.ToString() : string.Empty);
            // Condition values are flattened into one string: "ConditionHelpURL=" plus the help
            // URL, then "||", then "IDsAndNames=", then for each condition with an ID its ID, a
            // comma, its display name and ";|;". Example: conditions 7/"Good" and 9/"Fair" give
            // "ConditionHelpURL=<url>||IDsAndNames=7,Good;|;9,Fair;|;", with a trailing ";|;".
            if (categoryFeature.ConditionValues != null)
            {
                var sb = new StringBuilder();
                sb.Append("ConditionHelpURL=" + categoryFeature.ConditionValues.ConditionHelpURL);
                sb.Append("||");
                sb.Append("IDsAndNames=");
                // If the Condition array is absent, the help-URL text built above is dropped and
                // the column is set to string.Empty instead.
                if (categoryFeature.ConditionValues.Condition != null)
                {
                    foreach (ConditionType condition in categoryFeature.ConditionValues.Condition)
                    {
                        // Conditions without a specified ID are skipped entirely, display name
                        // included. If no condition has an ID, the string ends right after
                        // "IDsAndNames=".
                        if (condition.IDSpecified)
                        {
                            sb.Append(condition.ID);
                            sb.Append(',');
                            sb.Append(condition.DisplayName);
                            sb.Append(";|;");
                        }
                    }
                    featureInDb.ConditionValues = sb.ToString();
                }
                else
                {
                    featureInDb.ConditionValues = string.Empty;
                }
            }
            else
            {
                featureInDb.ConditionValues = string.Empty;
            }
            featureInDb.CrossBorderTradeAustraliaEnabled = (categoryFeature.CrossBorderTradeAustraliaEnabledSpecified ? categoryFeature.CrossBorderTradeAustraliaEnabled : null);
            featureInDb.CrossBorderTradeGBEnabled = (categoryFeature.CrossBorderTradeGBEnabledSpecified ? categoryFeature.CrossBorderTradeGBEnabled : null);
            featureInDb.CrossBorderTradeNorthAmericaEnabled = (categoryFeature.CrossBorderTradeNorthAmericaEnabledSpecified ? categoryFeature.CrossBorderTradeNorthAmericaEnabled : null);
            featureInDb.DepositSupported = (categoryFeature.DepositSupportedSpecified ? categoryFeature.DepositSupported : null);
            featureInDb.DutchBINEnabled = (categoryFeature.DutchBINEnabledSpecified ? categoryFeature.DutchBINEnabled : null);
            featureInDb.eBayMotorsProAdFormatEnabled = (categoryFeature.eBayMotorsProAdFormatEnabledSpecified ? categoryFeature.eBayMotorsProAdFormatEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProAutoAcceptEnabled = (categoryFeature.eBayMotorsProAutoAcceptEnabledSpecified ? categoryFeature.eBayMotorsProAutoAcceptEnabled : null);
            featureInDb.eBayMotorsProAutoDeclineEnabled = (categoryFeature.eBayMotorsProAutoDeclineEnabledSpecified ? categoryFeature.eBayMotorsProAutoDeclineEnabled : null);
            featureInDb.eBayMotorsProBestOfferEnabled = (categoryFeature.eBayMotorsProBestOfferEnabledSpecified ? categoryFeature.eBayMotorsProBestOfferEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProCompanyNameEnabled = (categoryFeature.eBayMotorsProCompanyNameEnabledSpecified ? categoryFeature.eBayMotorsProCompanyNameEnabled : null);
            featureInDb.eBayMotorsProContactByAddressEnabled = (categoryFeature.eBayMotorsProContactByAddressEnabledSpecified ? categoryFeature.eBayMotorsProContactByAddressEnabled : null);
            featureInDb.eBayMotorsProContactByEmailEnabled = (categoryFeature.eBayMotorsProContactByEmailEnabledSpecified ? categoryFeature.eBayMotorsProContactByEmailEnabled : null);
            featureInDb.eBayMotorsProContactByPhoneEnabled = (categoryFeature.eBayMotorsProContactByPhoneEnabledSpecified ? categoryFeature.eBayMotorsProContactByPhoneEnabled : null);
            featureInDb.eBayMotorsProCounterOfferEnabled = (categoryFeature.eBayMotorsProCounterOfferEnabledSpecified ? categoryFeature.eBayMotorsProCounterOfferEnabled : null);
            featureInDb.eBayMotorsProPaymentMethodCheckOutEnabled = (categoryFeature.eBayMotorsProPaymentMethodCheckOutEnabledSpecified ? categoryFeature.eBayMotorsProPaymentMethodCheckOutEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProPhoneCount = (categoryFeature.eBayMotorsProPhoneCountSpecified ? categoryFeature.eBayMotorsProPhoneCount : null);
            featureInDb.eBayMotorsProSellerContactDetailsEnabled = (categoryFeature.eBayMotorsProSellerContactDetailsEnabledSpecified ? categoryFeature.eBayMotorsProSellerContactDetailsEnabled : null);
            featureInDb.eBayMotorsProShippingMethodEnabled = (categoryFeature.eBayMotorsProShippingMethodEnabledSpecified ? categoryFeature.eBayMotorsProShippingMethodEnabled : null);
            featureInDb.eBayMotorsProStreetCount = (categoryFeature.eBayMotorsProStreetCountSpecified ? categoryFeature.eBayMotorsProStreetCount : null);
            featureInDb.ExpressConditionRequired = (categoryFeature.ExpressConditionRequiredSpecified ? categoryFeature.ExpressConditionRequired : null);
            featureInDb.ExpressEnabled = (categoryFeature.ExpressEnabledSpecified ? categoryFeature.ExpressEnabled : null);
            featureInDb.ExpressPicturesRequired = (categoryFeature.ExpressPicturesRequiredSpecified ? categoryFeature.ExpressPicturesRequired : null);
            featureInDb.FreeGalleryPlusEnabled = (categoryFeature.FreeGalleryPlusEnabledSpecified ? categoryFeature.FreeGalleryPlusEnabled : null);
            featureInDb.FreePicturePackEnabled = (categoryFeature.FreePicturePackEnabledSpecified ? categoryFeature.FreePicturePackEnabled : null);
            // Gallery durations are joined with a comma after every entry, so ["A","B"] becomes
            // "A,B,". An empty array gives "", and so does an absent one.
            if (categoryFeature.GalleryFeaturedDurations != null)
            {
                var sb = new StringBuilder();
                foreach (string gfd in categoryFeature.GalleryFeaturedDurations)
                {
                    sb.Append(gfd);
                    sb.Append(',');
                }
                featureInDb.GalleryFeaturedDurations = sb.ToString();
            }
            else
            {
                featureInDb.GalleryFeaturedDurations = string.Empty;
            }
            featureInDb.GlobalShippingEnabled = (categoryFeature.GlobalShippingEnabledSpecified ? categoryFeature.GlobalShippingEnabled : null);
            // The three group shipping-cost caps are copied only when the response has the amount
            // object. Its value is cast to decimal and its currency is stored as
            // currencyID.ToString(). When the object is absent, neither the amount nor the
            // currency property is assigned.
            if (categoryFeature.Group1MaxFlatShippingCost != null)
            {
                featureInDb.Group1MaxFlatShippingCost = (decimal)categoryFeature.Group1MaxFlatShippingCost.Value;
                featureInDb.Group1MaxFlatShippingCostCurrency = categoryFeature.Group1MaxFlatShippingCost.currencyID.ToString();
            }
            if (categoryFeature.Group2MaxFlatShippingCost != null)
            {
                featureInDb.Group2MaxFlatShippingCost = (decimal)categoryFeature.Group2MaxFlatShippingCost.Value;
                featureInDb.Group2MaxFlatShippingCostCurrency = categoryFeature.Group2MaxFlatShippingCost.currencyID.ToString();
            }
            if (categoryFeature.Group3MaxFlatShippingCost != null)
            {
                featureInDb.Group3MaxFlatShippingCost = (decimal)categoryFeature.Group3MaxFlatShippingCost.Value;
                featureInDb.Group3MaxFlatShippingCostCurrency = categoryFeature.Group3MaxFlatShippingCost.currencyID.ToString();
            }
            featureInDb.HandlingTimeEnabled = (categoryFeature.HandlingTimeEnabledSpecified ? categoryFeature.HandlingTimeEnabled : null);
            featureInDb.HomePageFeaturedEnabled = (categoryFeature.HomePageFeaturedEnabledSpecified ? categoryFeature.HomePageFeaturedEnabled : null);
            // Unlike most of the string columns, this one and ItemCompatibilityEnabled hold null
            // rather than string.Empty when the value is unspecified.
            featureInDb.INEscrowWorkflowTimeline = (categoryFeature.INEscrowWorkflowTimelineSpecified ? categoryFeature.INEscrowWorkflowTimeline.ToString() : null);
            featureInDb.ItemCompatibilityEnabled = (categoryFeature.ItemCompatibilityEnabledSpecified ? categoryFeature.ItemCompatibilityEnabled.ToString() : null);
            featureInDb.ItemSpecificsEnabled = (categoryFeature.ItemSpecificsEnabledSpecified ? categoryFeature.ItemSpecificsEnabled.ToString() : string.Empty);
            // Each listing-duration reference whose type is specified adds
            // "Type=<type>,Value=<value>||". References without a type are skipped. Example: types
            // X and Y with values 3 and 5 give "Type=X,Value=3||Type=Y,Value=5||".
            if (categoryFeature.ListingDuration != null)
            {
                var sb = new StringBuilder();
                foreach (ListingDurationReferenceType ldr in categoryFeature.ListingDuration)
                {
                    if (ldr.typeSpecified)
                    {
                        sb.Append("Type=" + ldr.type.ToString());
                        sb.Append(',');
                        sb.Append("Value=" + ldr.Value.ToString());
                        sb.Append("||");
                    }
                }
                featureInDb.ListingDuration = sb.ToString();
            }
            else
            {
                featureInDb.ListingDuration = string.Empty;
            }
            featureInDb.LocalMarketAdFormatEnabled = (categoryFeature.LocalMarketAdFormatEnabledSpecified ? categoryFeature.LocalMarketAdFormatEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketAutoAcceptEnabled = (categoryFeature.LocalMarketAutoAcceptEnabledSpecified ? categoryFeature.LocalMarketAutoAcceptEnabled : null);
            featureInDb.LocalMarketAutoDeclineEnabled = (categoryFeature.LocalMarketAutoDeclineEnabledSpecified ? categoryFeature.LocalMarketAutoDeclineEnabled : null);
            featureInDb.LocalMarketBestOfferEnabled = (categoryFeature.LocalMarketBestOfferEnabledSpecified ? categoryFeature.LocalMarketBestOfferEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketCompanyNameEnabled = (categoryFeature.LocalMarketCompanyNameEnabledSpecified ? categoryFeature.LocalMarketCompanyNameEnabled : null);
            featureInDb.LocalMarketContactByAddressEnabled = (categoryFeature.LocalMarketContactByAddressEnabledSpecified ? categoryFeature.LocalMarketContactByAddressEnabled : null);
            featureInDb.LocalMarketContactByEmailEnabled = (categoryFeature.LocalMarketContactByEmailEnabledSpecified ? categoryFeature.LocalMarketContactByEmailEnabled : null);
            featureInDb.LocalMarketContactByPhoneEnabled = (categoryFeature.LocalMarketContactByPhoneEnabledSpecified ? categoryFeature.LocalMarketContactByPhoneEnabled : null);
            featureInDb.LocalMarketCounterOfferEnabled = (categoryFeature.LocalMarketCounterOfferEnabledSpecified ? categoryFeature.LocalMarketCounterOfferEnabled : null);
            featureInDb.LocalMarketNonSubscription = (categoryFeature.LocalMarketNonSubscriptionSpecified ? categoryFeature.LocalMarketNonSubscription : null);
            featureInDb.LocalMarketPaymentMethodCheckOutEnabled = (categoryFeature.LocalMarketPaymentMethodCheckOutEnabledSpecified ? categoryFeature.LocalMarketPaymentMethodCheckOutEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketPhoneCount = (categoryFeature.LocalMarketPhoneCountSpecified ? categoryFeature.LocalMarketPhoneCount : null);
            featureInDb.LocalMarketPremiumSubscription = (categoryFeature.LocalMarketPremiumSubscriptionSpecified ? categoryFeature.LocalMarketPremiumSubscription : null);
            featureInDb.LocalMarketRegularSubscription = (categoryFeature.LocalMarketRegularSubscriptionSpecified ? categoryFeature.LocalMarketRegularSubscription : null);
            featureInDb.LocalMarketSellerContactDetailsEnabled = (categoryFeature.LocalMarketSellerContactDetailsEnabledSpecified ? categoryFeature.LocalMarketSellerContactDetailsEnabled : null);
            featureInDb.LocalMarketShippingMethodEnabled = (categoryFeature.LocalMarketShippingMethodEnabledSpecified ? categoryFeature.LocalMarketShippingMethodEnabled : null);
            featureInDb.LocalMarketSpecialitySubscription = (categoryFeature.LocalMarketSpecialitySubscriptionSpecified ? categoryFeature.LocalMarketSpecialitySubscription : null);
            featureInDb.LocalMarketStreetCount = (categoryFeature.LocalMarketStreetCountSpecified ? categoryFeature.LocalMarketStreetCount : null);
            // Same handling as the group caps: the amount is cast to decimal and the currency name
            // is stored, and both happen only when the object is present.
            if (categoryFeature.MaxFlatShippingCost != null)
            {
                featureInDb.MaxFlatShippingCost = (decimal)categoryFeature.MaxFlatShippingCost.Value;
                featureInDb.MaxFlatShippingCostCurrency = categoryFeature.MaxFlatShippingCost.currencyID.ToString();
            }
            featureInDb.MaxGranularFitmentCount = (categoryFeature.MaxGranularFitmentCountSpecified ? categoryFeature.MaxGranularFitmentCount : null);
            featureInDb.MaxItemCompatibility = (categoryFeature.MaxItemCompatibilitySpecified ? categoryFeature.MaxItemCompatibility : null);
            // The reserve price goes through an explicit decimal cast, and the conditional yields
            // a nullable decimal that is null when the price is unspecified.
            featureInDb.MinimumReservePrice = (categoryFeature.MinimumReservePriceSpecified ? (decimal)categoryFeature.MinimumReservePrice : null);
            featureInDb.MinItemCompatibility = (categoryFeature.MinItemCompatibilitySpecified ? categoryFeature.MinItemCompatibility : null);
            featureInDb.NonSubscription = (categoryFeature.NonSubscriptionSpecified ? categoryFeature.NonSubscription.ToString() : string.Empty);
            featureInDb.PaisaPayFullEscrowEnabled = (categoryFeature.PaisaPayFullEscrowEnabledSpecified ? categoryFeature.PaisaPayFullEscrowEnabled : null);
            // Payment methods are joined with ";|;" between entries only, so [A, B] gives "A;|;B"
            // with no trailing separator, unlike the comma lists. An absent array leaves
            // PaymentMethod unassigned rather than emptied.
            if (categoryFeature.PaymentMethod != null)
            {
                var sb = new StringBuilder();
                foreach (BuyerPaymentMethodCodeType pm in categoryFeature.PaymentMethod)
                {
                    // The builder's length serves as the first-entry test. This works because an
                    // enum value's ToString() is never empty, so the builder is non-empty after
                    // the first append.
                    if (sb.Length > 0)
                    {
                        sb.Append(";|;");
                    }
                    sb.Append(pm.ToString());
                }
                featureInDb.PaymentMethod = sb.ToString();
            }
            featureInDb.PaymentOptionsGroup = (categoryFeature.PaymentOptionsGroupSpecified ? categoryFeature.PaymentOptionsGroup.ToString() : string.Empty);
            featureInDb.PaymentProfileCategoryGroup = (categoryFeature.PaymentProfileCategoryGroupSpecified ? categoryFeature.PaymentProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.PayPalBuyerProtectionEnabled = (categoryFeature.PayPalBuyerProtectionEnabledSpecified ? categoryFeature.PayPalBuyerProtectionEnabled : null);
            featureInDb.PayPalRequired = (categoryFeature.PayPalRequiredSpecified ? categoryFeature.PayPalRequired : null);
            featureInDb.PayPalRequiredForStoreOwner = (categoryFeature.PayPalRequiredForStoreOwnerSpecified ? categoryFeature.PayPalRequiredForStoreOwner : null);
            featureInDb.PremiumSubscription = (categoryFeature.PremiumSubscriptionSpecified ? categoryFeature.PremiumSubscription.ToString() : string.Empty);
            featureInDb.ProductCreationEnabled = (categoryFeature.ProductCreationEnabledSpecified ? categoryFeature.ProductCreationEnabled.ToString() : string.Empty);
            featureInDb.ProPackEnabled = (categoryFeature.ProPackEnabledSpecified ? categoryFeature.ProPackEnabled : null);
            featureInDb.ProPackPlusEnabled = (categoryFeature.ProPackPlusEnabledSpecified ? categoryFeature.ProPackPlusEnabled : null);
            featureInDb.RegularSubscription = (categoryFeature.RegularSubscriptionSpecified ? categoryFeature.RegularSubscription.ToString() : string.Empty);
            featureInDb.ReturnPolicyEnabled = (categoryFeature.ReturnPolicyEnabledSpecified ? categoryFeature.ReturnPolicyEnabled : null);
            featureInDb.ReturnPolicyProfileCategoryGroup = (categoryFeature.ReturnPolicyProfileCategoryGroupSpecified ? categoryFeature.ReturnPolicyProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.RevisePriceAllowed = (categoryFeature.RevisePriceAllowedSpecified ? categoryFeature.RevisePriceAllowed : null);
            featureInDb.ReviseQuantityAllowed = (categoryFeature.ReviseQuantityAllowedSpecified ? categoryFeature.ReviseQuantityAllowed : null);
            featureInDb.SafePaymentRequired = (categoryFeature.SafePaymentRequiredSpecified ? categoryFeature.SafePaymentRequired : null);
            featureInDb.SellerContactDetailsEnabled = (categoryFeature.SellerContactDetailsEnabledSpecified ? categoryFeature.SellerContactDetailsEnabled : null);
            featureInDb.ShippingProfileCategoryGroup = (categoryFeature.ShippingProfileCategoryGroupSpecified ? categoryFeature.ShippingProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.ShippingTermsRequired = (categoryFeature.ShippingTermsRequiredSpecified ? categoryFeature.ShippingTermsRequired : null);
            featureInDb.SkypeMeNonTransactionalEnabled = (categoryFeature.SkypeMeNonTransactionalEnabledSpecified ? categoryFeature.SkypeMeNonTransactionalEnabled : null);
            featureInDb.SkypeMeTransactionalEnabled = (categoryFeature.SkypeMeTransactionalEnabledSpecified ? categoryFeature.SkypeMeTransactionalEnabled : null);
            featureInDb.SpecialitySubscription = (categoryFeature.SpecialitySubscriptionSpecified ? categoryFeature.SpecialitySubscription.ToString() : string.Empty);
            featureInDb.StoreInventoryEnabled = (categoryFeature.StoreInventoryEnabledSpecified ? categoryFeature.StoreInventoryEnabled : null);
            // Same trailing-comma join as the gallery durations: ["A"] becomes "A,", and an absent
            // array gives "".
            if (categoryFeature.StoreOwnerExtendedListingDurations != null)
            {
                var sb = new StringBuilder();
                foreach (string pm in categoryFeature.StoreOwnerExtendedListingDurations)
                {
                    sb.Append(pm);
                    sb.Append(',');
                }
                featureInDb.StoreOwnerExtendedListingDurations = sb.ToString();
            }
            else
            {
                featureInDb.StoreOwnerExtendedListingDurations = string.Empty;
            }
            featureInDb.TransactionConfirmationRequestEnabled = (categoryFeature.TransactionConfirmationRequestEnabledSpecified ? categoryFeature.TransactionConfirmationRequestEnabled : null);
            featureInDb.UserConsentRequired = (categoryFeature.UserConsentRequiredSpecified ? categoryFeature.UserConsentRequired : null);
            featureInDb.ValueCategory = (categoryFeature.ValueCategorySpecified ? categoryFeature.ValueCategory : null);
            featureInDb.VariationsEnabled = (categoryFeature.VariationsEnabledSpecified ? categoryFeature.VariationsEnabled : null);
            featureInDb.VINSupported = (categoryFeature.VINSupportedSpecified ? categoryFeature.VINSupported : null);
            featureInDb.VRMSupported = (categoryFeature.VRMSupportedSpecified ? categoryFeature.VRMSupported : null);
            featureInDb.ValuePackEnabled = (categoryFeature.ValuePackEnabledSpecified ? categoryFeature.ValuePackEnabled : null);
            featureInDb.AdditionalCompatibilityEnabled = (categoryFeature.AdditionalCompatibilityEnabledSpecified ? categoryFeature.AdditionalCompatibilityEnabled : null);
            featureInDb.BrandMPNIdentifierEnabled = (categoryFeature.BrandMPNIdentifierEnabledSpecified ? categoryFeature.BrandMPNIdentifierEnabled : null);
            featureInDb.EANEnabled = (categoryFeature.EANEnabledSpecified ? categoryFeature.EANEnabled.ToString() : string.Empty);
            featureInDb.ISBNEnabled = (categoryFeature.ISBNEnabledSpecified ? categoryFeature.ISBNEnabled.ToString() : string.Empty);
            featureInDb.PickupDropOffEnabled = (categoryFeature.PickupDropOffEnabledSpecified ? categoryFeature.PickupDropOffEnabled : null);
            featureInDb.SellerProvidedTitleSupported = (categoryFeature.SellerProvidedTitleSupportedSpecified ? categoryFeature.SellerProvidedTitleSupported : null);
            featureInDb.StoreOwnerExtendedListingDurationsEnabled = (categoryFeature.StoreOwnerExtendedListingDurationsEnabledSpecified ? categoryFeature.StoreOwnerExtendedListingDurationsEnabled : null);
            featureInDb.UPCEnabled = (categoryFeature.UPCEnabledSpecified ? categoryFeature.UPCEnabled.ToString() : string.Empty);
        }

        /// <summary>
        /// Applies the same mapping as the CategoryFeatureType overload to the response's
        /// SiteDefaults block, which exposes the same properties used here. Any property added to
        /// or changed in one overload needs the identical line in the other, or the defaults row
        /// and the category rows will be filled differently.
        /// </summary>
        private static void UpdateCategoryFeatureData(string site, eBayCategoryFeature featureInDb, SiteDefaultsType categoryFeature)
        {
            featureInDb.SiteId = site;
            // Site defaults have no category of their own, so they are stored under the fixed
            // CategoryId "0".
            featureInDb.CategoryId = "0";
            featureInDb.AdFormatEnabled = (categoryFeature.AdFormatEnabledSpecified ? categoryFeature.AdFormatEnabled.ToString() : string.Empty);
            featureInDb.AttributeConversionEnabled = (categoryFeature.AttributeConversionEnabledSpecified ? categoryFeature.AttributeConversionEnabled.ToString() : string.Empty);
            featureInDb.BestOfferAutoAcceptEnabled = (categoryFeature.BestOfferAutoAcceptEnabledSpecified ? categoryFeature.BestOfferAutoAcceptEnabled : null);
            featureInDb.BestOfferAutoDeclineEnabled = (categoryFeature.BestOfferAutoDeclineEnabledSpecified ? categoryFeature.BestOfferAutoDeclineEnabled : null);
            featureInDb.BestOfferCounterEnabled = (categoryFeature.BestOfferCounterEnabledSpecified ? categoryFeature.BestOfferCounterEnabled : null);
            featureInDb.BestOfferEnabled = (categoryFeature.BestOfferEnabledSpecified ? categoryFeature.BestOfferEnabled : null);
            featureInDb.BuyerGuaranteeEnabled = (categoryFeature.BuyerGuaranteeEnabledSpecified ? categoryFeature.BuyerGuaranteeEnabled : null);
            featureInDb.ClassifiedAdAutoAcceptEnabled = (categoryFeature.ClassifiedAdAutoAcceptEnabledSpecified ? categoryFeature.ClassifiedAdAutoAcceptEnabled : null);
            featureInDb.ClassifiedAdAutoDeclineEnabled = (categoryFeature.ClassifiedAdAutoDeclineEnabledSpecified ? categoryFeature.ClassifiedAdAutoDeclineEnabled : null);
            featureInDb.ClassifiedAdBestOfferEnabled = (categoryFeature.ClassifiedAdBestOfferEnabledSpecified ? categoryFeature.ClassifiedAdBestOfferEnabled.ToString() : string.Empty);
            featureInDb.ClassifiedAdCompanyNameEnabled = (categoryFeature.ClassifiedAdCompanyNameEnabledSpecified ? categoryFeature.ClassifiedAdCompanyNameEnabled : null);
            featureInDb.ClassifiedAdContactByAddressEnabled = (categoryFeature.ClassifiedAdContactByAddressEnabledSpecified ? categoryFeature.ClassifiedAdContactByAddressEnabled : null);
            featureInDb.ClassifiedAdContactByEmailEnabled = (categoryFeature.ClassifiedAdContactByEmailEnabledSpecified ? categoryFeature.ClassifiedAdContactByEmailEnabled : null);
            featureInDb.ClassifiedAdContactByPhoneEnabled = (categoryFeature.ClassifiedAdContactByPhoneEnabledSpecified ? categoryFeature.ClassifiedAdContactByPhoneEnabled : null);
            featureInDb.ClassifiedAdCounterOfferEnabled = (categoryFeature.ClassifiedAdCounterOfferEnabledSpecified ? categoryFeature.ClassifiedAdCounterOfferEnabled : null);
            featureInDb.ClassifiedAdPaymentMethodEnabled = (categoryFeature.ClassifiedAdPaymentMethodEnabledSpecified ? categoryFeature.ClassifiedAdPaymentMethodEnabled.ToString() : string.Empty);
            featureInDb.ClassifiedAdPayPerLeadEnabled = (categoryFeature.ClassifiedAdPayPerLeadEnabledSpecified ? categoryFeature.ClassifiedAdPayPerLeadEnabled : null);
            featureInDb.ClassifiedAdPhoneCount = (categoryFeature.ClassifiedAdPhoneCountSpecified ? categoryFeature.ClassifiedAdPhoneCount : null);
            featureInDb.ClassifiedAdShippingMethodEnabled = (categoryFeature.ClassifiedAdShippingMethodEnabledSpecified ? categoryFeature.ClassifiedAdShippingMethodEnabled : null);
            featureInDb.ClassifiedAdStreetCount = (categoryFeature.ClassifiedAdStreetCountSpecified ? categoryFeature.ClassifiedAdStreetCount : null);
            featureInDb.CombinedFixedPriceTreatmentEnabled = (categoryFeature.CombinedFixedPriceTreatmentEnabledSpecified ? categoryFeature.CombinedFixedPriceTreatmentEnabled : null);
            featureInDb.CompatibleVehicleType = (categoryFeature.CompatibleVehicleType);
            featureInDb.ConditionEnabled = (categoryFeature.ConditionEnabledSpecified ? categoryFeature.ConditionEnabled.ToString() : string.Empty);
            // Same condition string format as in the category overload, for example
            // "ConditionHelpURL=<url>||IDsAndNames=7,Good;|;".
            if (categoryFeature.ConditionValues != null)
            {
                var sb = new StringBuilder();
                sb.Append("ConditionHelpURL=" + categoryFeature.ConditionValues.ConditionHelpURL);
                sb.Append("||");
                sb.Append("IDsAndNames=");
                if (categoryFeature.ConditionValues.Condition != null)
                {
                    foreach (ConditionType condition in categoryFeature.ConditionValues.Condition)
                    {
                        if (condition.IDSpecified)
                        {
                            sb.Append(condition.ID);
                            sb.Append(',');
                            sb.Append(condition.DisplayName);
                            sb.Append(";|;");
                        }
                    }
                    featureInDb.ConditionValues = sb.ToString();
                }
                else
                {
                    featureInDb.ConditionValues = string.Empty;
                }
            }
            else
            {
                featureInDb.ConditionValues = string.Empty;
            }
            featureInDb.CrossBorderTradeAustraliaEnabled = (categoryFeature.CrossBorderTradeAustraliaEnabledSpecified ? categoryFeature.CrossBorderTradeAustraliaEnabled : null);
            featureInDb.CrossBorderTradeGBEnabled = (categoryFeature.CrossBorderTradeGBEnabledSpecified ? categoryFeature.CrossBorderTradeGBEnabled : null);
            featureInDb.CrossBorderTradeNorthAmericaEnabled = (categoryFeature.CrossBorderTradeNorthAmericaEnabledSpecified ? categoryFeature.CrossBorderTradeNorthAmericaEnabled : null);
            featureInDb.DepositSupported = (categoryFeature.DepositSupportedSpecified ? categoryFeature.DepositSupported : null);
            featureInDb.DutchBINEnabled = (categoryFeature.DutchBINEnabledSpecified ? categoryFeature.DutchBINEnabled : null);
            featureInDb.eBayMotorsProAdFormatEnabled = (categoryFeature.eBayMotorsProAdFormatEnabledSpecified ? categoryFeature.eBayMotorsProAdFormatEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProAutoAcceptEnabled = (categoryFeature.eBayMotorsProAutoAcceptEnabledSpecified ? categoryFeature.eBayMotorsProAutoAcceptEnabled : null);
            featureInDb.eBayMotorsProAutoDeclineEnabled = (categoryFeature.eBayMotorsProAutoDeclineEnabledSpecified ? categoryFeature.eBayMotorsProAutoDeclineEnabled : null);
            featureInDb.eBayMotorsProBestOfferEnabled = (categoryFeature.eBayMotorsProBestOfferEnabledSpecified ? categoryFeature.eBayMotorsProBestOfferEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProCompanyNameEnabled = (categoryFeature.eBayMotorsProCompanyNameEnabledSpecified ? categoryFeature.eBayMotorsProCompanyNameEnabled : null);
            featureInDb.eBayMotorsProContactByAddressEnabled = (categoryFeature.eBayMotorsProContactByAddressEnabledSpecified ? categoryFeature.eBayMotorsProContactByAddressEnabled : null);
            featureInDb.eBayMotorsProContactByEmailEnabled = (categoryFeature.eBayMotorsProContactByEmailEnabledSpecified ? categoryFeature.eBayMotorsProContactByEmailEnabled : null);
            featureInDb.eBayMotorsProContactByPhoneEnabled = (categoryFeature.eBayMotorsProContactByPhoneEnabledSpecified ? categoryFeature.eBayMotorsProContactByPhoneEnabled : null);
            featureInDb.eBayMotorsProCounterOfferEnabled = (categoryFeature.eBayMotorsProCounterOfferEnabledSpecified ? categoryFeature.eBayMotorsProCounterOfferEnabled : null);
            featureInDb.eBayMotorsProPaymentMethodCheckOutEnabled = (categoryFeature.eBayMotorsProPaymentMethodCheckOutEnabledSpecified ? categoryFeature.eBayMotorsProPaymentMethodCheckOutEnabled.ToString() : string.Empty);
            featureInDb.eBayMotorsProPhoneCount = (categoryFeature.eBayMotorsProPhoneCountSpecified ? categoryFeature.eBayMotorsProPhoneCount : null);
            featureInDb.eBayMotorsProSellerContactDetailsEnabled = (categoryFeature.eBayMotorsProSellerContactDetailsEnabledSpecified ? categoryFeature.eBayMotorsProSellerContactDetailsEnabled : null);
            featureInDb.eBayMotorsProShippingMethodEnabled = (categoryFeature.eBayMotorsProShippingMethodEnabledSpecified ? categoryFeature.eBayMotorsProShippingMethodEnabled : null);
            featureInDb.eBayMotorsProStreetCount = (categoryFeature.eBayMotorsProStreetCountSpecified ? categoryFeature.eBayMotorsProStreetCount : null);
            featureInDb.ExpressConditionRequired = (categoryFeature.ExpressConditionRequiredSpecified ? categoryFeature.ExpressConditionRequired : null);
            featureInDb.ExpressEnabled = (categoryFeature.ExpressEnabledSpecified ? categoryFeature.ExpressEnabled : null);
            featureInDb.ExpressPicturesRequired = (categoryFeature.ExpressPicturesRequiredSpecified ? categoryFeature.ExpressPicturesRequired : null);
            featureInDb.FreeGalleryPlusEnabled = (categoryFeature.FreeGalleryPlusEnabledSpecified ? categoryFeature.FreeGalleryPlusEnabled : null);
            featureInDb.FreePicturePackEnabled = (categoryFeature.FreePicturePackEnabledSpecified ? categoryFeature.FreePicturePackEnabled : null);
            // Same trailing-comma join as in the category overload: ["A","B"] becomes "A,B,".
            if (categoryFeature.GalleryFeaturedDurations != null)
            {
                var sb = new StringBuilder();
                foreach (string gfd in categoryFeature.GalleryFeaturedDurations)
                {
                    sb.Append(gfd);
                    sb.Append(',');
                }
                featureInDb.GalleryFeaturedDurations = sb.ToString();
            }
            else
            {
                featureInDb.GalleryFeaturedDurations = string.Empty;
            }
            featureInDb.GlobalShippingEnabled = (categoryFeature.GlobalShippingEnabledSpecified ? categoryFeature.GlobalShippingEnabled : null);
            if (categoryFeature.Group1MaxFlatShippingCost != null)
            {
                featureInDb.Group1MaxFlatShippingCost = (decimal)categoryFeature.Group1MaxFlatShippingCost.Value;
                featureInDb.Group1MaxFlatShippingCostCurrency = categoryFeature.Group1MaxFlatShippingCost.currencyID.ToString();
            }
            if (categoryFeature.Group2MaxFlatShippingCost != null)
            {
                featureInDb.Group2MaxFlatShippingCost = (decimal)categoryFeature.Group2MaxFlatShippingCost.Value;
                featureInDb.Group2MaxFlatShippingCostCurrency = categoryFeature.Group2MaxFlatShippingCost.currencyID.ToString();
            }
            if (categoryFeature.Group3MaxFlatShippingCost != null)
            {
                featureInDb.Group3MaxFlatShippingCost = (decimal)categoryFeature.Group3MaxFlatShippingCost.Value;
                featureInDb.Group3MaxFlatShippingCostCurrency = categoryFeature.Group3MaxFlatShippingCost.currencyID.ToString();
            }
            featureInDb.HandlingTimeEnabled = (categoryFeature.HandlingTimeEnabledSpecified ? categoryFeature.HandlingTimeEnabled : null);
            featureInDb.HomePageFeaturedEnabled = (categoryFeature.HomePageFeaturedEnabledSpecified ? categoryFeature.HomePageFeaturedEnabled : null);
            featureInDb.INEscrowWorkflowTimeline = (categoryFeature.INEscrowWorkflowTimelineSpecified ? categoryFeature.INEscrowWorkflowTimeline.ToString() : null);
            featureInDb.ItemCompatibilityEnabled = (categoryFeature.ItemCompatibilityEnabledSpecified ? categoryFeature.ItemCompatibilityEnabled.ToString() : null);
            featureInDb.ItemSpecificsEnabled = (categoryFeature.ItemSpecificsEnabledSpecified ? categoryFeature.ItemSpecificsEnabled.ToString() : string.Empty);
            // Same "Type=...,Value=...||" format as in the category overload, again skipping
            // references without a type.
            if (categoryFeature.ListingDuration != null)
            {
                var sb = new StringBuilder();
                foreach (ListingDurationReferenceType ldr in categoryFeature.ListingDuration)
                {
                    if (ldr.typeSpecified)
                    {
                        sb.Append("Type=" + ldr.type.ToString());
                        sb.Append(',');
                        sb.Append("Value=" + ldr.Value.ToString());
                        sb.Append("||");
                    }
                }
                featureInDb.ListingDuration = sb.ToString();
            }
            else
            {
                featureInDb.ListingDuration = string.Empty;
            }
            featureInDb.LocalMarketAdFormatEnabled = (categoryFeature.LocalMarketAdFormatEnabledSpecified ? categoryFeature.LocalMarketAdFormatEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketAutoAcceptEnabled = (categoryFeature.LocalMarketAutoAcceptEnabledSpecified ? categoryFeature.LocalMarketAutoAcceptEnabled : null);
            featureInDb.LocalMarketAutoDeclineEnabled = (categoryFeature.LocalMarketAutoDeclineEnabledSpecified ? categoryFeature.LocalMarketAutoDeclineEnabled : null);
            featureInDb.LocalMarketBestOfferEnabled = (categoryFeature.LocalMarketBestOfferEnabledSpecified ? categoryFeature.LocalMarketBestOfferEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketCompanyNameEnabled = (categoryFeature.LocalMarketCompanyNameEnabledSpecified ? categoryFeature.LocalMarketCompanyNameEnabled : null);
            featureInDb.LocalMarketContactByAddressEnabled = (categoryFeature.LocalMarketContactByAddressEnabledSpecified ? categoryFeature.LocalMarketContactByAddressEnabled : null);
            featureInDb.LocalMarketContactByEmailEnabled = (categoryFeature.LocalMarketContactByEmailEnabledSpecified ? categoryFeature.LocalMarketContactByEmailEnabled : null);
            featureInDb.LocalMarketContactByPhoneEnabled = (categoryFeature.LocalMarketContactByPhoneEnabledSpecified ? categoryFeature.LocalMarketContactByPhoneEnabled : null);
            featureInDb.LocalMarketCounterOfferEnabled = (categoryFeature.LocalMarketCounterOfferEnabledSpecified ? categoryFeature.LocalMarketCounterOfferEnabled : null);
            featureInDb.LocalMarketNonSubscription = (categoryFeature.LocalMarketNonSubscriptionSpecified ? categoryFeature.LocalMarketNonSubscription : null);
            featureInDb.LocalMarketPaymentMethodCheckOutEnabled = (categoryFeature.LocalMarketPaymentMethodCheckOutEnabledSpecified ? categoryFeature.LocalMarketPaymentMethodCheckOutEnabled.ToString() : string.Empty);
            featureInDb.LocalMarketPhoneCount = (categoryFeature.LocalMarketPhoneCountSpecified ? categoryFeature.LocalMarketPhoneCount : null);
            featureInDb.LocalMarketPremiumSubscription = (categoryFeature.LocalMarketPremiumSubscriptionSpecified ? categoryFeature.LocalMarketPremiumSubscription : null);
            featureInDb.LocalMarketRegularSubscription = (categoryFeature.LocalMarketRegularSubscriptionSpecified ? categoryFeature.LocalMarketRegularSubscription : null);
            featureInDb.LocalMarketSellerContactDetailsEnabled = (categoryFeature.LocalMarketSellerContactDetailsEnabledSpecified ? categoryFeature.LocalMarketSellerContactDetailsEnabled : null);
            featureInDb.LocalMarketShippingMethodEnabled = (categoryFeature.LocalMarketShippingMethodEnabledSpecified ? categoryFeature.LocalMarketShippingMethodEnabled : null);
            featureInDb.LocalMarketSpecialitySubscription = (categoryFeature.LocalMarketSpecialitySubscriptionSpecified ? categoryFeature.LocalMarketSpecialitySubscription : null);
            featureInDb.LocalMarketStreetCount = (categoryFeature.LocalMarketStreetCountSpecified ? categoryFeature.LocalMarketStreetCount : null);
            if (categoryFeature.MaxFlatShippingCost != null)
            {
                featureInDb.MaxFlatShippingCost = (decimal)categoryFeature.MaxFlatShippingCost.Value;
                featureInDb.MaxFlatShippingCostCurrency = categoryFeature.MaxFlatShippingCost.currencyID.ToString();
            }
            featureInDb.MaxGranularFitmentCount = (categoryFeature.MaxGranularFitmentCountSpecified ? categoryFeature.MaxGranularFitmentCount : null);
            featureInDb.MaxItemCompatibility = (categoryFeature.MaxItemCompatibilitySpecified ? categoryFeature.MaxItemCompatibility : null);
            featureInDb.MinimumReservePrice = (categoryFeature.MinimumReservePriceSpecified ? (decimal)categoryFeature.MinimumReservePrice : null);
            featureInDb.MinItemCompatibility = (categoryFeature.MinItemCompatibilitySpecified ? categoryFeature.MinItemCompatibility : null);
            featureInDb.NonSubscription = (categoryFeature.NonSubscriptionSpecified ? categoryFeature.NonSubscription.ToString() : string.Empty);
            featureInDb.PaisaPayFullEscrowEnabled = (categoryFeature.PaisaPayFullEscrowEnabledSpecified ? categoryFeature.PaisaPayFullEscrowEnabled : null);
            // Same ";|;" separator rule as in the category overload. An absent array leaves
            // PaymentMethod unassigned.
            if (categoryFeature.PaymentMethod != null)
            {
                var sb = new StringBuilder();
                foreach (BuyerPaymentMethodCodeType pm in categoryFeature.PaymentMethod)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(";|;");
                    }
                    sb.Append(pm.ToString());
                }
                featureInDb.PaymentMethod = sb.ToString();
            }
            featureInDb.PaymentOptionsGroup = (categoryFeature.PaymentOptionsGroupSpecified ? categoryFeature.PaymentOptionsGroup.ToString() : string.Empty);
            featureInDb.PaymentProfileCategoryGroup = (categoryFeature.PaymentProfileCategoryGroupSpecified ? categoryFeature.PaymentProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.PayPalBuyerProtectionEnabled = (categoryFeature.PayPalBuyerProtectionEnabledSpecified ? categoryFeature.PayPalBuyerProtectionEnabled : null);
            featureInDb.PayPalRequired = (categoryFeature.PayPalRequiredSpecified ? categoryFeature.PayPalRequired : null);
            featureInDb.PayPalRequiredForStoreOwner = (categoryFeature.PayPalRequiredForStoreOwnerSpecified ? categoryFeature.PayPalRequiredForStoreOwner : null);
            featureInDb.PremiumSubscription = (categoryFeature.PremiumSubscriptionSpecified ? categoryFeature.PremiumSubscription.ToString() : string.Empty);
            featureInDb.ProductCreationEnabled = (categoryFeature.ProductCreationEnabledSpecified ? categoryFeature.ProductCreationEnabled.ToString() : string.Empty);
            featureInDb.ProPackEnabled = (categoryFeature.ProPackEnabledSpecified ? categoryFeature.ProPackEnabled : null);
            featureInDb.ProPackPlusEnabled = (categoryFeature.ProPackPlusEnabledSpecified ? categoryFeature.ProPackPlusEnabled : null);
            featureInDb.RegularSubscription = (categoryFeature.RegularSubscriptionSpecified ? categoryFeature.RegularSubscription.ToString() : string.Empty);
            featureInDb.ReturnPolicyEnabled = (categoryFeature.ReturnPolicyEnabledSpecified ? categoryFeature.ReturnPolicyEnabled : null);
            featureInDb.ReturnPolicyProfileCategoryGroup = (categoryFeature.ReturnPolicyProfileCategoryGroupSpecified ? categoryFeature.ReturnPolicyProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.RevisePriceAllowed = (categoryFeature.RevisePriceAllowedSpecified ? categoryFeature.RevisePriceAllowed : null);
            featureInDb.ReviseQuantityAllowed = (categoryFeature.ReviseQuantityAllowedSpecified ? categoryFeature.ReviseQuantityAllowed : null);
            featureInDb.SafePaymentRequired = (categoryFeature.SafePaymentRequiredSpecified ? categoryFeature.SafePaymentRequired : null);
            featureInDb.SellerContactDetailsEnabled = (categoryFeature.SellerContactDetailsEnabledSpecified ? categoryFeature.SellerContactDetailsEnabled : null);
            featureInDb.ShippingProfileCategoryGroup = (categoryFeature.ShippingProfileCategoryGroupSpecified ? categoryFeature.ShippingProfileCategoryGroup.ToString() : string.Empty);
            featureInDb.ShippingTermsRequired = (categoryFeature.ShippingTermsRequiredSpecified ? categoryFeature.ShippingTermsRequired : null);
            featureInDb.SkypeMeNonTransactionalEnabled = (categoryFeature.SkypeMeNonTransactionalEnabledSpecified ? categoryFeature.SkypeMeNonTransactionalEnabled : null);
            featureInDb.SkypeMeTransactionalEnabled = (categoryFeature.SkypeMeTransactionalEnabledSpecified ? categoryFeature.SkypeMeTransactionalEnabled : null);
            featureInDb.SpecialitySubscription = (categoryFeature.SpecialitySubscriptionSpecified ? categoryFeature.SpecialitySubscription.ToString() : string.Empty);
            featureInDb.StoreInventoryEnabled = (categoryFeature.StoreInventoryEnabledSpecified ? categoryFeature.StoreInventoryEnabled : null);
            if (categoryFeature.StoreOwnerExtendedListingDurations != null)
            {
                var sb = new StringBuilder();
                foreach (string pm in categoryFeature.StoreOwnerExtendedListingDurations)
                {
                    sb.Append(pm);
                    sb.Append(',');
                }
                featureInDb.StoreOwnerExtendedListingDurations = sb.ToString();
            }
            else
            {
                featureInDb.StoreOwnerExtendedListingDurations = string.Empty;
            }
            featureInDb.TransactionConfirmationRequestEnabled = (categoryFeature.TransactionConfirmationRequestEnabledSpecified ? categoryFeature.TransactionConfirmationRequestEnabled : null);
            featureInDb.UserConsentRequired = (categoryFeature.UserConsentRequiredSpecified ? categoryFeature.UserConsentRequired : null);
            featureInDb.ValueCategory = (categoryFeature.ValueCategorySpecified ? categoryFeature.ValueCategory : null);
            featureInDb.VariationsEnabled = (categoryFeature.VariationsEnabledSpecified ? categoryFeature.VariationsEnabled : null);
            featureInDb.VINSupported = (categoryFeature.VINSupportedSpecified ? categoryFeature.VINSupported : null);
            featureInDb.VRMSupported = (categoryFeature.VRMSupportedSpecified ? categoryFeature.VRMSupported : null);
            featureInDb.ValuePackEnabled = (categoryFeature.ValuePackEnabledSpecified ? categoryFeature.ValuePackEnabled : null);
            featureInDb.AdditionalCompatibilityEnabled = (categoryFeature.AdditionalCompatibilityEnabledSpecified ? categoryFeature.AdditionalCompatibilityEnabled : null);
            featureInDb.BrandMPNIdentifierEnabled = (categoryFeature.BrandMPNIdentifierEnabledSpecified ? categoryFeature.BrandMPNIdentifierEnabled : null);
            featureInDb.EANEnabled = (categoryFeature.EANEnabledSpecified ? categoryFeature.EANEnabled.ToString() : string.Empty);
            featureInDb.ISBNEnabled = (categoryFeature.ISBNEnabledSpecified ? categoryFeature.ISBNEnabled.ToString() : string.Empty);
            featureInDb.PickupDropOffEnabled = (categoryFeature.PickupDropOffEnabledSpecified ? categoryFeature.PickupDropOffEnabled : null);
            featureInDb.SellerProvidedTitleSupported = (categoryFeature.SellerProvidedTitleSupportedSpecified ? categoryFeature.SellerProvidedTitleSupported : null);
            featureInDb.StoreOwnerExtendedListingDurationsEnabled = (categoryFeature.StoreOwnerExtendedListingDurationsEnabledSpecified ? categoryFeature.StoreOwnerExtendedListingDurationsEnabled : null);
            featureInDb.UPCEnabled = (categoryFeature.UPCEnabledSpecified ? categoryFeature.UPCEnabled.ToString() : string.Empty);
        }

        /// <summary>
        /// Checks the two inputs the job cannot run without. Both checks always run, so when Site
        /// and eBayUserId are both blank the second message overwrites the first and only
        /// "eBayUserId is not specified" is reported.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.Site))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);
            }
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
            }
            // The throw turns any validation failure into an exception for RunAsync's catch, so
            // HandleException also runs and the message is completed with both userError and
            // codingError set.
            if (userError != null)
            {
                // The exception text is the localized "Validation failed", and the specific reason
                // is carried in userError.
                throw new Exception(localizer["Validation failed"]);
            }
        }
    }
}
