/*
 * Declares the data-access contract that callers use to read, write, count and delete stored
 * documents, many of them scoped by a customer id. A few generic members work on any BaseModel or
 * mapped type: SaveAsync, DeleteAsync, ExecuteSQLAsync, ExecuteSQLStreamAsync and the
 * GetAllAsync<T> overloads. The rest are typed reads and writes for listings, sales, folders, eBay
 * reference data, subscriptions, queue messages and activity logs. MakePartitionKey and GetNextId
 * tie a customer id and a DocumentTypeEnum to a key and a fresh id. TotalItems and
 * ContinuationOrLastWatermark hold state left by the last paged GetAllActivityLogs call, so they
 * are only meaningful after that call. The vehicle compatibility lookups form a chain in which
 * each level takes the values chosen at every earlier level.
 */
using Microsoft.Extensions.Localization;
using Newtonsoft.Json.Linq;
using System.Reflection;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using Task = System.Threading.Tasks.Task;

namespace DordaNix.Library.DataAccess;

/// <summary>
/// Whether a member can be awaited is shown by its return type, not by an Async suffix. Some
/// members without the suffix return tasks, and a few members return plain values: GetNextId,
/// MakePartitionKey, the BuildListOfSystemFolders members, DuplicateQueueMessage, GetContainer and
/// GetFromCache.
/// </summary>
public interface IDbManager
{
    /// <summary>
    /// Returns IAsyncEnumerable&lt;T&gt;, so callers consume rows with await foreach instead of
    /// receiving a whole List&lt;T&gt; as ExecuteSQLAsync gives. Unlike that method, the
    /// PaginationOption argument is required here and there is no partition key or ignoreExceptions
    /// switch.
    /// </summary>
    IAsyncEnumerable<T> ExecuteSQLStreamAsync<T>(string sql, CollectionIds customerData, PaginationOption paginationOption);

    /// <summary>
    ///     Inserts or updates one or more rows in the database.
    /// </summary>
    /// <param name="modelToSave">
    ///     The object to save.  Although two fields in this object are of type string, they are always
    ///     DateTime values in ISO format (which they are stored in the db). The document can be saved with
    ///     or without children records and children collections, depending on whether or not the children
    ///     properties are null or not.
    /// </param>
    Task<bool> SaveAsync<T>(T modelToSave) where T : BaseModel;

    /// <summary>
    ///     Delete one or more rows.
    /// </summary>
    /// <param name="modelToDelete">
    ///     The hydrated object to delete.
    ///     The document is deleted with or without children records/collections there are no child objects or collections
    ///     while the parent is being deleted.
    ///     <br />
    ///     An exception is thrown in the case of errors encountered.
    /// </param>
    Task<bool> DeleteAsync<T>(T modelToDelete) where T : BaseModel;

    /// <summary>
    ///     Delete all rows for the customer except the customers root row.
    ///     An exception is thrown in the case of errors encountered.
    /// </summary>
    Task DeleteAllDataForCustomer(string customerId);


    /// <summary>
    ///     Returns an autoincremented number that has never been inserted into the table.
    ///     The counter location/column, depends on the partition key specified.
    ///     Hence do not pass in a document type that otherwise has the IsCustomerRootObject property set to true in FCB.
    ///     If the document type specified is one such, zero is returned.
    /// </summary>
    long GetNextId(string customerId, DocumentTypeEnum forDocType);

    /// <summary>
    /// The result is a plain string, the same type as the optional partitionKey parameter of
    /// ExecuteSQLAsync and ExecuteCountSQLAsync, which default to null when not given.
    /// </summary>
    string MakePartitionKey(string customerId, DocumentTypeEnum docType);
    /// <summary>
    /// Takes the same extra valueToAppend string that the first GetAllAsync&lt;T&gt; overload
    /// accepts alongside a customer id and document type, so the two can be given matching inputs.
    /// </summary>
    string MakePartitionKey(string customerId, DocumentTypeEnum docType, string valueToAppend);

    /// <summary>
    /// The returned id is nullable, so a caller must check for null before storing it on a listing.
    /// </summary>
    Task<string?> GetUnusedWLeBayIdAsync(string customerId);

    /// <summary>
    /// Same nullable shape as GetUnusedWLeBayIdAsync; a null result has to be handled before the
    /// value is used as an identifier.
    /// </summary>
    Task<string?> GetUnusedUUIDAsync(string customerId);

    /// <summary>
    /// Returns an int, while GetCountOfListingsAsync and GetCountOfActiveListingsAsync return long,
    /// so a caller switching between them must widen or narrow the count accordingly.
    /// </summary>
    Task<int> GetCountOfListings(string customerId, bool onlyActive, bool withAvailableQtyGtZero);

    /// <summary>
    /// Like most Save members in this interface it returns a bool for the caller to check rather
    /// than a bare Task.
    /// </summary>
    Task<bool> SaveListingEndedLog(string customerId, ListingEndedLog model);

    /// <summary>
    /// Returns only a Task, so the caller learns nothing about how many customers received the
    /// message; a failure can only surface as an exception.
    /// </summary>
    Task DeliverInboxMessageToAllActiveCustomers(string senderCustomerId, InboxMessage inboxMessage);

    /// <summary>
    ///     High performance method to fetch schema-less json data.
    /// </summary>
    Task<List<T>> ExecuteSQLAsync<T>(string sql, CollectionIds customerData,
        PaginationOption? paginationOption = null, string? partitionKey = null, bool ignoreExceptions = false);

    /// <summary>
    /// Takes the same sql, CollectionIds and optional partitionKey as ExecuteSQLAsync but has no
    /// paging and no ignoreExceptions flag, and its result is a single long rather than a list.
    /// </summary>
    Task<long> ExecuteCountSQLAsync(string sql, CollectionIds customerData, string? partitionKey = null);

    /// <summary>
    ///     Save a quantity sold to be used by the QuantitySoldUpdates scheduler to
    ///     update an WL listing with the quantity sold from eBay.
    /// </summary>
    Task SaveQuantitySoldForListing(string customerId, QuantitySoldForListing model);

    /// <summary>
    ///     Used by the QuantitySoldUpdates scheduler/task.
    /// </summary>
    Task<List<QuantitySoldForListing>> GetAllEligibleListingsThatNeedsQuantityUpdates();

    /// <summary>
    /// listingId and isTemplate are required; eBayItemId, applicationData and uuid default to null
    /// and validateIdRequired defaults to true, so a plain call passes only the customer, id and
    /// template flag. The result is nullable and must be checked before use.
    /// </summary>
    Task<Listing?> GetListingByIdAsync(string customerId, long listingId, bool isTemplate, string? eBayItemId = null,
        string? applicationData = null, string? uuid = null, bool validateIdRequired = true);

    /// <summary>
    /// Returns a list because a SKU can match several listings within one status;
    /// GetListOfDuplicateSkusAsync is the member that reports SKUs in that state.
    /// </summary>
    Task<List<Listing>> GetListingsBySku(string customerId, string listingStatus, string sku);
    /// <summary>
    /// Returns a list, so several listings with the same title all come back and the caller decides
    /// which one it wants.
    /// </summary>
    Task<List<Listing>> GetListingsByTitle(string customerId, string title);
    /// <summary>
    /// Gives the templates themselves, while IsAutoListRuleInUseByAnyTemplateAsync answers only yes
    /// or no for the same kind of rule id.
    /// </summary>
    Task<List<Listing>> GetAllListingTemplatesHavingAutoListRule(string customerId, long ruleId);
    /// <summary>
    /// Returns only ids of active listings; IsDescriptionTemplateInUse below gives a yes/no answer
    /// for the same template id.
    /// </summary>
    Task<List<long>> GetAllActiveListingIdsForDescriptionTemplateId(string customerId, long templateId);
    Task<bool> IsDescriptionTemplateInUse(string customerId, long templateId);
    /// <summary>
    /// Takes the customer id explicitly, unlike the generic SaveAsync, which takes only the model.
    /// </summary>
    Task<bool> SaveListingAsync(string customerId, Listing listing);
    /// <summary>
    /// Returns the count together with the query that selects the ids of the same listings.
    /// </summary>
    Task<(long count, string? idsSql)> GetCountOfListingsAsync(string customerId, ShowListingsRequest request);
    /// <summary>
    /// Pass the same ShowListingsRequest that was given to GetCountOfListingsAsync so the page
    /// returned and the total count describe one filter.
    /// </summary>
    Task<List<Listing>> GetAllAsync(string customerId, ShowListingsRequest request);
    /// <summary>
    /// Returns an int count limited to one eBay user id under the customer, while
    /// GetCountOfActiveListingsAsync counts for the whole customer as a long.
    /// </summary>
    Task<int> GetCountOfActiveListingsForUser(string customerId, string eBayUserId);

