/*
 * Builds fixed in-memory trees of system folders for the Shopify product and sales views. It also
 * saves and deletes customer folders through the shared MongoDB helpers, and maps a view type to
 * the folder type whose list should be shown. The builders return one root Folder and nest the
 * children through SubFolders. Only the sales tree then gets ParentFolderId filled in, by a
 * recursive walk after the whole tree is built. Save and delete both pass through
 * SetStandardFields first, so the customer id is stamped and a zero FolderId is replaced before
 * the collection call runs.
 */
using System;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager
{
    #region System Folders

    /// <summary>
    /// Contains the system folders that display in the Product views
    /// </summary>
    public Folder BuildListOfSystemFoldersForShopifyProducts()
    {
        // Root of the product tree has FolderId 1, with children 2 ("Published") and 3
        // ("UnPublished"). This method does not call SetParentFolderIdOnSubFolders, so
        // ParentFolderId is not assigned on these children here.
        var newFolder = new Folder
        {
            FolderId = 1,
            Title = "All Products",
            FolderType = FolderTypeEnum.ShopifyProducts.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        var secondLevelFolder = new Folder
        {
            FolderId = 2,
            Title = "Published",
            FolderType = FolderTypeEnum.ShopifyProducts.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        newFolder.SubFolders.Add(secondLevelFolder);
        // Reassigning the variable does not affect the "Published" folder already added, because
        // SubFolders keeps its own reference to that instance.
        secondLevelFolder = new Folder
        {
            FolderId = 3,
            Title = "UnPublished",
            FolderType = FolderTypeEnum.ShopifyProducts.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        newFolder.SubFolders.Add(secondLevelFolder);

        // The caller receives a three-node tree: the root plus its two children, with no deeper
        // levels.
        return newFolder;
    }

    /// <summary>
    /// The result is All Sales (1), which holds Unarchived (1001) and Archived (1002). Unarchived
    /// holds two groups, 1003 and 1004, and each group holds five age buckets (1008–1012 and
    /// 2002–2006). FolderIds are fixed literals, and DateTime.UtcNow is read separately for each
    /// node, so timestamps can differ slightly within one tree.
    /// </summary>
    public Folder BuildListOfSystemFoldersForSales()
    {
        var allSales = new Folder
        {
            FolderId = 1,
            Title = "All Sales",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        var unArchived = new Folder
        {
            FolderId = 1001,
            Title = "Unarchived",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 2,
            DateCreated = DateTime.UtcNow
        };
        allSales.SubFolders.Add(unArchived);

        // This folder and its sibling 1004, along with all ten age buckets, carry DisplayOrder 1.
        // DisplayOrder therefore does not separate these siblings; their SubFolders order is the
        // order of the Add calls.
        var notPaid = new Folder
        {
            FolderId = 1003,
            Title = "Not Paid, Not Shipped",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        unArchived.SubFolders.Add(notPaid);

        var thirdLevelFolder = new Folder
        {
            FolderId = 1008,
            Title = "Less than a week",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        notPaid.SubFolders.Add(thirdLevelFolder);
        // thirdLevelFolder is reused for each bucket; every instance is added to
        // notPaid.SubFolders before the variable is overwritten, so none is lost.
        thirdLevelFolder = new Folder
        {
            FolderId = 1009,
            Title = "Between one and two weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        notPaid.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 1010,
            Title = "Between two and three weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        notPaid.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 1011,
            Title = "Between three and four weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        notPaid.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 1012,
            Title = "More than four weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        notPaid.SubFolders.Add(thirdLevelFolder);

        var paidButNotShipped = new Folder
        {
            FolderId = 1004,
            Title = "Paid, Not Shipped",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        unArchived.SubFolders.Add(paidButNotShipped);
        thirdLevelFolder = new Folder
        {
            FolderId = 2002,
            Title = "Less than a week",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        paidButNotShipped.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 2003,
            Title = "Between one and two weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        paidButNotShipped.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 2004,
            Title = "Between two and three weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        paidButNotShipped.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 2005,
            Title = "Between three and four weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        paidButNotShipped.SubFolders.Add(thirdLevelFolder);
        thirdLevelFolder = new Folder
        {
            FolderId = 2006,
            Title = "More than four weeks",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.All.ToString(),
            IsSystem = true,
            DisplayOrder = 1,
            DateCreated = DateTime.UtcNow
        };
        paidButNotShipped.SubFolders.Add(thirdLevelFolder);

        // Archived is the only node in this tree whose FolderGroup is Archived rather than All.
        var archived = new Folder
        {
            FolderId = 1002,
            Title = "Archived",
            FolderType = FolderTypeEnum.Sales.ToString(),
            FolderGroup = FolderGroupEnum.Archived.ToString(),
            IsSystem = true,
            DisplayOrder = 3,
            DateCreated = DateTime.UtcNow
        };
        allSales.SubFolders.Add(archived);

        // Must run after every Add above, because the walk only visits children already present.
        // For example, 1008 gets ParentFolderId 1003, 1003 gets 1001, 1001 gets 1, and the root is
        // left unchanged.
        SetParentFolderIdOnSubFolders(allSales);

        return allSales;
    }

    /// <summary>
    /// Depth-first: each child gets its parent's FolderId before its own children are visited. The
    /// root itself is never assigned. The walk assumes a tree, because a folder reachable from its
    /// own descendants would recurse without end.
    /// </summary>
    private void SetParentFolderIdOnSubFolders(Folder folder)
    {
        foreach (var subFolder in folder.SubFolders)
        {
            subFolder.ParentFolderId = folder.FolderId;

            SetParentFolderIdOnSubFolders(subFolder);
        }
    }

    #endregion

    #region Save/Delete

    /// <summary>
    /// The returned bool comes directly from SaveAsync on the Folder collection. The model is
    /// modified in place first: its CustomerId is overwritten and a FolderId of 0 is replaced.
    /// </summary>
    public async Task<bool> SaveFolder(string customerId, Folder model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await SaveAsync(MongoCollectionNames.Folder, model).ConfigureAwait(false);
    }

    /// <summary>
    /// SetStandardFields also runs here, so a folder with FolderId 0 receives a new id from
    /// GetNextId before deletion. The delete itself is keyed on model.id, not on FolderId.
    /// </summary>
    public async Task<bool> DeleteFolder(string customerId, Folder model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<Folder>(MongoCollectionNames.Folder, model.id!).ConfigureAwait(false);
    }

    /// <summary>
    /// A null preferences record counts the same as separation being turned off. In both cases
    /// every view maps to Products. With separation on, TransactionView maps to Sales and
    /// ShopifyProductsView to ShopifyProducts, and any view not listed still falls back to
    /// Products.
    /// </summary>
    public async Task<FolderTypeEnum> GetFolderTypeFromPreferencesAsync(string customerId, ViewTypeEnum viewType)
    {
        //the folder behavior preference determines which folder list is showing
        var preferences = await GetPreferencesAsync(customerId).ConfigureAwait(false);
        var separateFolders = false;

        // This guard keeps a missing preferences document from throwing; separateFolders then
        // stays false.
        if (preferences != null)
            separateFolders = preferences.FolderBehavior.AllowFolderSeparation;

        var folderType = FolderTypeEnum.Products;
        if (separateFolders)
        {
            if (viewType == ViewTypeEnum.ListingView)
                folderType = FolderTypeEnum.Listings;
            else if (viewType == ViewTypeEnum.ListingTemplateView)
                folderType = FolderTypeEnum.ListingTemplates;
            else if (viewType == ViewTypeEnum.TransactionView)
                folderType = FolderTypeEnum.Sales;
            else if (viewType == ViewTypeEnum.ShopifyProductsView)
                folderType = FolderTypeEnum.ShopifyProducts;
        }

        return folderType;
    }

    /// <summary>
    /// Works like the preference-based mapping, but with no preferences lookup and no branch for
    /// ShopifyProductsView. That view therefore returns Products here, while
    /// GetFolderTypeFromPreferencesAsync with separation on returns ShopifyProducts.
    /// </summary>
    public FolderTypeEnum GetFolderTypeFromViewType(ViewTypeEnum viewType)
    {
        var folderType = FolderTypeEnum.Products;
        if (viewType == ViewTypeEnum.ListingView)
            folderType = FolderTypeEnum.Listings;
        else if (viewType == ViewTypeEnum.ListingTemplateView)
            folderType = FolderTypeEnum.ListingTemplates;
        else if (viewType == ViewTypeEnum.TransactionView)
            folderType = FolderTypeEnum.Sales;
        return folderType;
    }

    /// <summary>
    /// CustomerId is always overwritten with the argument. A FolderId of 0 is treated as
    /// unassigned, while any nonzero id, including a negative one, is kept as given.
    /// </summary>
    private static async Task SetStandardFields(string customerId, Folder model)
    {
        model.CustomerId = customerId;
        if (model.FolderId == 0)
            model.FolderId = await GetNextId().ConfigureAwait(false);
    }

    #endregion
}
