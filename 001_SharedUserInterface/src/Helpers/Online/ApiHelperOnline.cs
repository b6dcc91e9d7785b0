/*
 * Maps each front-end operation onto one call of the static WLWebApiClient. Each call gets a route
 * under /Customer built from the arguments, plus the token string held in _token. The token is
 * fixed when the instance is built and is shared by every method that forwards it; Login and
 * CreateCustomer pass null instead, so they send no token whatever the instance holds. Most
 * methods return the client's task without awaiting it. A few shape their input first: the folder
 * helpers swap explicit ids for a query when everything is selected, the shipping and report
 * helpers turn local dates into UTC text, and GetTotalNumberOfActiveListings awaits GetCustomer
 * and replaces the response data with one field.
 */
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library;
using DordaNix.Library.Api;

namespace SharedUserInterface.Helpers.Online;

/// <summary>
/// This is the class which is used while the application is in "Online Mode".
/// </summary>
public class ApiHelperOnline : IApiHelperForFrontEnd
{
    /// <summary>
    /// Set once by the constructor and passed as the last argument of nearly every client call. A
    /// null, empty or whitespace value leaves HasToken false, but the methods still forward it as
    /// it is, with no check of their own.
    /// </summary>
    public readonly string? _token;

    /// <summary>
    /// Stores the token without checking it. Null, empty and whitespace tokens are all accepted,
    /// and the only place the difference shows is HasToken.
    /// </summary>
    public ApiHelperOnline(string? token)
    {
        _token = token;
    }

    public bool HasToken
    {
        get
        {
            // IsNullOrWhiteSpace treats null, an empty string and a string of spaces alike as no
            // token. Only a token with at least one non-space character yields true.
            return !string.IsNullOrWhiteSpace(_token);
        }
    }

    #region eBay Account

    /// <summary>
    /// Chains to the main constructor with null. An instance built this way has HasToken false and
    /// forwards null to every method that sends _token.
    /// </summary>
    public ApiHelperOnline() : this(token: null)
    { 
    }

    public Task<ApiResponse> GetListOfSites()
    {
        // The client task is returned as it is, without awaiting, so the caller decides when to
        // await it; the other pass-through methods below work the same way.
        return WLWebApiClient.GetAsync("/Customer/eBaySites", _token);
    }

    public Task<ApiResponse> GetListOfeBayAccounts()
    {
        return WLWebApiClient.GetAsync("/Customer/eBayAccounts", _token);
    }

    public Task<ApiResponse> HandleEbayOauthAccepted(string state, string code)
    {
        // Packs the two values from the OAuth callback into an OAuthAcceptedRequest. The
        // parameters arrive in the order state then code, while the initializer sets Code first,
        // so positional callers must pass state before code.
        var request = new OAuthAcceptedRequest
        {
            Code = code,
            State = state
        };

        return WLWebApiClient.CreateAsync("/Customer/eBayAccounts/OAuthAcceptedCallbackUrl", request, _token);
    }
    #endregion

    #region Views
    public Task<ApiResponse> GetListOfLayoutsForListingView()
    {
        // The enum is interpolated by name, so ViewTypeEnum.ListingView becomes the segment
        // ListingView. Unlike GetListOfLayoutsForViewType, no trailing bool segment is added.
        return WLWebApiClient.GetAsync($"/Customer/Views/{ViewTypeEnum.ListingView}", _token);
    }

    public Task<ApiResponse> GetListOfLayoutsForViewType(ViewTypeEnum viewType)
    { 
        // Appends a literal false segment after the view type; for example,
        // ViewTypeEnum.TransactionView gives /Customer/Views/TransactionView/false.
        return WLWebApiClient.GetAsync($"/Customer/Views/{viewType}/false", _token);
    }

    public Task<ApiResponse> GetLayoutDetails(ViewTypeEnum viewType, string viewName, bool isSystem)
    {
        // The bool is written with bool.ToString, so isSystem true yields the segment True. A view
        // type of ListingView, a name of Main and true give /Customer/Views/ListingView/Main/True.
        return WLWebApiClient.GetAsync($"/Customer/Views/{viewType}/{viewName}/{isSystem}", _token);
    }

    public Task<ApiResponse> GetListOfLayoutColumnsForViewType(ViewTypeEnum viewType)
    {
        // Columns comes before the view type here, the reverse of the layout routes; ListingView
        // gives /Customer/Views/Columns/ListingView.
        return WLWebApiClient.GetAsync($"/Customer/Views/Columns/{viewType}", _token);
    }

    public Task<ApiResponse> GetLayoutsForListingTemplateView()
    { 
        // Same route shape as GetListOfLayoutsForListingView, fixed to ListingTemplateView, with
        // no trailing bool segment.
        return WLWebApiClient.GetAsync($"/Customer/Views/{ViewTypeEnum.ListingTemplateView}", _token);
    }

    public Task<ApiResponse> GetLayoutsForTransactionView()
    {
        // Fixed to TransactionView; the sales folders below use the same enum value, so the sales
        // screen and this layout lookup share one view type.
        return WLWebApiClient.GetAsync($"/Customer/Views/{ViewTypeEnum.TransactionView}", _token);
    }

    #endregion

    #region Folders
    public Task<ApiResponse> GetFoldersForListingView()
    {
        // Builds the same path that GetListOfFoldersForView(ViewTypeEnum.ListingView) and
        // GetFolders(ViewTypeEnum.ListingView) build. Interpolation and an explicit ToString both
        // yield the enum name.
        return WLWebApiClient.GetAsync($"/Customer/Folders/forViewType/{ViewTypeEnum.ListingView}", _token);
    }

    public Task<ApiResponse> GetFoldersForListingTemplateView()
    {
        return WLWebApiClient.GetAsync($"/Customer/Folders/forViewType/{ViewTypeEnum.ListingTemplateView}", _token);
    }

    public Task<ApiResponse> GetFoldersForSalesView()
    {
        // The sales folders are requested with TransactionView rather than a separate sales value.
        return WLWebApiClient.GetAsync($"/Customer/Folders/forViewType/{ViewTypeEnum.TransactionView}", _token);
    }

    public Task<ApiResponse> GetListOfFoldersForView(ViewTypeEnum viewType)
    {
        // The explicit ToString produces the same text that interpolation would;
        // ShopifyProductsView gives /Customer/Folders/forViewType/ShopifyProductsView.
        return WLWebApiClient.GetAsync($"/Customer/Folders/forViewType/{viewType.ToString()}", _token);
    }

    #endregion

    #region Search
    public Task<ApiResponse> GetSearchFieldsForListingView()
    {
        // A fixed route with no view type; listings, templates, sales and Shopify products each
        // have their own SearchFields route.
        return WLWebApiClient.GetAsync("/Customer/Listings/SearchFields", _token);
    }

    public Task<ApiResponse> GetSearchFieldsForListingTemplateView()
    {
        // Template fields sit under the Listings/Template sub-route rather than a separate
        // templates route; the sort and bulk-edit helpers for templates follow the same pattern.
        return WLWebApiClient.GetAsync("/Customer/Listings/Template/SearchFields", _token);
    }

    public Task<ApiResponse> GetTransactions(ShowSalesRequest request)
    {
        // Unlike the other Sales lookups, this sends the whole ShowSalesRequest through
        // CreateAsync to /Customer/Sales. The filter travels in the request body rather than in
        // the route.
        return WLWebApiClient.CreateAsync("/Customer/Sales", request, _token);
    }

    public Task<ApiResponse> GetSearchFieldsForTransactionView()
    { 
        return WLWebApiClient.GetAsync("/Customer/Sales/SearchFields", _token);
    }

    public Task<ApiResponse> GetSearchFieldsForShopifyView()
    {
        // Shopify product search fields live under ShopifyProducts, while Shopify store operations
        // further down use the ShopifyStore route.
        return WLWebApiClient.GetAsync("/Customer/ShopifyProducts/SearchFields", _token);
    }

    #endregion

    #region Sorting
    public Task<ApiResponse> GetSortFieldsForListingView()
    {
        return WLWebApiClient.GetAsync("/Customer/Listings/SortFields", _token);
    }

    public Task<ApiResponse> GetSortFieldsForListingTemplatesView()
    { 
        // Template sort fields use the Listings/Template sub-route, matching the template
        // search-field route.
        return WLWebApiClient.GetAsync("/Customer/Listings/Template/SortFields", _token);
    }

    public Task<ApiResponse> GetSortFieldsForTransactionView()
    { 
        return WLWebApiClient.GetAsync("/Customer/Sales/SortFields", _token);
    }
    #endregion

    #region Bulk Edit
    public Task<ApiResponse> GetListOfBulkEditFieldsForListingView()
    {
        // Returns the fields offered for bulk edit; BulkChangeListings takes the edits themselves.
        return WLWebApiClient.GetAsync("/Customer/Listings/BulkEditFields", _token);
    }

    public Task<ApiResponse> BulkChangeListings(BulkChangeRequest request)
    {
        // The BulkChangeRequest goes through UpdateAsync unchanged; which listings it touches is
        // decided by its own fields, not by this method.
        return WLWebApiClient.UpdateAsync("/Customer/Listings/BulkChange", request, _token);
    }

    public Task<ApiResponse> GetListOfBulkEditFieldsForListingTemplateView()
    {
        return WLWebApiClient.GetAsync("/Customer/Listings/Template/BulkEditFields", _token);
    }

    #endregion

    #region Descriptions

    public Task<ApiResponse> GetDescriptionTemplates()
    {
        return WLWebApiClient.GetAsync("/Customer/DescriptionTemplates", _token);
    }

    #endregion

    #region Custom Fields

    public Task<ApiResponse> GetCustomFields(CustomFieldTypeEnum ForCustomFieldType)
    { 
        // The enum value becomes the last segment by name. The overload with no argument targets
        // the bare /Customer/CustomFields route instead.
        return WLWebApiClient.GetAsync($"/Customer/CustomFields/{ForCustomFieldType}", _token);
    }

