/*
 * Refreshes the stored eBay seller account records of one customer from eBay's Trading API, driven
 * by a queue message. The string entry point deserializes the message and hands it to the
 * QueueMessage entry point. That entry point initializes the shared base state and validates, then
 * handles each connected account, or only the one named in the message: it fetches the user and
 * the user preferences and merges both into the database record. Each fetch builds its own API
 * manager and auth token per account. The merge re-reads the record so a save conflict can be
 * retried once, and the message status is always recorded as completed with any user or coding
 * error.
 */
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshUserPreferencesForCustomer : BaseFunction
    {
        public RefreshUserPreferencesForCustomer(global::DordaNix.Library.DataAccess.IDbManager db, Microsoft.Extensions.Localization.IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, Microsoft.Extensions.Configuration.IConfiguration configuration, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory, ListingManager listingManager, global::DordaNix.Library.Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<RefreshUserPreferencesForCustomer>();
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

            return;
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
                // Init sets up the shared queueMessage and base fields that every later step
                // reads; when it leaves queueMessage null there is nothing to process, and this
                // return still passes through the finally block.
                await Init(qm).ConfigureAwait(false);

                if (this.queueMessage == null) return;

                ValidateRequest();

                // All seller accounts of the customer are loaded once, and the run-time
                // environment is resolved once per customer and reused for every account.
                var accounts = await db.GetAlleBaySellerAccounts(queueMessage.CustomerId).ConfigureAwait(false);

                var runTimeEnvironment = global::DordaNix.Library.UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                TradingApiResponse apiResponse;

                foreach (var account in accounts)
                {
                    // Accounts flagged for re-authorization are skipped without error, and the
                    // loop moves on to the next account.
                    if (account.NeedsReAuth == true) continue; //skip non-connected customers

                    // A blank eBayUserId in the message means every account is refreshed;
                    // otherwise only the account whose UserId matches exactly, so a message naming
                    // account B skips A and C.
                    if (!string.IsNullOrWhiteSpace(queueMessage.eBayUserId) && queueMessage.eBayUserId != account.UserId) continue;
                                       
                    apiResponse = await this.GetUserForSpecificeBaySellerIdFromeBayAsync(queueMessage.CustomerId, runTimeEnvironment, account).ConfigureAwait(false);

                    // A false result ends the whole run here, so accounts after this one are not
                    // refreshed for this message; the finally block still records completion.
                    if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false)) return;

                    var response = (GetUserResponseType)apiResponse.Response;

                    apiResponse = await this.GetUserPreferencesForSpecificeBaySellerIdFromeBayAsync(queueMessage.CustomerId, runTimeEnvironment, account).ConfigureAwait(false);

                    if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false)) return;

                    var response2 = (GetUserPreferencesResponseType)apiResponse.Response;

                    await UpdateDatabaseAsync(queueMessage.CustomerId, account.UserId, response, response2, retry: true).ConfigureAwait(false);
                }

                // Errors are cleared only when every account got through without an exception or
                // early return.
                queueMessage.Errors.Clear();
            }
            catch (Exception ex)
            {
                // Any exception, including validation and eBay API failures, becomes the coding
                // error that the finally block stores with the message status.
                this.codingError = await HandleException(this.queueMessage, ex).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure and early return alike, so every message handled here
                // ends with a completed status.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError);
            }

            return;
        }

        /// <summary>
        /// Merges the two eBay responses into a freshly read copy of the stored account rather than
        /// the one loaded by the loop, so the save works against the current record; a missing
        /// record is left alone, and a null response skips its own section.
        /// </summary>
        private async Task UpdateDatabaseAsync(
            string customerId, 
            string eBayUserId, 
            GetUserResponseType? getUserResponse, 
            GetUserPreferencesResponseType? getUserPreferencesResponse, 
            bool retry) 
        {
            var account = await db.GeteBaySellerAccountAsync(customerId, eBayUserId);

            if(account is null)
            {
                return;
            }

            if(getUserResponse is not null)
            {
                account.LastUpdatedOn = DateTime.UtcNow;
                if(getUserResponse.User is not null)
                {
                    // String interpolation turns each enum value into its name, for example
                    // SiteCodeType.US into "US", which is the form Enum.Parse later reads back
                    // from account.Site; a null becomes an empty string.
                    account.Site = $"{getUserResponse.User.Site}";
                    account.BillingEmail = getUserResponse.User.BillingEmail;
                    account.Email = getUserResponse.User.Email;
                    account.RegistrationDate = getUserResponse.User.RegistrationDate;
                    account.FeedbackRatingStar = $"{getUserResponse.User.FeedbackRatingStar}";
                    account.FeedbackScore = getUserResponse.User.FeedbackScore;
                    account.PayPalAccountLevel = $"{getUserResponse.User.PayPalAccountLevel}";
                    account.PayPalAccountStatus = $"{getUserResponse.User.PayPalAccountStatus}";
                    account.PayPalAccountType = $"{getUserResponse.User.PayPalAccountType}";

                    // Arrays are stored comma-joined, so two entries "a" and "b" become "a,b";
                    // when eBay sends none, the stored value is kept.
                    if (getUserResponse.User.SkypeID is not null)
                        account.SkypeId = string.Join(",", getUserResponse.User.SkypeID);

                    if (getUserResponse.User.UserSubscription is not null)
                        account.UserSubscription = string.Join(",", getUserResponse.User.UserSubscription);

                    // Cleared on every refresh so NewUserId only holds a value while eBay reports
                    // a changed ID: with stored UserId "old", UserIDChanged true and UserID "new",
                    // it becomes "new"; if the IDs match or the flag is unset, it stays empty.
                    account.NewUserId = string.Empty;
                    if(getUserResponse.User != null && getUserResponse.User.UserIDChangedSpecified && getUserResponse.User.UserIDChanged && account.UserId != getUserResponse.User.UserID)
                        account.NewUserId = getUserResponse.User.UserID;

                    // Seller and address fields are overwritten only when their block is present,
                    // so a response without SellerInfo or RegistrationAddress keeps the stored
                    // values.
                    if(getUserResponse.User.SellerInfo != null)
                    {
                        account.DomesticRateTable = getUserResponse.User.SellerInfo.DomesticRateTable;
                        
                        if(getUserResponse.User.SellerInfo.FeatureEligibility != null)
                        {
                            account.QualifiedForAuctionOneDayDuration = getUserResponse.User.SellerInfo.FeatureEligibility.QualifiedForAuctionOneDayDuration;
                            account.QualifiesForBuyItNow = getUserResponse.User.SellerInfo.FeatureEligibility.QualifiesForBuyItNow;
                            account.QualifiesForBuyItNowMultiple = getUserResponse.User.SellerInfo.FeatureEligibility.QualifiesForBuyItNowMultiple;
                            account.QualifiesForVariations = getUserResponse.User.SellerInfo.FeatureEligibility.QualifiesForVariations;
                        }

                        account.StoreOwner = getUserResponse.User.SellerInfo.StoreOwner;
                        account.StoreSite = $"{getUserResponse.User.SellerInfo.StoreSite}";
                        account.StoreURL = getUserResponse.User.SellerInfo.StoreURL;
                        account.TopRatedSeller = getUserResponse.User.SellerInfo.TopRatedSeller;
                    }

                    if(getUserResponse.User.RegistrationAddress != null)
                    {
                        account.BusinessName = getUserResponse.User.RegistrationAddress.CompanyName;
                        account.CityName = getUserResponse.User.RegistrationAddress.CityName;
                        account.Country = $"{getUserResponse.User.RegistrationAddress.Country}";
                        account.CountryName = getUserResponse.User.RegistrationAddress.CountryName;
                        account.Name = getUserResponse.User.RegistrationAddress.Name;
                        account.Phone = getUserResponse.User.RegistrationAddress.Phone;
                        account.PostalCode = getUserResponse.User.RegistrationAddress.PostalCode;
                        account.StateOrProvince = getUserResponse.User.RegistrationAddress.StateOrProvince;
                        account.Street = getUserResponse.User.RegistrationAddress.Street;
                        account.Street1 = getUserResponse.User.RegistrationAddress.Street1;
                        account.Street2 = getUserResponse.User.RegistrationAddress.Street2;
                    }
                }
            }

            if (getUserPreferencesResponse is not null)
            {
                if (getUserPreferencesResponse.SellerProfilePreferences is not null)
                {
                    // Preference flags are copied only when eBay marks them as specified, so an
                    // absent flag leaves the stored value untouched.
                    if (getUserPreferencesResponse.SellerProfilePreferences.SellerProfileOptedInSpecified)
                    {
                        account.SellerProfileOptedIn = getUserPreferencesResponse.SellerProfilePreferences.SellerProfileOptedIn;
                    }

                    if (getUserPreferencesResponse.SellerProfilePreferences.SupportedSellerProfiles is not null 
                        && getUserPreferencesResponse.SellerProfilePreferences.SupportedSellerProfiles.Length > 0)
                    {
                        //Sometimes customers can be SellerProfileOptedIn but eBay has not provided the correct indication
                        //To work around this, we will turn on the flag if we find any SellerProfiles
                        account.SellerProfileOptedIn = true;
                    }
                }

                if (getUserPreferencesResponse.OfferGlobalShippingProgramPreferenceSpecified)
                {
                    account.OfferGlobalShippingProgramPreference = getUserPreferencesResponse.OfferGlobalShippingProgramPreference;
                }
                if(getUserPreferencesResponse.OutOfStockControlPreferenceSpecified)
                {
                    account.OutOfStockControlPreference = getUserPreferencesResponse.OutOfStockControlPreference;
                }
            }


            try
            {
                await db.SaveeBaySellerAccount(customerId, account).ConfigureAwait(false);
            }
            catch (CosmosException cex)
            {
                // Only one retry is made: the nested call passes retry false, so a second
                // PreconditionFailed, or any other Cosmos status, is rethrown to the caller.
                if (retry && cex.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                {
                    //Concurrency error - record has changed since we read it so we should re-read it and try again 
                    await UpdateDatabaseAsync(queueMessage.CustomerId, eBayUserId, getUserResponse, getUserPreferencesResponse, false).ConfigureAwait(false);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Fetches the eBay user record for one seller account and returns it only when eBay
        /// acknowledged success; failures throw eBayAPIException, which the run's catch turns into
        /// the coding error.
        /// </summary>
        private async Task<TradingApiResponse> GetUserForSpecificeBaySellerIdFromeBayAsync(string customerId, RunTimeEnvironmentEnum runTimeEnvironment, global::DordaNix.Library.DataAccess.Models.eBaySellerAccount account)
        {
            this.queueMessage.DebugMessages.Add(BaseFunction.TimestampMessage("Starting GetUserForSpecificeBaySellerIdFromeBayAsync()"));


            eBayAPIManagerType apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

            // Enum.Parse throws when account.Site is not a SiteCodeType name, which ends the run
            // through the outer catch.
            SiteCodeType siteCode = (SiteCodeType)Enum.Parse(typeof(SiteCodeType), account.Site);

            // The token is built from this account right before the call, because the request
            // passes this.authToken and accounts are handled one after another.
            await this.CreateAuthTokenFromAccount(account).ConfigureAwait(false);

            var apiResponse = await apiManager.GetUserAsync(customerId, this.authToken, siteCode).ConfigureAwait(false);

            // On a false result the response is returned as it is; the caller checks it again and
            // stops.
            if (!await ProcessApiResponse(apiResponse).ConfigureAwait(false)) return apiResponse;

            if (apiResponse.Response == null)
            {
                if (!String.IsNullOrWhiteSpace(apiResponse.ErrorMessage))
                    throw new eBayAPIException(apiResponse.ErrorMessage);
                else
                    throw new eBayAPIException("No response from eBay");
            }

            // Any Ack other than Success is treated as a failure, with the Ack value placed into
            // the localized message.
            if(apiResponse.Response is null || apiResponse.Response.Ack != AckCodeType.Success)
            {
                throw new global::DordaNix.Library.Exceptions.eBayAPIException(localizer["API GetUser returned response with ack: {0}", apiResponse.Response.Ack]);
            }

            return apiResponse;
        }

        /// <summary>
        /// Unlike the user fetch, this passes the account's UserId and applies no Ack or null check
        /// of its own; success is judged by the caller's ProcessApiResponse on the returned
        /// response.
        /// </summary>
        private async Task<TradingApiResponse> GetUserPreferencesForSpecificeBaySellerIdFromeBayAsync(string customerId, RunTimeEnvironmentEnum runTimeEnvironment, global::DordaNix.Library.DataAccess.Models.eBaySellerAccount account)
        {
            this.queueMessage.DebugMessages.Add(BaseFunction.TimestampMessage("Starting GetUserPreferencesForSpecificeBaySellerIdFromeBayAsync()"));

            var apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

            SiteCodeType siteCode = (SiteCodeType)Enum.Parse(typeof(SiteCodeType), account.Site);

            await this.CreateAuthTokenFromAccount(account).ConfigureAwait(false);

            var apiResponse = await apiManager.GetUserPreferencesAsync(customerId, account.UserId, this.authToken, siteCode).ConfigureAwait(false);

            await ProcessApiResponse(apiResponse).ConfigureAwait(false);

            return apiResponse;
        }

        /// <summary>
        /// Fails only when userError was already set before validation; the thrown exception
        /// becomes the coding error in the run's catch.
        /// </summary>
        private void ValidateRequest()
        {
            if (userError != null)
                throw new Exception(localizer["Validation failed"]);

            return;
        }


    }

}
