/*
 * Declares one service contract for a multi-tenant marketplace back end, covering listings, orders
 * and transactions, folders and views, templates, business policies, staff and customer accounts,
 * subscriptions, Shopify stores and file storage. Most members are asynchronous and take a
 * customerId string first, which scopes the call to one account. Many also take an
 * employeeCustomerId, so acting user and owning account travel separately. Long-running work
 * carries an activity log, either as an activityLogId string or as a whole ActivityLog object, and
 * many of those calls hand back QueueMessage records. The settable Customer property is the only
 * state the contract exposes.
 */
using ShopifySharp;
using Stripe;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api;

/// <summary>
/// None of the members has a default body, so an implementing class must supply every one of them.
/// Members come in Create, Delete, Get and Update families that key the same record the same way;
/// keep that key shape when adding a sibling member.
/// </summary>
public interface IWLSharedApiServices
{
    /// <summary>
    /// This is the one property in the contract, and it has both a getter and a setter. Any code
    /// holding the same instance can replace it, so callers on a shared instance see whatever was
    /// assigned last.
    /// </summary>
    public DataAccess.Models.Customer Customer { get; set; }
    /// <summary>
    /// The long result is the only value handed back to the caller. The matching
    /// RemoveListingsFromFolderAsync returns a plain Task, so a caller that relies on this number
    /// has no counterpart when removing.
    /// </summary>
    Task<long> AddListingsToFolderAsync(
        string customerId, Library.Api.Requests.AddListingsToFolderRequest req);
    /// <summary>
    /// This mirrors AddListingsToFolderAsync for sale transactions, with the same Task&lt;long&gt;
    /// result. Its removal counterpart, RemoveTransactionsFromFolderAsync, also returns no value.
    /// </summary>
    Task<long> AddTransactionsToFolderAsync(string customerId, 
        DordaNix.Library.Api.Requests.AddTransactionsToFolderRequest request);
    /// <summary>
    /// Because the task carries no result, a caller learns of failure only when the awaited task
    /// faults.
    /// </summary>
    Task ArchiveOrders(string customerId, DordaNix.Library.Api.Requests.ArchiveOrdersRequest req);
    /// <summary>
    /// This is one of the few operations that takes all three context values: the owning
    /// customerId, the acting employeeCustomerId and an activityLogId. The string it returns is its
    /// only output.
    /// </summary>
    Task<string> BulkChangeListingsAsync(string customerId, string employeeCustomerId,
        DordaNix.Library.Api.Requests.BulkChangeRequest req, string activityLogId);
    /// <summary>
    /// The request type works on sale transactions, not listings, even though the name mentions
    /// consignor info.
    /// </summary>
    Task BulkUpdateConsignorInfo(string customerId, 
        DordaNix.Library.Api.Requests.BulkChangeSaleTransactionsRequest request);
    /// <summary>
    /// Subscription members take a customerId plus a request object. CreateStripeSubscription
    /// returns a string, while cancelling and EndTrialForStripeSubscription return nothing.
    /// </summary>
    Task CancelStripeSubscription(string customerId, 
        DordaNix.Library.Api.Requests.SubscriptionCancellationRequest request);
    /// <summary>
    /// The csPwd argument travels alongside the current and new passwords.
    /// ChangePasswordForDesktopUserAsync takes the same csPwd but packs the passwords into a
    /// ChangePasswordRequest and returns a string.
    /// </summary>
    Task ChangePasswordAsync(string customerId, string csPwd, string currentPassword, string newPassword);
    Task<string> ChangePasswordForDesktopUserAsync(
        string customerId, string csPwd, DordaNix.Library.Api.Requests.ChangePasswordRequest request);
    /// <summary>
    /// The permission check yields a string, not a bool, so callers must read the text rather than
    /// branch on true or false.
    /// </summary>
    Task<string> CheckPermissionAsync(string customerId, DordaNix.Library.Types.Permission forPermission);
    Task<DataAccess.Models.AutoListRule> CreateAutoListRuleAsync(string customerId, 
        string employeeCustomerId, DordaNix.Library.Api.Requests.AutoListRuleRequest request);
    Task<DataAccess.Models.AutoRelistRule> CreateAutoRelistRuleAsync(string customerId, 
        string employeeCustomerId, DordaNix.Library.Api.Requests.AutoRelistRuleRequest request);
    Task<DataAccess.Models.CompatibilitySet> CreateCompatibilitySetAsync(string customerId, 
        DordaNix.Library.Api.Requests.CompatibilitySetRequest request);
    Task<DataAccess.Models.Consignor> CreateConsignorAsync(string customerId, 
        DordaNix.Library.Api.Requests.ConsignorRequest request);
    Task<DataAccess.Models.ConsignorPolicy> CreateConsignorPolicyAsync(string customerId, 
        DordaNix.Library.Api.Requests.ConsignorPolicyRequest request);
    /// <summary>
    /// Unlike most members, this takes no customerId argument, only the registration request.
    /// CreateDesktopAppCustomer takes the same RegisterRequest type but returns a named (custId,
    /// userId) tuple instead of a RegisterResponse.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.RegisterResponse> CreateCustomerAsync(
        DordaNix.Library.Api.Requests.RegisterRequest request);
    /// <summary>
    /// Custom fields are keyed by the pair of CustomFieldTypeEnum and name. The Delete, Get and
    /// Update members for custom fields use the same pair, so create and update pass the key
    /// separately from the request body.
    /// </summary>
    Task<DataAccess.Models.CustomField> CreateCustomFieldAsync(string customerId, CustomFieldTypeEnum type, string name, 
        DordaNix.Library.Api.Requests.CustomFieldRequest request);
    /// <summary>
    /// Groups are keyed by groupName in the Delete and Get members. This create member and
    /// UpdateCustomFieldGroupAsync take only the request object.
    /// </summary>
    Task<DataAccess.Models.CustomFieldGroup> CreateCustomFieldGroupAsync(string customerId,
        DordaNix.Library.Api.Requests.CustomFieldGroupRequest request);
    /// <summary>
    /// Description template members take employeeCustomerId on create, update and delete. The
    /// read-only Get members take only customerId.
    /// </summary>
    Task<DataAccess.Models.DescriptionTemplate> CreateDescriptionTemplateAsync(string customerId, 
        string employeeCustomerId, DordaNix.Library.Api.Requests.DescriptionTemplateRequest request);
    Task<DataAccess.Models.DescriptionTemplateTag> CreateDescriptionTemplateTagAsync(string customerId, 
        string employeeCustomerId, DordaNix.Library.Api.Requests.DescriptionTemplateTagRequest request);
    Task<(string custId, string userId)> CreateDesktopAppCustomer(
        DordaNix.Library.Api.Requests.RegisterRequest request);
    /// <summary>
    /// The folder is returned as the stored model. DeleteFolderAsync removes it by its long
    /// folderId and returns nothing.
    /// </summary>
    Task<DataAccess.Models.Folder> CreateFolderAsync(
        string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.AddFolderRequest request);
    /// <summary>
    /// This takes the stored policy model itself rather than a request type, together with a
    /// RunTimeEnvironmentEnum and a whole ActivityLog object. The payment and return policy create
    /// members, and all three Update policy members, share this exact parameter shape.
    /// </summary>
    Task<DataAccess.Models.WLFulfillmentPolicy> CreateFulfillmentPolicy(string customerId,
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, 
        DataAccess.Models.WLFulfillmentPolicy request, DataAccess.Models.ActivityLog activityLog);
    /// <summary>
    /// CSV import returns no result. UpdateListingsFromCsv has the same shape with an update
    /// request, and both report through the supplied activityLogId.
    /// </summary>
    Task CreateListingsFromCsv(string customerId, string employeeCustomerId, Requests.CreateListingsFromCsvRequest request, string activityLogId);
    /// <summary>
    /// This takes the same CreateListingTemplatesFromListingsRequest type as
    /// CreateTemplatesFromListings, and both return List&lt;long&gt;. The compiler therefore will
    /// not catch calling one in place of the other.
    /// </summary>
    Task<List<long>> CreateListingsFromTemplates(string customerId, Requests.CreateListingTemplatesFromListingsRequest request);
    /// <summary>
    /// The only inputs are the customer and the activity log id, and no result is returned. Any
    /// output must be read through other members.
    /// </summary>
    Task GeneratePickListAsync(string customerId, string activityLogId);
    Task<DataAccess.Models.WLPaymentPolicy> CreatePaymentPolicy(string customerId,
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, DataAccess.Models.WLPaymentPolicy request, DataAccess.Models.ActivityLog activityLog);
    Task<DataAccess.Models.WLReturnPolicy> CreateReturnPolicy(string customerId,
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, DataAccess.Models.WLReturnPolicy request, DataAccess.Models.ActivityLog activityLog);
    /// <summary>
    /// Staff accounts are created under the owner's customerId and come back as a CustomerResponse,
    /// the same type that GetAllStaffAccountsAsync lists. Unlike the delete, update and list staff
    /// members, this one takes no isDesktop flag.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.CustomerResponse> CreateStaffAccountAsync(string customerId, DordaNix.Library.Api.Requests.CreateStaffAccountRequest request);
    Task<DataAccess.Models.StorageLocation> CreateStorageLocationAsync(string customerId, DordaNix.Library.Api.Requests.StorageLocationRequest request);
    Task<string> CreateStripeSubscription(string customerId, DordaNix.Library.Api.Requests.SubscriptionRequest request);

    /// <summary>
    /// This is the counterpart of CreateListingsFromTemplates and takes the same request type, so
    /// the method name alone decides the direction of the conversion.
    /// </summary>
    Task<List<long>> CreateTemplatesFromListings(string customerId, Requests.CreateListingTemplatesFromListingsRequest req);
    Task<DataAccess.Models.InvoiceTemplate> CreateUserInvoiceTemplateAsync(string customerId,
        string employeeCustomerId, DordaNix.Library.Api.Requests.InvoiceTemplateRequest request);
    Task<DataAccess.Models.InvoiceTemplateTag> CreateUserInvoiceTemplateTagAsync(string customerId,
        string employeeCustomerId, DordaNix.Library.Api.Requests.InvoiceTemplateTagRequest request);
    /// <summary>
    /// Views are later addressed by the pair of ViewTypeEnum and view name, as in DeleteViewAsync,
    /// UpdateViewAsync and GetViewDetailsAsync.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ViewResponse> CreateViewAsync(string customerId, DordaNix.Library.Api.Requests.ViewRequest request);
    
    /// <summary>
    /// Deleting activity logs is request-driven and returns a string. The log page read by
    /// GetAllActivityLogsAsync is returned separately with its own continuation value.
    /// </summary>
    Task<string> DeleteActivityLogsAsync(
        string customerId, DordaNix.Library.Api.Requests.DeleteActivityLogsRequest req);
    /// <summary>
    /// Most Delete members in this contract return the removed model, so the caller keeps the
    /// record's last state after the call.
    /// </summary>
    Task<DataAccess.Models.AutoListRule> DeleteAutoListRuleAsync(string customerId, string employeeCustomerId, long id);
    Task<DataAccess.Models.AutoRelistRule> DeleteAutoRelistRuleAsync(string customerId, string employeeCustomerId, long id);
    /// <summary>
    /// Cloudinary accounts are addressed by cloudName. The delete, get-all and save members all
    /// return the same CloudinaryAccountResponse type.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.CloudinaryAccountResponse> DeleteCloudinaryAccount(string customerId, string cloudName);
    Task<DataAccess.Models.CompatibilitySet> DeleteCompatibilitySetAsync(string customerId, long id);
    Task<DataAccess.Models.Consignor> DeleteConsignorAsync(string customerId, long id);
    Task<DataAccess.Models.ConsignorPolicy> DeleteConsignorPolicyAsync(string customerId, long id);
    /// <summary>
    /// This uses the same (type, name) key as CreateCustomFieldAsync. No numeric id is involved.
    /// </summary>
    Task<DataAccess.Models.CustomField> DeleteCustomFieldAsync(string customerId, CustomFieldTypeEnum type, string name);
    Task<DataAccess.Models.CustomFieldGroup> DeleteCustomFieldGroupAsync(string customerId, string groupName);
    Task<DataAccess.Models.DescriptionTemplate> DeleteDescriptionTemplateAsync(string customerId, 
        string employeeCustomerId, long id);
    Task<DataAccess.Models.DescriptionTemplateTag> DeleteDescriptionTemplateTagAsync(string customerId, 
        string employeeCustomerId, string tagName);
    /// <summary>
    /// The acting user parameter here is named empCustomerId, not employeeCustomerId, so calls with
    /// named arguments must use that spelling. GetEbayOAuthLoginUrl uses the same name.
    /// </summary>
    Task<DataAccess.Models.eBaySellerAccount> DeleteeBaySellerAccount(string customerId, string empCustomerId, string eBayUserId);
    /// <summary>
    /// The delete, get and update feedback automation members all return
    /// FeedbackAutomationRuleResponse and need only customerId to find the settings.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> DeleteFeedbackAutomationRuleSettingsAsync(string customerId);
    Task DeleteFolderAsync(string customerId, string employeeCustomerId, long folderId);
    /// <summary>
    /// A policy delete is keyed by eBayUserId, siteId and policyId plus a RunTimeEnvironmentEnum.
    /// The GetFulfillmentPolicyByPolicyId, GetPaymentPolicyByPolicyId and GetReturnPolicyByPolicyId
    /// lookups take the same three strings but no environment.
    /// </summary>
    Task<DataAccess.Models.WLFulfillmentPolicy> DeleteFulfillmentPolicy(string customerId,
        string employeeCustomerId, string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    /// <summary>
    /// Images and invoices are deleted by their URL string, and each call reports a bool outcome
    /// instead of returning a model.
    /// </summary>
    Task<bool> DeleteImage(string customerId, string imageUrl);
    Task<bool> DeleteInvoiceUrl(string customerId, string invoiceUrlToDelete);
    /// <summary>
    /// Listing deletion reports only a bool, unlike EndListingsAsync, which returns the
    /// QueueMessage list it produces.
    /// </summary>
    Task<bool> DeleteListingsAsync(string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.DeleteListingsRequest req, string activityLogId);
    Task<DataAccess.Models.WLPaymentPolicy> DeletePaymentPolicy(string customerId,
        string employeeCustomerId, string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<DataAccess.Models.WLReturnPolicy> DeleteReturnPolicy(string customerId,
        string employeeCustomerId, string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task DeleteShopifyStoreAsync(string customerId, string storeName);
    /// <summary>
    /// The isDesktop flag appears on the delete, update and list staff members. Callers must pass
    /// the same flag value consistently for the same kind of account.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.CustomerResponse> DeleteStaffAccountAsync(string customerId, 
        string staffAccountCustomerId, bool isDesktop);
    /// <summary>
    /// Storage locations are deleted and fetched by a long locationId. UpdateStorageLocationAsync,
    /// by contrast, takes only a request.
    /// </summary>
    Task<DataAccess.Models.StorageLocation> DeleteStorageLocationAsync(string customerId, long locationId);
    Task<DataAccess.Models.InvoiceTemplate> DeleteUserInvoiceTemplateAsync(string customerId, string employeeCustomerId, long id);
    Task<DataAccess.Models.InvoiceTemplateTag> DeleteUserInvoiceTemplateTagAsync(string customerId, 
        string employeeCustomerId, string tagName);
    /// <summary>
    /// A view is identified by its ViewTypeEnum and name. GetViewDetailsAsync adds an isSystem flag
    /// to the same pair.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ViewResponse> DeleteViewAsync(
        string customerId, DordaNix.Library.Types.ViewTypeEnum viewType, string viewName);
    /// <summary>
    /// The sender is passed as senderCustomerId rather than customerId, and the message is the
    /// stored InboxMessage model itself.
    /// </summary>
    Task DeliverMessageToAllCustomers(string senderCustomerId, 
        DataAccess.Models.InboxMessage inboxMessage);
    /// <summary>
    /// The tuple carries a page of raw JObject listings, a long totalCount and a continuationToken
    /// string of the same kind the method accepts. The fromDate filter is nullable. Three bools
    /// narrow the set: onlyUnsold, onlyFixedPrice and excludeVariationListings.
    /// </summary>
    Task<(List<Newtonsoft.Json.Linq.JObject> listings, long totalCount, string continuationToken)> DownloadListings(string customerId, Types.DownloadListingStatusEnum listingStatus, bool onlyUnsold, bool onlyFixedPrice, bool excludeVariationListings, DateTime? fromDate, string continuationToken);
    Task DuplicateListingsAsync(string customerId, Requests.DuplicateListingsRequest req, string activityLogId);
    /// <summary>
    /// Like the import, refresh, send and verify members, this returns QueueMessage records instead
    /// of finished results. The work those messages stand for is not part of the returned value.
    /// </summary>
    Task<List<DataAccess.Models.QueueMessage>> EndListingsAsync(string customerId, 
        string employeeCustomerId, DordaNix.Library.Api.Requests.EndListingsRequest req, string activityLogId);
    Task EndTrialForStripeSubscription(string customerId, DordaNix.Library.Api.Requests.EndTrialRequest request);


    /// <summary>
    /// The same seven-argument filter (customerId, employeeCustomerId, nullable start and end
    /// dates, eBayUserId, nullable consignorId and nullable onlyPaidConsignors) is shared by
    /// GetConsignorReportAsync, GetSalesReportAsync and ExportConsignorReportToExcelAsync.
    /// </summary>
    Task<string> ExportSalesReportAsync(string customerId, string employeeCustomerId, 
        DateTime? startDate, DateTime? endDate, string eBayUserId, long? consignorId, bool? onlyPaidConsignors);
    /// <summary>
    /// ExportToExcelAsync is overloaded purely on request type. An ExportListingsRequest yields a
    /// List&lt;string&gt;, and an ExportTransactionsRequest yields a single string.
    /// </summary>
    Task<List<string>> ExportToExcelAsync(
        string customerId, DordaNix.Library.Api.Requests.ExportListingsRequest req);
    Task<string> ExportToExcelAsync(
        string customerId, DordaNix.Library.Api.Requests.ExportTransactionsRequest req);
    /// <summary>
    /// This returns the eBay Shopping API SDK response type directly, so callers depend on that
    /// SDK's shape, and it takes a whole ActivityLog object.
    /// </summary>
    Task<eBayApisNetCoreSDK.ShoppingApi.FindProductsResponseType> FindProducts(
        string customerId, DordaNix.Library.Api.Requests.FindProductsRequest req, DataAccess.Models.ActivityLog activityLog);
    Task<DordaNix.Library.Api.Responses.GenerateBarCodesResponse> GenerateBarCodesAsync(
        string customerId, DordaNix.Library.Api.Requests.GenerateBarCodesRequest req);
    Task<string> GenerateBlobContainerSasUrlAsync(string customerId);
    /// <summary>
    /// The regenerate flag is passed separately from the request. The result maps one string to
    /// another, and both key and value are strings.
    /// </summary>
    Task<Dictionary<string, string>> GenerateInvoicesAsync(string customerId, DordaNix.Library.Api.Requests.GenerateInvoicesRequest req, 
        bool regenerate);
    /// <summary>
    /// The id and isTemplate pair also addresses records in GetListingByIdAsync, so one long id is
    /// read as either a listing or a template depending on the flag.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ListingPreviewResponse> GeneratePreview(string customerId, long id, bool isTemplate);
    /// <summary>
    /// This takes the same SalesReportRequest type as GenerateConsignorStatement but returns
    /// nothing, while that member returns a string.
    /// </summary>
    Task GenerateSalesReportAsync(string customerId, DordaNix.Library.Api.Requests.SalesReportRequest request,
        string activityLogId);
    /// <summary>
    /// Despite the token wording, the result is the ShopifyStore model.
    /// </summary>
    Task<DataAccess.Models.ShopifyStore> GetShopifyAccessToken(string customerId, Requests.GetShopifyStoreAccessTokenRequest request);
    /// <summary>
    /// The result carries the page of logs, the total count as int and the continuation token or
    /// last watermark.
    /// </summary>
    Task<(List<DataAccess.Models.ActivityLog>, 
        int TotalItems, string ContinuationOrLastWatermark)> GetAllActivityLogsAsync(
        string customerId, Library.Api.Requests.GetActivityLogsRequest request);
    Task<List<DataAccess.Models.AutoListRule>> GetAutoListRulesAsync(string customerId);
    Task<List<DataAccess.Models.AutoRelistRule>> GetAutoRelistRulesAsync(string customerId);
    Task<List<DataAccess.Models.ClientSetting>> GetAllClientSettingsAsync(string customerId);
    Task<DordaNix.Library.Api.Responses.CloudinaryAccountResponse> GetAllCloudinaryAccountsAsync(string customerId);
    /// <summary>
    /// The lookup is keyed by siteId plus a compatibleVehicleType string, and it returns stored
    /// search-name records.
    /// </summary>
    Task<List<DataAccess.Models.eBayCompatibilitySearchName>> GetAllCompatibilitySearchNamesForSiteAndCompatibleVehicleTypeAsync(string customerId, 
        string siteId, string compatibleVehicleType);
    Task<List<DataAccess.Models.CompatibilitySet>> GetAllCompatibilitySetsAsync(string customerId);
    /// <summary>
    /// Conditions, durations and item specifics are all keyed by site and category. Durations come
    /// back as a dictionary from string to string lists.
    /// </summary>
    Task<List<DataAccess.NameAndValue>> GetAllConditionsForSiteAndIdAsync(string customerId, string siteId, string categoryId);
    Task<List<DataAccess.Models.ConsignorPolicy>> GetAllConsignorPoliciesAsync(string customerId);
    Task<List<DataAccess.Models.Consignor>> GetAllConsignorsAsync(string customerId);
    Task<Dictionary<string, List<DataAccess.NameAndValue>>> GetAllCountries(string customerId);
    /// <summary>
    /// The list of customers is requested under a customerId, with filters carried in
    /// GetCustomersRequest.
    /// </summary>
    Task<List<DataAccess.Models.Customer>> GetAllCustomersAsync(string customerId, DordaNix.Library.Api.Requests.GetCustomersRequest request);
    Task<List<DataAccess.Models.CustomFieldGroup>> GetAllCustomFieldGroupsAsync(string customerId);
    Task<List<DataAccess.Models.CustomField>> GetAllCustomFieldsAsync(string customerId);
    Task<List<DataAccess.Models.CustomField>> GetAllCustomFieldsByTypeAsync(string customerId, CustomFieldTypeEnum type);
    Task<List<DataAccess.Models.DescriptionTemplate>> GetDescriptionTemplatesAsync(string customerId);
    /// <summary>
    /// This has the same signature as GetUserDescriptionTemplateTagsAsync. Likewise,
    /// GetInvoiceTemplateTagsAsync matches GetUserInvoiceTemplateTagsAsync, so only the method name
    /// separates each pair.
    /// </summary>
    Task<List<DataAccess.Models.DescriptionTemplateTag>> GetDescriptionTemplateTagsAsync(string customerId);
    Task<Newtonsoft.Json.Linq.JObject> GetAllDomesticHandlingTimesBySiteId(string customerId, string siteId);
    Task<Dictionary<string, List<string>>> GetAllDurationsForSiteAndIdAsync(string customerId, string siteId, string categoryId);
    Task<List<DordaNix.Library.Api.Responses.DesignResponse>> GetAlleBayDesignsForThemeAsync(string customerId, string siteId, string groupId);
    Task<List<DataAccess.Models.eBaySellerAccount>> GeteBaySellerAccountsAsync(string customerId);
    /// <summary>
    /// The includeCounts flag also appears on the payment, return and fulfillment policy listings
    /// for a seller and site, and it is passed the same way in each.
    /// </summary>
    Task<Newtonsoft.Json.Linq.JObject> GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(string customerId, string eBayUserId, string siteId, bool includeCounts);
    Task<DordaNix.Library.Api.Responses.eBaySiteResponse> GetAlleBaySitesConfiguredAsync(string customerId);
    Task<List<DordaNix.Library.Api.Responses.ThemeResponse>> GetAlleBayThemesAsync(string customerId, string siteId);
    /// <summary>
    /// The result is a two-level dictionary from string to string to lists of Location, keyed only
    /// by customer and site.
    /// </summary>
    Task<Dictionary<string, Dictionary<string, List<DataAccess.Models.Shared.Location>>>> GetAllExcludeShipToLocationsAsync(string customerId, string siteId);
    Task<List<DataAccess.Models.AccountEntry>> GetAllFeesForItemId(string customerId, string eBayItemId);
    Task<List<DataAccess.Models.InvoiceTemplateTag>> GetInvoiceTemplateTagsAsync(string customerId);
    /// <summary>
    /// This is one of the few members without a customerId. The optional forceRefreshFromeBay
    /// parameter defaults to false, so callers that omit it get false.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ItemSpecificsResponse> GetAllItemSpecificsForSiteAndCategoryIdAsync(string siteId, string categoryId, bool forceRefreshFromeBay = false);
    Task<DordaNix.Library.Api.Responses.FoldersViewResponse> GetAllLeafLevelUserManagedFoldersForViewAsync(string customerId, ViewTypeEnum viewType);
    Task<List<DataAccess.Models.MemberMessage>> GetAllMemberMessagesForItemAsync(string customerId, string eBayItemId);
    Task<List<DataAccess.Models.WLPaymentPolicy>> GetAllPaymentPoliciesForeBayUserIdAndSiteIdAsync(string customerId, string eBayUserId, string siteId, bool includeCounts);
    /// <summary>
    /// Both the caller's customerId and a separate forCustomerId are passed, together with
    /// isDesktop. The GetCustomerById overload with forCustomerId follows the same pattern.
    /// </summary>
    Task<List<DataAccess.Models.PaymentReceived>> GetAllPaymentsReceivedFromCustomerAsync(string customerId, bool isDesktop, string forCustomerId);
    Task<List<DataAccess.Models.PaypalSubscription>> GetAllPaypalSubscriptionsForCustomerAsync(string customerId);
    /// <summary>
    /// Rate tables are read per eBayUserId with a RunTimeEnvironmentEnum, and unlike the other Get
    /// lists this read also takes employeeCustomerId.
    /// </summary>
    Task<List<DataAccess.Models.WLRateTable>> GetAllRateTables(string customerId,
        string employeeCustomerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<List<DataAccess.Models.WLReturnPolicy>> GetReturnPoliciesForSiteIdAndeBayUserIdAsync(string customerId, string eBayUserId, string siteId, bool includeCounts);
    Task<List<DataAccess.Models.eBayCategory>> GetAllRooteBayCategoriesForSiteAsync(string customerId, string siteId);
    Task<List<string>> GetAllShippingPackageTypesAsync(string customerId);
    Task<List<DataAccess.Models.WLFulfillmentPolicy>> GetFulfillmentPoliciesForeBayUserIdAndSiteIdAsync(string customerId, string eBayUserId, string siteId, bool includeCounts);
    Task<List<DordaNix.Library.Api.Responses.eBayShippingServiceResponse>> GetAllShippingServicesForSite(string customerId, string siteId, bool forDomestic);
    Task<Dictionary<string, List<DataAccess.NameAndValue>>> GetAllShipToLocations(string customerId, string siteId);
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetAllShopifyProductsAsync(
        string customerId, DordaNix.Library.Api.Requests.ShowShopifyProductsRequest request);
    Task<List<DordaNix.Library.Api.Responses.CustomerResponse>> GetAllStaffAccountsAsync(string customerId, bool isDesktop);
    Task<List<DataAccess.Models.StorageLocation>> GetAllStorageLocationsAsync(string customerId);
    Task<List<DataAccess.Models.StoreCategory>> GetAllStoreCategoriesForeBayUserIdAsync(string customerId, string eBayUserId);
    /// <summary>
    /// This is the only member whose input is a Customer model rather than an id. A caller must
    /// load the customer first, for example from the Customer property.
    /// </summary>
    Task<List<DataAccess.Models.StripeSubscription>> GetAllStripeSubscriptionsForCustomerAsync(DataAccess.Models.Customer customer);
    Task<List<DataAccess.Models.DescriptionTemplateTag>> GetUserDescriptionTemplateTagsAsync(string customerId);
    Task<List<DataAccess.Models.InvoiceTemplate>> GetUserInvoiceTemplatesAsync(string customerId);
    Task<List<DataAccess.Models.InvoiceTemplateTag>> GetUserInvoiceTemplateTagsAsync(string customerId);
    Task<List<DordaNix.Library.Api.Responses.ViewResponse>> GetAllViewsAsync(string customerId);
    /// <summary>
    /// Both filters are nullable, so a caller can pass null for viewType, systemOnly or both.
    /// </summary>
    Task<List<DordaNix.Library.Api.Responses.ViewResponse>> GetAllViewsForViewTypeAsync(string customerId, 
        ViewTypeEnum? viewType, bool? systemOnly);
    Task<DataAccess.Models.AutoListRule> GetAutoListRuleByIdAsync(string customerId, long id);
    Task<DataAccess.Models.AutoRelistRule> GetAutoRelistRuleByIdAsync(string customerId, long id);
    /// <summary>
    /// Editable fields come back grouped under string keys, each holding a list of ColumnProperty.
    /// The isTemplate flag selects between the listing and template field sets.
    /// </summary>
    Task<Dictionary<string, List<DataAccess.Models.Shared.ColumnProperty>>> GetBulkEditableFieldsForViewAsync(string customerId, bool isTemplate);
    Task<List<DordaNix.Library.Api.Responses.eBayCompatibilityResponse>> GetCompatibilities(
        string customerId, DordaNix.Library.Api.Requests.eBayCompatibilityRequest request);
    Task<DataAccess.Models.CompatibilitySet> GetCompatibilitySetByIdAsync(string customerId, long id);
    Task<DataAccess.Models.Consignor> GetConsignorByIdAsync(string customerId, long id);
    Task<DataAccess.Models.ConsignorPolicy> GetConsignorPolicyByIdAsync(string customerId, long id);
    Task<DataAccess.Models.SalesReport> GetConsignorReportAsync(string customerId, string employeeCustomerId, 
        DateTime? startDate, DateTime? endDate, string eBayUserId, long? consignorId, bool? onlyPaidConsignors);
    /// <summary>
    /// The two GetCustomerById overloads differ only by forCustomerId. Both return the customer
    /// response paired with the customer id of the account owner.
    /// </summary>
    Task<(DordaNix.Library.Api.Responses.CustomerResponse customer, 
        string ownerCustomerId)> GetCustomerById(string customerId, 
            string forCustomerId, bool isDesktop);
    /// <summary>
    /// This overload omits forCustomerId and otherwise matches the one above. Passing arguments in
    /// the wrong order can bind to the other overload only if the types line up.
    /// </summary>
    Task<(DordaNix.Library.Api.Responses.CustomerResponse customer,
        string ownerCustomerId)> GetCustomerById(string customerId, bool isDesktop);

    Task<DataAccess.Models.CustomField> GetCustomFieldByTypeAndNameAsync(string customerId, CustomFieldTypeEnum type, string name);
    Task<DataAccess.Models.CustomFieldGroup> GetCustomFieldGroupByGroupNameAsync(string customerId, string groupName);
    Task<DataAccess.Models.DescriptionTemplate> GetDescriptionTemplateByIdAsync(string customerId, long id);
    Task<DataAccess.Models.DescriptionTemplateTag> GetDescriptionTemplateTagByTagNameAsync(string customerId, string tagName);
    /// <summary>
    /// This member takes a versionInUse string alongside the customerId.
    /// </summary>
    Task<DataAccess.Models.Customer> GetDesktopCustomerByIdAsync(string customerId,
        string versionInUse);
    /// <summary>
    /// The two bools, redirectBackToWLOnline and forDesktop, are positional. Swapping them still
    /// compiles, so named arguments are the safer call form.
    /// </summary>
    Task<string> GetEbayOAuthLoginUrl(string customerId, string empCustomerId, bool redirectBackToWLOnline,
        bool forDesktop);
    Task<DataAccess.Models.eBayReturnPolicy> GeteBayReturnPolicyForSite(string customerId, string site);
    Task<DataAccess.Models.eBaySellerAccount> GeteBaySellerAccountAsync(string customerId, string id);
    Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> GetFeedbackAutomationRuleSettingsAsync(string customerId);
    /// <summary>
    /// Filters, folders and last searches are all looked up by ViewTypeEnum alone under the
    /// customer.
    /// </summary>
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetFiltersForViewAsync(string customerId, ViewTypeEnum viewType);
    Task<DordaNix.Library.Api.Responses.FoldersViewResponse> GetFoldersForViewAsync(string customerId, 
        ViewTypeEnum viewType);
    Task<DataAccess.Models.WLFulfillmentPolicy> GetFulfillmentPolicyByPolicyId(string customerId, string eBayUserId, string siteId, string policyId);
    /// <summary>
    /// The lookup accepts several identifiers side by side: a numeric id with isTemplate, an
    /// eBayItemId, applicationData and a uuid. A foredit flag comes last.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ListingResponse> GetListingByIdAsync(string customerId, long id,
        bool isTemplate, string eBayItemId, string applicationData, string uuid,
        bool foredit);
    /// <summary>
    /// Only the listing and transaction lists take populateAvailableValues. The search and sort
    /// property lists below have no such flag.
    /// </summary>
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailablePropertiesForListingViewAsync(string customerId,
        bool populateAvailableValues, bool isTemplate);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailablePropertiesForTransactionViewAsync(
        string customerId, bool populateAvailableValues);

    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSearchPropertiesForListingViewAsync(
        string customerId, bool isTemplate);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSearchPropertiesForShopifyViewAsync(
        string customerId);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSearchPropertiesForTransactionViewAsync(
        string customerId);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSortPropertiesForListingViewAsync(
        string customerId, bool isTemplate);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSortPropertiesForShopifyProductsViewAsync(
        string customerId);
    Task<List<DataAccess.Models.Shared.ColumnProperty>> GetListOfAvailableSortPropertiesForTransactionViewAsync(
        string customerId);
    /// <summary>
    /// The order is addressed by orderId and returned inside the general ApiResponse wrapper, as
    /// are the sales, sales tax and transaction queries.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetOrderDetails(string customerId,
        string employeeCustomerId, string orderId);
    Task<Dictionary<string, List<DataAccess.Models.eBayDetail>>> GetPaymentOptions(string customerId, string site);
    Task<DataAccess.Models.WLPaymentPolicy> GetPaymentPolicyByPolicyId(string customerId, string eBayUserId, string siteId, string policyId);
    Task<DataAccess.Models.Preferences> GetPreferencesAsync(string customerId);
    /// <summary>
    /// Compatibility property values need only the request, with no customerId.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.eBayCompatibilitySearchValueResponse> GetPropertyValues(DordaNix.Library.Api.Requests.eBayCompatibilitySearchValueRequest request);
    Task<DataAccess.Models.WLReturnPolicy> GetReturnPolicyByPolicyId(string customerId, string eBayUserId, string siteId, string policyId);
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetSalesReportAsync(string customerId, string employeeCustomerId,
        DateTime? startDate, DateTime? endDate, string eBayUserId, long? consignorId, bool? onlyPaidConsignors);
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetSalesTaxReportAsync(
        string customerId, DateTime? startDate, DateTime? endDate);
    Task<DataAccess.Models.ShopifyProduct> GetShopifyProductByIdAsync(string customerId, string id);
    Task<List<DataAccess.Models.ShopifyStore>> GetShopifyStoresAsync(string customerId, string storeName);
    Task<DataAccess.Models.StorageLocation> GetStorageLocationByIdAsync(string customerId, long locationId);
    /// <summary>
    /// Both this and ShowListingsAsync take an isCSLoggedIn flag next to the customer id. This one
    /// also takes employeeCustomerId.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetTransactionsAsync(
        string customerId, string employeeCustomerId, bool isCSLoggedIn, DordaNix.Library.Api.Requests.ShowSalesRequest request);
    /// <summary>
    /// Transactions can be fetched for a list of eBay item id strings. The result is an ApiResponse
    /// rather than a typed list.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ApiResponse> GetTransactionsByItemIds(
        string customerId, List<string> eBayItemIds);
    Task<DataAccess.Models.Folder> GetUserFolderByIdAsync(string customerId, long folderId);
    Task<DataAccess.Models.InvoiceTemplate> GetUserInvoiceTemplateByIdAsync(string customerId, long id);
    Task<DataAccess.Models.InvoiceTemplateTag> GetUserInvoiceTemplateTagByTagNameAsync(string customerId, string tagName);
    Task<DordaNix.Library.Api.Responses.ViewResponse> GetViewDetailsAsync(string customerId, 
        DordaNix.Library.Types.ViewTypeEnum viewType, string viewName, bool isSystem);
    

    /// <summary>
    /// Imports differ in result: orders yield a QueueMessage list, best offers a single
    /// QueueMessage, and listings nothing at all.
    /// </summary>
    Task<List<DataAccess.Models.QueueMessage>> ImportOrdersAsync(string customerId, 
        DordaNix.Library.Api.Requests.ImportOrdersRequest request, string activityLogId);
    Task<DataAccess.Models.QueueMessage> ImportBestOffers(string customerId, 
        string eBayUserId, DordaNix.Library.Types.RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId);

    Task ImportListingsAsync(string customerId, Requests.ImportListingsRequest request, string activityLogId);
    /// <summary>
    /// Importing Shopify products needs only the customerId, with no activity log id.
    /// </summary>
    Task ImportShopifyProductsAsync(
        string customerId);
    /// <summary>
    /// Feedback actions take a whole ActivityLog object rather than an activityLogId string.
    /// </summary>
    Task LeaveFeedback(string customerId, DordaNix.Library.Api.Requests.LeaveFeedbackRequest request, 
        DataAccess.Models.ActivityLog activityLog);
    Task<List<DataAccess.Models.Shared.WLBlobItem>> ListFilesInBlobStorage(string customerId);
    /// <summary>
    /// LoginAsync takes no customerId and returns a four-part tuple. That tuple is the login
    /// response, the IsUserInitiated flag (false when support logged in), and the owner's
    /// CustomerId and the logged-in EmployeeCustomerId.
    /// </summary>
    Task<(DordaNix.Library.Api.Responses.LoginResponse LoginResponse,
        bool IsUserInitiated, string CustomerId, 
        string EmployeeCustomerId)> LoginAsync(DordaNix.Library.Api.Requests.LoginRequest request, string csPwd);
    /// <summary>
    /// The paid amount is a decimal, and the payment method is a free string.
    /// </summary>
    Task MarkOrderAsPaid(string customerId, RunTimeEnvironmentEnum runTimeEnvironment, string orderId, 
        decimal amountPaid, string paymentMethod, string activityLogId);
    /// <summary>
    /// The environment selector and activityLogId travel with every order state change, both the
    /// paid and the shipped one.
    /// </summary>
    Task MarkOrderAsShipped(string customerId, RunTimeEnvironmentEnum runTimeEnvironment, string orderId, 
        DateTime dateShipped, string activityLogId);
    /// <summary>
    /// The callback is driven only by the state and code strings plus an ActivityLog, so no
    /// customerId is passed.
    /// </summary>
    Task<string> OAuthAcceptedCallbackUrl(string state, string code, DataAccess.Models.ActivityLog activityLog);

    /// <summary>
    /// Opting in is keyed by eBayUserId and environment, and the call returns no result.
    /// </summary>
    Task OptInToBusinessPolicies(string customerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<List<DataAccess.Models.ShopifyProduct>> PublishShopifyProduct(
        string customerId, DordaNix.Library.Api.Requests.PublishShopifyProductsRequest req);
    Task<List<DataAccess.Models.eBayCategory>> QueryeBayCategoriesForSiteAndIdAsync(string customerId, 
        DordaNix.Library.Types.QueryTypeEnum queryType, string siteId, string categoryId);
    /// <summary>
    /// Refreshes return a QueueMessage. RefreshCompatibilities, RefresheBayCategoriesAsync,
    /// RefresheBayDetailsAsync and RefresheBayThemesAndDesigns are keyed by eBaySiteId alone, with
    /// no customer id.
    /// </summary>
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshBusinessPoliciesAsync(
        string customerId, RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshCompatibilities(
        string eBaySiteId, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefresheBayCategoriesAsync(
        string eBaySiteId, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefresheBayDetailsAsync(
        string eBaySiteId, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefresheBayFees(
        string customerId, Library.Api.Requests.RefresheBayFeesRequest req, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefresheBayThemesAndDesigns(
        string eBaySiteId, string activityLogId);
    /// <summary>
    /// Here runTimeEnvironment is a plain string, as in RefreshStore and RefreshUserPreferences.
    /// RefreshBusinessPoliciesAsync and RefreshStoreCategoriesFromEbay take RunTimeEnvironmentEnum,
    /// so the value passed must suit each form.
    /// </summary>
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshFeedbackLeftByUser(
        string customerId, string eBayUserId, string runTimeEnvironment, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshFeedbackReceivedByUser(
        string customerId, string eBayUserId, string runTimeEnvironment, string activityLogId);
    /// <summary>
    /// The request parameter is declared nullable, so callers may pass null.
    /// ComputeFolderCountsAsync declares its request the same way.
    /// </summary>
    Task RefreshOrdersAsync(string customerId, DordaNix.Library.Api.Requests.RefreshSalesRequest? req, string activityLogId);
    Task<DataAccess.Models.QueueMessage> RefreshStore(string customerId, string runTimeEnvironment, string activityLogId);
    Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshStoreCategoriesFromEbay(
        string customerId, RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId);
    /// <summary>
    /// Unlike CreateStripeSubscription, this takes no request, only the customerId and the
    /// isDesktop flag.
    /// </summary>
    Task RefreshStripeSubscriptions(string customerId, bool isDesktop);
    Task<DataAccess.Models.QueueMessage> RefreshUserPreferences(string customerId,  string runTimeEnvironment, string activityLogId);
    Task<List<DataAccess.Models.QueueMessage>> RefreshUserSpecifiedListingsAsync(
        string customerId, DordaNix.Library.Api.Requests.RefreshListingsRequest req, string activityLogId);
    Task RemoveListingsFromFolderAsync(
        string customerId, DordaNix.Library.Api.Requests.RemoveListingsFromFolderRequest req);
    Task RemoveTransactionsFromFolderAsync(string customerId, 
        DordaNix.Library.Api.Requests.RemoveTransactionsFromFolderRequest request);
    /// <summary>
    /// Password reset and OTP sending are keyed by emailAddress, not customerId, and each takes
    /// isDesktop. The desktop variant adds csPwd.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ResetPasswordResponse> ResetPasswordAsync(
        string emailAddress, bool isDesktop);
    Task<DordaNix.Library.Api.Responses.ResetPasswordResponse> ResetPasswordForDesktopUserAsync(
        string emailAddress, string csPwd, bool isDesktop);
    /// <summary>
    /// The reply to a best offer comes back as the affected listing's ListingResponse.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.ListingResponse> RespondToBestOffer(
        string customerId, string employeeCustomerId, Library.Api.Requests.BestOfferResponseRequest request);
    Task RespondToMemberMessage(string customerId, 
        DordaNix.Library.Api.Requests.ResponseToMemberMessageRequest request, string activityLogId);
    /// <summary>
    /// Saving an account returns the same CloudinaryAccountResponse type as listing and deleting
    /// accounts.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.CloudinaryAccountResponse> SaveCloudinaryAccountAsync(string customerId, DordaNix.Library.Api.Requests.CloudinaryAccountRequest request);
    Task<DordaNix.Library.Api.Responses.ListingResponse> SaveListingAsync(
        string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.ListingRequest request, string activityLogId);
    /// <summary>
    /// This takes the same LinkShopifyStoreRequest type as GetShopifyOAuthUrl, and both return a
    /// ShopifyStore model.
    /// </summary>
    Task<DataAccess.Models.ShopifyStore> SaveShopifyStoreAsync(string customerId, 
        DordaNix.Library.Api.Requests.LinkShopifyStoreRequest request);
    Task<DordaNix.Library.Api.Responses.SendEmailResponse> SendEmail(
        string customerId, DordaNix.Library.Api.Requests.SendEmailRequest request);
    Task SendEmailBroadcast(string customerId, DordaNix.Library.Api.Requests.SendEmailBroadcastRequest request);
    Task<DordaNix.Library.Api.Responses.ContactUsResponse> SendEmailToSupport(
        string customerId, DordaNix.Library.Api.Requests.ContactUsRequest request);
    Task<DordaNix.Library.Api.Responses.ResetPasswordOTPResponse> SendOtpForPasswordResetAsync(
        string emailAddress, bool isDesktop);
    /// <summary>
    /// Sending to Shopify returns QueueMessage records, while PublishShopifyProduct returns the
    /// product models.
    /// </summary>
    Task<List<DataAccess.Models.QueueMessage>> SendToShopifyAsync(
        string customerId, DordaNix.Library.Api.Requests.SendToShopifyRequest req);
    Task<DordaNix.Library.Api.Responses.ApiResponse> ShowListingsAsync(
        string customerId, bool isCSLoggedIn, DordaNix.Library.Api.Requests.ShowListingsRequest request);
    /// <summary>
    /// SubmitListingsAsync and UndoChangesToListingsAsync both return a KeyValuePair whose key is a
    /// single string and whose value is a list of strings.
    /// </summary>
    Task<KeyValuePair<string, List<string>>> SubmitListingsAsync(
        string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.SubmitListingsRequest req, string activityLogId);
    Task TweetListingsAsync(string customerId, string employeeCustomerId, Requests.TweetListingsRequest req);
    Task<KeyValuePair<string, List<string>>> UndoChangesToListingsAsync(string customerId, 
        DordaNix.Library.Api.Requests.UndoChangesListingsRequest req);
    /// <summary>
    /// Both costs are nullable decimals, so a caller can pass null for either one.
    /// </summary>
    Task UpdateActualCosts(string customerId, string orderId, decimal? actualShippingCost,
        decimal? actualHandlingCost);
    Task<DataAccess.Models.AutoListRule> UpdateAutoListRuleAsync(string customerId, string employeeCustomerId,
        long id, DordaNix.Library.Api.Requests.AutoListRuleRequest request);
    Task<DataAccess.Models.AutoRelistRule> UpdateAutoRelistRuleAsync(string customerId, string employeeCustomerId,
        long id, DordaNix.Library.Api.Requests.AutoRelistRuleRequest request);
    Task<DataAccess.Models.CompatibilitySet> UpdateCompatibilitySetAsync(string customerId, 
        long id, DordaNix.Library.Api.Requests.CompatibilitySetRequest request);
    Task<DataAccess.Models.Consignor> UpdateConsignorAsync(string customerId, 
        long id, DordaNix.Library.Api.Requests.ConsignorRequest request);
    Task<DataAccess.Models.ConsignorPolicy> UpdateConsignorPolicyAsync(string customerId, 
        long id, DordaNix.Library.Api.Requests.ConsignorPolicyRequest request);
    /// <summary>
    /// The web and desktop update members take the same request type and return the same response
    /// type, so only the method chosen separates the two paths.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.UpdateCustomerResponse> UpdateCustomerAsync(
        string customerId, DordaNix.Library.Api.Requests.UpdateCustomerRequest request);
    Task<DordaNix.Library.Api.Responses.UpdateCustomerResponse> UpdateDesktopCustomerAsync(
        string customerId, DordaNix.Library.Api.Requests.UpdateCustomerRequest request);
    Task<DataAccess.Models.CustomField> UpdateCustomFieldAsync(string customerId,
        CustomFieldTypeEnum type, string name, DordaNix.Library.Api.Requests.CustomFieldRequest request);
    /// <summary>
    /// Unlike DeleteCustomFieldGroupAsync and GetCustomFieldGroupByGroupNameAsync, which take
    /// groupName, this update takes no separate key.
    /// </summary>
    Task<DataAccess.Models.CustomFieldGroup> UpdateCustomFieldGroupAsync(string customerId,
        DordaNix.Library.Api.Requests.CustomFieldGroupRequest request);
    Task<DataAccess.Models.DescriptionTemplate> UpdateDescriptionTemplateAsync(string customerId, 
        string employeeCustomerId, long id, DordaNix.Library.Api.Requests.DescriptionTemplateRequest request);
    Task<DataAccess.Models.DescriptionTemplateTag> UpdateDescriptionTemplateTagAsync(string customerId, 
        string employeeCustomerId, string tagName, DordaNix.Library.Api.Requests.DescriptionTemplateTagRequest request);
    
    
    /// <summary>
    /// Site configuration is read by GetAlleBaySitesConfiguredAsync and written here, and both
    /// return eBaySiteResponse.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.eBaySiteResponse> UpdateeBaySitesConfiguredAsync(
        string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.eBaySiteRequest request);
    Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> UpdateFeedbackAutomationRuleSettingsAsync(
        string customerId, DordaNix.Library.Api.Requests.FeedbackAutomationRuleRequest request);
    /// <summary>
    /// A folder update carries its long folderId separately from the EditFolderRequest, and the
    /// acting employeeCustomerId is passed too.
    /// </summary>
    Task<DataAccess.Models.Folder> UpdateFolderAsync(
        string customerId, string employeeCustomerId, long folderId, DordaNix.Library.Api.Requests.EditFolderRequest request);
    Task<DataAccess.Models.WLFulfillmentPolicy> UpdateFulfillmentPolicy(string customerId, 
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment,
        DataAccess.Models.WLFulfillmentPolicy request, DataAccess.Models.ActivityLog activityLog);
    Task UpdateListingsFromCsv(string customerId, string employeeCustomerId, Requests.UpdateListingsFromCsvRequest request, string activityLogId);
    /// <summary>
    /// Picture updates report through activityLogId and return no result.
    /// </summary>
    Task UpdatePictures(string customerId,
        DordaNix.Library.Api.Requests.UpdateListingPicturesRequest request, string activityLogId);
    Task<DataAccess.Models.WLPaymentPolicy> UpdatePaymentPolicy(string customerId,
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, DataAccess.Models.WLPaymentPolicy request, DataAccess.Models.ActivityLog activityLog);
    /// <summary>
    /// Preferences are read by customerId alone but updated with employeeCustomerId as well.
    /// </summary>
    Task<DataAccess.Models.Preferences> UpdatePreferencesAsync(string customerId, 
        string employeeCustomerId,
        DordaNix.Library.Api.Requests.PreferencesRequest request);
    Task<DataAccess.Models.WLReturnPolicy> UpdateReturnPolicy(string customerId,
        string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, DataAccess.Models.WLReturnPolicy request, DataAccess.Models.ActivityLog activityLog);
    Task UpdateShopifyProductPicturesAsync(string customerId, 
        DordaNix.Library.Api.Requests.UpdateShopifyProductPicturesRequest request);
    /// <summary>
    /// The account to change is staffAccountCustomerId, under the owner's customerId, and isDesktop
    /// comes last.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.CustomerResponse> UpdateStaffAccountAsync(string customerId, string staffAccountCustomerId,
        Library.Api.Requests.UpdateStaffAccountRequest request, bool isDesktop);
    /// <summary>
    /// Unlike DeleteStorageLocationAsync and GetStorageLocationByIdAsync, which take locationId,
    /// this update takes only the request.
    /// </summary>
    Task<DataAccess.Models.StorageLocation> UpdateStorageLocationAsync(string customerId, DordaNix.Library.Api.Requests.StorageLocationRequest request);
    /// <summary>
    /// Tracking is attached per orderLineItemId, not per orderId as in MarkOrderAsShipped.
    /// </summary>
    Task UpdateTrackingInfo(string customerId, string orderLineItemId,
        DordaNix.Library.Api.Requests.TrackingInfoRequest trackingInfoRequest, string activityLogId);
    Task<DataAccess.Models.InvoiceTemplate> UpdateUserInvoiceTemplateAsync(string customerId, string employeeCustomerId, long id,
        DordaNix.Library.Api.Requests.InvoiceTemplateRequest request);
    Task<DataAccess.Models.InvoiceTemplateTag> UpdateUserInvoiceTemplateTagAsync(string customerId, 
        string employeeCustomerId, string tagName, DordaNix.Library.Api.Requests.InvoiceTemplateTagRequest request);
    Task<DordaNix.Library.Api.Responses.ViewResponse> UpdateViewAsync(string customerId,
        DordaNix.Library.Types.ViewTypeEnum viewType, string viewName,
        DordaNix.Library.Api.Requests.ViewRequest request);
    /// <summary>
    /// UploadImage takes the same single UploadFileRequest type, and UploadImages takes the plural
    /// UploadFilesRequest. Each returns its own response type.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.UploadFileResponse> UploadFilesToBlobStorage(string customerId, 
        DordaNix.Library.Api.Requests.UploadFileRequest request);
    Task<DordaNix.Library.Api.Responses.UploadPictureResponse> UploadImage(string customerId, 
        DordaNix.Library.Api.Requests.UploadFileRequest request);
    Task<DordaNix.Library.Api.Responses.UploadPicturesResponse> UploadImages(string customerId, 
        DordaNix.Library.Api.Requests.UploadFilesRequest request);
    Task<List<DataAccess.Models.QueueMessage>> VerifyListingsAsync(
        string customerId, DordaNix.Library.Api.Requests.VerifyListingsRequest req, string activityLogId);
    /// <summary>
    /// The result is an unnamed pair of strings, and activityLog is optional with a default of
    /// null.
    /// </summary>
    Task<(string, string)> GeteBayAccessTokenAsync(string customerId, string employeeCustomerId, 
        string code, DataAccess.Models.ActivityLog activityLog = null);

    Task<DataAccess.Models.ShopifyStore> GetShopifyOAuthUrl(string customerId, DordaNix.Library.Api.Requests.LinkShopifyStoreRequest request);
    /// <summary>
    /// The quantity is an int, and processInRealTime is a plain bool flag.
    /// </summary>
    Task UpdateQtySold(string customerId, long listingId, int qtySold, bool processInRealTime);
    Task<string> ExportConsignorReportToExcelAsync(string customerId, string employeeCustomerId, 
        DateTime? startDate, DateTime? endDate, string eBayUserId, long? consignorId, bool? onlyPaidConsignors);
    Task<DordaNix.Library.Api.Responses.ViewTypeResponse> GetAllAvailableViewTypes(string customerId);

    Task<List<DordaNix.Library.Api.Responses.eBaySellerAccountNeedingReauthResponse>> GetAlleBaySellerAccountsNeedingReauthAsync(string customerId);
    Task<long> GetCountOfActiveListingsAsync(string customerId);
    /// <summary>
    /// GetFolderCountsAsync returns counts for the request. ComputeFolderCountsAsync returns
    /// nothing and logs under activityLogId, with a nullable request.
    /// </summary>
    Task<DordaNix.Library.Api.Responses.GetFolderCountsResponse> GetFolderCountsAsync(
        string customerId, DordaNix.Library.Api.Requests.GetFolderCountsRequest request);
    Task ComputeFolderCountsAsync(string customerId, DordaNix.Library.Api.Requests.ComputeFolderCountsRequest? request, 
        string activityLogId);
    /// <summary>
    /// Adding to and removing from the waiting-to-upload folder both take
    /// AddListingsToFolderRequest and return long.
    /// </summary>
    Task<long> AddListingsToWaitingToUploadFolderAsync(string customerId, DordaNix.Library.Api.Requests.AddListingsToFolderRequest request);
    /// <summary>
    /// The first parameter is named v, where the sibling add member uses customerId. Calls that use
    /// named arguments must spell it v.
    /// </summary>
    Task<long> RemoveListingsFromWaitingToUploadFolderAsync(string v, 
        Library.Api.Requests.AddListingsToFolderRequest request);
    Task<DataAccess.Models.Shared.SearchModel> GetLastSearchForView(string customerId, 
        DordaNix.Library.Types.ViewTypeEnum viewType);
    /// <summary>
    /// This matches GetLastSearchForView in types, but its first parameter is named v.
    /// </summary>
    Task<DataAccess.Models.Shared.SearchModel> GetLastSingleSearchForView(string v, 
        DordaNix.Library.Types.ViewTypeEnum viewType);
    /// <summary>
    /// This takes the same SalesReportRequest type as GenerateSalesReportAsync, but it needs
    /// employeeCustomerId and returns a string where the other returns nothing.
    /// </summary>
    Task<string> GenerateConsignorStatement(string customerId, string employeeCustomerId, 
        DordaNix.Library.Api.Requests.SalesReportRequest request);
}