    #endregion

    #region Stripe

    public Task<ApiResponse> RefreshStripeSubscriptions()
    {
        // Sends no body, passing null, through UpdateAsync; the route alone names the refresh.
        return WLWebApiClient.UpdateAsync("/Customer/StripeSubscriptions/Refresh", null, _token);
    }

    #endregion

    #region Consignors
    public Task<ApiResponse> GetConsignors()
    {
        return WLWebApiClient.GetAsync("/Customer/Consignors", _token);
    }

    #endregion

    #region Storage
    public Task<ApiResponse> GetStorageLocations()
    {
        return WLWebApiClient.GetAsync("/Customer/StorageLocations", _token);
    }

    public Task<ApiResponse> CreateStorageLocation(StorageLocationRequest request)
    {
        // Create uses the collection route, while update and delete put the id into the route.
        return WLWebApiClient.CreateAsync("/Customer/StorageLocations", request, _token);
    }

    public Task<ApiResponse> UpdateStorageLocation(long locationId, StorageLocationRequest request)
    {
        // The long id is written in decimal into the path; locationId 42 gives
        // /Customer/StorageLocations/42.
        return WLWebApiClient.UpdateAsync($"/Customer/StorageLocations/{locationId}", request, _token);
    }

    public Task<ApiResponse> DeleteStorageLocation(long locationId, StorageLocationRequest request)
    {
        // Delete also forwards the request object as a body, unlike DeleteFolder and most other
        // deletes here, which pass null.
        return WLWebApiClient.DeleteAsync($"/Customer/StorageLocations/{locationId}", request, _token);
    }
    #endregion

    #region ConsignorPolicies
    public Task<ApiResponse> GetConsignorPolicies()
    {
        return WLWebApiClient.GetAsync("/Customer/ConsignorPolicies", _token);
    }

    #endregion
    #region eBayStoreCategories

    public Task<ApiResponse> GetStoreCategories(string eBayUserId)
    {
        // eBayUserId is appended as a query value, so seller1 gives
        // /Customer/eBayStoreCategories?eBayUserId=seller1. A null id concatenates as an empty
        // string, leaving eBayUserId= with no value.
        return WLWebApiClient.GetAsync("/Customer/eBayStoreCategories?eBayUserId=" + eBayUserId, _token);
    }

    public Task<ApiResponse> RefreshStoreCategories(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // The runtime environment enum is written by name into the route, and no body is sent.
        return WLWebApiClient.UpdateAsync($"/Customer/eBayStoreCategories/Refresh/{runTimeEnvironment}", null, _token);
    }

    #endregion

    #region eBayCategories

    public Task<ApiResponse> GetDurations(string siteId, string categoryId)
    {
        // siteId and categoryId become two path segments in that order; 3 and 99 give
        // /Customer/eBayCategories/durations/3/99.
        return WLWebApiClient.GetAsync("/Customer/eBayCategories/durations/" + siteId + "/" + categoryId, _token);
    }

    #endregion

    #region Folder
    public Task<ApiResponse> AddListingsToFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        // Builds the request field by field; AddTemplatesToFolder fills the same type and differs
        // only in IsTemplate.
        AddListingsToFolderRequest req = new AddListingsToFolderRequest();

