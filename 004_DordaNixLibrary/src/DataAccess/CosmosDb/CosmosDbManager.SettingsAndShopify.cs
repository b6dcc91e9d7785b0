/*
 * Reads and writes per-customer documents for sales reports, settings, Shopify products and
 * stores, storage locations and store categories, each queried by a partition key built from the
 * customer id and document type in the CustomerData container. Settings are found by name, and
 * composite names hold per-view preferences such as sort columns and expanded folders; every
 * setting write first looks up the existing document of that name so it overwrites rather than
 * adds. Configured eBay sites, storage locations and store categories are cached as JSON strings
 * per customer when CachingService is present, and the writers in this class drop those cache
 * entries. Every save and delete first runs a per-type SetStandardFields overload that stamps
 * CustomerId, Type and the document id, then calls the shared SaveAsync or DeleteAsync.
 */
using System.Text.Json;

using CommunityToolkit.Mvvm.Messaging;

using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb;

public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
{
    #region SalesReport

    /// <summary>
    /// Returns sales report lines whose SaleDate lies in the inclusive range startDate to endDate,
    /// narrowed by the optional seller, consignor and paid-state filters. A null, zero or negative
    /// consignorId applies no consignor filter.
    /// </summary>
    public Task<List<SalesReportLineItem>> GetSalesReportForCustomer(string customerId,
        DateTime startDate, DateTime endDate, string? eBayUserId, bool onlyForConsignor, long? consignorId,
        bool? onlyPaidConsignors)
    {
        // All sales report lines of one customer share this partition key, so the query stays
        // within a single partition.
        string partitionkey = MakePartitionKey(customerId, DocumentTypeEnum.SalesReport);
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", partitionkey },
            { "@startDate", startDate },
            { "@endDate", endDate },
        };
        // Filters are appended as parameterised clauses, so caller strings never become part of
        // the SQL text.
        string sqlcmd = "SELECT * FROM c"
                        + " WHERE c.PartitionKey = @pk"
                        + " AND c.SaleDate >= @startDate"
                        + " AND c.SaleDate <= @endDate";
        // A null, empty or whitespace eBayUserId means lines from every seller are returned.
        if (!string.IsNullOrWhiteSpace(eBayUserId))
        {
            sqlcmd += " AND c.SellerUserId=@sellerUserId";
            parameters.Add("@sellerUserId", eBayUserId);
        }
        // A specific consignor takes precedence, and onlyForConsignor is then ignored; without
        // one, onlyForConsignor keeps only lines that have some consignor.
        if (consignorId is > 0)
        {
            sqlcmd += " AND c.ConsignorId=@consignorId";
            parameters.Add("@consignorId", consignorId);
        }
        else if (onlyForConsignor)
        {
            sqlcmd += " AND NOT IS_NULL(c.ConsignorId)";
        }
        // Filters on the paid flag whenever a value is given, so false returns only unpaid lines.
        // Without a specific consignor it also requires a consignor, e.g. consignorId 0 with
        // onlyPaidConsignors true returns paid lines of any consignor and never lines without one.
        if (onlyPaidConsignors != null)
        {
            if (consignorId is > 0)
            {
                sqlcmd += " AND c.IsConsignorPaid=@onlyPaidConsignors";
            }
            else
            {
                sqlcmd += " AND NOT IS_NULL(c.ConsignorId) AND c.IsConsignorPaid=@onlyPaidConsignors";
            }
            parameters.Add("@onlyPaidConsignors", onlyPaidConsignors.Value);
        }

        // MaxItemsToFetch is set explicitly here, not left as null as some queries below do.
        return this.ExecuteSQLAsync<SalesReportLineItem>(sqlcmd,
            parameters, containerId: CollectionIds.CustomerData,
            new PaginationOption { MaxItemsToFetch = -1 });
    }

    /// <summary>
    /// Looks up the lines stored under one OrderLineItemId with the same seller, consignor and
    /// paid-state filters as the date-range overload, but without an onlyForConsignor flag.
    /// SaveSalesReport uses it to find the lines it is about to replace.
    /// </summary>
    public Task<List<SalesReportLineItem>> GetSalesReportForCustomer(string customerId,
        string orderLineItemId, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
    {
        string partitionkey = MakePartitionKey(customerId, DocumentTypeEnum.SalesReport);
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", partitionkey },
            { "@orderLineItemId", orderLineItemId },
        };
        string sqlcmd = "SELECT * FROM c"
                        + " WHERE c.PartitionKey = @pk"
                        + " AND c.OrderLineItemId = @orderLineItemId";
        if (!string.IsNullOrWhiteSpace(eBayUserId))
        {
            sqlcmd += " AND c.SellerUserId=@sellerUserId";
            parameters.Add("@sellerUserId", eBayUserId);
        }
        if (consignorId is > 0)
        {
            sqlcmd += " AND c.ConsignorId=@consignorId";
            parameters.Add("@consignorId", consignorId);
        }
        if (onlyPaidConsignors != null)
        {
            if (consignorId is > 0)
            {
                sqlcmd += " AND c.IsConsignorPaid=@onlyPaidConsignors";
            }
            else
            {
                sqlcmd += " AND NOT IS_NULL(c.ConsignorId) AND c.IsConsignorPaid=@onlyPaidConsignors";
            }
            parameters.Add("@onlyPaidConsignors", onlyPaidConsignors.Value);
        }

        return this.ExecuteSQLAsync<SalesReportLineItem>(sqlcmd,
            parameters, containerId: CollectionIds.CustomerData,
            new PaginationOption { MaxItemsToFetch = -1 });
    }

    /// <summary>
    /// Replaces the stored lines of each order line item given as a dictionary key with the lines
    /// in its value list. Only previous lines that also match the seller, consignor and paid
    /// filters are deleted, so lines outside those filters stay stored next to the new ones. It
    /// returns true whatever the individual saves report.
    /// </summary>
    public async Task<bool> SaveSalesReport(string customerId,
        Dictionary<string, List<SalesReportLineItem>> salesReportLineItems, string? eBayUserId,
        long? consignorId, bool? onlyPaidConsignors)
    {
        // One list collects the delete tasks and is then cleared and reused for the save tasks.
        List<Task> tasks = new List<Task>();
        //First:CleanUp the previous items with the same id
        foreach (string orderLineItemId in salesReportLineItems.Keys)
        {
            // Lookups run one key at a time, while the deletes they find are started without
            // waiting and run together.
            List<SalesReportLineItem> previousDetails = await this
                .GetSalesReportForCustomer(customerId,
                    orderLineItemId, eBayUserId, consignorId, onlyPaidConsignors).ConfigureAwait(false);
            foreach (SalesReportLineItem element in previousDetails)
            {
                tasks.Add(DeleteAsync(element));
            }
        }
        // All deletes finish before any save starts, so a new line that reuses an old id cannot be
        // removed by a delete still in flight.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        tasks.Clear();

        // Each new line is stamped with the customer and the SalesReport type before saving; an id
        // already on the line is kept.
        foreach (string orderLineItemId in salesReportLineItems.Keys)
        {
            foreach (SalesReportLineItem element in salesReportLineItems[orderLineItemId])
            {
                element.CustomerId = customerId;
                element.Type = DocumentTypeEnum.SalesReport.ToString();
                if (string.IsNullOrWhiteSpace(element.id))
                {
                    // Only lines without an id get a fresh one from GetNextId for this customer
                    // and type.
                    element.id = GetNextId(customerId, DocumentTypeEnum.SalesReport).ToString();
                }
                tasks.Add(SaveAsync(element));
            }
        }
        await Task.WhenAll(tasks).ConfigureAwait(false);
        return true;
    }

    #endregion SalesReport

    #region Settings

    /// <summary>
    /// Returns every Setting document of the customer through the shared GetAllAsync, with no name
    /// filter and no cache.
    /// </summary>
    public async Task<List<Setting>> GetAllSettingsAsync(string customerId)
    {
        return await this.GetAllAsync<Setting>(customerId, DocumentTypeEnum.Setting).ConfigureAwait(false);
    }

    /// <summary>
    /// Converts the enum to its member name, so SettingNameEnum.SelectedSites is looked up as
    /// "SelectedSites".
    /// </summary>
    public async Task<Setting?> GetSettingByNameAsync(string customerId, SettingNameEnum settingName)
    {
        return await GetSettingByNameAsync(customerId, settingName.ToString()).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the setting with this exact name, or null when none exists. When several documents
    /// share the name, the first one returned is kept and every other one is deleted, so this read
    /// can also write.
    /// </summary>
    public async Task<Setting?> GetSettingByNameAsync(string customerId, string settingName)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", MakePartitionKey(customerId, DocumentTypeEnum.Setting) },
            { "@settingName", settingName },
        };
        // Property names come from nameof, so the query follows renames of PartitionKey and
        // SettingName on the model.
        string sqlcmd = $"SELECT * FROM c WHERE " +
                        $"c.{nameof(Setting.PartitionKey)} = @pk AND " +
                        $"c.{nameof(Setting.SettingName)} = @settingName";
        List<Setting> settings = await ExecuteSQLAsync<Setting>(sqlcmd, parameters, CollectionIds.CustomerData, null).ConfigureAwait(false);
        // No ORDER BY is given, so which duplicate survives depends on the order the query returns
        // them; with three matches, two are deleted one after another before the first is
        // returned.
        if (settings is { Count: > 0 })
        {
            //Delete dups
            for (int i = 1; i < settings.Count; i++)
            {
                // DeleteSettingAsync rebuilds the id from SettingId through SetStandardFields
                // before deleting.
                await DeleteSettingAsync(customerId, settings[i]).ConfigureAwait(false);
            }
            return settings[0];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Fetches all settings whose names appear in the list, in one query, using ARRAY_CONTAINS over
    /// the list passed as an array parameter. Unlike GetSettingByNameAsync it leaves duplicates in
    /// place, and names with no setting are simply absent from the result.
    /// </summary>
    public async Task<List<Setting>> GetSettingsByNamesAsync(string customerId, List<string> settingNames)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", MakePartitionKey(customerId, DocumentTypeEnum.Setting) },
            { "@settingNames", settingNames.ToArray() },
        };
        string sqlcmd = $"SELECT * FROM c WHERE " +
                        $"c.{nameof(Setting.PartitionKey)} = @pk AND " +
                        $"ARRAY_CONTAINS(@settingNames, c.{nameof(Setting.SettingName)})";
        List<Setting> models = await ExecuteSQLAsync<Setting>(sqlcmd, parameters, CollectionIds.CustomerData, null).ConfigureAwait(false);
        return models;
    }

    /// <summary>
    /// Returns the configured eBay sites from the SelectedSites setting, or null when that setting
    /// does not exist. A cached string is used when present; otherwise the setting is read and the
    /// result is cached.
    /// </summary>
    public async Task<string[]?> GetAlleBaySitesConfiguredAsArrayAsync(string customerId)
    {
        // Check cache first
        if (CachingService != null)
        {
            string? cacheString = await CachingService.GetStringAsync(customerId, availableeBaySitesConfiguredCacheKey).ConfigureAwait(false);
            if (cacheString != null)
            {
                // A cached missing setting is stored as the JSON text "null", which is not a null
                // string, so it deserialises back to a null array without another database read.
                return JsonSerializer.Deserialize<string[]>(cacheString);
            }
        }
        Setting? model = await GetSettingByNameAsync(customerId, SettingNameEnum.SelectedSites).ConfigureAwait(false);
        // Splits on commas and drops empty entries but trims nothing: "A,,B" gives ["A","B"],
        // while "A, B" gives ["A"," B"].
        string[]? sites = model?.SettingValue.Split(",", StringSplitOptions.RemoveEmptyEntries);

        // Cache result
        if (CachingService != null)
        {
            string cacheString = JsonSerializer.Serialize(sites);
            await CachingService.SetStringAsync(customerId, availableeBaySitesConfiguredCacheKey, cacheString).ConfigureAwait(false);
        }
        return sites;
    }

    /// <summary>
    /// Adds one site to the SelectedSites setting when it is not already listed, then drops the
    /// cached list and broadcasts the change. A missing setting is treated as an empty list, so the
    /// first site creates it.
    /// </summary>
    public async Task AddSiteIfMissing(string customerId, string site)
    {
        string[] currentSites = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? Array.Empty<string>();
        // Contains on a string array compares ordinally, so the same site in a different letter
        // case counts as missing and is added.
        if (!currentSites.Contains(site))
        {
            List<string> newSites = new List<string>(currentSites);
            newSites.Add(site);
            // The stored list is kept sorted with the default string comparer and joined with
            // commas, the same separator the reader splits on.
            newSites.Sort();
            string csv = string.Join(',', newSites);
            Setting setting = new Setting { SettingName = SettingNameEnum.SelectedSites.ToString(), SettingValue = csv };
            await SaveSettingAsync(customerId, setting).ConfigureAwait(false);
            // The cache entry is removed only after the save, so the next read of the site list
            // goes to the database and sees the new value.
            CachingService?.Remove(customerId, availableeBaySitesConfiguredCacheKey);
            ListOfSitesChangedMessage listOfSitesChangedMessage = new ()
            {
                SiteAdded = site
            };
            // Recipients registered with the default WeakReferenceMessenger get the site that was
            // added; the message is sent whatever SaveSettingAsync returned.
            WeakReferenceMessenger.Default.Send(listOfSitesChangedMessage);
        }
    }

    /// <summary>
    /// Removes a site from the SelectedSites setting when it is present, then saves, drops the
    /// cached list and broadcasts the removal, mirroring AddSiteIfMissing. Removing the last site
    /// saves an empty string rather than deleting the setting.
    /// </summary>
    public async Task DeleteSiteIfConfigured(string customerId, string site)
    {
        string[] currentSites = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? Array.Empty<string>();
        if (currentSites.Contains(site))
        {
            List<string> newSites = new List<string>(currentSites);
            // List.Remove removes only the first match, which is enough because the saved list
            // never gains duplicates through AddSiteIfMissing.
            newSites.Remove(site);
            newSites.Sort();
            string csv = string.Join(',', newSites);
            Setting setting = new Setting { SettingName = SettingNameEnum.SelectedSites.ToString(), SettingValue = csv };
            await SaveSettingAsync(customerId, setting).ConfigureAwait(false);
            CachingService?.Remove(customerId, availableeBaySitesConfiguredCacheKey);
            ListOfSitesChangedMessage listOfSitesChangedMessage = new ()
            {
                SiteDeleted = site
            };
            WeakReferenceMessenger.Default.Send(listOfSitesChangedMessage);
        }
    }

    /// <summary>
    /// Returns the saved sort column for one listing view, or "c.ListingId:desc" when none is
    /// saved.
    /// </summary>
    public async Task<string> GetSortColumnForListingViewOrDefaultAsync(string customerId,
        long folderId, bool isSystemFolder, bool isTemplate, string viewName)
    {
        // The setting name combines customer, template flag, folder, system-folder flag and view
        // name; bools print as True or False, e.g. folder 5, not system, template, view "Main"
        // gives "ListingsViewSortColumns_<customerId>_True_5_False_Main". The save method must
        // build the same string in the same order.
        string settingName = $"{SettingNameEnum.ListingsViewSortColumns}_{customerId}_{isTemplate}_{folderId}_{isSystemFolder}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        return (model != null) ? model.SettingValue : "c.ListingId:desc";
    }

    /// <summary>
    /// Stores the sort column for one listing view, updating the existing setting of that composite
    /// name or creating it.
    /// </summary>
    public async Task<bool> SaveSortColumnForListingViewOrDefaultAsync(string customerId,
        long folderId, bool isSystemFolder, bool isTemplate, string viewName, string sortColumn)
    {
        string settingName = $"{SettingNameEnum.ListingsViewSortColumns}_{customerId}_{isTemplate}_{folderId}_{isSystemFolder}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (model != null)
        {
            model.SettingValue = sortColumn;
        }
        else
        {
            model = new Setting { SettingName = settingName, SettingValue = sortColumn };
        }
        // SaveSettingAsync repeats the lookup by name, so a new Setting here still ends up with
        // the id of any document saved meanwhile under that name.
        return await SaveSettingAsync(customerId, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Stores which folders are expanded for a view type, one setting per customer, view type and
    /// system-folder flag. The previous value is replaced as a whole by the new list.
    /// </summary>
    public async Task<bool> SaveFolderExpansionStateForViewAsync(string customerId, List<long> folderIds, bool isSystemFolder, ViewTypeEnum viewType)
    {
        string settingName = $"{SettingNameEnum.ExpandedFolders}_{customerId}_{viewType}_{isSystemFolder}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false) ?? new Setting { SettingName = settingName };
        // The CSV is read back by GetFolderExpansionStateForViewAsync, which splits on commas.
        model.SettingValue = UtilsType.CollectionToCSV(folderIds, false, true);
        return await SaveSettingAsync(customerId, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the expanded folder ids for a view type, or an empty list when nothing is saved.
    /// </summary>
    public async Task<List<long>> GetFolderExpansionStateForViewAsync(string customerId, bool isSystemFolder, ViewTypeEnum viewType)
    {
        string settingName = $"{SettingNameEnum.ExpandedFolders}_{customerId}_{viewType}_{isSystemFolder}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        // Entries that do not parse as long are dropped instead of failing, e.g. "3,x,7" gives [3,
        // 7].
        return (model?.SettingValue ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(value => long.TryParse(value, out var folderId) ? folderId : (long?)null).OfType<long>().ToList();
    }

    /// <summary>
    /// Same pattern as the listing view sort column, but keyed only by customer and view name, with
    /// the same "c.ListingId:desc" default.
    /// </summary>
    public async Task<string> GetSortColumnForListingTemplateViewOrDefaultAsync(string customerId, string viewName)
    {
        string settingName = $"{SettingNameEnum.ListingTemplatesViewSortColumns}_{customerId}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        return (model != null) ? model.SettingValue : "c.ListingId:desc";
    }

    /// <summary>
    /// Stores the sort column for one transaction view under a name built from customer, folder,
    /// system-folder flag and view name.
    /// </summary>
    public async Task<bool> SaveSortColumnForTransactionViewOrDefaultAsync(string customerId,
        long folderId, bool isSystemFolder, string viewName, string sortColumn)
    {
        string settingName = $"{SettingNameEnum.TransactionsViewSortColumns}_{customerId}_{folderId}_{isSystemFolder}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        if (model != null)
        {
            model.SettingValue = sortColumn;
        }
        else
        {
            model = new Setting { SettingName = settingName, SettingValue = sortColumn };
        }
        return await SaveSettingAsync(customerId, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads the transaction view sort column under the same composite name as the save above,
    /// defaulting to "CreatedDate:DESC".
    /// </summary>
    public async Task<string> GetSortColumnForTransactionViewOrDefaultAsync(string customerId,
        long folderId, bool isSystemFolder, string viewName)
    {
        string settingName = $"{SettingNameEnum.TransactionsViewSortColumns}_{customerId}_{folderId}_{isSystemFolder}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        return (model != null) ? model.SettingValue : "CreatedDate:DESC";
    }

    #region ShopifyProductsView

    /// <summary>
    /// Reads the Shopify products view sort column keyed by customer and view name, defaulting to
    /// "c.Title"; the save that writes this name is not in this class.
    /// </summary>
    public async Task<string> GetSortColumnForShopifyProductsViewOrDefaultAsync(string customerId, string viewName)
    {
        string settingName = $"{SettingNameEnum.ShopifyProductsViewSortColumns}_{customerId}_{viewName}";
        Setting? model = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
        return (model != null) ? model.SettingValue : "c.Title";
    }

    #endregion ShopifyProductsView

    /// <summary>
    /// Saves a setting so there is one document per name: when one already exists, its id and
    /// SettingId are copied onto the model, so SaveAsync writes to that document instead of adding
    /// a second one.
    /// </summary>
    public async Task<bool> SaveSettingAsync(string customerId, Setting model)
    {
        Setting? databaseSetting = await GetSettingByNameAsync(customerId, model.SettingName).ConfigureAwait(false);
        if (databaseSetting != null)
        {
            //Copy the Id from the database object that was retrieved
            model.id = databaseSetting.id;
            model.SettingId = databaseSetting.SettingId;
        }

        // Runs after the id copy, so SetStandardFields asks GetNextId for a new SettingId only
        // when no stored setting had this name and the model had none.
        SetStandardFields(customerId, model);
        return await this.SaveAsync(model).ConfigureAwait(false);
    }

    /// <summary>
    /// Stamps the standard fields before deleting, so the id deleted is always rebuilt from
    /// SettingId; a model with SettingId 0 gets a new SettingId first.
    /// </summary>
    public Task<bool> DeleteSettingAsync(string customerId, Setting model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync(model);
    }

    /// <summary>
    /// Sets customer and type, assigns a SettingId when it is 0, and always rebuilds id from type
    /// and SettingId; SettingId 42 gives id "Setting_42". Any id already on the model is
    /// overwritten.
    /// </summary>
    private void SetStandardFields(string customerId, Setting model)
    {
        model.CustomerId = customerId;
        model.Type = DocumentTypeEnum.Setting.ToString();
        if (model.SettingId == 0)
        {
            model.SettingId = GetNextId(customerId, DocumentTypeEnum.Setting);
        }
        model.id = $"{model.Type}_{model.SettingId}";
    }

    #endregion Settings

    #region ShopifyProduct

    /// <summary>
    /// Returns every Shopify product in the customer's partition.
    /// </summary>
    public async Task<List<ShopifyProduct>> GetAllShopifyProducts(string customerId, ShowShopifyProductsRequest request)
    {
        //Build a select all by partitionkey
        string partitionkey = MakePartitionKey(customerId, DocumentTypeEnum.ShopifyProduct);
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", partitionkey },
        };
        string sqlcmd = $"SELECT * FROM c WHERE c.{nameof(ShopifyProduct.PartitionKey)} = @pk";
        return await ExecuteSQLAsync<ShopifyProduct>(sqlcmd, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the Shopify product whose document id equals shopifyProductId in the customer's
    /// partition, or null when the query finds none.
    /// </summary>
    public async Task<ShopifyProduct?> GetShopifyProductById(string customerId, string shopifyProductId)
    {
        string partitionkey = MakePartitionKey(customerId, DocumentTypeEnum.ShopifyProduct);
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", partitionkey },
            { "@shopifyProductId", shopifyProductId },
        };
        // nameof(Setting.id) yields "id", the document id field that ShopifyProduct also has.
        string sqlcmd = $"SELECT * FROM c WHERE c.{nameof(ShopifyProduct.PartitionKey)} = @pk AND " +
                $"c.{nameof(Setting.id)} = @shopifyProductId";
        List<ShopifyProduct> models = await this.ExecuteSQLAsync<ShopifyProduct>(sqlcmd, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
        if (models == null || models.Count == 0)
        {
            return null;
        }
        return models[0];
    }

    /// <summary>
    /// Stamps standard fields, including an id when the model has none, before saving.
    /// </summary>
    public Task<bool> SaveShopifyProduct(string customerId, ShopifyProduct model)
    {
        SetStandardFields(customerId, model);
        return this.SaveAsync(model);
    }

    public Task<bool> DeleteShopifyProduct(string customerId, ShopifyProduct model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync(model);
    }

    /// <summary>
    /// Unlike settings, the product id gets no type prefix and is generated only when blank, so an
    /// id already set by the caller is kept.
    /// </summary>
    private void SetStandardFields(string customerId, ShopifyProduct model)
    {
        model.CustomerId = customerId;
        model.Type = DocumentTypeEnum.ShopifyProduct.ToString();
        if (string.IsNullOrWhiteSpace(model.id))
        {
            model.id = GetNextId(customerId, DocumentTypeEnum.ShopifyProduct).ToString();
        }
    }

    #endregion ShopifyProduct

    #region ShopifyStore

    /// <summary>
    /// Returns the customer's Shopify stores, all of them when storeName is blank or only those
    /// with that exact name.
    /// </summary>
    public async Task<List<ShopifyStore>> GetShopifyStore(string customerId, string? storeName)
    {
        //Build a select
        string partitionkey = MakePartitionKey(customerId, DocumentTypeEnum.ShopifyStore);
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", partitionkey },
        };
        string sqlcmd = $"SELECT * FROM c WHERE c.{nameof(ShopifyStore.PartitionKey)} = @pk";
        if (!string.IsNullOrWhiteSpace(storeName))
        {
            sqlcmd += $" AND c.{nameof(ShopifyStore.ShopifyStoreName)} = @storeName";
            parameters.Add("@storeName", storeName);
        }
        return await ExecuteSQLAsync<ShopifyStore>(sqlcmd, parameters, CollectionIds.CustomerData, null).ConfigureAwait(false);
    }

    /// <summary>
    /// Stamps customer, type and the name-based id before saving.
    /// </summary>
    public Task<bool> SaveShopifyStore(string customerId, ShopifyStore model)
    {
        SetStandardFields(customerId, model);
        return SaveAsync(model);
    }

    public Task<bool> DeleteShopifyStore(string customerId, ShopifyStore model)
    {
        SetStandardFields(customerId, model);
        return DeleteAsync(model);
    }

    /// <summary>
    /// The id is derived only from the store name, e.g. "ShopifyStore_myshop", so two stores with
    /// the same name map to one id, and changing ShopifyStoreName gives the model a different id.
    /// </summary>
    private static void SetStandardFields(string customerId, ShopifyStore model)
    {
        model.CustomerId = customerId;
        model.Type = DocumentTypeEnum.ShopifyStore.ToString();
        model.id = (model.Type + "_" + model.ShopifyStoreName);
    }

    #endregion ShopifyStore

    #region StorageLocations

    /// <summary>
    /// Returns every storage location of the customer, from the cache when present and otherwise
    /// from the database, caching the result for the by-id and by-name lookups below.
    /// </summary>
    public async Task<List<StorageLocation>> GetAllStorageLocationsAsync(string customerId)
    {
        if (CachingService != null)
        {
            string? cacheString = await CachingService.GetStringAsync(customerId, availableStorageLocationsCacheKey).ConfigureAwait(false);
            if (cacheString != null)
            {
                return JsonSerializer.Deserialize<List<StorageLocation>>(cacheString);
            }
        }
        // On a miss the whole list is loaded and serialised under the shared cache key.
        List<StorageLocation> models = await GetAllAsync<StorageLocation>(customerId, DocumentTypeEnum.StorageLocation);
        if (CachingService != null)
        {
            string cacheString = JsonSerializer.Serialize(models);
            await CachingService.SetStringAsync(customerId, availableStorageLocationsCacheKey, cacheString).ConfigureAwait(false);
        }
        return models;
    }

    /// <summary>
    /// With a cached list the location is found in memory by LocationId; a cached list without it
    /// returns null. Without a cached list it reads the document by id and does not fill the cache.
    /// </summary>
    public async Task<StorageLocation?> GetStorageLocationByIdAsync(string customerId, long locationId)
    {
        if (CachingService != null)
        {
            string? cacheString = await CachingService.GetStringAsync(customerId, availableStorageLocationsCacheKey).ConfigureAwait(false);
            if (cacheString != null)
            {
                return JsonSerializer.Deserialize<List<StorageLocation>>(cacheString).FirstOrDefault(x => x.LocationId == locationId);
            }
        }
        return await GetByIdAsync<StorageLocation>(customerId, DocumentTypeEnum.StorageLocation, locationId.ToString());
    }

    /// <summary>
    /// Finds locations by exact name, in memory when the list is cached, otherwise by a query; both
    /// paths compare names case-sensitively.
    /// </summary>
    public async Task<List<StorageLocation>> GetStorageLocationsByNameAsync(string customerId, string locationName)
    {
        if (CachingService != null)
        {
            string? cacheString = await CachingService.GetStringAsync(customerId, availableStorageLocationsCacheKey).ConfigureAwait(false);
            if (cacheString != null)
            {
                return JsonSerializer.Deserialize<List<StorageLocation>>(cacheString).FindAll(x => x.LocationName == locationName);
            }
        }
        Dictionary<string, object> parameters = new Dictionary<string, object>()
        {
            { "@pk", MakePartitionKey(customerId, DocumentTypeEnum.StorageLocation) },
            { "@locationName", locationName },
        };
        string sqlcmd = $"SELECT * FROM c WHERE " +
                        $"c.{nameof(StorageLocation.PartitionKey)} = @pk AND " +
                        $"c.{nameof(StorageLocation.LocationName)} = @locationName";

        return await ExecuteSQLAsync<StorageLocation>(sqlcmd, parameters, CollectionIds.CustomerData, null).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the find-or-create step inside _storageLocationLocker.LockAsync; the SingleThread
    /// method below has no locking of its own, so callers that may overlap go through this one.
    /// </summary>
    public async Task<long?> FindOrCreateStorageLocationID(string customerId, string country, string postalCode, string location)
    {
        return await _storageLocationLocker.LockAsync(async () =>
        {
            return await FindOrCreateStorageLocationIDSingleThread(customerId, country, postalCode, location);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the id of the first stored location that matches country, postal code and location,
    /// creating a new location when none matches. Returns null without any read when country is
    /// blank.
    /// </summary>
    public async Task<long?> FindOrCreateStorageLocationIDSingleThread(string customerId, string country, string postalCode, string location)
    {
        if (string.IsNullOrWhiteSpace(country))
        {
            return null;
        }
        // Reads through the cache, which SaveStorageLocationAsync clears, so a location created by
        // an earlier call is seen here.
        List<StorageLocation> models = await GetAllStorageLocationsAsync(customerId).ConfigureAwait(false);
        long? locationId = null;

        //Verify location and postalcode and country match exactly
        foreach (var model in models)
        {
            // Country must always match, ignoring case.
            if (!model.Country.Equals(country, StringComparison.InvariantCultureIgnoreCase))
            {
                continue;
            }
            // Postal codes must be equal ignoring case when both are set; if exactly one side is
            // blank the location is skipped, and two blanks count as a match. For example, input
            // "" against a stored "10115" does not match.
            if (!string.IsNullOrWhiteSpace(postalCode) && !string.IsNullOrWhiteSpace(model.PostalCode))
            {
                if (!model.PostalCode.Equals(postalCode, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
            }
            else if (!string.IsNullOrWhiteSpace(postalCode) || !string.IsNullOrWhiteSpace(model.PostalCode))
            {
                continue;
            }

            // Location follows the same rule as postal code: equal ignoring case when both are
            // set, skipped when only one is blank.
            if (!string.IsNullOrWhiteSpace(location) && !string.IsNullOrWhiteSpace(model.Location))
            {
                if (!model.Location.Equals(location, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }
            }
            else if (!string.IsNullOrWhiteSpace(location) || !string.IsNullOrWhiteSpace(model.Location))
            {
                continue;
            }

            // The first match in list order wins, even if later entries also match.
            locationId = model.LocationId;
            break;
        }

        // A save failure is passed on to the caller, so null is returned only for a blank
        // country.
        if (locationId == null)
        {
            // The generated LocationName records the three inputs, so a blank postal code shows as
            // "PostalCode:" with nothing after it.
            StorageLocation newModel = new StorageLocation
            {
                LocationName = $"Country:{country}, PostalCode:{postalCode}, Location:{location}",
                Country = country,
                PostalCode = postalCode,
                Location = location,
            };
            await SaveStorageLocationAsync(customerId, newModel).ConfigureAwait(false);
            // SaveStorageLocationAsync runs SetStandardFields before saving, so LocationId has
            // already been assigned on newModel by the time it is read here.
            locationId = newModel.LocationId;
        }

        return locationId;
    }

    /// <summary>
    /// Drops the cached location list before saving, so the next read reloads it, then stamps
    /// standard fields and saves.
    /// </summary>
    public Task<bool> SaveStorageLocationAsync(string customerId, StorageLocation model)
    {
        CachingService?.Remove(customerId, availableStorageLocationsCacheKey);
        SetStandardFields(customerId, model);
        return this.SaveAsync(model);
    }

    /// <summary>
    /// Drops the cached list, stamps standard fields and deletes; an unsaved model with LocationId
    /// 0 would get a fresh id first.
    /// </summary>
    public Task<bool> DeleteStorageLocationAsync(string customerId, StorageLocation model)
    {
        CachingService?.Remove(customerId, availableStorageLocationsCacheKey);
        SetStandardFields(customerId, model);
        return DeleteAsync(model);
    }

    /// <summary>
    /// Sets customer and type, assigns a LocationId when it is 0, and always rebuilds id from them;
    /// LocationId 7 gives "StorageLocation_7".
    /// </summary>
    private void SetStandardFields(string customerId, StorageLocation model)
    {
        model.CustomerId = customerId;
        model.Type = DocumentTypeEnum.StorageLocation.ToString();
        if (model.LocationId == 0)
        {
            model.LocationId = GetNextId(customerId, DocumentTypeEnum.StorageLocation);
        }
        model.id = $"{model.Type}_{model.LocationId}";
    }

    #endregion StoreLocations

    #region StoreCategories

    /// <summary>
    /// Returns every store category of the customer, from the cache when present and otherwise from
    /// the database, then caches the list under its own key. No method in this class removes that
    /// cache entry.
    /// </summary>
    public async Task<List<StoreCategory>> GetAllStoreCategories(string customerId)
    {
        if (CachingService != null)
        {
            string? cacheString = await CachingService.GetStringAsync(customerId, allStoreCategoriesForCustomerCacheKey).ConfigureAwait(false);
            if (cacheString != null)
            {
                return JsonSerializer.Deserialize<List<StoreCategory>>(cacheString);
            }
        }
        List<StoreCategory> models = await GetAllAsync<StoreCategory>(customerId, DocumentTypeEnum.StoreCategory).ConfigureAwait(false);
        if (CachingService != null)
        {
            string cacheString = JsonSerializer.Serialize(models);
            await CachingService.SetStringAsync(customerId, allStoreCategoriesForCustomerCacheKey, cacheString).ConfigureAwait(false);
        }
        return models;
    }

    #endregion StoreCategories
}