    /// <summary>
    ///     Used by the desktop app's weekly pull routine in download listings class to insert
    ///     eBay listings into WL.
    /// </summary>
    Task<(List<JObject>, long count)> GetAllListings(string customerId, bool isTemplate, DownloadListingStatusEnum listingStatus,
        bool onlyUnsold, bool onlyFixedPrice, bool excludeVariationListings, DateTime? fromDate = null,
        string? eBayUserId = null, string? eBaySiteId = null, List<string>? propertiesToFetch = default,
        PaginationOption? paginationOption = default);

    /// <summary>
    ///     Used by the Web app. Accepts a skip parameter to enable the web client to page through the
    ///     data.
    /// </summary>
    Task<List<Listing>> GetAllListingsForCustomer(string customerId, bool isTemplate, DateTime? fromDate = null,
        string? eBayUserId = null, string? eBaySiteId = null, PaginationOption? paginationOption = null);

    /// <summary>
    /// eBayUserId defaults to null; the result is a list of site strings for either listings or
    /// templates, chosen by isTemplate.
    /// </summary>
    Task<List<string>> GetSitesUsedInListings(string customerId, bool isTemplate, string? eBayUserId = null);
    /// <summary>
    /// Takes only the customer id, so it counts across all of the customer's eBay user ids.
    /// </summary>
    Task<long> GetCountOfActiveListingsAsync(string customerId);
    /// <summary>
    /// Customer-scoped save for one Transaction; DeleteTransaction below takes the same pair of
    /// arguments.
    /// </summary>
    Task<bool> SaveTransaction(string customerId, Transaction transaction);
    /// <summary>
    /// Returns the count together with the query that selects the ids of the same orders, in the
    /// same tuple shape as GetCountOfListingsAsync.
    /// </summary>
    Task<(long count, string? idsSql)> GetCountOfOrdersAsync(string customerId, ShowSalesRequest request);
    /// <summary>
    /// Pairs with GetCountOfOrdersAsync; give both the same ShowSalesRequest so the page and its
    /// count agree.
    /// </summary>
    Task<List<Transaction>> GetAllAsync(string customerId, ShowSalesRequest request);
    Task<bool> DeleteTransaction(string customerId, Transaction transaction);
    /// <summary>
    /// Returns a list because one order id can cover several transactions.
    /// </summary>
    Task<List<Transaction>> GetAllTransactionsByOrderIdAsync(string customerId, string orderId);
    Task<bool> SaveStorageLocationAsync(string customerId, StorageLocation model);

    /// <summary>
    /// All three location parts are nullable and so is the returned id, so a caller must handle
    /// getting no id back.
    /// </summary>
    Task<long?> FindOrCreateStorageLocationID(string customerId, string? country, string? postalCode,
        string? location);

    /// <summary>
    /// Not customer scoped: item condition policies are saved and read by category tree id and
    /// category id only.
    /// </summary>
    Task<bool> SaveItemConditionPolicyAsync(WLItemConditionPolicy policy);
    Task<WLItemConditionPolicy?> GetWLItemConditionPolicyForCategoryAsync(string categoryTreeId, string categoryId);
    /// <summary>
    /// Returns a nullable array; AddSiteIfMissing and DeleteSiteIfConfigured below change the same
    /// set of configured sites for the customer.
    /// </summary>
    Task<string[]?> GetAlleBaySitesConfiguredAsArrayAsync(string customerId);
    Task AddSiteIfMissing(string customerId, string site);
    Task DeleteSiteIfConfigured(string customerId, string site);
    /// <summary>
    /// One of three folder lists per view type, alongside GetAllRuleBasedFoldersAsync and
    /// GetAllUserManagedFoldersAsync.
    /// </summary>
    Task<List<Folder>> GetAllUserFoldersAsync(string customerId, ViewTypeEnum viewType);

    /// <summary>
    /// Returns a bool directly rather than a task, so it is called without await, and it takes only
    /// the listing, with no customer id.
    /// </summary>
    bool UpdateListingQuantityFieldsFromVariationsAsync(Listing listing);

    Task<List<Folder>> GetAllRuleBasedFoldersAsync(string customerId, ViewTypeEnum viewType);
    /// <summary>
    /// Three members identify uploaded CSV rows by customer, file name, isTemplate and row number:
    /// this one returns the listings for a row, the next lists all row numbers, and the third only
    /// checks existence.
    /// </summary>
    Task<List<Listing>> GetListingByFileRowNumberForCSVFileNameAsync(string customerId, string csvFileName,
        bool isTemplate, int fileRowNumber);
    Task<List<int>> GetAllFileRowNumbersForCSVFileNameAsync(string customerId, string fileNameBeingUploaded,
        bool isTemplate);
    Task<bool> DoesFileRowNumberForCSVFileNameExistAsync(string customerId, string fileNameBeingUploaded,
        bool isTemplate, int fileRowNumber);
    /// <summary>
    /// Looked up by map name; the nullable result has to be checked before the map is applied.
    /// </summary>
    Task<CSVMap?> GetCSVMapByNameAsync(string customerId, string mapName);

    /// <summary>
    /// Returns order ids as strings, not Transaction models, so callers fetch details separately.
    /// </summary>
    Task<List<string>> GetAllPaidNotShippedOrderIds(string customerId);

    /// <summary>
    ///     For a given customer, this method returns all the Ids for transactions in PayPend or E-Check states for every item.
    ///     eBay has changed its payment processing policies overtime and therefore we need to reject pending payment transactions
    ///     if the sate has been 'pending payment' for say 3, 7 or 14 days for example. This would be ofcourse based on a customer
    ///     specified policy in Preferences. The transactions then need to be fetched by ids and marked as Cancelled in the db.
    /// </summary>
    Task<List<string>> GetAllItemIdsForUnpaidTransactionsBetweenDates(string customerId, DateTime minSaleDate,
        DateTime maxSaleDate);

    /// <summary>
    /// A yes/no check by order id; use GetAllTransactionsByOrderIdAsync when the transactions
    /// themselves are needed.
    /// </summary>
    Task<bool> DoesOrderIdExistAsync(string customerId, string orderID);
    /// <summary>
    /// Returns at most one transaction, or null, for an order line item id.
    /// </summary>
    Task<Transaction?> GetTransactionByOrderLineItemIdAsync(string customerId, string orderLineItemId);

    /// <summary>
    ///     Returns a list of strings representing order ids for orders where the order id exists in the database
    ///     and the sales_record_number stored is blank on the document.
    /// </summary>
    Task<List<string>> GetAllOrderIdsForUser(string customerId, string eBayUserId);

    /// <summary>
    ///     Returns a list of strings representing order line item ids for orders where the order id
    ///     does not exist or the order id exists and the sales_record_number is blank on the document.
    /// </summary>
    Task<List<string>> GetAllOrderLineItemIdsForUser(string customerId, string eBayUserID);

    /// <summary>
    ///     Returns a list of strings representing order lc_item_id's for legacy orders.
    /// </summary>
    Task<List<string>> GetAllOrderLineItemIds(string customerId);

    /// <summary>
    /// Returns an int count of PayPal subscriptions, while GetCountOfAllStripeSubscriptionsAsync
    /// takes an extra isDesktop flag.
    /// </summary>
    Task<int> GetCountOfAllPaypalSubscriptionsAsync(string customerId);

    /// <summary>
    ///     Returns a batch of the customers transactions.
    ///     Used by transaction downloader.
    /// </summary>
    Task<List<Transaction>> GetBatchOfTransactionsForUser(string customerId, string eBayUserId);

    /// <summary>
    ///     Returns a batch of item ids for the customers transactions.
    ///     Used by transaction downloader.
    /// </summary>
    Task<List<string>> GetBatchOfItemIds(string customerId, string eBayUserId);

    /// <summary>
    /// Both dates are nullable here; the eBayUserId, consignorId and onlyPaidConsignors filters
    /// match those taken by SaveSalesReport and GetSalesReportForCustomer.
    /// </summary>
    Task<List<Transaction>> GetAllTransactionsInDateRange(string customerId, DateTime? startDate, DateTime? endDate,
        string? eBayUserId, long? consignorId, bool? onlyPaidConsignors);

