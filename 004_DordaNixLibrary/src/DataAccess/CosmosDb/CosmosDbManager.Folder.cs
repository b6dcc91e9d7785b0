/*
 * Builds the fixed tree of system folders for sales and saves or deletes folder documents for a
 * customer. It also maps a view type to a folder type, either directly or after checking the
 * customer's preferences. Save and delete both run SetStandardFields first, so a folder's
 * customer, type and document id are fixed before the base call. SetStandardFields assigns a
 * FolderId only when it is 0, and it always rebuilds the id from the type and FolderId, so saving
 * and then deleting the same model both target the same document id.
 */
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using System.Threading.Tasks;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager: BaseCosmosDbManager, IDbManager
    {

        /// <summary>
        /// Every node has a fixed FolderId, so each call yields the same ids, and IsSystem is true
        /// on all of them. The tree is: root 1 holds 1001 (Unarchived) and 1002 (Archived). 1001
        /// holds 1003, 1004 and 1005. 1003 holds 1008 to 1012, and 1004 holds 2002 to 2006. Each
        /// node takes its own DateTime.UtcNow when it is created, so timestamps can differ
        /// slightly.
        /// </summary>
        public Folder BuildListOfSystemFoldersForSales()
        {
            Folder allSalesFolder = new Folder
            {
                FolderId = 1,
                Title = "All Sales",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };

            // This one variable is reused for each leaf. Each new Folder is added to its parent
            // before the variable is reassigned, so no node is lost.
            Folder currentSubFolder;
            //Level 2
            Folder level2Folder = new Folder
            {
                FolderId = 1001,
                Title = "Unarchived",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 2,
                DateCreated = DateTime.UtcNow
            };
            // Unarchived sits under the root with DisplayOrder 2, and Archived is added later with
            // DisplayOrder 3.
            allSalesFolder.SubFolders.Add(level2Folder);

            //Level 3
            //Not Paid and Not Shipped
            Folder notPaidAndNotShippedFolder = new Folder
            {
                FolderId = 1003,
                Title = "Not Paid, Not Shipped",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            // The three status folders (1003, 1004, 1005) all hang from the Unarchived node, not
            // from the root.
            level2Folder.SubFolders.Add(notPaidAndNotShippedFolder);

            //Level 4
            currentSubFolder = new Folder
            {
                FolderId = 1008,
                Title = "Less than a week",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            // Leaves 1008 to 1012 are the age buckets under "Not Paid, Not Shipped".
            notPaidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 1009,
                Title = "Between one and two weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            notPaidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 1010,
                Title = "Between two and three weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            notPaidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 1011,
                Title = "Between three and four weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            notPaidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 1012,
                Title = "More than four weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            notPaidAndNotShippedFolder.SubFolders.Add(currentSubFolder);


            //Paid and Not Shipped
            Folder paidAndNotShippedFolder = new Folder
            {
                FolderId = 1004,
                Title = "Paid, Not Shipped",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            // Its age buckets reuse the same titles as those under 1003 but use ids 2002 to 2006,
            // so FolderId stays unique across the tree.
            level2Folder.SubFolders.Add(paidAndNotShippedFolder);

            //Level 4
            currentSubFolder = new Folder
            {
                FolderId = 2002,
                Title = "Less than a week",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            paidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 2003,
                Title = "Between one and two weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            paidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 2004,
                Title = "Between two and three weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            paidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 2005,
                Title = "Between three and four weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            paidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            currentSubFolder = new Folder
            {
                FolderId = 2006,
                Title = "More than four weeks",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            paidAndNotShippedFolder.SubFolders.Add(currentSubFolder);

            //Paid and Shipped
            Folder paidAndShippedFolder = new Folder
            {
                FolderId = 1005,
                Title = "Paid & Shipped",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.All.ToString(),
                IsSystem = true,
                DisplayOrder = 1,
                DateCreated = DateTime.UtcNow
            };
            // Folder 1005 gets no sub-folders.
            level2Folder.SubFolders.Add(paidAndShippedFolder);

            //Level 2 (Archived)
            Folder archivedFolder = new Folder
            {
                FolderId = 1002,
                Title = "Archived",
                FolderType = FolderTypeEnum.Sales.ToString(),
                FolderGroup = FolderGroupEnum.Archived.ToString(),
                IsSystem = true,
                DisplayOrder = 3,
                DateCreated = DateTime.UtcNow
            };
            // Only Archived uses FolderGroupEnum.Archived; every other node uses All.
            allSalesFolder.SubFolders.Add(archivedFolder);

            // This must run after the whole tree is built, because it only walks children that are
            // already attached. The root's ParentFolderId is not set here.
            SetParentFolderIdOnSubFolders(allSalesFolder);
            return allSalesFolder;
        }

        /// <summary>
        /// Walks the tree depth-first and sets each child's ParentFolderId to its parent's
        /// FolderId. For example, 2003 gets 1004, 1004 gets 1001, and 1001 gets 1. The recursion
        /// stops at folders with no sub-folders.
        /// </summary>
        private void SetParentFolderIdOnSubFolders(Folder folder)
        {
            foreach (Folder subFolder in folder.SubFolders)
            {
                subFolder.ParentFolderId = folder.FolderId;
                SetParentFolderIdOnSubFolders(subFolder);
            }
        }
        
        /// <summary>
        /// SetStandardFields may assign a new FolderId and always sets the document id before the
        /// model reaches SaveAsync.
        /// </summary>
        public Task<bool> SaveFolder(string customerId, Folder model)
        {
            SetStandardFields(customerId, model);
            return base.SaveAsync(model);
        }

        /// <summary>
        /// The id is rebuilt the same way save builds it, so the delete targets the same document.
        /// </summary>
        public Task<bool> DeleteFolder(string customerId, Folder model)
        {
            SetStandardFields(customerId, model);
            return base.DeleteAsync(model);
        }

        /// <summary>
        /// Returns Products unless the customer's preferences allow folder separation. If they do,
        /// the view type picks the folder type. If no preferences document is found, separation
        /// counts as off.
        /// </summary>
        public async Task<FolderTypeEnum> GetFolderTypeFromPreferencesAsync(string customerId, ViewTypeEnum viewType)
        {
            Preferences preferences = await GetPreferencesAsync(customerId).ConfigureAwait(false);
            bool allowFolderSeparation = false;
            if (preferences != null)
            {
                allowFolderSeparation = preferences.FolderBehavior.AllowFolderSeparation;
            }

            // Products is the fallback both when separation is off and for any view type that is
            // not listed below.
            FolderTypeEnum folderType = FolderTypeEnum.Products;

            if (allowFolderSeparation)
            {
                if (viewType == ViewTypeEnum.ListingView)
                { folderType = FolderTypeEnum.Listings; }
                else if (viewType == ViewTypeEnum.ListingTemplateView)
                { folderType = FolderTypeEnum.ListingTemplates; }
                else if (viewType == ViewTypeEnum.TransactionView)
                { folderType = FolderTypeEnum.Sales; }
                else if (viewType == ViewTypeEnum.ShopifyProductsView)
                { folderType = FolderTypeEnum.ShopifyProducts; }
            }
            return folderType;
        }
        
        /// <summary>
        /// Same mapping as the preference-based method, without the preference check. Here
        /// ShopifyProductsView has no case, so it falls to Products.
        /// </summary>
        public FolderTypeEnum GetFolderTypeFromViewType(ViewTypeEnum viewType)
        {
            FolderTypeEnum folderType = FolderTypeEnum.Products;

            if (viewType == ViewTypeEnum.ListingView)
            { folderType = FolderTypeEnum.Listings; }
            else if (viewType == ViewTypeEnum.ListingTemplateView)
            { folderType = FolderTypeEnum.ListingTemplates; }
            else if (viewType == ViewTypeEnum.TransactionView)
            { folderType = FolderTypeEnum.Sales; }

            return folderType;
        }

        /// <summary>
        /// Stamps the customer and document type. If FolderId is 0, it takes a new id from
        /// GetNextId for this customer. It then builds the document id as "{Type}_{FolderId}", so
        /// FolderId 1001 gives "Folder_1001".
        /// </summary>
        private void SetStandardFields(string customerId, Folder model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Folder.ToString();
            if (model.FolderId == 0)
            {
                model.FolderId = GetNextId(customerId, DocumentTypeEnum.Folder);
            }
            model.id = $"{model.Type}_{model.FolderId}";
        }

    }
}
