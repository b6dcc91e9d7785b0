/*
 * Builds the list of column descriptors that the transaction view offers for one customer, as one
 * method of the partial MongoDbManager class that uses its shared localizer and helpers members.
 * When asked to, it first loads four lists of allowed values (seller accounts, consignors,
 * consignor policies and sites) for the customer, one after another. It then builds a fixed set of
 * built-in transaction columns with localized labels, four of which carry those lists. Last, it
 * appends one text column for each Sales-type custom field the customer has. The lookups must
 * finish before the fixed list is built, because the list reads the variables they fill.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
partial class MongoDbManager
{
    /// <summary>
    /// Returns a new list on each call, so a caller may add, remove or reorder entries without
    /// affecting later calls. The result holds the 64 built-in columns in the order written below,
    /// followed by the customer's Sales custom fields. With populateAvailableValues false, no
    /// helper lookups run and the four value-bearing columns get null in place of their lists. The
    /// customer's custom fields are still queried, so each call makes at least one awaited
    /// data-access call.
    /// </summary>
    public async Task<List<ColumnProperty>> GetListOfAvailablePropertiesForTransactionViewAsync(string customerId, bool populateAvailableValues)
    {
        // These four lists start as null and stay null unless populateAvailableValues is true.
        // They are passed positionally into the SellerUserId, SiteId, ConsignorId and
        // ConsignorPolicyId entries, so null is what those columns receive when the caller skips
        // population.
        List<NameAndValue>? AvailableSellerAccounts = null;
        List<NameAndValue>? AvailableConsignors = null;
        List<NameAndValue>? AvailableConsignorPolicies = null;
        List<NameAndValue>? AvailableSites = null;

        // The four lookups below run one after another. Each await must complete before the next
        // helper call starts, so the total wait is the sum of the four. A failure in any lookup
        // leaves the method without a result, and no column list is returned.
        if (populateAvailableValues)
        {
            // Each helper call is scoped by customerId, so the allowed values come from that
            // customer's own data. ConfigureAwait(false) lets the continuation resume without the
            // captured synchronization context.
            var tmpDict = await helpers.PopulateAvailableSellerAccountsAsync(customerId).ConfigureAwait(false);
            // Converts the helper's result into the NameAndValue list that the SellerUserId column
            // is given. Conversion happens immediately, before tmpDict is overwritten by the next
            // lookup.
            AvailableSellerAccounts = Helpers.ConvertSortedListToListOfNameAndValue(tmpDict);

            // The same tmpDict variable is reused for every lookup, which only compiles because
            // all four helper methods return the same type. Each result is converted into its own
            // list before the variable is reassigned, so no list depends on a later lookup.
            tmpDict = await helpers.PopulateConsignorsAsync(customerId).ConfigureAwait(false);
            AvailableConsignors = Helpers.ConvertSortedListToListOfNameAndValue(tmpDict);

            // Policies are loaded separately from consignors, and each list feeds a different
            // column: ConsignorId and ConsignorPolicyId respectively.
            tmpDict = await helpers.PopulateConsignorPoliciesAsync(customerId).ConfigureAwait(false);
            AvailableConsignorPolicies = Helpers.ConvertSortedListToListOfNameAndValue(tmpDict);

            // Sites are fetched last, but the SiteId column sits third in the list. Fetch order
            // does not affect column order, which comes only from the list literal below.
            tmpDict = await helpers.PopulateSitesAsync(customerId).ConfigureAwait(false);
            AvailableSites = Helpers.ConvertSortedListToListOfNameAndValue(tmpDict);
        }

        // The collection expression builds the 64 built-in columns, all tagged
        // DocumentTypeEnum.Transaction and BulkEditGroupEnum.CommonFields, in the order they will
        // be returned. The eighth argument varies. For OrderId it is the localized "Order Id" text
        // followed by ", OrderId". Some entries pass only the label. AmountSaved,
        // BillingAddressId, DateLastRefreshed, IsArchived, OrderLineItemId and BestOfferSale pass
        // null. O_RefundAmount and RefundTotals_Amount share the localized "Refund Amount" label,
        // so only their property names tell them apart. The last argument is true for OrderId,
        // SellerUserId, SiteId, OrderStatus, OrderLineItemId and ItemId, false for the consignor
        // and cost entries, and omitted elsewhere.
        List<ColumnProperty> transactionViewColumnProperties =
        [
            new(DocumentTypeEnum.Transaction, "OrderId", localizer["Order Id"], null, false, false, null, $"{localizer["Order Id"]}, {"OrderId"}", DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
            new(DocumentTypeEnum.Transaction, "SellerUserId", localizer["Seller User Id"], null, false, false, null, $"{localizer["Seller User Id"]}, {"SellerUserId"}", DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, AvailableSellerAccounts, true),
            new(DocumentTypeEnum.Transaction, "SiteId", localizer["eBay Site"], null, false, false, null, $"{localizer["eBay Site"]}, {"SiteId"}", DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, AvailableSites, true),
            new(DocumentTypeEnum.Transaction, "O_ActualHandlingCost", localizer["Actual Handling Cost"], null, false, false, null, $"{localizer["Actual Handling Cost"]}, ActualHandlingCost", DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "O_ActualShippingCost", localizer["Actual Shipping Cost"], null, false, false, null, $"{localizer["Actual Shipping Cost"]}, ActualShippingCost", DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "O_AdjustmentAmount", localizer["Adjustment Amount"], null, false, false, null, $"{localizer["Adjustment Amount"]}, AdjustmentAmount", DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "O_AmountPaid", localizer["Amount Paid"], null, false, false, null, $"{localizer["Amount Paid"]}, AmountPaid", DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "AmountSaved", localizer["Amount Saved"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "O_BuyerCheckoutMessage", localizer["Buyer Checkout Message"], null, false, false, null, $"{localizer["Buyer Checkout Message"]}, BuyerCheckoutMessage", DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "BuyerUserId", localizer["Buyer User Id"], null, false, false, null, $"{localizer["Buyer User Id"]}, {"BuyerUserId"}", DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CheckoutStatus_eBayPaymentStatus", localizer["eBay Payment Status"], null, false, false, null, $"{localizer["eBay Payment Status"]}, eBayPaymentStatus", DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CheckoutStatus_PaymentMethod", localizer["Payment Method"], null, false, false, null, $"{localizer["Payment Method"]}, PaymentMethod", DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CheckoutStatus_Status", localizer["Checkout Status"], null, false, false, null, $"{localizer["Checkout Status"]}, CheckoutStatus", DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CreatedTime", localizer["Order Created On"], null, false, false, null, $"{localizer["Order Created On"]}", DataTypeEnum.DateTime, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "IsMultiLegShipping", localizer["Is GSP?"], null, false, false, null, localizer["Is GSP?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "OrderStatus", localizer["Order Status"], null, false, false, null, localizer["Order Status"], DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
            new(DocumentTypeEnum.Transaction, "PaidTime", localizer["Paid On"], null, false, false, null, localizer["Paid On"], DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "O_RefundAmount", localizer["Refund Amount"], null, false, false, null, localizer["Refund Amount"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ShippedTime", localizer["Shipped On"], null, false, false, null, localizer["Shipped On"], DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "BillingAddressId", localizer["Billing Address Id"], null, false, false, null, null, DataTypeEnum.Number, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ShippingServiceSelected", localizer["Shipping Service"], null, false, false, null, localizer["Shipping Service"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ShippingServiceCost", localizer["Shipping Service Cost"], null, false, false, null, localizer["Shipping Service Cost"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Subtotal", localizer["Order Subtotal"], null, false, false, null, localizer["Order Subtotal"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Total", localizer["Order Total"], null, false, false, null, localizer["Order Total"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "SalesTaxPercent", localizer["Sales Tax %"], null, false, false, null, localizer["Sales Tax %"], DataTypeEnum.Percentage, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ShippingIncludedInTax", localizer["Shipping Included In Tax?"], null, false, false, null, localizer["Shipping Included In Tax?"], DataTypeEnum.Boolean, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "SalesTaxAmount", localizer["Sales Tax Amount"], null, false, false, null, localizer["Sales Tax Amount"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "PaymentTotals_Amount", localizer["Payment Amount"], null, false, false, null, localizer["Payment Amount"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "PaymentTotals_FeeOrCreditAmount", localizer["Payment Fee Amount"], null, false, false, null, localizer["Payment Fee Amount"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "RefundTotals_Amount", localizer["Refund Amount"], null, false, false, null, localizer["Refund Amount"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "RefundTotals_FeeOrCreditAmount", localizer["Refund Fee Amount"], null, false, false, null, localizer["Refund Fee Amount"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Currency", localizer["Currency"], null, false, false, null, localizer["Currency"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "IsPaid", localizer["Is Paid?"], null, false, false, null, localizer["Is Paid?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "IsShipped", localizer["Is Shipped?"], null, false, false, null, localizer["Is Shipped?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "IsReimbursed", localizer["Is Reimbursed?"], null, false, false, null, localizer["Is Reimbursed?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "DateLastRefreshed", localizer["Last Refreshed On"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CancelStatus", localizer["Cancel Status"], null, false, false, null, localizer["Cancel Status"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "IsArchived", localizer["Is Archived?"], null, false, true, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, true, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "OrderLineItemId", localizer["order Line Item Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
            new(DocumentTypeEnum.Transaction, "ItemId", localizer["Item Id"], null, false, false, null, localizer["Item Id"], DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
            new(DocumentTypeEnum.Transaction, "TransactionId", localizer["Transaction Id"], null, false, false, null, localizer["Transaction Id"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "BestOfferSale", localizer["Best Offer Sale?"], null, false, false, null, null,DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "CreatedDate", localizer["Transaction Date"], null, false, false, null, localizer["Transaction Date"], DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "FeedbackLeft", localizer["Feedback Left?"], null, false, false, null, localizer["Feedback Left?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "FeedbackReceived", localizer["Feedback Received?"], null, false, false, null, localizer["Feedback Received?"],  DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "InvoiceSentTime", localizer["Invoice Sent On"], null, false, false, null, localizer["Invoice Sent On"], DataTypeEnum.DateTime, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "QuantityPurchased", localizer["Quantity Purchased"], null, false, false, null, localizer["Quantity Purchased"], DataTypeEnum.Quantity, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ShipmentTrackingDetails", localizer["Shipment Tracking Details"], null, false, false, null, localizer["Shipment Tracking Details"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "TotalPrice", localizer["Total Price"], null, false, false, null, localizer["Total Price"],DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "TotalTransactionPrice", localizer["Total transaction Price"], null, false, false, null, localizer["Total transaction Price"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "TransactionPrice", localizer["Transaction Price"], null, false, false, null, localizer["Transaction Price"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Variation_Quantity", localizer["Variation Quantity"], null, false, false, null, localizer["Variation Quantity"], DataTypeEnum.Quantity, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Variation_SKU", localizer["Variation SKU"], null, false, false, null, localizer["Variation SKU"], DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "BuyerEmailAddress", localizer["Buyer Email Address"], null, false, false, null, localizer["Buyer Email Address"], DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "ConsignorId", localizer["Consignor Id"], null, false, true, null, localizer["Consignor Id"], DataTypeEnum.Number, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, AvailableConsignors, false),
            new(DocumentTypeEnum.Transaction, "ConsignorPolicyId", localizer["Consignor Policy Id"], null, false, true, null, localizer["Consignor Policy Id"], DataTypeEnum.Number, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, AvailableConsignorPolicies, false),
            new(DocumentTypeEnum.Transaction, "ConsignorCommission", localizer["Consignor Commission"], null, false, false, null, localizer["Consignor Commission"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
            new(DocumentTypeEnum.Transaction, "AmountPayableToConsignor", localizer["Amount Payable To Consignor"], null, false, false, null, localizer["Amount Payable To Consignor"], DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
            new(DocumentTypeEnum.Transaction, "IsConsignorPaid", localizer["Is Consignor Paid?"], null, false, false, null, localizer["Is Consignor Paid?"], DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
            new(DocumentTypeEnum.Transaction, "ItemCost", localizer["Item Cost"], null, false, false, null, localizer["Item Cost"], DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
            new(DocumentTypeEnum.Transaction, "VariationSpecifics", localizer["Variation Specifics"], null, false, false, null, localizer["Variation Specifics"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Title", localizer["Title"], null, false, false, null, localizer["Title"], DataTypeEnum.String, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Sku", localizer["SKU"], null, false, false, null, localizer["SKU"], DataTypeEnum.String, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields),
            new(DocumentTypeEnum.Transaction, "Name", localizer["Buyer's Name"], null, false, false, null, localizer["Buyer's Name"], DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields)
        ];


        // Only custom fields of type Sales are fetched for this view, again scoped by customerId.
        // This query runs whether or not populateAvailableValues was set. Because it comes after
        // the fixed list is built, custom columns always follow the built-in ones. With an empty
        // result, the method returns just the 64 built-in entries.
        var customFields = await GetAllCustomFieldsByTypeAsync(customerId, Types.CustomFieldTypeEnum.Sales);

        // One column is appended per custom field, in the order the query returns them. For
        // example, with three Sales custom fields the result has 67 entries: built-ins at indexes
        // 0 to 63 and custom fields at 64 to 66. Entries are added without comparing CFName
        // against the built-in property names. A custom field whose name matches one of those
        // names therefore produces a second entry with the same property name.
        foreach (CustomField item in customFields)
        {
            // The display label falls back to CFName when CFDisplayName is null, empty or only
            // whitespace. A field named "Color" with display name "  " therefore shows "Color",
            // while display name "Shade" shows "Shade". The same fallback text is passed twice, as
            // both the label and the eighth argument. Every custom column is typed
            // DataTypeEnum.String and grouped under BulkEditGroupEnum.TextFields, unlike the
            // built-ins. Its labels are taken as stored and not passed through the localizer.
            transactionViewColumnProperties.Add(new ColumnProperty(DocumentTypeEnum.Transaction, item.CFName, string.IsNullOrWhiteSpace(item.CFDisplayName) ? item.CFName : item.CFDisplayName, null, false, true, null, string.IsNullOrWhiteSpace(item.CFDisplayName) ? item.CFName : item.CFDisplayName, DataTypeEnum.String, false, false, true, false, false, true, false, BulkEditGroupEnum.TextFields));
        }

        // The returned list holds all built-in columns first and then the custom columns. Its
        // lookup-driven entries carry populated value lists only if they were requested at call
        // time.
        return transactionViewColumnProperties;
    }
}
