using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.Core
{
    public partial class Api
    {
        /// <summary>
        /// Links the eBay account a new token belongs to: GetUser names the account, which is
        /// created or has its tokens replaced (and its re-authorization flag cleared), and
        /// qm.eBayUserId is set to it. The account's profile and preferences are then refreshed
        /// by a queued RefreshUserPreferencesForCustomer message. Failures are added to qm.Errors.
        /// </summary>
        public async Task ExecuteRefreshUserPreferencesApi(QueueMessage qm, AuthToken authToken)
        {
            var runTimeEnvironment = Enum.Parse<RunTimeEnvironmentEnum>(qm.RunTimeEnvironment);
            var apiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);
            var site = Enum.TryParse<SiteCodeType>(authToken.RegistrationSite, out var registrationSite) ? registrationSite : SiteCodeType.US;
            var apiResponse = await apiManager.GetUserAsync(qm.CustomerId, authToken, site).ConfigureAwait(false);
            if (apiResponse.Response is not GetUserResponseType getUserResponse || !eBayAPIManagerType.IsSuccessful(getUserResponse) || getUserResponse.User == null)
            {
                qm.Errors.AddRange(apiResponse.Response != null
                    ? eBayAPIManagerType.GetAllMessages(apiResponse.Response, true)
                    : new List<string> { apiResponse.ErrorMessage ?? "There was no response from eBay" });
                return;
            }

            var user = getUserResponse.User;
            qm.eBayUserId = user.UserID;
            authToken.eBayUserId = user.UserID;
            if (user.SiteSpecified)
            {
                authToken.RegistrationSite = $"{user.Site}";
            }
            var account = await db.GeteBaySellerAccountAsync(qm.CustomerId, user.UserID).ConfigureAwait(false)
                          ?? new eBaySellerAccount { CustomerId = qm.CustomerId, UserId = user.UserID, DateCreated = DateTime.UtcNow };
            account.Site = authToken.RegistrationSite;
            account.IsOAuth2Token = true;
            authToken.NeedsReAuth = false;
            authToken.Error = null;
            authToken.ErrorMessage = null;
            Helpers.IsAccountUpdatedFromAuthToken(account, authToken);
            await db.SaveeBaySellerAccount(qm.CustomerId, account).ConfigureAwait(false);

            await InsertMessageAsync(qm.CustomerId, qm.RunTimeEnvironment, MessageTypeEnum.RefreshUserPreferencesForCustomer, account, qm.IsInInitialSetup).ConfigureAwait(false);
        }
    }
}
