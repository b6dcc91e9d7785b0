/*
 * Refreshes a stored listing from an item returned by the marketplace API, and builds the paged
 * query that lists a customer's listings for a saved view. Variation pictures are compared with
 * what the listing already holds. Stored copies are reused when they still match. Otherwise images
 * are downloaded, saved to blob storage and resized to 250 and 50. Shipping overrides, description
 * text and compatibility rows are copied over in the same way. GetAllAsync resolves the sort, maps
 * the view's columns to property names and adds hidden mandatory fields. It then combines the
 * search, template and folder filters into one query, and writes the effective sort, grid columns
 * and continuation token back into the request.
 */
using Azure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Ebay.Api.Shipping;

namespace DordaNix.Library.Core;

public partial class ListingManager
{
    /// <summary>
    /// Brings listing.VariationPictures in line with the first picture set of
    /// item.Variations.Pictures in two passes. The first pass finds which variation values changed.
    /// The second pass rebuilds only those values, so unchanged values keep their stored Picture
    /// objects. Values stored on the listing but absent from the incoming set are left as they are.
    /// The listing itself is not null-checked.
    /// </summary>
    private async Task FillInVariationPicturesAsync(Listing listing, ItemType item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // With no variation picture data on the item, the listing's stored variation pictures are
        // kept unchanged.
        if (item.Variations == null || item.Variations.Pictures == null)
        {
            return;
        }

        var listOfVariations = item.Variations.Pictures;
        // Only the first picture set is read, so an empty Pictures array throws here.
        var variationSpecificPictureSet = listOfVariations[0];
        listing.PictureVariationSpecificName = variationSpecificPictureSet.VariationSpecificName;

        // Both maps are keyed by variation value. The picture map adds a 1-based position, so a
        // stored "Red" with two pictures gives keys "Red:1" and "Red:2" and a count of Red → 2.
        var mapOfVariationPicturesByValue = new Dictionary<string, Picture>();
        var mapOfPictureCountByValue = new Dictionary<string, int>();
        foreach (var item2 in listing.VariationPictures)
        {
            if (!mapOfPictureCountByValue.ContainsKey(item2.VariationSpecificValue))
            {
                mapOfPictureCountByValue.Add(item2.VariationSpecificValue, item2.Pictures.Count);
            }
            else
            {
                // A repeated variation value in the stored list discards every stored variation
                // picture and both maps. With empty maps, every incoming value then counts as
                // changed and is rebuilt from scratch. The break leaves the loop right after the
                // clear.
                listing.VariationPictures.Clear();
                mapOfPictureCountByValue.Clear();
                mapOfVariationPicturesByValue.Clear();
                break;
            }

            // Numbering starts at 1 to match the incremented-before-use counters in the comparison
            // and rebuild loops, so "value:n" keys line up.
            var sno = 1;
            foreach (var picture in item2.Pictures)
            {
                var key = $"{item2.VariationSpecificValue}:{sno}";
                mapOfVariationPicturesByValue.Add(key, picture);
                sno++;
            }
        }

        // A value is marked changed when it is unknown to the stored list, or its URL count
        // differs (stored 2, incoming 3). It is also marked changed when any URL at position n
        // differs from the stored UploadedPath, or the stored picture lacks a local, medium or
        // thumbnail path.
        if (variationSpecificPictureSet.VariationSpecificPictureSet != null)
        {
            var setOfValuesWhosePictureChanged = new HashSet<string>();
            foreach (var variationImages in variationSpecificPictureSet.VariationSpecificPictureSet)
            {
                var variationSpecificValue = variationImages.VariationSpecificValue;
                if (variationImages.PictureURL != null)
                {
                    if (mapOfPictureCountByValue.TryGetValue(variationSpecificValue, out var v))
                    {
                        if (v != variationImages.PictureURL.Length)
                        {
                            setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                        }
                        else
                        {
                            var sno = 0;
                            foreach (var pictureUrlTmp in variationImages.PictureURL)
                            {
                                sno++;
                                var key = $"{variationSpecificValue}:{sno}";
                                if (mapOfVariationPicturesByValue.TryGetValue(key, out var picture))
                                {
                                    // A picture whose earlier resize or upload failed has a blank
                                    // path. It therefore counts as changed on every later refresh
                                    // until all paths are filled.
                                    if (picture.UploadedPath != pictureUrlTmp || string.IsNullOrWhiteSpace(picture.UploadedPathLocal) ||
                                        string.IsNullOrWhiteSpace(picture.MediumPath) || string.IsNullOrWhiteSpace(picture.ThumbnailPath))
                                    {
                                        setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                                        break;
                                    }
                                }
                                else
                                {
                                    setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                    }
                }
                else
                {
                    // An incoming value without URLs is unchanged only when the stored entry also
                    // had zero pictures.
                    if (mapOfPictureCountByValue.TryGetValue(variationSpecificValue, out var v))
                    {
                        if (v != 0)
                            setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                    }
                    else
                    {
                        setOfValuesWhosePictureChanged.Add(variationSpecificValue);
                    }
                }
            }

            if (setOfValuesWhosePictureChanged.Count > 0)
            {
                // Clearing stops at the first matching entry. After the duplicate check above,
                // each value appears at most once in the stored list.
                foreach (var variationSpecificValue in setOfValuesWhosePictureChanged)
                {
                    foreach (var l in listing.VariationPictures)
                    {
                        if (l.VariationSpecificValue == variationSpecificValue)
                        {
                            l.Pictures.Clear();
                            break;
                        }
                    }
                }

                // Changed values are rebuilt in incoming order. The existing entry is reused, and
                // a new ListingVariationPicture is appended when none exists.
                foreach (var variationSpecificPicture in variationSpecificPictureSet.VariationSpecificPictureSet)
                {
                    if (setOfValuesWhosePictureChanged.Contains(variationSpecificPicture.VariationSpecificValue))
                    {
                        ListingVariationPicture? listingVariationPicture = null;
                        foreach (var lvp in listing.VariationPictures)
                        {
                            if (lvp.VariationSpecificValue == variationSpecificPicture.VariationSpecificValue)
                            {
                                listingVariationPicture = lvp;
                                break;
                            }
                        }

                        if (listingVariationPicture == null)
                        {
                            listingVariationPicture = new ListingVariationPicture()
                                { VariationSpecificValue = variationSpecificPicture.VariationSpecificValue };
                            listing.VariationPictures.Add(listingVariationPicture);
                        }

                        if (variationSpecificPicture.PictureURL != null)
                        {
                            // Always true here, so GetOriginalImageAndExtensionForBayImageAsync is
                            // asked for the original image for every URL.
                            bool fetchOriginalImage = true;
                            int sno = 0;

                            foreach (var pictureURLTmp in variationSpecificPicture.PictureURL)
                            {
                                sno++;
                                var pictureURL = (string?)null;
                                var pictureURLLocal = (string?)null;
                                var mediumUrl = (string?)null;
                                var thumbnailUrl = (string?)null;
                                // Any exception in the fetch, store or resize steps is caught per
                                // picture. The Picture below is still added with whichever paths
                                // were set before the failure. For example, if resizing fails,
                                // UploadedPath and UploadedPathLocal are kept while MediumPath and
                                // ThumbnailPath stay null.
                                try
                                {
                                    var (fileExtension, url) = await GetOriginalImageAndExtensionForBayImageAsync(pictureURLTmp, fetchOriginalImage).ConfigureAwait(false);
                                    pictureURL = url;
                                    var key = $"{variationSpecificPicture.VariationSpecificValue}:{sno}";

                                    // Stored copies are reused when the same position has a local
                                    // copy and its stored UploadedPath is blank or equals the
                                    // resolved url. This compares against the url returned by the
                                    // lookup, while the change check above compared the raw item
                                    // URL.
                                    if (mapOfVariationPicturesByValue.TryGetValue(key, out var picture) && picture != null
                                        && !string.IsNullOrWhiteSpace(picture.UploadedPathLocal)
                                        && (string.IsNullOrWhiteSpace(picture.UploadedPath) || picture.UploadedPath == pictureURL))
                                    {
                                        picture.UploadedPath = pictureURL;
                                        pictureURLLocal = picture.UploadedPathLocal;
                                        mediumUrl = picture.MediumPath;
                                        thumbnailUrl = picture.ThumbnailPath;
                                    }
                                    else
                                    {
                                        // URLs passing this case-insensitive text check are
                                        // downloaded and copied into the customer's blob storage.
                                        // Any other URL serves as its own local path without being
                                        // copied.
                                        if (pictureURLTmp.Contains("ebay", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            var imageStream = await httpClient.GetStreamAsync(pictureURL).ConfigureAwait(false);
                                            var fileName = $"{listing.Title}_original{fileExtension}";
                                            pictureURLLocal = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, imageStream, fileName).ConfigureAwait(false);
                                        }
                                        else
                                        {
                                            pictureURLLocal = pictureURL;
                                        }

                                        //Now resize images as well.
                                        var originalImageStream = await httpClient.GetStreamAsync(pictureURL).ConfigureAwait(false);
                                        var outputStream = new MemoryStream();

                                        await UtilsType.ResizeImage(originalImageStream, outputStream, fileExtension, 250).ConfigureAwait(false);
                                        // Writing the resized image leaves the MemoryStream
                                        // positioned at its end. Without rewinding, the upload
                                        // would read no bytes.
                                        outputStream.Seek(0, SeekOrigin.Begin);

                                        // File names come only from the listing title and a size
                                        // suffix, not from the variation value or position.
                                        var fileName2 = $"{listing.Title}_250x250{fileExtension}";
                                        mediumUrl = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, outputStream, fileName2).ConfigureAwait(false);

                                        // The 50 thumbnail is made from the 250 copy, downloaded
                                        // back through its saved URL, rather than from the
                                        // original.
                                        originalImageStream = await httpClient.GetStreamAsync(mediumUrl).ConfigureAwait(false);
                                        outputStream = new MemoryStream();
                                        await UtilsType.ResizeImage(originalImageStream, outputStream, fileExtension, 50).ConfigureAwait(false);
                                        outputStream.Seek(0, SeekOrigin.Begin);

                                        var fileName3 = $"{listing.Title}_50x50{fileExtension}";
                                        thumbnailUrl = await UtilsType.SavePictureInBlobStorage(listing.CustomerId, storageConnectionStringForImagesFolder, outputStream, fileName3).ConfigureAwait(false);
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                // Sno records the 1-based position, matching the "value:n" keys
                                // used on the next refresh.
                                var newPicture = new Picture() { Sno = sno, UploadedPath = pictureURL, UploadedPathLocal = pictureURLLocal, MediumPath = mediumUrl, ThumbnailPath = thumbnailUrl };
                                listingVariationPicture.Pictures.Add(newPicture);
                                pictureURL = null;
                                pictureURLLocal = null;
                                mediumUrl = null;
                                thumbnailUrl = null;
                            }

                        }
                        listingVariationPicture = null;
                    }
                }
            }
        }
        else
        {
            // When the first set has no VariationSpecificPictureSet, all stored variation pictures
            // are dropped.
            listing.VariationPictures.Clear();
        }
    }

    /// <summary>
    /// Replaces the listing's shipping overrides with the item's list. The list is cleared first,
    /// so an item without overrides leaves none.
    /// </summary>
    private static void FillInShippingCostOverrides(Listing dataObj, ItemType item)
    {
        dataObj.ShippingCostOverride.Clear();

        if (item.ShippingServiceCostOverrideList != null
            && item.ShippingServiceCostOverrideList != null)
        {
            foreach (var shippingCostOverride in item.ShippingServiceCostOverrideList)
            {
                var listingShippingCostOverride = new ListingShippingCostOverride()
                {
                    ShippingServiceType = shippingCostOverride.ShippingServiceType.ToString(),
                    ShippingServicePriority = shippingCostOverride.ShippingServicePriority
                };

                // A missing base cost becomes 0, while a missing additional cost stays null, so
                // only the additional cost can be absent.
                listingShippingCostOverride.ShippingServiceCost = shippingCostOverride.ShippingServiceCost != null ? (decimal)shippingCostOverride.ShippingServiceCost.Value : decimal.Zero;
                listingShippingCostOverride.ShippingServiceAdditionalCost = shippingCostOverride.ShippingServiceAdditionalCost != null ? (decimal)shippingCostOverride.ShippingServiceAdditionalCost.Value : null;

                dataObj.ShippingCostOverride.Add(listingShippingCostOverride);
            }
        }
    }

    /// <summary>
    /// Returns the text strictly between the first begin marker and the first end marker after it,
    /// with both markers excluded. If either marker is missing, the whole input is returned
    /// unchanged.
    /// </summary>
    private static string ExtractDescriptionFromeBayDescriptionIfAdTemplateWasUsed(string eBayDescription)
    {
        string beginTag = "<!-- BeginTag:Description -->";
        string endTag = "<!-- EndTag:Description -->";

        int beginIndex = eBayDescription.IndexOf(beginTag);
        if (beginIndex == -1)
        {
            return eBayDescription;
        }

        int endIndex = eBayDescription.IndexOf(endTag, beginIndex);
        if (endIndex == -1)
        {
            return eBayDescription;
        }

        // The length is endIndex minus the end of the begin tag. If the begin tag starts at 3, is
        // 30 characters long, and the end tag starts at 40, the start is 33 and the length is 7.
        string extractedText = eBayDescription.Substring(beginIndex + beginTag.Length, endIndex - beginIndex - beginTag.Length);

        return extractedText;
    }

    /// <summary>
    /// Builds one ListingCompatibility per compatibility entry and keeps only the first element of
    /// each name's value array. Pairs with a blank name or no values are skipped. Column names are
    /// appended to whatever listing.CompatibilityNames already holds.
    /// </summary>
    public static List<ListingCompatibility> CreateListingCompatibilitiesFromItem(ItemType item, Listing listing)
    {
        var listingCompatibilities = new List<ListingCompatibility>();
        if (item.ItemCompatibilityList == null)
        {
            return listingCompatibilities;
        }

        // Names are collected only from the first entry. The flag is set even when that entry
        // contributed nothing, so a first entry with only blank pairs adds no names at all.
        bool areCompatibilityNamesAdded = false;

        foreach (var itemCompatibility in item.ItemCompatibilityList.Compatibility)
        {
            var listingCompatibility = new ListingCompatibility()
            {
                CompatibilityNotes = itemCompatibility.CompatibilityNotes,
            };

            foreach (var nameValue in itemCompatibility.NameValueList)
            {
                if(!string.IsNullOrWhiteSpace(nameValue.Name) && nameValue.Value != null && nameValue.Value.Length > 0)
                {
                    if (!areCompatibilityNamesAdded)
                    {
                        listing.CompatibilityNames ??= new();
                        listing.CompatibilityNames.Add(nameValue.Name);
                    }

                    listingCompatibility.CompatibilityValues.Add(new NameAndValue() { Name = nameValue.Name, Value = nameValue.Value[0] });
                }
            }

            areCompatibilityNamesAdded = true;
            listingCompatibilities.Add(listingCompatibility);
        }

        return listingCompatibilities;
    }

    /// <summary>
    /// Resolves the view and its sort, decides which properties to select and which grid columns to
    /// show, and builds the filter. It then runs one paged query. The request's ColumnProperties,
    /// SortColumn, SortAscending and ContinuationToken are overwritten as outputs.
    /// </summary>
    public async Task<List<Listing>?> GetAllAsync(string customerId, ShowListingsRequest request)
    {
        // View name is required.
        if (string.IsNullOrWhiteSpace(request.ViewName))
        {
            throw new Exception(localizer["View name not specified"].Value);
        }

        // An unknown view name throws with a localized message instead of returning null.
        var view = await db.GetViewDetailsAsync(customerId, ViewTypeEnum.ListingView, request.ViewName).ConfigureAwait(false) ?? throw new Exception(localizer["The specified view {0} does not exist", request.ViewName].Value);
        var sortColumn = string.Empty;
        var sortAscending = true;
        if (!string.IsNullOrWhiteSpace(request.SortColumn))
        {
            sortColumn = request.SortColumn ?? string.Empty;
            // The sort column is concatenated into the ORDER BY text, so only letters, digits, '_'
            // and '.' are accepted.
            if (!sortColumn.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '.'))
            {
                throw new ArgumentException("Invalid sort column.");
            }
            sortAscending = request.SortAscending;
            // A new sort is saved for the folder and view, with ":desc" appended when descending;
            // "Title" descending is saved as "Title:desc". FolderId must be set, or .Value throws.
            await db.SaveSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId!.Value, request.IsSystemFolder, request.IsTemplate, view.ViewName, sortAscending ? sortColumn : sortColumn + ":desc").ConfigureAwait(false);
        }
        else
        {
            sortColumn = await db.GetSortColumnForListingViewOrDefaultAsync(customerId, request.FolderId!.Value, request.IsSystemFolder, request.IsTemplate, view.ViewName).ConfigureAwait(false);
            // TrimStart removes any run of leading 'c' and '.' characters; "c.Title" becomes
            // "Title".
            sortColumn = sortColumn.TrimStart("c.".ToCharArray());
            sortAscending = true;
            // Only the exact suffixes ":DESC" and ":desc" switch the sort to descending; the
            // suffix is then removed.
            if (sortColumn.EndsWith(":DESC") || sortColumn.EndsWith(":desc"))
            {
                sortAscending = false;
                sortColumn = sortColumn.Replace(":DESC", "");
                sortColumn = sortColumn.Replace(":desc", "");
            }
        }

        var propertiesToFetch = new List<string>();
        // A mapped field may list several property names separated by commas. Each is trimmed and
        // added once, so "A, B" yields "A" and "B".
        var mapOfListingFieldNameByJsonName = Helpers.CreateMapOfFieldNameByJsonName(typeof(Listing).GetProperties());

        foreach (var v in view.Columns)
        {
            if (mapOfListingFieldNameByJsonName.TryGetValue(v.ColumnName, out var field))
            {
                if (!string.IsNullOrWhiteSpace(field))
                {
                    if (field.Contains(','))
                    {
                        foreach (var p in field.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                        {
                            var tmpP = p.Trim();
                            if (!propertiesToFetch.Contains(tmpP))
                            {
                                propertiesToFetch.Add(tmpP);
                            }
                        }
                    }
                    else
                    {
                        var tmpP = field.Trim();
                        if (!propertiesToFetch.Contains(tmpP))
                        {
                            propertiesToFetch.Add(tmpP);
                        }
                    }
                }
            }
        }

        // Holds the mandatory fields not already selected, and leaves propertiesToFetch itself
        // untouched until the AddRange below.
        var mandatoryPropertiesToAdd = AddMandatoryProperties(propertiesToFetch, request.IsTemplate);

        Dictionary<string, ColumnProperty> mapOfPropertiesByName = await BuildMapOfAvailablePropertiesByNameAsync(customerId, request.IsTemplate).ConfigureAwait(false);
        var gridColumns = new List<ColumnProperty>();

        // Lookup keys use the enum name and property name, for example "Listing_Title", matching
        // the keys built in BuildMapOfAvailablePropertiesByNameAsync. Only properties available in
        // the grid layout become visible columns.
        foreach (var prop in propertiesToFetch)
        {
            var key = $"{DocumentTypeEnum.Listing}_{prop}";
            if (mapOfPropertiesByName.TryGetValue(key, out var colProp))
            {
                if (colProp.IsAvailableInGridLayout)
                {
                    gridColumns.Add(colProp);
                }
            }
        }

        // The indexer throws KeyNotFoundException if a mandatory field is missing from the
        // available properties. These columns are fetched but marked hidden in the grid.
        foreach (var mp in mandatoryPropertiesToAdd)
        {
            var key = $"{DocumentTypeEnum.Listing}_{mp}";
            var colProp = mapOfPropertiesByName[key];
            colProp.IsHidden = true;
            gridColumns.Add(colProp);
        }

        request.ColumnProperties = gridColumns;

        // Mandatory fields join the select list only after the grid columns are built, so they are
        // queried without appearing twice in the grid.
        propertiesToFetch.AddRange(mandatoryPropertiesToAdd);
        Helpers.AddPrefixToEachProperty(propertiesToFetch);

        var fieldsToFetch = string.Join(",", propertiesToFetch);

        var whereClause = await BuildWhereClauseAsync(customerId, request).ConfigureAwait(false);

        var paginationOption = new DataAccess.Models.Shared.PaginationOption()
        {
            MaxItemsToFetch = request.MaxItemsToFetch,
            ContinuationToken = request.ContinuationToken
        };

        // A join is added for each of custom fields and variations that the filter refers to.
        string queryString = $"SELECT {fieldsToFetch} FROM c{JoinsForWhereClause(whereClause)} where " +
                                    $"c.{GenericDataFieldNames.PartitionKey} = '{db.MakePartitionKey(customerId, DocumentTypeEnum.Listing)}'";

        // The filter is parenthesized so an OR inside it stays bound to the partition filter.
        // Without the parentheses, "p AND x OR y" would read as "(p AND x) OR y".
        if (!string.IsNullOrWhiteSpace(whereClause))
        {
            queryString = queryString + " AND (" + whereClause + ")";
        }

        // Ascending adds no keyword, giving "ORDER BY c.Title " with a trailing space; descending
        // gives "ORDER BY c.Title desc".
        queryString = queryString + " ORDER BY c." + sortColumn + " " + (sortAscending ? "" : "desc");

        request.SortColumn = sortColumn;
        request.SortAscending = sortAscending;
        var listings = await db.ExecuteSQLAsync<Listing>(queryString, CollectionIds.CustomerData, paginationOption).ConfigureAwait(false);

        // The pagination option is read after the query. A non-blank token is Base64Url-encoded
        // into the request, otherwise the request's token is cleared to show there are no more
        // pages.
        if (!string.IsNullOrWhiteSpace(paginationOption.ContinuationToken))
        {
            request.ContinuationToken = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(paginationOption.ContinuationToken);
        }
        else
        {
            request.ContinuationToken = null;
        }

        return listings;
    }

    /// <summary>
    /// Returns the mandatory fields missing from propertiesToFetch, in mandatory-list order; the
    /// input list is not changed.
    /// </summary>
    private static List<string> AddMandatoryProperties(List<string> propertiesToFetch, bool isTemplate)
    {
        var mandatoryPropertiesToAdd = new List<string>();
        var mandatoryFields = GetListOfMandatoryListingFields(isTemplate);
        foreach (var mf in mandatoryFields)
        {
            if (!(propertiesToFetch.Contains(mf)))
            {
                mandatoryPropertiesToAdd.Add(mf);
            }
        }
        return mandatoryPropertiesToAdd;
    }

    /// <summary>
    /// The template list has 12 fields. It leaves out eBayItemId, ViewItemURL, IsLocallyEdited and
    /// HasUnansweredQuestions, which the 16-field list for normal listings includes.
    /// </summary>
    private static List<string> GetListOfMandatoryListingFields(bool isTemplate)
    {
        var fields = !isTemplate ? new List<string>()
        {
            "ListingId",
            "eBayItemId",
            "ListingType",
            "ListingStatus",
            "eBayUserId",
            "StartPrice",
            "ListingDuration",
            "QuantityAvailable",
            "Site",
            "Sku",
            "Title",
            "ViewItemURL",
            "SubmissionError",
            "IsLocallyEdited",
            "Pictures",
            "HasUnansweredQuestions"
        }
        : new List<string>()
        {
            "ListingId",
            "ListingType",
            "ListingStatus",
            "eBayUserId",
            "StartPrice",
            "ListingDuration",
            "QuantityAvailable",
            "Site",
            "Sku",
            "Title",
            "SubmissionError",
            "Pictures"
        };

        return fields;
    }

    /// <summary>
    /// With search conditions, the search clause gets an IsTemplate filter, and the folder clause
    /// is added only when SearchWithinFolder is set. Without search conditions, only the folder
    /// clause is returned, which may be empty and then adds no filter to the query.
    /// </summary>
    private async Task<string> BuildWhereClauseAsync(string customerId, ShowListingsRequest request)
    {
        if (request.SearchParams != null && request.SearchParams.SearchConditions != null && request.SearchParams.SearchConditions.Count > 0)
        {
            var whereClause = _helpers.BuildWhereClauseForSearch(request.SearchParams, request.IncludeArchived);

            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                if (request.IsTemplate)
                {
                    whereClause += " AND c.IsTemplate = true";
                }
                else
                {
                    whereClause += " AND c.IsTemplate = false";
                }
            }
            else
            {
                // When the search helper yields nothing, the template filter alone becomes the
                // clause.
                if (request.IsTemplate)
                {
                    whereClause = " c.IsTemplate = true";
                }
                else
                {
                    whereClause = " c.IsTemplate = false";
                }
            }

            if (request.SearchParams.SearchWithinFolder)
            {
                var folderWhereClause = await BuildFolderWhereClauseAsync(customerId, request).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(folderWhereClause))
                {
                    whereClause = whereClause + " and " + folderWhereClause;
                }
            }
            return whereClause;
        }
        else
        {
            var folderWhereClause = await BuildFolderWhereClauseAsync(customerId, request).ConfigureAwait(false);

            return folderWhereClause;
        }
    }

    /// <summary>
    /// Keys are "DocumentType_PropertyName", the form GetAllAsync looks up. Dictionary.Add throws
    /// if two available properties share a key. A new map is built on each call, so the IsHidden
    /// changes made by GetAllAsync touch only that call's objects.
    /// </summary>
    public async Task<Dictionary<string, ColumnProperty>> BuildMapOfAvailablePropertiesByNameAsync(string customerId, bool isTemplate)
    {
        var listOfAvailableProperties = await GetListOfAvailablePropertiesAsync(customerId, false, isTemplate, isDesktop).ConfigureAwait(false);
        var mapOfPropertiesByName = new Dictionary<string, ColumnProperty>();
        foreach (var property in listOfAvailableProperties)
        {
            var key = $"{property.DocumentType}_{property.PropertyName}";
            mapOfPropertiesByName.Add(key, property);
        }
        return mapOfPropertiesByName;
    }
}
