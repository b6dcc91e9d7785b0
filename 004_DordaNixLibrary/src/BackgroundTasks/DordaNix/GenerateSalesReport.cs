/*
 * Builds a customer's sales report from a queued request. It validates the date range and loads
 * the customer's seller accounts, consignors and consignor policies into lookup maps. Each
 * transaction in the range then becomes a report line item. For each one, it first spreads
 * order-level and listing-level fees, shipping, tax and adjustments onto that transaction and
 * writes the results back onto it. It then copies those values into a line item and, when a
 * consignor policy applies, picks a rate tier and computes commission and payout. Line items are
 * grouped by order line item id and saved in one call, and the message status is marked completed
 * whatever the outcome.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.DordaNix
{
    /// <summary>
    /// Queue-driven report job built on BaseFunction, which supplies db, localizer, queueMessage,
    /// userError, codingError and the exception and status helpers used below.
    /// </summary>
    public class GenerateSalesReport : BaseFunction
    {
        #region Constructor
        /// <summary>
        /// Passes every dependency to the base class unchanged; this class adds only its own
        /// logger.
        /// </summary>
        public GenerateSalesReport(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory,
            ListingManager listingManager, Core.Api api)
        : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            // Assigned after the base constructor has run, so _log is typed to this class rather
            // than the base.
            _log = GetLogger<GenerateSalesReport>();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Entry point for a raw queue payload: logs it, deserializes it with Newtonsoft.Json and
        /// hands the typed message to the overload below.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
            QueueMessage qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the whole job for one message. Exceptions from any step, including validation, are
        /// caught here rather than rethrown, and the finally block always records completion.
        /// </summary>
        public async Task RunAsync(QueueMessage qm)
        {
            try
            {
                // Init is expected to populate queueMessage; if it leaves it null the method
                // returns at once, and the finally block still runs because return inside try does
                // not skip it.
                await Init(qm).ConfigureAwait(false);
                if (queueMessage == null)
                    return;

                // Throws when the request is invalid, which sends control straight to the catch
                // block with userError already set.
                ValidateRequest();

                // Because we need info about all eBay accounts, we keep the index of eBayUserId in a Dictionary. 
                // This is to avoid multiple iterations of the Linq list that we can get from DB
                Dictionary<string, eBaySellerAccount> mapOfAccountByUserId = new Dictionary<string, eBaySellerAccount>();
                // Dictionary.Add throws on a duplicate key, so two accounts with the same UserId
                // abort the run through the catch block; the same holds for consignor and policy
                // ids below.
                List<eBaySellerAccount> eBaySellerAccounts = await db.GetAlleBaySellerAccounts(queueMessage.CustomerId)
                    .ConfigureAwait(false);
                foreach (eBaySellerAccount account in eBaySellerAccounts)
                    mapOfAccountByUserId.Add(account.UserId, account);

                // Because we need info about all Consignors, we keep the index of ConsignorId in a Dictionary. 
                // This is to avoid multiple iterations of the Linq list that we can get from DB
                Dictionary<long, Consignor> mapOfConsignorById = new Dictionary<long, Consignor>();
                List<Consignor> consignors = await db.GetAllConsignors(queueMessage.CustomerId)
                    .ConfigureAwait(false);
                foreach (Consignor consignor in consignors)
                    mapOfConsignorById.Add(consignor.ConsignorId, consignor);

                // Because we need info about all ConsignorPolicies, we keep the index of ConsignorPolicyId in a Dictionary. 
                // This is to avoid multiple iterations of the Linq list that we can get from DB
                Dictionary<long, ConsignorPolicy> mapOfConsignorPolicyById = new Dictionary<long, ConsignorPolicy>();
                List<ConsignorPolicy> consignorPolicies = await db.GetAllConsignorPolicies(queueMessage.CustomerId)
                    .ConfigureAwait(false);
                foreach (var consignorPolicy in consignorPolicies)
                    mapOfConsignorPolicyById.Add(consignorPolicy.ConsignorPolicyId, consignorPolicy);

                Dictionary<string, List<SalesReportLineItem>> salesReportLineItems =
                    new Dictionary<string, List<SalesReportLineItem>>();
                // The filters in the request (seller user id, consignor id, paid-only flag) are
                // passed to the query, and the same values are passed again to SaveSalesReport so
                // the saved report matches them.
                List<Transaction> transactions = await db.GetAllTransactionsInDateRange(queueMessage.CustomerId, queueMessage.StartDate,
                    queueMessage.EndDate, queueMessage.eBayUserId, queueMessage.ConsignorId, queueMessage.OnlyPaidConsignors)
                    .ConfigureAwait(false);

                // Transactions are processed one at a time because each one awaits several
                // database reads while its computed fields are being built.
                foreach (Transaction transaction in transactions)
                {
                    SalesReportLineItem? srli = await GetSalesReportAsync(queueMessage.CustomerId, transaction,
                         mapOfAccountByUserId, mapOfConsignorById, mapOfConsignorPolicyById)
                        .ConfigureAwait(false);
                    // A null result means the transaction was skipped: its seller account is
                    // unknown or its listing is not in the database.
                    if (srli != null)
                    {
                        // Since Orders can have multiple transactions, we want to use Order_LineItem_ID as the index
                        List<SalesReportLineItem>? orders;
                        // The first line item for a key creates a one-element list; later items
                        // with the same key are appended, so the map holds every line item of the
                        // order line.
                        if (salesReportLineItems.TryGetValue(srli.OrderLineItemId, out orders))
                            orders.Add(srli);
                        else
                            salesReportLineItems.Add(srli.OrderLineItemId, new List<SalesReportLineItem>(1) { srli });
                    }
                }

                // Saves the grouped line items together with the filters that produced them.
                await db.SaveSalesReport(queueMessage.CustomerId, salesReportLineItems, queueMessage.eBayUserId, queueMessage.ConsignorId, queueMessage.OnlyPaidConsignors);

                // Only user-initiated requests get a notification email, and only when the
                // customer record can be found.
                if (queueMessage.IsUserInitiated)
                {
                    Customer? customer = await db.GetOnlineOrDesktopCustomerById(queueMessage.CustomerId)
                        .ConfigureAwait(false);
                    if (customer != null)
                        await SendSalesReportGeneratedEmailToCustomer(customer,
                           queueMessage).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // HandleException returns the value stored as codingError, which the finally block
                // passes on; a validation failure reaches here too, alongside the userError set
                // earlier.
                codingError = await HandleException(queueMessage, e)
                    .ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, on early return and after a caught exception, so every message
                // is marked completed with whichever error fields were set.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns a partially computed SalesReportLineItem.
        /// The remaining details like Carrier/SalesPerson etc will be computed by the UI
        /// </summary>
        private async Task<SalesReportLineItem?> GetSalesReportAsync(string customerId, Transaction transaction,
            Dictionary<string, eBaySellerAccount> mapOfAccountByUserId,
             Dictionary<long, Consignor> mapOfConsignorById,
            Dictionary<long, ConsignorPolicy> mapOfConsignorPolicyById)
        {
            // Pulls the transaction fields used more than once below into locals.
            string itemId = transaction.ItemId;
            string sellerUserId = transaction.SellerUserId;
            long? consignorId = transaction.ConsignorId;
            long? consignorPolicyId = transaction.ConsignorPolicyId;
            eBaySellerAccount? eBaySellerAccount = null;
            Listing? listing;

            // A blank seller user id is allowed and leaves the account null. A non-blank id
            // missing from the map drops the whole transaction.
            if (!string.IsNullOrWhiteSpace(sellerUserId))
            {
                eBaySellerAccount? _eBaySellerAccount;
                if (!mapOfAccountByUserId.TryGetValue(sellerUserId, out _eBaySellerAccount))
                    return null;
                eBaySellerAccount = _eBaySellerAccount;
            }

            Consignor? consignor = null;
            ConsignorPolicy? consignorPolicy = null;
            Consignor? _consignor;
            // Missing consignors or policies do not drop the transaction; their names simply stay
            // null in the line item.
            if (consignorId.HasValue && consignorId.Value > 0 &&
                mapOfConsignorById.TryGetValue(consignorId.Value, out _consignor))
                consignor = _consignor;

            ConsignorPolicy? _consignorPolicy;
            if (consignorPolicyId.HasValue && consignorPolicyId.Value > 0 && mapOfConsignorPolicyById.TryGetValue(consignorPolicyId.Value, out _consignorPolicy))
                consignorPolicy = _consignorPolicy;

            // If item is not found in eBay Account database, skip this and move on.
            listing = await db.GetListingByIdAsync(customerId, 0, false, itemId, null, null).ConfigureAwait(false);
            // Returning here skips the transaction before any computed fields are written onto it.
            if (listing == null)
                return null; //just skip this record since no listing found in database

            // Must run before the line item is built, because the initializer below copies the
            // CMP_ fields and ItemCost that this call writes onto the transaction.
            await UpdateAllComputedFieldsForTransactionsOfOrderAsync(customerId, transaction, listing)
                .ConfigureAwait(false);

            // OrderSubTotal is unit price times quantity, e.g. 12.50 × 2 = 25.00. IsConsignorSale
            // depends only on a positive consignor id, even when that consignor was not found in
            // the map.
            var srli = new SalesReportLineItem()
            {
                SellerUserId = transaction.SellerUserId,
                OrderLineItemId = transaction.OrderLineItemId,
                ItemId = transaction.ItemId,
                TransactionId = transaction.TransactionId,
                OrderId = transaction.OrderId,
                SaleDate = transaction.CreatedDate,
                ListingSiteId = transaction.ListingSiteId,
                Currency = transaction.Currency,
                Quantity = transaction.QuantityPurchased,
                OrderSubTotal = transaction.TransactionPrice * transaction.QuantityPurchased,

                ItemCost = transaction.ItemCost,
                CMP_ShippingServiceCost = transaction.CMP_ShippingServiceCost,
                CMP_SalesTaxAmount = transaction.CMP_SalesTaxAmount,
                CMP_AdjustmentAmount = transaction.CMP_AdjustmentAmount,

                CMP_TotaleBayFees = transaction.CMP_TotaleBayFees,
                CMP_PayPalFees = transaction.CMP_PaypalFees,
                CMP_FinalValueFee = transaction.CMP_FinalValueFee,
                CMP_HandlingCostToSeller = transaction.CMP_HandlingCostToSeller,
                CMP_ShippingCostToSeller = transaction.CMP_ShippingCostToSeller,

                IsConsignorSale = (consignorId.HasValue && consignorId.Value > 0),
                ConsignorId = consignorId,
                ConsignorName = consignor?.ConsignorName,
                IsConsignorPaid = transaction.IsConsignorPaid,
                ConsignorPolicyId = consignorPolicyId,
                PolicyName = consignorPolicy?.PolicyName,
                AmountToChargeForEachListing = consignorPolicy?.AmountToChargeForEachListing,

                CheckoutStatus_Status = transaction.CheckoutStatus_Status,

                Name = transaction.Name,
                Street = transaction.Street,
                Street1 = transaction.Street1,
                Street2 = transaction.Street2,
                CityName = transaction.CityName,
                StateOrProvince = transaction.StateOrProvince,
                CountryName = transaction.CountryName,
                PostalCode = transaction.PostalCode,
                Phone = transaction.Phone,
                BuyerEmailAddress = transaction.BuyerEmailAddress,
                ItemTitle = transaction.Title,
                SKU = transaction.Sku,
                SellerEmailAddress = eBaySellerAccount?.Email
            };

            // set the Kind as UTC so that when it displays the result to the user it will do the needful
            srli.SaleDate = DateTime.SpecifyKind(srli.SaleDate, DateTimeKind.Utc);

            // Commission fields are filled only when a consignor policy was found and one of its
            // rates is selected. Otherwise the line item keeps only the copied values.
            if (consignorPolicy != null)
            {
                // Rates are tested in list order and the first match wins. For tiers ending at
                // 100, 500 and an open tier, a sale of 250 skips the first (250 > 100) and takes
                // the second (250 ≤ 500).
                ConsignorPolicyRate? consignorPolicyRate = null;
                // select the Rate that will be used
                foreach (ConsignorPolicyRate cpr in consignorPolicy.ConsignorPolicyRates)
                {
                    // A rate with no ending amount, or an ending amount of zero, is treated as
                    // open-ended and wins at once, even if tiers with limits come after it.
                    if (!cpr.EndingSaleAmount.HasValue || cpr.EndingSaleAmount.Value == 0)
                    {
                        consignorPolicyRate = cpr;
                        break;
                    }
                    // Each rate chooses which sale amount is compared with its ending amount: the
                    // total excluding taxes when buyer-paid shipping counts, otherwise the order
                    // subtotal.
                    if (cpr.SaleAmountIncludesBuyerPaidShipping)
                    {
                        if (srli.TotalInExcludingTaxes <= cpr.EndingSaleAmount.GetValueOrDefault(decimal.MinValue) && cpr.EndingSaleAmount.HasValue)
                        {
                            consignorPolicyRate = cpr;
                            break;
                        }
                    }
                    else
                    {
                        if (srli.OrderSubTotal <= cpr.EndingSaleAmount.GetValueOrDefault(decimal.MinValue) && cpr.EndingSaleAmount.HasValue)
                        {
                            consignorPolicyRate = cpr;
                            break;
                        }
                    }
                }

                decimal totalExpenses;
                // When no rate matches, the policy type, commission and payout stay unset, and the
                // listing fee and payable amount below are skipped as well.
                if (consignorPolicyRate != null)
                {
                    srli.PolicyType = consignorPolicyRate.PolicyType;
                    srli.PercentOrAmount = consignorPolicyRate.PercentOrAmount;
                    srli.AdditionalAmountToChargeForPercentBasedSlabRate = consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero;

                    // FixedAmount uses PercentOrAmount as the commission. FixedAmountPlusExpenses
                    // adds TotalOut to it, minus the seller's shipping cost when the rate excludes
                    // shipping. For example, 5 + 30 − 10 = 25.
                    if (consignorPolicyRate.PolicyType == PolicyTypeEnum.FixedAmount)
                    {
                        // fixed amount, not dependent on sales amount or expenses
                        srli.ConsignorCommission = consignorPolicyRate.PercentOrAmount;
                    }
                    else if (consignorPolicyRate.PolicyType == PolicyTypeEnum.FixedAmountPlusExpenses)
                    {
                        // fixed amount plus expenses
                        if (consignorPolicyRate.ExcludeShippingIncurredFromExpenses)
                            srli.ConsignorCommission = consignorPolicyRate.PercentOrAmount + srli.TotalOut - srli.CMP_ShippingCostToSeller;
                        else
                            srli.ConsignorCommission = consignorPolicyRate.PercentOrAmount + srli.TotalOut;
                    }
                    else if (consignorPolicyRate.PolicyType == PolicyTypeEnum.FixedPercentage)
                    {
                        // shipping included or not based on policy
                        if (consignorPolicyRate.SaleAmountIncludesBuyerPaidShipping)
                            srli.SaleAmountUsedForCalculatingCommission = srli.TotalInExcludingTaxes;
                        else
                            srli.SaleAmountUsedForCalculatingCommission = srli.OrderSubTotal;

                        // The percentage is rounded to 2 decimals, and midpoints go to the even
                        // value. For example, 10.10 × 12.5 / 100 = 1.2625 becomes 1.26. The
                        // additional slab amount is added after rounding.
                        srli.ConsignorCommission = (consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero) +
                            Math.Round(srli.SaleAmountUsedForCalculatingCommission.Value * consignorPolicyRate.PercentOrAmount / 100, 2);
                    }
                    else if (consignorPolicyRate.PolicyType == PolicyTypeEnum.FixedPercentagePlusExpenses)
                    {
                        // same as FixedPercentage except expenses amount added to Transaction Log table

                        totalExpenses = srli.TotalOut;
                        // The percentage is taken on the sale amount after expenses are removed.
                        // For a 200 subtotal, TotalOut 30 and shipping 10 excluded, the expenses
                        // counted are 20 and the base is 180.
                        if (consignorPolicyRate.SaleAmountIncludesBuyerPaidShipping)
                        {
                            if (consignorPolicyRate.ExcludeShippingIncurredFromExpenses)
                                srli.SaleAmountUsedForCalculatingCommission = srli.TotalInExcludingTaxes - (totalExpenses - srli.CMP_ShippingCostToSeller);
                            else
                                srli.SaleAmountUsedForCalculatingCommission = srli.TotalInExcludingTaxes - totalExpenses;
                        }
                        else
                        {
                            if (consignorPolicyRate.ExcludeShippingIncurredFromExpenses)
                                srli.SaleAmountUsedForCalculatingCommission = srli.OrderSubTotal - (totalExpenses - srli.CMP_ShippingCostToSeller);
                            else
                                srli.SaleAmountUsedForCalculatingCommission = srli.OrderSubTotal - totalExpenses;
                        }

                        // The same expenses are added back after the percentage. Continuing the
                        // example at 10%: 18 + 20 = 38. Without the exclusion: base 170, 17 + 30 =
                        // 47. Any slab amount is added outside the rounding.
                        if (consignorPolicyRate.ExcludeShippingIncurredFromExpenses)
                            srli.ConsignorCommission = (consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero) +
                                Math.Round((srli.SaleAmountUsedForCalculatingCommission.Value * consignorPolicyRate.PercentOrAmount / 100) + 
                                    (totalExpenses - srli.CMP_ShippingCostToSeller), 2);
                        else
                            srli.ConsignorCommission = (consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero) +
                                Math.Round((srli.SaleAmountUsedForCalculatingCommission.Value * consignorPolicyRate.PercentOrAmount / 100) + 
                                    totalExpenses, 2);
                    }
                    else if (consignorPolicyRate.PolicyType == PolicyTypeEnum.FixedPercentageOfTotalSaleValePlusExpenses)
                    {
                        // Unlike the previous type, the percentage here is taken on the full sale
                        // amount, not on the amount net of expenses.
                        if (consignorPolicyRate.SaleAmountIncludesBuyerPaidShipping)
                            srli.SaleAmountUsedForCalculatingCommission = srli.TotalInExcludingTaxes;
                        else
                            srli.SaleAmountUsedForCalculatingCommission = srli.OrderSubTotal;
                        totalExpenses = srli.TotalOut;

                        // For example, a 200 subtotal, TotalOut 30 and 10% give 20 + 30 = 50, or
                        // 20 + 20 = 40 when a shipping cost of 10 is excluded.
                        if (consignorPolicyRate.ExcludeShippingIncurredFromExpenses)
                            srli.ConsignorCommission = (consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero) +
                            Math.Round((srli.SaleAmountUsedForCalculatingCommission.Value * consignorPolicyRate.PercentOrAmount / 100) +
                                (totalExpenses - srli.CMP_ShippingCostToSeller), 2);
                        else
                            srli.ConsignorCommission = (consignorPolicyRate.AdditionalAmountToChargeForPercentBasedSlabRate ?? decimal.Zero) +
                            Math.Round((srli.SaleAmountUsedForCalculatingCommission.Value * consignorPolicyRate.PercentOrAmount / 100) +
                                totalExpenses, 2);
                    }
                }

                // Add listing fee, if applicable
                if (consignorPolicyRate != null && srli.AmountToChargeForEachListing.HasValue && (srli.AmountToChargeForEachListing.Value > decimal.Zero))
                {
                    // An item counts as listed once, plus once for each relist found by following
                    // the relist chain.
                    srli.NumTimesListed = 1 + await GetNumberOfTimesItemWasRelistedAsync(customerId, itemId)
                        .ConfigureAwait(false);
                    // For example, an item relisted twice with a listing charge of 0.50 adds 3 ×
                    // 0.50 = 1.50 to the commission.
                    srli.ConsignorCommission += srli.NumTimesListed * srli.AmountToChargeForEachListing.Value;
                }

                if (consignorPolicyRate != null)
                {
                    // The payout uses the same sale amount the rate was matched against. For
                    // example, a 200 subtotal less a 38 commission leaves 162.
                    if (consignorPolicyRate.SaleAmountIncludesBuyerPaidShipping)
                        srli.AmountPayableToConsignor = srli.TotalInExcludingTaxes - srli.ConsignorCommission;
                    else
                        srli.AmountPayableToConsignor = srli.OrderSubTotal - srli.ConsignorCommission;
                }
            }

            return srli;
        }

        /// <summary>
        /// Splits the order-level and listing-level amounts of one transaction down to that
        /// transaction and stores the rounded results in its CMP_ fields and ItemCost. It writes to
        /// the Transaction object passed in and returns nothing.
        /// </summary>
        private async Task UpdateAllComputedFieldsForTransactionsOfOrderAsync(string customerId, Transaction transaction, Listing? listing)
        {
            string orderLineItemId = transaction.OrderLineItemId;
            string itemId = transaction.ItemId;
            DateTime? dtOfFirstSale = null; //We can have multiple orders for same listing, but we compute the fees only after the listing was sold

            // We map each entry_type with amount paid for it, txn_entry_type and transaction_date-time
            List<AccountEntry> accountEntries = await db.GetAllAccountEntriesForItem(customerId, itemId);

            double totaleBayFeeForListing = 0;
            double totaleBayFeeForThisTransaction = 0;
            double totalCostOfLabelPrinting = 0;
            double cmp_FinalValueFee = 0;
            double paypalFeesForOrder = 0;

            // The order's payment fee minus its refunded fee; this net amount is later scaled to
            // this transaction's share of the subtotal.
            paypalFeesForOrder += Convert.ToDouble(transaction.PaymentTotals_FeeOrCreditAmount);
            paypalFeesForOrder -= Convert.ToDouble(transaction.RefundTotals_FeeOrCreditAmount);

            foreach (var accEntry in accountEntries)
            {
                // Entries without a gross amount are ignored, as are entries tied to a different
                // order line item.
                if (accEntry.GrossDetailAmount.HasValue)
                {
                    //GrossDetailAmount often is in USD, but the transaction price is in the transaction's currency,
                    //so we need to compute the amounts in terms of the transaction currency
                    double grossDetailAmountConverted = 0;
                    // A conversion rate divides the gross amount. For example, 10.00 at a rate of
                    // 1.25 becomes 8.00.
                    if (accEntry.ConversionRate.HasValue)
                    {
                        grossDetailAmountConverted += Convert.ToDouble(accEntry.GrossDetailAmount) / Convert.ToDouble(accEntry.ConversionRate);
                    }
                    else
                    {
                        grossDetailAmountConverted += Convert.ToDouble(accEntry.GrossDetailAmount);
                    }

                    DateTime entryDate = Convert.ToDateTime(accEntry.Date);
                    entryDate = DateTime.SpecifyKind(entryDate, DateTimeKind.Utc);

                    string entryType = accEntry.EntryType;
                    string itmOrderLineItemId = accEntry.OrderLineItemId;

                    // An entry with an order id but no line item id is split by this line item's
                    // share of the order total. For example, a fee of 6 on an order with totals
                    // 100 and 50, where 50 is this line, gives 6 / 150 × 50 = 2.
                    if (string.IsNullOrWhiteSpace(itmOrderLineItemId) && !string.IsNullOrWhiteSpace(accEntry.OrderId))
                    {
                        // Sum of all Transaction Price of this TransactionLog entry
                        List<Transaction> txns = await db.GetAllTransactionsByOrderIdAsync(customerId,
                            accEntry.OrderId)
                             .ConfigureAwait(false);
                        decimal totalTxnPriceOfOrderId = 0;
                        decimal totalTxnPriceOfOrderId_ThisItem = 0;
                        foreach (Transaction txn in txns)
                        {
                            totalTxnPriceOfOrderId += txn.Total;
                            if (txn.OrderLineItemId == orderLineItemId)
                                totalTxnPriceOfOrderId_ThisItem += txn.Total;
                        }

                        // An order whose transactions total zero or less contributes nothing,
                        // which avoids dividing by zero.
                        if (totalTxnPriceOfOrderId > 0)
                            totaleBayFeeForThisTransaction += grossDetailAmountConverted / (double)totalTxnPriceOfOrderId * (double)totalTxnPriceOfOrderId_ThisItem;
                    }
                    else if (string.IsNullOrWhiteSpace(itmOrderLineItemId))
                    {
                        // Entries with neither id are listing-level; only those whose type
                        // contains "Label" count as label printing cost.
                        if (entryType.Contains("Label"))
                        {
                            //label printing cost we factor only for sold items
                            if (!dtOfFirstSale.HasValue)
                            {
                                // The first-sale date is read at most once per call and reused for
                                // later label entries.
                                dtOfFirstSale = await db.GetDateOfFirstSaleFromItem(customerId, itemId)
                                    .ConfigureAwait(false);
                            }

                            // Label costs dated before the first sale are dropped. If no
                            // first-sale date exists, the lifted comparison with null is false, so
                            // none are counted.
                            if (entryDate >= dtOfFirstSale)
                            {
                                totalCostOfLabelPrinting += grossDetailAmountConverted;
                            }
                        }
                        else
                        {
                            totaleBayFeeForListing += grossDetailAmountConverted;
                        }
                    }
                    else if (itmOrderLineItemId.Equals(orderLineItemId))
                    {
                        // Transaction Log tab, there are 2 fees for final value fee : eBayFinalValueFee and InsertionFee.
                        // According to rule :The commission is computed on Final Value fee for item sold using best-offer 
                        cmp_FinalValueFee += grossDetailAmountConverted;
                    }
                }
            }

            //Transaction Price: Equal to the price of the item being purchased from the store.
            double trans_SubTotal = Convert.ToDouble(transaction.TransactionPrice) * Convert.ToInt32(transaction.QuantityPurchased);
            double cmp_ShippingServiceCost = 0;
            double cmp_AdjustmentAmount = 0;
            if (Convert.ToDouble(transaction.Subtotal) > 0)
            {
                // Order-level shipping and adjustment are scaled by this transaction's share of
                // the order subtotal. For example, shipping 12 on a subtotal of 60, where this
                // line is 20, gives 4. A non-positive subtotal leaves both at zero.
                cmp_ShippingServiceCost = Convert.ToDouble(transaction.ShippingServiceCost) / Convert.ToDouble(transaction.Subtotal) * trans_SubTotal;
                cmp_AdjustmentAmount = Convert.ToDouble(transaction.O_AdjustmentAmount) / Convert.ToDouble(transaction.Subtotal) * trans_SubTotal;
            }
            // Sales tax is split the same way by a helper that recomputes the order total from its
            // transactions.
            double cmp_SalesTaxAmount = await ComputeSalesTaxForTransactionsOfOrderAsync(customerId, transaction)
                 .ConfigureAwait(false);

            //Sales_tax/ AdjustmentAmount USED
            double cmp_TotaleBayFees = Convert.ToDouble(transaction.AdjustmentAmount);

            double cmp_HandlingCostToSeller = 0;
            double cmp_ShippingCostToSeller = 0;
            int quantityOfItem = 0;
            if (listing != null)
            {
                // Units sold come from the listing itself when it has no variations, and otherwise
                // from the sum over its variations. A null listing gives zero.
                if (listing.Variations == null || listing.Variations.Count == 0)
                    quantityOfItem = listing.QuantitySold.GetValueOrDefault();
                else
                    quantityOfItem = GetQuantitySoldForAllVariations(listing);
            }

            // Total eBay selling fees for this transaction
            cmp_TotaleBayFees = totaleBayFeeForThisTransaction;
            // Listing-level fees and label costs are spread per unit sold. For example, fees of 9
            // over 3 units, with 1 unit in this transaction, give 3. With zero units sold, neither
            // is added.
            if (quantityOfItem > 0)
            {
                cmp_TotaleBayFees += totaleBayFeeForListing / quantityOfItem * Convert.ToInt32(transaction.QuantityPurchased);
                cmp_ShippingCostToSeller = totalCostOfLabelPrinting / quantityOfItem * Convert.ToInt32(transaction.QuantityPurchased);
            }

            double cmp_PaypalFees = 0;
            // PayPal fees, handling cost and actual shipping are each scaled by the same subtotal
            // share and stay zero when the order subtotal is not positive.
            if (Convert.ToDouble(transaction.Subtotal) > 0)
                cmp_PaypalFees = paypalFeesForOrder / Convert.ToDouble(transaction.Subtotal) * trans_SubTotal;
            double cmp_ActualHandlingCost = 0;
            if (Convert.ToDouble(transaction.Subtotal) > 0)
                cmp_ActualHandlingCost = Convert.ToDouble(transaction.O_ActualHandlingCost) / Convert.ToDouble(transaction.Subtotal) * trans_SubTotal;
            double cmp_ActualShippingCost = 0;
            // The per-unit label cost is added to the order's actual shipping cost before the sum
            // is scaled by this transaction's share.
            if (Convert.ToDouble(transaction.Subtotal) > 0)
                cmp_ActualShippingCost = (cmp_ShippingCostToSeller + Convert.ToDouble(transaction.O_ActualShippingCost)) / Convert.ToDouble(transaction.Subtotal) * trans_SubTotal;

            // Each value is rounded to 2 decimals as a double, with midpoints to even by default,
            // then cast to decimal. Handling and shipping to seller take the actual-cost figures
            // computed just above.
            transaction.CMP_ShippingServiceCost = (decimal)Math.Round(cmp_ShippingServiceCost, 2);
            transaction.CMP_AdjustmentAmount = (decimal)Math.Round(cmp_AdjustmentAmount, 2);
            transaction.CMP_SalesTaxAmount = (decimal)Math.Round(cmp_SalesTaxAmount, 2);
            transaction.CMP_TotaleBayFees = (decimal)Math.Round(cmp_TotaleBayFees, 2);
            transaction.CMP_FinalValueFee = (decimal)Math.Round(cmp_FinalValueFee, 2);
            transaction.CMP_PaypalFees = (decimal)Math.Round(cmp_PaypalFees, 2);
            transaction.CMP_HandlingCostToSeller = (decimal)Math.Round(cmp_ActualHandlingCost, 2);
            transaction.CMP_ShippingCostToSeller = (decimal)Math.Round(cmp_ActualShippingCost, 2);
            // ItemCost is rounded to 2 decimals, and midpoints go to the even value.
            if (listing != null)
                transaction.ItemCost = Math.Round(listing.AverageUnitCost * Convert.ToInt32(transaction.QuantityPurchased), 2);
        }

        /// <summary>
        /// Adds up QuantitySold across the listing's variations, treating a null quantity as zero.
        /// </summary>
        private static int GetQuantitySoldForAllVariations(Listing listing)
        {
            int totalVariationsSold = 0;
            foreach (ListingVariation variation in listing.Variations)
            {
                totalVariationsSold += variation.QuantitySold.HasValue ? variation.QuantitySold.Value : 0;
            }

            return totalVariationsSold;
        }

        /// <summary>
        /// Follows the RelistedItemId chain from the given item, counting hops. For example, A
        /// relisted as B and B relisted as C returns 2.
        /// </summary>
        private async Task<int> GetNumberOfTimesItemWasRelistedAsync(string customerId, string itemId)
        {
            // Check to see if this listing was relisted and if the original listing was a consignor item and if there is a listing charge
            // if yes, add the listing price * number of times relisted
            // Note that even if the user uses end-and-relist instead of relist, we save the new itemId in the RelistedItemId field
            int numOfTimesRelisted = 0;
            Listing? listing;
            while (true)
            {
                listing = await db.GetListingByIdAsync(customerId, 0, false, itemId, null, null)
                    .ConfigureAwait(false);
                // The walk stops at the first listing that is missing or has a blank
                // RelistedItemId.
                if (listing == null || string.IsNullOrWhiteSpace(listing.RelistedItemId))
                    break;

                itemId = listing.RelistedItemId;
                numOfTimesRelisted++;
            }
            return numOfTimesRelisted;
        }

        /// <summary>
        /// Splits the order's sales tax by this transaction's share of the order's price × quantity
        /// total, rounded to 2 decimals.
        /// </summary>
        private async Task<double> ComputeSalesTaxForTransactionsOfOrderAsync(string customerId, Transaction transaction)
        {
            double salesTaxAmount = 0;
            salesTaxAmount = Convert.ToDouble(transaction.SalesTaxAmount);

            List<Transaction> txns = await db.GetAllTransactionsByOrderIdAsync(customerId, transaction.OrderId)
                .ConfigureAwait(false);
            double totaleBayFeeForOrder = 0;
            foreach (Transaction txn in txns)
            {
                totaleBayFeeForOrder += Convert.ToDouble(txn.TransactionPrice) * Convert.ToInt32(txn.QuantityPurchased);
            }
            //Current transaction subtotal
            double totalForThisTransaction = Convert.ToDouble(transaction.TransactionPrice) * Convert.ToInt32(transaction.QuantityPurchased);
            // For example, tax 9 on an order of 60 + 30, where this transaction is 30, gives 9 ×
            // 30 / 90 = 3. An order summing to zero gives 0.
            double cmp_SalesTaxAmount = totaleBayFeeForOrder != 0 ? salesTaxAmount * (totalForThisTransaction / totaleBayFeeForOrder) : 0;
            return Math.Round(cmp_SalesTaxAmount, 2);
        }

        /// <summary>
        /// Checks are made in order and only the first failure is recorded: missing start, missing
        /// end, then start after end.
        /// </summary>
        private void ValidateRequest()
        {
            if (queueMessage.StartDate == null)
                userError = queueMessage.CreateUserError(localizer["Start date must be specified"]);
            else if (queueMessage.EndDate == null)
                userError = queueMessage.CreateUserError(localizer["End date must be specified"]);
            else if (queueMessage.StartDate > queueMessage.EndDate)
                userError = queueMessage.CreateUserError(localizer["Start date can not be after the End (or current) date"]);

            // Throws whenever userError is non-null, whichever step set it, joining its messages
            // with commas into the exception text.
            if (userError != null)
                throw new Exception(string.Join(",", userError.Errors));
        }

        /// <summary>
        /// Builds a fixed HTML notification and returns the send task without awaiting it; the
        /// caller awaits it.
        /// </summary>
        private static Task<bool> SendSalesReportGeneratedEmailToCustomer(Customer customer, QueueMessage queueMessage)
        {
            SendEmailRequest sendEmailRequest = new SendEmailRequest
            {
                From = "support@shelfmate.example",
                To = customer.EmailAddress,
                Cc = "support@shelfmate.example",
                Subject = "Sales Report successfully generated",
                IsHtml = true
            };
            StringBuilder emailBody = new StringBuilder();
            emailBody.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");
            emailBody.Append("<div style='text-align:center;' >");
            emailBody.Append("<img src='https://shelfmate.example/assets/media/logo.svg' /><p/><hr/>");
            emailBody.Append("</div>");
            emailBody.Append("<div style='background-color: wheat;padding:20px;'>");
            // The customer's first name is inserted into the markup as stored.
            emailBody.Append($"Hello <strong> {customer.FirstName} </strong>,<p/><p/>");

            emailBody.Append("Your request to generate sales report is now complete.<p/>");
            emailBody.Append("The report was generated based on the following parameters you specified:<p/>");
            // Dates use the current culture's short date format ("d"). Any filter not given shows
            // as "Not specified", so the email echoes exactly what the request contained.
            emailBody.Append($"Start date: {queueMessage.StartDate?.ToString("d") ?? "Not specified"}<p/>");
            emailBody.Append($"End date: {queueMessage.EndDate?.ToString("d") ?? "Not specified"}<p/>");
            emailBody.Append($"eBay User Id: {(string.IsNullOrWhiteSpace(queueMessage.eBayUserId) ? "Not specified" : queueMessage.eBayUserId)}<p/>");
            emailBody.Append($"Consignor Id: {queueMessage.ConsignorId?.ToString() ?? "Not specified"}<p/>");

            emailBody.Append("You can view the sales report and/or export it to Excel.<p/><p/>");

            emailBody.Append($"If you need any assistance, simply send an email to support@shelfmate.example<p/>");
            emailBody.Append($"-Shelfmate Support Team<p/>");
            emailBody.Append($"<a href='https://shelfmate.example'>Shelfmate Website</a><p/>");
            emailBody.Append($"<a href='https://facebook.example/shelfmate'>Facebook</a><p/>");
            emailBody.Append($"<a href='https://twitter.example/shelfmate'>Twitter</a><p/><p/>");
            emailBody.Append("PS: <strong>To avoid the possibility of not receiving emails from us, ");
            emailBody.Append("please add our domain shelfmate.example to your contact list</strong>.<p/>");

            emailBody.Append("</div>");
            emailBody.Append("</td></tr></table></body></html>");

            // The finished body is attached only after all parts have been appended, and the
            // request is then passed to the shared email helper.
            sendEmailRequest.MessageBody = emailBody.ToString();
            return UtilsType.SendEmail(sendEmailRequest);
        }
        #endregion
    }
}
