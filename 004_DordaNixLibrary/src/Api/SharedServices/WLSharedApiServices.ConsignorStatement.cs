/*
 * Builds a PDF consignor statement for one customer's sales over a date range, stores it in Azure
 * Blob Storage and emails the blob's URL to the customer. GenerateConsignorStatement checks the
 * employee's permission, turns the optional request dates into whole local days and then UTC,
 * loads the sale lines and groups them by consignor. For each consignor it writes a heading block
 * and a table. GenerateStatementForConsignor lays out the item rows, and
 * GenerateStatementSummaryForConsignor then appends totals to that same table. The finished bytes
 * are uploaded and SendConsignorStatementGenerationCompletedEmailToCustomerAsync mails the link,
 * which is also returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using iText.Kernel.Colors;
using iText.Kernel.Geom;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        public async Task<string> GenerateConsignorStatement(string customerId, string employeeCustomerId, SalesReportRequest request)
        {
            // The permission is checked against the employee, not the customer, and any non-blank
            // error stops the call before any data is read.
            string error = await CheckPermissionAsync(employeeCustomerId, Permission.ViewConsignorReport).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new InsufficientPermissionException(error);
            }

            // The customer is loaded up front because its email address and first name are needed
            // for the completion email at the end.
            Customer? customer = await db.GetOnlineOrDesktopCustomerById(customerId).ConfigureAwait(false);
            if(customer == null)
            {
                throw new InvalidInputDataException("No such customer");
            }

            // The end bound is one tick before the next midnight, e.g. a chosen 2024-03-15
            // becomes the very end of 15 March, so the whole day falls inside the range.
            DateTime endDate = DateTime.Now;
            // Both branches use the same truncate, add a day, subtract a tick sequence; they
            // differ only in whether today or the requested end date is the base.
            if (!request.EndDate.HasValue)
            {
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
                endDate = endDate.AddDays(1);
                endDate = endDate.AddTicks(-1); //end of day
            }
            else
            {
                endDate = new DateTime(request.EndDate.Value.Year, request.EndDate.Value.Month, request.EndDate.Value.Day, 0, 0, 0);
                endDate = endDate.AddDays(1);
                endDate = endDate.AddTicks(-1); //end of day
            }

            DateTime startDate;
            // With no start date, the range opens on the first of the end date's month, e.g. an
            // end of 2024-03-15 gives a start of 2024-03-01 00:00.
            if (!request.StartDate.HasValue)
            {
                startDate = new DateTime(endDate.Year, endDate.Month, 1, 0, 0, 0); //seting start of selected month
            }
            else
            {
                startDate = new DateTime(request.StartDate.Value.Year, request.StartDate.Value.Month, request.StartDate.Value.Day, 0, 0, 0);
            }

            // Because the end is pushed to the last tick of its day, a start and end on the same
            // date pass this check and cover that one full day.
            if (startDate > endDate)
            {
                throw new InvalidInputDataException("End date can not be earlier than Start date");
            }

            // The computed bounds are treated as local wall-clock times and converted to UTC. In
            // UTC+2, a start of 2024-03-01 00:00 local becomes 2024-02-29 22:00 UTC. The request
            // object is overwritten, so the caller sees the UTC values afterwards.
            startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Local);
            endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Local);

            request.StartDate = startDate.ToUniversalTime();
            request.EndDate = endDate.ToUniversalTime();

            // The query uses the UTC bounds, while the PDF headings below print the local
            // startDate and endDate.
            List<SalesReportLineItem> salesReportItems = await db.GetSalesReportForCustomer(customerId, 
                                                                            request.StartDate.Value, 
                                                                            request.EndDate.Value, 
                                                                            request.SelectedAccount, 
                                                                            true, 
                                                                            request.SelectedConsignorId,
                                                                            request.OnlyPaidConsignors).ConfigureAwait(false);

            // Sale lines are grouped per consignor and keep the order the query returned them in.
            // Lines with a null ConsignorId or an id of zero or less are left out of the statement
            // entirely.
            Dictionary<long, List<SalesReportLineItem>> mapOfSaleReportItemsByConsignorId = new Dictionary<long, List<SalesReportLineItem>>();
            foreach(SalesReportLineItem item in salesReportItems)
            {
                if(item.ConsignorId != null)
                {
                    if(item.ConsignorId.Value > 0)
                    {
                        List<SalesReportLineItem>? itemsList;
                        if (mapOfSaleReportItemsByConsignorId.TryGetValue(item.ConsignorId.Value, out itemsList))
                        {
                            itemsList.Add(item);
                        }
                        else
                        {
                            mapOfSaleReportItemsByConsignorId.Add(item.ConsignorId.Value, new List<SalesReportLineItem> { item});
                        }
                    }
                }
            }

            // This lookup supplies consignor names for the headings. Dictionary.Add throws if two
            // consignors share a ConsignorId. Every grouped consignor id is expected to appear
            // here, because the indexer below throws KeyNotFoundException otherwise.
            List<Consignor> consignors = await db.GetAllConsignors(customerId).ConfigureAwait(false);
            Dictionary<long, Consignor> mapOfConsignorById = new Dictionary<long, Consignor>();
            foreach(Consignor consignor in consignors)
            {
                mapOfConsignorById.Add(consignor.ConsignorId, consignor);
            }

            using MemoryStream ms = new MemoryStream();
            using PdfWriter pdfWriter = new PdfWriter(ms);
            using PdfDocument pdfDocument = new PdfDocument(pdfWriter);
            using Document doc = new Document(pdfDocument, PageSize.A4);

            Style headingTextStyle = new Style();
            headingTextStyle.SetBold();

            // Each consignor after the first starts on a fresh page, so no consignor's statement
            // shares a page with the previous one. Consignors are visited in the dictionary's
            // enumeration order.
            bool isFirstTime = true;
            foreach(long consignorId in mapOfSaleReportItemsByConsignorId.Keys)
            {
                if (isFirstTime)
                {
                    isFirstTime = false;
                }
                else
                {
                    doc.Add(new AreaBreak(AreaBreakType.NEXT_PAGE));
                }
                doc.Add(new Paragraph("Statement for the period").AddStyle(headingTextStyle).SetTextAlignment(TextAlignment.CENTER));
                doc.Add(new Paragraph($"{startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}").AddStyle(headingTextStyle).SetTextAlignment(TextAlignment.CENTER));

                // An empty paragraph with only a bottom border, spaced 10 points above and below,
                // serves as a horizontal rule between the period heading and the consignor name.
                Paragraph horizontalLineParagraph = new Paragraph();
                horizontalLineParagraph.SetBorder(Border.NO_BORDER);
                horizontalLineParagraph.SetBorderBottom(new SolidBorder(ColorConstants.BLACK, 0));
                horizontalLineParagraph.SetMarginTop(10);
                horizontalLineParagraph.SetMarginBottom(10);
                doc.Add(horizontalLineParagraph);

                doc.Add(new Paragraph(mapOfConsignorById[consignorId].ConsignorName).AddStyle(headingTextStyle).SetTextAlignment(TextAlignment.CENTER));

                // The item table must be built before the summary, because the totals rows are
                // appended to the end of the same three-column table.
                Table tableConsignorStatement = GenerateStatementForConsignor(consignorId, mapOfSaleReportItemsByConsignorId[consignorId]);
                GenerateStatementSummaryForConsignor(tableConsignorStatement, consignorId, mapOfSaleReportItemsByConsignorId[consignorId]);
                doc.Add(tableConsignorStatement);
            }

            // When no consignor had qualifying sales, nothing has been added yet, so a blank page
            // is inserted to give the closed PDF at least one page.
            if (pdfDocument.GetNumberOfPages() == 0)
            {
                pdfDocument.AddNewPage();
            }
            // The document must be closed before reading the stream, since closing writes out the
            // rest of the PDF into the MemoryStream.
            doc.Close();
            byte[] pdfBytes = ms.ToArray();

            // The name combines the UTC range dates, the current UTC ticks and 32 random bytes as
            // 64 hex characters, so repeated runs over the same range get distinct blob names. The
            // dates are the UTC values, so they can be a day earlier than the local dates printed
            // in the PDF.
            string fileNameInWhichToSave = $"ConsignorStatement_{request.StartDate:yyyy-MM-dd}_{request.EndDate:yyyy-MM-dd}_{DateTime.UtcNow.Ticks}_{Convert.ToHexString(RandomNumberGenerator.GetBytes(32))}.pdf";
            string blobPath = "ConsignorStatements";
            BlobServiceClient blobServiceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
            // Each customer has its own container, named by customer id. It is created on first
            // use with blob-level public access, which lets the returned URL be read without
            // credentials.
            BlobContainerClient blobContainerClient = blobServiceClient.GetBlobContainerClient($"{customerId}");
            await blobContainerClient.CreateIfNotExistsAsync(PublicAccessType.Blob).ConfigureAwait(false);
            BlobClient blobClient = blobContainerClient.GetBlobClient(blobPath + "/" + fileNameInWhichToSave);
            BlobHttpHeaders blobHttpHeaders = new BlobHttpHeaders();
            blobHttpHeaders.ContentType = "application/pdf";
            // The content type is set to application/pdf so the blob is served as a PDF when the
            // URL is opened.
            await blobClient.UploadAsync(new BinaryData(pdfBytes), new BlobUploadOptions { HttpHeaders = blobHttpHeaders }).ConfigureAwait(false);

            string fileUploadURL = $"{blobClient.Uri}";
            // The email is sent only after the upload has finished. Its bool result is not
            // checked, and the URL is returned either way.
            await SendConsignorStatementGenerationCompletedEmailToCustomerAsync(customer, fileUploadURL).ConfigureAwait(false);

            return fileUploadURL;
        }

        /// <summary>
        /// Builds an HTML message containing the customer's first name and the statement URL, then
        /// returns whatever bool UtilsType.SendEmail reports.
        /// </summary>
        private async Task<bool> SendConsignorStatementGenerationCompletedEmailToCustomerAsync(Customer customer, string exportResultForEmail)
        {
            // The sender is also copied, so each notification leaves a copy with the sending
            // address as well as the customer.
            SendEmailRequest emailRequest = new SendEmailRequest
            {
                From = "support@shop.example",
                To = customer.EmailAddress,
                Cc = "support@shop.example",
                Subject = "Consignor Statement generated",
                IsHtml = true
            };

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");

            stringBuilder.Append("<div style='text-align:center;' >");
            stringBuilder.Append("<img src='https://shop.example/images/logo.png' /><p/><hr/>");
            stringBuilder.Append("</div>");

            stringBuilder.Append("<div style='background-color: wheat;padding:20px;'>");

            stringBuilder.Append($"Hello <strong> {customer.FirstName} </strong>,<p/><p/>");
            stringBuilder.Append($"This email is sent by {emailRequest.From} to let you know that the Consignor Statement was successfully generated.<p/>");
            stringBuilder.Append($"You can download the statement from the URL: {exportResultForEmail} <p/>");
            stringBuilder.Append($"This message is intended for {emailRequest.To}. If you are not the intended receipient, please delete this email immediately.<p/>");

            stringBuilder.Append("-DordaNix Support Team<p/>");
            stringBuilder.Append("<a href='https://shop.example'>DordaNix Website</a><p/>");
            stringBuilder.Append("<a href='https://facebook.com/example-page'>Facebook</a><p/>");
            stringBuilder.Append("<a href='https://twitter.com/example_handle'>Twitter</a><p/><p/>");

            stringBuilder.Append("PS: <strong>To avoid the possibility of not receiving emails from us, ");
            stringBuilder.Append("please add our domain shop.example to your contact list</strong>.<p/>");

            stringBuilder.Append("</div>");

            stringBuilder.Append("</td></tr></table></body></html>");

            emailRequest.MessageBody = stringBuilder.ToString();

            return await UtilsType.SendEmail(emailRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates a three-column table at 15/70/15 percent widths for Date, Particulars and
        /// Amount. Each sale line produces five rows: date and title with item id, quantity, sale
        /// price, commission and amount payable. Header cells are added with AddHeaderCell, so
        /// iText repeats them on each page the table spans.
        /// </summary>
        private Table GenerateStatementForConsignor(long consignorId, List<SalesReportLineItem> salesReportLineItems)
        {
            Table table = new Table(UnitValue.CreatePercentArray(new float[] { 15, 70, 15 }));
            table.SetBorder(Border.NO_BORDER);
            Cell column1Heaeder = new Cell().Add(new Paragraph("Date")).SetBorder(Border.NO_BORDER);
            Cell column2Heaeder = new Cell().Add(new Paragraph("Particulars")).SetBorder(Border.NO_BORDER);
            Cell column3Heaeder = new Cell().Add(new Paragraph("Amount")).SetBorder(Border.NO_BORDER);
            column1Heaeder.SetTextAlignment(TextAlignment.CENTER);
            column2Heaeder.SetTextAlignment(TextAlignment.CENTER);
            column3Heaeder.SetTextAlignment(TextAlignment.CENTER);
            column1Heaeder.SetPadding(10);
            table.AddHeaderCell(column1Heaeder);
            table.AddHeaderCell(column2Heaeder);
            table.AddHeaderCell(column3Heaeder);

            // isFirstTime stops a separator from being placed before the first item. After the
            // loop it also shows whether any item was written at all.
            bool isFirstTime = true;
            foreach (SalesReportLineItem salesReportLineItem in salesReportLineItems)
            {
                if (isFirstTime)
                {
                    isFirstTime = false;
                }
                else
                {
                    // The separator cell spans all three columns and draws only its bottom border,
                    // giving a full-width line between items.
                    Cell lineHorizontalRow = new Cell(1,3).SetBorder(Border.NO_BORDER);
                    lineHorizontalRow.SetBorderBottom(new SolidBorder(ColorConstants.BLACK, 0));
                    table.AddCell(lineHorizontalRow).SetMarginTop(10).SetMarginBottom(10);
                }
                Cell column1Row1 = new Cell().Add(new Paragraph($"{salesReportLineItem.SaleDate:yyyy-MM-dd}")).SetBorder(Border.NO_BORDER);
                Cell column2Row1 = new Cell().Add(new Paragraph($"{salesReportLineItem.ItemTitle}({salesReportLineItem.ItemId})")).SetBorder(Border.NO_BORDER).SetBold();
                Cell column3Row1 = new Cell().Add(new Paragraph($"")).SetBorder(Border.NO_BORDER);
                table.AddCell(column1Row1);
                table.AddCell(column2Row1);
                table.AddCell(column3Row1);

                Cell column1Row2 = new Cell().Add(new Paragraph("")).SetBorder(Border.NO_BORDER);
                Cell column2Row2 = new Cell().Add(new Paragraph($"Quantity sold: {salesReportLineItem.Quantity}")).SetBorder(Border.NO_BORDER);
                Cell column3Row2 = new Cell().Add(new Paragraph($"")).SetBorder(Border.NO_BORDER);
                table.AddCell(column1Row2);
                table.AddCell(column2Row2);
                table.AddCell(column3Row2);

                Cell column1Row3 = new Cell().Add(new Paragraph("")).SetBorder(Border.NO_BORDER);
                Cell column2Row3 = new Cell().Add(new Paragraph("Sale Price").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                Cell column3Row3 = new Cell().Add(new Paragraph($"{salesReportLineItem.OrderSubTotal:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                table.AddCell(column1Row3);
                table.AddCell(column2Row3);
                table.AddCell(column3Row3);

                Cell column1Row4 = new Cell().Add(new Paragraph("")).SetBorder(Border.NO_BORDER);
                Cell column2Row4 = new Cell().Add(new Paragraph("Commission").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                Cell column3Row4 = new Cell().Add(new Paragraph($"{salesReportLineItem.ConsignorCommission:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                table.AddCell(column1Row4);
                table.AddCell(column2Row4);
                table.AddCell(column3Row4);

                Cell column1Row5 = new Cell().Add(new Paragraph("")).SetBorder(Border.NO_BORDER);
                Cell column2Row5 = new Cell().Add(new Paragraph("New amount payable").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                Cell column3Row5 = new Cell().Add(new Paragraph($"{salesReportLineItem.AmountPayableToConsignor:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
                table.AddCell(column1Row5);
                table.AddCell(column2Row5);
                table.AddCell(column3Row5);
            }

            // A closing rule is added only when at least one item was written, which separates the
            // last item from the totals block.
            if (!isFirstTime)
            {
                Cell lineHorizontalRow = new Cell(1, 3).SetBorder(Border.NO_BORDER);
                lineHorizontalRow.SetBorderBottom(new SolidBorder(ColorConstants.BLACK, 0));
                table.AddCell(lineHorizontalRow).SetMarginTop(10).SetMarginBottom(10);
            }

            return table;
        }

        /// <summary>
        /// Sums the quantity, sale subtotal, commission and amount payable over the given lines and
        /// appends a totals block to the given table. For example, two lines with subtotals 10.00
        /// and 5.50 give a Sale Price total of 15.50. The decimal totals use N2 formatting, like
        /// the per-item rows.
        /// </summary>
        private void GenerateStatementSummaryForConsignor(Table table, long consignorId, List<SalesReportLineItem> salesReportLineItems)
        {
            int totalQuantity = 0;
            decimal totalSalePrice = 0;
            decimal totalCommission = 0;
            decimal totalAmountPayable = 0;
            foreach (SalesReportLineItem salesReportLineItem in salesReportLineItems)
            {
                totalQuantity += salesReportLineItem.Quantity;
                totalSalePrice += salesReportLineItem.OrderSubTotal;
                totalCommission += salesReportLineItem.ConsignorCommission;
                totalAmountPayable += salesReportLineItem.AmountPayableToConsignor;
            }

            // The TOTALS label spans all three columns so that it sits on its own row above the
            // figures.
            Cell column1Row1 = new Cell(1, 3).Add(new Paragraph("T O T A L S...").SetBold().SetMarginTop(10).SetMarginBottom(10)).SetBorder(Border.NO_BORDER);
            table.AddCell(column1Row1);

            // Each label spans the first two columns, so its value lands in the third, Amount,
            // column under the per-item figures.
            Cell column1Row2 = new Cell(1, 2).Add(new Paragraph("Quantity").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column1Row2);
            Cell column2Row2 = new Cell().Add(new Paragraph($"{totalQuantity}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column2Row2);

            Cell column1Row3 = new Cell(1, 2).Add(new Paragraph("Sale Price").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column1Row3);
            Cell column2Row3 = new Cell().Add(new Paragraph($"{totalSalePrice:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column2Row3);

            Cell column1Row4 = new Cell(1, 2).Add(new Paragraph("Commission").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column1Row4);
            Cell column2Row4 = new Cell().Add(new Paragraph($"{totalCommission:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column2Row4);

            Cell column1Row5 = new Cell(1, 2).Add(new Paragraph("Net amount payable").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column1Row5);
            Cell column2Row5 = new Cell().Add(new Paragraph($"{totalAmountPayable:N2}").SetTextAlignment(TextAlignment.RIGHT)).SetBorder(Border.NO_BORDER);
            table.AddCell(column2Row5);
        }
    }
}
