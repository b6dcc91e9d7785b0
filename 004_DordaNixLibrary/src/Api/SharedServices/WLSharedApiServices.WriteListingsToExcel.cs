/*
 * Exports listings to an Excel workbook and keeps listing compatibilities in step with a requested
 * list. ExportSpecifiedListingsToExcelAsync first builds the header row. It then fetches listings
 * in parallel batches of up to 100 and writes one M row per listing, with V rows for its
 * variations and C rows for its compatibilities beneath it. Column A marks the row type of every
 * data row. The finished workbook is either saved under the user's profile folder or uploaded to
 * the customer's blob container and returned as a read-only link. SaveCompatibilitiesAsync
 * replaces a listing's stored compatibilities, UpdateListingCompatibilitiesFromSetIdAsync feeds it
 * the entries of a compatibility set, and GenerateBarCode renders an id pair as a base64 PNG QR
 * code.
 */
using ClosedXML.Excel;
using QRCoder;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.Versioning;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Brings stored compatibilities in line with the request list. Existing records whose id
        /// is not among the positive request ids are deleted, and then every request is saved,
        /// including those with an id of 0 or less. All deletes and saves are started without
        /// waiting and awaited together, so no order between them is kept. A failure in any of them
        /// surfaces from WhenAll only after all have finished.
        /// </summary>
        private async Task SaveCompatibilitiesAsync(string customerId, long listingId, bool isTemplate, List<CompatibilityRequest> compatibilityRequests)
        {
            List<ListingCompatibility> existingCompatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, listingId, isTemplate).ConfigureAwait(false);

            // Only positive ids count as references to existing records, so a request with id 0 is
            // new and cannot keep any existing record from being deleted.
            HashSet<long> requestedIds = new HashSet<long>();
            foreach (CompatibilityRequest request in compatibilityRequests)
            {
                if (request.CompatibilityID > 0)
                {
                    requestedIds.Add(request.CompatibilityID);
                }
            }

            List<Task> tasks = new List<Task>();
            foreach (ListingCompatibility existing in existingCompatibilities)
            {
                // Example: existing ids 3, 5 and 8 with requests carrying ids 5 and 0 delete
                // records 3 and 8, then save both requests.
                if (!requestedIds.Contains(existing.CompatibilityId))
                {
                    tasks.Add(db.DeleteListingCompatibilitiesAsync(customerId, existing));
                }
            }

            foreach (CompatibilityRequest request in compatibilityRequests)
            {
                // The listing id and template flag come from the parameters, not from the request.
                ListingCompatibility compatibility = new ListingCompatibility
                {
                    IsTemplate = isTemplate,
                    ListingId = listingId,
                    CompatibilityId = request.CompatibilityID,
                    CompatibilityValues = request.CompatibilityValues,
                    CompatibilityNotes = request.CompatibilityNotes
                };
                tasks.Add(db.SaveListingCompatibilityAsync(customerId, compatibility));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the compatibilities stored for a compatibility set onto a listing or template. It
        /// returns without change when the listing is not found or lacks a site or primary
        /// category. It also does nothing when the set is not found or its vehicle type differs
        /// from the one looked up for the listing's site and category.
        /// </summary>
        private async Task UpdateListingCompatibilitiesFromSetIdAsync(string customerId, long listingId, bool isTemplate, long csId)
        {
            Listing listing = await db.GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null, true).ConfigureAwait(false);
            if (listing == null)
            {
                return;
            }
            // Both site and primary category are needed to look up the listing's vehicle type
            // below.
            if (string.IsNullOrWhiteSpace(listing.Site) || string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
            {
                return;
            }

            string compatibleVehicleType = await db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
            CompatibilitySet compatibilitySet = await db.GetCompatibilitySetById(customerId, csId).ConfigureAwait(false);
            // string.Equals is ordinal and case-sensitive, and a null vehicle type for the listing
            // makes it return false, so nothing is copied.
            if (compatibilitySet != null && compatibilitySet.CompatibleVehicleType.Equals(compatibleVehicleType))
            {
                List<CompatibilityRequest> compatibilityRequests = new List<CompatibilityRequest>();
                List<ListingCompatibility> setCompatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, compatibilitySet.ListingOrTemplateId, compatibilitySet.IsTemplate).ConfigureAwait(false);
                foreach (ListingCompatibility setCompatibility in setCompatibilities)
                {
                    // The copied requests leave CompatibilityID at its default. Unless that
                    // default is positive, SaveCompatibilitiesAsync keeps none of the listing's
                    // existing compatibilities and saves the set's entries in their place.
                    compatibilityRequests.Add(new CompatibilityRequest
                    {
                        CompatibilityValues = setCompatibility.CompatibilityValues,
                        CompatibilityNotes = setCompatibility.CompatibilityNotes
                    });
                }

                // The id is taken from the loaded listing rather than the parameter, while the
                // template flag is the caller's.
                await SaveCompatibilitiesAsync(customerId, listing.ListingId, isTemplate, compatibilityRequests).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Renders the text idType:idValue, so "SKU" and "A1" give "SKU:A1", as a QR code with
        /// error-correction level Q and 20 pixels per module. It returns the PNG bytes as plain
        /// base64 without a data-URI prefix. System.Drawing's Bitmap limits this to Windows, which
        /// the platform attribute declares.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static string GenerateBarCode(string idType, string idValue)
        {
            string payload = idType + ":" + idValue;
            string base64Image = "";
            using (MemoryStream ms = new MemoryStream())
            {
                using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
                {
                    using (Bitmap bitmap = new QRCode(qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q)).GetGraphic(20))
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                    }
                    // The stream is read only after the bitmap's using block ends, when the PNG
                    // has been fully written to it.
                    base64Image = Convert.ToBase64String(ms.ToArray());
                }
            }
            return base64Image;
        }

        /// <summary>
        /// Builds the export sheet, where row 1 holds headers and column A holds the row type.
        /// Column positions are fixed once by the header pass and reused for every listing. Because
        /// of that, the header loop and the value loop must filter ColumnProperty entries in
        /// exactly the same way. Returns a local file path for desktop requests and a time-limited
        /// blob link otherwise.
        /// </summary>
        private async Task<string> ExportSpecifiedListingsToExcelAsync(string customerId, ExportListingsRequest req, List<long> listingIds)
        {
            XLWorkbook workbook = new XLWorkbook();
            IXLWorksheet worksheet = workbook.Worksheets.Add("Listings");

            int rowno = 1;
            int colno = 2;

            Type listingType = typeof(Listing);
            PropertyInfo[] properties = listingType.GetProperties();

            // Column A's header comes from ExcelColumnNames, and data columns start at 2.
            worksheet.Cell(1, 1).Value = ExcelColumnNames.ColumnNameRowTypes[0];
            bool includeAllColumns = false;
            List<ColumnProperty> availableColumns = null;
            // A null column list means a full export, where every available property is listed and
            // every extra section is switched on. An explicit list, even an empty one, follows the
            // request's section flags.
            if (req.ColumnsToExport != null)
            {
                availableColumns = req.ColumnsToExport;
            }
            else
            {
                includeAllColumns = true;
                // The property list uses the class's IsDesktop value, while the save step at the
                // end branches on req.IsDesktop.
                availableColumns = await lm.GetListOfAvailablePropertiesAsync(customerId, false, req.IsTemplate, IsDesktop).ConfigureAwait(false);
            }

            bool includeItemSpecifics = includeAllColumns || req.ExportItemSpecifics;
            bool includeMainPictures = includeAllColumns || req.ExportPictures;
            bool includeVariations = includeAllColumns || req.ExportVariations;
            bool includeCompatibilities = includeAllColumns || req.ExportCompatibilities;
            bool includeConditionDescriptors = includeAllColumns || req.ExportConditionDescriptors;
            foreach (var cp in availableColumns)
            {
                // Columns with no Excel name, or named Pictures, WeightInGrams or WeightInOunces,
                // get no column. The value loop repeats this same test so that values stay under
                // their headers.
                if (!string.IsNullOrWhiteSpace(cp.ExcelColumnName) && cp.ExcelColumnName != "Pictures" && cp.ExcelColumnName != "WeightInGrams" && cp.ExcelColumnName != "WeightInOunces")
                {
                    //we will export variations as separate columns
                    if (cp.PropertyName == "Pictures")
                    {
                        // Choosing the Pictures, NumVariations, NumCompatibilities or ConditionId
                        // property switches on the matching section, whatever the request flags
                        // say.
                        includeMainPictures = true;
                    }
                    if (cp.PropertyName == "NumVariations")
                    {
                        includeVariations = true;
                    }
                    if (cp.PropertyName == "NumCompatibilities")
                    {
                        includeCompatibilities = true;
                    }

                    if (cp.PropertyName == "ConditionId")
                    {
                        includeConditionDescriptors = true;
                    }

                    // Only the text before the first comma becomes the header, so an Excel name of
                    // "Title,Listing title" is headed "Title".
                    string[] values = cp.ExcelColumnName.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    worksheet.Cell(rowno, colno).Value = values[0];
                    colno++;
                }
            }

            // Each section start is recorded even when the section is off, and then it equals the
            // next section's start. Example with three exported columns in 2 to 4: item specifics
            // sit at 5, pictures at 6 to 29, variations at 30 to 67, compatibilities at 68 to 78,
            // and condition descriptors start at 79.
            int startItemSpecificsColno = colno;
            if (includeItemSpecifics)
            {
                worksheet.Cell(rowno, colno++).Value = "Item Specifics";
            }

            int startMainPicturesColno = colno;
            if (includeMainPictures)
            {
                // Exactly 24 main picture columns are reserved, and the row pass writes at most
                // the first 24 pictures into them.
                for (int i = 1; i <= 24; i++)
                {
                    worksheet.Cell(rowno, colno++).Value = $"Picture{i}";
                }
            }

            // Five name columns are reserved, and the variation passes pad shorter variations with
            // blanks so that the later variation columns line up.
            int maxNumOfVariationNames = 5;
            int startVariationNamesColno = colno;
            if (includeVariations)
            {
                for (int i = 1; i <= maxNumOfVariationNames; i++)
                {
                    worksheet.Cell(rowno, colno++).Value = $"V:Name{i}";
                }
                worksheet.Cell(rowno, colno++).Value = "V:PictureVariationName";
                worksheet.Cell(rowno, colno++).Value = "V:SKU";
                worksheet.Cell(rowno, colno++).Value = "V:Price";
                worksheet.Cell(rowno, colno++).Value = "V:Quantity";
                worksheet.Cell(rowno, colno++).Value = "V:OriginalRetailPrice";
                worksheet.Cell(rowno, colno++).Value = "V:UPC";
                worksheet.Cell(rowno, colno++).Value = "V:ISBN";
                worksheet.Cell(rowno, colno++).Value = "V:EAN";
                worksheet.Cell(rowno, colno++).Value = "V:MPN";
                for (int i = 1; i <= 24; i++)
                {
                    worksheet.Cell(rowno, colno++).Value = $"V:Picture{i}";
                }

            }

            int startCompatibilityColno = colno;
            if (includeCompatibilities)
            {
                // Ten name columns are followed by a notes column, and GenerateCompatibilityRows
                // relies on this by writing notes at the start column plus 10.
                for (int i = 1; i <= 10; i++)
                {
                    worksheet.Cell(rowno, colno++).Value = $"CP:Name{i}";
                }
                worksheet.Cell(rowno, colno++).Value = "CP:Notes";
            }

            // Condition descriptor columns have no fixed headers. A column is added the first time
            // a descriptor name appears in any listing, and conditionDescriptorNames keeps that
            // position for all later listings.
            int startConditionDescriptors = colno;
            List<string> conditionDescriptorNames = new List<string>();

            int maxIdsToProcess = listingIds.Count;
            for (int idIndex = 0; idIndex < maxIdsToProcess; idIndex++)
            {
                List<Task<Listing>> tasks = new List<Task<Listing>>();
                // The inner loop starts up to 100 fetches at once and moves idIndex past the
                // batch.
                for (int idsInParallelProcessed = 0; idsInParallelProcessed < 100 && idIndex < maxIdsToProcess; idsInParallelProcessed++, idIndex++)
                {
                    tasks.Add(db.GetListingByIdAsync(customerId, listingIds[idIndex], req.IsTemplate, null, null, null, true));
                }
                // This decrement cancels the outer loop's increment. With 250 ids, the first batch
                // covers 0 to 99 and leaves idIndex at 100; it drops to 99 here and the outer step
                // brings it back to 100. The last batch covers 200 to 249, and the loop ends at
                // 250.
                idIndex--;

                await Task.WhenAll(tasks).ConfigureAwait(false);

                // Tasks are read in the order they were added, so rows follow the order of
                // listingIds, and a listing that comes back null gets no row.
                foreach (Task<Listing> task in tasks)
                {
                    Listing listing = task.Result;
                    if (listing != null)
                    {
                        // Each listing that is found starts a new M row below whatever was written
                        // for the listing before it.
                        rowno++;
                        colno = 1;
                        worksheet.Cell(rowno, colno++).Value = "M";

                        if (includeConditionDescriptors)
                        {
                            var condDescNames = GetConditionDescriptorNamesForListing(listing);
                            int currentColno = startConditionDescriptors;
                            foreach (string descriptorName in condDescNames.Keys)
                            {
                                if (!conditionDescriptorNames.Contains(descriptorName))
                                {
                                    conditionDescriptorNames.Add(descriptorName);
                                }
                                // IndexOf gives a descriptor name the same column in every
                                // listing. If the first listing brings names A and B and the
                                // second brings only B, B stays at the start column plus 1.
                                currentColno = startConditionDescriptors + conditionDescriptorNames.IndexOf(descriptorName);
                                string descriptorValues = string.Empty;
                                if (condDescNames[descriptorName].Value != null)
                                {
                                    descriptorValues = string.Join(',', condDescNames[descriptorName].Value);
                                }
                                // Only these four names get a header label and a value, while any
                                // other name still takes a column and leaves it empty. For 27503
                                // the descriptor's AdditionalInfo is written instead of its joined
                                // values.
                                if (descriptorName.Equals("27501"))
                                {
                                    worksheet.Cell(1, currentColno).Value = "CD:Professional Grader";
                                    worksheet.Cell(rowno, currentColno).Value = descriptorValues;
                                }
                                else if (descriptorName.Equals("27502"))
                                {
                                    worksheet.Cell(1, currentColno).Value = "CD:Grade";
                                    worksheet.Cell(rowno, currentColno).Value = descriptorValues;
                                }
                                else if (descriptorName.Equals("27503"))
                                {
                                    worksheet.Cell(1, currentColno).Value = "CD:Certification Number";
                                    worksheet.Cell(rowno, currentColno).Value = condDescNames[descriptorName].AdditionalInfo;
                                }
                                else if (descriptorName.Equals("40001"))
                                {
                                    worksheet.Cell(1, currentColno).Value = "CD:Card Condition";
                                    worksheet.Cell(rowno, currentColno).Value = descriptorValues;
                                }
                            }
                        }
                        
                        foreach (ColumnProperty cp in availableColumns)
                        {
                            if (!string.IsNullOrWhiteSpace(cp.ExcelColumnName) && cp.ExcelColumnName != "Pictures" && cp.ExcelColumnName != "WeightInGrams" && cp.ExcelColumnName != "WeightInOunces")
                            {
                                object propObj = null;
                                PropertyInfo p = null;
                                // A column whose Excel name starts with CF: reads the first custom
                                // field whose Name equals the column's PropertyName. Any other
                                // column reads the Listing property of that name by reflection.
                                // Either lookup can find nothing, and then the cell gets a null
                                // value.
                                if (cp.ExcelColumnName.StartsWith("CF:"))
                                {
                                    string propName = cp.PropertyName;
                                    
                                    if (listing.CustomFields != null)
                                    {
                                        foreach (var cf in listing.CustomFields)
                                        {
                                            if (cf.Name == propName)
                                            {
                                                propObj = cf.Value;
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    p = properties.FirstOrDefault(p => p.Name == cp.PropertyName);
                                    if (p != null)
                                    {
                                        propObj = p.GetValue(listing);
                                    }
                                }
                                string propValue = propObj?.ToString();
                                long dummyNum = 0;
                                // Values that parse as a long and are longer than five characters,
                                // such as "1234567" or "-12345", are written with a leading
                                // apostrophe, while "12345" is written as is. This test runs
                                // first, so it also covers custom fields.
                                if (!string.IsNullOrWhiteSpace(propValue) && long.TryParse(propValue, out dummyNum) && propValue.Length > 5)
                                {
                                    worksheet.Cell(rowno, colno).Value = $"'{propObj}";
                                }
                                else if (propValue != null && p != null && p.PropertyType.FullName.Contains("DateTime"))
                                {
                                    worksheet.Cell(rowno, colno).Value = $"'{((DateTime)propObj):yyyy-MM-ddTHH:mm:ssZ}";
                                }
                                else if (propValue != null && propValue.Length > MaxCharactersAllowedInCell)
                                {
                                    // Overlong text is cut so that the kept prefix plus
                                    // ValueTruncatedMessage is exactly MaxCharactersAllowedInCell
                                    // characters long. With an illustrative limit of 100 and a
                                    // 20-character message, the first 80 characters are kept.
                                    propValue = propValue.Substring(0, MaxCharactersAllowedInCell - ValueTruncatedMessage.Length);
                                    propValue += ValueTruncatedMessage;
                                    worksheet.Cell(rowno, colno).Value = propValue;
                                }
                                else
                                {
                                    worksheet.Cell(rowno, colno).Value = propValue;
                                }
                                colno++;
                            }
                        }

                        // The fixed sections are written at their recorded starts, whatever column
                        // the column loop stopped at.
                        colno = startItemSpecificsColno;
                        if (includeItemSpecifics)
                        {
                            worksheet.Cell(rowno, colno++).Value = UtilsType.ConvertItemSpecificsToString(listing.ItemSpecifics);
                        }

                        // Main pictures are written only when the listing has them and the section
                        // is on.
                        if (listing.Pictures != null && includeMainPictures)
                        {
                            colno = startMainPicturesColno;
                            for (int i = 0; i < listing.Pictures.Count && i < 24; i++)
                            {
                                worksheet.Cell(rowno, colno++).Value = listing.Pictures[i].UploadedPath;
                            }
                        }

                        // mainRowno keeps the M row so that the compatibility header labels can
                        // still be placed there after the V rows have moved rowno down.
                        int mainRowno = rowno;
                        if (listing.Variations != null && listing.Variations.Count > 0 && includeVariations)
                        {
                            HashSet<string> variationPicturesProcessed = new HashSet<string>();

                            // This first pass writes variation names onto the M row. Every
                            // variation overwrites the same columns, so the M row ends up holding
                            // the names of the last variation. When that variation has at most
                            // five names, colno then stands at the V:PictureVariationName column.
                            foreach (ListingVariation variation in listing.Variations)
                            {
                                colno = startVariationNamesColno;
                                foreach (NameAndValue nameAndValue in variation.NamesAndValues)
                                {
                                    worksheet.Cell(rowno, colno++).Value = nameAndValue.Name;
                                }
                                //write empty cells so that all variation rows would have max number of variation specific name value pairs, which is 5
                                for (int i = 1; i <= maxNumOfVariationNames - variation.NamesAndValues.Count; i++)
                                {
                                    worksheet.Cell(rowno, colno++).Value = Blank.Value;
                                }
                            }

                            // The picture variation name goes on the M row, and the V rows leave
                            // this column blank.
                            worksheet.Cell(rowno, colno++).Value = listing.PictureVariationSpecificName;

                            foreach (ListingVariation variation in listing.Variations)
                            {
                                // The second pass writes one V row per variation, with the
                                // specific values in the same order as the names written above.
                                rowno++;
                                colno = 1;
                                worksheet.Cell(rowno, colno++).Value = "V";
                                colno = startVariationNamesColno;
                                string varSpecificValue = "";
                                foreach (NameAndValue nameAndValue in variation.NamesAndValues)
                                {
                                    worksheet.Cell(rowno, colno++).Value = nameAndValue.Value;
                                    // The value for the picture variation name decides which
                                    // variation pictures this row carries, and it stays empty when
                                    // no name matches.
                                    if (nameAndValue.Name == listing.PictureVariationSpecificName)
                                    {
                                        varSpecificValue = nameAndValue.Value ?? string.Empty;
                                    }
                                }
                                //write empty cells so that all variation rows would have max number of variation specific name value pairs, which is 5
                                for (int i = 1; i <= 5 - variation.NamesAndValues.Count; i++)
                                {
                                    worksheet.Cell(rowno, colno++).Value = Blank.Value;
                                }

                                worksheet.Cell(rowno, colno++).Value = Blank.Value;

                                // These eight cells follow the header order SKU, Price, Quantity,
                                // OriginalRetailPrice, UPC, ISBN, EAN and MPN, with StartPrice
                                // going under Price.
                                worksheet.Cell(rowno, colno++).Value = variation.SKU;
                                worksheet.Cell(rowno, colno++).Value = variation.StartPrice;
                                worksheet.Cell(rowno, colno++).Value = variation.Quantity;
                                worksheet.Cell(rowno, colno++).Value = variation.OriginalRetailPrice;
                                worksheet.Cell(rowno, colno++).Value = variation.UPC;
                                worksheet.Cell(rowno, colno++).Value = variation.ISBN;
                                worksheet.Cell(rowno, colno++).Value = variation.EAN;
                                worksheet.Cell(rowno, colno++).Value = variation.MPN;

                                // Pictures for a variation value are written only once, on the
                                // first V row carrying that value, starting right after the MPN
                                // cell. Every VariationPictures entry with a matching value
                                // contributes its pictures, and no 24-picture limit applies here.
                                if (!variationPicturesProcessed.Contains(varSpecificValue))
                                {
                                    variationPicturesProcessed.Add(varSpecificValue);

                                    foreach (ListingVariationPicture lvp in listing.VariationPictures)
                                    {
                                        if (lvp.VariationSpecificValue != varSpecificValue)
                                        {
                                            continue;
                                        }

                                        foreach (Picture picture in lvp.Pictures)
                                        {
                                            worksheet.Cell(rowno, colno++).Value = picture.UploadedPath;
                                        }
                                    }
                                }
                            }
                        }

                        // Compatibilities need a vehicle type for the listing's site and category,
                        // search names for that type and at least one stored compatibility. If any
                        // lookup yields nothing, no C rows are written. These lookups are awaited
                        // one listing at a time, unlike the batched listing fetch.
                        if (includeCompatibilities)
                        {
                            string vehicleType = await db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
                            if (!string.IsNullOrWhiteSpace(vehicleType))
                            {
                                var compSearchNames = await db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(listing.Site, vehicleType).ConfigureAwait(false);
                                if (compSearchNames != null && compSearchNames.Count > 0)
                                {
                                    var listingCompatibilities = await db.GetListingCompatibilitiesByIdAsync(listing.CustomerId, listing.ListingId, listing.IsTemplate).ConfigureAwait(false);
                                    if (listingCompatibilities != null && listingCompatibilities.Count > 0)
                                    {
                                        // The helper receives the first compatibility, the M row
                                        // and the compatibility start column. The C rows then
                                        // begin on the row after the current one, below any V
                                        // rows.
                                        AddCompatibilitySearchDisplayNames(listing, compSearchNames, listingCompatibilities[0], worksheet, mainRowno, startCompatibilityColno);
                                        rowno++;

                                        // rowno becomes the row just after the last C row.
                                        rowno = GenerateCompatibilityRows(listing, listingCompatibilities, worksheet, rowno, startCompatibilityColno);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The file name is built from the current UTC time down to the second.
            string fileNameInWhichToSave = $"exportedListings-{DateTime.UtcNow:yyyy-MM-dd-HH-mm-ss}.xlsx";
            if (req.IsDesktop)
            {
                // Desktop exports go to DordaNix\download under the user's profile folder, which
                // is created on first use, and the full local path is returned.
                string downloadDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DordaNix\\download");
                if (!Directory.Exists(downloadDirectory))
                {
                    Directory.CreateDirectory(downloadDirectory);
                }

                string filePathToSave = Path.Combine(downloadDirectory, fileNameInWhichToSave);
                workbook.SaveAs(filePathToSave);
                return filePathToSave;
            }
            else
            {
                // Other exports are uploaded as exportedData/ plus the file name inside the
                // customer's container, which is created if missing.
                string blobPath = "exportedData";
                var blobServiceClient = new Azure.Storage.Blobs.BlobServiceClient(storageConnectionStringForImagesFolder);
                // Each customer gets its own private container for the exports.
                var blobContainerClient = blobServiceClient.GetBlobContainerClient($"{customerId}-private");
                await blobContainerClient.CreateIfNotExistsAsync();
                var blobClient = blobContainerClient.GetBlobClient(blobPath + "/" + fileNameInWhichToSave);

                using (MemoryStream ms = new MemoryStream())
                {
                    workbook.SaveAs(ms);
                    // SaveAs leaves the stream at its end, and the upload reads from the current
                    // position, so without the rewind it would send no bytes.
                    ms.Position = 0;
                    await blobClient.UploadAsync(ms).ConfigureAwait(false);
                }

                // The content type is set in a separate call after the upload, marking the blob
                // with the xlsx spreadsheet MIME type.
                var blobHttpHeader = new Azure.Storage.Blobs.Models.BlobHttpHeaders();
                blobHttpHeader.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                blobClient.SetHttpHeaders(blobHttpHeader);
                // The link reads the file for 24 hours.
                return blobClient.GenerateSasUri(Azure.Storage.Sas.BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(24)).AbsoluteUri;
            }
        }

        /// <summary>
        /// Maps each non-blank descriptor name to its descriptor. For a repeated name only the
        /// first descriptor is kept, and a null or empty array gives an empty map.
        /// </summary>
        private Dictionary<string, ConditionDescriptorType> GetConditionDescriptorNamesForListing(Listing listing)
        {
            Dictionary<string, ConditionDescriptorType> condDescNames = new Dictionary<string, ConditionDescriptorType>();
            if (listing.ConditionDescriptors != null && listing.ConditionDescriptors.Length > 0)
            {
                foreach (var cd in listing.ConditionDescriptors)
                {
                    if (!string.IsNullOrWhiteSpace(cd.Name) && !condDescNames.ContainsKey(cd.Name))
                    {
                        condDescNames.Add(cd.Name, cd);
                    }
                }
            }
            return condDescNames;
        }

        /// <summary>
        /// Writes one C row per compatibility, starting at rowno. Column A gets C, the values fill
        /// the CP:Name columns in order, and non-blank notes go to the CP:Notes column at the start
        /// column plus 10. Returns the row after the last one written, or rowno unchanged when the
        /// list is empty.
        /// </summary>
        private static int GenerateCompatibilityRows(Listing listing, List<ListingCompatibility> listingCompatibilities, IXLWorksheet worksheet, int rowno, int compatibilityNamesStartColno)
        {
            foreach (ListingCompatibility listingCompatibility in listingCompatibilities)
            {
                worksheet.Cell(rowno, 1).Value = "C";
                int colno = compatibilityNamesStartColno;
                foreach (NameAndValue nameAndValue in listingCompatibility.CompatibilityValues)
                {
                    worksheet.Cell(rowno, colno++).Value = nameAndValue.Value;
                }
                if (!string.IsNullOrWhiteSpace(listingCompatibility.CompatibilityNotes))
                {
                    worksheet.Cell(rowno, compatibilityNamesStartColno + 10).Value = listingCompatibility.CompatibilityNotes;
                }
                rowno++;
            }

            return rowno;
        }
    }
}
