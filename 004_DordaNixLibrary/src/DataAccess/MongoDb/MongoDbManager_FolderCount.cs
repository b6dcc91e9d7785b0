/*
 * Reads and writes per-customer folder data in MongoDB: stored folder counts, user-managed and
 * rule-based folders, and the fixed system-folder trees for listings and listing templates. Each
 * query method puts its criteria into a property dictionary or filter definition and passes it to
 * the shared SearchAsync, Count, SaveAsync or DeleteAsync helpers.
 * GetFolderCountForSpecifiedFolderTypeAsync joins two sources: it sums stored FolderCount records
 * for system folders, and it counts content records for user-managed folders. SaveFolderCount
 * looks up any stored record with the same key before saving, so one key keeps one id. The
 * system-folder builders construct trees in memory and link parent ids once the tree is complete.
 */
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager 
{
    #region FolderCount
    /// <summary>
    /// Counts Transaction documents for one system folder. Customer id is always matched. Site and
    /// seller are matched only when given, so a blank or whitespace value counts across every site
    /// or every seller.
    /// </summary>
    private async Task<long> ComputeSalesCountForSystemFolder(string customerId, long folderId, string siteCode, string eBayUserId)
    {
        var properties = new Dictionary<string, object>
        {
            { nameof(Transaction.CustomerId), customerId }
        };
        if (!string.IsNullOrWhiteSpace(siteCode))
        {
            properties.Add(nameof(Transaction.ListingSiteId), siteCode);
        }
        if (!string.IsNullOrWhiteSpace(eBayUserId))
        {
            properties.Add(nameof(Transaction.SellerUserId), eBayUserId);
        }
        var filterDefinition = CreateFilterDefinition<Transaction>(properties);
        // The folder-specific clause is ANDed onto the customer, site and seller criteria, so a
        // transaction must satisfy both to be counted.
        filterDefinition &= await GetTransactionsWhereClauseForSystemFolderAsync(customerId, folderId).ConfigureAwait(false);
        return await Count(MongoCollectionNames.Transaction, filterDefinition).ConfigureAwait(false);
    }

    /// <summary>
    /// A null folderType leaves FolderType out of the criteria, which returns this customer's count
    /// records of every folder type. DeleteAllFolderCountsForCustomerAsync relies on this.
    /// </summary>
    public Task<List<FolderCount>> GetAllFolderCountsForCustomerAsync(string customerId, FolderTypeEnum? folderType)
    {
        var properties = new Dictionary<string, object>
        {
            { nameof(FolderCount.CustomerId), customerId }
        };
        if (folderType.HasValue) 
        { 
            properties.Add(nameof(FolderCount.FolderType), folderType.Value);
        }
        return SearchAsync<FolderCount>(MongoCollectionNames.FolderCount, properties);
    }

    /// <summary>
    /// Returns two maps. The first maps system folder id to a count summed from stored FolderCount
    /// records. The second maps user-managed folder id to the number of matching content records.
    /// Only the Listings, ListingTemplates and Sales types fill the second map; for any other type
    /// it is empty.
    /// </summary>
    public async Task<(Dictionary<long, long> systemFolderCounts, Dictionary<long, long> userFolderCounts)> GetFolderCountForSpecifiedFolderTypeAsync(string customerId, FolderTypeEnum folderType, string siteCode, string eBayUserId)
    {
        // FolderType is matched by the enum's name string, and only records flagged IsSystem are
        // fetched, so user-folder counts never enter the first map.
        var filterDefinition = CreateFilterDefinition<FolderCount>(new Dictionary<string, object>
        {
            { nameof(FolderCount.CustomerId), customerId },
            { nameof(FolderCount.FolderType), folderType.ToString() },
            { nameof(FolderCount.IsSystem), true }
        });
        if (!string.IsNullOrWhiteSpace(siteCode))
        {
            // With a specific site, records stored under the "All" site value fail this match and
            // are not fetched; the loop below then drops those whose seller is "All".
            filterDefinition &= Builders<FolderCount>.Filter.Eq(m => m.SiteCode, siteCode);
        }
        if (!string.IsNullOrWhiteSpace(eBayUserId))
        {
            filterDefinition &= Builders<FolderCount>.Filter.Eq(m => m.eBayUserId, eBayUserId);
        }
        // Keyed by FolderId. Several stored records can share one folder id, one for each site or
        // seller, so their counts are added together.
        var mapOfCountsBySystemFolderId = new Dictionary<long, long>();
        var folderCounts = await SearchAsync<FolderCount>(MongoCollectionNames.FolderCount, filterDefinition).ConfigureAwait(false);
        foreach (var folderCount in folderCounts)
        {
            // With no site and no seller given, the records stored under the "All" aggregate value
            // are the totals (a customer without eBay accounts has no others); otherwise they are
            // skipped, so that they do not double the per-site and per-seller totals summed below.
            if ((folderCount.eBayUserId == "All" || folderCount.SiteCode == "All") != (string.IsNullOrWhiteSpace(siteCode) && string.IsNullOrWhiteSpace(eBayUserId))) { continue; }
            // Worked case: siteCode "US" and no seller. Folder 7 has records for seller A (5),
            // seller B (3) and seller "All" (8). The "All" record is skipped and the rest sum to
            // 8. With neither filter given, only the "All" record would be kept, which also gives
            // 8.
            if (!mapOfCountsBySystemFolderId.ContainsKey(folderCount.FolderId))
            {
                mapOfCountsBySystemFolderId.Add(folderCount.FolderId, folderCount.Count);
            }
            else
            {
                mapOfCountsBySystemFolderId[folderCount.FolderId] += folderCount.Count;
            }
        }
        // Each supported folder type maps to a pair: the content-type code used to match folder
        // contents, and the view type used to find the customer's user-managed folders.
        ContentTypeEnum? contentType = null;
        ViewTypeEnum? viewType = null;
        if (folderType == FolderTypeEnum.Listings)
        {
            contentType = ContentTypeEnum.LI;
            viewType = ViewTypeEnum.ListingView;
        }
        else if (folderType == FolderTypeEnum.ListingTemplates)
        {
            contentType = ContentTypeEnum.LT;
            viewType = ViewTypeEnum.ListingTemplateView;
        }
        else if (folderType == FolderTypeEnum.Sales)
        {
            contentType = ContentTypeEnum.SL;
            viewType = ViewTypeEnum.TransactionView;
        }
        var mapOfCountsByUserFolderId = new Dictionary<long, long>();
        // Only user-managed folders are looked up here, so rule-based folders get no entry in the
        // second map.
        if (contentType != null)
        {
            //Get all folders of a specific type
            var folders = await GetAllUserManagedFoldersAsync(customerId, viewType!.Value).ConfigureAwait(false);
            var mapOfFolderById = new Dictionary<long, Folder>();
            foreach (var folder in folders)
            {
                // TryAdd keeps the first folder seen when ids repeat; the map only serves as a
                // membership test below.
                mapOfFolderById.TryAdd(folder.FolderId, folder);
            }
            //Get all folders that contains an item of a specific content type
            var folderContents = await GetAllFolderContentsOfSpecifiedTypeAsync(customerId, contentType.Value);
            foreach (var folderContent in folderContents) 
            {
                // Content records whose folder is not one of the user-managed folders found above
                // are ignored. Each remaining record adds one, so a folder holding three matching
                // items ends at 3.
                if (mapOfFolderById.ContainsKey(folderContent.FolderId))
                { 
                    if (mapOfCountsByUserFolderId.TryGetValue(folderContent.FolderId, out long folderCount))
                    {
                        mapOfCountsByUserFolderId[folderContent.FolderId] = ++folderCount;
                    }
                    else
                    {
                        mapOfCountsByUserFolderId.Add(folderContent.FolderId, 1);
                    }
                }
            }
            //Set the count to zero where the folder contains no items of the specified content type
            foreach (var key in mapOfFolderById.Keys) 
            {
                if(!mapOfCountsByUserFolderId.ContainsKey(key))
                {
                    mapOfCountsByUserFolderId.TryAdd(key, 0);
                }
            }
        }
        return (mapOfCountsBySystemFolderId, mapOfCountsByUserFolderId);
    }

    /// <summary>
    /// Finds a stored count by its full key: customer, folder type, folder id, system flag, site
    /// and seller. All six must match, so an "All" site or seller value is a distinct key. If
    /// several records match, the first returned is used; if none match, null is returned.
    /// </summary>
    private async Task<FolderCount?> GetFolderCountForSpecifiedFolderAsync(string customerId, string folderType, long folderId, bool isSystem, string siteCode, string eBayUserId)
    {
        var properties = new Dictionary<string, object>
        {
            { nameof(FolderCount.CustomerId), customerId },
            { nameof(FolderCount.FolderType), folderType },
            { nameof(FolderCount.FolderId), folderId },
            { nameof(FolderCount.IsSystem), isSystem },
            { nameof(FolderCount.SiteCode), siteCode },
            { nameof(FolderCount.eBayUserId), eBayUserId }
        };
        var folderCounts =  await SearchAsync<FolderCount>(MongoCollectionNames.FolderCount, properties).ConfigureAwait(false);
        if (folderCounts.Count > 0) 
        { 
            return folderCounts.First();
        }
        return null;
    }

    /// <summary>
    /// Loads every count record of the customer, whatever its type, then starts one delete by id
    /// for each record. All deletes run concurrently and are awaited together. An empty result
    /// finishes at once. If any delete throws, the exception surfaces only after every task has
    /// completed.
    /// </summary>
    public async Task DeleteAllFolderCountsForCustomerAsync(string customerId)
    {
        var tasks = new List<Task>();
        var folderCounts = await GetAllFolderCountsForCustomerAsync(customerId, null).ConfigureAwait(false);    
        foreach (var folderCount in folderCounts)
        {
            tasks.Add(DeleteAsync<FolderCount>(MongoCollectionNames.FolderCount, folderCount.id));
        }
        await Task.WhenAll(tasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Works as an upsert by key. The customer id is stamped on the model first. If a record with
    /// the same key already exists, its id is copied onto the model, so the save carries that
    /// stored id instead of the model's own.
    /// </summary>
    public async Task<bool> SaveFolderCount(string customerId, FolderCount model)
    {
        SetStandardFields(customerId, model);
        var currentFolderCount = await GetFolderCountForSpecifiedFolderAsync(customerId, model.FolderType, model.FolderId, model.IsSystem, model.SiteCode, model.eBayUserId).ConfigureAwait(false);
        if (currentFolderCount != null) 
        { 
            model.id = currentFolderCount.id;
        }
        return await this.SaveAsync<FolderCount>(MongoCollectionNames.FolderCount, model).ConfigureAwait(false);
    }

    /// <summary>
    /// Only CustomerId is set here, and it is overwritten with the caller's customerId whatever the
    /// model held before.
    /// </summary>
    private static void SetStandardFields(string customerId, FolderCount model)
    {
        model.CustomerId = customerId;
    }
    #endregion

    #region Folder
    /// <summary>
    /// The two lists are concatenated with user-managed folders first and rule-based folders after.
    /// Each part is sorted by title, but the combined list is not sorted again.
    /// </summary>
    public async Task<List<Folder>> GetAllUserFoldersAsync(string customerId, ViewTypeEnum viewType)
    {
        var userManagedFolders = await GetAllUserManagedFoldersAsync(customerId, viewType).ConfigureAwait(false);
        var ruleBasedFolders = await GetAllRuleBasedFoldersAsync(customerId, viewType).ConfigureAwait(false);
        // AddRange appends to the list returned by the first query, so the returned list is that
        // same instance.
        userManagedFolders.AddRange(ruleBasedFolders); 
        return userManagedFolders;
    }

    /// <summary>
    /// Resolves the folder type from the customer's preferences and delegates to the FolderTypeEnum
    /// overload.
    /// </summary>
    public async Task<List<Folder>> GetAllUserManagedFoldersAsync(string customerId, ViewTypeEnum viewType)
    {
        var folderType = await GetFolderTypeFromPreferencesAsync(customerId, viewType).ConfigureAwait(false);
        return await GetAllUserManagedFoldersAsync(customerId, folderType).ConfigureAwait(false);
    }

    /// <summary>
    /// User-managed means neither system nor rule-based. Results are sorted ascending by Title.
    /// </summary>
    public async Task<List<Folder>> GetAllUserManagedFoldersAsync(string customerId, FolderTypeEnum folderType)
    {
        var properties = new Dictionary<string, object>
        {
            { nameof(Folder.CustomerId), customerId },
            { nameof(Folder.FolderType), folderType },
            { nameof(Folder.IsSystem), false },
            { nameof(Folder.IsRuleBased), false }
        };
        var sortFields = new List<SortField>(1) 
        { 
            new SortField() { FieldName = nameof(Folder.Title), IsAscending = true } 
        };
        var sortDefinition = CreateSortDefinition<Folder>(sortFields);
        return await SearchAsync<Folder>(MongoCollectionNames.Folder, properties, sortDefinition).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the user-managed lookup, the folder type here comes straight from the view type
    /// mapping, with no preference read.
    /// </summary>
    public async Task<List<Folder>> GetAllRuleBasedFoldersAsync(string customerId, ViewTypeEnum viewType)
    {
        var folderType = GetFolderTypeFromViewType(viewType);
        var properties = new Dictionary<string, object>
        {
            { nameof(Folder.CustomerId), customerId },
            { nameof(Folder.FolderType), folderType },
            { nameof(Folder.IsSystem), false },
            { nameof(Folder.IsRuleBased), true }
        };
        var sortFields = new List<SortField>(1)
        {
            new SortField() { FieldName = nameof(Folder.Title), IsAscending = true }
        };
        var sortDefinition = CreateSortDefinition<Folder>(sortFields);
        return await SearchAsync<Folder>(MongoCollectionNames.Folder, properties, sortDefinition).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the first non-system folder with this id, or null. Records flagged as system never
    /// match.
    /// </summary>
    public async Task<Folder?> GetUserFolderByIdAsync(string customerId, long folderId)
    {
        var properties = new Dictionary<string, object>()
        {
            { nameof(Folder.CustomerId), customerId },
            { nameof(Folder.FolderId), folderId },
            { nameof(Folder.IsSystem), false }
        };
        var folders = await SearchAsync<Folder>(MongoCollectionNames.Folder, properties).ConfigureAwait(false);
        if (folders.Count > 0) { return folders[0]; }
        return null;
    }

    /// <summary>
    /// Returns only direct children whose ParentFolderId equals folderId; grandchildren are not
    /// included.
    /// </summary>
    public Task<List<Folder>> GetAllChildrenFolders(string customerId, long folderId)
    {
        var properties = new Dictionary<string, object>
        {
            { nameof(Folder.CustomerId), customerId },
            { nameof(Folder.ParentFolderId), folderId },
            { nameof(Folder.IsSystem), false }
        };
        return SearchAsync<Folder>(MongoCollectionNames.Folder, properties);
    }

    /// <summary>
    /// Builds the listing system-folder tree in memory. The root (1, All Listings) holds Unarchived
    /// (2) and Archived (3). Under Unarchived are work-in-progress, waiting-to-upload,
    /// missing-picture, error, scheduled, active and ended branches. Folder ids are fixed
    /// constants, not sequential. Variables are reused, so a child must be added while its parent
    /// variable still points to the intended folder. Each DateCreated reads DateTime.UtcNow
    /// separately, so timestamps can differ slightly.
    /// </summary>
    public Folder BuildListOfSystemFoldersForListings(string customerId)
    {
        // Several of these variables are reassigned for sibling folders; each reference matters
        // only at the SubFolders.Add call that follows its assignment.
        Folder folder, folder1, folder2, folder2a, folder2aa, folder2ab, folder2b, folder2b1, folder2c, folder3, folder4, folder5, folder6;
        //All Listings
        var root = new Folder()
        {
            FolderId = 1,
            Title = "All Listings",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        //All Unarchived Listings
        folder = new Folder()
        {
            FolderId = 2,
            Title = "Unarchived",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        root.SubFolders.Add(folder);

        //Work in progress listings
        folder1 = new Folder()
        {
            FolderId = 4,
            Title = "Work in progress",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.WorkInProgress.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        // folder1 is reassigned for each sibling under Unarchived, and each sibling is attached
        // right after it is built.
        folder.SubFolders.Add(folder1);
        //Listings that can be uploaded
        folder1 = new Folder()
        {
            FolderId = 47,
            Title = "Waiting to Upload",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.WaitingToUpload.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder.SubFolders.Add(folder1);
        //Listings having no pictures
        folder1 = new Folder()
        {
            FolderId = 43,
            Title = "Without any Pictures",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.MissingPictures.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder.SubFolders.Add(folder1);
        //Listings with submission errors
        folder1 = new Folder()
        {
            FolderId = 5,
            Title = "Submission errors",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder.SubFolders.Add(folder1);
        //Listings that are to be uploaded at a future date
        folder1 = new Folder()
        {
            FolderId = 6,
            Title = "Scheduled",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Scheduled.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow,
            HideFolderIfCountIsZero = true
        };
        // Scheduled (6) and its two children (15, 16) are flagged to hide when their count is
        // zero; no other folder in the tree sets this flag.
        folder.SubFolders.Add(folder1);
        //Listings that are scheduled but are not uploaded yet
        folder2 = new Folder()
        {
            FolderId = 15,
            Title = "On DordaNix",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Scheduled.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow,
            HideFolderIfCountIsZero = true
        };
        // Still refers to the Scheduled folder at this point. Later, folder2 is reused for Active
        // (7), which is attached to folder, not folder1.
        folder1.SubFolders.Add(folder2);
        //Listings that are scheduled and uploaded
        folder2 = new Folder()
        {
            FolderId = 16,
            Title = "On eBay",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow,
            HideFolderIfCountIsZero = true
        };
        folder1.SubFolders.Add(folder2);
        //Listings that are active
        folder2 = new Folder()
        {
            FolderId = 7,
            Title = "Active",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        // Active (7) becomes the parent of the unanswered-questions, fixed-price, auction,
        // past-end-time, out-of-stock and gallery-error folders added below.
        folder.SubFolders.Add(folder2);
        //Listings with questions
        folder2a = new Folder()
        {
            FolderId = 33,
            Title = "Having unanswered questions",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2a);
        //Fixed price listings
        folder2b = new Folder()
        {
            FolderId = 17,
            Title = "Fixed Price",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2b);
        //Auction listings
        folder2c = new Folder()
        {
            FolderId = 18,
            Title = "Auction",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2c);
        //Past End Time
        folder2aa = new Folder()
        {
            FolderId = 21,
            Title = "Past End Time",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2aa);
        //Out of Stock
        folder2ab = new Folder()
        {
            FolderId = 19,
            Title = "Out of Stock",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2ab);
        //Error in Gallery Picture
        folder2b1 = new Folder()
        {
            FolderId = 20,
            Title = "Error in Gallery Picture",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Active.ToString(),
            IsSystem = true,
            DisplayOrder = 4,
            DateCreated = DateTime.UtcNow
        };
        folder2.SubFolders.Add(folder2b1);
        //Ended Listings
        folder3 = new Folder()
        {
            FolderId = 8,
            Title = "Ended/Completed",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Ended.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        // Ended/Completed (8) holds Sold (9), Unsold (10) and Not Relisted (32).
        folder.SubFolders.Add(folder3);
        //Sold Listings
        folder4 = new Folder()
        {
            FolderId = 9,
            Title = "Sold",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Ended.ToString(),
            IsSystem = true,
            DisplayOrder = 4,
            DateCreated = DateTime.UtcNow
        };
        folder3.SubFolders.Add(folder4);
        //Unpaid listings
        if (customerId == "46017650")
        {
            // Only for this one hard-coded customer id does Sold get the extra child 46.
            // Reassigning folder here drops its reference to Unarchived; that folder is already
            // attached to root, and folder is reassigned again for Archived.
            folder = new Folder()
            {
                FolderId = 46,
                Title = "Unpaid > 11 days",
                FolderGroup = FolderGroupEnum.Ended.ToString(),
                FolderType = FolderTypeEnum.Listings.ToString(),
                IsSystem = true,
                DisplayOrder = 9,
                DateCreated = DateTime.UtcNow
            };
            folder4.SubFolders.Add(folder);
        }
        //Unsold Listings
        folder5 = new Folder()
        {
            FolderId = 10,
            Title = "Unsold",
            FolderGroup = FolderGroupEnum.Ended.ToString(),
            FolderType = FolderTypeEnum.Listings.ToString(),
            IsSystem = true,
            DisplayOrder = 5,
            DateCreated = DateTime.UtcNow
        };
        folder3.SubFolders.Add(folder5);
        // Not Relisted shares DisplayOrder 9 with folder 46, so those two cannot be ordered by
        // DisplayOrder alone.
        folder6 = new Folder()
        {
            FolderId = 32,
            Title = "Not Relisted",
            FolderGroup = FolderGroupEnum.Ended.ToString(),
            FolderType = FolderTypeEnum.Listings.ToString(),
            IsSystem = true,
            DisplayOrder = 9,
            DateCreated = DateTime.UtcNow
        };
        folder3.SubFolders.Add(folder6);
        //Archived listings
        folder = new Folder()
        {
            FolderId = 3,
            Title = "Archived",
            FolderType = FolderTypeEnum.Listings.ToString(),
            FolderGroup = FolderGroupEnum.Archived.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        // Archived is added to root last, after the Unarchived branch, so the root's children are
        // in display order 2 then 3.
        root.SubFolders.Add(folder);
        // Runs once over the finished tree, so it must come after the last SubFolders.Add; a
        // folder added afterwards would not be covered.
        SetParentFolderIdOnSubFolders(root);
        return root;
    }

    /// <summary>
    /// Builds the listing-template system tree, which is shallower and takes no customer argument.
    /// Root (1) holds Unarchived (2) and Archived (4). Unarchived holds work in progress (8),
    /// waiting to upload (6), no pictures (10), scheduled (11), submitted (7) and submission errors
    /// (3). These ids overlap with the listing tree's ids but mean different folders, so an id has
    /// meaning only together with its FolderType.
    /// </summary>
    public Folder BuildListOfSystemFoldersForListingTemplates()
    {
        Folder root = new Folder()
        {
            FolderId = 1,
            Title = "All Listing Templates",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        Folder folder1 = new Folder()
        {
            FolderId = 2,
            Title = "Unarchived",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        root.SubFolders.Add(folder1);
        Folder folder2 = new Folder()
        {
            FolderId = 8,
            Title = "Work in progress",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.WorkInProgress.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);
        // folder2 is reused for each sibling; every one is attached to folder1 (Unarchived) right
        // after it is built.
        folder2 = new Folder()
        {
            FolderId = 6,
            Title = "Waiting to Upload",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.WaitingToUpload.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);

        folder2 = new Folder()
        {
            FolderId = 10,
            Title = "Without any Pictures",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.MissingPictures.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);

        folder2 = new Folder()
        {
            FolderId = 11,
            Title = "Scheduled",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.Scheduled.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);

        folder2 = new Folder()
        {
            FolderId = 7,
            Title = "Submitted",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);

        folder2 = new Folder()
        {
            FolderId = 3,
            Title = "Submission errors",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        folder1.SubFolders.Add(folder2);

        Folder folder3 = new Folder()
        {
            FolderId = 4,
            Title = "Archived",
            FolderType = FolderTypeEnum.ListingTemplates.ToString(),
            FolderGroup = FolderGroupEnum.Archived.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        root.SubFolders.Add(folder3);
        // Called after both root children are attached, so the whole template tree is covered.
        SetParentFolderIdOnSubFolders(root);
        return root;
    }
    #endregion
}
