/*
 * Provides the operations for linking and managing eBay seller accounts and for reading eBay site
 * reference data: categories, durations, conditions, vehicle compatibilities and shipping details.
 * Most account operations build a QueueMessage, save and send it through SaveAndSendMessage, and
 * return that message to the caller without waiting for the work itself. Linking an account is the
 * one synchronous chain: an OAuth code is exchanged for tokens, user preferences are refreshed
 * with the new token, and the configured site list is then updated from the stored accounts. The
 * lookups check their string arguments and reshape stored rows into flat lists, nested location
 * trees or JSON objects.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json.Linq;
using System.Text;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using System.Dynamic;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Returns a pair of error message and eBay user id. On a token error the first item holds
        /// the message and the second is null; on success the first is null and the second is
        /// whatever the preferences refresh wrote into the queue message. The three steps must run
        /// in this order: token exchange, then preferences refresh with the new token, then the
        /// site update.
        /// </summary>
        public async Task<(string, string)> GeteBayAccessTokenAsync(string customerId, string empCustomerId, string code, ActivityLog activityLog = null)
        {
            string errorMessage = null;
            string eBayUserId = null;
            // The environment is derived from the customer id, not passed in, and is written into
            // the queue message as its enum name.
            RunTimeEnvironmentEnum runTimeEnvironmentEnum = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            UtilsType.ShowInfoMessage("Preparing to fetch access token from eBay. Please wait...");
            activityLog?.InfoMessages.Add("Calling GetAccessTokenAsync()");
            OAuthApiResponse accessTokenResponse = await eBayAPIManagerType.GetAccessTokenAsync(customerId, code, apiCredentials, activityLog).ConfigureAwait(false);
            activityLog?.InfoMessages.Add("Completed GetAccessTokenAsync()");
            // A non-blank error stops the method before anything is built or stored, so no account
            // or site changes happen on a failed exchange.
            if(!String.IsNullOrWhiteSpace(accessTokenResponse.ErrorMessage))
            {
                activityLog?.Errors.Add("GetAccessTokenAsync() error: " + accessTokenResponse.ErrorMessage);
                errorMessage = accessTokenResponse.ErrorMessage;
                return (errorMessage, eBayUserId);
            }
            // This message is passed straight to ExecuteRefreshUserPreferencesApi rather than
            // saved and sent, so the call can write eBayUserId back into it for the return value.
            QueueMessage qm = new QueueMessage(customerId, runTimeEnvironmentEnum.ToString(), MessageTypeEnum.RefreshUserPreferencesForCustomer)
            {
                EmployeeCustomerId = empCustomerId
            };
            // The registration site is always US here. Both expiry times are absolute UTC instants
            // taken from now plus the lifetimes eBay returned in seconds; for example, an
            // ExpiresIn of 7200 gives an access token expiry two hours from now.
            AuthToken dbAuthToken = new AuthToken()
            {
                RegistrationSite = $"{SiteCodeType.US}",
                AccessToken = accessTokenResponse.AccessToken,
                AccessTokenExpiresAt = DateTime.UtcNow.AddSeconds(accessTokenResponse.ExpiresIn),
                RefreshToken = accessTokenResponse.RefreshToken,
                RefreshTokenExpiresAt = DateTime.UtcNow.AddSeconds(accessTokenResponse.RefreshTokenExpiresIn),
            };
            // We must call this synchronously here so can pass along new version of AuthToken just created 
            // to check if an eBayAccount exists and if so update it and set it active
            await api.ExecuteRefreshUserPreferencesApi(qm, dbAuthToken).ConfigureAwait(false);
            // Read only after the awaited refresh, because that call sets qm.eBayUserId; if it
            // sets nothing, the caller receives a null user id with a null error.
            eBayUserId = qm.eBayUserId;
            UtilsType.ShowInfoMessage("Updating configured eBay sites. Please wait...");
            // Runs after the preferences refresh so an account created or reactivated there
            // already has its site included.
            await UpdateSitesConfigured(customerId).ConfigureAwait(false);
            return (errorMessage, eBayUserId);
        }

        public async Task<List<eBaySellerAccount>> GeteBaySellerAccountsAsync(string customerId)
        {
            return await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Filters every stored account of the customer down to those with NeedsReAuth set. If none
        /// match, an empty list is returned, not null.
        /// </summary>
        public async Task<List<eBaySellerAccountNeedingReauthResponse>> GetAlleBaySellerAccountsNeedingReauthAsync(string customerId)
        {
            List<eBaySellerAccount> accounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
            List<eBaySellerAccountNeedingReauthResponse> response = new();
            foreach(var acct in accounts)
            {
                if (acct.NeedsReAuth)
                {
                    // AccessTokenExpiresAt in the response is filled from the account's
                    // HardExpirationTime, not from a separate access token field.
                    eBaySellerAccountNeedingReauthResponse resp = new eBaySellerAccountNeedingReauthResponse()
                    {
                        UserId = acct.UserId,
                        Site = acct.Site,
                        AccessTokenExpiresAt = acct.HardExpirationTime,
                        LastUpdatedOn = acct.LastUpdatedOn,
                        RegistrationDate = acct.RegistrationDate,
                        Email = acct.Email,
                        NewUserId = acct.NewUserId,
                    };
                    response.Add(resp);
                }
            }
            return response;
        }

        /// <summary>
        /// A missing account raises NotFoundException with a localized message instead of returning
        /// null.
        /// </summary>
        public async Task<eBaySellerAccount> GeteBaySellerAccountAsync(string customerId, string id)
        {
            return await db.GeteBaySellerAccountAsync(customerId, id).ConfigureAwait(false) ??
                    throw new NotFoundException(localizer["eBay Seller Account", id].Value);
        }

        /// <summary>
        /// A non-blank string from CheckPermissionAsync means the employee lacks the permission;
        /// that string is passed into the exception. The permission check comes first, so a refused
        /// caller never learns whether the account exists.
        /// </summary>
        public async Task<eBaySellerAccount> DeleteeBaySellerAccount(string customerId, string empCustomerId, string eBayUserId)
        {
            string platform = await CheckPermissionAsync(empCustomerId, Permission.ManageeBayAccounts).ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(platform))
            {
                throw new InsufficientPermissionException(platform);
            }
            var model = await db.GeteBaySellerAccountAsync(customerId, eBayUserId).ConfigureAwait(false) ??
                   throw new NotFoundException(localizer["NotFound", "eBay Seller Account", eBayUserId].Value);
            // The data tied to the account is removed only after the account row is deleted. When
            // the delete reports an error, that removal is skipped and SaveToDbException is
            // thrown, so nothing more is removed.
            bool noErrors = await db.DeleteeBaySellerAccount(customerId, model).ConfigureAwait(false);
            if(noErrors)
            {
                await lm.DeleteAllDataForeBayAccount(customerId, eBayUserId).ConfigureAwait(false);
                return model;

            } else
            {
                throw new SaveToDbException(localizer["ErrorDeleting", "eBay Seller Account", model.UserId].Value);
            }

        }
        

        /// <summary>
        /// Queues a best-offer import for a single eBay user and returns the queued message; the
        /// import itself happens when that message is processed.
        /// </summary>
        public async Task<QueueMessage> ImportBestOffers(string customerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId)
        {
            QueueMessage qm = new QueueMessage(customerId, $"{runTimeEnvironment}",
                MessageTypeEnum.ImportBestOffersForUser)
            {
                ActivityLogId = activityLogId,
                eBayUserId = eBayUserId,
                CheckForValidSubscription = false // Disabling this for now
            };
              await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }
        /// <summary>
        /// Unlike the lookup methods, an unknown eBay user id here yields null instead of an
        /// exception, so callers must check for null.
        /// </summary>
        public async Task<QueueMessage> RefresheBayFees(string customerId, RefresheBayFeesRequest req, string activityLogId)
        {
            var ebayAcct = await db.GeteBaySellerAccountAsync(customerId, req.eBayUserId).ConfigureAwait(false);
            if (ebayAcct == null)
            {
                return null;
            }

            // The optional date range from the request is copied unchanged into the message; a
            // null start or end date is passed through as null.
            QueueMessage qmResult = await InsertMessage_RefreshAccountAsync(customerId, ebayAcct, req.StartDate, req.EndDate, $"{req.RunTimeEnvironment}", activityLogId).ConfigureAwait(false);
            
            return qmResult;
        }

        /// <summary>
        /// AddSiteIfMissing is called once per account, so a site shared by several accounts is
        /// passed more than once; an empty account list changes nothing.
        /// </summary>
        private async Task UpdateSitesConfigured(string customerId)
        {
            var accounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);

            foreach (var account in accounts)
            {
                await db.AddSiteIfMissing(customerId, account.Site).ConfigureAwait(false);
            }
    }

        /// <summary>
        /// Builds one RefreshAccountForUser message keyed to the account's site and user id, saves
        /// and sends it, and returns the same message object so the caller can report what was
        /// queued.
        /// </summary>
        private async Task<QueueMessage> InsertMessage_RefreshAccountAsync(string customerId, eBaySellerAccount account, DateTime? startDate, DateTime? endDate, string runTimeEnvironment, string activityLogId)
        {
            QueueMessage queueMessage = new QueueMessage(customerId, runTimeEnvironment,
                MessageTypeEnum.RefreshAccountForUser)
            {
                ActivityLogId = activityLogId,
                StartDate = startDate,
                EndDate = endDate,
                Site = account.Site,
                eBayUserId = account.UserId,
                CheckForValidSubscription = false // Disabling this for now
            };
            await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
            return queueMessage;
        }

        /// <summary>
        /// The body is the customer id line, one blank line made by the second NewLine, then the
        /// error line. The error text appears in both the subject and the body.
        /// </summary>
        private static async Task SendErrorGettingAccessTokenEmailToSupport(string customerId, string errorMessage)
        {
            SendEmailRequest newRequest = new SendEmailRequest()
            {
                From = "support@company.example",
                To = "support@company.example",
                Cc = "support@company.example",
                Subject = "Error getting access token from eBay - " + errorMessage,
                IsHtml = false,
            };
            StringBuilder sb = new StringBuilder();
            sb.Append($"CustomerId: {customerId}");
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append($"Error: {errorMessage}");
            newRequest.MessageBody = sb.ToString();
            await UtilsType.SendEmail(newRequest).ConfigureAwait(false);

        }

        /// <summary>
        /// customerId must be present but does not narrow the result; root categories are looked up
        /// by site only.
        /// </summary>
        public async Task<List<eBayCategory>> GetAllRooteBayCategoriesForSiteAsync(string customerId, string siteId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("'customerId' cannot be null or empty.", nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException("'siteId' cannot be null or empty.", nameof(siteId));
            }

            return await db.GetAllRooteBayCategoriesForSite(siteId).ConfigureAwait(false);
        }

        /// <summary>
        /// The three ids are checked in order, so the first blank argument decides which
        /// ArgumentException is thrown.
        /// </summary>
        public async Task<List<eBayCategory>> QueryeBayCategoriesForSiteAndIdAsync(string customerId, QueryTypeEnum queryType, string siteId, string categoryId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("'customerId' cannot be null or empty.", nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException("'siteId' cannot be null or empty.", nameof(siteId));
            }

            if (string.IsNullOrWhiteSpace(categoryId))
            {
                throw new ArgumentException("'categoryId' cannot be null or empty.", nameof(categoryId));
            }

            // Children returns the full child list of the category, which may be empty. Details
            // always returns a list holding exactly one category or throws. Any other query type
            // is rejected with a localized message.
            if (queryType == QueryTypeEnum.Children)
            {
                return await db.GetAllChildreneBayCategoriesForSiteAsync(siteId, categoryId).ConfigureAwait(false);
            }
            else if (queryType == QueryTypeEnum.Details)
            {
                var categoryDetails = await GetCategoryDetails(siteId, categoryId).ConfigureAwait(false) ??
                    throw new InvalidInputDataException("No such category: " + categoryId + " for site: " + siteId);

                return new List<eBayCategory>(1) { categoryDetails };
            }
            else
            {
                throw new InvalidInputDataException((string)localizer["queryType {0} is not a valid type.", queryType]);
            }
        }


        /// <summary>
        /// Looks up duration values for one category on one site after checking that all three ids
        /// are non-blank. The customer id is only checked, not used in the lookup.
        /// </summary>
        public async Task<Dictionary<string, List<string>>> GetAllDurationsForSiteAndIdAsync(string customerId, string siteId, string categoryId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("'customerId' cannot be null or empty.", nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException("'siteId' cannot be null or empty.", nameof(siteId));
            }

            if (string.IsNullOrWhiteSpace(categoryId))
            {
                throw new ArgumentException("'categoryId' cannot be null or empty.", nameof(categoryId));
            }

            return await db.GetDurationValuesAsync(siteId, categoryId).ConfigureAwait(false);
        }

        /// <summary>
        /// Same argument checks as the duration lookup; the returned condition values come from the
        /// site and category alone.
        /// </summary>
        public async Task<List<NameAndValue>> GetAllConditionsForSiteAndIdAsync(string customerId, string siteId, string categoryId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("'customerId' cannot be null or empty.", nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException("'siteId' cannot be null or empty.", nameof(siteId));
            }

            if (string.IsNullOrWhiteSpace(categoryId))
            {
                throw new ArgumentException("'categoryId' cannot be null or empty.", nameof(categoryId));
            }

            return await db.GetConditionValuesAsync(siteId, categoryId).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike the neighbouring methods, these messages say null or whitespace. The lookup key
        /// is the site plus the compatible vehicle type.
        /// </summary>
        public async Task<List<eBayCompatibilitySearchName>> GetAllCompatibilitySearchNamesForSiteAndCompatibleVehicleTypeAsync(string customerId, string siteId, string compatibleVehicleType)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException("'customerId' cannot be null or whitespace.", nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException("'siteId' cannot be null or whitespace.", nameof(siteId));
            }

            if (string.IsNullOrWhiteSpace(compatibleVehicleType))
            {
                throw new ArgumentException("'compatibleVehicleType' cannot be null or whitespace.", nameof(compatibleVehicleType));
            }

            return await db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(siteId, compatibleVehicleType).ConfigureAwait(false);
        }
        /// <summary>
        /// Queues three messages in a fixed order, categories, then category mappings, then
        /// category features, all under the same activity log, site and user. Only the last message
        /// is returned. The customer and eBay user come from
        /// DetermineUserIdToUseForeBaySpecificApiCall, not from the caller.
        /// </summary>
        public async Task<QueueMessage> RefresheBayCategoriesAsync(string eBaySiteId, string activityLogId)
        {
            (string customerId, string eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall().ConfigureAwait(false);
            RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            string runTimeEnvAsStr = $"{runTimeEnvironment}";

            var qm = new QueueMessage(customerId, runTimeEnvAsStr, MessageTypeEnum.RefreshCategoriesForSite) { ActivityLogId = activityLogId, Site = eBaySiteId, eBayUserId = eBayUserId, CheckForValidSubscription = false }; // Disabling this for now
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);

            // qm is reassigned, so after each save the earlier message object is no longer
            // reachable from this method.
            qm = new QueueMessage(customerId, runTimeEnvAsStr, MessageTypeEnum.RefreshCategoryMappingsForSite) { ActivityLogId = activityLogId, Site = eBaySiteId, eBayUserId = eBayUserId, CheckForValidSubscription = false }; // Disabling this for now
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);

            qm = new QueueMessage(customerId, runTimeEnvAsStr, MessageTypeEnum.RefreshCategoryFeaturesForSite) { ActivityLogId = activityLogId, Site = eBaySiteId, eBayUserId = eBayUserId, CheckForValidSubscription = false }; // Disabling this for now
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);

            return qm;
        }

        /// <summary>
        /// The ten filter value sets from the request are passed in positional order, and each
        /// stored row is then reordered into display order by CreateResponseFromModel.
        /// </summary>
        public async Task<List<eBayCompatibilityResponse>> GetCompatibilities(string customerId, eBayCompatibilityRequest request)
        {
            var modelResults = await db.GetAllCompatibilitiesForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5, request.PropertyValues6, request.PropertyValues7, request.PropertyValues8, request.PropertyValues9, request.PropertyValues10).ConfigureAwait(false);

            List<eBayCompatibilityResponse> results = new();
            foreach (var model in modelResults)
            {
                results.Add(CreateResponseFromModel(model));
            }
            return results;
        }

        /// <summary>
        /// Queues a single RefreshCompatibilitiesForSite message with UnconditionalRefresh set,
        /// which the three category refresh messages do not set. The customer and user are resolved
        /// the same way as in the category refresh.
        /// </summary>
        public async Task<QueueMessage> RefreshCompatibilities(string eBaySiteId, string activityLogId)
        {
            (string customerId, string eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall().ConfigureAwait(false);
            RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            string runTimeEnvAsStr = $"{runTimeEnvironment}";
            var qm = new QueueMessage(customerId, runTimeEnvAsStr, MessageTypeEnum.RefreshCompatibilitiesForSite) { ActivityLogId = activityLogId, Site = eBaySiteId, eBayUserId = eBayUserId, CheckForValidSubscription = false, UnconditionalRefresh = true }; // Disabling this for now
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        /// <summary>
        /// Moves the ten stored property values into the slots of a ten-element array in display
        /// order. GetUIDisplaySequenceFromPropertyValueIndex turns a 1-based property number into a
        /// 1-based display sequence, and subtracting 1 gives the array slot.
        /// </summary>
        private static eBayCompatibilityResponse CreateResponseFromModel(eBayCompatibilitySearchValue model)
        {
            var response = new eBayCompatibilityResponse()
            {
                CompatibilitySearchValueID = model.CompatibilitySearchValueId,
                SiteID = model.SiteId,
                CompatibleVehicleType = model.CompatibleVehicleType,
                PropertyValues = new string[10]
            };

            // For example, if property 3 maps to display sequence 1 for this vehicle type,
            // PropertyValue3 lands in PropertyValues[0]. The mapping must give each of the values
            // 1 to 10 exactly once: a result outside that range throws IndexOutOfRangeException,
            // and two properties with the same result leave one slot null and keep the later
            // value.
            for (int iPropertyIndex = 0; iPropertyIndex < 10; iPropertyIndex++)
            {
                int index = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(iPropertyIndex + 1, model.CompatibleVehicleType);
                index -= 1;
                switch (iPropertyIndex)
                {
                    case 0:
                        response.PropertyValues[index] = model.PropertyValue1;
                        break;
                    case 1:
                        response.PropertyValues[index] = model.PropertyValue2;
                        break;
                    case 2:
                        response.PropertyValues[index] = model.PropertyValue3;
                        break;
                    case 3:
                        response.PropertyValues[index] = model.PropertyValue4;
                        break;
                    case 4:
                        response.PropertyValues[index] = model.PropertyValue5;
                        break;
                    case 5:
                        response.PropertyValues[index] = model.PropertyValue6;
                        break;
                    case 6:
                        response.PropertyValues[index] = model.PropertyValue7;
                        break;
                    case 7:
                        response.PropertyValues[index] = model.PropertyValue8;
                        break;
                    case 8:
                        response.PropertyValues[index] = model.PropertyValue9;
                        break;
                    case 9:
                        response.PropertyValues[index] = model.PropertyValue10;
                        break;
                }
            }

            return response;
        }

        /// <summary>
        /// Fills the value list for a single display sequence. Each level is filtered by the values
        /// already chosen at every lower level, so level 4 uses the selections from levels 1 to 3.
        /// All other response lists stay unset, and a DisplaySequence outside 1 to 10 returns an
        /// empty response.
        /// </summary>
        public async Task<eBayCompatibilitySearchValueResponse> GetPropertyValues(eBayCompatibilitySearchValueRequest request)
        {
            var response = new eBayCompatibilitySearchValueResponse();
            if (request.DisplaySequence == 1)
            {
                response.PropertyValues1 = await db.GetAllPropertyValues1ForVehicleType(request.SiteId, request.CompatibleVehicleType).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 2)
            {
                response.PropertyValues2 = await db.GetAllPropertyValues2ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 3)
            {
                response.PropertyValues3 = await db.GetAllPropertyValues3ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 4)
            {
                response.PropertyValues4 = await db.GetAllPropertyValues4ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 5)
            {
                response.PropertyValues5 = await db.GetAllPropertyValues5ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 6)
            {
                response.PropertyValues6 = await db.GetAllPropertyValues6ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 7)
            {
                response.PropertyValues7 = await db.GetAllPropertyValues7ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5, request.PropertyValues6).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 8)
            {
                response.PropertyValues8 = await db.GetAllPropertyValues8ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5, request.PropertyValues6, request.PropertyValues7).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 9)
            {
                response.PropertyValues9 = await db.GetAllPropertyValues9ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5, request.PropertyValues6, request.PropertyValues7, request.PropertyValues8).ConfigureAwait(false);
            }
            else if (request.DisplaySequence == 10)
            {
                response.PropertyValues10 = await db.GetAllPropertyValues10ForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1, request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5, request.PropertyValues6, request.PropertyValues7, request.PropertyValues8, request.PropertyValues9).ConfigureAwait(false);
            }
            return response;
        }

        /// <summary>
        /// Collects the site's shipping location details as name and value pairs, with ExtraInfo as
        /// the name and Description as the value, and returns them under the key shipToLocations.
        /// </summary>
        public async Task<Dictionary<string, List<NameAndValue>>> GetAllShipToLocations(string customerId, string siteId)
        {
            var results = await db.GetAlleBayDetailsByTypeAsync(siteId, $"{EbayDetailsDetailTypeEnum.ShippingLocationDetails}");
            var shipToLocations = new List<NameAndValue>();
            foreach (var result in results) {
                // Rows whose ExtraInfo is exactly None or Worldwide are left out; the comparison
                // is case-sensitive.
                if (result.ExtraInfo == "None" || result.ExtraInfo == "Worldwide") {
                    continue;
                }
                var nv = new NameAndValue()
                {
                    Name = result.ExtraInfo,
                    Value = result.Description
                };
                shipToLocations.Add(nv);
            }
            
            // Sorts by Value, which is the description, not by the name.
            shipToLocations.Sort(comparer);
            return new Dictionary<string, List<NameAndValue>>() { { "shipToLocations", shipToLocations } };
        }

        /// <summary>
        /// Uses string.CompareTo on Value, so x.Value must not be null or a NullReferenceException
        /// is thrown.
        /// </summary>
        private int comparer(NameAndValue x, NameAndValue y)
        {
            return x.Value.CompareTo(y.Value);
        }

        /// <summary>
        /// Builds a two-level tree of excluded shipping locations grouped by region name. A
        /// location whose own name is also a region key gets that region's locations nested under
        /// it, and that region is removed from the top level.
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, List<DordaNix.Library.DataAccess.Models.Shared.Location>>>> GetAllExcludeShipToLocationsAsync(string customerId, string siteId)
        {
            var results = await db.GetAlleBayDetailsByTypeAsync(siteId, $"{EbayDetailsDetailTypeEnum.ExcludeShippingLocationDetails}");
            // Sorting by description first decides two things: the order of locations inside each
            // region list, and which row wins when a name repeats.
            results.Sort(DescriptionComparer);

            var locationDictionary = new Dictionary<string, DordaNix.Library.DataAccess.Models.Shared.Location>();
            var locationHierarchyDictionary = new Dictionary<string, List<DordaNix.Library.DataAccess.Models.Shared.Location>>();

            foreach (var result in results)
            {
                // ExtraInfo must split on the ";|;" separator into at least two parts, the name
                // part first and the region part second. Fewer parts throw
                // IndexOutOfRangeException.
                var extraInfo = result.ExtraInfo.Split(";|;", StringSplitOptions.RemoveEmptyEntries);
                string name, regionName;

                var temp = extraInfo[0];
                // Takes the text after the first equals sign. If a part has no equals sign,
                // IndexOf returns -1, starterSpot becomes 0, and the whole part is used.
                var starterSpot = extraInfo[0].IndexOf("=") + 1;
                name = temp.Substring(starterSpot, temp.Length - starterSpot);

                temp = extraInfo[1];
                starterSpot = extraInfo[1].IndexOf("=") + 1;
                regionName = temp.Substring(starterSpot, temp.Length - starterSpot);

                var loc = new DordaNix.Library.DataAccess.Models.Shared.Location()
                {
                    Name = name,
                    Description = result.Description,
                    RegionName = regionName
                };

                // Only the first row for each name is kept, so a duplicate name with a different
                // region is dropped from every list.
                if (!locationDictionary.ContainsKey(name))
                {
                    locationDictionary.Add(name, loc);
                    if (!locationHierarchyDictionary.ContainsKey(regionName))
                    {
                        locationHierarchyDictionary.Add(regionName, new() { loc });
                    }
                    else
                    {
                        locationHierarchyDictionary[regionName].Add(loc);
                    }
                }
            }

            // Keys to remove are gathered first and removed only after the nested loops, because
            // removing entries while enumerating the dictionary's keys would throw.
            var toRemove = new List<string>();

            // Restructure the 'state' locations underneath their respective Region
            foreach (var region in locationHierarchyDictionary.Keys)
            {
                foreach (var location in locationHierarchyDictionary[region])
                {
                    // For example, location A in region R and location B in region A give
                    // A.ContainsLocations = [B], and the top level ends as R: [A] once the key A
                    // is removed.
                    if (locationHierarchyDictionary.ContainsKey(location.Name))
                    {
                        location.ContainsLocations.AddRange(locationHierarchyDictionary[location.Name]);
                        toRemove.Add(location.Name);
                    }
                }
            }

            // Clean up
            foreach (var v in toRemove)
            {
                locationHierarchyDictionary.Remove(v);
            }

            return new Dictionary<string, Dictionary<string, List<DordaNix.Library.DataAccess.Models.Shared.Location>>>()
            {
                { "excludeShipToLocations", locationHierarchyDictionary }
            };
        }

        /// <summary>
        /// Orders detail rows by Description with string.CompareTo; a null Description on x throws.
        /// </summary>
        private int DescriptionComparer(eBayDetail x, eBayDetail y)
        {
            return x.Description.CompareTo(y.Description);
        }

        /// <summary>
        /// Returns JSON shaped as domesticHandlingTimes holding an array of objects with id from
        /// ExtraInfo and description from Description. The array is ordered by description, not by
        /// id.
        /// </summary>
        public async Task<JObject> GetAllDomesticHandlingTimesBySiteId(string customerId, string siteId)
        {
            var results = await db.GetAlleBayDetailsByTypeAsync(siteId, $"{EbayDetailsDetailTypeEnum.DispatchTimeMaxDetails}");
            results.Sort(DescriptionComparer);
            var listOfObjs = new List<JObject>();
            foreach(var result in results)
            {
                var obj = new JObject()
                {
                    ["id"] = result.ExtraInfo,
                    ["description"] = result.Description
                };
                listOfObjs.Add(obj);
            }

            return new JObject()
            {
                ["domesticHandlingTimes"] = new JArray(listOfObjs)
            };
        }
    }
}
