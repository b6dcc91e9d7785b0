/*
 * Covers three jobs: downloading a customer's listings one page at a time, queueing listing
 * imports for one seller account, and saving per-customer view state. DownloadListings checks the
 * customer's subscription level and builds the list of properties to fetch. It then pages through
 * db.GetAllListings with a continuation token, rewrites each row's CustomerId from the
 * seller-account map, and adds the page size to the customer's transferred count.
 * ImportListingsForUserAsync validates a request and queues one or two ImportListingsForUser
 * messages. The Get/Save helper pairs keep the last used folder, view name, eBay user id and site
 * as named Setting rows, and each pair builds the same setting name so a read finds what was
 * written. CreateListingResponseFromListingModelAsync copies a Listing into a ListingResponse,
 * attaches its compatibilities and can load extra edit data.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Returns one page of listings as JObjects, the total listing count and a continuation
        /// token. The token is read back from paginationOption after the fetch, not taken straight
        /// from the input parameter.
        /// </summary>
        public async Task<(List<JObject>, long, string)> DownloadListings(string customerId, DownloadListingStatusEnum listingStatus, bool onlyUnsold, bool onlyFixedPrice,
          bool excludeVariationListings, DateTime? fromDate, string continuationToken)
        {
            // An unknown customer id throws NotFoundException instead of returning an empty page.
            var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false) ?? throw new NotFoundException(localizer["Invalid customer"]);
            // A blank MinSubscriptionLevelNeeded leaves the requirement at Beginner.
            SubscriptionLevelEnum minSubscriptionLevelNeeded = SubscriptionLevelEnum.Beginner;
            if (!string.IsNullOrWhiteSpace(customer.MinSubscriptionLevelNeeded))
            {
                // Enum.Parse is case-sensitive and throws ArgumentException when the stored text
                // names no SubscriptionLevelEnum member.
                minSubscriptionLevelNeeded = Enum.Parse<SubscriptionLevelEnum>(customer.MinSubscriptionLevelNeeded);
            }
            // Compares the underlying enum values, so the gate depends on the numeric order of
            // SubscriptionLevelEnum members.
            if (customer.CurrentSubscriptionLevel < minSubscriptionLevelNeeded)
            {
                throw new SubscriptionUpgradeRequiredException(localizer[$"Based on your current data, we have determined that you need to upgrade your subscription level. Current level: {customer.CurrentSubscriptionLevel}, Needed: {minSubscriptionLevelNeeded}"]);
            }

            // Starts from the customer's available column properties and then narrows them down to
            // the property names sent to GetAllListings.
            var columnProps = await lm.GetListOfAvailablePropertiesAsync(customerId, false, false, IsDesktop).ConfigureAwait(false);
            // CustomerId and ListingId get an ExcelColumnName so they can pass the filter below
            // and appear in each fetched row; CustomerId is rewritten per seller further down.
            columnProps.Add(new ColumnProperty { PropertyName = "CustomerId", ExcelColumnName = "CustomerId" });
            columnProps.Add(new ColumnProperty { PropertyName = "ListingId", ExcelColumnName = "ListingId" });
            // Matches are collected here and removed in a second loop, because removing from
            // columnProps while the foreach enumerates it would throw InvalidOperationException.
            var listOfColumnPropsToExclude = new List<ColumnProperty>();
            foreach (var col in columnProps)
            {
                // Each branch matches one Listing property through nameof, so a renamed property
                // still matches here. Every branch only adds the column and ends the loop body, so
                // any matching column is excluded.
                if (col.PropertyName == nameof(Listing.BestOfferAutoAcceptPrice))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.BestOfferEnabled))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.BuyItNowPrice))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.CrossBorderTrade))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.eBayItemId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.eBayPlus))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ListingDuration))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ListingType))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.LotSize))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.MinimumBestOfferPrice))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.Notes))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.PaymentProfileId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.PrivateListing))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.PromotionalSaleId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ReservePrice))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ReturnProfileId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ScheduleTime))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.SecondaryCategory_CategoryId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ShippingIrregular))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.ShippingPackage))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.Storefront_StoreCategory2Id))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.Storefront_StoreCategoryId))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.UseTaxTable))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }

                else if (col.PropertyName == nameof(Listing.VATDetails_VATPercent))
                {
                    listOfColumnPropsToExclude.Add(col);
                    continue;
                }
            }
            // Removes the same instances that were collected, leaving only the columns that no
            // branch above matched.
            foreach (var col in listOfColumnPropsToExclude)
            {
                columnProps.Remove(col);
            }
            // Fetches only columns that have an Excel column name and are not flagged
            // IsNotAneBayField.
            List<string> propertiesToFetch = [];
            foreach (var col in columnProps)
            {
                if (!string.IsNullOrWhiteSpace(col.ExcelColumnName) && !col.IsNotAneBayField)
                {
                    propertiesToFetch.Add(col.PropertyName);
                }
            }
            // Sorting gives GetAllListings the property names in a fixed alphabetical order
            // whatever order the column list came in.
            propertiesToFetch.Sort();

            // Maps each seller account's eBay UserId to the customer id that should appear on its
            // listings.
            var sellerAccounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
            Dictionary<string, string> mapOfEmployeeCustomerIdByUserId = [];
            foreach (var acc in sellerAccounts)
            {
                // An account with an EmployeeCustomerId maps to that id; otherwise it maps to the
                // account's own CustomerId.
                if (!string.IsNullOrWhiteSpace(acc.EmployeeCustomerId))
                {
                    // Dictionary.Add throws ArgumentException if two accounts share the same
                    // UserId.
                    mapOfEmployeeCustomerIdByUserId.Add(acc.UserId, acc.EmployeeCustomerId);
                }
                else
                {
                    mapOfEmployeeCustomerIdByUserId.Add(acc.UserId, acc.CustomerId);
                }
            }

            // Caps one page at 1000 items and passes the caller's token in through the same object
            // that supplies the returned token.
            PaginationOption paginationOption = new()
            {
                MaxItemsToFetch = 1000,
                ContinuationToken = continuationToken
            };
            var (listings, totalNumOfListings) =
                await db.GetAllListings(customerId, false, listingStatus, onlyUnsold, onlyFixedPrice, excludeVariationListings, fromDate, null, null, propertiesToFetch, paginationOption).ConfigureAwait(false);
            foreach (var listing in listings)
            {
                // A JObject has a null indexer result for a missing key, and casting it gives a
                // null string, so rows without eBayUserId are left unchanged.
                var sellerEbayUserId = (string)listing["eBayUserId"];
                if (!string.IsNullOrWhiteSpace(sellerEbayUserId))
                {
                    // Only rows whose seller is in the map get a new CustomerId; other rows keep
                    // the value fetched from the database.
                    if (mapOfEmployeeCustomerIdByUserId.TryGetValue(sellerEbayUserId, out var ecustomerId) && !string.IsNullOrWhiteSpace(ecustomerId))
                    {
                        listing["CustomerId"] = ecustomerId;
                    }
                }
            }

            // The transferred counter grows by the page size, for example pages of 1000, 1000 and
            // 250 add 2250 in total. An empty page skips the save.
            if (listings.Count > 0)
            {
                customer.NbrOfListingsTransferred += listings.Count;
                await db.SaveCustomerAsync(customer);
            }
            return (listings, totalNumOfListings, paginationOption.ContinuationToken);
        }

        /// <summary>
        /// User-correctable problems return (null, message). An eBay account unknown for this
        /// customer throws InvalidInputDataException. On success it returns the last message
        /// queued, with a null error.
        /// </summary>
        private async Task<(QueueMessage, string)> ImportListingsForUserAsync(string customerId, ImportListingsRequest request, string activityLogId)
        {
            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                var errMsg = localizer["Seller account must be specified"];
                return (null, errMsg);
            }

            if (await db.GeteBaySellerAccountAsync(customerId, request.eBayUserId).ConfigureAwait(false) == null)
            {
                throw new InvalidInputDataException(localizer[$"Specified eBay account {request.eBayUserId} is invalid"]);
            }

            // Either bound alone counts as a range, so a request with StartDateFrom and EndDateTo
            // set is rejected.
            bool isStartDateRangeSpecified = request.StartDateFrom.HasValue || request.StartDateTo.HasValue;
            bool isEndDateRangeSpecified = request.EndDateFrom.HasValue || request.EndDateTo.HasValue;
            if (isStartDateRangeSpecified && isEndDateRangeSpecified)
            {
                var errMsg = localizer["Specify one of either the start date range or the End date range, but not both"];
                return (null, errMsg);
            }

            // The customer lookup is skipped when IsDesktop is set.
            if (!IsDesktop)
            {
                var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
                if (customer == null)
                {
                    var errMsg = localizer["No such customer"];
                    return (null, errMsg);
                }
            }
            // The runtime environment is derived from the customer id and sent as its string form
            // in each queued message.
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            var qm = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.ImportListingsForUser)
            {
                ActivityLogId = activityLogId,
                eBayUserId = request.eBayUserId,
                StartDateFrom = request.StartDateFrom,
                StartDateTo = request.StartDateTo,
                EndDateFrom = request.EndDateFrom,
                EndDateTo = request.EndDateTo,
                ImportEndedListingsAlso = request.ImportEndedListingsAlso,
                CheckForValidSubscription = false,
                IsUserInitiated = request.IsUserInitiated
            };
            // With no dates given, the first message asks for listings ending between now and now
            // plus 119 days, one day inside the 120-day window.
            if (!isStartDateRangeSpecified && !isEndDateRangeSpecified) //The minimum allowed value by eBay is +-120 days, otherwise it gives an error
            {
                qm.EndDateFrom = DateTime.UtcNow;
                // EndDateFrom was set on the line before, so .Value cannot throw here.
                qm.EndDateTo = qm.EndDateFrom.Value.AddDays(119);
            }
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            // A second message is queued for ended listings. It copies the same request fields;
            // only the default window differs when no dates were given.
            if (request.ImportEndedListingsAlso)
            {
                qm = new QueueMessage(customerId, $"{runTimeEnvironment}", MessageTypeEnum.ImportListingsForUser)
                {
                    ActivityLogId = activityLogId,
                    eBayUserId = request.eBayUserId,
                    StartDateFrom = request.StartDateFrom,
                    StartDateTo = request.StartDateTo,
                    EndDateFrom = request.EndDateFrom,
                    EndDateTo = request.EndDateTo,
                    ImportEndedListingsAlso = request.ImportEndedListingsAlso,
                    CheckForValidSubscription = false,
                    IsUserInitiated = request.IsUserInitiated
                };
                // With no dates given, the ended-listings window runs back 119 days from now,
                // mirroring the forward window of the first message.
                if (!isStartDateRangeSpecified && !isEndDateRangeSpecified) //The minimum allowed value by eBay is +-120 days, otherwise it gives an error
                {
                    qm.EndDateTo = DateTime.UtcNow;
                    // When dates were given, both messages carry the same ranges copied from the
                    // request.
                    qm.EndDateFrom = qm.EndDateTo.Value.AddDays(-119);
                }
                await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            }
            // qm holds the second message when ImportEndedListingsAlso is true and the first
            // message otherwise.
            return (qm, null);
        }

        /// <summary>
        /// Reads the value SaveLastUsedFolderAsync writes, "{folderId}_{True|False}", and returns
        /// the folder id as text with the system-folder flag. For example, "42_True" gives ("42",
        /// true). A missing or blank setting gives (null, false).
        /// </summary>
        private async Task<(string, bool)> GetLastUsedFolderAsync(string customerId, bool isTemplate)
        {
            string ln;
            if (isTemplate)
            {
                // Template and non-template views keep separate last-used folders under different
                // setting names.
                ln = $"{ViewTypeEnum.ListingTemplateView}_LastUsedFolder";
            }
            else
            {
                ln = $"{ViewTypeEnum.ListingView}_LastUsedFolder";
            }

            var lastUsedFolder = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedFolder == null || string.IsNullOrWhiteSpace(lastUsedFolder.SettingValue))
            {
                return (null, false);
            }

            // A value with no underscore makes vs[1] throw IndexOutOfRangeException, and text
            // other than True/False makes bool.Parse throw FormatException.
            string[] vs = lastUsedFolder.SettingValue.Split("_", StringSplitOptions.None);
            return (vs[0], bool.Parse(vs[1]));
        }

        /// <summary>
        /// Writes the folder id and system flag joined by an underscore, for example folder 42 as a
        /// system folder gives "42_True". The Setting row is created when it is missing.
        /// </summary>
        private async Task SaveLastUsedFolderAsync(string customerId, long folderId, bool isSystemFolder, bool isTemplate)
        {
            string isSystemFolderStr = isSystemFolder ? bool.TrueString : bool.FalseString;
            string ln;
            if (isTemplate)
            {
                ln = $"{ViewTypeEnum.ListingTemplateView}_LastUsedFolder";
            }
            else
            {
                ln = $"{ViewTypeEnum.ListingView}_LastUsedFolder";
            }

            var lastUsedFolder = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedFolder == null)
            {
                lastUsedFolder = new Setting
                {
                    SettingName = ln
                };
            }
            lastUsedFolder.SettingValue = $"{folderId}_{isSystemFolderStr}";
            await db.SaveSettingAsync(customerId, lastUsedFolder).ConfigureAwait(false);
        }

        /// <summary>
        /// The setting name includes the customer, folder id and system flag, so each folder keeps
        /// its own last view. A missing or blank value falls back to "Overview".
        /// </summary>
        private async Task<string> GetLastUsedViewNameOrDefaultForFolderAsync(string customerId, long folderId, bool isSystemFolder, bool isTemplate)
        {
            string isSystemFolderStr = isSystemFolder ? bool.TrueString : bool.FalseString;
            string ln;
            if (isTemplate)
            {
                // Must build the same name as SaveLastUsedViewNameForFolderAsync, or saved view
                // names will never be found.
                ln = $"{ViewTypeEnum.ListingTemplateView}_LastUsedViewForFolder_{customerId}_{folderId}_{isSystemFolderStr}";
            }
            else
            {
                ln = $"{ViewTypeEnum.ListingView}_LastUsedViewForFolder_{customerId}_{folderId}_{isSystemFolderStr}";
            }

            var lastUsedViewForFolder = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedViewForFolder == null || string.IsNullOrWhiteSpace(lastUsedViewForFolder.SettingValue))
            {
                return "Overview";
            }
            else
            {
                return lastUsedViewForFolder.SettingValue;
            }
        }

        /// <summary>
        /// Stores the view name as given. A null or blank name makes the getter above return
        /// "Overview" on the next read.
        /// </summary>
        private async Task SaveLastUsedViewNameForFolderAsync(string customerId, long folderId, bool isSystemFolder, bool isTemplate, string lastUsedViewName)
        {
            var isSystemFolderStr = isSystemFolder ? bool.TrueString : bool.FalseString;
            string ln;
            if (isTemplate)
            {
                ln = $"{ViewTypeEnum.ListingTemplateView}_LastUsedViewForFolder_{customerId}_{folderId}_{isSystemFolderStr}";
            }
            else
            {
                ln = $"{ViewTypeEnum.ListingView}_LastUsedViewForFolder_{customerId}_{folderId}_{isSystemFolderStr}";
            }

            var lastUsedViewForFolder = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedViewForFolder == null)
            {
                lastUsedViewForFolder = new Setting
                {
                    SettingName = ln
                };
            }
            lastUsedViewForFolder.SettingValue = lastUsedViewName;
            await db.SaveSettingAsync(customerId, lastUsedViewForFolder).ConfigureAwait(false);
        }

        /// <summary>
        /// Keyed per customer and view type. A missing or blank value gives null.
        /// </summary>
        private async Task<string> GetLastUsedeBayUserIdForViewAsync(string customerId, ViewTypeEnum viewType)
        {
            var ln = $"LastUsedeBayUserId_{customerId}_{viewType}";
            var lastUsedForView = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedForView == null || string.IsNullOrWhiteSpace(lastUsedForView.SettingValue))
            {
                return null;
            }
            else
            {
                return lastUsedForView.SettingValue;
            }
        }

        /// <summary>
        /// Stores null as an empty string, which GetLastUsedeBayUserIdForViewAsync turns back into
        /// null.
        /// </summary>
        private async Task SaveLastUsedeBayUserIdForViewAsync(string customerId, ViewTypeEnum viewType, string eBayUserId)
        {
            var ln = $"LastUsedeBayUserId_{customerId}_{viewType}";
            var lastUsedeBayUserIdForView = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedeBayUserIdForView == null)
            {
                lastUsedeBayUserIdForView = new Setting
                {
                    SettingName = ln
                };
            }
            lastUsedeBayUserIdForView.SettingValue = eBayUserId ?? string.Empty;
            await db.SaveSettingAsync(customerId, lastUsedeBayUserIdForView).ConfigureAwait(false);
        }

        /// <summary>
        /// Same scheme as the eBay user id pair, under a LastUsedSite_ prefix. A missing or blank
        /// value gives null.
        /// </summary>
        private async Task<string> GetLastUsedSiteForViewAsync(string customerId, ViewTypeEnum viewType)
        {
            var ln = $"LastUsedSite_{customerId}_{viewType}";
            var lastUsedForView = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedForView == null || string.IsNullOrWhiteSpace(lastUsedForView.SettingValue))
            {
                return null;
            }
            else
            {
                return lastUsedForView.SettingValue;
            }
        }

        /// <summary>
        /// Stores null as an empty string, which GetLastUsedSiteForViewAsync reads back as null.
        /// </summary>
        private async Task SaveLastUsedSiteForViewAsync(string customerId, ViewTypeEnum viewType, string site)
        {
            var ln = $"LastUsedSite_{customerId}_{viewType}";
            var lastUsedSiteForView = await db.GetSettingByNameAsync(customerId, ln).ConfigureAwait(false);
            if (lastUsedSiteForView == null)
            {
                lastUsedSiteForView = new Setting
                {
                    SettingName = ln
                };
            }
            lastUsedSiteForView.SettingValue = site ?? string.Empty;
            await db.SaveSettingAsync(customerId, lastUsedSiteForView).ConfigureAwait(false);
        }

        /// <summary>
        /// A view counts as a system view only if its exact name is in SystemViewNames.
        /// </summary>
        private bool IsSystemView(string viewName)
        {
            return SystemViewNames.Contains(viewName);
        }

        /// <summary>
        /// Returns null for a null model. Otherwise it copies the scalar fields and shares the
        /// model's collection objects with the response, so changes to either affect both.
        /// </summary>
        private async Task<ListingResponse> CreateListingResponseFromListingModelAsync(string customerId, Listing model, bool? foredit)
        {
            if (model == null)
            {
                return null;
            }
            var response = UtilsType.CreateTargetFromSource<ListingResponse, Listing>(model);
            // The folder is left out of the copy (JsonIgnore on both sides), so it is handed on here.
            response.FolderId = model.FolderId;
            // Each collection is assigned only when the model has one, leaving the response's
            // value from the copy step in place otherwise.
            if (model.Pictures != null)
            {
                response.Pictures = model.Pictures;
            }
            if (model.BestOffers != null)
            {
                response.BestOffers = model.BestOffers;
            }
            if (model.BuyerRequirements != null)
            {
                response.BuyerRequirements = model.BuyerRequirements;
            }
            if (model.ItemSpecifics != null)
            {
                response.ItemSpecifics = model.ItemSpecifics;
            }
            if (model.Variations != null)
            {
                response.Variations = model.Variations;
            }
            if (model.VariationPictures != null)
            {
                response.VariationPictures = model.VariationPictures;
                // Assigns each entry's Pictures onto the response entry at the same index. Both
                // lists have the same length because the response list was just set from the
                // model.
                for (int i = 0; i < model.VariationPictures.Count; i++)
                {
                    var item = model.VariationPictures[i];
                    response.VariationPictures[i].Pictures = item.Pictures;
                }
            }
            // Entries with priority 0 get numbers counting up from 1 in list order, while nonzero
            // priorities stay as they are. For example, priorities 0, 3, 0 become 1, 3, 2. This
            // changes the model's own items too.
            if (model.ShippingCostOverride != null)
            {
                int pri = 1;
                foreach (var item in model.ShippingCostOverride)
                {
                    if (item.ShippingServicePriority == 0)
                    {
                        item.ShippingServicePriority = pri++;
                    }
                }
                response.ShippingCostOverride = model.ShippingCostOverride;
            }
            if (model.Posted != null)
            {
                response.Posted = model.Posted;
            }
            if (model.Tweeted != null)
            {
                response.Tweeted = model.Tweeted;
            }


            // Compatibilities are always loaded by listing id and template flag, whether or not
            // the listing is being edited.
            var compatibilityModels = await db.GetListingCompatibilitiesByIdAsync(customerId, model.ListingId, model.IsTemplate).ConfigureAwait(false);
            response.Compatibilities =
                UtilsType.CreateTargetsFromSources<CompatibilityResponse, ListingCompatibility>(compatibilityModels);

            // Extra edit data is loaded only when foredit is true. A failure is logged and the
            // response is still returned without that data.
            if (foredit.HasValue && foredit.Value)
            {
                try
                {
                    await PopulateAdditionalDataForListing(customerId, response).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    logger.LogError(exc.Message, exc);
                }
            }
            return response;
        }
    }
}
