/*
 * Builds, for one customer, the list of column descriptions that a transaction (sales) view can
 * show, as one part of the partial CosmosDbManager class. The single method optionally loads four
 * sets of selectable values (seller accounts, consignors, consignor policies and sites) through
 * other members of the class, and converts each sorted list to NameAndValue items with Helpers. It
 * then lays out a fixed table of 64 built-in ColumnProperty entries, wiring those four sets into
 * four of them. Last, it appends one entry per sales custom field stored for the customer and
 * returns the whole list.
 */
using Azure.Messaging.ServiceBus;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.ExcelAc;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelDataReader.Log;
using iText.Layout.Splitting;
using MailKit.Search;
using Microsoft.Azure.Cosmos;
using Microsoft.Azure.Cosmos.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.VisualBasic;
using MongoDB.Driver.Core.Authentication;
using Newtonsoft.Json;
using RestSharp;
using ShopifySharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        /// <summary>
        /// Returns the built-in transaction columns first, in the order written below, followed by
        /// the customer's sales custom fields. When populateAvailableValues is false, the four
        /// value lookups are skipped entirely, so only one data call remains (the custom field
        /// query). The custom field query runs in both cases, so the result always depends on
        /// customerId even when no value lists are wanted.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailablePropertiesForTransactionViewAsync(string customerId, bool populateAvailableValues)
        {
            // These four lists start as null and stay null unless populateAvailableValues is true.
            // The ColumnProperty entries for SellerUserId, SiteId, ConsignorId and
            // ConsignorPolicyId then receive null in their value-list argument rather than an
            // empty list.
            List<NameAndValue> AvailableSellerAccounts = null;
            List<NameAndValue> AvailableConsignors = null;
            List<NameAndValue> AvailableConsignorPolicies = null;
            // Of the four lists, seller accounts and sellers sites go to columns whose last
            // constructor argument is true, while the consignor and consignor policy lists go to
            // columns whose sixth argument is true; the remaining entries pass null in that
            // position.
            List<NameAndValue> AvailableSellerSites = null;

            // The four lookups below run one after another, each awaited before the next starts,
            // so their total time is the sum of the four calls rather than the slowest one. Any
            // exception thrown by one of them propagates out of this method and no list is
            // returned.
            if (populateAvailableValues)
            {
                // Populate the available seller accounts
                SortedList<string, object> availableSellerAccounts = await PopulateAvailableSellerAccountsAsync(customerId).ConfigureAwait(false);
                // Each lookup yields a SortedList keyed by string, so its entries reach the
                // converter already ordered by key under the default string comparer; the
                // converter turns that map into the NameAndValue shape that ColumnProperty
                // accepts.
                AvailableSellerAccounts = Helpers.ConvertSortedListToListOfNameAndValue(availableSellerAccounts);

                // The trailing underscore separates the raw SortedList from the converted list of
                // the same name declared above; only the converted list is used afterwards.
                SortedList<string, object> AvailableConsignors_ = await PopulateConsignorsAsync(customerId).ConfigureAwait(false);
                // Feeds the ConsignorId column, which is declared with DataTypeEnum.Number even
                // though its selectable values come from a string-keyed list.
                AvailableConsignors = Helpers.ConvertSortedListToListOfNameAndValue(AvailableConsignors_);

                // Loaded for the customer in the same way as consignors and later attached to the
                // ConsignorPolicyId column, which is also declared with DataTypeEnum.Number.
                SortedList<string, object> AvailableConsignorPolicies_ = await PopulateConsignorPoliciesAsync(customerId).ConfigureAwait(false);
                // Conversion follows the same pattern as the other three lookups, so any change to
                // the Helpers conversion affects all four value lists at once.
                AvailableConsignorPolicies = Helpers.ConvertSortedListToListOfNameAndValue(AvailableConsignorPolicies_);


                // The site values are attached to the SiteId column, whose visible label is taken
                // from the localizer with the key "eBay Site".
                SortedList<string, object> availableSellerSites = await PopulateSitesAsync(customerId).ConfigureAwait(false);
                // After this step all four lists are populated and ready to be wired into the
                // table below; past this block the method no longer distinguishes between the two
                // values of populateAvailableValues.
                AvailableSellerSites = Helpers.ConvertSortedListToListOfNameAndValue(availableSellerSites);
            }



            List<ColumnProperty> properties = new System.Collections.Generic.List<ColumnProperty>(64)
            {
                new ColumnProperty(DocumentTypeEnum.Transaction, "OrderId", localizer["Order Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "SellerUserId", localizer["Seller User Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, AvailableSellerAccounts, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "SiteId", localizer["eBay Site"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, AvailableSellerSites, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_ActualHandlingCost", localizer["Actual Handling Cost"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_ActualShippingCost", localizer["Actual Shipping Cost"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_AdjustmentAmount", localizer["Adjustment Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_AmountPaid", localizer["Amount Paid"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "AmountSaved", localizer["Amount Saved"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_BuyerCheckoutMessage", localizer["Buyer Checkout Message"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "BuyerUserId", localizer["Buyer User Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CheckoutStatus_eBayPaymentStatus", localizer["eBay Payment Status"] , null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CheckoutStatus_PaymentMethod", localizer["Payment Method"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CheckoutStatus_Status", localizer["Checkout Status"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CreatedTime", localizer["Order Created On"], null, false, false, null, null, DataTypeEnum.DateTime, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsMultiLegShipping", localizer["Is GSP?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "OrderStatus", localizer["Order Status"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "PaidTime", localizer["Paid On"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "O_RefundAmount", localizer["Refund Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ShippedTime", localizer["Shipped On"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "BillingAddressId", localizer["Billing Address Id"], null, false, false, null, null, DataTypeEnum.Number, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ShippingServiceSelected", localizer["Shipping Service"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ShippingServiceCost", localizer["Shipping Service Cost"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Subtotal", localizer["Order Subtotal"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Total", localizer["Order Total"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "SalesTaxPercent", localizer["Sales Tax %"], null, false, false, null, null, DataTypeEnum.Percentage, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ShippingIncludedInTax", localizer["Shipping Included In Tax?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "SalesTaxAmount", localizer["Sales Tax Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "PaymentTotals_Amount", localizer["Payment Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "PaymentTotals_FeeOrCreditAmount", localizer["Payment Fee Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "RefundTotals_Amount", localizer["Refund Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "RefundTotals_FeeOrCreditAmount", localizer["Refund Fee Amount"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Currency", localizer["Currency"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsPaid", localizer["Is Paid?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsShipped", localizer["Is Shipped?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsReimbursed", localizer["Is Reimbursed?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "DateLastRefreshed", localizer["Last Refreshed On"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CancelStatus", localizer["Cancel Status"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsArchived", localizer["Is Archived?"], null, false, true, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, true, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "OrderLineItemId", localizer["order Line Item Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ItemId", localizer["Item Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, true),
                new ColumnProperty(DocumentTypeEnum.Transaction, "TransactionId", localizer["Transaction Id"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "BestOfferSale", localizer["Best Offer Sale?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "CreatedDate", localizer["Transaction Date"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "FeedbackLeft", localizer["Feedback Left?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "FeedbackReceived", localizer["Feedback Received?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "InvoiceSentTime", localizer["Invoice Sent On"], null, false, false, null, null, DataTypeEnum.DateTime, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "QuantityPurchased", localizer["Quantity Purchased"], null, false, false, null, null, DataTypeEnum.Quantity, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ShipmentTrackingDetails", localizer["Shipment Tracking Details"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "TotalPrice", localizer["Total Price"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "TotalTransactionPrice", localizer["Total transaction Price"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "TransactionPrice", localizer["Transaction Price"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Variation_Quantity", localizer["Variation Quantity"], null, false, false, null, null, DataTypeEnum.Quantity, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Variation_SKU", localizer["Variation SKU"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "BuyerEmailAddress", localizer["Buyer Email Address"], null, false, false, null, null, DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ConsignorId", localizer["Consignor Id"], null, false, true, null, null, DataTypeEnum.Number, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, AvailableConsignors, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ConsignorPolicyId", localizer["Consignor Policy Id"], null, false, true, null, null, DataTypeEnum.Number, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, AvailableConsignorPolicies, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ConsignorCommission",localizer["Consignor Commission"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "AmountPayableToConsignor", localizer["Amount Payable To Consignor"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "IsConsignorPaid", localizer["Is Consignor Paid?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "ItemCost", localizer["Item Cost"], null, false, false, null, null, DataTypeEnum.Amount, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "VariationSpecifics", localizer["Variation Specifics"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Title", localizer["Title"], null, false, false, null, null, DataTypeEnum.String, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Sku", localizer["SKU"], null, false, false, null, null, DataTypeEnum.String, false, true, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
                new ColumnProperty(DocumentTypeEnum.Transaction, "Name", localizer["Buyer's Name"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false),
            };

            // Custom fields are fetched for every call, filtered to CustomFieldTypeEnum.Sales, so
            // fields of other custom field types never appear in this list. The query result is
            // read once and enumerated below.
            IList<CustomField> CustomFieldList = await GetAllCustomFieldsByTypeAsync(customerId, CustomFieldTypeEnum.Sales);
            // Each custom field adds exactly one entry after the 64 built-ins, in the order the
            // query returns them; with, say, three sales custom fields the method returns 67
            // entries and the list grows past its initial capacity. No check is made against the
            // built-in names, so a custom field whose CFName matches a built-in field name yields
            // a second entry with that name.
            foreach (CustomField customfield in CustomFieldList)
            {
                // The field name doubles as the fallback label: when CFDisplayName is null, empty
                // or only whitespace, CFName is shown instead. For example, CFName "Grade" with
                // CFDisplayName "  " gives the label "Grade", while CFDisplayName "Item Grade"
                // gives "Item Grade". Unlike the built-ins, this label is not passed through the
                // localizer. Every custom field is typed DataTypeEnum.String regardless of its
                // content, placed in BulkEditGroupEnum.TextFields rather than CommonFields,
                // carries no value list, and differs from the built-ins in its flags: the sixth
                // and fifteenth arguments are true, and no built-in entry sets the fifteenth.
                properties.Add(new ColumnProperty(DocumentTypeEnum.Transaction, customfield.CFName, string.IsNullOrWhiteSpace(customfield.CFDisplayName) ? customfield.CFName : customfield.CFDisplayName, null, false, true, null, null, DataTypeEnum.String, false, false, true, false, false, true, false, BulkEditGroupEnum.TextFields, null, false));
            }

            // The returned list is newly built on every call, so callers can add, remove or
            // reorder entries without affecting later calls; nothing here is cached between
            // requests for the same customer.
            return properties;
        }
    }

}
