using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;

namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// Listing, category, site-detail and seller Trading API calls.
    /// </summary>
    public partial class eBayAPIManagerType
    {
        private static bool HasVariations(ItemType item)
            => item.Variations != null && item.Variations.Variation != null && item.Variations.Variation.Length != 0;

        /// <summary>
        /// An item with variations is listed with AddFixedPriceItem, any other with AddItem.
        /// </summary>
        public Task<TradingApiResponse> AddItemAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId, ItemType item)
        {
            if (HasVariations(item))
            {
                var request = new AddFixedPriceItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
                return ExecuteTradingApiRequest<AddFixedPriceItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                    $"{eBayAPICallName.AddFixedPriceItem}", request, "AddFixedPriceItemResponse", eBLBaseComponentsNameSpace);
            }
            var addItemRequest = new AddItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
            return ExecuteTradingApiRequest<AddItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.AddItem}", addItemRequest, "AddItemResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> VerifyAddItemAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId, ItemType item)
        {
            if (HasVariations(item))
            {
                var request = new VerifyAddFixedPriceItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
                return ExecuteTradingApiRequest<VerifyAddFixedPriceItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                    $"{eBayAPICallName.VerifyAddFixedPriceItem}", request, "VerifyAddFixedPriceItemResponse", eBLBaseComponentsNameSpace);
            }
            var verifyRequest = new VerifyAddItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
            return ExecuteTradingApiRequest<VerifyAddItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.VerifyAddItem}", verifyRequest, "VerifyAddItemResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// Revises a live item. The empty-field handling is the same as in RelistItemAsync; with
        /// doNotReviseEbayPrice the prices (item and variations) are left out, so eBay keeps its own.
        /// </summary>
        public Task<TradingApiResponse> ReviseItemAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId,
            ItemType item, List<string> deletedFields = null, bool autoInsertDeletedFields = true, bool doNotReviseEbayPrice = false)
        {
            deletedFields ??= new List<string>();
            if (autoInsertDeletedFields)
            {
                if (string.IsNullOrWhiteSpace(item.PostalCode) && !deletedFields.Contains("Item.PostalCode"))
                {
                    deletedFields.Add("Item.PostalCode");
                }
                if (string.IsNullOrWhiteSpace(item.SubTitle) && !deletedFields.Contains("Item.SubTitle"))
                {
                    deletedFields.Add("Item.SubTitle");
                }
                if (item.ProductListingDetails == null && !deletedFields.Contains("Item.ProductListingDetails"))
                {
                    deletedFields.Add("Item.ProductListingDetails");
                }
                if (item.ShippingServiceCostOverrideList == null && !deletedFields.Contains("Item.ShippingServiceCostOverrideList"))
                {
                    deletedFields.Add("Item.ShippingServiceCostOverrideList");
                }
            }

            if (doNotReviseEbayPrice)
            {
                item.StartPrice = null;
                if (HasVariations(item))
                {
                    foreach (var variation in item.Variations.Variation)
                    {
                        variation.StartPrice = null;
                    }
                }
            }

            if (HasVariations(item))
            {
                var request = new ReviseFixedPriceItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
                if (deletedFields.Count > 0)
                {
                    request.DeletedField = deletedFields.ToArray();
                }
                return ExecuteTradingApiRequest<ReviseFixedPriceItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                    $"{eBayAPICallName.ReviseFixedPriceItem}", request, "ReviseFixedPriceItemResponse", eBLBaseComponentsNameSpace, item.ItemID);
            }
            var reviseRequest = new ReviseItemRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage, Item = item };
            if (deletedFields.Count > 0)
            {
                reviseRequest.DeletedField = deletedFields.ToArray();
            }
            return ExecuteTradingApiRequest<ReviseItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.ReviseItem}", reviseRequest, "ReviseItemResponse", eBLBaseComponentsNameSpace, item.ItemID);
        }

        /// <summary>
        /// One page (200 items) of the seller's listings started and/or ending in the given windows.
        /// </summary>
        public Task<TradingApiResponse> GetSellerListAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId,
            DateTime? startTimeFrom, DateTime? startTimeTo, DateTime? endTimeFrom, DateTime? endTimeTo, int pageNumber = 1)
        {
            var request = new GetSellerListRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                StartTimeFrom = startTimeFrom.GetValueOrDefault(),
                StartTimeFromSpecified = startTimeFrom.HasValue,
                StartTimeTo = startTimeTo.GetValueOrDefault(),
                StartTimeToSpecified = startTimeTo.HasValue,
                EndTimeFrom = endTimeFrom.GetValueOrDefault(),
                EndTimeFromSpecified = endTimeFrom.HasValue,
                EndTimeTo = endTimeTo.GetValueOrDefault(),
                EndTimeToSpecified = endTimeTo.HasValue,
                IncludeWatchCount = true,
                IncludeWatchCountSpecified = true,
                IncludeVariations = true,
                IncludeVariationsSpecified = true,
                Pagination = new PaginationType
                {
                    EntriesPerPage = 200,
                    EntriesPerPageSpecified = true,
                    PageNumber = pageNumber,
                    PageNumberSpecified = true
                }
            };
            return ExecuteTradingApiRequest<GetSellerListResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetSellerList}", request, "GetSellerListResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// The items whose start, end or modification time (per timeRangeType) falls between from
        /// and to, keyed by item id; null when the call failed.
        /// </summary>
        public async Task<Dictionary<string, ItemType>?> GetSellerEventsAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId,
            TimeRangeTypeEnum timeRangeType, DateTime from, DateTime to)
        {
            var request = new GetSellerEventsRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                IncludeVariations = true,
                IncludeVariationsSpecified = true
            };
            switch (timeRangeType)
            {
                case TimeRangeTypeEnum.StartTime:
                    request.StartTimeFrom = from; request.StartTimeFromSpecified = true;
                    request.StartTimeTo = to; request.StartTimeToSpecified = true;
                    break;
                case TimeRangeTypeEnum.EndTime:
                    request.EndTimeFrom = from; request.EndTimeFromSpecified = true;
                    request.EndTimeTo = to; request.EndTimeToSpecified = true;
                    break;
                default:
                    request.ModTimeFrom = from; request.ModTimeFromSpecified = true;
                    request.ModTimeTo = to; request.ModTimeToSpecified = true;
                    break;
            }
            var apiResponse = await ExecuteTradingApiRequest<GetSellerEventsResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetSellerEvents}", request, "GetSellerEventsResponse", eBLBaseComponentsNameSpace).ConfigureAwait(false);
            if (apiResponse.Response is not GetSellerEventsResponseType response || !IsSuccessful(response))
            {
                return null;
            }
            var items = new Dictionary<string, ItemType>();
            foreach (var item in response.ItemArray ?? [])
            {
                if (!string.IsNullOrWhiteSpace(item.ItemID))
                {
                    items[item.ItemID] = item;
                }
            }
            return items;
        }

        /// <summary>
        /// Without a detail level eBay answers with the category version only.
        /// </summary>
        public Task<TradingApiResponse> GetCategoriesVersion(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GetCategoriesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                CategorySiteID = $"{GetNumericSiteId(eBaySiteId)}"
            };
            return ExecuteTradingApiRequest<GetCategoriesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategories}", request, "GetCategoriesResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// The site's category tree: all levels and all nodes unless topLevelOnly (level 1 only) or
        /// leafOnly (leaf categories only) is set.
        /// </summary>
        public Task<TradingApiResponse> GetCategoriesAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId,
            bool topLevelOnly, bool leafOnly)
        {
            var request = new GetCategoriesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                CategorySiteID = $"{GetNumericSiteId(eBaySiteId)}",
                LevelLimit = 1,
                LevelLimitSpecified = topLevelOnly,
                ViewAllNodes = !leafOnly,
                ViewAllNodesSpecified = true
            };
            return ExecuteTradingApiRequest<GetCategoriesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategories}", request, "GetCategoriesResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetCategoryFeaturesVersionAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GetCategoryFeaturesRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage };
            return ExecuteTradingApiRequest<GetCategoryFeaturesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategoryFeatures}", request, "GetCategoryFeaturesResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// The features of every category of the site, with the site defaults and definitions.
        /// </summary>
        public Task<TradingApiResponse> GetCategoryFeaturesAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GetCategoryFeaturesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                ViewAllNodes = true,
                ViewAllNodesSpecified = true
            };
            return ExecuteTradingApiRequest<GetCategoryFeaturesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategoryFeatures}", request, "GetCategoryFeaturesResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetCategoryMappingsVersionAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GetCategoryMappingsRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage };
            return ExecuteTradingApiRequest<GetCategoryMappingsResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategoryMappings}", request, "GetCategoryMappingsResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetCategoryMappingsAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GetCategoryMappingsRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll }
            };
            return ExecuteTradingApiRequest<GetCategoryMappingsResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetCategoryMappings}", request, "GetCategoryMappingsResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// All site details (no DetailName means every detail type).
        /// </summary>
        public Task<TradingApiResponse> GeteBayDetailsAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new GeteBayDetailsRequestType { Version = eBayAPIVersion, ErrorLanguage = ErrorLanguage };
            return ExecuteTradingApiRequest<GeteBayDetailsResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GeteBayDetails}", request, "GeteBayDetailsResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// The site's description themes; a null categoryId asks for the themes of all categories.
        /// </summary>
        public Task<TradingApiResponse> GetDescriptionTemplatesAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId, string? categoryId)
        {
            var request = new GetDescriptionTemplatesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                CategoryID = categoryId
            };
            return ExecuteTradingApiRequest<GetDescriptionTemplatesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetDescriptionTemplates}", request, "GetDescriptionTemplatesResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// The seller events this application follows: sales, and listings started, revised or ended.
        /// </summary>
        private static readonly string[] NotificationEventTypes =
            { "FixedPriceTransaction", "AuctionCheckoutComplete", "ItemListed", "ItemRevised", "ItemClosed" };

        public Task<TradingApiResponse> SetNotificationPreferences(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId)
        {
            var request = new SetNotificationPreferencesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                ApplicationDeliveryPreferences = new ApplicationDeliveryPreferencesType
                {
                    ApplicationEnable = EnableCodeType.Enable,
                    ApplicationEnableSpecified = true
                },
                UserDeliveryPreferenceArray = NotificationEventTypes
                    .Select(e => new NotificationEnableType { EventType = e, EventEnable = EnableCodeType.Enable, EventEnableSpecified = true })
                    .ToArray()
            };
            return ExecuteTradingApiRequest<SetNotificationPreferencesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.SetNotificationPreferences}", request, "SetNotificationPreferencesResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// eBay accepts K-Type vehicle compatibility on its UK, German, French, Italian, Spanish
        /// and Australian sites.
        /// </summary>
        public static bool DoesSiteSupportsKTypes(string siteId)
            => Enum.TryParse<SiteCodeType>(siteId, out var site)
               && site is SiteCodeType.UK or SiteCodeType.Germany or SiteCodeType.France or SiteCodeType.Italy
                   or SiteCodeType.Spain or SiteCodeType.Australia;
    }
}
