/*
 * Fetches the eBay item condition policies for one site and stores each one, driven by a queue
 * message. The string entry point logs the raw JSON and deserializes it into a QueueMessage. The
 * typed overload then initializes, validates, settles which customer and eBay user to use, loads
 * the seller account and builds an auth token. It calls the API, keeps a refreshed token and saves
 * the converted policies. Failures go into the shared userError and codingError fields, which the
 * finally block records when it marks the message completed.
 */
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay;

public class RefreshItemConditionPolicies : BaseFunction
{
    public RefreshItemConditionPolicies(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) 
        : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = GetLogger<RefreshItemConditionPolicies>();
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
            // If queueMessage is still null after Init, the method returns here, but the finally
            // block still runs.
            await Init(qm).ConfigureAwait(false);
            if (queueMessage == null)
                return;

            // Throwing here sends control to the catch block, so a validation failure sets
            // codingError as well as userError.
            ValidateRequest();
            var customerId = queueMessage.CustomerId;
            var eBayUserId = queueMessage.eBayUserId;
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            // For an Unknown environment, another customer and user pair is chosen and written
            // back onto queueMessage, so the seller lookup and API call below use it.
            if (runTimeEnvironment == RunTimeEnvironmentEnum.Unknown)
            {
                (customerId, eBayUserId) = await DetermineUserIdToUseForeBaySpecificApiCall(null).ConfigureAwait(false);
                runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                queueMessage.CustomerId = customerId;
                queueMessage.eBayUserId = eBayUserId;
                queueMessage.RunTimeEnvironment = $"{runTimeEnvironment}";
            }
            // Enum.Parse throws when Site does not match a SiteCodeType name, and the catch block
            // handles it.
            var siteCode = Enum.Parse<SiteCodeType>(queueMessage.Site);

            var seller = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
            if (seller == null)
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                return;
            }

            // The API call below reads authToken, so this step must come first.
            await CreateAuthTokenFromAccount(seller).ConfigureAwait(false);

            var mgr = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

            _log?.LogInformation("Invoking GetItemConditionPolicies API for siteCode: '{siteCode}'", siteCode);
            var apiResponse = await mgr.GetItemConditionPolicies(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode).ConfigureAwait(false);

            // This runs before the null-response check, so a refreshed token is kept even when
            // eBay returns nothing.
            await SaveTokenInDbIfRequired().ConfigureAwait(false);
            if (apiResponse == null || apiResponse.ResponseData == null)
            {
                userError = UtilsType.CreateUserError(queueMessage, new List<string>() { "Null response from eBay" });
                return;
            }

            if (!string.IsNullOrWhiteSpace(apiResponse.ApiUrl))
                queueMessage.ApiCalls.Add(apiResponse.ApiUrl);

            // An eBay error is only recorded; the response data is still converted and saved.
            if (!string.IsNullOrWhiteSpace(apiResponse.Error))
                queueMessage.Errors.Add(apiResponse.Error);

            var mylist = WLItemConditionPolicy.CreateFromItemConditionPolicyResponse(apiResponse.ResponseData);

            // All saves start together; if any one fails, WhenAll rethrows into the catch block.
            // An empty list finishes at once.
            var tasks = new List<Task>();
            foreach (var item in mylist)
            {
                tasks.Add(db.SaveItemConditionPolicyAsync(item));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            _log?.LogError("Exception: {ex}", ex);
            _log?.LogError("Stack trace: {ex.StackTrace}", ex.StackTrace);
        }
        finally
        {
            // This runs on every path, including early returns and exceptions.
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both checks always run, so when both fields are missing, the Site error overwrites the
    /// eBayUserId error.
    /// </summary>
    private void ValidateRequest()
    {
        if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);

        if (string.IsNullOrWhiteSpace(queueMessage.Site))
            userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);

        if (userError != null)
            throw new Exception(localizer["Validation failed"]);
    }
}
