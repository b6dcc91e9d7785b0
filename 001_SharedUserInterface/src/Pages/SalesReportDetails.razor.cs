/*
 * Loads and prepares the data for a per-item sales report through four API calls made in order:
 * the listing, the item's transactions, the full transaction list of each order those transactions
 * belong to, and the item's fee entries. Each step shows a progress message, and a failed response
 * shows its error messages and ends loading, so the fields filled by later steps stay null.
 * Transactions are sorted by creation date and get a totals row at the end. Fee entries get a
 * summary entry at the end with per-unit expense and shipping figures. The page is marked
 * initialized whether loading succeeds, stops early or throws.
 */
using Microsoft.AspNetCore.Components;

using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

using SharedUserInterface.Shared;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Pages;

///<summary>
/// Generates the sales report details page
///</summary>
[Route("/SalesReportDetails/{eBayItemId}")]
public partial class SalesReportDetails : BasePage
{
    ListingResponse? listing;
    List<TransactionResponse>? transactions;
    List<ColumnProperty>? transactionColumns;
    /// <summary>
    /// Keys are the distinct non-blank order ids on this item's transactions. A value stays null
    /// unless that order returned more than one transaction in step 3.
    /// </summary>
    Dictionary<string, List<TransactionResponse>?>? uniqueOrderIds;
    List<AccountEntry>? AccountEntries;
    List<ColumnProperty>? AccountEntryColumns;
    /// <summary>
    /// Set in the finally block of OnInitializedAsync, so it becomes true after success, an early
    /// return or an exception alike.
    /// </summary>
    bool isInitialized = false;

    [Parameter]
    public string eBayItemId { get; set; } = string.Empty;

    /// <summary>
    /// The fee columns are fixed and built once here, while the transaction columns come from the
    /// step 2 response.
    /// </summary>
    public SalesReportDetails() : base(true) => GenerateAccountEntryColumns();

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            //Step 1: Get Listing details
            DisplayInfo("Step 1/4: Fetching item details...");
            // The same variable r holds the response of every step in turn.
            var r = await ApiHelper.GetListingByeBayItemId(eBayItemId);
            if (!ProcessResponse(r))
            {
                DisplayError(r.GetErrorMessages());
                return;
            }
            listing = r.Convert<ListingResponse>();

            //Step 2: Get all transactions
            DisplayInfo("Step 2/4: Fetching item transactions...");
            r = await ApiHelper.GetAllTransactionsForItem(eBayItemId);
            if (!ProcessResponse(r))
            {
                DisplayError(r.GetErrorMessages());
                return;
            }
            transactions = r.Convert<List<TransactionResponse>>();
            // Falls back to an empty list when the response carries no column metadata, so the
            // hiding loop below still runs safely.
            transactionColumns = r.ColumnProperties ?? new List<ColumnProperty>();

            //Remove duplicated columns before displaying
            foreach (var pi in transactionColumns)
                if (pi.PropertyName == nameof(TransactionResponse.Title)
                 || pi.PropertyName == nameof(TransactionResponse.Sku)
                 || pi.PropertyName == nameof(TransactionResponse.ItemId))
                    pi.IsHidden = true;

            //Sort by created date
            transactions = transactions.OrderBy(x => x.CreatedDate).ToList();

            //Add totals row
            var totalRow = new TransactionResponse
            {
                CreatedDate = DateTime.UtcNow,
                TransactionId = "T O T A L S . . .",
            };
            uniqueOrderIds = new Dictionary<string, List<TransactionResponse>?>();
            // Sums and order ids are gathered in one pass over the sorted transactions, before the
            // totals row is appended, so that row is never added into itself.
            foreach (var transaction in transactions)
            {
                totalRow.QuantityPurchased += transaction.QuantityPurchased;
                totalRow.TransactionPrice += transaction.TransactionPrice;
                totalRow.Subtotal += transaction.Subtotal;
                totalRow.Taxes_TotalTaxAmount += transaction.Taxes_TotalTaxAmount;
                totalRow.ConsignorCommission += transaction.ConsignorCommission;
                totalRow.AmountPayableToConsignor += transaction.AmountPayableToConsignor;

                //Add uinique Order Ids - to find multi line items
                if (!string.IsNullOrWhiteSpace(transaction.OrderId) && !uniqueOrderIds.Keys.Contains(transaction.OrderId))
                    uniqueOrderIds.Add(transaction.OrderId, null);
            }
            // Appended after sorting so the totals row always stays last. Its CreatedDate is the
            // current UTC time.
            transactions.Add(totalRow);