    /// <summary>
    /// Returns a nullable date, so an item with no recorded sale has to be handled by the caller.
    /// </summary>
    Task<DateTime?> GetDateOfFirstSaleFromItem(string customerId, string itemId);
    /// <summary>
    /// First level of the compatibility chain: it needs only the site and vehicle type. Each later
    /// level n takes the arrays chosen at levels 1 to n-1, so level 3 takes propertyValues1 and
    /// propertyValues2, and each result is a nullable array.
    /// </summary>
    Task<string[]?> GetAllPropertyValues1ForVehicleType(string siteId, string compatibleVehicleType);

    /// <summary>
    /// Second level: takes the values picked from level 1's result.
    /// </summary>
    Task<string[]?> GetAllPropertyValues2ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1);

    /// <summary>
    /// Third level: takes the selections from the first two levels.
    /// </summary>
    Task<string[]?> GetAllPropertyValues3ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2);

    /// <summary>
    /// Fourth level: takes the selections from levels 1 to 3.
    /// </summary>
    Task<string[]?> GetAllPropertyValues4ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3);

    /// <summary>
    /// Fifth level: takes the selections from levels 1 to 4.
    /// </summary>
    Task<string[]?> GetAllPropertyValues5ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4);

    /// <summary>
    /// Sixth level: takes the selections from levels 1 to 5.
    /// </summary>
    Task<string[]?> GetAllPropertyValues6ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4,
        string[] propertyValues5);

    /// <summary>
    /// Seventh level: takes the selections from levels 1 to 6.
    /// </summary>
    Task<string[]?> GetAllPropertyValues7ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4,
        string[] propertyValues5, string[] propertyValues6);

    /// <summary>
    /// Eighth level: takes the selections from levels 1 to 7.
    /// </summary>
    Task<string[]?> GetAllPropertyValues8ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4,
        string[] propertyValues5, string[] propertyValues6, string[] propertyValues7);

    /// <summary>
    /// Ninth level: takes the selections from levels 1 to 8.
    /// </summary>
    Task<string[]?> GetAllPropertyValues9ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4,
        string[] propertyValues5, string[] propertyValues6, string[] propertyValues7, string[] propertyValues8);

    /// <summary>
    /// Tenth and last level of property values: takes the selections from levels 1 to 9.
    /// </summary>
    Task<string[]?> GetAllPropertyValues10ForVehicleType(string siteId, string compatibleVehicleType,
        string[] propertyValues1, string[] propertyValues2, string[] propertyValues3, string[] propertyValues4,
        string[] propertyValues5, string[] propertyValues6, string[] propertyValues7, string[] propertyValues8,
        string[] propertyValues9);

    /// <summary>
    /// Ends the chain by taking all ten selection arrays and returning full
    /// eBayCompatibilitySearchValue models rather than strings.
    /// </summary>
    Task<List<eBayCompatibilitySearchValue>> GetAllCompatibilitiesForVehicleType(string siteId,
        string compatibleVehicleType, string[] propertyValues1, string[] propertyValues2, string[] propertyValues3,
        string[] propertyValues4, string[] propertyValues5, string[] propertyValues6, string[] propertyValues7,
        string[] propertyValues8, string[] propertyValues9, string[] propertyValues10);

    /// <summary>
    /// Returns null when no preferences model comes back, so callers must supply defaults
    /// themselves.
    /// </summary>
    Task<Preferences?> GetPreferencesAsync(string customerId);

    Task<bool> SavePreferencesAsync(string customerId, Preferences model);

    /// <summary>
    /// Two overloads look a setting up either by SettingNameEnum or by a raw name string; both
    /// return a nullable Setting.
    /// </summary>
    Task<Setting?> GetSettingByNameAsync(string customerId, SettingNameEnum settingName);
    Task<Setting?> GetSettingByNameAsync(string customerId, string settingName);
    Task<bool> SaveSettingAsync(string customerId, Setting settingModel);
    /// <summary>
    /// Saves the list of expanded folder ids under isSystemFolder and viewType;
    /// GetFolderExpansionStateForViewAsync reads it back with the same two keys.
    /// </summary>
    Task<bool> SaveFolderExpansionStateForViewAsync(string customerId, List<long> folderIds, bool isSystemFolder, ViewTypeEnum viewType);
    Task<List<long>> GetFolderExpansionStateForViewAsync(string customerId, bool isSystemFolder, ViewTypeEnum viewType);
    Task<bool> DeleteSettingAsync(string customerId, Setting model);

    /// <summary>
    /// Returns the Folder models under the given folder id, as a list.
    /// </summary>
    Task<List<Folder>> GetAllChildrenFolders(string customerId, long folderIdToDelete);
    Task<bool> DeleteFolder(string customerId, Folder model);
    Task<bool> SaveFolder(string customerId, Folder model);
    Task<Folder?> GetUserFolderByIdAsync(string customerId, long folderId);
    /// <summary>
    /// Takes a whole Customer rather than a customer id, as do HasCustomerMadeAnyPaymentsSoFarAsync
    /// and GetAllStripeSubscriptionsForCustomerAsync.
    /// </summary>
    Task<List<PaymentReceived>> GetAllPaymentsReceivedForCustomerAsync(Customer customer);
    Task<List<PaypalSubscription>> GetAllPaypalSubscriptionsForCustomerAsync(string customerId, bool onlyActive = false);
    Task<bool> DeletePaypalSubscription(string customerId, PaypalSubscription subscription);
    Task<bool> DeletePaymentReceived(string customerId, PaymentReceived model);
    Task<bool> SavePaymentReceived(string customerId, PaymentReceived paymentReceived);
    /// <summary>
    /// Not customer scoped: the lookup uses only the transaction id and payment status, and returns
    /// a list.
    /// </summary>
    Task<List<PaymentReceived>> GetPaymentReceivedByTxnIdAndStatus(string txn_id, string payment_status);
    /// <summary>
    /// Takes an email address together with password and csPwd strings and returns a nullable
    /// Customer.
    /// </summary>
    Task<Customer?> GetDesktopCustomerByUserIdOrEmailAsync(string emailAddress, string password, string csPwd);
    Task<Customer?> GetDesktopCustomerById(string customerId);
    /// <summary>
    /// Looks a customer up by a Stripe customer id passed in the parameter named customerId; the
    /// result is nullable.
    /// </summary>
    Task<Customer?> GetCustomerByStripeCustomerIdAsync(string customerId);
    Task<Customer?> GetDesktopCustomerByEmailAddressAsync(string customerEmail);
    /// <summary>
    /// Two overloads exist: this one is scoped by customer id, and the one at 270 finds the
    /// subscription by subscr_id alone.
    /// </summary>
    Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string customerId, string subscr_id);
    /// <summary>
    /// Changes status by subscr_id only and returns a bare Task, so there is no success flag to
    /// check.
    /// </summary>
    Task UpdatePayPalSubscriptionStatus(string subscr_id, string updatedStatus);
    Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string subscr_id);
    Task<bool> SavePaypalSubscription(string customerId, PaypalSubscription subscription);
    Task<bool> IsInTrial(string customerId);
    /// <summary>
    /// The three counts at 273 to 275 share one shape: active listings using a given policy id of
    /// one profile kind, returned as long.
    /// </summary>
    Task<long> GetCountOfActiveListingsForPaymentProfileId(string customerId, string policyId);
    Task<long> GetCountOfActiveListingsForShippingProfileId(string customerId, string policyId);
    Task<long> GetCountOfActiveListingsForReturnProfileId(string customerId, string policyId);
    Task<bool> HasCustomerMadeAnyPaymentsSoFarAsync(Customer customer);
    /// <summary>
    /// Takes a Feature value and answers yes or no for one customer.
    /// </summary>
    Task<bool> IsFeatureAvailableToCustomer(string customerId, Feature consignor);
    Task<List<StripeSubscription>> GetAllStripeSubscriptionsForCustomerAsync(Customer customer, bool onlyActive = false);
    Task<bool> DeleteStripeSubscription(string customerId, StripeSubscription stripeSubscription);
    /// <summary>
    /// Takes a Stripe.Event from the Stripe library directly, with no customer id;
    /// GetAllEventsOfType reads stored events back by type string.
    /// </summary>
    Task<bool> SaveStripeEvent(Stripe.Event e);
    /// <summary>
    /// The sinceLaunchOfOnlineProgram flag changes which subscriptions are considered when
    /// answering.
    /// </summary>
    Task<bool> HasAnActiveSubscriptionAsync(string customerId, bool sinceLaunchOfOnlineProgram);
    Task<bool> SaveCancellationReason(string customerId, CancellationFeedbackModel feedbackModel);
    /// <summary>
    /// Returns listing ids only, as longs, not Listing models.
    /// </summary>
    Task<List<long>> GetAllListingIdsWithForceEndFlagAsync(string customerId);
    Task<List<long>> GetAllWLScheduledListings(string customerId);
    /// <summary>
    /// isDesktop separates the two kinds of subscription being counted; the result is an int.
    /// </summary>
    Task<int> GetCountOfAllStripeSubscriptionsAsync(string customerId, bool isDesktop);
    Task<StripeSubscription?> GetStripeSubscriptionByIdAsync(string id);
    Task<bool> SaveStripeSubscription(string customerId, StripeSubscription stripeSubscription);
    /// <summary>
    /// Returns a nullable account found by name; GetAllTwitterAccountsAsync returns every account
    /// for the customer.
    /// </summary>
    Task<TwitterAccount?> GetTwitterAccountByNameAsync(string customerId, string accountName);
    Task<List<TwitterAccount>> GetAllTwitterAccountsAsync(string customerId);
    Task<bool> SaveTwitterAccount(string customerId, TwitterAccount ta);
    /// <summary>
    /// Keyed by site only, with no customer id, and returns category ids as strings.
    /// </summary>
    Task<List<string>> GetAlleBayCategoryIds(string site);
    Task<List<Listing>> GetAllActiveListingsHavingUnansweredQuestions(string customerId);
    /// <summary>
    /// paginationOption defaults to null, so a call without it asks for all matching listings.
    /// </summary>
    Task<List<Listing>> GetAllActiveListingsHavingBestOfferCountGTZero(string customerId, string eBayUserId,
        PaginationOption? paginationOption = null);
    /// <summary>
    /// The four category checks at 295 to 298 take the same site and category id pair and return a
    /// plain bool.
    /// </summary>
    Task<bool> DoesCategorySupportsVariations(string siteId, string categoryId);
    Task<bool> DoesCategorySupportsBestOffer(string siteId, string categoryId);
    Task<bool> DoesCategorySupportsBestOfferAutoAccept(string siteId, string categoryId);
    Task<bool> DoesCategorySupportsBestOfferAutoDecline(string siteId, string categoryId);
    Task<List<Folder>> GetAllUserManagedFoldersAsync(string customerId, ViewTypeEnum viewType);
    /// <summary>
    /// Site-level reference data with no customer id; SaveeBayItemSpecificName below saves one name
    /// at a time.
    /// </summary>
    Task<List<eBayItemSpecificName>> GetAllItemSpecificNamesForSiteAsync(string siteId);
    Task<bool> SaveeBayItemSpecificName(eBayItemSpecificName model);
    Task<bool> DeleteTwitterAccount(string customerId, TwitterAccount ta);
    /// <summary>
    /// A promotion is identified by customer, eBay user id and promotional sale id together.
    /// </summary>
    Task<Promotion?> GetPromotionByIdAsync(string customerId, string eBayUserId, long promotionalSaleId);
    /// <summary>
    /// Customer-scoped delete for a listing, beside the generic DeleteAsync.
    /// </summary>
    Task<bool> DeleteListingAsync(string customerId, Listing listing);
    Task<bool> SaveMemberMessage(string customerId, MemberMessage memberMessage);
    /// <summary>
    /// Returns a nullable message for one id; GetAllMemberMessagesForItem returns every message for
    /// an eBay item id.
    /// </summary>
    Task<MemberMessage?> GetMemberMessagesById(string customerId, string memberMessageId);
    Task<List<MemberMessage>> GetAllMemberMessagesForItem(string customerId, string eBayItemId);
    Task<bool> DeleteMemberMessage(string customerId, MemberMessage memberMessage);
    Task<StorageLocation?> GetStorageLocationByIdAsync(string customerId, long id);
    /// <summary>
    /// Returns a list because more than one storage location can carry the same name.
    /// </summary>
    Task<List<StorageLocation>> GetStorageLocationsByNameAsync(string customerId, string locationName);
    Task<List<StorageLocation>> GetAllStorageLocationsAsync(string customerId);
    /// <summary>
    /// One of three customer lookups by id: online or desktop, online only at 313, and desktop only
    /// at 265.
    /// </summary>
    Task<Customer?> GetOnlineOrDesktopCustomerById(string customerId);
    Task<Customer?> GetOnlineCustomerById(string customerId);
    Task<bool> SaveCustomerAsync(Customer model);
    /// <summary>
    /// Filtering is driven by a GetCustomersRequest rather than by separate parameters.
    /// </summary>
    Task<List<Customer>> GetAllCustomers(GetCustomersRequest request);
    /// <summary>
    /// isDesktop decides which kind of staff accounts are listed for the customer.
    /// </summary>
    Task<List<Customer>> GetAllStaffAccountsAsync(string customerId, bool isDesktop);
    Task<bool> DeleteCustomer(Customer model);
    Task<bool> SaveStaffAccountAsync(Customer model);
    /// <summary>
    /// Takes no arguments and returns every distinct customer id as a string.
    /// </summary>
    Task<List<string>> GetAllUniqueCustomerIds();
    Task<bool> SaveMessage(string customerId, MessageModel model);
    /// <summary>
    /// Overload for QueueMessage, with no separate customer id; the other overload takes a customer
    /// id and a MessageModel.
    /// </summary>
    Task<bool> SaveMessage(QueueMessage queueMessage);
    /// <summary>
    /// Both error arguments are nullable, so a message that finished without a problem passes null
    /// for each.
    /// </summary>
    Task SetMessageStatusToCompletedAsync(QueueMessage queueMessage, UserError? userError, CodingError? codingError);
    /// <summary>
    /// Returns a bool, unlike the two status setters, which return a bare Task.
    /// </summary>
    Task<bool> SaveAndSendMessage(QueueMessage queueMessage);
    /// <summary>
    /// Synchronous; it returns a QueueMessage built from the input rather than a task.
    /// </summary>
    QueueMessage DuplicateQueueMessage(QueueMessage input);
    Task SetMessageStatusToInProgressAsync(QueueMessage queueMessage);
    /// <summary>
    /// Takes a localizer over LocalizedMessages so that any UserError returned can carry localized
    /// text; the result is nullable.
    /// </summary>
    Task<UserError?> ValidateMessageAsync(QueueMessage queueMessage, IStringLocalizer<LocalizedMessages> localizer);
    Task<QueueMessage?> GetMessageById(string customerId, string messageId);
    Task<bool> SaveCodingErrorAsync(string customerId, CodingError model);

    /// <summary>
    /// findFluent is passed as a string filter and the result is a list of activity log ids.
    /// </summary>
    Task<List<string>> GetAllActivityLogIdsForCustomer(string customerId, string findFluent);

    /// <summary>
    /// Every filter is nullable except sortAscending, and paginationOption may be null; note that
    /// sortAscending is bool here but bool? in GetAllActivityLogsForCustomer.
    /// </summary>
    Task<List<QueueMessage>> GetAllMessagesForCustomer(string customerId, bool? onlyCompleted, DateTime? from,
        DateTime? to, string? eBayUserId, string? messageType, string? status, string? sortColumn, bool sortAscending,
        PaginationOption? paginationOption);

    Task<List<QueueMessage>> GetAllMessagesForActivityLogId(string customerId, string activityLogId);
    /// <summary>
    /// Returns a long count for one activity log id, matching the list returned by
    /// GetAllMessagesForActivityLogId.
    /// </summary>
    Task<long> GetCountOfAllMessagesForActivityLogId(string customerId, string activityLogId);
    /// <summary>
    /// Deletes by a list of message ids in one call and reports one bool for the whole batch.
    /// </summary>
    Task<bool> DeleteMessages(string customerId, List<string> messageIds);
    /// <summary>
    /// The eBay reference data members from here to 354 are site keyed and take no customer id.
    /// </summary>
    Task<bool> SaveeBayDetailAsync(eBayDetail dataObject);
    Task<bool> DeleteeBayDetailAsync(eBayDetail dataObjectInDb);
    Task<List<eBayDetail>> GetAlleBayDetailsByTypeAsync(string eBaySiteId, string detailType);
    Task<bool> SaveeBayListingDurationAsync(eBayListingDuration model);
    Task<bool> DeleteeBayListingDurationAsync(eBayListingDuration duration);
    Task<List<eBayListingDuration>> GetAlleBayListingDurationsByDurationSetIdAsync(string siteId, string durationSetId);
    Task<bool> SaveeBayReturnPolicy(eBayReturnPolicy returnPolicyInDb);
    Task<bool> DeleteeBayReturnPolicy(string eBaySiteId);
    Task<eBayReturnPolicy?> GeteBayReturnPolicyForSiteAsync(string eBaySiteId);
    /// <summary>
    /// domesticOnly is nullable, so null, true and false are three distinct requests.
    /// </summary>
    Task<List<eBayShippingService>> GetAllShippingServicesForSiteAsync(string siteCode, bool? domesticOnly);
    Task<bool> SaveeBayShippingServiceAsync(eBayShippingService shippingServiceToSave);
    Task<bool> DeleteeBayShippingServiceAsync(eBayShippingService extraShippingServiceInDb);
    Task<eBayShippingService?> GetShippingServiceByIdAsync(string listingSiteId, string shippingServiceSelected);
    /// <summary>
    /// Removes shipping services for a whole site and returns only a Task.
    /// </summary>
    Task DeleteeBayShippingServicesForSiteAsync(string siteId);
    Task<eBaySiteProperty?> GeteBaySitePropertyForSiteAsync(string site);
    Task<bool> SaveeBaySiteProperty(eBaySiteProperty siteProperties);
    Task<List<eBaySellerAccount>> GetAlleBaySellerAccounts(string customerId);
    Task<bool> DeleteeBaySellerAccount(string customerId, eBaySellerAccount account);
    /// <summary>
    /// Global list with no customer or site argument.
    /// </summary>
    Task<List<ClientSetting>> GetAllClientSettingsAsync();
    Task<List<CustomField>> GetAllCustomFieldsAsync(string customerId);
    /// <summary>
    /// Filters custom fields by CustomFieldTypeEnum; GetCustomFieldByTypeAndNameAsync takes the
    /// type as a string instead.
    /// </summary>
    Task<List<CustomField>> GetAllCustomFieldsByTypeAsync(string customerId, CustomFieldTypeEnum type);
    Task<bool> DeleteCustomFieldAsync(string customerId, CustomField model);
    Task<CustomField?> GetCustomFieldByTypeAndNameAsync(string customerId, string cFType, string cFName);
    Task<List<CustomFieldGroup>> GetAllCustomFieldGroupsAsync(string customerId);
    Task<bool> SaveCustomFieldGroupAsync(string customerId, CustomFieldGroup model);
    Task<bool> DeleteCustomFieldGroupAsync(string customerId, CustomFieldGroup model);
    Task<bool> SaveCustomFieldAsync(string customerId, CustomField model);
    Task<CustomFieldGroup?> GetCustomFieldGroupByGroupNameAsync(string customerId, string groupName);
    /// <summary>
    /// Two view lookups share the same arguments: this one for user views and GetViewDetailsAsync
    /// for views in general; both return a nullable View.
    /// </summary>
    Task<View?> GetUserViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName);
    Task<View?> GetViewDetailsAsync(string customerId, ViewTypeEnum viewType, string viewName);
    /// <summary>
    /// Synchronous builder returning one root Folder; the listings version takes a customer id,
    /// while the sales, templates and Shopify versions take none.
    /// </summary>
    Folder BuildListOfSystemFoldersForListings(string customerId);
    Folder BuildListOfSystemFoldersForSales();
    /// <summary>
    /// The sort column result is nullable, so a caller must fall back to its own default when null
    /// comes back.
    /// </summary>
    Task<string?> GetSortColumnForListingViewOrDefaultAsync(string customerId, long FolderId, bool IsSystemFolder, bool isTemplate, string viewName);
    Task<string?> GetSortColumnForListingTemplateViewOrDefaultAsync(string customerId, string viewName);
    /// <summary>
    /// The saver takes the folder value, isSystemFolder, isTemplate and viewName that the getter
    /// uses, plus one more string v.
    /// </summary>
    Task<bool> SaveSortColumnForListingViewOrDefaultAsync(string customerId, long value, bool isSystemFolder, bool isTemplate, string viewName, string v);
    /// <summary>
    /// Returns eBaySellerAccount models like GetAlleBaySellerAccounts, under a name that refers to
    /// user ids.
    /// </summary>
    Task<List<eBaySellerAccount>> GetAlleBaySellerAccountUserIds(string customerId);
    Task<bool> DeleteeBayThemeAsync(eBayDescTemplateGroup eBayDescTemplateGroup);
    Task<bool> SaveeBayThemeAsync(eBayDescTemplateGroup theme);
    Task<bool> SaveeBayDescTemplateAsync(eBayDescTemplate design);
    Task<bool> DeleteeBayDescTemplateAsync(eBayDescTemplate eBayDescTemplate);
    /// <summary>
    /// Themes are listed per site; GetAlleBayDesignsForThemeAsync then narrows to one theme's group
    /// id.
    /// </summary>
    Task<List<eBayDescTemplateGroup>> GetAlleBayThemesAsync(string siteId);
    Task<List<eBayDescTemplate>> GetAlleBayDesignsForThemeAsync(string siteId, string groupId);
    Task<List<eBayDescTemplate>> GetAlleBayDescTemplatesForSiteAsync(string site);
    /// <summary>
    /// Site-wide category mappings; GeteBayCategoryMappingByIdAsync finds one by its old id.
    /// </summary>
    Task<List<eBayCategoryMapping>> GetAlleBayCategoryMappings(string site);
    Task<bool> SaveeBayCategoryMapping(eBayCategoryMapping mappingInDb);
    Task<bool> DeleteeBayCategoryMapping(eBayCategoryMapping mappingInDb);
    Task<List<Consignor>> GetAllConsignors(string customerId);
    Task<List<ConsignorPolicy>> GetAllConsignorPolicies(string customerId);
    /// <summary>
    /// Returns a list, so a policy name is not guaranteed to be unique; GetConsignorPolicyById
    /// returns a single nullable policy.
    /// </summary>
    Task<List<ConsignorPolicy>> GetConsignorPolicyByName(string customerId, string policyName);
    Task<ConsignorPolicy?> GetConsignorPolicyById(string customerId, long id);
    Task<bool> DeleteConsignorPolicy(string customerId, ConsignorPolicy model);
    Task<bool> SaveConsignorPolicy(string customerId, ConsignorPolicy model);
    /// <summary>
    /// Returns a list by name, while GetConsignorById returns one nullable consignor.
    /// </summary>
    Task<List<Consignor>> GetConsignorByName(string customerId, string consignorName);
    Task<bool> DeleteConsignor(string customerId, Consignor model);
    Task<bool> SaveConsignor(string customerId, Consignor model);
    Task<List<CompatibilitySet>> GetAllCompatibilitySetsAsync(string customerId);
    Task<bool> SaveCompatibilitySet(string customerId, CompatibilitySet model);
    Task<List<CompatibilitySet>> GetCompatibilitySetByName(string customerId, string name);
    Task<CompatibilitySet?> GetCompatibilitySetById(string customerId, long id);
    /// <summary>
    /// Lets a caller check both listings and templates before calling DeleteCompatibilitySet on the
    /// same id.
    /// </summary>
    Task<bool> IsCompatibilitySetInUseByAnyListingOrTemplateAsync(string customerId, long id);
    Task<bool> DeleteCompatibilitySet(string customerId, CompatibilitySet model);
    Task<eBayCategoryFeature?> GeteBayCategoryFeatureByIdAsync(string site, string primaryCategoryID);
    Task<List<eBayCategoryFeature>> GetAlleBayCategoryFeatures(string site);
    Task<bool> SaveeBayCategoryFeature(eBayCategoryFeature featureInDb);
    Task<bool> DeleteeBayCategoryFeature(eBayCategoryFeature extraFeatureInDb);
    Task<eBayCategoryMapping?> GeteBayCategoryMappingByIdAsync(string site, string oldID);
    /// <summary>
    /// Vehicle types are listed per site; the next members look up data version, category ids,
    /// search names and values for one type.
    /// </summary>
    Task<List<string>> GetAllCompatibleVehicleTypesAsync(string site);
    Task<eBayCompatibilitySearchDataVersion?> GeteBayCompatibilitySearchDataVersionByIdAsync(string site, string compatibleVehicleType);
    Task<List<string>> GetCategoryIdsForCompatibleVehicleTypeAsync(string site, string compatibleVehicleType);
    Task<List<eBayCompatibilitySearchName>> GeteBayCompatibilitySearchNamesByVehicleTypeAsync(string site, string compatibleVehicleType);
    /// <summary>
    /// propertyValues here is a single string, unlike the array parameters of the chained lookups.
    /// </summary>
    Task<eBayCompatibilitySearchValue?> GeteBayCompatibilitySearchValueByPropertyValues(string site, string propertyValues);
    Task<List<eBayCompatibilitySearchValue>> GetAlleBayCompatibilitySearchValueByVehicleType(string site, string compatibleVehicleType);
    Task<bool> DeleteDescriptionTemplate(string customerId, DescriptionTemplate model);
    Task<bool> SaveDescriptionTemplate(string customerId, DescriptionTemplate model);
    Task<DescriptionTemplateTag?> GetUserDescriptionTemplateTagByTagNameAsync(string customerId, string id);
    Task<bool> DeleteDescriptionTemplateTag(string customerId, DescriptionTemplateTag model);
    Task<bool> SaveDescriptionTemplateTag(string customerId, DescriptionTemplateTag model);
    /// <summary>
    /// Tag ids are strings here, while description template ids are longs.
    /// </summary>
    Task<bool> IsDescriptionTemplateTagInUseByAnyDescriptionTemplate(string customerId, string id);
    /// <summary>
    /// Two separate checks decide whether a tag name collides with a user tag or with a system tag.
    /// </summary>
    Task<bool> IsDescriptionTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName);
    Task<bool> IsDescriptionTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName);
    Task<List<AutoListRule>> GetAutoListRulesByName(string customerId, string ruleName);
    /// <summary>
    /// Returns the compatibility rows of one listing or template, chosen by isTemplate.
    /// </summary>
    Task<List<ListingCompatibility>> GetListingCompatibilitiesByIdAsync(string customerId, long listingId, bool isTemplate);
    Task<bool> SaveListingCompatibilityAsync(string customerId, ListingCompatibility listingCompatibility);
    Task<bool> DeleteListingCompatibilitiesAsync(string customerId, ListingCompatibility listingCompatibility);
    Task<List<AutoRelistRule>> GetAllAutoRelistRules(string customerId);
    Task<List<AutoRelistRule>> GetAutoRelistRulesByName(string customerId, string ruleName);
    Task<bool> SaveAutoRelistRule(string customerId, AutoRelistRule model);
    Task<bool> DeleteAutoRelistRule(string customerId, AutoRelistRule model);
    /// <summary>
    /// A yes/no check meant to be paired with DeleteAutoRelistRule for the same rule id.
    /// </summary>
    Task<bool> IsAutoRelistRuleInUseByAnyListingAsync(string customerId, long id);
    Task<bool> DoesListingExist(string customerId, string itemID);
    Task<bool> SavePromotionAsync(string customerId, Promotion model);
    Task<AutoRelistRule?> GetAutoRelistRuleById(string customerId, long id);
    Task<AutoListRule?> GetAutoListRuleById(string customerId, long id);
    Task<bool> SaveAutoListRule(string customerId, AutoListRule model);
    Task<bool> SaveeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName nameInDb);
    Task<bool> DeleteeBayCompatibilitySearchNameAsync(eBayCompatibilitySearchName nameInDb);
    /// <summary>
    /// Auto-list rules are checked against templates, while auto-relist rules are checked against
    /// listings.
    /// </summary>
    Task<bool> IsAutoListRuleInUseByAnyTemplateAsync(string customerId, long id);
    Task<List<DescriptionTemplateTag>> GetAllSystemDescriptionTemplateTagsAsync();
    Task<bool> SaveeBayCategory(eBayCategory categoryInDb);
    Task<bool> DeleteeBayCategory(eBayCategory category);
    Task<List<AutoListRule>> GetAllAutoListRules(string customerId);
    Task<bool> DeleteAutoListRule(string customerId, AutoListRule model);
    /// <summary>
    /// Store categories are listed per eBay user id here; the overloads of
    /// GetAllLeafStoreCategoriesAsync return only leaf categories.
    /// </summary>
    Task<List<StoreCategory>> GetAllStoreCategoriesForeBayUserId(string customerId, string eBayUserId);
    /// <summary>
    /// Site-keyed category tree members: children here, roots at 445, one category at 446, several
    /// by id at 463 and child ids at 464.
    /// </summary>
    Task<List<eBayCategory>> GetAllChildreneBayCategoriesForSiteAsync(string siteId, string categoryId);
    Task<bool> SaveeBaySellerAccount(string customerId, eBaySellerAccount model);
    Task<List<DescriptionTemplate>> GetAllDescriptionTemplates(string customerId);
    Task<List<eBayCategory>> GetAllRooteBayCategoriesForSite(string siteId);
    Task<eBayCategory?> GeteBayCategoryByIdAsync(string siteId, string categoryId);
    /// <summary>
    /// The fully qualified type name makes the parameter resolve to the models namespace's
    /// StorageLocation even if another imported namespace declares the same name; Promotion at 451
    /// is written the same way.
    /// </summary>
    Task<bool> DeleteStorageLocationAsync(string customerId, DordaNix.Library.DataAccess.Models.StorageLocation model);
    Task<List<DescriptionTemplateTag>> GetAllUserDescriptionTemplateTagsAsync(string customerId);
    Task<eBaySellerAccount?> GeteBaySellerAccountAsync(string customerId, string id);
    /// <summary>
    /// Two flags narrow the promotions returned: fetchOnlyActivePromotions and fetchOnlySaleId.
    /// </summary>
    Task<List<Promotion>> GetAllPromotionsAsync(string customerId, bool fetchOnlyActivePromotions, bool fetchOnlySaleId);
    Task<bool> DeletePromotionAsync(string customerId, DordaNix.Library.DataAccess.Models.Promotion model);
    Folder BuildListOfSystemFoldersForListingTemplates();
    Task<List<Listing>> GetBatchOfListingsWithoutNumPicturesForCustomer(string customerId);
    Task<bool> SaveeBayCompatibilitySearchValueAsync(eBayCompatibilitySearchValue searchValueInDb);
    Task<bool> DeleteeBayCompatibilitySearchValue(eBayCompatibilitySearchValue compatibilitySearchValue);
    /// <summary>
    /// Paging is required here, and the result is listing ids only.
    /// </summary>
    Task<List<long>> GetListingIdsActivePastEndTime(string customerId, string eBayUserId,
        PaginationOption paginationOption);
    /// <summary>
    /// Both viewType and systemOnly are nullable, so either filter can be left unset.
    /// </summary>
    Task<List<View>> GetAllViewsForViewTypeAsync(string customerId, ViewTypeEnum? viewType, bool? systemOnly);
    Task<bool> SaveViewAsync(string customerId, View model);
    Task<bool> DeleteView(string customerId, View model);
    Task<bool> SaveStoreCategory(string customerId, StoreCategory storeCategory);
    Task<bool> DeleteStoreCategory(string customerId, StoreCategory storeCategory);
    Task<List<eBayCategory>> GeteBayCategoriesByIds(string site, List<string> lists);
    Task<List<string>> GetAllChildrenCategoryIdsForSiteAsync(string site, string parentCategoryId);
    Task<bool> SaveFolderContent(string customerId, FolderContent fc);
    /// <summary>
    /// Folder contents are keyed by customer, folder id, ContentTypeEnum and a string content id;
    /// the lookups below use subsets of that key.
    /// </summary>
    Task<List<FolderContent>> GetAllFolderContentsInFolderAsync(string customerId, long folderId,
        ContentTypeEnum contentType);
    Task<List<FolderContent>> GetFoldersForContentIdAsync(string customerId, ContentTypeEnum contentType,
        string contentId);
    Task<FolderContent?> GetFolderContentByIdAsync(string customerId, long folderId, ContentTypeEnum contentType,
        string contentId);
    Task<bool> DeleteFolderContent(string customerId, FolderContent folderContent);
    /// <summary>
    /// Clears a whole folder's contents and returns a bare Task, with no success flag.
    /// </summary>
    Task DeleteAllFolderContents(string customerId, long folderId);
    /// <summary>
    /// Returns only folder ids, while GetFoldersForContentIdAsync returns the full FolderContent
    /// rows for the same key.
    /// </summary>
    Task<List<long>> GetFolderIdsForContentIdAsync(string customerId, ContentTypeEnum contentType, string contentId);
    Task<List<FolderContent>> GetAllFolderContentsOfSpecifiedTypeAsync(string customerId,
        ContentTypeEnum contentType);
    Task<bool> SaveeBayCompatibilitySearchDataVersionAsync(eBayCompatibilitySearchDataVersion compatibilitySearchDataVersion);
    Task<string?> GetSortColumnForShopifyProductsViewOrDefaultAsync(string customerId, string viewName);
    Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId);
    /// <summary>
    /// Site- and category-keyed reference data with no customer id.
    /// </summary>
    Task<List<eBayItemSpecificName>> GetAllItemSpecificsForCategoryAsync(string siteId, string categoryId);
    /// <summary>
    /// The invoice template tag checks mirror the description template tag checks: user name,
    /// system name and in-use.
    /// </summary>
    Task<bool> IsInvoiceTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName);
    Task<bool> IsInvoiceTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName);
    Task<bool> IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(string customerId, string id);
    Task<DescriptionTemplate?> GetDescriptionTemplateByIdAsync(string customerId, long id);
    Task<List<DescriptionTemplate>> GetDescriptionTemplateByTitle(string customerId, string title);
    Task<bool> SaveInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model);
    Task<bool> DeleteUserInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model);
    Task<List<InvoiceTemplateTag>> GetAllSystemInvoiceTemplateTagsAsync();
    Task<List<InvoiceTemplateTag>> GetAllUserInvoiceTemplateTagsAsync(string customerId);
    Task<InvoiceTemplateTag?> GetUserInvoiceTemplateTagByTagNameAsync(string customerId, string id);
    Task<bool> SaveInvoiceTemplateAsync(string customerId, InvoiceTemplate model);
    /// <summary>
    /// Accepts a nullable model, unlike the other delete members.
    /// </summary>
    Task<bool> DeleteUserInvoiceTemplateAsync(string customerId, InvoiceTemplate? model);
    Task<List<InvoiceTemplate>> GetInvoiceTemplateByTitleAsync(string customerId, string title);
    Task<List<InvoiceTemplate>> GetAllUserInvoiceTemplatesAsync(string customerId);
    Task<InvoiceTemplate?> GetUserInvoiceTemplateByIdAsync(string customerId, long id);
    /// <summary>
    /// Not customer scoped; it returns stored Stripe events for one type string.
    /// </summary>
    Task<List<StripeEvent>> GetAllEventsOfType(string eventType);
    Task<bool> SaveShopifyStore(string customerId, ShopifyStore model);
    Task<bool> SaveShopifyProduct(string customerId, ShopifyProduct shopifyProduct);
    Task<bool> DeleteShopifyStore(string customerId, ShopifyStore shopifyStore);
    /// <summary>
    /// Returns a list by store name rather than a single nullable store.
    /// </summary>
    Task<List<ShopifyStore>> GetShopifyStore(string customerId, string storeName);
    Task<ShopifyProduct?> GetShopifyProductById(string customerId, string shopifyProductId);
    /// <summary>
    /// Filtering comes from a ShowShopifyProductsRequest, as listings use ShowListingsRequest.
    /// </summary>
    Task<List<ShopifyProduct>> GetAllShopifyProducts(string customerId, ShowShopifyProductsRequest request);
    Folder BuildListOfSystemFoldersForShopifyProducts();
    /// <summary>
    /// Return, fulfillment and payment policies each get the same set of members: save, list all,
    /// delete, by name, by id, list for an eBay user and site, and list for an eBay user.
    /// </summary>
    Task<bool> SaveWLReturnPolicy(string customerId, WLReturnPolicy inDb);
    Task<List<WLReturnPolicy>> GetAllWLReturnPolicies(string customerId);
    Task<bool> DeleteWLReturnPolicy(string customerId, WLReturnPolicy inDb);
    /// <summary>
    /// By-name lookup keyed by eBay user id, site and profile name; the result is nullable.
    /// </summary>
    Task<WLReturnPolicy?> GetWLReturnPolicyByName(string customerId, string eBayUserId,
        string siteId, string profileName);
    Task<WLReturnPolicy?> GetWLReturnPolicyById(string customerId, string eBayUserId, string siteId, string policyId);
    Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId);
    Task<bool> SaveWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy inDb);
    Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPolicies(string customerId);
    Task<bool> DeleteWLFulfillmentPolicy(string customerId, WLFulfillmentPolicy inDb);
    Task<WLFulfillmentPolicy?> GetWLFulfillmentPolicyByName(string customerId, string eBayUserId,
        string site, string profileName);
    Task<WLFulfillmentPolicy?> GetWLFulfillmentPolicyById(string customerId, string eBayUserId, string siteId, string policyId);
    Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId);
    Task<bool> SaveWLPaymentPolicy(string customerId, WLPaymentPolicy wlPaymentPolicy);
    Task<List<WLPaymentPolicy>> GetAllWLPaymentPolicies(string customerId);
    Task<bool> DeleteWLPaymentPolicy(string customerId, WLPaymentPolicy inDb);
    Task<WLPaymentPolicy?> GetWLPaymentPolicyByName(string customerId, string eBayUserId,
        string site, string profileName);
    Task<WLPaymentPolicy?> GetWLPaymentPolicyById(string customerId, string eBayUserId, string siteId, string policyId);
    Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(string customerId, string eBayUserId, string siteId);
    /// <summary>
    /// Rate tables are saved and deleted per customer and listed per eBay user id.
    /// </summary>
    Task<bool> SaveWLRateTable(string customerId, WLRateTable wlRateTable);
    Task<bool> DeleteWLRateTable(string customerId, WLRateTable wLRateTable);
    Task<List<WLRateTable>> GetAllWLRateTablesForeBayUserId(string customerId, string eBayUserId);
    Task<List<WLPaymentPolicy>> GetAllWLPaymentPoliciesForeBayUserId(string customerId, string eBayUserId);
    Task<List<WLFulfillmentPolicy>> GetAllWLFulfillmentPoliciesForeBayUserId(string customerId, string eBayUserId);
    Task<List<WLReturnPolicy>> GetAllWLReturnPoliciesForeBayUserId(string customerId, string eBayUserId);
    /// <summary>
    /// folderTypeEnum defaults to null, so a call without it leaves the folder type unset.
    /// </summary>
    Task SaveAllFolderCounts(string customerId, FolderTypeEnum? folderTypeEnum = null);
    Task<bool> SaveFolderCount(string customerId, FolderCount folderCount);
    Task DeleteAllFolderCountsForCustomerAsync(string customerId);
    /// <summary>
    /// folderType is nullable here too, so a null filter is passed through unchanged.
    /// </summary>
    Task<List<FolderCount>> GetAllFolderCountsForCustomerAsync(string customerId,
        FolderTypeEnum? folderType);
    Task<long> GetCountOfFolderContentsInFolderAsync(string customerId, long folderId, ContentTypeEnum contentType);
    /// <summary>
    /// This overload adds valueToAppend and an ignoreExceptions switch; the overload at 539 takes
    /// only customer, document type and paging.
    /// </summary>
    Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, string valueToAppend,
        PaginationOption paginationOption, bool ignoreExceptions);
    Task<List<T>> GetAllAsync<T>(string customerId, DocumentTypeEnum docType, PaginationOption paginationOption);
    /// <summary>
    /// Reads the folder type from the customer's preferences asynchronously, while
    /// GetFolderTypeFromViewType maps a view type synchronously with no customer.
    /// </summary>
    Task<FolderTypeEnum> GetFolderTypeFromPreferencesAsync(string customerId, ViewTypeEnum viewType);
    FolderTypeEnum GetFolderTypeFromViewType(ViewTypeEnum viewType);
    /// <summary>
    /// Returns two maps: counts for system folders and counts for user folders.
    /// </summary>
    Task<(Dictionary<long, long> systemFolderCounts,
        Dictionary<long, long> userFolderCounts)> GetFolderCountForSpecifiedFolderTypeAsync(string customerId, FolderTypeEnum folderTypeEnum, string site, string eBayUserId);
    /// <summary>
    /// Saves a whole list of account entries in one call and returns one bool for all of them.
    /// </summary>
    Task<bool> SaveAccountEntriesAsync(string customerId, List<AccountEntry> accountEntry);
    Task<List<AccountEntry>> GetAllAccountEntriesForItem(string customerId, string eBayItemId);
    /// <summary>
    /// An entry is found by six values together: date, entry type, item id, reference number and
    /// memo, all under the customer.
    /// </summary>
    Task<AccountEntry?> GetAccountEntryByRefNumber(string customerId, DateTime date, string entryType, string itemId,
        string refNumber, string memo);
    Task<bool> DeleteAccountEntry(string customerId, AccountEntry accountEntry);
    Task<bool> DeleteeBayShippingDiscountProfile(string customerId, eBayShippingDiscountProfile profile);
    /// <summary>
    /// eBayUserId is nullable here, unlike the overload at 555, which also requires a site id.
    /// </summary>
    Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAsync(string customerId,
         string? eBayUserId);
    Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(string customerId, string eBayUserId, string siteId);
    /// <summary>
    /// Line items arrive grouped in a dictionary keyed by string, with the same eBay user and
    /// consignor filters as GetSalesReportForCustomer.
    /// </summary>
    Task<bool> SaveSalesReport(string customerId, Dictionary<string, List<SalesReportLineItem>> salesReportLineItems,
        string? eBayUserId, long? consignorId, bool? onlyPaidConsignors);
    /// <summary>
    /// The dates are required here, while GetAllTransactionsInDateRange takes them as nullable.
    /// </summary>
    Task<List<SalesReportLineItem>> GetSalesReportForCustomer(string customerId, DateTime startDate, DateTime endDate,
        string? eBayUserId, bool onlyForConsignor, long? consignorId, bool? onlyPaidConsignors);
    /// <summary>
    /// Returns a list of distinct dates within the given range.
    /// </summary>
    Task<List<DateTime>> GetAllUniqueTransactionDates(string customerId, DateTime startDate, DateTime endDate);
    Task<DateTime> GetLastTransactionDate(string customerId);
    /// <summary>
    /// Returns the SKU strings themselves, which can then be passed to GetListingsBySku.
    /// </summary>
    Task<List<string>> GetListOfDuplicateSkusAsync(string customerId);
    Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId, string eBayUserId);
    /// <summary>
    /// The message parameter is nullable, so the signature admits a null message.
    /// </summary>
    Task<bool> SaveIpnMessage(IpnMessage? message);
    Task<List<long>> GetAllEditedListingsAsync(string customerId);
    /// <summary>
    /// Returns listing ids, as does GetAllEditedListingsAsync above; the two differ only in which
    /// edits the name refers to.
    /// </summary>
    Task<List<long>> GetAllLocallyEditedListingIds(string customerId);

    /// <summary>
    /// Returns an untyped object that may be null, so the caller must check and cast it.
    /// </summary>
    object? GetContainer(string value);
    /// <summary>
    /// Result maps a string key to a list of duration strings; the whole dictionary can be null.
    /// </summary>
    Task<Dictionary<string, List<string>>?> GetDurationValuesAsync(string siteId, string categoryId);

    #region ListOfPossibleConditionsForCategory

    Task<string?> GetCompatibleVehicleTypeAsync(string siteId, string categoryId);
    Task<List<NameAndValue>?> GetConditionValuesAsync(string siteId, string categoryId);

    #endregion ListOfPossibleConditionsForCategory

    /// <summary>
    /// Returns the count with the query that selects the same logs. The filters are the same as in
    /// the paged member below.
    /// </summary>
    Task<(int totalRecords, string? activityJson)> GetCountOfAllActivityLogsForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string? activityType);
    /// <summary>
    /// Takes the same filters as GetCountOfAllActivityLogsForCustomer plus sorting and required
    /// paging; sortAscending is nullable here, and the list itself may be null.
    /// </summary>
    Task<List<ActivityLog>?> GetAllActivityLogsForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string? activityType, string? sortColumn, bool? sortAscending, PaginationOption paginationOption);
    /// <summary>
    /// One page of the customer's activity logs, newest first; afterwards TotalItems holds the count of
    /// all of them and ContinuationOrLastWatermark where the next page starts (null after the last).
    /// </summary>
    Task<List<ActivityLog>> GetAllActivityLogs(string customerId, PaginationOption paginationOption, CustomerDataQueryBuilder? queryBuilder);
    /// <summary>
    /// All of the customer's activity logs, newest first.
    /// </summary>
    Task<List<ActivityLog>> GetAllActivityLogs(string customerId, CustomerDataQueryBuilder? queryBuilder);
    /// <summary>
    /// Count of all items matched by the last paged GetAllActivityLogs.
    /// </summary>
    long TotalItems { get; }
    /// <summary>
    /// Where the page after the last paged GetAllActivityLogs starts; null when there is none.
    /// </summary>
    string? ContinuationOrLastWatermark { get; }
    Task<bool> DeleteActivityLog(ActivityLog activityLogToDelete);
    /// <summary>
    /// maxNbrToFetch caps how many logs come back in one call, so a caller may need to repeat the
    /// call until the list is empty.
    /// </summary>
    Task<List<ActivityLog>> GetAllActivityLogsThatCanBeDeletedForCustomer(string customerId, int maxNbrToFetch);
    /// <summary>
    /// Deletes by a list of ids and reports a single bool for the whole batch, unlike
    /// DeleteActivityLog, which takes one model.
    /// </summary>
    Task<bool> DeleteActivityLogs(string customerId, List<string> activityIds);
    Task<bool> SaveActivityLog(ActivityLog activityLog);
    /// <summary>
    /// Both id members take a collection name and a findFluent string and are restricted to
    /// BaseModel types.
    /// </summary>
    Task<List<string>> GetAllIdsForCustomer<T>(string customerId, string collectionName, string findFluent) where T : BaseModel;
    /// <summary>
    /// pi is reflection metadata from System.Reflection naming a property, and there is no customer
    /// id, so the lookup is not customer scoped.
    /// </summary>
    Task<List<string>> GetAllIds<T>(string collectionName, string findFluent, PropertyInfo pi) where T : BaseModel;
    /// <summary>
    /// Keyed by a Stripe customer id rather than the library's own customer id, as is the
    /// subscription lookup below.
    /// </summary>
    Task<List<PaymentReceived>> GetAllPaymentsReceivedForStripeCustomerAsync(string stripeCustomerId);
    Task<List<StripeSubscription>> GetAllStripeSubscriptionsForStripeCustomerAsync(string stripeCustomerId);
    Task<Consignor?> GetConsignorById(string customerId, long id);
    /// <summary>
    /// Returns a nullable template, so a customer without a default must be handled.
    /// </summary>
    Task<InvoiceTemplate?> GetDefaultInvoiceTemplateAsync(string customerId);
    /// <summary>
    /// Same shape as the listing view sort saver without isTemplate: the folder value,
    /// isSystemFolder, view name and string v.
    /// </summary>
    Task<bool> SaveSortColumnForTransactionViewOrDefaultAsync(string customerId, long value, bool isSystemFolder, string viewName, string v);
    Task<string?> GetSortColumnForTransactionViewOrDefaultAsync(string customerId, long folderId, bool isSystemFolder, string viewName);
    /// <summary>
    /// Takes a list of eBay item ids and returns a nullable list of transactions.
    /// </summary>
    Task<List<Transaction>?> GetTransactionsByItemIdsAsync(string customerId, List<string> eBayItemIds);
    /// <summary>
    /// populateAvailableValues decides whether the returned ColumnProperty entries carry their
    /// possible values.
    /// </summary>
    Task<List<ColumnProperty>?> GetListOfAvailablePropertiesForTransactionViewAsync(string customerId, bool populateAvailableValues);
    Task<bool> SaveBackgroundTask(string customerId, BackgroundTask model);
    /// <summary>
    /// Looks up one BackgroundTask by name for the customer; the result is nullable.
    /// </summary>
    Task<BackgroundTask?> GetBackgroundTaskLastRunByName(string customerId, string taskName);
    /// <summary>
    /// Looks a customer up by email without the desktop restriction of
    /// GetDesktopCustomerByEmailAddressAsync.
    /// </summary>
    Task<Customer?> GetCustomerByEmailAddressAsync(string emailAddress);
    /// <summary>
    /// Takes only the request object, with no separate customer id.
    /// </summary>
    Task<bool> SaveDataDeletionRequest(DataDeletionRequest request);

    /// <summary>
    /// fetchOnlyForActivePromotions narrows the result to listings in active promotions.
    /// </summary>
    Task<List<PromotedListing>> GetAllPromotedListingsAsync(string customerId, string eBayUserId, bool fetchOnlyForActivePromotions);
    /// <summary>
    /// Follows the bool-plus-out shape of TryGetValue, so callers check the returned bool before
    /// reading data, which is untyped and may be null.
    /// </summary>
    bool GetFromCache(CachedDataKey key, out object? data);
}
