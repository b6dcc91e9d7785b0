/*
 * Refreshes a customer's eBay business policy data from a queued request. For each matching seller
 * account, the API wrapper is asked for payment, fulfillment and return policies per site, and for
 * rate tables once per account. The string entry point deserializes the message and hands it to
 * the typed overload. That overload initializes the inherited state, validates, runs the refresh,
 * and in finally marks the message completed with whatever user or coding error was recorded. Each
 * API URL called is appended to the message's ApiCalls, and a failed call becomes a message error
 * instead of stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.BackgroundTasks;
using DordaNix.Library.Core;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class RefreshBusinessPoliciesForCustomer : BaseFunction
    {
        public RefreshBusinessPoliciesForCustomer(IDbManager db,
            IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration,
            ILoggerFactory loggerFactory,
            ListingManager listingManager,
            Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<RefreshBusinessPoliciesForCustomer>();
        }

        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            QueueMessage queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(queueMessage).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init runs first because the queueMessage checked below is the inherited field,
                // not the qm parameter; a null field ends the run early, but finally still marks
                // completion.
                await Init(qm).ConfigureAwait(continueOnCapturedContext: false);

                if (queueMessage == null)
                {
                    return;
                }

                ValidateRequest();
                await RefreshPoliciesFromeBayAsync().ConfigureAwait(continueOnCapturedContext: false);

            }
            catch (Exception e)
            {
                // Any exception, including the validation failure thrown by ValidateRequest, is
                // turned by HandleException into the coding error that finally stores.
                codingError = await HandleException(queueMessage, e).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Runs on every path, including the early return, so the message is always
                // reported completed with the errors recorded so far.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private void ValidateRequest()
        {
            // userError is never set in this class, so this fails only when the inherited state
            // already holds a user error; throwing routes it through the catch in RunAsync.
            if (userError != null)
            {
                throw new Exception($"{localizer["Validation failed"]}");
            }
        }

        private async Task RefreshPoliciesFromeBayAsync()
        {
            List<eBaySellerAccount> accounts = await db.GetAlleBaySellerAccounts(queueMessage.CustomerId).ConfigureAwait(continueOnCapturedContext: false);

            // The environment is resolved once from the customer id and passed as its enum name
            // string to every API call below.
            RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);
            string[] sites;
            // A blank Site means every site configured for the customer; a null result becomes an
            // empty array, so only rate tables are fetched for each account.
            if (string.IsNullOrWhiteSpace(queueMessage.Site))
            {
                sites = await db.GetAlleBaySitesConfiguredAsArrayAsync(queueMessage.CustomerId).ConfigureAwait(continueOnCapturedContext: false);
                if (sites == null)
                {
                    sites = Array.Empty<string>();
                }
            }
            else
            {
                sites = new string[] { queueMessage.Site };
            }
            foreach (eBaySellerAccount account in accounts)
            {
                // A blank eBayUserId selects all seller accounts; otherwise only the account whose
                // UserId matches exactly is refreshed.
                if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId) || account.UserId == queueMessage.eBayUserId)
                {
                    // Sites are matched by enum member name. When both US and eBayMotors are
                    // configured, the Motors entry is skipped; for example, sites US, eBayMotors
                    // and UK yield policy calls for US and UK only.
                    bool isUSSitePresent = sites.FirstOrDefault(s => s == $"{SiteCodeType.US}") != null;
                    bool isMotorsSitePresent = sites.FirstOrDefault(s => s == $"{SiteCodeType.eBayMotors}") != null;
                    string apiUrl = null;
                    List<string> errors;
                    foreach (string site in sites)
                    {
                        if (isUSSitePresent && isMotorsSitePresent)
                        {
                            if (site == $"{SiteCodeType.eBayMotors}")
                            {
                                continue;
                            }
                        }

                        // Each call is wrapped so that an exception becomes a one-item error list
                        // and the remaining calls still run.
                        try
                        {
                            (errors, apiUrl) = await api.ExecuteGetAllPaymentPoliciesApi(queueMessage.CustomerId, account.UserId, site, $"{runTimeEnvironment}").ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            errors = new List<string>(1) { e.Message };
                        }

                        if (!string.IsNullOrWhiteSpace(apiUrl))
                        {
                            queueMessage.ApiCalls.Add(apiUrl);
                        }
                        // Errors is replaced rather than appended, so after all calls the message
                        // holds only the last non-empty error list.
                        if (errors != null && errors.Count > 0)
                        {
                            queueMessage.Errors = errors;
                        }

                        try
                        {
                            (errors, apiUrl) = await api.ExecuteGetAllFulfillmentPoliciesApi(queueMessage.CustomerId, account.UserId, site, $"{runTimeEnvironment}").ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            errors = new List<string>(1) { e.Message };
                        }

                        if (!string.IsNullOrWhiteSpace(apiUrl))
                        {
                            queueMessage.ApiCalls.Add(apiUrl);
                        }
                        if (errors != null && errors.Count > 0)
                        {
                            queueMessage.Errors = errors;
                        }

                        try
                        {
                            (errors, apiUrl) = await api.ExecuteGetAllReturnPoliciesApi(queueMessage.CustomerId, account.UserId, site, $"{runTimeEnvironment}").ConfigureAwait(false);
                        }
                        catch (Exception e)
                        {
                            errors = new List<string>(1) { e.Message };
                        }

                        if (!string.IsNullOrWhiteSpace(apiUrl))
                        {
                            queueMessage.ApiCalls.Add(apiUrl);
                        }
                        if (errors != null && errors.Count > 0)
                        {
                            queueMessage.Errors = errors;
                        }
                    }

                    // The rate table call takes no site, so it runs once per account after the
                    // site loop, even when no sites are configured.
                    try
                    {
                        (errors, apiUrl) = await api.ExecuteGetAllRateTables(queueMessage.CustomerId, account.UserId, $"{runTimeEnvironment}").ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        errors = new List<string>(1) { e.Message };
                    }

                    if (!string.IsNullOrWhiteSpace(apiUrl))
                    {
                        queueMessage.ApiCalls.Add(apiUrl);
                    }
                    if (errors != null && errors.Count > 0)
                    {
                        queueMessage.Errors = errors;
                    }
                    apiUrl = null;
                }
            }
        }

    }
}
