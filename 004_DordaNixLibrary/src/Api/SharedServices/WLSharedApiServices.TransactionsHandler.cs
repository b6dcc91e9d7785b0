/*
 * Handles sales operations for the shared API service: it defines the sales report columns, queues
 * sales report generation, returns the fees for an item and returns one page of transactions.
 * GetTransactionsAsync first checks the ManageSales permission. It then fills a missing folder,
 * view name, account or site from per-customer settings, and writes values that were supplied back
 * as the new last-used ones, so a later call without them reuses them. Next it fetches the order
 * count and the page of transactions from either db or sm, depending on IsDesktop, and adds folder
 * counts and saved search parameters to the response. The last-used helpers read and write
 * settings whose names are built from ViewTypeEnum.TransactionView. The folder setting packs the
 * id and the system flag into one string, which GetLastUsedFolderAsync splits apart again.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
namespace DordaNix.Library.Api.SharedServices;
public partial class WLSharedApiServices : IWLSharedApiServices {
    /// <summary>
    /// Builds a new list on each call, in report column order: seller and sale details, the money
    /// columns from sale amount through amount payable to consignor, then item and order ids,
    /// consignor fields and buyer contact fields. PropertyName names the Transaction member to read
    /// and ColumnTitle is the header shown, and the two can differ. For example, OrderSubTotal is
    /// titled "Sale amount".
    /// </summary>
    static List<ColumnProperty> GetSalesReportColumns() {
        var columnProperties = new List<ColumnProperty>();
        var column = new ColumnProperty { DocumentType = DocumentTypeEnum.Transaction, PropertyName = "SellerEmailAddress", ColumnTitle = "Seller email", DataType = DataTypeEnum.String };
        columnProperties.Add(column);
        column = new ColumnProperty { DocumentType = DocumentTypeEnum.Transaction, PropertyName = "SellerUserId", ColumnTitle = "Seller eBay User Id", DataType = DataTypeEnum.String };
        columnProperties.Add(column);
        column = new ColumnProperty { DocumentType = DocumentTypeEnum.Transaction, PropertyName = "SaleDate", ColumnTitle = "Sale date", DataType = DataTypeEnum.DateTime };
        columnProperties.Add(column);
        column = new ColumnProperty { DocumentType = DocumentTypeEnum.Transaction, PropertyName = "ListingSiteId", ColumnTitle = "Listing site", DataType = DataTypeEnum.String };
        columnProperties.Add(column);
        // From this column on, the positional constructor is used: document type, property name,
        // data type and BulkEditGroupEnum.CommonFields are set, and every boolean argument is
        // false. ColumnTitle is assigned afterwards in the initializer.
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "Currency", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Currency" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "Quantity", null, null, false, false, null, null, DataTypeEnum.Quantity, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Quantity" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "OrderSubTotal", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Sale amount" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_ShippingServiceCost", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Shipping charged" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_SalesTaxAmount", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Taxes charged" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_AdjustmentAmount", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Adjustments" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "TotalIn", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Total Receipts" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_TotaleBayFees", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "eBay fees" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_FinalValueFee", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Final Value fees" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_PayPalFees", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "PayPal fees" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "ItemCost", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Item cost" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_HandlingCostToSeller", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Spent on Handling" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "CMP_ShippingCostToSeller", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Spent on Shipping" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "TotalOut", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Total expenses" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "NetReceipt", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Net Receipt" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "ConsignorCommission", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Consignor commission" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "AmountPayableToConsignor", null, null, false, false, null, null, DataTypeEnum.Amount, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Amount payable to consignor" };
        columnProperties.Add(column);

        // Identifier columns are typed as strings, so they are shown as text rather than as
        // amounts.
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "ItemTitle", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Title" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "SKU", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Sku" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "OrderId", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Order Id" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "ItemId", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Item Id" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "TransactionId", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Transaction Id" };
        columnProperties.Add(column);

        column = new ColumnProperty(DocumentTypeEnum.Transaction, "ConsignorName", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Consignor" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "PolicyName", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Consignor Policy" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "IsConsignorPaid", null, null, false, false, null, null, DataTypeEnum.Boolean, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Is consignor paid?" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "Name", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Buyer's name" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "BuyerEmailAddress", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Buyer's email" };
        columnProperties.Add(column);
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "Phone", null, null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Buyer's Phone" };
        columnProperties.Add(column);
        // BuyerAddress is the only Memo column, which fits multi-line address text.
        column = new ColumnProperty(DocumentTypeEnum.Transaction, "BuyerAddress", null, null, false, false, null, null, DataTypeEnum.Memo, false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null) { ColumnTitle = "Buyer's address" };
        columnProperties.Add(column);
        return columnProperties;
    }

    /// <summary>
    /// Does not build the report itself. It resolves the date range and queues a
    /// GenerateSalesReport message for background processing. With no dates and utcNow = 15 March
    /// 10:30, endDate becomes 16 March 00:00 and startDate becomes 1 March 00:00. With only EndDate
    /// = 2 April 00:00 supplied, startDate defaults to 1 April 00:00, because the default start
    /// follows the resolved end date.
    /// </summary>
    public async Task GenerateSalesReportAsync(string customerId, SalesReportRequest request, string activityLogId) {
        var utcNow = DateTime.UtcNow;
        var defaultEndDate = new DateTime(utcNow.Year, utcNow.Month, utcNow.Day).AddDays(1); // tomorrow Zero hr
        var endDate = (request.EndDate.HasValue ? request.EndDate.Value : defaultEndDate);
        var defaultStartDate = new DateTime(endDate.Year, endDate.Month, 1); // first day of month
        var startDate = (request.StartDate.HasValue ? request.StartDate.Value : defaultStartDate);
        // SpecifyKind only relabels the Kind and does not shift the clock value. A caller date of
        // 09:00 Local therefore stays 09:00 and is then treated as UTC.
        startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);
        endDate = DateTime.SpecifyKind(endDate, DateTimeKind.Utc);

        // The resolved runtime environment is passed as the message's second constructor argument,
        // as a string.
        var runTimeEnv = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

        // CheckForValidSubscription is false and IsUserInitiated is true for every report queued
        // here. SelectedAccount and SelectedConsignorId are copied as given, so null values go
        // into the message unchanged.
        var queueMessage = new QueueMessage(customerId, $"{runTimeEnv}", MessageTypeEnum.GenerateSalesReport) {
            ActivityLogId = activityLogId,
            StartDate = startDate,
            EndDate = endDate,
            eBayUserId = request.SelectedAccount,
            ConsignorId = request.SelectedConsignorId,
            OnlyPaidConsignors = request.OnlyPaidConsignors,
            CheckForValidSubscription = false,
            IsUserInitiated = true
        };
        // The message is handed to db to be saved and sent. The method completes once that call
        // finishes, not when the report is ready.
        await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
    }

    /// <summary>
    /// Passes the call straight to db and returns its account entries for the item without
    /// filtering or mapping them.
    /// </summary>
    public async Task<List<AccountEntry>> GetAllFeesForItemId(string customerId, string eBayItemId) {
        return await db.GetAllAccountEntriesForItem(customerId, eBayItemId);
    }

    /// <summary>
    /// The permission is checked for employeeCustomerId, while every setting and query uses
    /// customerId. The request object is changed in place as defaults are resolved, and the
    /// resolved values are echoed back in the ApiResponse. When isCSLoggedIn is true, the chosen
    /// account and site are used but not saved as last used. The folder and view choices are still
    /// saved.
    /// </summary>
    public async Task<ApiResponse> GetTransactionsAsync(string customerId, string employeeCustomerId, bool isCSLoggedIn, ShowSalesRequest request) {
        // A non-blank message means the permission is missing. The exception is thrown before any
        // setting is read or written.
        var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageSales).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(errorMessage)) {
            throw new InsufficientPermissionException(errorMessage);
        }

        // if folderId not provided then use the lastUsed one
        if (request.FolderId == null) {
            // Returns a null id when the setting is missing or blank.
            var (folderId, isSystemFolder) = await GetLastUsedFolderAsync(customerId).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(folderId)) {
                // long.Parse throws if the stored text is not numeric. SaveLastUsedFolderAsync
                // writes only a long in this position.
                request.FolderId = long.Parse(folderId);
                request.IsSystemFolder = isSystemFolder;
            }
            else {
                // if folderId is not found then use the System - All folder
                request.FolderId = 1004;
                request.IsSystemFolder = true;
            }
        }
        else {
            // IsSystemFolder == true turns a null flag into false, so the saved key and value
            // match what the getters build for a null flag.
            await SaveLastUsedFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder == true).ConfigureAwait(false);
        }

        // if viewName is not provided then use from the last used then default
        if (string.IsNullOrWhiteSpace(request.ViewName)) {
            // By this point FolderId has a value from one of the branches above, so .Value does
            // not throw.
            request.ViewName = await GetLastUsedViewNameOrDefaultForTransactionFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder).ConfigureAwait(false);
        }
        else {
            await SaveLastUsedViewNameForTransactionFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder == true, request.ViewName).ConfigureAwait(false);
        }

        // A blank account falls back to the saved one. An explicit "all" becomes null, and that
        // null is both saved and used as the query filter. A value loaded from settings is used
        // exactly as stored.
        if (string.IsNullOrWhiteSpace(request.eBayUserId)) {
            request.eBayUserId = await GetLastUsedeBayUserIdForViewAsync(customerId, ViewTypeEnum.TransactionView).ConfigureAwait(false);
        }
        else {
            if (request.eBayUserId == "all") {
                request.eBayUserId = null;
            }
            // Setting the value but skipping the save means the customer's own remembered choice
            // is left unchanged.
            if (!isCSLoggedIn) {
                await SaveLastUsedeBayUserIdForViewAsync(customerId, ViewTypeEnum.TransactionView, request.eBayUserId).ConfigureAwait(false);
            }
        }
        // if eBaySiteId is not provided then use from last used
        if (string.IsNullOrWhiteSpace(request.eBaySiteId)) {
            // Same resolution as for the account: blank loads the saved site, "all" becomes null,
            // and explicit values are saved unless isCSLoggedIn is true.
            request.eBaySiteId = await GetLastUsedSiteForViewAsync(customerId, ViewTypeEnum.TransactionView).ConfigureAwait(false);
        }
        else {
            if (request.eBaySiteId == "all") {
                request.eBaySiteId = null;
            }
            if (!isCSLoggedIn) {
                await SaveLastUsedSiteForViewAsync(customerId, ViewTypeEnum.TransactionView, request.eBaySiteId).ConfigureAwait(false);
            }
        }
        // check if view is system providedd or user added one
        request.IsSystemView = IsSalesSystemView(request.ViewName);
        // A zero or negative page size becomes 50. For example, MaxItemsToFetch = 0 leads to
        // PageSize = 50 in the response.
        request.MaxItemsToFetch = (request.MaxItemsToFetch > 0 ? request.MaxItemsToFetch : 50); // first time like from Web home page load


        long countOfOrders;
        string idsSql;
        List<Transaction> items;
        // The count and the item page come from the same source, chosen by IsDesktop. Both receive
        // the fully resolved request, so the total and the page use the same folder, view, account
        // and site.
        if (IsDesktop) {
            (countOfOrders, idsSql) = await db.GetCountOfOrdersAsync(customerId, request).ConfigureAwait(false);
            items = await db.GetAllAsync(customerId, request).ConfigureAwait(false);
        }
        else {
            (countOfOrders, idsSql) = await sm.GetCountOfOrdersAsync(customerId, request).ConfigureAwait(false);
            items = await sm.GetAllTransactionsAsync(customerId, request).ConfigureAwait(false);
        }
        // Maps each Transaction to a TransactionResponse for the response payload.
        var models = UtilsType.CreateTargetsFromSources<TransactionResponse, Transaction>(items);

        // The folder counts use the resolved site and account. Either may be null after "all" was
        // chosen.
        var (systemFolderCounts, userFolderCounts) = await db.GetFolderCountForSpecifiedFolderTypeAsync(customerId, FolderTypeEnum.Sales, request.eBaySiteId, request.eBayUserId).ConfigureAwait(false);

        // Query carries idsSql encrypted with customerId. ContinuationToken, SortColumn and
        // ColumnProperties are copied from the request as they stand after the data calls.
        var res = new ApiResponse {
            StatusCode = 200,
            Data = models,
            ContinuationToken = request.ContinuationToken,
            FolderId = request.FolderId,
            IsSystemFolder = request.IsSystemFolder == true,
            SortColumn = request.SortColumn,
            SortAscending = request.SortAscending,
            ViewName = request.ViewName,
            ColumnProperties = request.ColumnProperties,
            TotalDocumentCount = countOfOrders,
            PageSize = request.MaxItemsToFetch,
            eBayUserId = request.eBayUserId,
            Site = request.eBaySiteId,
            SystemFolderCountsByFolderId = systemFolderCounts,
            UserFolderCountsByFolderId = userFolderCounts,
            Query = UtilsType.EncryptString(idsSql, customerId),
        };
        // The search parameters are serialized to JSON and saved under one of two setting names,
        // chosen by IsSingleSearch. Each search replaces the previous value of that setting.
        if (request.SearchParams != null) {
            var searchParamsAsJson = JsonSerializer.Serialize(request.SearchParams);
            var settingName = string.Empty;
            if (request.SearchParams.IsSingleSearch) {
                settingName = SettingNameEnum.SalesLastSingleSearchModel.ToString();
            }
            else {
                settingName = SettingNameEnum.SalesLastSearchModel.ToString();
            }
            // Gets or creates the setting, the same pattern the save helpers below use, so each
            // setting name has a single stored value.
            var setting = await db.GetSettingByNameAsync(customerId, settingName);
            if (setting == null) {
                setting = new Setting { SettingName = settingName };
            }
            setting.SettingValue = searchParamsAsJson;
            await db.SaveSettingAsync(customerId, setting);
        }

        // CountsLastUpdatedOn is set only when the setting exists. DateTime.Parse uses the current
        // culture and throws on text it cannot parse.
        var settingForLastUpdatedOn = await db.GetSettingByNameAsync(customerId, SettingNameEnum.SalesFolderCountsLastUpdatedOn.ToString()).ConfigureAwait(false);
        if (settingForLastUpdatedOn != null) {
            res.CountsLastUpdatedOn = DateTime.Parse(settingForLastUpdatedOn.SettingValue);
        }
        return res;
    }

    /// <summary>
    /// Gets last used folder - useful when user comes to listings for subsequent times - to bring up what he looked at recently
    /// </summary>
    /// <param name="customerId"></param>
    /// <remarks>A string "folderId_isSystemFolder"</remarks>
    async Task<(string, bool)> GetLastUsedFolderAsync(string customerId) {
        // The setting name contains the enum member name, giving "TransactionView_LastUsedFolder".
        // It must match the name in SaveLastUsedFolderAsync.
        var settingName = $"{ViewTypeEnum.TransactionView}_LastUsedFolder";
        var setting = await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (setting is null || string.IsNullOrWhiteSpace(setting.SettingValue)) {
            return (null, false);
        }

        // A value of "1004_True" splits into "1004" and "True". bool.Parse accepts "True" or
        // "False" regardless of case. A value without an underscore has no second part, and
        // indexing it throws.
        var folderIdAndIsSystemFolder = setting.SettingValue.Split("_");
        return (folderIdAndIsSystemFolder[0], bool.Parse(folderIdAndIsSystemFolder[1]));
    }

    async Task SaveLastUsedFolderAsync(string customerId, long folderId, bool isSystemFolder) {
        // bool.TrueString and bool.FalseString give "True" and "False", the form that
        // GetLastUsedFolderAsync parses back.
        var isSystemFolderStr = (isSystemFolder ? bool.TrueString : bool.FalseString);
        var settingName = $"{ViewTypeEnum.TransactionView}_LastUsedFolder";
        var setting = await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (setting == null) {
            setting = new Setting {
                SettingName = settingName
            };
        }
        // For example, folderId 1004 with isSystemFolder true is stored as "1004_True".
        setting.SettingValue = $"{folderId}_{isSystemFolderStr}";
        await db.SaveSettingAsync(customerId, setting).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns "Overview" when there is no folder id or no saved view. The key includes customerId,
    /// the folder id and the flag, for example
    /// "TransactionView_LastUsedViewForFolder_c1_1004_True". A null isSystemFolder is treated as
    /// False.
    /// </summary>
    async Task<string> GetLastUsedViewNameOrDefaultForTransactionFolderAsync(string customerId, long? folderId, bool? isSystemFolder) {
        if (!folderId.HasValue) {
            return "Overview";
        }
        var isSystemFolderStr = (isSystemFolder.HasValue && isSystemFolder.Value ? bool.TrueString : bool.FalseString);
        // Each folder, system or user, remembers its own view, so switching folders restores that
        // folder's view.
        var settingName = $"{ViewTypeEnum.TransactionView}_LastUsedViewForFolder_{customerId}_{folderId.Value}_{isSystemFolderStr}";
        var setting = await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (setting is null || string.IsNullOrWhiteSpace(setting.SettingValue)) {
            return "Overview";
        }
        return setting.SettingValue;
    }

    async Task SaveLastUsedViewNameForTransactionFolderAsync(string customerId, long folderId, bool isSystemFolder, string lastUsedViewName) {
        var isSystemFolderStr = (isSystemFolder ? bool.TrueString : bool.FalseString);
        // Must build exactly the same key as
        // GetLastUsedViewNameOrDefaultForTransactionFolderAsync, or a saved view would never be
        // found again.
        var settingName = $"{ViewTypeEnum.TransactionView}_LastUsedViewForFolder_{customerId}_{folderId}_{isSystemFolderStr}";
        var setting = await db.GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (setting == null) {
            setting = new Setting {
                SettingName = settingName
            };
        }
        // The view name is stored as given, without checking that the view exists.
        setting.SettingValue = lastUsedViewName;
        await db.SaveSettingAsync(customerId, setting).ConfigureAwait(false);
    }

    /// <summary>
    /// Decided only by membership in SalesSystemViewNames. The string comparison used is whatever
    /// that collection's Contains applies.
    /// </summary>
    bool IsSalesSystemView(string viewName) {
        return SalesSystemViewNames.Contains(viewName);
    }
}