        req.FolderId = folderId;
        // false marks these as listings. AddTemplatesToFolder sends true to the same route.
        req.IsTemplate = false;
        // When allSelected is true, the id list is dropped and sent as null, and
        // ProcessAllEligible plus Query carry the selection instead. Otherwise objIds is sent, and
        // Query still travels along unchanged.
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/AddToFolder", req, _token);
    }

    public Task<ApiResponse> RemoveListingsFromFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        RemoveListingsFromFolderRequest req = new RemoveListingsFromFolderRequest();

        req.FolderId = folderId;
        req.IsTemplate = false;
        // Same null-when-all-selected rule as AddListingsToFolder, so ids and ProcessAllEligible
        // are never both filled.
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/RemoveFromFolder", req, _token);
    }

    public Task<ApiResponse> AddTemplatesToFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        AddListingsToFolderRequest req = new AddListingsToFolderRequest();

        req.FolderId = folderId;
        // true is the only difference from AddListingsToFolder; both reach
        // /Customer/Listings/AddToFolder.
        req.IsTemplate = true;
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/AddToFolder", req, _token);
    }

    public Task<ApiResponse> RemoveTemplatesFromFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        RemoveListingsFromFolderRequest req = new RemoveListingsFromFolderRequest();

        req.FolderId = folderId;
        // true is the only difference from RemoveListingsFromFolder; both reach
        // /Customer/Listings/RemoveFromFolder.
        req.IsTemplate = true;
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/RemoveFromFolder", req, _token);
    }


    public Task<ApiResponse> AddTransactionsToFolderAsync(List<string> objIds, long folderId, bool allSelected, string query)
    {
        AddTransactionsToFolderRequest request = new AddTransactionsToFolderRequest();

        request.FolderId = folderId;
        // Transactions are identified by string order line item ids, and the flag is named
        // AllSelected rather than ProcessAllEligible. As with listings, the id list becomes null
        // when everything is selected.
        request.OrderLineItemIds = allSelected ? null : objIds;
        request.AllSelected = allSelected;
        request.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/AddToFolder", request, _token);
    }

    public Task<ApiResponse> RemoveTransactionsFromFolder(List<string> objIds, long folderId, bool allSelected, string query)
    {
        RemoveTransactionsFromFolderRequest request = new RemoveTransactionsFromFolderRequest();

        request.FolderId = folderId;
        // Mirrors AddTransactionsToFolderAsync with the remove request type and route.
        request.OrderLineItemIds = allSelected ? null : objIds;
        request.AllSelected = allSelected;
        request.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/RemoveFromFolder", request, _token);
    }


    #endregion

    #region eBayCategories

    public Task<ApiResponse> GetCategoriesForSite(string siteId)
    { 
        // The site id is appended directly; 3 gives /Customer/eBayCategories/3.
        return WLWebApiClient.GetAsync("/Customer/eBayCategories/" + siteId, _token);
    }

    public Task<ApiResponse> GetCategoryDetails(string siteId, string categoryId)
    { 
        // QueryTypeEnum.Details is inserted by name ahead of site and category.
        // GetCategoryChildren uses the same shape with Children.
        return WLWebApiClient.GetAsync($"/Customer/eBayCategories/{QueryTypeEnum.Details}/{siteId}/{categoryId}", _token);
    }

    public Task<ApiResponse> GetCategoryChildren(string siteId, string categoryId)
    { 
        return WLWebApiClient.GetAsync($"/Customer/eBayCategories/{QueryTypeEnum.Children}/{siteId}/{categoryId}", _token);
    }

    public Task<ApiResponse> GetItemSpecifics(string siteId, string categoryId, bool forceRefreshFromeBay = false)
    { 
        // forceRefreshFromeBay defaults to false, so calls that omit it end with /False; passing
        // true ends the route with /True.
        return WLWebApiClient.GetAsync($"/Customer/eBayCategories/itemSpecifics/{siteId}/{categoryId}/{forceRefreshFromeBay}", _token);
    }

    public Task<ApiResponse> GetCompatibilitySearchNames(string siteId, string compatibleVehicleType)
    {
        // Site and vehicle type are joined as two raw path segments in that order.
        return WLWebApiClient.GetAsync("/Customer/eBayCategories/compatibilitySearchNames/" + siteId + "/" + compatibleVehicleType, _token);
    }

    public Task<ApiResponse> RefreshCategories(string site)
    {
        // The site goes into the route and no body is sent; RefresheBayDetails and RefreshThemes
        // follow the same pattern.
        return WLWebApiClient.UpdateAsync("/Customer/eBayCategories/Refresh/" + site, null, _token);
    }

    #endregion

    #region eBayCompatibilities

    public Task<ApiResponse> GetCompatibilitySearchValues(eBayCompatibilitySearchValueRequest request)
    {
        // The criteria go as a body through CreateAsync rather than into the route;
        // GetCompatibilities does the same with its own request type.
        return WLWebApiClient.CreateAsync("/Customer/eBayCompatibilitySearchValues", request, _token);
    }

    public Task<ApiResponse> GetCompatibilities(eBayCompatibilityRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/eBayCompatibilities", request, _token);
    }

    public Task<ApiResponse> RefreshCompatibilities(string site)
    {
        // Unlike the refresh helpers that use UpdateAsync, this one goes through CreateAsync,
        // still with a null body.
        return WLWebApiClient.CreateAsync("/Customer/eBayCompatibilities/Refresh/" + site, null, _token);
    }
    #endregion

    #region CompatibilitySet

    public Task<ApiResponse> GetAllCompatibilitySets()
    {
        return WLWebApiClient.GetAsync("/Customer/CompatibilitySets", _token);
    }

    public Task<ApiResponse> CreateCompatibilitySet(CompatibilitySetRequest request)
    {
        // GetAllCompatibilitySets reads the same collection route that this create call writes to.
        return WLWebApiClient.CreateAsync("/Customer/CompatibilitySets", request, _token);
    }

    #endregion

    #region Preferences

    public Task<ApiResponse> GetPreferences()
    { 
        return WLWebApiClient.GetAsync("/Customer/Preferences", _token);
    }

    public Task<ApiResponse> UpdatePreferences(PreferencesRequest request)
    {
        // The whole PreferencesRequest goes through UpdateAsync to the same route GetPreferences
        // reads from.
        return WLWebApiClient.UpdateAsync("/Customer/Preferences", request, _token);
    }

    #endregion

    #region Sales

    public Task<ApiResponse> MarkOrderAsPaid(RunTimeEnvironmentEnum runTimeEnvironment, string orderId, decimal amountPaid, string paymentMethod)
    {
        // Copies the four arguments into a MarkOrderAsPaidRequest. The amount stays a decimal, so
        // it keeps its exact value in the request object.
        MarkOrderAsPaidRequest request = new MarkOrderAsPaidRequest();

        request.RunTimeEnvironment = runTimeEnvironment;
        request.OrderId = orderId;
        request.AmountPaid = amountPaid;
        request.PaymentMethod = paymentMethod;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/MarkAsPaid", request, _token);
    }

    public Task<ApiResponse> MarkOrderAsShipped(RunTimeEnvironmentEnum runTimeEnvironment, String orderId, DateTime shippedOn)
    {
        // SpecifyKind only relabels the value as local time without shifting the clock reading. A
        // value whose Kind was Utc or Unspecified is therefore read as local clock time from here
        // on.
        shippedOn = DateTime.SpecifyKind(shippedOn, DateTimeKind.Local);
        // Converts local clock time to UTC with the machine's time zone. For example, 10:00 local
        // in a zone five hours behind UTC becomes 15:00 UTC, and that UTC value is what
        // DateShipped carries.
        shippedOn = shippedOn.ToUniversalTime();

        MarkOrderAsShippedRequest request = new MarkOrderAsShippedRequest();

        request.RunTimeEnvironment = runTimeEnvironment;
        request.OrderId = orderId;
        request.DateShipped = shippedOn;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/MarkAsShipped", request, _token);
    }

    public Task<ApiResponse> RefreshOrders(RunTimeEnvironmentEnum runTimeEnvironment, List<string> orderIds, bool allSelected, string query)
    {
        RefreshSalesRequest request = new RefreshSalesRequest();

        // Unlike the folder helpers, orderIds is sent as given even when allSelected is true,
        // alongside ProcessAllEligible and Query.
        request.OrderIds = orderIds;
        request.RunTimeEnvironment = runTimeEnvironment;
        request.ProcessAllEligible = allSelected;
        request.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/Refresh", request, _token);
    }

    public Task<ApiResponse> ArchiveOrders(List<string> orderIds, bool allSelected, string query, bool toArchive)
    {
        ArchiveOrdersRequest request = new ArchiveOrdersRequest();

        request.OrderIds = orderIds;
        request.ProcessAllEligible = allSelected;
        request.Query = query;
        // toArchive sets IsArchived, so the same call serves both directions and the flag carries
        // the choice.
        request.IsArchived = toArchive;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/ArchiveOrders", request, _token);
    }

    public Task<ApiResponse> UpdateTrackingInfo(string orderLineItemId, TrackingInfoRequest trackingInfoRequest)
    {
        // The line item id travels in the query string while the tracking details go in the body;
        // id 77 gives /Customer/Sales/UpdateTrackingInfo?orderLineItemId=77.
        string qryString = "?orderLineItemId=" + orderLineItemId;

        return WLWebApiClient.UpdateAsync("/Customer/Sales/UpdateTrackingInfo" + qryString, trackingInfoRequest, _token);
    }

    #endregion

    #region Listings

    public Task<ApiResponse> GetListingByListingId(long listingId, bool foredit = false)
    {
        // foredit defaults to false and is written as True or False; listingId 5 fetched for
        // editing gives /Customer/listings/5/True.
        return WLWebApiClient.GetAsync($"/Customer/listings/{listingId}/{foredit}", _token);
    }

    public Task<ApiResponse> GetListingByeBayItemId(string eBayItemId)
    {
        // The eBay item id is a query value, so this lookup returns by eBay id rather than by the
        // internal long id that GetListingByListingId uses.
        return WLWebApiClient.GetAsync("/Customer/listings?eBayItemId=" + eBayItemId, _token);
    }

    public Task<ApiResponse> GetListingTemplateByListingTemplateId(long listingTemplateId, bool foredit = false)
    {
        // Same shape as GetListingByListingId under the Listings/Template sub-route, with the same
        // True or False edit segment.
        return WLWebApiClient.GetAsync($"/Customer/Listings/Template/{listingTemplateId}/{foredit}", _token);
    }

    #endregion

    #region eBayDetails/eBaySites

    public Task<ApiResponse> RefresheBayDetails(string site)
    {
        // The site goes into the route with a null body.
        return WLWebApiClient.UpdateAsync("/Customer/eBayDetails/Refresh/" + site, null, _token);
    }

    #endregion

    #region packageTypes

    public Task<ApiResponse> GetAllPackageTypes()
    {
        // Uses the three-argument GetAsync overload with null in the middle position; the
        // shipping-service and location lookups below do the same.
        return WLWebApiClient.GetAsync("/Customer/eBayDetails/packageTypes", null, _token);
    }
    #endregion

    #region ShippingServices

    public Task<ApiResponse> GetAllDomesticShippingServicesForSite(string site)
    {
        // The trailing segment is the only difference from GetAllIntlShippingServicesForSite: true
        // here, false there. Site 3 gives /Customer/ShippingServices/3/true.
        return WLWebApiClient.GetAsync("/Customer/ShippingServices/" + site + "/true", null, _token);
    }

    public Task<ApiResponse> GetAllIntlShippingServicesForSite(string site)
    {
        return WLWebApiClient.GetAsync("/Customer/ShippingServices/" + site + "/false", null, _token);
    }

    public Task<ApiResponse> GetAllShipToLocations(string site)
    {
        // Reads ship-to locations for one site; GetAllLocationsToExclude uses the sibling
        // excludeShipToLocations route.
        return WLWebApiClient.GetAsync("/Customer/eBayDetails/shipToLocations/" + site, null, _token);
    }

    #endregion

    #region Products
    public Task<ApiResponse> FindProducts(FindProductsRequest request)
    {
        // The product search sends FindProductsRequest as a body through CreateAsync.
        return WLWebApiClient.CreateAsync("/Customer/Products", request, _token);
    }

    public Task<ApiResponse> GetAllLocationsToExclude(string site)
    {
        return WLWebApiClient.GetAsync("/Customer/eBayDetails/excludeShipToLocations/" + site, null, _token);
    }
    #endregion

    #region Folders

    public Task<ApiResponse> CreateFolder(AddFolderRequest request)
    {
        // Create takes the whole AddFolderRequest; update and delete name the folder by id in the
        // route.
        return WLWebApiClient.CreateAsync("/Customer/Folders", request, _token);
    }

    public Task<ApiResponse> UpdateFolder(long folderId, EditFolderRequest request)
    {
        return WLWebApiClient.UpdateAsync($"/Customer/Folders/{folderId}", request, _token);
    }

    public Task<ApiResponse> DeleteFolder(long folderId)
    {
        // Delete sends a null body, so the id in the route is the only input.
        return WLWebApiClient.DeleteAsync($"/Customer/Folders/{folderId}", null, _token);
    }

    #endregion

    #region Barcodes
    public Task<ApiResponse> GenerateBarCodes(GenerateBarCodesRequest request)
    { 
        // Barcode generation goes through UpdateAsync under the Listings route, with the request
        // as body.
        return WLWebApiClient.UpdateAsync("/Customer/Listings/BarCodes", request, _token);
    }
    #endregion

    #region Excel
    public Task<ApiResponse> ExportToExcel(ExportListingsRequest request)
    {
        // The listing export goes through UpdateAsync; ExportTransactions does the same under
        // Sales.
        return WLWebApiClient.UpdateAsync("/Customer/Listings/ExportToExcel", request, _token);
    }
    #endregion

    #region StripeSubscription

    public Task<ApiResponse> CreateStripeSubscription(SubscriptionRequest request)
    {
        // CreateStripeSubscription and CancelSubscription share the /Customer/Subscription route
        // and differ in the client method and the request type.
        return WLWebApiClient.CreateAsync("/Customer/Subscription", request, _token);
    }

    public Task<ApiResponse> EndTrial(EndTrialRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Subscription/EndTrial", request, _token);
    }

    #endregion

    #region Layouts
    public Task<ApiResponse> SaveLayout(ViewRequest request, bool createNew)
    { 
        // createNew picks the call. true creates through the collection route, while false updates
        // the layout named by request.ViewType and request.ViewName, so those two fields set the
        // target of the update.
        if (createNew == true)
        {
            return WLWebApiClient.CreateAsync("/Customer/Views", request, _token);
        }

        return WLWebApiClient.UpdateAsync($"/Customer/Views/{request.ViewType}/{request.ViewName}", request, _token);
    }

    public Task<ApiResponse> DeleteLayout(string viewType, string viewName)
    {
        // Takes the view type as a string, unlike the enum used by the read methods, and joins
        // both values straight into the path.
        return WLWebApiClient.DeleteAsync("/Customer/Views/" + viewType + "/" + viewName, null, _token);
    }
    #endregion

    #region Subscription
    public Task<ApiResponse> CancelSubscription(SubscriptionCancellationRequest request)
    {
        // Uses UpdateAsync on the route that CreateStripeSubscription creates through.
        return WLWebApiClient.UpdateAsync("/Customer/Subscription", request, _token);
    }

    #endregion

    #region PaymentsReceived
    public Task<ApiResponse> GetAllPaymentsMadeByCustomer()
    {
        // Uses the three-argument GetAsync overload with null in the middle.
        return WLWebApiClient.GetAsync("/Customer/PaymentsReceived", null, _token);
    }
    #endregion

    #region BestOffer
    public Task<ApiResponse> RespondToBestOffer(BestOfferResponseRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Listings/RespondToBestOffer", request, _token);
    }

    #endregion

    #region Subscriptions
    public Task<ApiResponse> GetAllPayPalSubscriptions()
    {
        // PayPal and Stripe subscriptions are read from separate routes.
        return WLWebApiClient.GetAsync("/Customer/PayPalSubscriptions", _token);
    }

    public Task<ApiResponse> GetAllStripeSubscriptions()
    {
        return WLWebApiClient.GetAsync("/Customer/StripeSubscriptions", _token);
    }

    #endregion

    #region Customer
    public Task<ApiResponse> GetCustomer()
    {
        // Returns the full customer record; GetTotalNumberOfActiveListings builds on this call.
        return WLWebApiClient.GetAsync("/Customer", _token);
    }

    /// <summary>
    /// The count comes from the customer details, which the server refreshes from the database.
    /// </summary>
    public async Task<ApiResponse> GetTotalNumberOfActiveListings()
    {
        // ConfigureAwait(false) lets the continuation run without returning to the caller's
        // synchronisation context; the code after the await only changes the response object.
        var response = await GetCustomer().ConfigureAwait(false);
        // A failed response comes back untouched, so Data keeps whatever GetCustomer produced;
        // only a successful response is rewritten.
        if (response.IsSuccessful)
        {
            // Converts the response into a CustomerResponse and swaps Data for its
            // NumActiveListings value, so callers get the count rather than the customer object.
            // The conversion must yield an object, because reading NumActiveListings from null
            // throws.
            response.Data = JTokenToDotNetObject.Convert<CustomerResponse>(response)!.NumActiveListings;
        }
        return response;
    }

    public Task<ApiResponse> GetVersionInfo()
    {
        // A plain read with the stored token.
        return WLWebApiClient.GetAsync("/Customer/Desktop/LatestVersionInfo", _token);
    }

    public Task<ApiResponse> CreateCustomer(RegisterRequest request)
    {
        // Passes null instead of _token, so registration sends no token whatever the instance
        // holds; Login does the same.
        return WLWebApiClient.CreateAsync("/Customer", request, null);
    }

    public Task<ApiResponse> UpdateCustomer(UpdateCustomerRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer", request, _token);
    }

    public Task<ApiResponse> ResetPasswordOTP(ResetPasswordOTPRequest request)
    {
        // The one-time-code step goes through UpdateAsync, while ResetPassword below uses
        // CreateAsync; both forward _token.
        return WLWebApiClient.UpdateAsync("/Customer/ResetPasswordOTP", request, _token);
    }

    public Task<ApiResponse> ResetPassword(ResetPasswordRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/ResetPassword", request, _token);
    }
    #endregion

    #region Consignors

    public Task<ApiResponse> SaveConsignor(ConsignorRequest request, long consignorId)
    {
        // A consignorId of 0 means a new consignor and goes to the collection route through
        // CreateAsync. Any other id, negative included, updates /Customer/Consignors/{id}.
        if (consignorId == 0)
        {
            return WLWebApiClient.CreateAsync("/Customer/Consignors", request, _token);
        }

        return WLWebApiClient.UpdateAsync($"/Customer/Consignors/{consignorId}", request, _token);
    }

    public Task<ApiResponse> DeleteConsignor(long consignorId)
    {
        // Deletes by id in the route, with no body.
        return WLWebApiClient.DeleteAsync($"/Customer/Consignors/{consignorId}", null, _token);
    }

    public Task<ApiResponse> SaveConsignorPolicy(ConsignorPolicyRequest request, long consignorPolicyId)
    {
        // Same zero-means-new rule as SaveConsignor: 0 creates, and an id of 12 updates
        // /Customer/ConsignorPolicies/12.
        if(consignorPolicyId == 0)
        {
            return WLWebApiClient.CreateAsync("/Customer/ConsignorPolicies", request, _token);
        }

        return WLWebApiClient.UpdateAsync($"/Customer/ConsignorPolicies/{consignorPolicyId}", request, _token);
    }

    public Task<ApiResponse> DeleteConsignorPolicy(long consignorPolicyId)
    {
        return WLWebApiClient.DeleteAsync($"/Customer/ConsignorPolicies/{consignorPolicyId}", null, _token);
    }
    #endregion

    #region DomesticHandlingTimes

    public Task<ApiResponse> GetDomesticHandlingTimes(string siteId)
    {
        // The site id is appended as the last segment.
        return WLWebApiClient.GetAsync("/Customer/eBayDetails/domesticHandlingTimes/" + siteId, _token);
    }

    #endregion

    #region ShippingDiscountProfile

    public Task<ApiResponse> GetShippingDiscountProfiles(string eBayUserId, string siteId, bool includeCounts)
    { 
        // Three segments in the order eBayUserId, siteId, includeCounts; seller1, 3 and true give
        // /Customer/eBayShippingDiscountProfiles/seller1/3/True.
        return WLWebApiClient.GetAsync($"/Customer/eBayShippingDiscountProfiles/{eBayUserId}/{siteId}/{includeCounts}", _token);
    }

    #endregion

    #region Listing

    public Task<ApiResponse> TweetListings(TweetListingsRequest request)
    {
        // The request goes through UpdateAsync unchanged.
        return WLWebApiClient.UpdateAsync("/Customer/Listings/Tweet", request, _token);
    }
    #endregion

    #region SalePromotions

    public Task<ApiResponse> GetSalePromotions()
    {
        return WLWebApiClient.GetAsync("/Customer/SalePromotions", _token);
    }

    public Task<ApiResponse> SaveSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, SalePromotionRequest req)
    {
        // The choice rests on req.PromotionalSaleId: 0 creates and anything else updates. Both
        // calls use the same route with the runtime environment, so only the client method
        // differs.
        if (req.PromotionalSaleId == 0)
        {
            return WLWebApiClient.CreateAsync($"/Customer/SalePromotions/{runTimeEnvironment}", req, _token);
        }

        return WLWebApiClient.UpdateAsync($"/Customer/SalePromotions/{runTimeEnvironment}", req, _token);
    }

    public Task<ApiResponse> DeleteSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, string eBayUserId, long promotionalSaleId)
    {
        // The route order is eBayUserId, promotionalSaleId, then environment, which differs from
        // the parameter order.
        return WLWebApiClient.DeleteAsync($"/Customer/SalePromotions/{eBayUserId}/{promotionalSaleId}/{runTimeEnvironment}", null, _token);
    }

    #endregion

    #region DescriptionTemplates

    public Task<ApiResponse> GetDescriptionTemplate(long id)
    {
        // Reads one template by its long id; the collection read is GetDescriptionTemplates.
        return WLWebApiClient.GetAsync($"/Customer/DescriptionTemplates/{id}", _token);
    }
    #endregion

    #region InvoiceTemplates

    public Task<ApiResponse> GetInvoiceTemplates()
    { 
        return WLWebApiClient.GetAsync("/Customer/InvoiceTemplates", _token);
    }
    
    public Task<ApiResponse> GetInvoiceTemplate(long templateId)
    { 
        // Read, update and delete address one template by id in the route; create uses the
        // collection route.
        return WLWebApiClient.GetAsync($"/Customer/InvoiceTemplates/{templateId}", _token);
    }

    public Task<ApiResponse> CreateInvoiceTemplate(InvoiceTemplateRequest request)
    { 
        return WLWebApiClient.CreateAsync("/Customer/InvoiceTemplates", request, _token);
    }
    
    public Task<ApiResponse> UpdateInvoiceTemplate(long templateId, InvoiceTemplateRequest request)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/InvoiceTemplates/{templateId}", request, _token);
    }

    public Task<ApiResponse> DeleteInvoiceTemplate(long templateId)
    { 
        return WLWebApiClient.DeleteAsync($"/Customer/InvoiceTemplates/{templateId}", null, _token);
    }
    #endregion

    #region Listings

    /// <summary>
    /// Get the preview of the listing html (or template html) that would be generated for the id passed in
    /// </summary>
    /// <param name="id">id of the listing or template</param>
    /// <param name="isTemplate">true if the id is a listing template, false if it is a listing</param>
    /// <returns></returns>
    public Task<ApiResponse> GetListingDescriptionPreview(long id, bool isTemplate)
    { 
        // isTemplate is written as True or False; id 8 read as a template gives
        // /Customer/Listings/Preview/8/True.
        return WLWebApiClient.GetAsync($"/Customer/Listings/Preview/{id}/{isTemplate}", _token);
    }
    #endregion

    #region Feedback

    public Task<ApiResponse> LeaveFeedback(LeaveFeedbackRequest req)
    {
        // Feedback goes through UpdateAsync under the Sales route.
        return WLWebApiClient.UpdateAsync("/Customer/Sales/LeaveFeedback", req, _token);
    }
    #endregion

    #region Shopify

    public Task<ApiResponse> GetShopifyStores()
    {
        return WLWebApiClient.GetAsync("/Customer/ShopifyStore", _token);
    }

    public Task<ApiResponse> GetShopifyOAuthUrl(LinkShopifyStoreRequest request)
    { 
        // The OAuth URL is requested through UpdateAsync, with the store details as the body.
        return WLWebApiClient.UpdateAsync("/Customer/ShopifyStore/OAuthUrl", request, _token);
    }

    public Task<ApiResponse> DeLinkShopifyStore(string shopifyStoreName)
    { 
        // The store name is joined into the route and no body is sent.
        return WLWebApiClient.DeleteAsync("/Customer/ShopifyStore/" + shopifyStoreName, null, _token);
    }

    public Task<ApiResponse> GetShopifyStoreAccessToken(GetShopifyStoreAccessTokenRequest request)
    { 
        // The code-for-token step goes through CreateAsync, with the request as the body.
        return WLWebApiClient.CreateAsync("/Customer/ShopifyStore/AccessToken", request, _token);
    }

    public Task<ApiResponse> ShowShopifyProducts(ShowShopifyProductsRequest request)
    { 
        // Products are listed by sending the filter as a body, as GetListings does for listings.
        return WLWebApiClient.CreateAsync("/Customer/ShopifyStore/Products", request, _token);
    }

    public Task<ApiResponse> ImportShopifyProducts()
    {
        // Takes no input and sends a null body.
        return WLWebApiClient.UpdateAsync("/Customer/ShopifyStore/Products/Import", null, _token);
    }
    #endregion

    #region Excel

    public Task<ApiResponse> ExportTransactions(ExportTransactionsRequest request)
    { 
        // The transaction export goes through UpdateAsync with the request as the body, while the
        // two report exports below send GET-style queries.
        return WLWebApiClient.UpdateAsync("/Customer/Sales/ExportToExcel", request, _token);
    }

    public Task<ApiResponse> ExportSalesReport(SalesReportRequest request)
    {
        // Both values start as the current local time and are overwritten below; when no date is
        // supplied only their year, month and, for end, day are used.
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;

        if (request.EndDate == null)
        {
            // With no end date the range stops at the start of tomorrow, so all of today is
            // included; run at 15:30 on the 14th, this gives midnight of the 15th.
            end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0).AddDays(1);
        }
        else
        {
            DateTime endDate = request.EndDate.Value;
            // The time part of EndDate is dropped and one day added, which makes the end
            // exclusive: an EndDate of the 14th at 18:00 becomes midnight of the 15th.
            end = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0).AddDays(1);
        }

        if (request.StartDate == null)
        {
            // With no start date the range begins at midnight on the first of the current month.
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
        }
        else
        {
            DateTime startDate = request.StartDate.Value;
            // Only the date part of StartDate is kept, so any time of day is cut back to midnight.
            start = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
        }

        // Marking the values Local tells ToUniversalTime to convert from the machine's zone;
        // Unspecified would also be read as local, so the result is the same either way.
        start = DateTime.SpecifyKind(start, DateTimeKind.Local);
        end = DateTime.SpecifyKind(end, DateTimeKind.Local);

        // The UTC values are cut to yyyy-MM-dd, so in a zone ahead of UTC, local midnight falls on
        // the previous UTC day. Midnight on the 5th at UTC+2 is 22:00 on the 4th in UTC and is
        // sent as the 4th.
        string salesReportQuery = $"startDate={start.ToUniversalTime():yyyy-MM-dd}&endDate={end.ToUniversalTime():yyyy-MM-dd}";

        // Any non-null account is appended, an empty one included, whereas GetSalesReportQuery
        // skips blank accounts.
        if (request.SelectedAccount != null)
        {
            salesReportQuery += "&eBayUserId=" + request.SelectedAccount;
        }
        if (request.SelectedConsignorId != null)
        {
            salesReportQuery += $"&consignorId={request.SelectedConsignorId}";
        }
        // OnlyPaidConsignors is interpolated directly, so true is sent as True and false as False,
        // while null leaves the parameter out.
        if (request.OnlyPaidConsignors != null)
        {
            salesReportQuery += $"&onlyPaidConsignors={request.OnlyPaidConsignors}";
        }

        // The assembled query goes through GetAsync, and nothing is sent in a body.
        return WLWebApiClient.GetAsync("/Customer/SalesReport/ExportToExcel?" + salesReportQuery, _token);
    }

    public Task<ApiResponse> ExportConsignorReport(SalesReportRequest request)
    { 
        // Builds its date range and filters exactly as ExportSalesReport does; only the route
        // differs, /Customer/ConsignorReport/ExportToExcel.
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;

        if (request.EndDate == null)
        {
            end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0).AddDays(1);
        }
        else
        {
            DateTime endDate = request.EndDate.Value;
            end = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0).AddDays(1);
        }

        if (request.StartDate == null)
        {
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
        }
        else
        {
            DateTime startDate = request.StartDate.Value;
            start = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
        }

        start = DateTime.SpecifyKind(start, DateTimeKind.Local);
        end = DateTime.SpecifyKind(end, DateTimeKind.Local);

        string consignorReportQuery = $"startDate={start.ToUniversalTime():yyyy-MM-dd}&endDate={end.ToUniversalTime():yyyy-MM-dd}";

        if (request.SelectedAccount != null)
        {
            consignorReportQuery += "&eBayUserId=" + request.SelectedAccount;
        }
        if (request.SelectedConsignorId != null)
        {
            consignorReportQuery += $"&consignorId={request.SelectedConsignorId}";
        }
        if (request.OnlyPaidConsignors != null)
        {
            consignorReportQuery += $"&onlyPaidConsignors={request.OnlyPaidConsignors}";
        }

        return WLWebApiClient.GetAsync("/Customer/ConsignorReport/ExportToExcel?" + consignorReportQuery, _token);
    }
    #endregion

    #region Fees
    public Task<ApiResponse> GetAllFeesForItem(string eBayItemId)
    { 
        // The item id is a query value on the SalesReport route.
        return WLWebApiClient.GetAsync("/Customer/SalesReport/GetFees?eBayItemId=" + eBayItemId, _token);
    }
    #endregion

    #region Transactions
    public Task<ApiResponse> GetAllTransactionsForItem(string eBayItemId)
    {
        // The single id is sent as the eBayItemIdsAsCSV query value.
        return WLWebApiClient.GetAsync("/Customer/Sales?eBayItemIdsAsCSV=" + eBayItemId, _token);
    }

    public Task<ApiResponse> GetAllTransactionsForOrder(string orderId)
    {
        // The order id is appended as a path segment, whereas the item lookup above uses a query
        // value.
        return WLWebApiClient.GetAsync("/Customer/Sales/" +  orderId, _token);
    }
    #endregion

    #region Folder
    public Task<ApiResponse> GetListOfFoldersForShopifyView()
    {
        // Same folder route with ShopifyProductsView as the view type.
        return WLWebApiClient.GetAsync($"/Customer/Folders/forViewType/{ViewTypeEnum.ShopifyProductsView}", _token);
    }
    #endregion

    #region ShopifyProduct

    public Task<ApiResponse> GetListOfSortFieldsForShopifyView()
    { 
        // Shopify sort fields sit under ShopifyProducts, beside its search fields.
        return WLWebApiClient.GetAsync("/Customer/ShopifyProducts/SortFields", _token);
    }
    #endregion

    #region View
    public Task<ApiResponse> GetListOfLayoutsForShopifyView()
    {
        // Same layout route shape as the other fixed-view helpers, with no trailing bool.
        return WLWebApiClient.GetAsync($"/Customer/Views/{ViewTypeEnum.ShopifyProductsView}", _token);
    }
    #endregion

    #region eBayItemAttributes

    public Task<ApiResponse> GetMemberMessagesForItem(string eBayItemId)
    { 
        // The eBay item id is appended as the last segment.
        return WLWebApiClient.GetAsync("/Customer/MemberMessages/" + eBayItemId, _token);
    }

    public Task<ApiResponse> RespondToMemberMessageForItem(ResponseToMemberMessageRequest request)
    { 
        // request.Message.MessageId supplies the route segment, so Message must be non-null before
        // this call for the route to be built. The full request is also sent as the body.
        return WLWebApiClient.UpdateAsync("/Customer/MemberMessages/" + request.Message.MessageId, request, _token);
    }
    #endregion

    #region Policies

    #region PaymentPolicy

    public Task<ApiResponse> GetPaymentPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    { 
        // The trailing segment is includeCounts, written as True or False, while GetPaymentPolicy
        // puts a policy id in that position; the two routes differ only in that value.
        return WLWebApiClient.GetAsync($"/Customer/PaymentPolicies/{eBayUserId}/{eBaySiteId}/{includeCounts}", _token);
    }

    public Task<ApiResponse> GetPaymentPolicy(string eBayUserId, string eBaySiteId, string policyId)
    { 
        return WLWebApiClient.GetAsync($"/Customer/PaymentPolicies/{eBayUserId}/{eBaySiteId}/{policyId}", _token);
    }

    public Task<ApiResponse> CreatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy)
    { 
        // Create and update differ only in the client method. Both take the environment in the
        // route and the policy object as the body.
        return WLWebApiClient.CreateAsync($"/Customer/PaymentPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> UpdatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/PaymentPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> DeletePaymentPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    { 
        // Delete identifies the policy entirely by route, with user, site, policy id and
        // environment in that order, and no body.
        return WLWebApiClient.DeleteAsync($"/Customer/PaymentPolicies/{eBayUserId}/{eBaySiteId}/{policyId}/{runTimeEnvironment}", null, _token);
    }
    #endregion

    #region ShippingPolicy
    public Task<ApiResponse> GetShippingPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    { 
        // Mirrors the payment policy routes under ShippingPolicies, with WLFulfillmentPolicy as
        // the body type for create and update.
        return WLWebApiClient.GetAsync($"/Customer/ShippingPolicies/{eBayUserId}/{eBaySiteId}/{includeCounts}", _token);
    }

    public Task<ApiResponse> GetShippingPolicy(string eBayUserId, string eBaySiteId, string policyId)
    { 
        return WLWebApiClient.GetAsync($"/Customer/ShippingPolicies/{eBayUserId}/{eBaySiteId}/{policyId}", _token);
    }

    public Task<ApiResponse> GetAllRateTables(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // Rate tables are looked up by user and environment only, with no site segment.
        return WLWebApiClient.GetAsync($"/Customer/ShippingPolicies/rateTables/{eBayUserId}/{runTimeEnvironment}", _token);
    }

    public Task<ApiResponse> CreateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy)
    { 
        return WLWebApiClient.CreateAsync($"/Customer/ShippingPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> UpdateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/ShippingPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> DeleteShippingPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    { 
        // The same four-segment delete route as payment policies, under ShippingPolicies.
        return WLWebApiClient.DeleteAsync($"/Customer/ShippingPolicies/{eBayUserId}/{eBaySiteId}/{policyId}/{runTimeEnvironment}", null, _token);
    }
    #endregion

    #region ReturnPolicy
    public Task<ApiResponse> GetReturnPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    { 
        // The same pattern under ReturnPolicies, with WLReturnPolicy as the body type.
        return WLWebApiClient.GetAsync($"/Customer/ReturnPolicies/{eBayUserId}/{eBaySiteId}/{includeCounts}", _token);
    }

    public Task<ApiResponse> GetReturnPolicy(string eBayUserId, string eBaySiteId, string policyId)
    {
        return WLWebApiClient.GetAsync($"/Customer/ReturnPolicies/{eBayUserId}/{eBaySiteId}/{policyId}", _token);
    }

    public Task<ApiResponse> CreateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy)
    { 
        return WLWebApiClient.CreateAsync($"/Customer/ReturnPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> UpdateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy)
    {
        return WLWebApiClient.UpdateAsync($"/Customer/ReturnPolicies/{runTimeEnvironment}", policy, _token);
    }

    public Task<ApiResponse> DeleteReturnPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    { 
        // The same four-segment delete route as payment and shipping policies.
        return WLWebApiClient.DeleteAsync($"/Customer/ReturnPolicies/{eBayUserId}/{eBaySiteId}/{policyId}/{runTimeEnvironment}", null, _token);
    }

    #endregion

    #region Policies

    public Task<ApiResponse> OptInToBusinessPolicies(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // The user and environment go into the route, with a null body.
        return WLWebApiClient.UpdateAsync($"/Customer/Policies/OptIn/{eBayUserId}/{runTimeEnvironment}", null, _token);
    }
    #endregion

    #endregion


    #region Images

    public Task<ApiResponse> GetSasUrlForPicturesContainer()
    {
        // A plain read with the stored token.
        return WLWebApiClient.GetAsync("/Customer/Pictures/GetSasUrl", _token);
    }

    public Task<ApiResponse> UploadImage(UploadFileRequest request)
    { 
        // UploadFile further down takes the same UploadFileRequest but posts to
        // /Customer/Files/Upload instead.
        return WLWebApiClient.CreateAsync("/Customer/Pictures/Upload", request, _token);
    }

    #endregion

    #region ShopifyStore

    public Task<ApiResponse> GetShopifyProductByProductId(string shopifyProductId)
    {
        // The Shopify product id is appended as a path segment.
        return WLWebApiClient.GetAsync("/Customer/ShopifyStore/Products/" + shopifyProductId, _token);
    }

    public Task<ApiResponse> PublishShopifyProduct(PublishShopifyProductsRequest request)
    {
        // Publishing and picture updates both go through UpdateAsync, with their own request
        // types.
        return WLWebApiClient.UpdateAsync("/Customer/ShopifyStore/Publish", request, _token);
    }

    public Task<ApiResponse> UpdateShopifyProductPictures(UpdateShopifyProductPicturesRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/ShopifyStore/UpdatePictures", request, _token);
    }

    #endregion

    #region eBaySites

    public Task<ApiResponse> GeteBayReturnPolicyForSite(string site)
    {
        // The site is appended after a GeteBayReturnPolicy segment on the eBaySites route.
        return WLWebApiClient.GetAsync("/Customer/eBaySites/GeteBayReturnPolicy/" + site, _token);
    }

    public Task<ApiResponse> GetPaymentOptionsForSite(string siteId)
    {
        // The site id is appended after a GetPaymentOptions segment.
        return WLWebApiClient.GetAsync("/Customer/eBaySites/GetPaymentOptions/" + siteId, _token);
    }

    #endregion

    #region Sales
    public Task<ApiResponse> UpdateActualCostsForOrder(string orderId, decimal actualShippingCost, decimal actualHandlingCost)
    { 
        // All three values go in the query string and the body is null.
        string qryString = "?orderId=" + orderId;
        // Decimals are formatted with the current culture, so 4.5 appears as 4.5 or 4,5 depending
        // on it. Order A1 with costs 4.5 and 1 gives
        // ?orderId=A1&actualShippingCost=4.5&actualHandlingCost=1.
        qryString += $"&actualShippingCost={actualShippingCost}";
        qryString += $"&actualHandlingCost={actualHandlingCost}";

        return WLWebApiClient.UpdateAsync("/Customer/Sales/UpdateActualCosts" + qryString, null, _token);
    }

    #endregion

    #region Invoice

    public Task<ApiResponse> GenerateInvoices(GenerateInvoicesRequest req)
    { 
        // Generate and regenerate take the same request type and differ only in route.
        return WLWebApiClient.UpdateAsync("/Customer/Sales/GenerateInvoices", req, _token);
    }

    public Task<ApiResponse> ReGenerateInvoices(GenerateInvoicesRequest req)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/Sales/ReGenerateInvoices", req, _token);
    }
    #endregion

    #region PickList

    public Task<ApiResponse> GeneratePickTicket()
    { 
        // No body is sent, so nothing from the caller shapes the pick list.
        return WLWebApiClient.UpdateAsync("/Customer/Sales/PickList", null, _token);
    }
    #endregion

    #region ActivityLogs

    public Task<ApiResponse> GetActivityLogs(GetActivityLogsRequest request)
    { 
        // Logs are read through CreateAsync with the filter as the body. DeleteActivityLogs sends
        // its own request body to the same route through DeleteAsync.
        return WLWebApiClient.CreateAsync("/Customer/ActivityLog", request, _token);
    }

    public Task<ApiResponse> DeleteActivityLogs(DeleteActivityLogsRequest request)
    { 
        return WLWebApiClient.DeleteAsync("/Customer/ActivityLog", request, _token);
    }
    #endregion

    #region AutoListRules

    public Task<ApiResponse> GetAutoListRules()
    {
        // The rule collection route; create posts to it, and update and delete add the rule id.
        return WLWebApiClient.GetAsync("/Customer/AutoListRules", _token);
    }
    #endregion

    #region AutoRelistRules
    public Task<ApiResponse> GetAutoRelistRules()
    { 
        return WLWebApiClient.GetAsync("/Customer/AutoRelistRules", _token);
    }

    public Task<ApiResponse> CreateAutoRelistRule(AutoRelistRuleRequest req)
    { 
        // Create uses the collection route; UpdateAutoRelistRule and DeleteAutoRelistRule put the
        // long rule id in the route.
        return WLWebApiClient.CreateAsync("/Customer/AutoRelistRules", req, _token);
    }

    public Task<ApiResponse> UpdateAutoRelistRule(long ruleId, AutoRelistRuleRequest req)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/AutoRelistRules/{ruleId}", req, _token);
    }
    #endregion

    #region AutoListRules

    public Task<ApiResponse> CreateAutoListRule(AutoListRuleRequest req)
    { 
        // Same create, update and delete split as the relist rules.
        return WLWebApiClient.CreateAsync("/Customer/AutoListRules", req, _token);
    }

    public Task<ApiResponse> UpdateAutoListRule(long ruleId, AutoListRuleRequest req)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/AutoListRules/{ruleId}", req, _token);
    }
    #endregion

    #region ChangePassword

    public Task<ApiResponse> ChangePassword(ChangePasswordRequest request)
    {
        // The password change goes through CreateAsync with the stored token.
        return WLWebApiClient.CreateAsync("/Customer/ChangePassword", request, _token);
    }

    #endregion

    #region CloudinaryAccount

    public Task<ApiResponse> GetCloudinaryAccount()
    {
        return WLWebApiClient.GetAsync("/Customer/CloudinaryAccount", _token);
    }

    public Task<ApiResponse> CreateCloudinaryAccount(CloudinaryAccountRequest request)
    {
        // Create posts to the same route that GetCloudinaryAccount reads.
        return WLWebApiClient.CreateAsync("/Customer/CloudinaryAccount", request, _token);
    }
    #endregion

    #region ContactUs

    public Task<ApiResponse> ContactUs(ContactUsRequest request)
    {
        // The message is sent as a body through CreateAsync with the stored token.
        return WLWebApiClient.CreateAsync("/Customer/ContactUs", request, _token);
    }
    #endregion

    #region CustomFieldGroups

    public Task<ApiResponse> GetCustomFieldGroups()
    { 
        return WLWebApiClient.GetAsync("/Customer/CustomFieldGroups", _token);
    }

    public Task<ApiResponse> CreateCustomFieldGroups(CustomFieldGroupRequest request)
    { 
        // Create and update both use the bare collection route, so the group being updated is
        // identified by the request body. DeleteCustomFieldGroup instead names the group in the
        // route.
        return WLWebApiClient.CreateAsync("/Customer/CustomFieldGroups", request, _token);
    }

    public Task<ApiResponse> UpdateCustomFieldGroups(CustomFieldGroupRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/CustomFieldGroups", request, _token);
    }
    #endregion

    #region CustomFields
    public Task<ApiResponse> GetCustomFields()
    { 
        return WLWebApiClient.GetAsync("/Customer/CustomFields", _token);
    }

    public Task<ApiResponse> CreateCustomField(string cfType, string cfName, CustomFieldRequest request)
    { 
        // Type and name become two path segments; Listing and Color give
        // /Customer/CustomFields/Listing/Color. Update and delete use the same path.
        return WLWebApiClient.CreateAsync("/Customer/CustomFields/" + cfType + "/" + cfName, request, _token);
    }

    public Task<ApiResponse> UpdateCustomField(string cfType, string cfName, CustomFieldRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/CustomFields/" + cfType + "/" + cfName, request, _token);
    }

    public Task<ApiResponse> DeleteCustomField(string cfType, string cfName)
    { 
        return WLWebApiClient.DeleteAsync("/Customer/CustomFields/" + cfType + "/" + cfName, null, _token);
    }
    #endregion

    #region DescriptionTemplates

    public Task<ApiResponse> CreateDescriptionTemplate(DescriptionTemplateRequest request)
    { 
        // Create uses the collection route, while update and delete name the template by id.
        return WLWebApiClient.CreateAsync("/Customer/DescriptionTemplates", request, _token);
    }

    public Task<ApiResponse> UpdateDescriptionTemplate(long templateId, DescriptionTemplateRequest request)
    { 
        return WLWebApiClient.UpdateAsync($"/Customer/DescriptionTemplates/{templateId}", request, _token);
    }

    #endregion
    #region DescriptionTemplateTags
    public Task<ApiResponse> CreateDescriptionTemplateTag(DescriptionTemplateTagRequest request)
    { 
        // Create uses the collection route, while update and delete name the tag in the route.
        return WLWebApiClient.CreateAsync("/Customer/DescriptionTemplateTags", request, _token);
    }

    public Task<ApiResponse> UpdateDescriptionTemplateTag(string tagName, DescriptionTemplateTagRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/DescriptionTemplateTags/" + tagName, request, _token);
    }

    public Task<ApiResponse> GetUserDefinedDescriptionTemplateTags()
    { 
        // User-defined tags have their own route beside the full tag list.
        return WLWebApiClient.GetAsync("/Customer/DescriptionTemplateTags/UserDefined", _token);
    }

    public Task<ApiResponse> GetDescriptionTemplateTags()
    { 
        return WLWebApiClient.GetAsync("/Customer/DescriptionTemplateTags", _token);
    }


    #endregion

    #region eBaySites

    public Task<ApiResponse> UpdateeBaySites(eBaySiteRequest request)
    { 
        // Sends the site settings as a body through UpdateAsync on the collection route.
        return WLWebApiClient.UpdateAsync("/Customer/eBaySites", request, _token);
    }

    #endregion

    #region FeedbackAutomationRules
    public Task<ApiResponse> UpdateFeedbackAutomationRules(FeedbackAutomationRuleRequest request)
    {
        // Update and read share one route, with the whole rule set sent as the body.
        return WLWebApiClient.UpdateAsync("/Customer/FeedbackAutomationRules", request, _token);
    }

    public Task<ApiResponse> GetFeedbackAutomationRules()
    { 
        return WLWebApiClient.GetAsync("/Customer/FeedbackAutomationRules", _token);
    }

    #endregion

    #region eBayAccount

    public Task<ApiResponse> ImportBestOffers(string account, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // The account and environment go into the route, with a null body.
        return WLWebApiClient.UpdateAsync($"/Customer/eBayAccounts/ImportBestOffers/{account}/{runTimeEnvironment}", null, _token);
    }
    #endregion

    #region InvoiceTemplateTags

    public Task<ApiResponse> GetUserDefinedInvoiceTemplateTags()
    { 
        return WLWebApiClient.GetAsync("/Customer/InvoiceTemplateTags/UserDefined", _token);
    }

    public Task<ApiResponse> GetInvoiceTemplateTags()
    { 
        return WLWebApiClient.GetAsync("/Customer/InvoiceTemplateTags", _token);
    }

    public Task<ApiResponse> CreateInvoiceTemplateTag(InvoiceTemplateTagRequest request)
    { 
        // Invoice template tags follow the same create, update and delete by tag name pattern as
        // description template tags.
        return WLWebApiClient.CreateAsync("/Customer/InvoiceTemplateTags", request, _token);
    }

    public Task<ApiResponse> UpdateInvoiceTemplateTag(string tagName, InvoiceTemplateTagRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/InvoiceTemplateTags/" + tagName, request, _token);
    }

    public Task<ApiResponse> DeleteInvoiceTemplateTag(string tagName)
    { 
        return WLWebApiClient.DeleteAsync("/Customer/InvoiceTemplateTags/" + tagName, null, _token);
    }
    #endregion

    #region Listings

    public Task<ApiResponse> ImportListings(ImportListingsRequest request)
    { 
        // Listing imports and order imports use separate routes under Listings and Sales.
        return WLWebApiClient.CreateAsync("/Customer/Listings/Import", request, _token);
    }

    public Task<ApiResponse> ImportOrders(ImportOrdersRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Sales/Import", request, _token);
    }

    public Task<ApiResponse> GetListings(ShowListingsRequest request)
    {
        // Listings are fetched by sending ShowListingsRequest as a body through CreateAsync, as
        // GetTransactions does for sales.
        return WLWebApiClient.CreateAsync("/Customer/Listings", request, _token);
    }

    public Task<ApiResponse> CreateListings(CreateListingTemplatesFromListingsRequest request)
    {
        // CreateListings and CreateListingTemplates take the same request type but go to
        // CreateFromTemplates and Templates/Create respectively.
        return WLWebApiClient.CreateAsync("/Customer/Listings/CreateFromTemplates", request, _token);
    }

    public Task<ApiResponse> CreateListingsFromCsv(CreateListingsFromCsvRequest request)
    {
        // Creating and updating from CSV use separate routes, through CreateAsync and UpdateAsync
        // respectively.
        return WLWebApiClient.CreateAsync("/Customer/Listings/CreateListingsFromCsv", request, _token);
    }

    public Task<ApiResponse> UpdateListingsFromCsv(UpdateListingsFromCsvRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Listings/UpdateListingsFromCsv", request, _token);
    }

    public Task<ApiResponse> SendToShopify(SendToShopifyRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Listings/sendToShopify", request, _token);
    }

    public Task<ApiResponse> DuplicateListings(DuplicateListingsRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Listings/Duplicate", request, _token);
    }

    public Task<ApiResponse> CreateListingTemplates(CreateListingTemplatesFromListingsRequest request)
    { 
        return WLWebApiClient.CreateAsync("/Customer/Listings/Templates/Create", request, _token);
    }
    public Task<ApiResponse> DeleteListings(DeleteListingsRequest request)
    { 
        // Delete forwards the request as a body, so the listings to remove come from the request
        // rather than the route.
        return WLWebApiClient.DeleteAsync("/Customer/Listings/Delete", request, _token);
    }
    public Task<ApiResponse> VerifyListings(VerifyListingsRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Listings/Verify", request, _token);
    }

    public Task<ApiResponse> UndoChangesToListings(UndoChangesListingsRequest request)
    => WLWebApiClient.UpdateAsync("/Customer/Listings/UndoChanges", request, _token);

    public Task<ApiResponse> SubmitListings(SubmitListingsRequest request)
    { 
        // Submission goes through CreateAsync, while refresh, verify and end go through
        // UpdateAsync.
        return WLWebApiClient.CreateAsync("/Customer/Listings/Submit", request, _token);
    }

    public Task<ApiResponse> RefreshListings(RefreshListingsRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/Listings/Refresh", request, _token);
    }

    public Task<ApiResponse> EndListings(EndListingsRequest request)
    { 
        return WLWebApiClient.UpdateAsync("/Customer/Listings/End", request, _token);
    }
    #endregion

    #region LoginRequest

    public Task<ApiResponse> Login(LoginRequest request)
    {
        // Passes null instead of _token, so a login can run on an instance built without a token.
        return WLWebApiClient.CreateAsync("/Customer/Login", request, null);
    }

    #endregion

    #region Folders
    public Task<ApiResponse> GetFolders(ViewTypeEnum viewType)
    {
        // Same path as GetListOfFoldersForView; concatenation with ToString produces the enum
        // name.
        return WLWebApiClient.GetAsync(("/Customer/Folders/forViewType/" + viewType.ToString()), _token);
    }
    #endregion

    #region eBayAccounts
    public Task<ApiResponse> RefresheBayFees(RefresheBayFeesRequest request)
    {
        // The fees refresh takes a request body, unlike the other refreshes in this group, which
        // send null.
        return WLWebApiClient.UpdateAsync("/Customer/eBayAccounts/RefresheBayFees", request, _token);
    }

    public Task<ApiResponse> RefreshFeedbackLeft(string account, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // The account and environment go straight under /Customer, without an eBayAccounts
        // segment.
        return WLWebApiClient.UpdateAsync($"/Customer/RefreshFeedbackLeft/{account}/{runTimeEnvironment}", null, _token);
    }

    public Task<ApiResponse> RefreshFeedbackReceived(string account, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        return WLWebApiClient.UpdateAsync($"/Customer/RefreshFeedbackReceived/{account}/{runTimeEnvironment}", null, _token);
    }

    public Task<ApiResponse> RefreshPolicies(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // Only the environment varies the route.
        return WLWebApiClient.UpdateAsync($"/Customer/Policies/Refresh/{runTimeEnvironment}", null, _token);
    }

    public Task<ApiResponse> RefreshThemes(String site)
    {
        // The site goes into a Designs route, with a null body.
        return WLWebApiClient.UpdateAsync("/Customer/Designs/Refresh/" + site, null, _token);
    }

    public Task<ApiResponse> RefreshUserPreferences(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        // Only the environment varies the route.
        return WLWebApiClient.UpdateAsync($"/Customer/RefreshUserPreferences/{runTimeEnvironment}", null, _token);
    }

    #endregion

    #region SalesReport

    public Task<ApiResponse> GetConsignorReport(SalesReportRequest request)
    { 
        // Passes false, so the helper builds the ConsignorReport path. The returned string already
        // holds the full route and goes straight to GetAsync.
        var consignorReportQuery = GetSalesReportQuery(request, false);

        return WLWebApiClient.GetAsync(consignorReportQuery, _token);
    }

    public Task<ApiResponse> GetSalesReport(SalesReportRequest request)
    { 
        // Passes true for the SalesReport path; dates and filters follow the same rules as the
        // consignor report.
        var salesReportQuery = GetSalesReportQuery(request, true);

        return WLWebApiClient.GetAsync(salesReportQuery, _token);
    }

    public Task<ApiResponse> GetSalesTaxReport(SalesReportRequest request)
    {
        // Computes the same local date range as GetSalesReportQuery but sends only the two dates,
        // with no account, consignor or paid filters.
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;

        if (request.EndDate == null)
        {
            end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0);
            end = end.AddDays(1);
        }
        else
        {
            end = new DateTime(request.EndDate.Value.Year, request.EndDate.Value.Month, request.EndDate.Value.Day, 0, 0, 0);
            end = end.AddDays(1);
        }

        if (request.StartDate == null)
        {
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
        }
        else
        {
            start = new DateTime(request.StartDate.Value.Year, request.StartDate.Value.Month, request.StartDate.Value.Day, 0, 0, 0);
        }

        // The values keep Kind Unspecified here; ToUniversalTime treats Unspecified as local, so
        // the dates come out as they do in the helpers that call SpecifyKind first.
        return WLWebApiClient.GetAsync($"/Customer/SalesTaxReport?startDate={start.ToUniversalTime():yyyy-MM-dd}&endDate={end.ToUniversalTime():yyyy-MM-dd}", _token);
    }

    /// <summary>
    /// Returns the full relative path with its query for GetSalesReport and GetConsignorReport, so
    /// both reports share one date and filter rule.
    /// </summary>
    private static string GetSalesReportQuery(SalesReportRequest request, bool isSalesReport)
    {
        DateTime start = DateTime.Now;
        DateTime end = DateTime.Now;

        if (request.EndDate == null)
        {
            // With no end date the bound is the start of tomorrow, an exclusive limit that covers
            // all of today.
            end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0);
            end = end.AddDays(1);
        }
        else
        {
            // The time part is dropped and a day added, so an EndDate of the 14th at any hour ends
            // at midnight of the 15th.
            end = new DateTime(request.EndDate.Value.Year, request.EndDate.Value.Month, request.EndDate.Value.Day, 0, 0, 0);
            end = end.AddDays(1);
        }

        if (request.StartDate == null)
        {
            // With no start date the range begins on the first of the current month.
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
        }
        else
        {
            start = new DateTime(request.StartDate.Value.Year, request.StartDate.Value.Month, request.StartDate.Value.Day, 0, 0, 0);
        }

        start = DateTime.SpecifyKind(start, DateTimeKind.Local);
        end = DateTime.SpecifyKind(end, DateTimeKind.Local);

        string qryString;

        // isSalesReport picks only the route prefix; the date parameters are the same for both
        // reports.
        if (isSalesReport)
        {
            qryString = $"/Customer/SalesReport?startDate={start.ToUniversalTime():yyyy-MM-dd}&endDate={end.ToUniversalTime():yyyy-MM-dd}";
        }
        else
        {
            qryString = $"/Customer/ConsignorReport?startDate={start.ToUniversalTime():yyyy-MM-dd}&endDate={end.ToUniversalTime():yyyy-MM-dd}";
        }

        // Null, empty and whitespace accounts are all left out here.
        if (!string.IsNullOrWhiteSpace(request.SelectedAccount))
        {
            qryString += "&eBayUserId=" + request.SelectedAccount;
        }
        if (request.SelectedConsignorId != null)
        {
            qryString += $"&consignorId={request.SelectedConsignorId}";
        }

        // ConsignorPaidStatus is compared with the enum names as strings. OnlyPaidConsignors adds
        // onlyPaidConsignors=true, OnlyUnpaidConsignors adds false, and any other text adds no
        // paid-status parameter.
        if (!string.IsNullOrWhiteSpace(request.ConsignorPaidStatus))
        {
            if (request.ConsignorPaidStatus == ConsignorPaidStatusEnum.OnlyPaidConsignors.ToString())
            {
                qryString += "&onlyPaidConsignors=true";
            }
            else if (request.ConsignorPaidStatus == ConsignorPaidStatusEnum.OnlyUnpaidConsignors.ToString())
            {
                qryString += "&onlyPaidConsignors=false";
            }
        }

        // A sales report with account seller1 and consignor 4 yields
        // /Customer/SalesReport?startDate=…&endDate=…&eBayUserId=seller1&consignorId=4.
        return qryString;
    }
    #endregion

    #region StaffAccounts
    public Task<ApiResponse> GetStaffAccounts()
    {
        return WLWebApiClient.GetAsync("/Customer/StaffAccounts", _token);
    }

    public Task<ApiResponse> CreateStaffAccount(CreateStaffAccountRequest request)
    {
        // Create uses the collection route, while update and delete name the staff account by its
        // string customerId.
        return WLWebApiClient.CreateAsync("/Customer/StaffAccounts", request, _token);
    }

    public Task<ApiResponse> UpdateStaffAccount(string customerId, UpdateStaffAccountRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/StaffAccounts/" + customerId, request, _token);
    }

    public Task<ApiResponse> DeleteStaffAccount(string customerId)
    {
        return WLWebApiClient.DeleteAsync("/Customer/StaffAccounts/" + customerId, null, _token);
    }
    #endregion

    #region Listings

    public Task<ApiResponse> CreateListing(ListingRequest request)
    {
        // Create goes to Listings/Create, while UpdateListing uses the bare Listings route.
        return WLWebApiClient.CreateAsync("/Customer/Listings/Create", request, _token);
    }

    public Task<ApiResponse> UpdateListing(ListingRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Listings", request, _token);
    }

    public Task<ApiResponse> UpdateListingPictures(UpdateListingPicturesRequest request)
    {
        // Picture changes have their own route, apart from the full listing update.
        return WLWebApiClient.UpdateAsync("/Customer/Listings/UpdatePictures", request, _token);
    }

    public Task<ApiResponse> GetListingTemplates()
    { 
        // ListingTemplates is a top-level route, separate from the Listings/Template sub-route
        // used for single templates.
        return WLWebApiClient.GetAsync("/Customer/ListingTemplates", _token);
    }

    #endregion

    #region Countries

    public Task<ApiResponse> GetCountries()
    {
        // A plain read with the stored token.
        return WLWebApiClient.GetAsync("/Customer/Countries", _token);
    }
    #endregion

    #region Files
    public Task<ApiResponse> UploadFile(UploadFileRequest request)
    { 
        // Generic files use the Files route; images use Pictures/Upload with the same request
        // type.
        return WLWebApiClient.CreateAsync("/Customer/Files/Upload", request, _token);
    }
    #endregion

    #region DescriptionTemplateTags
    public Task<ApiResponse> DeleteDescriptionTemplateTag(string tagName)
    { 
        // The tag name is joined into the route, with a null body.
        return WLWebApiClient.DeleteAsync("/Customer/DescriptionTemplateTags/" + tagName, null, _token);
    }
    #endregion

    #region DescriptionTemplates
    public Task<ApiResponse> DeleteDescriptionTemplate(long templateId)
    { 
        // Deletes by template id, with no body.
        return WLWebApiClient.DeleteAsync($"/Customer/DescriptionTemplates/{templateId}", null, _token);
    }

    #endregion

    #region AutoListRules
    public Task<ApiResponse> DeleteAutoListRule(long ruleId)
    { 
        // Deletes the list rule by id, with no body.
        return WLWebApiClient.DeleteAsync($"/Customer/AutoListRules/{ruleId}", null, _token);
    }

    #endregion

    #region AutoRelistRules
    public Task<ApiResponse> DeleteAutoRelistRule(long ruleId)
    { 
        // Deletes the relist rule by id, with no body.
        return WLWebApiClient.DeleteAsync($"/Customer/AutoRelistRules/{ruleId}", null, _token);
    }

    #endregion

    #region CustomFieldGroups
    public Task<ApiResponse> DeleteCustomFieldGroup(string cfGroupName)
    {
        // The group name is joined into the route, with a null body.
        return WLWebApiClient.DeleteAsync("/Customer/CustomFieldGroups/" + cfGroupName, null, _token);
    }

    #endregion

    #region eBayAccount
    public Task<ApiResponse> GeteBayOAuthLoginUrl()
    {
        // The route ends with a fixed true segment and a trailing slash; no argument varies it.
        return WLWebApiClient.GetAsync("/Customer/eBayAccounts/GetOAuthLoginUrl/true/", _token);
    }

    public Task<ApiResponse> RemoveAccount(string eBayUserId)
    {
        // Removes the eBay account named in the route, with no body.
        return WLWebApiClient.DeleteAsync("/Customer/eBayAccounts/" + eBayUserId, null, _token);
    }

    #endregion

    #region SalesReport

    public Task<ApiResponse> GenerateSalesReport(SalesReportRequest request)
    { 
        // Unlike GetSalesReport, which builds a query string, this sends the SalesReportRequest as
        // a body through CreateAsync to the bare SalesReport route.
        return WLWebApiClient.CreateAsync("/Customer/SalesReport", request, _token);
    }

    #endregion

    public Task<ApiResponse> GetFolderCounts(GetFolderCountsRequest request)
    { 
        // GetCounts and ComputeCounts are separate routes with separate request types, both sent
        // through CreateAsync.
        return WLWebApiClient.CreateAsync("/Customer/Folders/GetCounts", request, _token);
    }
    public Task<ApiResponse> ComputeFolderCounts(ComputeFolderCountsRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Folders/ComputeCounts", request, _token);
    }

    #region WaitingToUploadFolder
    public Task<ApiResponse> AddListingsToWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query)
    {
        AddListingsToFolderRequest req = new AddListingsToFolderRequest();

        // FolderId is not assigned here, unlike AddListingsToFolder. The route names the
        // waiting-to-upload folder, and isTemplate comes from the caller rather than being fixed.
        req.IsTemplate = isTemplate;
        // The same rule as the folder helpers: ids are sent only when allSelected is false.
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/AddToWaitingToUploadFolder", req, _token);
    }

    public Task<ApiResponse> RemoveListingsFromWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query)
    {
        RemoveListingsFromFolderRequest req = new RemoveListingsFromFolderRequest();

        // Mirrors the add helper, with the remove request type and route.
        req.IsTemplate = isTemplate;
        req.ListingIds = allSelected ? null : objIds;
        req.ProcessAllEligible = allSelected;
        req.Query = query;

        return WLWebApiClient.UpdateAsync("/Customer/Listings/RemoveFromWaitingToUploadFolder", req, _token);
    }
    #endregion

    public Task<ApiResponse> GetLastSearchForView(ViewTypeEnum viewType)
    {
        // The view type is written by name into the route.
        return WLWebApiClient.GetAsync($"/Customer/Views/GetLastSearch/{viewType}", _token);
    }

    public Task<ApiResponse> GetLastSingleSearchForView(ViewTypeEnum viewType)
    {
        // The same shape as GetLastSearchForView, on the GetLastSingleSearch route.
        return WLWebApiClient.GetAsync($"/Customer/Views/GetLastSingleSearch/{viewType}", _token);
    }

    #region ConsignorReport
    public Task<ApiResponse> GenerateConsignorStatement(SalesReportRequest request)
    {
        // Sends the whole SalesReportRequest as a body through UpdateAsync, without the date
        // handling the report query helpers apply.
        return WLWebApiClient.UpdateAsync("/Customer/ConsignorReport/GenerateStatement", request, _token);
    }
    #endregion
}
