/*
 * Declares the contract that front-end code uses to reach the back-end API. It covers listings and
 * templates, folders, layouts, orders and transactions, policies, reports, accounts and
 * subscriptions. Every operation is asynchronous and returns Task<ApiResponse>, so callers await
 * each call and read one shared response type rather than a result type per operation. HasToken is
 * the only member that is not an operation, and the interface sets no call order between its
 * members.
 */
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Helpers;

/// <summary>
/// Any member added here must be supplied by every implementing class, because none of these
/// members has a default body. Front-end code that depends on this interface rather than a concrete
/// class can then receive any implementation through dependency injection.
/// </summary>
public interface IApiHelperForFrontEnd{
    /// <summary>
    /// Only a getter is required, so an implementing class may still give the property a setter of
    /// its own. Code that holds this interface type can only read it.
    /// </summary>
    public bool HasToken { get;  }
    /// <summary>
    /// The three add-to-folder methods share one shape: explicit ids, the target folder, an
    /// allSelected flag and a query string. Listing and template ids are long, but transaction ids
    /// are string. The Async suffix on the transaction variant marks no difference, since every
    /// member here returns a Task.
    /// </summary>
    Task<ApiResponse> AddListingsToFolder(List<long> objIds, long folderId, bool allSelected, string query);
    Task<ApiResponse> AddTransactionsToFolderAsync(List<string> objIds, long folderId, bool allSelected, string query);
    Task<ApiResponse> AddTemplatesToFolder(List<long> objIds, long folderId, bool allSelected, string query);
    /// <summary>
    /// The BulkChangeRequest carries everything the call needs, so the fields being changed must be
    /// set on that request before the call.
    /// </summary>
    Task<ApiResponse> BulkChangeListings(BulkChangeRequest request);
    Task<ApiResponse> CancelSubscription(SubscriptionCancellationRequest request);
    Task<ApiResponse> ChangePassword(ChangePasswordRequest request);
    Task<ApiResponse> ContactUs(ContactUsRequest request);
    Task<ApiResponse> CreateAutoListRule(AutoListRuleRequest req);
    Task<ApiResponse> CreateAutoRelistRule(AutoRelistRuleRequest req);
    Task<ApiResponse> CreateCloudinaryAccount(CloudinaryAccountRequest request);
    Task<ApiResponse> CreateCompatibilitySet(CompatibilitySetRequest request);
    Task<ApiResponse> CreateCustomer(RegisterRequest request);
    Task<ApiResponse> CreateCustomField(string cfType, string cfName, CustomFieldRequest request);
    Task<ApiResponse> CreateCustomFieldGroups(CustomFieldGroupRequest request);
    Task<ApiResponse> CreateDescriptionTemplate(DescriptionTemplateRequest request);
    Task<ApiResponse> CreateDescriptionTemplateTag(DescriptionTemplateTagRequest request);
    Task<ApiResponse> CreateFolder(AddFolderRequest request);
    Task<ApiResponse> CreateInvoiceTemplate(InvoiceTemplateRequest request);
    Task<ApiResponse> CreateInvoiceTemplateTag(InvoiceTemplateTagRequest request);
    Task<ApiResponse> CreateListing(ListingRequest request);
    /// <summary>
    /// CreateListings and CreateListingTemplates accept the same request type,
    /// CreateListingTemplatesFromListingsRequest. A change to that class affects both operations.
    /// </summary>
    Task<ApiResponse> CreateListings(CreateListingTemplatesFromListingsRequest request);
    Task<ApiResponse> CreateListingsFromCsv(CreateListingsFromCsvRequest request);
    Task<ApiResponse> CreateListingTemplates(CreateListingTemplatesFromListingsRequest request);
    /// <summary>
    /// The policy create and update methods put RunTimeEnvironmentEnum first and the policy object
    /// second. The matching delete methods put the environment last.
    /// </summary>
    Task<ApiResponse> CreatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy);
    Task<ApiResponse> CreateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy);
    Task<ApiResponse> CreateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy);
    Task<ApiResponse> CreateStaffAccount(CreateStaffAccountRequest request);
    Task<ApiResponse> CreateStorageLocation(StorageLocationRequest request);
    Task<ApiResponse> CreateStripeSubscription(SubscriptionRequest request);
    Task<ApiResponse> DeleteActivityLogs(DeleteActivityLogsRequest request);
    Task<ApiResponse> DeleteAutoListRule(long ruleId);
    Task<ApiResponse> DeleteAutoRelistRule(long ruleId);
    Task<ApiResponse> DeleteConsignor(long consignorId);
    Task<ApiResponse> DeleteConsignorPolicy(long consignorPolicyId);
    Task<ApiResponse> DeleteCustomField(string cfType, string cfName);
    Task<ApiResponse> DeleteCustomFieldGroup(string cFGroupName);
    Task<ApiResponse> DeleteDescriptionTemplate(long templateId);
    Task<ApiResponse> DeleteDescriptionTemplateTag(string tagName);
    Task<ApiResponse> DeleteFolder(long folderId);
    Task<ApiResponse> DeleteInvoiceTemplate(long templateId);
    Task<ApiResponse> DeleteInvoiceTemplateTag(string tagName);
    Task<ApiResponse> DeleteLayout(string viewType, string viewName);
    Task<ApiResponse> DeleteListings(DeleteListingsRequest request);
    /// <summary>
    /// The user id, site id and policy id are all strings, so arguments passed in the wrong order
    /// still compile. Named arguments keep these three delete methods and the three policy getters
    /// from being called with their values swapped.
    /// </summary>
    Task<ApiResponse> DeletePaymentPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> DeleteReturnPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> DeleteSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, string eBayUserId, long promotionalSaleId);
    Task<ApiResponse> DeleteShippingPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> DeleteStaffAccount(string customerId);
    /// <summary>
    /// Deleting a storage location takes both the location id and a full StorageLocationRequest, so
    /// callers must build a request object even for a delete.
    /// </summary>
    Task<ApiResponse> DeleteStorageLocation(long locationId, StorageLocationRequest request);
    Task<ApiResponse> DeLinkShopifyStore(string shopifyStoreName);
    Task<ApiResponse> DuplicateListings(DuplicateListingsRequest request);
    Task<ApiResponse> EndListings(EndListingsRequest request);
    Task<ApiResponse> EndTrial(EndTrialRequest request);
    Task<ApiResponse> ExportSalesReport(SalesReportRequest request);
    Task<ApiResponse> ExportConsignorReport(SalesReportRequest request);
    Task<ApiResponse> ExportToExcel(ExportListingsRequest request);
    Task<ApiResponse> ExportTransactions(ExportTransactionsRequest request);
    Task<ApiResponse> FindProducts(FindProductsRequest request);
    Task<ApiResponse> GenerateBarCodes(GenerateBarCodesRequest request);
    Task<ApiResponse> GenerateInvoices(GenerateInvoicesRequest req);
    /// <summary>
    /// GeneratePickTicket is one of the few operations that takes no arguments at all.
    /// </summary>
    Task<ApiResponse> GeneratePickTicket();
    Task<ApiResponse> GetActivityLogs(GetActivityLogsRequest request);
    Task<ApiResponse> GetAllCompatibilitySets();
    Task<ApiResponse> GetAllDomesticShippingServicesForSite(string site);
    Task<ApiResponse> GetAllFeesForItem(string eBayItemId);
    Task<ApiResponse> GetAllIntlShippingServicesForSite(string site);
    Task<ApiResponse> GetAllLocationsToExclude(string site);
    Task<ApiResponse> GetAllPackageTypes();
    Task<ApiResponse> GetAllPaymentsMadeByCustomer();
    Task<ApiResponse> GetAllPayPalSubscriptions();
    Task<ApiResponse> GetAllRateTables(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> GetAllShipToLocations(string site);
    Task<ApiResponse> GetAllStripeSubscriptions();
    Task<ApiResponse> GetAllTransactionsForItem(string eBayItemId);
    Task<ApiResponse> GetAllTransactionsForOrder(string orderId);
    Task<ApiResponse> GetAutoListRules();
    Task<ApiResponse> GetAutoRelistRules();
    Task<ApiResponse> GetCategoriesForSite(string siteId);
    Task<ApiResponse> GetCategoryChildren(string siteId, string categoryId);
    Task<ApiResponse> GetCategoryDetails(string siteId, string categoryId);
    Task<ApiResponse> GetCloudinaryAccount();
    Task<ApiResponse> GetCompatibilities(eBayCompatibilityRequest request);
    Task<ApiResponse> GetCompatibilitySearchNames(string siteId, string compatibleVehicleType);
    Task<ApiResponse> GetCompatibilitySearchValues(eBayCompatibilitySearchValueRequest request);
    Task<ApiResponse> GetConsignorPolicies();
    Task<ApiResponse> GetConsignorReport(SalesReportRequest request);
    Task<ApiResponse> GetConsignors();
    Task<ApiResponse> GetCountries();
    Task<ApiResponse> GetCustomer();
    Task<ApiResponse> GetCustomFieldGroups();
    /// <summary>
    /// GetCustomFields is overloaded. A call with no arguments binds to this version, and passing a
    /// CustomFieldTypeEnum selects the next one.
    /// </summary>
    Task<ApiResponse> GetCustomFields();
    Task<ApiResponse> GetCustomFields(CustomFieldTypeEnum ForCustomFieldType);
    Task<ApiResponse> GetDescriptionTemplate(long id);
    Task<ApiResponse> GetDescriptionTemplates();
    Task<ApiResponse> GetDescriptionTemplateTags();
    Task<ApiResponse> GetDomesticHandlingTimes(string siteId);
    Task<ApiResponse> GetDurations(string siteId, string categoryId);
    Task<ApiResponse> GeteBayOAuthLoginUrl();
    Task<ApiResponse> GeteBayReturnPolicyForSite(string site);
    Task<ApiResponse> GetFeedbackAutomationRules();
    /// <summary>
    /// Folders can be fetched three ways: the generic GetFolders(ViewTypeEnum), the per-view
    /// methods that follow, and GetListOfFoldersForView further down. An implementer has to provide
    /// all of them.
    /// </summary>
    Task<ApiResponse> GetFolders(ViewTypeEnum viewType);
    Task<ApiResponse> GetFoldersForListingTemplateView();
    Task<ApiResponse> GetFoldersForListingView();
    Task<ApiResponse> GetFoldersForSalesView();
    Task<ApiResponse> GetInvoiceTemplate(long templateId);
    Task<ApiResponse> GetInvoiceTemplates();
    Task<ApiResponse> GetInvoiceTemplateTags();
    /// <summary>
    /// When this method is called through the interface, the default of false declared here is the
    /// one used, whatever default the implementing class declares. C# takes optional defaults from
    /// the static type of the call target.
    /// </summary>
    Task<ApiResponse> GetItemSpecifics(string siteId, string categoryId, bool forceRefreshFromeBay = false);
    /// <summary>
    /// The isSystem flag is passed together with the view type and name, so two layouts with the
    /// same name can be told apart only by this flag.
    /// </summary>
    Task<ApiResponse> GetLayoutDetails(ViewTypeEnum viewType, string viewName, bool isSystem);
    Task<ApiResponse> GetLayoutsForListingTemplateView();
    Task<ApiResponse> GetLayoutsForTransactionView();
    Task<ApiResponse> GetListingByeBayItemId(string eBayItemId);
    /// <summary>
    /// The foredit flag defaults to false here. The same rule about interface defaults applies to
    /// this method and to the template variant below.
    /// </summary>
    Task<ApiResponse> GetListingByListingId(long listingId, bool foredit = false);
    Task<ApiResponse> GetListingDescriptionPreview(long id, bool isTemplate);
    Task<ApiResponse> GetListings(ShowListingsRequest request);
    Task<ApiResponse> GetListingTemplateByListingTemplateId(long listingTemplateId, bool foredit = false);
    Task<ApiResponse> GetListingTemplates();
    Task<ApiResponse> GetListOfBulkEditFieldsForListingTemplateView();
    Task<ApiResponse> GetListOfBulkEditFieldsForListingView();
    Task<ApiResponse> GetListOfeBayAccounts();
    Task<ApiResponse> GetListOfFoldersForShopifyView();
    Task<ApiResponse> GetListOfFoldersForView(ViewTypeEnum viewType);
    Task<ApiResponse> GetListOfLayoutColumnsForViewType(ViewTypeEnum viewType);
    Task<ApiResponse> GetListOfLayoutsForListingView();
    Task<ApiResponse> GetListOfLayoutsForShopifyView();
    Task<ApiResponse> GetListOfLayoutsForViewType(ViewTypeEnum viewType);
    Task<ApiResponse> GetSearchFieldsForListingTemplateView();
    Task<ApiResponse> GetListOfSites();
    Task<ApiResponse> GetListOfSortFieldsForShopifyView();
    Task<ApiResponse> GetMemberMessagesForItem(string eBayItemId);
    Task<ApiResponse> GetPaymentOptionsForSite(string siteId);
    Task<ApiResponse> GetPaymentPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts);
    Task<ApiResponse> GetPaymentPolicy(string eBayUserId, string eBaySiteId, string policyId);
    Task<ApiResponse> GetPreferences();
    Task<ApiResponse> GetReturnPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts);
    Task<ApiResponse> GetReturnPolicy(string eBayUserId, string eBaySiteId, string policyId);
    Task<ApiResponse> GetSalePromotions();
    Task<ApiResponse> GetSalesReport(SalesReportRequest request);
    Task<ApiResponse> GetSalesTaxReport(SalesReportRequest request);
    Task<ApiResponse> GetSasUrlForPicturesContainer();
    Task<ApiResponse> GetSearchFieldsForListingView();
    Task<ApiResponse> GetSearchFieldsForShopifyView();
    Task<ApiResponse> GetSearchFieldsForTransactionView();
    Task<ApiResponse> GetShippingDiscountProfiles(string eBayUserId, string siteId, bool includeCounts);
    Task<ApiResponse> GetShippingPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts);
    Task<ApiResponse> GetShippingPolicy(string eBayUserId, string eBaySiteId, string policyId);
    Task<ApiResponse> GetShopifyOAuthUrl(LinkShopifyStoreRequest request);
    Task<ApiResponse> GetShopifyProductByProductId(string shopifyProductId);
    Task<ApiResponse> GetShopifyStoreAccessToken(GetShopifyStoreAccessTokenRequest request);
    Task<ApiResponse> GetShopifyStores();
    Task<ApiResponse> GetSortFieldsForListingTemplatesView();
    Task<ApiResponse> GetSortFieldsForListingView();
    Task<ApiResponse> GetSortFieldsForTransactionView();
    Task<ApiResponse> GetStaffAccounts();
    Task<ApiResponse> GetStorageLocations();
    Task<ApiResponse> GetStoreCategories(string eBayUserId);
    Task<ApiResponse> GetTransactions(ShowSalesRequest request);
    Task<ApiResponse> GetUserDefinedDescriptionTemplateTags();
    Task<ApiResponse> GetUserDefinedInvoiceTemplateTags();
    /// <summary>
    /// Both arguments are strings, and their names follow the OAuth 2.0 authorization-code response
    /// parameters. State must come first and code second, because swapping them still compiles.
    /// </summary>
    Task<ApiResponse> HandleEbayOauthAccepted(string state, string code);
    Task<ApiResponse> ImportBestOffers(string account, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> ImportListings(ImportListingsRequest request);
    Task<ApiResponse> ImportOrders(ImportOrdersRequest request);
    Task<ApiResponse> ImportShopifyProducts();
    Task<ApiResponse> LeaveFeedback(LeaveFeedbackRequest req);
    Task<ApiResponse> Login(LoginRequest request);
    /// <summary>
    /// The amount is a decimal, which avoids binary rounding of money values. The payment method is
    /// free text, not an enum.
    /// </summary>
    Task<ApiResponse> MarkOrderAsPaid(RunTimeEnvironmentEnum runTimeEnvironment, string orderId, decimal amountPaid, string paymentMethod);
    Task<ApiResponse> MarkOrderAsShipped(RunTimeEnvironmentEnum runTimeEnvironment, string orderId, DateTime shippedOn);
    Task<ApiResponse> OptInToBusinessPolicies(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> PublishShopifyProduct(PublishShopifyProductsRequest request);
    Task<ApiResponse> RefreshCategories(string site);
    Task<ApiResponse> RefreshCompatibilities(string site);
    Task<ApiResponse> RefresheBayDetails(string site);
    Task<ApiResponse> RefresheBayFees(RefresheBayFeesRequest request);
    Task<ApiResponse> RefreshFeedbackLeft(string account, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> RefreshFeedbackReceived(string account, RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> RefreshListings(RefreshListingsRequest request);
    /// <summary>
    /// RefreshOrders takes the environment first and then the same ids, allSelected and query
    /// triple used by the folder methods. Order ids are strings here.
    /// </summary>
    Task<ApiResponse> RefreshOrders(RunTimeEnvironmentEnum runTimeEnvironment, List<string> orderIds, bool allSelected, string query);
    /// <summary>
    /// Archiving and its reverse share this single method, with the toArchive flag passed as the
    /// last argument.
    /// </summary>
    Task<ApiResponse> ArchiveOrders(List<string> orderIds, bool allSelected, string query, bool toArchive);
    Task<ApiResponse> RefreshPolicies(RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> RefreshStoreCategories(RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> RefreshStripeSubscriptions();
    Task<ApiResponse> RefreshThemes(string site);
    Task<ApiResponse> RefreshUserPreferences(RunTimeEnvironmentEnum runTimeEnvironment);
    Task<ApiResponse> ReGenerateInvoices(GenerateInvoicesRequest req);
    Task<ApiResponse> RemoveAccount(string userId);
    /// <summary>
    /// The remove-from-folder methods mirror the add methods above them in parameter order and id
    /// types.
    /// </summary>
    Task<ApiResponse> RemoveListingsFromFolder(List<long> objIds, long folderId, bool allSelected, string query);
    Task<ApiResponse> RemoveTransactionsFromFolder(List<string> objIds, long folderId, bool allSelected, string query);
    Task<ApiResponse> RemoveTemplatesFromFolder(List<long> objIds, long folderId, bool allSelected, string query);
    Task<ApiResponse> ResetPassword(ResetPasswordRequest request);
    Task<ApiResponse> ResetPasswordOTP(ResetPasswordOTPRequest request);
    Task<ApiResponse> RespondToBestOffer(BestOfferResponseRequest request);
    Task<ApiResponse> RespondToMemberMessageForItem(ResponseToMemberMessageRequest request);
    /// <summary>
    /// The consignor id is passed as a separate argument alongside the request. The consignor
    /// policy save method follows the same pattern.
    /// </summary>
    Task<ApiResponse> SaveConsignor(ConsignorRequest request, long consignorId);
    Task<ApiResponse> SaveConsignorPolicy(ConsignorPolicyRequest request, long consignorPolicyId);
    /// <summary>
    /// The createNew flag is part of the signature, so the same ViewRequest is sent whether or not
    /// a new layout is wanted.
    /// </summary>
    Task<ApiResponse> SaveLayout(ViewRequest request, bool createNew);
    Task<ApiResponse> SaveSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, SalePromotionRequest req);
    Task<ApiResponse> SendToShopify(SendToShopifyRequest request);
    Task<ApiResponse> ShowShopifyProducts(ShowShopifyProductsRequest request);
    Task<ApiResponse> SubmitListings(SubmitListingsRequest request);
    Task<ApiResponse> TweetListings(TweetListingsRequest request);
    Task<ApiResponse> UndoChangesToListings(UndoChangesListingsRequest request);
    /// <summary>
    /// Both cost values are decimals and come after the order id. They are easy to swap, since the
    /// two share a type.
    /// </summary>
    Task<ApiResponse> UpdateActualCostsForOrder(string orderId, decimal actualShippingCost, decimal actualHandlingCost);
    Task<ApiResponse> UpdateAutoListRule(long ruleId, AutoListRuleRequest req);
    Task<ApiResponse> UpdateAutoRelistRule(long ruleId, AutoRelistRuleRequest req);
    Task<ApiResponse> UpdateCustomer(UpdateCustomerRequest request);
    Task<ApiResponse> UpdateCustomField(string cfType, string cfName, CustomFieldRequest request);
    Task<ApiResponse> UpdateCustomFieldGroups(CustomFieldGroupRequest request);
    Task<ApiResponse> UpdateDescriptionTemplate(long templateId, DescriptionTemplateRequest request);
    Task<ApiResponse> UpdateDescriptionTemplateTag(string tagName, DescriptionTemplateTagRequest request);
    Task<ApiResponse> UpdateeBaySites(eBaySiteRequest request);
    Task<ApiResponse> UpdateFeedbackAutomationRules(FeedbackAutomationRuleRequest request);
    Task<ApiResponse> UpdateFolder(long folderId, EditFolderRequest request);
    Task<ApiResponse> UpdateInvoiceTemplate(long templateId, InvoiceTemplateRequest request);
    Task<ApiResponse> UpdateInvoiceTemplateTag(string tagName, InvoiceTemplateTagRequest request);
    Task<ApiResponse> UpdateListing(ListingRequest request);
    Task<ApiResponse> UpdateListingPictures(UpdateListingPicturesRequest request);
    Task<ApiResponse> UpdateListingsFromCsv(UpdateListingsFromCsvRequest request);
    Task<ApiResponse> UpdatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy);
    Task<ApiResponse> UpdatePreferences(PreferencesRequest request);
    Task<ApiResponse> UpdateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy);
    Task<ApiResponse> UpdateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy);
    Task<ApiResponse> UpdateShopifyProductPictures(UpdateShopifyProductPicturesRequest request);
    Task<ApiResponse> UpdateStaffAccount(string customerId, UpdateStaffAccountRequest request);
    Task<ApiResponse> UpdateStorageLocation(long locationId, StorageLocationRequest request);
    /// <summary>
    /// Tracking info is keyed by an order line item id, a string, rather than by an order id.
    /// </summary>
    Task<ApiResponse> UpdateTrackingInfo(string orderLineItemId, TrackingInfoRequest trackingInfoRequest);
    /// <summary>
    /// UploadFile and UploadImage accept the same UploadFileRequest type, so callers must choose
    /// the intended operation by which method they call.
    /// </summary>
    Task<ApiResponse> UploadFile(UploadFileRequest request);
    Task<ApiResponse> UploadImage(UploadFileRequest request);
    Task<ApiResponse> VerifyListings(VerifyListingsRequest request);
    
    /// <summary>
    /// SalesReportRequest is shared by GenerateSalesReport and by ExportSalesReport,
    /// ExportConsignorReport, GetConsignorReport, GetSalesReport, GetSalesTaxReport and
    /// GenerateConsignorStatement. Changing that class touches every one of these reports.
    /// </summary>
    Task<ApiResponse> GenerateSalesReport(SalesReportRequest request);
    Task<ApiResponse> GetTotalNumberOfActiveListings();
    /// <summary>
    /// Reading folder counts and computing them are separate members with separate request types,
    /// GetFolderCountsRequest and ComputeFolderCountsRequest.
    /// </summary>
    Task<ApiResponse> GetFolderCounts(GetFolderCountsRequest request);
    Task<ApiResponse> ComputeFolderCounts(ComputeFolderCountsRequest request);
    Task<ApiResponse> GetVersionInfo();
    /// <summary>
    /// The isTemplate flag comes first and there is no folder id, unlike the folder methods above.
    /// The ids are long whether they refer to listings or to templates.
    /// </summary>
    Task<ApiResponse> AddListingsToWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query);
    Task<ApiResponse> RemoveListingsFromWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query);
    /// <summary>
    /// Both last-search lookups are keyed only by view type. Each call names which kind of saved
    /// search it wants by choosing GetLastSearchForView or GetLastSingleSearchForView.
    /// </summary>
    Task<ApiResponse> GetLastSearchForView(ViewTypeEnum viewType);
    Task<ApiResponse> GetLastSingleSearchForView(ViewTypeEnum viewType);
    /// <summary>
    /// The consignor statement takes the shared SalesReportRequest, so its filters are the same
    /// ones used by the sales and consignor reports.
    /// </summary>
    Task<ApiResponse> GenerateConsignorStatement(SalesReportRequest request);
}
