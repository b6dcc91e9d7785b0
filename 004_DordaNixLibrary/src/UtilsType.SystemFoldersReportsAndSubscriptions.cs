using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library
{
    public static partial class UtilsType
    {
        #region System folder where clauses

        private static string IsUnset(string field) => $"(NOT IS_DEFINED(c.{field}) OR IS_NULL(c.{field}))";
        private static string IsBlank(string field) => $"(NOT IS_DEFINED(c.{field}) OR IS_NULL(c.{field}) OR c.{field} = '')";
        private static string UtcLiteral(DateTime dateTime) => $"'{dateTime.ToUniversalTime():O}'";

        /// <summary>
        /// The Cosmos SQL condition of a built-in listing or template folder; the same folders and
        /// conditions as the MongoDB filters. A folder without a condition (All, or an unknown id) gives 1=1, so callers can append to it.
        /// </summary>
        public static string GetWhereClauseForListingSystemFolderAsync(string customerId, bool isTemplate, long systemFolderId)
        {
            var now = UtcLiteral(DateTime.UtcNow);
            const string notArchived = "c.IsArchived = false";
            var active = $"c.ListingStatus = '{ListingStatusCodeType.Active}'";
            var closed = $"c.ListingStatus IN ('{ListingStatusCodeType.Ended}', '{ListingStatusCodeType.Completed}')";
            var notLiveOrClosed = $"({IsBlank("ListingStatus")} OR {closed})";
            if (isTemplate)
            {
                return systemFolderId switch
                {
                    2 => notArchived,
                    8 => $"{notArchived} AND c.WaitingToUpload = false AND {IsUnset("DateLastListingCreated")} AND {IsUnset("ScheduleTime")}",
                    6 => $"{notArchived} AND c.WaitingToUpload = true",
                    10 => $"{notArchived} AND c.NumPictures = 0",
                    11 => $"{notArchived} AND c.ScheduleTime > {now} AND {IsUnset("WLScheduleProcessedOn")} AND {IsBlank("SubmissionError")}",
                    7 => $"{notArchived} AND NOT {IsUnset("DateLastListingCreated")}",
                    3 => $"{notArchived} AND NOT {IsBlank("SubmissionError")}",
                    4 => "c.IsArchived = true",
                    _ => "1=1"
                };
            }
            var scheduled = $"{notArchived} AND {notLiveOrClosed} AND c.ScheduleTime > {now} AND {IsUnset("WLScheduleProcessedOn")}";
            return systemFolderId switch
            {
                2 => notArchived,
                4 => $"{notArchived} AND c.WaitingToUpload = false AND ({IsUnset("ScheduleTime")} OR c.ScheduleTime < {now}) AND {IsBlank("ListingStatus")}",
                47 => $"{notArchived} AND c.WaitingToUpload = true",
                43 => $"{notArchived} AND c.ListingStatus = '' AND c.NumPictures = 0",
                5 => $"{notArchived} AND ({IsBlank("ListingStatus")} OR {active}) AND NOT {IsBlank("SubmissionError")}",
                6 => scheduled,
                15 => $"{scheduled} AND NOT {IsUnset("SubmitSequenceNumber")}",
                16 => $"{scheduled} AND {IsUnset("SubmitSequenceNumber")}",
                7 => $"{notArchived} AND {active}",
                33 => $"{notArchived} AND {active} AND c.HasUnansweredQuestions = true",
                17 => $"{notArchived} AND {active} AND c.ListingType = '{ListingTypeCodeType.FixedPriceItem}'",
                18 => $"{notArchived} AND {active} AND c.ListingType = '{ListingTypeCodeType.Auction}'",
                21 => $"{notArchived} AND {active} AND c.EndTime < {now}",
                19 => $"{notArchived} AND {active} AND (c.ReasonHideFromSearch = '{ReasonHideFromSearchCodeType.OutOfStock}' OR EXISTS(SELECT VALUE v FROM v IN c.Variations WHERE v.Quantity = 0))",
                20 => $"{notArchived} AND {active} AND NOT {IsBlank("PictureDetails_GalleryErrorInfo")}",
                8 => $"{notArchived} AND {closed}",
                9 => $"{notArchived} AND {closed} AND c.QuantitySold > 0",
                10 => $"{notArchived} AND {closed} AND c.QuantitySold = 0",
                32 => $"{notArchived} AND {closed} AND c.QuantitySold = 0 AND {IsBlank("RelistedItemId")}",
                3 => "c.IsArchived = true",
                _ => "1=1"
            };
        }

        /// <summary>
        /// The Cosmos SQL condition of a built-in sales folder: archived or not, paid/shipped state
        /// (cancelled orders left out) and 7-day age bands, as the MongoDB filters have them.
        /// </summary>
        public static string GetWhereClauseForSalesSystemFolderAsync(string customerId, long systemFolderId)
        {
            var utcNow = DateTime.UtcNow;
            string Base(bool isPaid, bool isShipped) =>
                $"c.IsArchived = false AND c.IsPaid = {(isPaid ? "true" : "false")} AND c.IsShipped = {(isShipped ? "true" : "false")}" +
                $" AND ({IsUnset("OrderStatus")} OR c.OrderStatus NOT IN ('{OrderStatusCodeType.Cancelled}', '{OrderStatusCodeType.CancelPending}'))";
            string Band(int fromWeek, int? toWeek) =>
                (fromWeek > 0 ? $" AND c.CreatedDate < {UtcLiteral(utcNow.AddDays(-7 * fromWeek))}" : string.Empty) +
                (toWeek.HasValue ? $" AND c.CreatedDate > {UtcLiteral(utcNow.AddDays(-7 * toWeek.Value))}" : string.Empty);
            return systemFolderId switch
            {
                1001 => "c.IsArchived = false",
                1002 => "c.IsArchived = true",
                1003 => Base(false, false),
                1004 => Base(true, false),
                1005 => Base(true, true),
                >= 1008 and <= 1012 => Base(false, false) + Band((int)systemFolderId - 1008, systemFolderId == 1012 ? null : (int)systemFolderId - 1007),
                >= 2002 and <= 2006 => Base(true, false) + Band((int)systemFolderId - 2002, systemFolderId == 2006 ? null : (int)systemFolderId - 2001),
                _ => "1=1"
            };
        }

        #endregion

        #region Listings and reports

        /// <summary>
        /// Drops the variation picture sets left without a picture (eBay takes no empty set), and
        /// keeps the list non-null.
        /// </summary>
        public static void FixVariationPictures(Listing listing)
        {
            listing.VariationPictures ??= new List<ListingVariationPicture>();
            listing.VariationPictures.RemoveAll(vp => vp == null || vp.Pictures == null || vp.Pictures.Count == 0);
        }

        /// <summary>
        /// The columns of the consignor report line items (SalesReportLineItem properties), in
        /// display order; hideCommission leaves out the commission and payable amount.
        /// </summary>
        public static List<ColumnProperty> CreateSalesReportColumns(bool hideCommission)
        {
            var columns = new List<ColumnProperty>();
            void Add(string propertyName, string columnTitle, DataTypeEnum dataType = DataTypeEnum.String)
                => columns.Add(new ColumnProperty { PropertyName = propertyName, ColumnTitle = columnTitle, DataType = dataType });
            Add(nameof(SalesReportLineItem.SaleDate), "Sale Date", DataTypeEnum.DateTime);
            Add(nameof(SalesReportLineItem.ConsignorName), "Consignor");
            Add(nameof(SalesReportLineItem.PolicyName), "Consignor Policy");
            Add(nameof(SalesReportLineItem.ItemTitle), "Title");
            Add(nameof(SalesReportLineItem.SKU), "SKU");
            Add(nameof(SalesReportLineItem.ItemId), "Item Id");
            Add(nameof(SalesReportLineItem.OrderId), "Order Id");
            Add(nameof(SalesReportLineItem.Currency), "Currency");
            Add(nameof(SalesReportLineItem.Quantity), "Quantity", DataTypeEnum.Quantity);
            Add(nameof(SalesReportLineItem.OrderSubTotal), "Sale Amount", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_ShippingServiceCost), "Shipping Charged", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_SalesTaxAmount), "Taxes Charged", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_AdjustmentAmount), "Adjustments", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.TotalIn), "Total Receipts", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_TotaleBayFees), "eBay Fees", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_FinalValueFee), "Final Value Fee", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_PayPalFees), "PayPal Fee", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.ItemCost), "Item Cost", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_HandlingCostToSeller), "Spent on Handling", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.CMP_ShippingCostToSeller), "Spent on Shipping", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.TotalOut), "Total Expenses", DataTypeEnum.Decimal);
            Add(nameof(SalesReportLineItem.NetReceipt), "Net Receipt", DataTypeEnum.Decimal);
            if (!hideCommission)
            {
                Add(nameof(SalesReportLineItem.ConsignorCommission), "Consignor Commission", DataTypeEnum.Decimal);
                Add(nameof(SalesReportLineItem.AmountPayableToConsignor), "Amount Payable to Consignor", DataTypeEnum.Decimal);
            }
            Add(nameof(SalesReportLineItem.IsConsignorPaid), "Is Consignor Paid?", DataTypeEnum.Boolean);
            return columns;
        }

        #endregion

        #region Subscriptions

        /// <summary>
        /// A plan name as PayPal item numbers and Stripe plans carry it (BEGINNER ... DIAMOND,
        /// ENTERPRISE_125 ...); WLMS is the active-listings plan billed as Platinum and the
        /// PayPal ENTERPRISE plan starts at Enterprise125.
        /// </summary>
        private static SubscriptionLevelEnum? GetSubscriptionLevelForPlanName(string? planName) => planName switch
        {
            null or "" or "NOLOGO" => null,
            "WLMS" => SubscriptionLevelEnum.Platinum,
            "ENTERPRISE" => SubscriptionLevelEnum.Enterprise125,
            _ => Enum.TryParse<SubscriptionLevelEnum>(planName.Replace("_", string.Empty), true, out var level) ? level : null
        };

        /// <summary>
        /// The lowest level whose quotas in the current plan (plan 4) cover the sites, accounts and
        /// active listings in use. Enterprise levels are looked up by their monthly amount, which is
        /// the number in their name.
        /// </summary>
        public static SubscriptionLevelEnum DetermineMinimumSubscriptionLevelNeeded(bool isDesktop, int numSites, int numAccounts, long numActiveListings)
        {
            foreach (var level in Enum.GetValues<SubscriptionLevelEnum>().Order())
            {
                var quotas = new Customer { IsDesktop = isDesktop, CurrentSubscriptionLevel = level };
                WLSharedApiServices.FinalizeSubscriptionBasedOnSubscriptionLevelPlan4(quotas, level >= SubscriptionLevelEnum.Enterprise125 ? (int)level : 0);
                if (numSites <= quotas.MaxNbrOfSitesAllowed && numAccounts <= quotas.MaxNbrOfeBayAccountsAllowed && numActiveListings <= quotas.MaxNbrOfActiveListingsAllowed)
                {
                    return level;
                }
            }
            return SubscriptionLevelEnum.Enterprise2000;
        }

        /// <summary>
        /// Adding the logo is allowed unless the customer has paid for no logo, which the caller
        /// checks (HasSubscribedForNoLogo); new customers are created with it permitted.
        /// </summary>
        public static bool IsInsertionOfWLLogoPermitted(string customerId) => !string.IsNullOrWhiteSpace(customerId);

        /// <summary>
        /// Sets the desktop customer's level from its active subscriptions, as the web branch
        /// does: it starts at FreePack and is raised to the highest level of an active PayPal
        /// subscription (no status) or active Stripe subscription (trialing, active, past_due;
        /// the plan is a Stripe price id or a plan name). A NOLOGO subscription sets
        /// HasSubscribedForNoLogo.
        /// </summary>
        public static void SetCurrentSubscriptionLevelForDesktopCustomer(Customer customer)
        {
            var level = SubscriptionLevelEnum.FreePack;
            foreach (var subscription in (customer.PayPalSubscriptions ?? []).Where(s => string.IsNullOrWhiteSpace(s.Status)))
            {
                if (subscription.Item_Number == "NOLOGO")
                {
                    customer.HasSubscribedForNoLogo = true;
                }
                if (GetSubscriptionLevelForPlanName(subscription.Item_Number) is { } paypalLevel && paypalLevel > level)
                {
                    level = paypalLevel;
                }
            }
            foreach (var subscription in (customer.StripeSubscriptions ?? []).Where(s => s.Status is "trialing" or "active" or "past_due"))
            {
                if (subscription.Plan == "NOLOGO")
                {
                    customer.HasSubscribedForNoLogo = true;
                }
                var stripeLevel = GetSubscriptionLevelForPlanName(subscription.Plan)
                                  ?? Helpers.GetSubscriptionForPriceId(subscription.Plan, !subscription.Livemode);
                if (stripeLevel > level)
                {
                    level = stripeLevel;
                }
            }
            customer.CurrentSubscriptionLevel = level;
        }

        #endregion
    }
}
