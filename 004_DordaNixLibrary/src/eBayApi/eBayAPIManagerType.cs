/*
 * Wraps calls to the eBay Trading API for relisting and ending items, reading messages and
 * replying to them, handling best offers, reading and updating orders, leaving and reading
 * feedback, and reading user, preference, store and shipping-discount data. Each public method
 * builds one request object, sets Version and ErrorLanguage from the class's shared members, and
 * adds the fields its operation needs. It then returns the task from ExecuteTradingApiRequest,
 * passing the call name, the matching response element name and eBLBaseComponentsNameSpace, and in
 * some calls an item ID, page number or null as a final argument. None of the methods changes
 * shared state, so they can be called in any order. The methods are not marked async, so an
 * ArgumentException from argument checking is thrown straight to the caller before any task
 * exists.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using DordaNix.Library.Types;
using Ebay.Api.Shipping;

namespace DordaNix.Library.eBayApi
{
    public partial class eBayAPIManagerType
    {
        // Item
        public Task<TradingApiResponse> RelistItemAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId,
                                                        ItemType item,
                                                        List<string> deletedFields = null,
                                                        bool autoInsertDeletedFields = true)
        {
            // A null list is replaced by a new empty one so the steps below can add to it. When
            // the caller passes a list, the auto-inserted names are added to that same list
            // object, so the caller still sees them after this method returns.
            if (deletedFields == null)
            {
                deletedFields = new List<string>();
            }

            // If ReplaceAll is false, it is possible that some fields may get left out because the .NET API will not include XML elements
            // that are assigned null values. This results in partial overlays because fields like PostalCode left out may just disapper from
            // creating an error if it is set to blank (e.g. this happens when refreshing a listing) to becoming just not set which is not 
            // desirable because it means the item cannot be revsied in the future until a PostalCode is added. Therefore, with autoInsertDeletedFields
            // we automatically add some common fields that users may unitentionally leave out. 
            if (autoInsertDeletedFields)
            {
                // Each of the four checks adds a field path only when the item leaves that value
                // blank or null and the path is not listed yet, so a name the caller already gave
                // is never added twice. For example, suppose an item has an empty PostalCode,
                // SubTitle "New", a null ProductListingDetails and a non-null
                // ShippingServiceCostOverrideList, and the caller passes no list. The list then
                // ends as "Item.PostalCode" followed by "Item.ProductListingDetails".
                if (string.IsNullOrWhiteSpace(item.PostalCode) && !deletedFields.Contains("Item.PostalCode"))
                {
                    deletedFields.Add("Item.PostalCode");
                }
                
                // IsNullOrWhiteSpace treats a subtitle made only of spaces the same as a missing
                // one, so SubTitle " " also puts "Item.SubTitle" on the deleted list.
                if (string.IsNullOrWhiteSpace(item.SubTitle) && !deletedFields.Contains("Item.SubTitle"))
                {
                    deletedFields.Add("Item.SubTitle");
                }

                // ProductListingDetails and the cost override list are tested only for null. An
                // empty but non-null object or collection does not add a deleted-field entry.
                if (item.ProductListingDetails == null && !deletedFields.Contains("Item.ProductListingDetails"))
                {
                    deletedFields.Add("Item.ProductListingDetails");
                }

                if (item.ShippingServiceCostOverrideList == null && !deletedFields.Contains("Item.ShippingServiceCostOverrideList"))
                {
                    deletedFields.Add("Item.ShippingServiceCostOverrideList");
                }
            }

            // Set in whichever of the two branches below runs, just before that branch returns.
            string apiCallName;

            // The call depends on variations. An item with at least one element in
            // Variations.Variation is relisted through RelistFixedPriceItem. A null Variations, a
            // null Variation array or a zero-length array all take the RelistItem branch instead.
            // For example, an item with three variations goes to the first branch.
            if (item.Variations != null && item.Variations.Variation != null && item.Variations.Variation.Length != 0)
            {
                // The caller's ItemType object is placed in the request as it is, with ReturnAll
                // as the detail level.
                RelistFixedPriceItemRequestType request = new RelistFixedPriceItemRequestType
                {
                    Version = eBayAPIVersion,
                    ErrorLanguage = ErrorLanguage,
                    DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                    Item = item
                };

                // With an empty list, DeletedField is left unset and the request carries no
                // deleted fields. Otherwise the list is copied into an array here, so changes made
                // to the list afterwards do not reach the request.
                if (deletedFields != null && deletedFields.Count > 0)
                { // Revise request supports deleted fields
                    request.DeletedField = deletedFields.ToArray();
                }

                // Call name for the variation path; it is passed together with the response type
                // and the response element name on the next line.
                apiCallName = $"{eBayAPICallName.RelistFixedPriceItem}";
                // The response type, the element name "RelistFixedPriceItemResponse" and the call
                // name all refer to the same operation. The item's ItemID goes as the last
                // argument.
                return this.ExecuteTradingApiRequest<RelistFixedPriceItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                            apiCallName, request, "RelistFixedPriceItemResponse", eBLBaseComponentsNameSpace,
                                                            item.ItemID);
            }
            else
            {
                // The non-variation path builds the same fields on a RelistItemRequestType.
                RelistItemRequestType request = new RelistItemRequestType
                {
                    Version = eBayAPIVersion,
                    ErrorLanguage = ErrorLanguage,
                    DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                    Item = item
                };

                // Same rule as the variation branch: an empty list leaves DeletedField unset, and
                // a non-empty list is copied into an array.
                if (deletedFields != null && deletedFields.Count > 0)
                { // Revise request supports deleted fields
                    request.DeletedField = deletedFields.ToArray();
                }

                apiCallName = $"{eBayAPICallName.RelistItem}";
                // Like the variation branch, this passes the item's ItemID as the final argument,
                // here paired with RelistItemResponseType and its element name.
                return this.ExecuteTradingApiRequest<RelistItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                    apiCallName, request, "RelistItemResponse", eBLBaseComponentsNameSpace, item.ItemID);
            }
        }

        public Task<TradingApiResponse> EndItemAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId,
                                                        string itemId,
                                                        EndReasonCodeType endReason)
        {
            // endReason is a required parameter, and EndingReasonSpecified is set true next to it
            // so the reason is marked present. Every EndItem request built here therefore carries
            // an ending reason.
            EndItemRequestType request = new EndItemRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                ItemID = itemId,
                EndingReason = endReason,
                EndingReasonSpecified = true
            };
            // requestApi refers to the same object as request. Nothing is changed through it
            // before the call, and request itself is what gets passed.
            EndItemRequestType requestApi = request;

            // The itemId parameter is passed as the last argument, just as the relist methods pass
            // the item's ID.
            string apiCallName = $"{eBayAPICallName.EndItem}";
            return this.ExecuteTradingApiRequest<EndItemResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                            apiCallName, request, "EndItemResponse", eBLBaseComponentsNameSpace, itemId);
        }
        // eMail

        public Task<TradingApiResponse> GetMyMessageHeadersAsync(string customerId,
                                                                                string eBayUserId,
                                                                                AuthToken authToken,
                                                                                SiteCodeType eBaySiteId,
                                                                                DateTime? from = null,
                                                                                DateTime? to = null,
                                                                                int pageNumber = 1)
        {
            // A missing end defaults to the current UTC time. A caller-supplied end is used
            // unchanged, including its DateTimeKind.
            if (to == null)
            {
                to = DateTime.UtcNow;
            }
            if (from == null)
            {
                // The default start is counted back from the end, not from now. So a caller who
                // gives only an end time T gets the window from T minus 365 days up to T.
                from = to.Value.AddDays(-365); // maximum supported range by eBay API
            }
            // ReturnHeaders asks for message headers rather than full messages. Pages hold a fixed
            // 200 entries, so pageNumber 3 covers entries 401 to 600 of the window.
            GetMyMessagesRequestType request = new GetMyMessagesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnHeaders },
                StartTime = from.Value,
                StartTimeSpecified = true,
                EndTime = to.Value,
                EndTimeSpecified = true,
                Pagination = new PaginationType()
                {
                    EntriesPerPage = 200,
                    EntriesPerPageSpecified = true,
                    PageNumber = pageNumber,
                    PageNumberSpecified = true
                }
            };
            // This alias refers to the same object as request and is not used further.
            GetMyMessagesRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetMyMessages}";
            return this.ExecuteTradingApiRequest<GetMyMessagesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                apiCallName, request, "GetMyMessagesResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetMemberMessagesAsync(string customerId,
                                                                string eBayUserId,
                                                                AuthToken authToken,
                                                                SiteCodeType eBaySiteId,
                                                                DateTime? from = null,
                                                                DateTime? to = null,
                                                                string itemId = null,
                                                                int pageNumber = 1)
        {
            // Same defaulting as GetMyMessageHeadersAsync: a missing end becomes the current UTC
            // time.
            if (to == null)
            {
                to = DateTime.UtcNow;
            }
            if (from == null)
            {
                // The default window here is 119 days back from the end, shorter than the 365 days
                // used for message headers. A start the caller supplies is passed on without any
                // range check.
                from = to.Value.AddDays(-119); // as of June 2020 eBay only supports up to 120 days and gives an error "Reporting date range must be in between `2026-11-24T21:32:55.076Z` and `2020-06-22T21:32:55.076Z`" if a date outside of this range is passed in
            }
            // MessageTypeCodeType.All is always requested, and the times filter on message
            // creation time. Pages hold a fixed 200 entries, as in GetMyMessageHeadersAsync.
            GetMemberMessagesRequestType request = new GetMemberMessagesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                MailMessageType = MessageTypeCodeType.All,
                MailMessageTypeSpecified = true,
                StartCreationTime = from.Value,
                StartCreationTimeSpecified = true,
                EndCreationTime = to.Value,
                EndCreationTimeSpecified = true,
                Pagination = new PaginationType()
                {
                    EntriesPerPage = 200,
                    EntriesPerPageSpecified = true,
                    PageNumber = pageNumber,
                    PageNumberSpecified = true
                }
            };
            GetMemberMessagesRequestType requestApi = request;
            // The item filter is added only for a non-blank itemId. The raw itemId, which may be
            // null or blank, is still passed as the final argument below.
            if (!string.IsNullOrWhiteSpace(itemId))
            { // search for item specific messages
                requestApi.ItemID = itemId;
            }

            string apiCallName = $"{eBayAPICallName.GetMemberMessages}";
            // itemId is passed as the final argument, as the item methods do with their item IDs.
            return this.ExecuteTradingApiRequest<GetMemberMessagesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                            apiCallName, request, "GetMemberMessagesResponse", eBLBaseComponentsNameSpace,
                                                                                            itemId);
        }

        public Task<TradingApiResponse> ReplyToMemberMessageAsync(string customerId,
                                                                string eBayUserId,
                                                                AuthToken authToken,
                                                                SiteCodeType eBaySiteId,
                                                                string parentMessageId,
                                                                string receipientId = null,
                                                                string itemId = null,
                                                                string replyMessage = null)
        {
            // A non-blank itemId requires a non-blank receipientId, and the check runs before any
            // request object is built. Whitespace counts as blank for both values, so itemId " "
            // with no recipient passes this check.
            if (!string.IsNullOrWhiteSpace(itemId) && string.IsNullOrWhiteSpace(receipientId))
            {
                throw new ArgumentException("Receipient Id must be specified when Item Id is specified", nameof(receipientId));
            }

            // Only the common fields are set at first; the item ID and the message are added
            // below.
            AddMemberMessageRTQRequestType request = new AddMemberMessageRTQRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll }
            };

            AddMemberMessageRTQRequestType requestApi = request;
            // ItemID is sent only when itemId is non-blank, the same test used when setting
            // RecipientID below.
            if (!string.IsNullOrWhiteSpace(itemId))
            {
                requestApi.ItemID = itemId;
            }
            // RecipientID is a one-element array holding receipientId only when an itemId was
            // given. Without an item, the recipient stays null even if receipientId was supplied.
            // Body takes replyMessage, which is null when the caller omits it.
            requestApi.MemberMessage = new MemberMessageType
            {
                Body = replyMessage, // The body text of the question.
                ParentMessageID = parentMessageId, // The Item ID of the item the question relates to will be retrieved from the parent Message.
                RecipientID = (!string.IsNullOrWhiteSpace(itemId)) ? new string[] { receipientId } : null
            };

            string apiCallName = $"{eBayAPICallName.AddMemberMessageRTQ}";
            return this.ExecuteTradingApiRequest<AddMemberMessageRTQResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                    apiCallName, request, "AddMemberMessageRTQResponse", eBLBaseComponentsNameSpace);
        }
        // Best offer

        public Task<TradingApiResponse> GetBestOffersAsync(string customerId,
                                                            string eBayUserId,
                                                            AuthToken authToken,
                                                            SiteCodeType eBaySiteId,
                                                            string itemID = null,
                                                            string bestOfferID = null,
                                                            int? entriesPerPage = null,
                                                            int? pageNumber = null)
        {
            // The filters and pagination are added below, depending on which arguments were given.
            GetBestOffersRequestType request = new GetBestOffersRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll }
            };
            // This alias refers to the same object as request, and every filter below is set
            // through it.
            GetBestOffersRequestType requestApi = request;

            // A non-blank bestOfferID takes precedence, and itemID is then ignored even if given.
            // With only itemID, offers of every status for that item are requested. With neither,
            // the request has no ID filter and asks only for Active offers.
            if (!string.IsNullOrWhiteSpace(bestOfferID))
            {
                requestApi.BestOfferID = bestOfferID;
            }
            else if (!string.IsNullOrWhiteSpace(itemID))
            {
                requestApi.ItemID = itemID;
                requestApi.BestOfferStatus = BestOfferStatusCodeType.All;
                requestApi.BestOfferStatusSpecified = true;
            }
            else
            {
                requestApi.BestOfferStatus = BestOfferStatusCodeType.Active;
                requestApi.BestOfferStatusSpecified = true;
            }

            // A Pagination object is created only when entriesPerPage or pageNumber is given, and
            // the second check reuses the object the first one made. When both are null, the
            // request has no Pagination and eBay's defaults apply.
            if (entriesPerPage != null)
            {
                if (requestApi.Pagination == null)
                {
                    requestApi.Pagination = new PaginationType();
                }
                requestApi.Pagination.EntriesPerPage = entriesPerPage.Value;
                requestApi.Pagination.EntriesPerPageSpecified = true;
            }
            if (pageNumber != null)
            {
                if (requestApi.Pagination == null)
                {
                    requestApi.Pagination = new PaginationType();
                }
                requestApi.Pagination.PageNumber = pageNumber.Value;
                requestApi.Pagination.PageNumberSpecified = true;
            }

            string apiCallName = $"{eBayAPICallName.GetBestOffers}";
            return this.ExecuteTradingApiRequest<GetBestOffersResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                        apiCallName, request, "GetBestOffersResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// toAccept is three-way: true accepts, false declines, and null makes a counter offer.
        /// </summary>
        public Task<TradingApiResponse> AcceptOrDeclineBestOffer(string customerId,
                                                string eBayUserId,
                                                AuthToken authToken,
                                                SiteCodeType eBaySiteId,
                                                string itemID,
                                                string bestOfferID,
                                                bool? toAccept,
                                                CurrencyCodeType? currencyID = null,  // this must be specified for counter offer, but must be null for accept offer/decline offer
                                                double? counterOfferPrice = null,
                                                int? counterOfferQuantity = null,
                                                string sellerResponse = null)
        {
            // Counter offers need both a price and a currency, and these checks run before the
            // request is built. counterOfferQuantity and sellerResponse stay optional even for a
            // counter offer.
            if (toAccept == null)
            { // counter offer
                if (counterOfferPrice == null)
                {
                    throw new ArgumentException("For counter offer, counter offer price must be specified", nameof(counterOfferPrice));
                }
                if (currencyID == null)
                {
                    throw new ArgumentException("For counter offer, currency must be specified", nameof(currencyID));
                }
            }

            // The single bestOfferID is wrapped in a one-element array, so each call responds to
            // exactly one offer.
            RespondToBestOfferRequestType request = new RespondToBestOfferRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                BestOfferID = new string[] { bestOfferID },
                ItemID = itemID
            };
            // This alias refers to the same object as request, and the action and counter-offer
            // fields below are set through it.
            RespondToBestOfferRequestType requestApi = request;

            // In the accept or decline branch, currencyID, counterOfferPrice, counterOfferQuantity
            // and sellerResponse are never read, so any values passed for them are not sent.
            if (toAccept != null)
            {
                if (toAccept.Value)
                {
                    requestApi.Action = BestOfferActionCodeType.Accept;
                }
                else
                {
                    requestApi.Action = BestOfferActionCodeType.Decline;
                }
            }
            else
            {
                // Reading .Value on currencyID and counterOfferPrice is safe here, because the
                // checks at the start already threw if either was null in the counter case.
                requestApi.Action = BestOfferActionCodeType.Counter;
                requestApi.CounterOfferPrice = new AmountType
                {
                    currencyID = currencyID.Value,
                    Value = counterOfferPrice.Value
                };
                // The quantity is sent only when given, with its Specified flag. sellerResponse is
                // copied even when it is null.
                if (counterOfferQuantity != null)
                {
                    requestApi.CounterOfferQuantity = counterOfferQuantity.Value;
                    requestApi.CounterOfferQuantitySpecified = true;
                }
                requestApi.SellerResponse = sellerResponse;
            }
            // ActionSpecified is set after both branches, so Accept, Decline and Counter are all
            // marked present.
            requestApi.ActionSpecified = true;

            string apiCallName = $"{eBayAPICallName.RespondToBestOffer}";
            return this.ExecuteTradingApiRequest<RespondToBestOfferResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                        apiCallName, request, "RespondToBestOfferResponse", eBLBaseComponentsNameSpace);
        }
        // Order

        public Task<TradingApiResponse> GetOrdersAsync(string customerId,
                                                                            string eBayUserId,
                                                                            AuthToken authToken,
                                                                            SiteCodeType eBaySiteId,
                                                                            string[] orderIDs = null,
                                                                            DateTime? createTimeFrom = null,
                                                                            DateTime? createTimeTo = null,
                                                                            bool? includeFinalValueFee = true,
                                                                            bool inRefreshMode = false,
                                                                            int pageNumber = 1)
        {
            // DetailLevel is not set here. Only the order-ID branch below sets it, so searches by
            // date go out without one.
            GetOrdersRequestType request = new GetOrdersRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage
            };

            // A non-empty orderIDs array takes precedence. All date arguments and inRefreshMode
            // are then ignored, and an empty array is treated the same as null.
            if (orderIDs != null && orderIDs.Length > 0)
            {
                request.DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll };
                // includeFinalValueFee defaults to true, and it is read only in this branch.
                // Passing null leaves the flag unset.
                if (includeFinalValueFee != null)
                {
                    request.IncludeFinalValueFee = includeFinalValueFee.Value;
                    request.IncludeFinalValueFeeSpecified = true;
                }
                request.OrderIDArray = orderIDs;
            }
            else
            {
                // inRefreshMode decides whether the two times fill the ModTime fields or the
                // CreateTime fields. In refresh mode the createTime parameters therefore filter on
                // modification time, despite their names.
                if (createTimeFrom != null)
                {
                    if (inRefreshMode)
                    {
                        request.ModTimeFrom = createTimeFrom.Value;
                        request.ModTimeFromSpecified = true;
                    }
                    else
                    {
                        request.CreateTimeFrom = createTimeFrom.Value;
                        request.CreateTimeFromSpecified = true;
                    }
                    // When both ends are given, they are used as passed and no range limit is
                    // applied.
                    if (createTimeTo != null)
                    {
                        if (inRefreshMode)
                        {
                            request.ModTimeTo = createTimeTo.Value;
                            request.ModTimeToSpecified = true;
                        }
                        else
                        {
                            request.CreateTimeTo = createTimeTo.Value;
                            request.CreateTimeToSpecified = true;
                        }
                    }
                    else
                    {
                        // With only a start date, the end is derived as start plus 90 days (30 days
                        // in refresh mode) minus 1 hour and then clamped to now. For example, a
                        // creation-time start of March 1 00:00
                        // gives May 29 23:00, or the current UTC time if that moment is still in
                        // the future.
                        var calTmpTo = createTimeFrom.Value.AddDays(inRefreshMode ? 30 : 90).AddHours(-1); // eBay API only supports up to 90-day range (30 days for modification time) and end date must be before the current time
                        if (calTmpTo > DateTime.UtcNow)
                        {
                            calTmpTo = DateTime.UtcNow;
                        }
                        if (inRefreshMode)
                        {
                            request.ModTimeTo = calTmpTo;
                            request.ModTimeToSpecified = true;
                        }
                        else
                        {
                            request.CreateTimeTo = calTmpTo;
                            request.CreateTimeToSpecified = true;
                        }
                    }
                }
                else if (createTimeTo != null)
                {
                    // With only an end time, that end is used as given, and the start is derived
                    // from it below.
                    if (inRefreshMode)
                    {
                        request.ModTimeTo = createTimeTo.Value;
                        request.ModTimeToSpecified = true;
                    }
                    else
                    {
                        request.CreateTimeTo = createTimeTo.Value;
                        request.CreateTimeToSpecified = true;
                    }

                    if (inRefreshMode)
                    {
                        // For example, an end at 12:00 on some day gives a start at 13:00 thirty
                        // days earlier, a window of 29 days 23 hours. Neither value is compared
                        // with the current time.
                        var calTmpFrom = createTimeTo.Value.AddDays(-30).AddHours(1); // modification time range is limited to 30 days and start date must be in the past
                        request.ModTimeFrom = calTmpFrom;
                        request.ModTimeFromSpecified = true;
                    }
                    else
                    {
                        // The same calculation uses 90 days here. An end at 12:00 gives a start at
                        // 13:00 ninety days earlier, a window of 89 days 23 hours.
                        var calTmpFrom = createTimeTo.Value.AddDays(-90).AddHours(1); // eBay API only supports up to 90-day range and start date must be in the past
                        request.CreateTimeFrom = calTmpFrom;
                        request.CreateTimeFromSpecified = true;
                    }
                }
                else
                {
                    // The current time is read once and both ends are derived from it, so the
                    // window length does not depend on timing between calls.
                    var calTmpTo = DateTime.UtcNow;
                    // In the creation-time case this gives a start 90 days minus 1 hour before now
                    // and an end at now, a window of 89 days 23 hours. The refresh case uses 30
                    // days.
                    var calTmpFrom = calTmpTo.AddDays(inRefreshMode ? -30 : -90).AddHours(1); // eBay API only supports up to 90-day range (30 days for modification time) and start date must be in the past
                    if (inRefreshMode)
                    {
                        request.ModTimeFrom = calTmpFrom;
                        request.ModTimeFromSpecified = true;

                        // When no dates are given in refresh mode, the end is pulled back one hour
                        // from now while the start stays 30 days minus 1 hour back. The
                        // modification window is therefore about 30 days minus 2 hours, whereas
                        // the creation-time branch ends exactly at now.
                        request.ModTimeTo = calTmpTo.AddHours(-1); // eBay API only supports up to 90-day range and start date must be in the past
                        request.ModTimeToSpecified = true;
                    }
                    else
                    {
                        request.CreateTimeTo = calTmpTo;
                        request.CreateTimeToSpecified = true;

                        request.CreateTimeFrom = calTmpFrom;
                        request.CreateTimeFromSpecified = true;
                    }
                }
            }
            // Descending order and the page number apply to every branch, including lookups by
            // order ID. EntriesPerPage is never set, so eBay's default page size applies.
            request.SortingOrder = SortOrderCodeType.Descending;
            request.SortingOrderSpecified = true;
            request.Pagination = new PaginationType
            {
                PageNumber = pageNumber,
                PageNumberSpecified = true
            };
            GetOrdersRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetOrders}";
            // The final argument is the page number as text for searches by date, and null for
            // lookups by order ID. It uses the same non-empty test as the branch above.
            return this.ExecuteTradingApiRequest<GetOrdersResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "GetOrdersResponse", eBLBaseComponentsNameSpace,
                                                                            (orderIDs != null && orderIDs.Length != 0) ? null : pageNumber.ToString());
        }

        /// <summary>
        /// Marking as paid and as shipped, and adding tracking details, all use the CompleteSale
        /// call, each with different fields set.
        /// </summary>
        public Task<TradingApiResponse> MarkOrderAsPaidAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId,
                                                        string orderId,
                                                        bool paid)
        {
            // Only the paid flag is changed. PaidSpecified is always true, so paid = false is sent
            // explicitly rather than left out.
            CompleteSaleRequestType request = new CompleteSaleRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                Paid = paid,
                PaidSpecified = true,
                OrderID = orderId
            };
            CompleteSaleRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.CompleteSale}";
            return this.ExecuteTradingApiRequest<CompleteSaleResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "CompleteSaleResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> MarkOrderAsShippedAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId,
                                                        string orderId,
                                                        DateTime shippedOn)
        {
            // Shipped is fixed to true, so this method cannot clear a shipped status. shippedOn is
            // sent as the shipment time.
            CompleteSaleRequestType request = new CompleteSaleRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                Shipment = new ShipmentType
                {
                    ShippedTime = shippedOn,
                    ShippedTimeSpecified = true
                },
                Shipped = true,
                ShippedSpecified = true,
                OrderID = orderId
            };
            CompleteSaleRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.CompleteSale}";
            return this.ExecuteTradingApiRequest<CompleteSaleResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "CompleteSaleResponse", eBLBaseComponentsNameSpace);
        }

        /// <summary>
        /// Adds shipment tracking number(s) to specified order line item.
        /// </summary>
        /// <param name="customerId">
        /// Database Id of a Customer (e.g. eBay seller) making the web request.
        /// </param>
        /// <param name="eBayUserId">
        /// eBay UserID of the seller who originated the web request. It can be a impersonated User.
        /// </param>
        /// <param name="authToken">
        /// Authentication token.
        /// </param>
        /// <param name="eBaySiteId">
        /// Forces the eBay API calll to be executed on the specified eBay Site.
        /// </param>
        /// <param name="orderLineItemID">
        /// eBay-specified string that indentifies an order line item within an order. 
        /// </param>
        /// <param name="shipmentTrackingNumbers">
        /// A list of shipment tracking numbers.
        /// </param>
        /// <param name="shippingCarriersUsed">
        /// A list of shipping carriers. This must be a list of the same length as shipmentTrackingNumbers.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown on-validation errors.
        /// </exception>
        public Task<TradingApiResponse> AddShipmentTrackingDetailsAsync(string customerId,
                                                                        string eBayUserId,
                                                                        AuthToken authToken,
                                                                        SiteCodeType eBaySiteId,
                                                                        string orderLineItemID,
                                                                        IList<string> shipmentTrackingNumbers,
                                                                        IList<string> shippingCarriersUsed)
        {
            // The checks run in order: a null or empty list of numbers, then a null or empty list
            // of carriers, then a length mismatch. For example, two tracking numbers with one
            // carrier pass the first two checks and fail the third, which names
            // shippingCarriersUsed. Null or blank entries inside the lists are not checked.
            if (shipmentTrackingNumbers == null || shipmentTrackingNumbers.Count == 0)
            {
                throw new ArgumentException("At least one Shipment tracking number must be specified", nameof(shipmentTrackingNumbers));
            }
            if (shippingCarriersUsed == null || shippingCarriersUsed.Count == 0)
            {
                throw new ArgumentException("At least one Shipping carrier must be specified", nameof(shippingCarriersUsed));
            }
            if (shipmentTrackingNumbers.Count != shippingCarriersUsed.Count)
            {
                throw new ArgumentException("Number of Shipping carriers specified must be equal to number of shipment tracking numbers", nameof(shippingCarriersUsed));
            }

            // This request targets an order line item, not an order ID. The tracking array is
            // sized to the number of tracking numbers, which the checks above made equal to the
            // number of carriers.
            CompleteSaleRequestType request = new CompleteSaleRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                OrderLineItemID = orderLineItemID,
                Shipment = new ShipmentType
                {
                    ShipmentTrackingDetails = new ShipmentTrackingDetailsType[shipmentTrackingNumbers.Count]
                }
            };
            CompleteSaleRequestType requestApi = request;

            // The two lists are paired by position. For example, numbers "A","B" with carriers
            // "X","Y" give the entries (A, X) and (B, Y), so the caller's list order decides which
            // carrier belongs to which number.
            for (int i = 0; i < shipmentTrackingNumbers.Count; i++)
            {
                requestApi.Shipment.ShipmentTrackingDetails[i] = new ShipmentTrackingDetailsType
                {
                    ShipmentTrackingNumber = shipmentTrackingNumbers[i],
                    ShippingCarrierUsed = shippingCarriersUsed[i]
                };
            }

            string apiCallName = $"{eBayAPICallName.CompleteSale}";
            return this.ExecuteTradingApiRequest<CompleteSaleResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "CompleteSaleResponse", eBLBaseComponentsNameSpace);
        }
        // Feedback

        public Task<TradingApiResponse> LeaveFeedbackForTransactionAsync(string customerId,
                                                            string eBayUserId,
                                                            AuthToken authToken,
                                                            SiteCodeType eBaySiteId,
                                                            string buyerUserId,
                                                            string itemId,
                                                            string transactionId,
                                                            string commentText,
                                                            CommentTypeCodeType commentType)
        {
            // The feedback is addressed to buyerUserId through TargetUser and tied to an item and
            // transaction. CommentType is marked present by its Specified flag.
            LeaveFeedbackRequestType request = new LeaveFeedbackRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                CommentText = commentText,
                CommentType = commentType,
                CommentTypeSpecified = true,
                ItemID = itemId,
                TransactionID = transactionId,
                TargetUser = buyerUserId
            };
            LeaveFeedbackRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.LeaveFeedback}";
            return this.ExecuteTradingApiRequest<LeaveFeedbackResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "LeaveFeedbackResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetFeedbackLeftByOthersForMeAsync(string customerId,
                                                                string eBayUserId,
                                                                AuthToken authToken,
                                                                SiteCodeType eBaySiteId,
                                                                string orderLineItemID,
                                                                int pageNbr = 1)
        {
            // FeedbackReceived selects feedback others left for this seller. This is the only
            // field that differs from GetFeedbackLeftByMeForOthersAsync.
            GetFeedbackRequestType request = new GetFeedbackRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                FeedbackType = FeedbackTypeCodeType.FeedbackReceived,
                FeedbackTypeSpecified = true
            };
            GetFeedbackRequestType requestApi = request;
            // A blank orderLineItemID sends no filter, so feedback of this type for any line item
            // is returned.
            if (!string.IsNullOrWhiteSpace(orderLineItemID))
            {
                requestApi.OrderLineItemID = orderLineItemID;
            }
            // Pages hold 200 entries, so pageNbr 2 covers entries 201 to 400.
            requestApi.Pagination = new PaginationType()
            {
                EntriesPerPage = 200,
                EntriesPerPageSpecified = true,
                PageNumber = pageNbr,
                PageNumberSpecified = true,
            };

            string apiCallName = $"{eBayAPICallName.GetFeedback}";
            // The page number is passed as text for the final argument, as in GetOrdersAsync.
            return this.ExecuteTradingApiRequest<GetFeedbackResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                    apiCallName, request, "GetFeedbackResponse", eBLBaseComponentsNameSpace,
                                                                                        pageNbr.ToString());
        }

        public Task<TradingApiResponse> GetFeedbackLeftByMeForOthersAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId,
                                                        string orderLineItemID,
                                                        int pageNbr = 1)
        {
            // FeedbackLeft selects feedback this seller gave to others. The line-item filter and
            // paging below match the received-feedback method.
            GetFeedbackRequestType request = new GetFeedbackRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new[] { DetailLevelCodeType.ReturnAll },
                FeedbackType = FeedbackTypeCodeType.FeedbackLeft,
                FeedbackTypeSpecified = true
            };
            GetFeedbackRequestType requestApi = request;
            if (!string.IsNullOrWhiteSpace(orderLineItemID))
            {
                requestApi.OrderLineItemID = orderLineItemID;
            }
            requestApi.Pagination = new PaginationType()
            {
                EntriesPerPage = 200,
                EntriesPerPageSpecified = true,
                PageNumber = pageNbr,
                PageNumberSpecified = true,
            };

            string apiCallName = $"{eBayAPICallName.GetFeedback}";
            return this.ExecuteTradingApiRequest<GetFeedbackResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                    apiCallName, request, "GetFeedbackResponse", eBLBaseComponentsNameSpace,
                                                                                        pageNbr.ToString());
        }

        // User

        public Task<TradingApiResponse> GetUserAsync(string customerId,
                                                            AuthToken authToken,
                                                            SiteCodeType eBaySiteId)
        {
            // IncludeFeatureEligibility is requested along with ReturnAll, and it is marked
            // present with its Specified flag.
            GetUserRequestType request = new GetUserRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                IncludeFeatureEligibility = true,
                IncludeFeatureEligibilitySpecified = true
            };
            GetUserRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetUser}";
            // This method has no eBayUserId parameter, so null is passed in that position.
            return this.ExecuteTradingApiRequest<GetUserResponseType>(customerId, null, authToken, eBaySiteId,
                                                                apiCallName, request, "GetUserResponse", eBLBaseComponentsNameSpace);
        }

        public Task<TradingApiResponse> GetUserPreferencesAsync(string customerId,
                                                                string eBayUserId,
                                                                AuthToken authToken,
                                                                SiteCodeType eBaySiteId)
        {
            // Every preference group is requested. Each flag that has a matching Specified
            // property also sets it to true. ShowBidderNoticePreferences,
            // ShowCombinedPaymentPreferences, ShowSellerPaymentPreferences and
            // ShowSellerProfilePreferences are set without a Specified partner.
            GetUserPreferencesRequestType request = new GetUserPreferencesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll },
                ShowBidderNoticePreferences = true,
                ShowCombinedPaymentPreferences = true,
                ShowDispatchCutoffTimePreferences = true,
                ShowDispatchCutoffTimePreferencesSpecified = true,
                ShoweBayPLUSPreference = true,
                ShoweBayPLUSPreferenceSpecified = true,
                ShowEmailShipmentTrackingNumberPreference = true,
                ShowEmailShipmentTrackingNumberPreferenceSpecified = true,
                ShowEndOfAuctionEmailPreferences = true,
                ShowEndOfAuctionEmailPreferencesSpecified = true,
                ShowGlobalShippingProgramListingPreference = true,
                ShowGlobalShippingProgramListingPreferenceSpecified = true,
                ShowGlobalShippingProgramPreference = true,
                ShowGlobalShippingProgramPreferenceSpecified = true,
                ShowOutOfStockControlPreference = true,
                ShowOutOfStockControlPreferenceSpecified = true,
                ShowOverrideGSPServiceWithIntlServicePreference = true,
                ShowOverrideGSPServiceWithIntlServicePreferenceSpecified = true,
                ShowPickupDropoffPreferences = true,
                ShowPickupDropoffPreferencesSpecified = true,
                ShowProStoresPreferences = true,
                ShowProStoresPreferencesSpecified = true,
                ShowPurchaseReminderEmailPreferences = true,
                ShowPurchaseReminderEmailPreferencesSpecified = true,
                ShowRequiredShipPhoneNumberPreference = true,
                ShowRequiredShipPhoneNumberPreferenceSpecified = true,
                ShowSellerExcludeShipToLocationPreference = true,
                ShowSellerExcludeShipToLocationPreferenceSpecified = true,
                ShowSellerFavoriteItemPreferences = true,
                ShowSellerFavoriteItemPreferencesSpecified = true,
                ShowSellerPaymentPreferences = true,
                ShowSellerProfilePreferences = true,
                ShowSellerReturnPreferences = true,
                ShowSellerReturnPreferencesSpecified = true,
                ShowUnpaidItemAssistanceExclusionList = true,
                ShowUnpaidItemAssistanceExclusionListSpecified = true,
                ShowUnpaidItemAssistancePreference = true,
                ShowUnpaidItemAssistancePreferenceSpecified = true
            };
            GetUserPreferencesRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetUserPreferences}";
            return this.ExecuteTradingApiRequest<GetUserPreferencesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                                        apiCallName, request, "GetUserPreferencesResponse", eBLBaseComponentsNameSpace);
        }
        // Store

        public Task<TradingApiResponse> GetStoreAsync(string customerId,
                                                                string eBayUserId,
                                                                AuthToken authToken,
                                                                SiteCodeType eBaySiteId)
        {
            // Only the common fields are set, so the store of the authenticated seller is
            // requested with ReturnAll.
            GetStoreRequestType request = new GetStoreRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll }
            };
            GetStoreRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetStore}";
            return this.ExecuteTradingApiRequest<GetStoreResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                            apiCallName, request, "GetStoreResponse", eBLBaseComponentsNameSpace);
        }
        // Shipping profiles (e.g. Shipping promotional discounts)

        public Task<TradingApiResponse> GetShippingDiscountProfilesAsync(string customerId,
                                                        string eBayUserId,
                                                        AuthToken authToken,
                                                        SiteCodeType eBaySiteId)
        {
            // Like GetStoreAsync, no filters are set, and only the common fields go into the
            // request.
            GetShippingDiscountProfilesRequestType request = new GetShippingDiscountProfilesRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                DetailLevel = new DetailLevelCodeType[] { DetailLevelCodeType.ReturnAll }
            };
            GetShippingDiscountProfilesRequestType requestApi = request;

            string apiCallName = $"{eBayAPICallName.GetShippingDiscountProfiles}";
            return this.ExecuteTradingApiRequest<GetShippingDiscountProfilesResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                                                                        apiCallName, request, "GetShippingDiscountProfilesResponse", eBLBaseComponentsNameSpace);
        }
    }
}