            //Step 3: Get all transactions that belong to for Orders with lots
            DisplayInfo("Step 3/4: Fetching associated orders...");
            // Makes one API call per distinct order id, one after another. The first failure stops
            // the remaining orders and all of step 4.
            foreach (var orderId in uniqueOrderIds.Keys)
            {
                r = await ApiHelper.GetAllTransactionsForOrder(orderId).ConfigureAwait(false);
                if (!ProcessResponse(r))
                {
                    DisplayError(r.GetErrorMessages());
                    return;
                }
                var result = r.Convert<List<TransactionResponse>>();
                // An order holding only the current item's line keeps null. For example, an order
                // with three line items stores its list of three.
                if (result.Count > 1)
                    uniqueOrderIds[orderId] = result;
            }


            //Step 4: Get Fees for this item
            DisplayInfo("Step 4/4: Fetching item fees...");
            r = await ApiHelper.GetAllFeesForItem(eBayItemId);
            if (!ProcessResponse(r))
            {
                DisplayError(r.GetErrorMessages());
                return;
            }
            AccountEntries = r.Convert<List<AccountEntry>>();

            //Totals & Mean values
            var itemAmount = 0m;
            var shippingAmount = 0m;
            // Only entries with neither an OrderLineItemId nor an OrderId are summed. Entries
            // whose EntryType contains "Label" go to shipping, and all others go to item expenses.
            // Entries with a null NetDetailAmount add zero.
            foreach (var ae in AccountEntries)
                //Shipping changes do not have either of these
                if (string.IsNullOrWhiteSpace(ae.OrderLineItemId) && string.IsNullOrWhiteSpace(ae.OrderId))
                {
                    // string.Contains here is case-sensitive, so "label" in lower case would be
                    // counted as an item expense.
                    if (ae.EntryType.Contains("Label"))
                        shippingAmount += ae.NetDetailAmount ?? 0;
                    else
                        itemAmount += ae.NetDetailAmount ?? 0;
                }

            // A QuantitySold that is null, zero or negative divides by 1 instead of failing. For
            // example, item expenses of 12.50 with 5 units sold gives 2.5 per unit. The listing is
            // non-null here because step 1 returns early otherwise.
            var unitsSold = listing!.QuantitySold is > 0 ? (decimal)listing.QuantitySold : decimal.One;
            // The summary entry is appended after the sums are taken, so it is not counted in
            // them. The per-unit figures are rounded to 2 places through double.
            AccountEntries.Add(new AccountEntry
            {
                Date = DateTime.UtcNow,
                EntryType = "Summary",
                Description = $"Item expenses: {itemAmount}, Item expenses per unit: {Math.Round((double)(itemAmount / unitsSold), 2)}, Shipping:{shippingAmount}, Shipping per unit: {Math.Round((double)(shippingAmount / unitsSold), 2)}",
            });

        }
        finally //Render the page
        {
            isInitialized = true;
        }
    }

    /// <summary>
    /// Generates the default column properties for Account Entries (Fees)
    /// </summary>
    private void GenerateAccountEntryColumns() => AccountEntryColumns =
        [
            new()
            {
                // The names come from nameof, so renaming an AccountEntry property is caught at
                // compile time instead of silently breaking the column binding.
                PropertyName = nameof(AccountEntry.Date),
                ColumnTitle = "Date",
                DataType = DataTypeEnum.DateTime
            },
            new()
            {
                PropertyName = nameof(AccountEntry.EntryType),
                ColumnTitle = "Type",
                DataType = DataTypeEnum.String
            },
            new()
            {
                PropertyName = nameof(AccountEntry.TransactionId),
                ColumnTitle = "Transaction Id",
                DataType = DataTypeEnum.String
            },
            new()
            {
                PropertyName = nameof(AccountEntry.OrderLineItemId),
                ColumnTitle = "Order Line Item Id",
                DataType = DataTypeEnum.String
            },
            new()
            {
                PropertyName = nameof(AccountEntry.OrderId),
                ColumnTitle = "Order Id",
                DataType = DataTypeEnum.String
            },
            new()
            {
                PropertyName = nameof(AccountEntry.NetDetailAmount),
                ColumnTitle = "Amount",
                DataType = DataTypeEnum.Amount
            },
            new()
            {
                PropertyName = nameof(AccountEntry.Description),
                ColumnTitle = "Fee Description",
                DataType = DataTypeEnum.String
            },
        ];

}
