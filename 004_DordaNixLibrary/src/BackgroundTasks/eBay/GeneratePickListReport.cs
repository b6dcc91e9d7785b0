/*
 * Builds an HTML pick-list report for one customer's paid-but-unshipped orders, uploads it to
 * Azure Blob Storage and records its download URL on the queue message. A queue message enters
 * through RunAsync, which hands the customer id to GeneratePickListAsync. That method loads each
 * order's transactions into PickListReportItem rows, which are sorted by storage bin and carry
 * ready-made HTML for order and price details. GeneratePickListReportHtml then wraps all orders
 * into one Bootstrap-styled page, and SaveReportInStorage uploads it. The message is marked
 * completed whatever the outcome, together with any user or coding error recorded on the way.
 */
using System.Net;
using System.Text;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay;

public class GeneratePickListReport : BaseFunction, IWLQueueTriggeredAzureFunction
{
    /// <summary>
    /// Shared dependencies go to BaseFunction; only the logger is created here, typed to this
    /// class.
    /// </summary>
    public GeneratePickListReport(
        IDbManager db,
        IStringLocalizer<LocalizedMessages> localizer,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ListingManager listingManager,
        Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = loggerFactory.CreateLogger<GeneratePickListReport>();
    }

    /// <summary>
    /// If the JSON body deserializes to null, the overload below receives null.
    /// </summary>
    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
        await RunAsync(qm).ConfigureAwait(false);
    }

    /// <summary>
    /// The finally block runs on every path, including the early returns, so the message is always
    /// marked completed with whichever of userError or codingError was set.
    /// </summary>
    public async Task RunAsync(QueueMessage? qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);
            // Returns without error when queueMessage is still null after Init, for example when
            // the message body was null.
            if (queueMessage == null) return;
            // If a user error is already recorded, this throws; the exception lands in the catch
            // below and is also recorded as a coding error.
            ValidateRequest();

            (var errorMsg, var reportURL) = await GeneratePickListAsync(queueMessage.CustomerId!).ConfigureAwait(false);
            // A non-empty message from the upload becomes a user error, and no download URL is
            // added.
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                userError = UtilsType.CreateUserError(queueMessage, errorMsg);
                return;
            }

            queueMessage.InfoMessages.Add($"Download Url: {reportURL}");
        }
        catch (Exception ex)
        {
            // Exceptions from anywhere in the run, including container creation in
            // SaveReportInStorage, end up here as a coding error rather than escaping the
            // function.
            codingError = UtilsType.CreateCodingError(queueMessage, ex);
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError: userError, codingError: codingError)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the upload result: either an error message or the public blob URL, never both set by
    /// SaveReportInStorage.
    /// </summary>
    public async Task<(string? errorMsg, string? reportURL)> GeneratePickListAsync(string customerId)
    {
        var allOrderIds = await db.GetAllPaidNotShippedOrderIds(customerId);

        var reportItems = new Dictionary<string, List<PickListReportItem>>();
        var orderIdsProcessed = new HashSet<string>();

        foreach (var orderId in allOrderIds)
        {
            // Duplicate order ids are skipped because Dictionary.Add would throw on a repeated
            // key; the first occurrence keeps its position.
            if (orderIdsProcessed.Contains(orderId))
                continue;

            orderIdsProcessed.Add(orderId);

            var items = await this.GeneratePickListAsync(customerId, orderId).ConfigureAwait(false);
            // Orders whose transaction lookup returns null are left out of the report entirely,
            // while an order with an empty transaction list still appears with an item count of 0.
            if (items != null) reportItems.Add(orderId, items);
        }

        (var errorMessage, var fileUploadURL) = await SaveReportInStorage(customerId, reportItems).ConfigureAwait(false);
        // With no orders, an almost empty report containing only the header rows is still
        // generated and uploaded.
        return (errorMessage, fileUploadURL);
    }

    private async Task<(string? errorMessage, string? fileUploadURL)> SaveReportInStorage(string customerId,
        Dictionary<string, List<PickListReportItem>> reportItems)
    {
        //Convert the report items to html.
        var reportAsHtml = GeneratePickListReportHtml(reportItems);
        // The UTC timestamp plus a 32-hex-digit GUID ("N" format, no hyphens) keeps names unique
        // even when two reports are made in the same second.
        var fileNameInWhichToSave = $"PickListReport-{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}-{Guid.NewGuid():N}.html";
        string blobPath = "PickListReports";

        var blobServiceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
        // Each customer gets a container named by the customer id, and reports sit under the
        // "PickListReports/" prefix inside it.
        var containerName = customerId;
        var blobContainerClient = blobServiceClient.GetBlobContainerClient(containerName ?? "");

        // Blob-level public access lets the returned blob URI work as a download link without
        // credentials. This call is outside the try below, so a failure here propagates to
        // RunAsync instead of becoming an error message.
        await blobContainerClient.CreateIfNotExistsAsync(PublicAccessType.Blob);

        var blobClient = blobContainerClient.GetBlobClient(blobPath + "/" + fileNameInWhichToSave);
        var blobHttpHeader = new BlobHttpHeaders
        {
            ContentType = "text/html"
        };

        // Only the upload step is guarded; an exception there yields the exception message and a
        // null URL.
        string? errorMessage = null;
        string? fileUploadURL = null;

        try
        {
            var byteArray = System.Text.Encoding.UTF8.GetBytes(reportAsHtml);

            await using var ms = new MemoryStream();
            ms.Write(byteArray, 0, byteArray.Length);
            // The stream must be rewound after writing, or UploadAsync would read from the end and
            // upload nothing.
            ms.Position = 0;
            await blobClient.UploadAsync(ms, blobHttpHeader).ConfigureAwait(false);

            fileUploadURL =
                $"{blobClient.Uri}";
        }
        catch (Exception e)
        {
            errorMessage = e.Message;
            Console.Write(e.ToString());
        }

        return (errorMessage, fileUploadURL);
    }

    private static string GeneratePickListReportHtml(Dictionary<string, List<PickListReportItem>> reportItems)
    {
        var results = new StringBuilder();
        results.Append("<!DOCTYPE html>");

        results.Append("<html lang=\"en\">");

        results.Append("<head>");
        results.Append("<meta charset=\"utf-8\" />");
        results.Append("<meta http-equiv=\"Content-Language\" content=\"en\" />");
        results.Append("<meta name=\"description\" content=\"\" />");
        results.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />");
        results.Append("<title>DordaNix | Best affordable eBay Listing application</title>");
        results.Append("<base href=\"/\" />");
        results.Append(
            "<link href=\"https://cdn.jsdelivr.net/npm/bootstrap@5.3.2/dist/css/bootstrap.min.css\" rel=\"stylesheet\" integrity=\"sha384-T3c6CoIi6uLrA9TneNEoa7RxnatzjcDSCmG1MXxSR1GAsXEV/Dwwykc2MPK8M2HN\" crossorigin=\"anonymous\">");
        results.Append("</head>");

        results.Append("<body>");
        results.Append("<table class=\"table table-borderless table-responsive-sm\">");

        results.Append("<tr>");
        results.Append("<td colspan='3' style='font-weight:bold;text-align:center;'>");
        results.Append("Pick Ticket Report");
        results.Append("</td>");
        results.Append("</tr>");

        results.Append("<tr>");
        results.Append("<td colspan='3' style='font-weight:bold;text-align:center;'>");
        results.Append("for all Paid Not Shipped Orders");
        results.Append("</td>");
        results.Append("</tr>");

        results.Append("<tr>");
        results.Append("<td colspan='3' style='font-weight:bold;text-align:center;'>");
        results.Append($"as on {DateTime.UtcNow: yyyy-MM-dd HH:mm:ss} GMT");
        results.Append("</td>");
        results.Append("</tr>");

        results.Append("<tr>");
        results.Append("<td colspan='3' style='font-weight:bold;text-align:center;'>");
        results.Append("<hr style=\"border-bottom:solid lightblue 5px;\" />");
        results.Append("</td>");
        results.Append("</tr>");

        // Each order gets a bold heading row followed by one row per item; the item rows keep the
        // bin order from GeneratePickListAsync.
        foreach (var orderId in reportItems.Keys)
        {
            var pickTickets = reportItems[orderId];

            results.Append("<tr>");
            results.Append("<td colspan='3' style='font-weight:bold;'>");
            results.Append($"OrderId: {WebUtility.HtmlEncode(orderId)}, Item Count: {pickTickets.Count}");
            results.Append("</td>");
            results.Append("</tr>");

            var count = 0;
            foreach (var pickTicket in pickTickets)
            {
                count++;

                results.Append("<tr>");

                results.Append("<td style=\"vertical-align:top;\">");
                // The image column shows either the listing's main picture or, when one was
                // matched, the picture for the purchased variation.
                results.Append($"<img src=\"{WebUtility.HtmlEncode(pickTicket.PictureUrl)}\" width='200' style='border:none;'/>");
                results.Append("</td>");

                results.Append("<td>");
                // OrderInfo and Price are already HTML fragments whose data parts were encoded
                // when built, so they are appended without further encoding.
                results.Append(pickTicket.OrderInfo);
                results.Append("</td>");

                results.Append("<td>");
                results.Append(pickTicket.Price);
                results.Append("</td>");

                results.Append("</tr>");

                // Red separators go only between items: an order with 3 items gets 2 red lines,
                // and the last item is followed by the blue order separator instead.
                if (count < pickTickets.Count)
                {
                    results.Append("<tr><td colspan=\"3\"><hr style=\"border-bottom:solid red 2px;\" /></td></tr>");
                }
            }

            results.Append("<tr><td colspan=\"3\"><hr style=\"border-bottom:solid blue 5px;\" /></td></tr>");
            results.Append("<tr><td colspan=\"3\"><p></p></td></tr>");
        }

        results.Append("</table>");
        results.Append("</body>");

        results.Append("</html>");

        return results.ToString();
    }

    /// <summary>
    /// Returns null only when no transactions come back. Otherwise it returns one item per
    /// transaction, sorted by storage bin.
    /// </summary>
    private async Task<List<PickListReportItem>?> GeneratePickListAsync(string customerId, string orderId)
    {
        var transactions = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
        if (transactions == null) return null;

        var pickTickets = new List<PickListReportItem>();

        foreach (var transaction in transactions)
        {
            // When the listing is not found, the item still appears, with a "Not found" title
            // built from the eBay item id and without a bin, picture or listing SKU.
            var listing = await db.GetListingByIdAsync(customerId, 0, false,
                transaction.ItemId, null, null, true).ConfigureAwait(false);

            eBayShippingService? selectedShippingService = null;
            // The shipping service is looked up only when the transaction names one; otherwise the
            // description stays null and GenerateOrderInfo omits that section.
            if (!string.IsNullOrWhiteSpace(transaction.ShippingServiceSelected))
            {
                selectedShippingService = await db
                    .GetShippingServiceByIdAsync(transaction.ListingSiteId!, transaction.ShippingServiceSelected)
                    .ConfigureAwait(false);
            }

            var pickTicket = new PickListReportItem
            {
                PictureUrl = listing?.PictureLoc1,
                Title = listing?.Title ?? "eBay Item Id: " + transaction.ItemId + " - Not found",
                StorageLocationBin = listing?.StorageLocationBin,
                Sku = string.IsNullOrWhiteSpace(transaction.Variation_SKU)
                    ? listing?.Sku
                    : transaction.Variation_SKU,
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
                ShippingServiceDescription = selectedShippingService?.Description
            };

            pickTickets.Add(pickTicket);

            // Item price is quantity times unit price, plus shipping for the total: 2 × 12.50 =
            // 25.00, plus 4.00 shipping gives 29.00. N2 formats both with two decimals in the
            // current culture.
            var totalPriceWithoutShipping = pickTicket.Quantity * Convert.ToDouble(pickTicket.TransactionPrice);
            var totalPriceWithShipping = totalPriceWithoutShipping + (double)pickTicket.CMP_ShippingServiceCost!;


            var priceInfo = string.Empty;

            //Price Info
            priceInfo += "<table class=\"table table-borderless table-responsive-sm\">";

            priceInfo += "<tr>";

            priceInfo += "<td>";
            // An empty bin still renders a non-breaking space so the large bin block keeps its
            // height.
            priceInfo += $"Storage Location Bin:<div style=\"font-size:2em;font-weight:bold;\">{(string.IsNullOrWhiteSpace(pickTicket.StorageLocationBin) ? "&nbsp;" : WebUtility.HtmlEncode(pickTicket.StorageLocationBin))}</div>";
            priceInfo += $"<div>Quantity: {transaction.QuantityPurchased}</div>";
            priceInfo += $"<div>Item Price:{totalPriceWithoutShipping:N2}</div>";
            priceInfo += $"<div>Shipping Charged:{pickTicket.CMP_ShippingServiceCost:N2}</div>";
            priceInfo += $"<div>Total Price:{totalPriceWithShipping:N2}</div>";
            priceInfo += "</td>";

            priceInfo += "</tr>";

            priceInfo += "</table>";

            pickTicket.Price = priceInfo;


            pickTicket.OrderInfo = GenerateOrderInfo(pickTicket);

            // set picture url if found
            if (!string.IsNullOrWhiteSpace(pickTicket.VariationSpecifics) &&
                !string.IsNullOrWhiteSpace(pickTicket.PictureVariationSpecificName) &&
                UtilsType.DecodeVariationSpecifics(pickTicket.VariationSpecifics)
                    .TryGetValue(pickTicket.PictureVariationSpecificName, out var variationSpecificValue) &&
                listing != null)
            {
                // Runs only when the transaction has variation specifics, the listing names a
                // picture variation specific, the decoded specifics contain that name, and the
                // listing was found.
                foreach (var variationPicture in listing.VariationPictures)
                {
                    if (variationPicture.VariationSpecificValue != variationSpecificValue) continue;

                    //take only first picture
                    var minSno = (long)99999;
                    // Picks the picture with the smallest Sno below 99999. Sno values 3, 1, 2
                    // select Sno 1; if every Sno is 99999 or more, the listing's main picture
                    // stays. Each matching variation group restarts the search, so the last
                    // matching group wins.
                    foreach (var picture in variationPicture.Pictures)
                    {
                        if (picture.Sno >= minSno) continue;

                        minSno = picture.Sno;
                        pickTicket.PictureUrl = picture.UploadedPath;
                    }
                }
            }
        }

        // List.Sort is not stable, so items with equal bins may appear in any relative order.
        pickTickets.Sort(SortByStorageLocationBin);

        return pickTickets;
    }

    /// <summary>
    /// Items with blank bins sort first; the rest are compared after trimming with culture-aware
    /// string comparison, so " A10" and "A2" compare as "A10" and "A2", and "A10" comes first.
    /// </summary>
    private int SortByStorageLocationBin(PickListReportItem x, PickListReportItem y)
    {
        if (string.IsNullOrWhiteSpace(x.StorageLocationBin) && string.IsNullOrWhiteSpace(y.StorageLocationBin))
        {
            return 0;
        }

        if (string.IsNullOrWhiteSpace(x.StorageLocationBin))
        {
            return -1;
        }

        if (string.IsNullOrWhiteSpace(y.StorageLocationBin))
        {
            return 1;
        }

        return x.StorageLocationBin.Trim().CompareTo(y.StorageLocationBin.Trim());
    }

    private static string GenerateOrderInfo(PickListReportItem pickListReportItem)
    {
        // Every value taken from listing or transaction data is HTML-encoded, so the fragment can
        // be inserted raw into the page.
        var orderInfo = "<div style=\"font-size:1.5em;font-weight:bold;\">" + WebUtility.HtmlEncode(pickListReportItem.Title) + " (" +
                        WebUtility.HtmlEncode(pickListReportItem.Sku) + ")</div>";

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
            orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.Street);

        if (!string.IsNullOrWhiteSpace(pickListReportItem.Street1))
            orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.Street1);

        if (!string.IsNullOrWhiteSpace(pickListReportItem.CityName))
            orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.CityName);

        // State and postal code are joined to the city line with commas, for example
        // "Springfield,IL,62701".
        if (!string.IsNullOrWhiteSpace(pickListReportItem.StateOrProvince))
            orderInfo += "," + WebUtility.HtmlEncode(pickListReportItem.StateOrProvince);

        if (!string.IsNullOrWhiteSpace(pickListReportItem.PostalCode))
            orderInfo += "," + WebUtility.HtmlEncode(pickListReportItem.PostalCode);

        if (!string.IsNullOrWhiteSpace(pickListReportItem.CountryName))
            orderInfo += "<br/>" + WebUtility.HtmlEncode(pickListReportItem.CountryName);

        return orderInfo;
    }

    /// <summary>
    /// Validation here relies only on a user error already recorded on this instance, not on the
    /// message's contents.
    /// </summary>
    private void ValidateRequest()
    {
        if (userError != null)
            throw new Exception(localizer["Validation failed"]);
    }
}
