/*
 * Builds and pushes Shopify products from stored listings, refreshes listings from eBay GetItem,
 * records sold quantities, reads saved search models, emails export links and queues replies to
 * member messages, all through the shared db store. The Shopify push assembles one product with
 * its description, images, options and variants, converts it, creates or updates it in the
 * customer's first store, then sets stock at the first location. RefreshListing fetches the eBay
 * item, saves any changed token, rewrites the listing through UpdateListingFromApiResponse and
 * then may replace the stored compatibilities. UpdateQtySold calls RefreshListing before it
 * subtracts sold stock, so the subtraction works on eBay's latest state.
 */
using ClosedXML.Excel;
using Microsoft.Extensions.Localization;
using Microsoft.VisualBasic;
using ShopifySharp;
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using WLWebApp.Resources;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.ShopifyApi;
using DordaNix.Library.Types;
using static System.Net.Mime.MediaTypeNames;
using Environment = System.Environment;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices
{
    /// <summary>
    /// Writes one cell per compatibility value along row mainRowno, starting at
    /// compatibilityNamesStartColno. Each cell holds the display name of the search name with the
    /// same Name, or the raw name when there is no match or its DisplayName is null. Example: start
    /// column 5 with values Make and Model fills columns 5 and 6.
    /// </summary>
    private static void AddCompatibilitySearchDisplayNames(Listing listing, List<eBayCompatibilitySearchName> searchNames,
        ListingCompatibility listingCompatibility, IXLWorksheet worksheet, int mainRowno, int compatibilityNamesStartColno)
    {
        var colno = compatibilityNamesStartColno;
        foreach (var item in listingCompatibility.CompatibilityValues)
        {
            // With duplicate names in searchNames, FirstOrDefault takes the first match.
            var searchName = searchNames.FirstOrDefault(x => x.Name == item.Name);
            var checkedString = searchName?.DisplayName;
            if (checkedString == null)
            {
                checkedString = item.Name;
            }

            // The post-increment writes the current column and then moves one to the right, so
            // cells never overwrite each other.
            worksheet.Cell(mainRowno, colno++).Value = checkedString;
        }
    }

    /// <summary>
    /// On desktop the in-memory Customer is used; otherwise the customer is loaded by id. The body
    /// is plain text with one URL per line. An empty urls list still sends the email, just with no
    /// links.
    /// </summary>
    private async Task SendListingsExportedEmailToCustomer(string customerId,List<string> urls)
    {
        Customer customer;
        if (IsDesktop)
        {
            customer = Customer;
        }
        else
        {
            customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
        }

        // No customer means no email, and the caller is not told.
        if (customer == null)

        {
            return;
        }

        SendEmailRequest req = new SendEmailRequest
        {
            From = "support@listing-tool.example",
            To = customer.EmailAddress,
            Cc = "support@listing-tool.example",
            Subject = "Listings exported",
            IsHtml = false
        };

        StringBuilder emailBodyBuilder = new StringBuilder();
        emailBodyBuilder.Append($"Hello {customer.FirstName},");
        emailBodyBuilder.Append(Environment.NewLine);
        emailBodyBuilder.Append(Environment.NewLine);

        emailBodyBuilder.Append("This email is to inform you that all the listings you exported are now available for download from the Urls mentioned below:");
        emailBodyBuilder.Append(Environment.NewLine);
        emailBodyBuilder.Append(Environment.NewLine);

        foreach (var url in urls)
        {
            emailBodyBuilder.Append(url);
            emailBodyBuilder.Append(Environment.NewLine);
        }

        emailBodyBuilder.Append(Environment.NewLine);
        emailBodyBuilder.Append(Environment.NewLine);

        emailBodyBuilder.Append("Kind regards,");
        emailBodyBuilder.Append(Environment.NewLine);
        emailBodyBuilder.Append("DordaNix Customer Support");
        emailBodyBuilder.Append(Environment.NewLine);
        emailBodyBuilder.Append("support@listing-tool.example");

        req.MessageBody = emailBodyBuilder.ToString();

        // Lines are joined with Environment.NewLine, so the line ending depends on the host OS.
        await UtilsType.SendEmail(req).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns silently when the customer has no Shopify store, the listing is missing, or Site or
    /// PrimaryCategoryId is blank. Otherwise it builds one ShopifyProduct, converts it, creates or
    /// updates it in the first store, and pushes variant stock to one location. A newly created
    /// product's Id is saved on the listing, so the next call updates instead of creating.
    /// </summary>
    private async Task SendListingToShopifyAsync(string customerId, long listingId)
    {
        var stores= await db.GetShopifyStore(customerId, null).ConfigureAwait(false);

        if (stores == null || stores.Count ==0)
        {
            return;
        }

        var listing = await db.GetListingByIdAsync(customerId, listingId, false, null, null, null).ConfigureAwait(false);

        if (listing == null)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(listing.Site) || string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
        {
            return;
        }

        // A missing category leaves ProductType null rather than stopping the push.
        var category = await db.GeteBayCategoryByIdAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);

        ShopifyProduct product = new ShopifyProduct
        {
            Title = listing.Title,
            BodyHtml = await GetDescriptionAsync(customerId, listing).ConfigureAwait(false) ?? string.Empty,
            ProductType = category?.CategoryName,
            Tags = listing.Tags,
            vendor = listing.Vendor,
            PublishedScope = "global"  // Set this to publish on all channels
        };

        // The create-or-update choice below is made on the Id of the converted line, which comes
        // from this value.
        if (listing.ShopifyId != null)
        {
            product.id = listing.ShopifyId.ToString();
        }
        else
        {
            product.id = string.Empty;
        }

        if (!string.IsNullOrWhiteSpace(listing.ConditionDescription))
        {
            product.BodyHtml += "<p>&nbsp;</p>";
            product.BodyHtml += "<p><b>Condition:</b></p>";
            product.BodyHtml += "<p>" + listing.ConditionDescription + "</p>";
        }

        // Groups the values of specifics flagged IsUsedByVariations by name. Its keys become the
        // product options in the variations branch below, in the order the dictionary enumerates
        // them.
        var mapOfItemSpecificByName = new Dictionary<string, List<string>>();

        if (listing.ItemSpecifics != null)
        {
            foreach (var itemSpecific in listing.ItemSpecifics)
            {
                // Every specific goes into the body text and the metafields, whether or not
                // variations use it.
                product.BodyHtml += $"<p>{itemSpecific.Name} : {itemSpecific.Value}</p>";

                //metafields
                var metaField = new ShopifyMetafield
                {
                    Key = itemSpecific.Name,
                    Value = itemSpecific.Value
                };

                product.metafields.Add(metaField);

                if (itemSpecific.IsUsedByVariations)
                {
                    // Repeated names add values to one entry: Color=Red then Color=Blue gives
                    // "Color": [Red, Blue].
                    if (mapOfItemSpecificByName.ContainsKey(itemSpecific.Name))
                    {
                        mapOfItemSpecificByName[itemSpecific.Name].Add(itemSpecific.Value);
                    }
                    else
                    {
                        mapOfItemSpecificByName.Add(itemSpecific.Name, new List<string> { itemSpecific.Value });
                    }
                }
            }
        }

        if (listing.Pictures != null)
        {
            foreach (var pix in listing.Pictures)
            {
                // The picture's Sno, cast to int, becomes the image position; UploadedPath is the
                // source Shopify fetches.
                var image = new ShopifyProductImage
                {
                    Position = (int)pix.Sno,
                    Src = pix.UploadedPath
                };

                product.Images.Add(image);
            }
        }

        // Keyed by variant position as a string, so the variants Shopify returns, which carry
        // inventory item ids, can be matched back to the quantities set here.
        Dictionary<string,ShopifyProductVariant> mapOfVariantByPosition = new();

        if (listing.Variations == null || listing.Variations.Count ==0)
        {
            //this is a product without options.
            //The product should get a title option with default value of "Default Title". Every product must have at least one option.
            //The product should get a single variant with the default option value "Default Title".
            var shopifyProductOption = new ShopifyProductOption
            {
                Name = "Title",
                Position =1
            };

            shopifyProductOption.Values.Add("Default Title");

            product.Options.Add(shopifyProductOption);

            // Barcode takes the first non-null of UPC, ISBN, ISBN_13 and EAN. A null
            // QuantityAvailable leaves InventoryQuantity null.
            var shopifyProductVariant = new ShopifyProductVariant
            {
                Barcode = listing.UPC ?? listing.ISBN ?? listing.ISBN_13 ?? listing.EAN,
                Grams = GetWeightInGrams(listing),
                InventoryQuantity = listing.QuantityAvailable ==null ? null :(long)listing.QuantityAvailable,
                Position = 1,
                Price = listing.StartPrice,
                Sku = listing.Sku,
                Title = listing.Title,
                InventoryManagement = "shopify",
                InventoryPolicy = "deny",
                RequiresShipping=true,
                Taxable = listing.UseTaxTable
            };

            product.Variants.Add(shopifyProductVariant);
            mapOfVariantByPosition.Add(shopifyProductVariant.Position.ToString(), shopifyProductVariant);
        }
        else //list of variations associated with the listing
        {
            // The compound assignment in the initializer numbers options from 1: keys Color and
            // Size get positions 1 and 2.
            var index = 0;
            foreach (var usedItemSpecificName in mapOfItemSpecificByName.Keys)
            {
                var shopifyProductOption = new ShopifyProductOption
                {
                    Name = usedItemSpecificName,
                    Position = index +=1
                };

                shopifyProductOption.Values.AddRange(mapOfItemSpecificByName[usedItemSpecificName]);

                product.Options.Add(shopifyProductOption);
            }

            var counterForVariantPosition = 0;

            // Variants are numbered 1..n in listing order. Weight and tax come from the listing,
            // and the barcode from the variation's UPC, ISBN or EAN.
            foreach (var variation in listing.Variations)
            {
                var shopifyProductVariant = new ShopifyProductVariant
                {
                    Barcode = variation.UPC ?? variation.ISBN ?? variation.EAN,
                    Grams = GetWeightInGrams(listing),
                    InventoryQuantity = variation.Quantity,
                    Position = counterForVariantPosition +=1,
                    Price = variation.StartPrice,
                    Sku = variation.SKU,
                    Title = listing.Title,
                    InventoryManagement = "shopify",
                    InventoryPolicy = "deny",
                    RequiresShipping = true,
                    Taxable = listing.UseTaxTable
                };

                mapOfVariantByPosition.Add(shopifyProductVariant.Position.ToString(), shopifyProductVariant);

                var optionIndex = 0;

                // Values are placed by their order in NamesAndValues, not by name, so that order
                // has to match the option positions built above. Values beyond the third are
                // dropped and null values become empty strings.
                foreach (var namesAndValue in variation.NamesAndValues)
                {
                    optionIndex +=1;

                    if (optionIndex == 1)
                    {
                        shopifyProductVariant.Option1 = namesAndValue.Value ?? string.Empty;
                    }
                    else if (optionIndex == 2)
                    {
                        shopifyProductVariant.Option2 = namesAndValue.Value ?? string.Empty;
                    }
                    else if (optionIndex == 3)
                    {
                        shopifyProductVariant.Option3 = namesAndValue.Value ?? string.Empty;
                    }
                }

                product.Variants.Add(shopifyProductVariant);
            }
        }

        var products = new List<ShopifyProduct> { product };

        // The product becomes one or more lines, and each line is created or updated on its own.
        var lines = api.ConvertFromShopifyProducts(products);

        // Only the first store is used, even when the customer has several.
        var shopifyStore = stores[0];

        foreach (var line in lines)
        {
            Product productSaved;

            // A line with no Id is created. The returned Id is written to the listing and saved,
            // so later pushes take the update branch.
            if (line.Id == null)
            {
                productSaved = await ShopifyManager.CreateProduct(shopifyStore.ShopifyStoreName, shopifyStore.AccessToken, line, true).ConfigureAwait(false);
                listing.ShopifyId = productSaved.Id;
                await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }
            else
            {
                productSaved = await ShopifyManager.UpdateProduct(shopifyStore.ShopifyStoreName, shopifyStore.AccessToken, line).ConfigureAwait(false);
            }

            if (productSaved != null)
            {
                // The isFirst flag breaks out after one pass, so stock is set only at the first
                // location returned.
                var allLocations = await ShopifyManager.GetAllLocations(shopifyStore.ShopifyStoreName, shopifyStore.AccessToken).ConfigureAwait(false);

                if (allLocations !=null && allLocations.Any())
                {
                    var isFirst = true;

                    foreach (var location in allLocations)
                    {
                        if (!isFirst)
                        {
                            break;
                        }

                        isFirst = false;

                        foreach (var variant in productSaved.Variants)
                        {
                            // The dictionary indexer throws KeyNotFoundException if a returned
                            // variant's position was not registered above.
                            var shopifyProductVariant = mapOfVariantByPosition[variant.Position.ToString()];

                            // Variants without an inventory item id are skipped, so their stock is
                            // not set.
                            if (variant.InventoryItemId != null)
                            {
                                await ShopifyManager.UpdateInventory(shopifyStore.ShopifyStoreName, shopifyStore.AccessToken,
                                location.Id.Value, variant.InventoryItemId.Value, shopifyProductVariant.InventoryQuantity).ConfigureAwait(false);
                            }
                        }
                    }
                }
            }
        }
    }

    

    /// <summary>
    /// WeightMajor is multiplied by 16 and added to WeightMinor, then converted with 28.3495 (the
    /// ounces-per-pound and grams-per-ounce factors). Example: major 2, minor 3 gives 35, then
    /// 992.2325, rounded to 992. Returns null only when both parts are null. Math.Round here rounds
    /// midpoints to even.
    /// </summary>
    private static long? GetWeightInGrams(Listing listing)
    {
        if (listing.WeightMajor != null || listing.WeightMinor != null)
        {
            decimal combinedWeight = default;

            if (listing.WeightMajor != null)
            {
                combinedWeight = listing.WeightMajor.Value * 16;
            }

            if (listing.WeightMinor != null)
            {
                combinedWeight += listing.WeightMinor.Value;
            }

            return (long)Math.Round(Convert.ToDouble(combinedWeight) * 28.3495, 0);
        }

        return null;
    }

    /// <summary>
    /// A positive AdTemplateId means the template is loaded and expanded against the listing, and a
    /// missing template throws. Otherwise the raw Description is returned, which may be null.
    /// </summary>
    private async Task<string?> GetDescriptionAsync(string customerId, Listing listing)
    {
        if (listing.AdTemplateId != null && listing.AdTemplateId.Value > 0)
        {
            var descTemplate = await db.GetDescriptionTemplateByIdAsync(customerId, listing.AdTemplateId.Value).ConfigureAwait(false);

            if (descTemplate == null)
            {
                throw new Exception($"Specified description template Id: { listing.AdTemplateId.Value} does not exist");
            }

            return await ListingManager.ExpandDescriptionTemplateAsync(db, customerId, descTemplate.HTMLContent, listing).ConfigureAwait(false);
        }
        else
        {
            return listing.Description;
        }
    }

    /// <summary>
    /// A QuantitySoldForListing row is saved in the finally block on every path, including early
    /// returns and exceptions. With processInRealTime false the row is saved unprocessed with no
    /// result. With it true, the listing is refreshed and reloaded, and stock is subtracted only
    /// for an active listing with no variations and enough stock: 5 available and 2 sold gives 3.
    /// </summary>
    public async Task UpdateQtySold(string customerId, long listingId, int qtySold,bool processInRealTime)
    {
        var quantitySoldForListing = new QuantitySoldForListing { CustomerId = customerId, ListingId = listingId, QtySold = qtySold };

        try
        {
            if (processInRealTime)
            {
                // RefreshListing throws when the listing is missing or invalid. The catch below
                // turns that into the row's ProcessingResult instead of rethrowing it.
                await RefreshListing(customerId, listingId).ConfigureAwait(false);

                var listing = await db.GetListingByIdAsync(customerId, listingId, false, null, null, null).ConfigureAwait(false);

                // Reached only if the listing disappears between the refresh and this reload,
                // because the refresh already throws for a missing listing.
                if (listing == null)
                {
                    quantitySoldForListing.ProcessingResult = "No such listing exists in db";
                    return;
                }

                if (listing.ListingStatus != $"{ListingStatusCodeType.Active}")
                {
                    quantitySoldForListing.ProcessingResult = "Listing is no longer Active";
                    return;
                }

                if (listing.NumVariations > 0)
                {
                    quantitySoldForListing.ProcessingResult = $"Listing is not updated as it has {listing.NumVariations} variations";
                    return;
                }

                if (listing.QuantityAvailable < quantitySoldForListing!.QtySold)
                {
                    quantitySoldForListing.ProcessingResult = $"QtyAvailable: {listing.QuantityAvailable} is less than quantity sold: {quantitySoldForListing.QtySold}";
                    return;
                }

                var quantityAvailableBeforeUpdate = listing.QuantityAvailable;
                listing.QuantityAvailable = listing.QuantityAvailable - quantitySoldForListing!.QtySold;
                // Marks the listing as edited locally; the refresh path clears this flag when it
                // rewrites the listing from eBay.
                listing.IsLocallyEdited = true;
                await db.SaveListingAsync(quantitySoldForListing.CustomerId, listing).ConfigureAwait(false);

                quantitySoldForListing.ProcessingResult = $"Successfully updated QtyAvailable from: {quantityAvailableBeforeUpdate} to: {listing.QuantityAvailable}";
            }
        }
        catch (Exception ex)
        {
            quantitySoldForListing.ProcessingResult = ex.Message;
        }
        finally
        {
            if (processInRealTime)
            {
                quantitySoldForListing.IsProcessed = true;
                quantitySoldForListing.ProcessedAt = DateTime.UtcNow;
            }
            //in both cases, a row must be added to this collection whether or not this change is processed with this request
            await db.SaveQuantitySoldForListing(customerId, quantitySoldForListing).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Checks, in order, that the listing exists, its Site parses, it has an eBay user and that
    /// seller account exists, throwing InvalidInputDataException at the first failure. It then
    /// calls GetItem, saves the token, updates the listing and may replace the stored
    /// compatibilities.
    /// </summary>
    public async Task RefreshListing(string customerId, long listingId)
    {
        var listing = await db.GetListingByIdAsync(customerId, listingId, false, null, null, null).ConfigureAwait(false) ?? throw new InvalidInputDataException(localizer["Specified listing does not exist"]);

        // Enum.TryParse also accepts numeric strings, so a numeric Site can pass this check.
        if (!Enum.TryParse(listing.Site, out SiteCodeType siteCode))
        {
            throw new InvalidInputDataException(localizer["eBay site {0} associated with the listing is invalid", listing.Site]);
        }

        if (string.IsNullOrWhiteSpace(listing.eBayUserId))
        {
            throw new InvalidInputDataException(localizer["No eBay seller a/c is associated with the listing"]);
        }

        var sellerAccount= await db.GeteBaySellerAccountAsync(customerId, listing.eBayUserId).ConfigureAwait(false)
            ?? throw new InvalidInputDataException(localizer["Specified eBay account "+ listing.eBayUserId +" is invalid"]);

        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

        eBayAPIManagerType api = new(runTimeEnvironment, apiCredentials);

        var authToken = Helpers.GetAuthToken(sellerAccount, runTimeEnvironment);

        var apiResponse = await api.GetItemAsync(customerId, listing.eBayUserId, authToken, siteCode, listing.eBayItemId).ConfigureAwait(false);

        // The token is saved before the response is checked, so a refreshed or failed token is
        // stored even when the item fetch failed.
        await SaveTokenInDbIfRequired(sellerAccount, authToken).ConfigureAwait(false);

        // The pattern match also binds getItemResponse, which the compatibility step below uses.
        if (apiResponse.Response is not GetItemResponseType getItemResponse)
        {
            throw new Exception(localizer["No response from eBay for eBayItemId: {0}", listing.eBayItemId]);
        }

        var updateSuccessful = await UpdateListingFromApiResponse(listing, apiResponse, true).ConfigureAwait(false);

        if (!updateSuccessful)
        {
            throw new Exception(localizer["Failed to save listing in db, ItemId: {0}", listing.eBayItemId]);
        }

        var listingCompatibilities = ListingManager.CreateListingCompatibilitiesFromItem(getItemResponse.Item, listing);

        var shouldReplaceCompatibility = false;

        // When eBay reports compatibilities but none could be built, the stored ones are kept.
        // When eBay reports none, the stored ones are deleted and nothing new is saved.
        if (getItemResponse.Item.ItemCompatibilityCountSpecified && getItemResponse.Item.ItemCompatibilityCount > 0)
        {
            shouldReplaceCompatibility = listingCompatibilities.Count > 0;
        }
        else
        {
            //this will delete all the compatibilities saved for this listing if there any as the compatibility is either not enabled or user has cleared all compatibility values
            shouldReplaceCompatibility = true;
        }

        if (shouldReplaceCompatibility)
        {
            var listingCompatibilitiesInDb = await db.GetListingCompatibilitiesByIdAsync(listing.CustomerId, listing.ListingId, listing.IsTemplate).ConfigureAwait(false);

            if(listingCompatibilitiesInDb != null && listingCompatibilitiesInDb.Count > 0)
            {
                // Deletes run concurrently and all finish before any save starts, so new rows are
                // not caught by the deletes. Their bool results are not checked.
                var tasks = new List<Task<bool>>();

                foreach (var lc in listingCompatibilitiesInDb)
                {
                    var task = db.DeleteListingCompatibilitiesAsync(listing.CustomerId, lc);
                    tasks.Add(task);
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);
            }

            if (listingCompatibilities.Count > 0)
            {
                var tasks = new List<Task>();

                foreach (var lc in listingCompatibilities)
                {
                    // Each built compatibility is tied to this listing's id before it is saved.
                    lc.ListingId = listing.ListingId;

                    var req = db.SaveListingCompatibilityAsync(listing.CustomerId, lc);

                    tasks.Add(req);
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Saves the account only when the token was refreshed or has an error, and the helper reports
    /// that it copied changes into the account.
    /// </summary>
    private async Task SaveTokenInDbIfRequired(eBaySellerAccount account, AuthToken authToken)
    {
        if (authToken.IsAccessTokenRefreshed || !string.IsNullOrWhiteSpace(authToken.Error))
        {
            if (Helpers.IsAccountUpdatedFromAuthToken(account, authToken))
            {
                await db.SaveeBaySellerAccount(account.CustomerId, account ).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// A single error with code 17 counts as the item missing on eBay, as the comment below
    /// describes. Any other failure throws when eBay says to retry and returns false otherwise. On
    /// success, a listing rebuilt from the item replaces the local variable and is saved; the
    /// caller's object is not changed.
    /// </summary>
    private async Task<bool> UpdateListingFromApiResponse(Listing listing, TradingApiResponse apiResponse, bool retryEnabled)
    {
        var getItemResponse = (GetItemResponseType)apiResponse.Response;

        var isMissingOneBay = false;

        if (getItemResponse.Errors != null &&
            getItemResponse.Errors.Length == 1 &&
            getItemResponse.Errors[0].ErrorCode == "17")
        {
            isMissingOneBay = true;
        }

        //when the item is no longer existing in the eBay site the GetItem request fails with the error: "Item either doesn't exist or is not viewable on eBay."
        //In such a situation, we don't update anything except the field "IsMissingOneBay" to TRUE and ListingStatus will be set to "Ended" when its current status is Active.
        if (!isMissingOneBay)
        {
            if (!eBayAPIManagerType.IsSuccessful(getItemResponse))
            {
                if (eBayAPIManagerType.ShouldRetry(getItemResponse))
                {
                    throw new Exception(apiResponse.ErrorMessage);
                }
                else
                {
                    return false;
                }
            }

            var listingNewOrExisting = await lm.CreateListingFromItemAsync(listing.CustomerId, getItemResponse.Item, getItemResponse.Timestamp, false).ConfigureAwait(false);

            if (listingNewOrExisting == null)
            {
                return false;
            }

            //two things must be done.
            //1. copy the newly created properties of the generic object to the listing that is already in memory.
            //2. update the listing in db with the newly created listing
            listing = listingNewOrExisting;
        }
        else
        {
            listing.IsMissingOneBay = isMissingOneBay;

            if (listing.ListingStatus == $"{ListingStatusCodeType.Active}")
            {
                listing.ListingStatus = $"{ListingStatusCodeType.Ended}";
            }
        }

        // Cleared because the saved listing now reflects eBay, which undoes the flag UpdateQtySold
        // sets.
        listing.IsLocallyEdited = false;

        var ok = false;

        try
        {
            ok = await db.SaveListingAsync(listing.CustomerId, listing).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // On a save exception the listing is reloaded and processed once more with retry off.
            // A second failure is swallowed there, so the result is false.
            if (retryEnabled)
            {
                listing = await db.GetListingByIdAsync(listing.CustomerId, listing.ListingId, listing.IsTemplate, null, null, null).ConfigureAwait(false);
                ok = await UpdateListingFromApiResponse(listing, apiResponse, false).ConfigureAwait(false);
            }
        }

        return ok;
    }

    /// <summary>
    /// Passes straight to the store with no validation.
    /// </summary>
    public Task<long> GetCountOfActiveListingsAsync(string customerId)
    {
        return db.GetCountOfActiveListingsAsync(customerId);
    }

    /// <summary>
    /// Maps the view to its last-search setting name. Returns null for any other view, a missing
    /// setting, or a value that fails JSON deserialization, because the bare catch swallows every
    /// exception, including one for a null SettingValue.
    /// </summary>
    public async Task<SearchModel?> GetLastSearchForView(string customerId, ViewTypeEnum viewType)
    {
        SearchModel? searchModel;
                
        string? settingName;

        if (viewType ==  ViewTypeEnum.ListingView)
        {
            settingName = $"{SettingNameEnum.ListingLastSearchModel}";
        }
        else if(viewType == ViewTypeEnum.ListingTemplateView)
        {
            settingName = $"{SettingNameEnum.ListingTemplateLastSearchModel}";
        }
        else if (viewType == ViewTypeEnum.TransactionView)
        {
            settingName = $"{SettingNameEnum.SalesLastSearchModel}";
        }
        else
        {
            return null;
        }

        var setting =await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);

        if (setting == null)
        {
            return null;
        }

        try
        {
            searchModel = JsonSerializer.Deserialize<SearchModel>(setting.SettingValue);
        }
        catch
        {
            searchModel = null;
        }

        return searchModel;
    }

    /// <summary>
    /// Same flow as GetLastSearchForView, but it reads the single-search settings.
    /// </summary>
    public async Task<SearchModel?> GetLastSingleSearchForView(string customerId, ViewTypeEnum viewType)
    {
        SearchModel? searchModel;

        string? settingName;

        if (viewType == ViewTypeEnum.ListingView)
        {
            settingName = $"{SettingNameEnum.ListingLastSingleSearchModel}";
        }
        else if (viewType == ViewTypeEnum.ListingTemplateView)
        {
            settingName = $"{SettingNameEnum.ListingTemplateLastSingleSearchModel}";
        }
        else if (viewType == ViewTypeEnum.TransactionView)
        {
            settingName = $"{SettingNameEnum.SalesLastSingleSearchModel}";
        }
        else
        {
            return null;
        }

        var setting = await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);

        if (setting == null)
        {
            return null;
        }

        try
        {
            searchModel = JsonSerializer.Deserialize<SearchModel>(setting.SettingValue);
        }
        catch
        {
            searchModel = null;
        }

        return searchModel;
    }

    /// <summary>
    /// Only customerId is validated; a blank eBayItemId is passed to the store unchanged.
    /// </summary>
    public async Task<List<MemberMessage>> GetAllMemberMessagesForItemAsync(string customerId, string eBayItemId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        return await db.GetAllMemberMessagesForItem(customerId, eBayItemId).ConfigureAwait(false);
    }

    /// <summary>
    /// The reply is not sent here. A RespondToMemberMessageForItem queue message carrying the item,
    /// recipient, message id and reply text is stored and dispatched, and whatever consumes it does
    /// the work, tagged with activityLogId.
    /// </summary>
    public async Task RespondToMemberMessage(string customerId, ResponseToMemberMessageRequest request, string activityLogId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        //Send email to the customer
        QueueMessage memberMessage = new QueueMessage(customerId, request.RunTimeEnvironment, MessageTypeEnum.RespondToMemberMessageForItem)
        {
            ActivityLogId = activityLogId,
            eBayItemId = request.Message.eBayItemId,
            eBayUserId = request.Message.RecipientUserId,
            MemberMessageId = request.Message.MessageId,
            ReplyToMemberMessage = request.Response
        };

        await db.SaveAndSendMessage(memberMessage).ConfigureAwait(false);
    }
}
