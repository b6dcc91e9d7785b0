using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using WLWebApp.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DordaNix.Library.BackgroundTasks.eBay;

/// <summary>
/// Imports the account entries (fees and credits) of an eBay account with the GetAccount API, one
/// page per message, and stores the ones not yet saved.
/// </summary>
public class RefreshAccountForUser : BaseFunction
{
    public RefreshAccountForUser(IDbManager db,
                                 IStringLocalizer<LocalizedMessages> localizer,
                                 IConfiguration configuration,
                                 ILoggerFactory loggerFactory,
                                 ListingManager listingManager,
                                 Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<RefreshAccountForUser>();
    }

    public async override Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
        await RunAsync(qm).ConfigureAwait(false);
    }

    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            try
            {
                await Init(qm).ConfigureAwait(false);

                if (queueMessage == null)
                {
                    return;
                }

                ValidateRequest();

                if (!Enum.TryParse(authToken.RegistrationSite, out SiteCodeType siteCode))
                    throw new Exception(localizer["eBay site {0} associated with the seller account: {1} is invalid", authToken.RegistrationSite, queueMessage.eBayUserId]);

                var api = new eBayAPIManagerType(UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId), apiCredentials);

                // Without dates the last 30 days are read; the dates and page are written back so
                // the next-page message covers the same window.
                queueMessage.EndDate ??= DateTime.UtcNow;
                queueMessage.StartDate ??= queueMessage.EndDate.Value.AddDays(-30);
                int pageNumber = queueMessage.PageNumber ?? 1;
                queueMessage.PageNumber = pageNumber;

                TradingApiResponse apiResponse = await api.GetAccountAsync(queueMessage.CustomerId,
                                                                          queueMessage.eBayUserId,
                                                                          authToken,
                                                                          siteCode,
                                                                          queueMessage.StartDate.Value,
                                                                          queueMessage.EndDate.Value,
                                                                          pageNumber).ConfigureAwait(false);
                if (await ProcessApiResponse(apiResponse).ConfigureAwait(false))
                {
                    var resp = (GetAccountResponseType)apiResponse.Response;

                    if (resp.AccountEntries != null)
                    {
                        await SaveNewAccountEntriesAsync(queueMessage.CustomerId, resp.AccountEntries).ConfigureAwait(false);
                    }
                    queueMessage.Errors.Clear();

                    if (resp.PaginationResult != null && resp.PaginationResult.TotalNumberOfPages > pageNumber)
                    {
                        await InsertNextPageMessage().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
            }
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// An entry already stored (same date, type, item, reference and memo) is skipped.
    /// </summary>
    private async Task SaveNewAccountEntriesAsync(string customerId, AccountEntryType[] accountEntries)
    {
        var accountEntriesToAdd = new List<AccountEntry>();
        foreach (var entry in accountEntries)
        {
            var accountEntry = new AccountEntry
            {
                CustomerId = customerId,
                Date = DateTime.SpecifyKind(entry.Date, DateTimeKind.Utc),
                EntryType = entry.AccountDetailsEntryType ?? string.Empty,
                TransactionId = entry.TransactionID,
                OrderLineItemId = entry.OrderLineItemID,
                ItemId = entry.ItemID ?? string.Empty,
                RefNumber = entry.RefNumber ?? string.Empty,
                Memo = entry.Memo ?? string.Empty,
                GrossDetailAmount = ToDecimal(entry.GrossDetailAmount),
                NetDetailAmount = ToDecimal(entry.NetDetailAmount),
                VATPercent = entry.VATPercentSpecified ? entry.VATPercent : null,
                Balance = ToDecimal(entry.Balance),
                ConversionRate = ToDecimal(entry.ConversionRate),
                Description = entry.Description,
                ReceivedTopRatedDiscount = entry.ReceivedTopRatedDiscountSpecified ? entry.ReceivedTopRatedDiscount : null,
                Netted = entry.Netted,
                OrderId = entry.OrderId,
                Title = entry.Title
            };

            var existing = await db.GetAccountEntryByRefNumber(customerId, accountEntry.Date, accountEntry.EntryType, accountEntry.ItemId,
                accountEntry.RefNumber, accountEntry.Memo).ConfigureAwait(false);
            if (existing == null)
            {
                accountEntriesToAdd.Add(accountEntry);
            }
        }

        if (accountEntriesToAdd.Count > 0)
        {
            await db.SaveAccountEntriesAsync(customerId, accountEntriesToAdd).ConfigureAwait(false);
        }
    }

    private static decimal? ToDecimal(AmountType? amount) => amount == null ? null : Convert.ToDecimal(amount.Value);

    private void ValidateRequest()
    {
        if (String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
        {
            userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
        }

        if (userError != null)
            throw new Exception(localizer["Validation failed"]);
    }
}
