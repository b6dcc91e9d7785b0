/*
 * Builds HTML invoices for orders from stored transactions and the customer's default invoice
 * template, uploads each invoice as a blob in the customer's private container, and returns links
 * that can read it for a limited time. It also queues pick-list report generation, builds
 * pick-list items with ready-made HTML, returns transactions for item ids along with column
 * metadata, and forwards feedback requests. GenerateInvoicesAsync resolves the order ids, loads
 * the template and the user's tags once, then for each order either reuses an invoice URL saved on
 * its transactions or calls GenerateInvoiceForOrderAsync. That method fills the buyer and seller
 * tags, the sale date, the transaction rows and the currency, and only then runs the user-tag
 * pass, which clears any remaining [[...]] marker. It then saves the file through
 * SaveInvoiceAsync. The raw blob URL is stored on every transaction of the order, and callers get
 * a fresh read link from GetInvoiceReadUrl.
 */
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using System.Net;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Core;
using System.Text;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using ShopifySharp;
using System.Net.Http;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices    {
        /// <summary>
        /// Column metadata sent with the transaction list that GetTransactionsByItemIds returns;
        /// each PropertyName is a field name of the transaction data (for example
        /// Taxes_TotalTaxAmount), paired with a display title and a DataType that picks its
        /// formatting (DateTime, String, Quantity or Amount).
        /// </summary>
        private static List<ColumnProperty> GetColumnPropertiesForTransactions()
        {
            List<ColumnProperty> cps = [];
            ColumnProperty cp = new()
            {
                PropertyName = "CreatedDate",
                ColumnTitle = "Date",
                DataType = DataTypeEnum.DateTime,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "Title",
                ColumnTitle = "Title",
                DataType = DataTypeEnum.String,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "Sku",
                ColumnTitle = "SKU",
                DataType = DataTypeEnum.String,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "QuantityPurchased",
                ColumnTitle = "Quantity Purchased",
                DataType = DataTypeEnum.Quantity,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "TransactionPrice",
                ColumnTitle = "Transaction Price",
                DataType = DataTypeEnum.Amount,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "Subtotal",
                ColumnTitle = "SubTotal",
                DataType = DataTypeEnum.Amount,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "Taxes_TotalTaxAmount",
                ColumnTitle = "Tax",
                DataType = DataTypeEnum.Amount,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "ConsignorCommission",
                ColumnTitle = "Consignor Commission",
                DataType = DataTypeEnum.Amount,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "AmountPayableToConsignor",
                ColumnTitle = "Amount Payable To Consignor",
                DataType = DataTypeEnum.Amount,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "ItemId",
                ColumnTitle = "Item Id",
                DataType = DataTypeEnum.String,
            };
            cps.Add(cp);


            cp = new ColumnProperty()
            {
                PropertyName = "TransactionId",
                ColumnTitle = "Transaction Id",
                DataType = DataTypeEnum.String,
            };
            cps.Add(cp);

            cp = new ColumnProperty()
            {
                PropertyName = "OrderId",
                ColumnTitle = "Order Id",
                DataType = DataTypeEnum.String,
            };
            cps.Add(cp);

            return cps;
        }
        /// <summary>
        /// Sends a queue message and returns; the pick-list report is not built in this call. The
        /// activity log id travels with the message so that the handler can report progress against
        /// it.
        /// </summary>
        public async Task GeneratePickListAsync(string customerId, string activityLogId)
        {
            // The environment is sent as its enum name, through the string interpolation on the
            // next line.
            RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            QueueMessage queueMessage = new (customerId, $"{runTimeEnvironment}", MessageTypeEnum.GeneratePickListReport)
            {
                ActivityLogId = activityLogId
            };
            await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a map from order id to a read link. Orders with no transactions are left out.
        /// When regenerate is false, an order that already has an invoice URL on any of its
        /// transactions reuses that invoice. When it is true, the old blobs are deleted and a new
        /// invoice is built.
        /// </summary>
        public async Task<Dictionary<string, string>> GenerateInvoicesAsync(string customerId, GenerateInvoicesRequest req, bool regenerate)
        {
            Dictionary<string, string> mapOfOrderIds = await GetOrderIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.OrderIds).ConfigureAwait(false);
            // Replaces the caller's request list with the resolved keys, so the request object
            // holds the resolved order ids after the call.
            req.OrderIds = [.. mapOfOrderIds.Keys];
            InvoiceTemplate invoiceTemplate = await db.GetDefaultInvoiceTemplateAsync(customerId).ConfigureAwait(false);
            List<InvoiceTemplateTag> tags = await db.GetAllUserInvoiceTemplateTagsAsync(customerId).ConfigureAwait(false);
            Dictionary<string, InvoiceTemplateTag> mapOfTagByName = [];
            foreach (InvoiceTemplateTag tag in tags)
            {
                // Dictionary.Add throws if two user tags share a TagName, so tag names must be
                // unique per customer.
                mapOfTagByName.Add(tag.TagName, tag);
            }

            Dictionary<string, string> invoiceUrlByOrderId = [];
            HashSet<string> orderIdsProcessed = [];
            // Holds both the delete tasks queued while regenerating and the transaction-save
            // tasks, and is drained before each invoice is generated.
            List<Task> tasks = [];
            foreach (string orderId in req.OrderIds)
            {
                if (!orderIdsProcessed.Contains(orderId))
                {
                    orderIdsProcessed.Add(orderId);
                    // This list is used only to find existing URLs and to save the new URL;
                    // GenerateInvoiceForOrderAsync loads the transactions again to build the
                    // invoice.
                    List<DataAccess.Models.Transaction> transactions = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
                    if (regenerate)
                    {
                        foreach (DataAccess.Models.Transaction transaction in transactions)
                        {
                            // Transactions of one order normally share one URL, so the same blob
                            // may be queued for deletion more than once; DeleteIfExists makes the
                            // repeats return false.
                            if (!string.IsNullOrWhiteSpace(transaction.InvoiceUrl))
                            {
                                tasks.Add(DeleteInvoiceUrl(customerId,transaction.InvoiceUrl));
                            }
                        }
                    }
                    else
                    {
                        // When not regenerating, the first non-blank URL among the order's
                        // transactions counts as that order's invoice.
                        string? savedinvoiceUrl = null;
                        foreach (DataAccess.Models.Transaction transaction in transactions)
                        {
                            if (!string.IsNullOrWhiteSpace(transaction.InvoiceUrl))
                            {
                                savedinvoiceUrl = transaction.InvoiceUrl;
                                break;
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(savedinvoiceUrl))
                        {
                            // A new read link is made from the stored URL on every call, because
                            // each link expires.
                            invoiceUrlByOrderId.Add(orderId, GetInvoiceReadUrl(savedinvoiceUrl));
                            continue;
                        }
                    }

                    // The deletes must finish before the upload. The new file name comes from the
                    // buyer id and the sale time, so it often equals the old one, and a delete
                    // that finished late could remove the new invoice.
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    tasks.Clear();
                    // Null when the order has no transactions; otherwise the absolute blob URL
                    // without a SAS token.
                    string? invoiceUrl = await GenerateInvoiceForOrderAsync(customerId, orderId, invoiceTemplate, mapOfTagByName).ConfigureAwait(false);
                    if (invoiceUrl != null)
                    {
                        // The result holds the time-limited read link, while the transactions keep
                        // the plain blob URL, from which a new link can be made later.
                        invoiceUrlByOrderId.Add(orderId, GetInvoiceReadUrl(invoiceUrl));
                        foreach (var t in transactions)
                        {
                            t.InvoiceUrl = invoiceUrl;
                            t.InvoiceGeneratedOn = DateTime.UtcNow;
                            // The saves for one order run concurrently and are awaited before the
                            // next order starts.
                            tasks.Add(db.SaveTransaction(customerId, t));
                        }
                        await Task.WhenAll(tasks).ConfigureAwait(false);
                    }
                }
            }
            return invoiceUrlByOrderId;
        }
        /// <summary>
        /// Only the text after the last '/' is kept, and the blob is always looked for under
        /// Invoices/ in this customer's private container. For example, a URL ending in
        /// /Invoices/Invoice_x.html deletes the blob Invoices/Invoice_x.html. Returns true when a
        /// blob was deleted and false when none existed.
        /// </summary>
        public async Task<bool> DeleteInvoiceUrl(string customerId,string invoiceUrlToDelete)
        {
            string fileName = invoiceUrlToDelete[(invoiceUrlToDelete.LastIndexOf('/') + 1)..];
            return (await new BlobServiceClient(storageConnectionStringForImagesFolder)
                                .GetBlobContainerClient($"{customerId}-private")
                                .GetBlobClient("Invoices/" + fileName)
                                .DeleteIfExistsAsync()
                                .ConfigureAwait(false)
                      ).Value;
        }

        /// <summary>
        /// The first transaction supplies the buyer, seller, sale date, currency, shipping and file
        /// name, while all transactions become table rows. Returns the blob's absolute URI, or null
        /// when there are no transactions or SaveInvoiceAsync returned no URI.
        /// </summary>
        private async Task<string?> GenerateInvoiceForOrderAsync(string customerId, string orderId, InvoiceTemplate invoiceTemplate, Dictionary<string,InvoiceTemplateTag> mapOfTagByName)
        {
            List<DataAccess.Models.Transaction> transactions = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
            if (transactions == null || transactions.Count == 0)
            {
                return null;
            }
            DataAccess.Models.Transaction transaction = transactions[0];
            //Get template
            string htmlContent = invoiceTemplate.HTMLContent;
            // The fixed tags must be replaced before ReplaceUserDefinedInvoiceTags, because that
            // pass removes every [[...]] marker it cannot match to a user tag.
            htmlContent = await ReplaceBuyerAndSellerAddressTagsAsync(customerId, htmlContent, transaction).ConfigureAwait(false);
            htmlContent = htmlContent.Replace("[[SaleDate]]", $"{transaction.CreatedTime:dd MMM yyyy}");
            htmlContent = await GenerateTransactionTableAsync(customerId, htmlContent, transactions).ConfigureAwait(false);
            // Currency and the other data values are HTML-encoded; only the user tag contents are
            // inserted as raw HTML.
            htmlContent = htmlContent.Replace("[[Currency]]", WebUtility.HtmlEncode(transaction.Currency));
            htmlContent = ReplaceUserDefinedInvoiceTags(htmlContent, mapOfTagByName);

            // The buyer id becomes part of the blob name. The characters replaced below would
            // otherwise create virtual folders ('/' and '\') or odd names, so a buyer id "a.b/c"
            // becomes "a_b_c".
            string invoiceFileName = transaction.BuyerUserId;
            invoiceFileName = invoiceFileName.Replace("*", "_");
            invoiceFileName = invoiceFileName.Replace("?", "_");
            invoiceFileName = invoiceFileName.Replace(".", "_");
            invoiceFileName = invoiceFileName.Replace("/", "_");
            invoiceFileName = invoiceFileName.Replace("\\", "_");
            // Gives, for example, Invoice_<yyyy_MM_dd_HH_mm_ss>_a_b_c.html. The same buyer and the
            // same sale second always map to the same name, so a rebuild replaces the earlier
            // file.
            invoiceFileName = "Invoice_" + $"{Convert.ToDateTime(transaction.CreatedTime):yyyy_MM_dd_HH_mm_ss}" + "_" + invoiceFileName + ".html";
            Uri? uri = await SaveInvoiceAsync(customerId, invoiceFileName, htmlContent).ConfigureAwait(false);

            return uri?.AbsoluteUri;
        }

        /// <summary>
        /// Scans for "[[" from left to right. Each marker, up to the next "]]", is replaced by the
        /// HTMLContent of the user tag whose name matches the trimmed text exactly (the lookup is
        /// case-sensitive), or by nothing when no tag matches. For example, "Hi [[ Footer ]]!" with
        /// Footer = "&lt;b&gt;x&lt;/b&gt;" becomes "Hi &lt;b&gt;x&lt;/b&gt;!", and an unknown tag
        /// gives "Hi !".
        /// </summary>
        private static string ReplaceUserDefinedInvoiceTags(string htmlContent, Dictionary<string, InvoiceTemplateTag> mapOfTagByName)
        {
            int startPos = -1;
            // The search resumes one character after the replaced marker, so the inserted tag
            // content is scanned again, and [[...]] markers inside it are expanded as well.
            while ((startPos = htmlContent.IndexOf("[[", startPos + 1, StringComparison.Ordinal)) != -1)
            {
                int endPos = htmlContent.IndexOf("]]", startPos, StringComparison.Ordinal);
                // A "[[" with no later "]]" is left in place, and the scan moves past it.
                if (endPos != -1)
                {
                    string initial = htmlContent.Substring(0, startPos);
                    string last = htmlContent[(endPos + 2)..];
                    string tagName = htmlContent.Substring(startPos + 2, endPos - startPos - 2).Trim();
                    string tagValue = string.Empty;
                    if (mapOfTagByName.TryGetValue(tagName, out InvoiceTemplateTag? invoiceTemplateTag))
                    {
                        tagValue = invoiceTemplateTag.HTMLContent ?? string.Empty;
                    }
                    htmlContent = initial + tagValue + last;
                }
            }
            return htmlContent;
        }

        /// <summary>
        /// Uses the text between "&lt;div id='SaleTransaction'&gt;" (matched exactly, single quotes
        /// included) and the first "&lt;/div&gt;" after it as a row template. It repeats that text
        /// once per transaction and drops the wrapping div. If either marker is missing, the HTML
        /// is returned unchanged, so the totals tags are not filled and the later user-tag pass
        /// blanks them.
        /// </summary>
        private async Task<string> GenerateTransactionTableAsync(string customerId, string htmlContent, List<DataAccess.Models.Transaction> transactions)
        {
            string startPattern = "<div id='SaleTransaction'>";
            // This is the first closing div after the start marker, so a div nested inside the row
            // template cuts the template short there.
            string endPattern = "</div>";
            int startSaleTransactionRowPos = htmlContent.IndexOf(startPattern, StringComparison.Ordinal);
            if (startSaleTransactionRowPos < 0)
            {
                return htmlContent;
            }
            int endSaleTransactionRowPos = htmlContent.IndexOf(endPattern, startSaleTransactionRowPos, StringComparison.Ordinal);
            if (endSaleTransactionRowPos < 0)
            {
                return htmlContent;
            }
            string htmlContentLeft = htmlContent[..startSaleTransactionRowPos];
            string trRow = htmlContent.Substring(startSaleTransactionRowPos + startPattern.Length, endSaleTransactionRowPos - startSaleTransactionRowPos - startPattern.Length);
            string htmlContentRight = htmlContent[(endSaleTransactionRowPos + endPattern.Length)..];
            int totalQuantity = 0;
            decimal orderTotal = 0.0m;
            decimal totalSalesTax = 0.0m;
            foreach (DataAccess.Models.Transaction transaction in transactions)
            {
                string itemId = transaction.ItemId;
                string itemTitle = string.Empty;
                string sku = string.Empty;
                // A missing listing leaves the title and SKU empty, but the row is still written.
                Listing? listing = await db.GetListingByIdAsync(customerId, 0, false, transaction.ItemId, null, null).ConfigureAwait(false);
                if (listing != null)
                {
                    itemTitle = listing.Title;
                    sku = listing.Sku;
                }
                // Example: quantity 2 at 12.50 gives a subtotal of 25.00. Tax is summed over every
                // transaction.
                int qPurchased = Convert.ToInt32(transaction.QuantityPurchased);
                decimal unitPrice = Convert.ToDecimal(transaction.TransactionPrice);
                decimal subTotal = unitPrice * qPurchased;
                totalSalesTax += Convert.ToDecimal(transaction.Taxes_TotalTaxAmount);
                totalQuantity += qPurchased;
                orderTotal += subTotal;
                string trUpdated = trRow;
                trUpdated = trUpdated.Replace("[[ItemID]]", WebUtility.HtmlEncode(itemId));
                // The SKU line is added only when the listing has a SKU.
                trUpdated = trUpdated.Replace("[[ItemTitle]]", WebUtility.HtmlEncode(itemTitle) + (string.IsNullOrWhiteSpace(sku) ? "" : "<br>SKU - " + WebUtility.HtmlEncode(sku) + "</br>"));
                trUpdated = trUpdated.Replace("[[Quantity]]", $"{qPurchased}");
                // N2 gives two decimals with group separators in the current culture, for example
                // 1234.5 shows as 1,234.50 under en-US.
                trUpdated = trUpdated.Replace("[[UnitPrice]]", $"{unitPrice:N2}");
                trUpdated = trUpdated.Replace("[[SubTotal]]", $"{subTotal:N2}");
                // Each filled row is appended after the left part, so together the rows take the
                // place of the template block.
                htmlContentLeft += trUpdated;
            }
            // Requires a non-empty list; GenerateInvoiceForOrderAsync returns early on an empty
            // one. The shipping and the adjustment come only from this first transaction.
            DataAccess.Models.Transaction transaction1 = transactions[0];
            htmlContent = htmlContentLeft + htmlContentRight;
            string shippingServiceDesc = string.Empty;
            if (!string.IsNullOrWhiteSpace(transaction1.ShippingServiceSelected))
            {
                // The description is looked up by listing site and service code, and stays empty
                // when the code is blank or unknown.
                eBayShippingService? eBayShippingService = await db.GetShippingServiceByIdAsync(transaction1.ListingSiteId, transaction1.ShippingServiceSelected).ConfigureAwait(false);
                if (eBayShippingService != null)
                {
                    shippingServiceDesc = eBayShippingService.Description;
                }
            }
            htmlContent = htmlContent.Replace("[[ShippingServiceDescription]]", WebUtility.HtmlEncode(shippingServiceDesc));

            decimal shippingCharged = transaction1.ShippingServiceCost;
            htmlContent = htmlContent.Replace("[[ShippingCharged]]", $"{shippingCharged:N2}");
            htmlContent = htmlContent.Replace("[[SalesTaxAmount]]", $"{totalSalesTax:N2}");
            decimal adjustmentAmount = transaction1.O_AdjustmentAmount;
            htmlContent = htmlContent.Replace("[[AdjustmentAmount]]", $"{adjustmentAmount:N2}");
            // Order total = sum of subtotals + shipping + tax + adjustment. For example, rows of
            // 25.00 and 10.00, shipping 5.00, tax 2.80 and adjustment -1.00 give 41.80.
            orderTotal += shippingCharged + totalSalesTax + adjustmentAmount;
            htmlContent = htmlContent.Replace("[[TotalQuantity]]", $"{totalQuantity:N0}");
            htmlContent = htmlContent.Replace("[[OrderTotal]]", $"{orderTotal:N2}");
            return htmlContent;
        }

        /// <summary>
        /// Fills the buyer tags from the transaction and the seller tags from the seller account
        /// found by SellerUserId. If no account is found, the seller tags stay in place and the
        /// user-tag pass later removes them.
        /// </summary>
        private async Task<string> ReplaceBuyerAndSellerAddressTagsAsync(string customerId, string htmlContent, DataAccess.Models.Transaction transaction)
        {
            string street = transaction.Street;
            string street1 = transaction.Street1;
            if (string.IsNullOrWhiteSpace(street))
            {
                street = string.Empty;
            }
            if (string.IsNullOrWhiteSpace(street1))
            {
                street1 = string.Empty;
            }
            // When both street fields are equal (blank ones count as empty), Street is cleared so
            // that the same line is not printed twice. The comparison is ordinal and
            // case-sensitive, so "1 Main St" and "1 main st" are both kept.
            if (street.Equals(street1))
            {
                street = string.Empty;
            }

            htmlContent = htmlContent.Replace("[[BuyerName]]", WebUtility.HtmlEncode(transaction.Name));
            htmlContent = htmlContent.Replace("[[BuyerStreet]]", WebUtility.HtmlEncode(street));
            htmlContent = htmlContent.Replace("[[BuyerStreet1]]", WebUtility.HtmlEncode(street1));
            // Street2 is not normalized; WebUtility.HtmlEncode returns null for null, and
            // string.Replace with a null value removes the marker.
            htmlContent = htmlContent.Replace("[[BuyerStreet2]]", WebUtility.HtmlEncode(transaction.Street2));
            htmlContent = htmlContent.Replace("[[BuyerCity]]", WebUtility.HtmlEncode(transaction.CityName));
            htmlContent = htmlContent.Replace("[[BuyerStateOrProvince]]", WebUtility.HtmlEncode(transaction.StateOrProvince));
            htmlContent = htmlContent.Replace("[[BuyerPostalCode]]", WebUtility.HtmlEncode(transaction.PostalCode));
            htmlContent = htmlContent.Replace("[[BuyerCountryName]]", WebUtility.HtmlEncode(transaction.CountryName));
            htmlContent = htmlContent.Replace("[[BuyerPhone]]", WebUtility.HtmlEncode(transaction.Phone));
            eBaySellerAccount? eBaySellerAccount = await db.GeteBaySellerAccountAsync(customerId, transaction.SellerUserId).ConfigureAwait(false);
            if (eBaySellerAccount != null)
            {
                street = eBaySellerAccount.Street;
                street1 = eBaySellerAccount.Street1;
                if (string.IsNullOrWhiteSpace(street))
                {
                    street = string.Empty;
                }
                if (string.IsNullOrWhiteSpace(street1))
                {
                    street1 = string.Empty;
                }
                if (street.Equals(street1))
                {
                    street = string.Empty;
                }

                htmlContent = htmlContent.Replace("[[SellerName]]", WebUtility.HtmlEncode(eBaySellerAccount.Name));
                htmlContent = htmlContent.Replace("[[SellerStreet]]", WebUtility.HtmlEncode(street));
                htmlContent = htmlContent.Replace("[[SellerStreet1]]", WebUtility.HtmlEncode(street1));
                htmlContent = htmlContent.Replace("[[SellerStreet2]]", WebUtility.HtmlEncode(eBaySellerAccount.Street2));
                htmlContent = htmlContent.Replace("[[SellerCity]]", WebUtility.HtmlEncode(eBaySellerAccount.CityName));
                htmlContent = htmlContent.Replace("[[SellerStateOrProvince]]", WebUtility.HtmlEncode(eBaySellerAccount.StateOrProvince));
                htmlContent = htmlContent.Replace("[[SellerPostalCode]]", WebUtility.HtmlEncode(eBaySellerAccount.PostalCode));
                htmlContent = htmlContent.Replace("[[SellerCountryName]]", WebUtility.HtmlEncode(eBaySellerAccount.CountryName));
            }
            return htmlContent;
        }

        /// <summary>
        /// Makes one pick-list item per transaction of the order, in the order the transactions are
        /// stored. Returns null only when the transaction query returns null; an empty list gives
        /// an empty result. Price and OrderInfo hold prebuilt HTML for display.
        /// </summary>
        private async Task<List<PickListReportItem>?> CreatePickListAsync(string customerId, string orderId)
        {
            List<DataAccess.Models.Transaction> transactions = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);

            if (transactions == null)
            {
                return null;
            }

            List<PickListReportItem> pickTickets = [];
            foreach (DataAccess.Models.Transaction transaction in transactions)
            {
                // The listing may be missing, in which case every listing-based field of the item
                // is null.
                Listing? listing = await db.GetListingByIdAsync(customerId, 0, false, transaction.ItemId, null, null).ConfigureAwait(false);
                eBayShippingService? eBayShippingService = null;
                if (!string.IsNullOrWhiteSpace(transaction.ShippingServiceSelected))
                {
                    eBayShippingService = await db.GetShippingServiceByIdAsync(transaction.ListingSiteId, transaction.ShippingServiceSelected).ConfigureAwait(false);
                }

                PickListReportItem pickTicket = new()
                {
                    PictureUrl = listing?.PictureLoc1,
                    Title = listing?.Title,
                    StorageLocationBin = listing?.StorageLocationBin,
                    Sku = string.IsNullOrWhiteSpace(transaction.Variation_SKU) ? listing?.Sku : transaction.Variation_SKU,
                    Quantity = transaction.QuantityPurchased,
                    OrderLineItemId = transaction.OrderLineItemId,
                    VariationSpecifics = transaction.VariationSpecifics,
                    PictureVariationSpecificName = listing?.PictureVariationSpecificName,
                    TransactionPrice = transaction.TransactionPrice,
                    CMP_ShippingServiceCost = transaction.CMP_ShippingServiceCost,
                    Name = transaction.Name,
                    Street = transaction.Street,
                    Street1 = transaction.Street1,
                    CityName = transaction.CityName,
                    StateOrProvince = transaction.StateOrProvince,
                    PostalCode = transaction.PostalCode,
                    Country = transaction.Country,
                    CountryName = transaction.CountryName,
                    ShippingServiceDescription = eBayShippingService?.Description
                };
                pickTickets.Add(pickTicket);
                // Price
                double netPrice = pickTicket.Quantity * Convert.ToDouble(pickTicket.TransactionPrice);
                double totalPrice = netPrice + (double)pickTicket.CMP_ShippingServiceCost;

                string sameSkuMarkup = string.Empty;
                sameSkuMarkup += "<table class=\"table table-borderless table-responsive-sm\">";
                sameSkuMarkup += "<tr>";

                sameSkuMarkup += "<td>";
                // An empty bin renders &nbsp; so that the large bin div is not left empty.
                sameSkuMarkup += "Storage Location Bin:" + "<div style=\"font-size:2em;font-weight:bold;\">" + (string.IsNullOrWhiteSpace(pickTicket.StorageLocationBin) ? "&nbsp;" : WebUtility.HtmlEncode(pickTicket.StorageLocationBin)) + "</div>";

                sameSkuMarkup += $"<div>Quantity: {transaction.QuantityPurchased}</div>";
                sameSkuMarkup += $"<div>Item Price:{netPrice:N2}</div>";
                sameSkuMarkup += $"<div>Shipping Charged:{pickTicket.CMP_ShippingServiceCost:N2}</div>";
                sameSkuMarkup += $"<div>Total Price:{totalPrice:N2}</div>";
                sameSkuMarkup += "</td>";

                sameSkuMarkup += "</tr>";
                sameSkuMarkup += "</table>";
                pickTicket.Price = sameSkuMarkup;

                // Called after the item is fully populated, because GenerateOrderInfo reads the
                // title, SKU, variation, shipping service and address from it.
                pickTicket.OrderInfo = GenerateOrderInfo(pickTicket);

                // Replaces the picture when the decoded variation specifics hold a value under the
                // listing's picture-variation name. For example, the name "Color" with the
                // specifics {Color: Red} selects the variation pictures whose value is "Red".
                if (!string.IsNullOrWhiteSpace(pickTicket.VariationSpecifics) &&
                    !string.IsNullOrWhiteSpace(pickTicket.PictureVariationSpecificName) &&
                    UtilsType.DecodeVariationSpecifics(pickTicket.VariationSpecifics).TryGetValue(pickTicket.PictureVariationSpecificName, out string? varSpecificVal) &&
                    listing != null)
                {
                    foreach (ListingVariationPicture listingVariationPicture in listing.VariationPictures)
                    {
                        if (listingVariationPicture.VariationSpecificValue != varSpecificVal)
                        {
                            continue;
                        }
                        // Get the first picture if available
                        long minSno = 99999;
                        foreach (Picture pic in listingVariationPicture.Pictures)
                        {
                            if (pic.Sno < minSno)
                            {
                                minSno = pic.Sno;
                                pickTicket.PictureUrl = pic.UploadedPath;
                            }
                        }
                    }
                }
            }

            return pickTickets;
        }

        /// <summary>
        /// Builds a bold "Title (SKU)" line, then the variation and the shipping service when they
        /// are present, then the name and each non-blank address part. The state and postal code
        /// follow the city with bare commas, for example "Springfield,IL,62701". A null title or
        /// SKU concatenates as empty, which gives " ()".
        /// </summary>
        private static string GenerateOrderInfo(PickListReportItem pickListReportItem)
        {
            string orderInfo = "<div style=\"font-size:1.5em;font-weight:bold;\">" + WebUtility.HtmlEncode(pickListReportItem.Title) + " (" + WebUtility.HtmlEncode(pickListReportItem.Sku) + ")</div>";
            if (!string.IsNullOrWhiteSpace(pickListReportItem.VariationSpecifics))
            {
                orderInfo += "<br/><br/>Variation Specific:<br/>" + WebUtility.HtmlEncode(pickListReportItem.VariationSpecifics);
            }
            if (!string.IsNullOrWhiteSpace(pickListReportItem.ShippingServiceDescription))
            {
                orderInfo += "<br/><br/>Shipping Service:<br/>" + WebUtility.HtmlEncode(pickListReportItem.ShippingServiceDescription);
            }

            orderInfo += "<br/><br/>Shipping information: <br/>" + WebUtility.HtmlEncode(pickListReportItem.Name);
            if (!string.IsNullOrWhiteSpace(pickListReportItem.Street))
            {
                orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.Street);
            }

            if (!string.IsNullOrWhiteSpace(pickListReportItem.Street1))
            {
                orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.Street1);
            }

            if (!string.IsNullOrWhiteSpace(pickListReportItem.CityName))
            {
                orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.CityName);
            }

            if (!string.IsNullOrWhiteSpace(pickListReportItem.StateOrProvince))
            {
                orderInfo += "," + WebUtility.HtmlEncode(pickListReportItem.StateOrProvince);
            }

            if (!string.IsNullOrWhiteSpace(pickListReportItem.PostalCode))
            {
                orderInfo += "," + WebUtility.HtmlEncode(pickListReportItem.PostalCode);
            }

            if (!string.IsNullOrWhiteSpace(pickListReportItem.CountryName))
            {
                orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.CountryName);
            }

            return orderInfo;
        }

        /// <summary>
        /// Tries up to three times. Each attempt ensures the container exists, removes any blob
        /// with the same name, uploads the UTF-8 bytes, and sets the headers. Any exception causes
        /// a wait of 1, 2 and then 3 seconds, because retryCnt is 2, 3 and 4 after the increment.
        /// Returns null only when no attempt got as far as creating the blob client.
        /// </summary>
        private async Task<Uri?> SaveInvoiceAsync(string customerId, string fileName, string fileContent)
        {
            var blobServiceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
            // Create blob container if its not exist
            int retryCnt = 1;
            BlobClient? blobClient = null;
            while (retryCnt++ <= 3)
            {
                try
                {
                    BlobContainerClient blobContainerClient = blobServiceClient.GetBlobContainerClient($"{customerId}-private");
                    _ = await blobContainerClient.CreateIfNotExistsAsync();
                    // Delete existing document if it exists
                    _ = await blobContainerClient.DeleteBlobIfExistsAsync("Invoices/" + fileName).ConfigureAwait(false);

                    blobClient = blobContainerClient.GetBlobClient("Invoices/" + fileName);
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(fileContent)))
                    {
                        _ = await blobClient.UploadAsync(ms).ConfigureAwait(false);
                    }
                    // The HTML content type, together with the attachment disposition, makes a
                    // browser download the file rather than display it when the read link is
                    // opened.
                    var headers = new BlobHttpHeaders
                    {
                        ContentType = "text/html",
                        ContentDisposition = "attachment"
                    };
                    _ = await blobClient.SetHttpHeadersAsync(headers).ConfigureAwait(false);
                    break;
                }
                catch (Exception)
                {
                    await Task.Delay(1000 * (retryCnt - 1)).ConfigureAwait(false);
                }
            }

            return blobClient?.Uri;
        }

        /// <summary>
        /// A link that reads the saved invoice for 24 hours; the container of the invoices is private.
        /// </summary>
        private string GetInvoiceReadUrl(string invoiceUrl)
        {
            // The container and blob names are parsed from the stored URL, and the SAS is signed
            // with the connection string's account key, which GenerateSasUri requires.
            var invoiceBlob = new BlobUriBuilder(new Uri(invoiceUrl));
            return new BlobServiceClient(storageConnectionStringForImagesFolder)
                .GetBlobContainerClient(invoiceBlob.BlobContainerName)
                .GetBlobClient(invoiceBlob.BlobName)
                .GenerateSasUri(BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(24)).AbsoluteUri;
        }

        /// <summary>
        /// Throws InvalidInputDataException for a null or empty id list. Otherwise it copies the
        /// stored transactions into TransactionResponse objects and returns them with status 200
        /// and the column metadata.
        /// </summary>
        public async Task<ApiResponse> GetTransactionsByItemIds(string customerId, List<string> eBayItemIds)
        {
            if (eBayItemIds == null || eBayItemIds.Count == 0)
            {
                throw new InvalidInputDataException(localizer["eBayItemIds must be specified"]);
            }

            List<TransactionResponse>? transactionRsps = UtilsType.CreateTargetsFromSources<TransactionResponse, DataAccess.Models.Transaction>(await db.GetTransactionsByItemIdsAsync(customerId, eBayItemIds).ConfigureAwait(false));
            return new ApiResponse
            {
                StatusCode = (int)HttpStatusCode.OK,
                Data = transactionRsps,
                ColumnProperties = GetColumnPropertiesForTransactions()
            };
        }

        public async Task LeaveFeedback(string customerId, LeaveFeedbackRequest request, ActivityLog activityLog)
        {
            (int httpStatusCode, string errorMessage, string shortErrorCode, string requestString) = await helpers.LeaveFeedback(customerId, request).ConfigureAwait(false);
            // The request is recorded before the status check, so failed calls are logged too.
            AddApiCallUrl(activityLog, requestString);
            if (httpStatusCode != (int)HttpStatusCode.OK)
            {
                // For short error code "55", the message is also added to the log's info messages;
                // the exception below is thrown for every non-OK status either way.
                if (shortErrorCode == "55")
                {
                    activityLog?.InfoMessages.Add(errorMessage);
                }
                throw new InvalidInputDataException($"httpStatusCode: {httpStatusCode}, errorMessage: {errorMessage}");
            }
        }

    }

}
