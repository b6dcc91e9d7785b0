using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Creates a system folder and, when a parent is given, adds it to the parent's SubFolders.
        /// The ids are fixed and must stay the same as in the desktop manager.
        /// </summary>
        private static Folder AddSystemFolder(Folder? parent, long folderId, string title, FolderTypeEnum folderType,
            FolderGroupEnum folderGroup, int displayOrder, bool hideFolderIfCountIsZero = false)
        {
            var folder = new Folder
            {
                FolderId = folderId,
                Title = title,
                FolderType = folderType.ToString(),
                FolderGroup = folderGroup.ToString(),
                IsSystem = true,
                DisplayOrder = displayOrder,
                DateCreated = DateTime.UtcNow,
                HideFolderIfCountIsZero = hideFolderIfCountIsZero
            };
            parent?.SubFolders.Add(folder);
            return folder;
        }

        public Folder BuildListOfSystemFoldersForListings(string customerId)
        {
            const FolderTypeEnum type = FolderTypeEnum.Listings;
            var root = AddSystemFolder(null, 1, "All Listings", type, FolderGroupEnum.All, 1);
            var unarchived = AddSystemFolder(root, 2, "Unarchived", type, FolderGroupEnum.All, 2);
            AddSystemFolder(unarchived, 4, "Work in progress", type, FolderGroupEnum.WorkInProgress, 1);
            AddSystemFolder(unarchived, 47, "Waiting to Upload", type, FolderGroupEnum.WaitingToUpload, 1);
            AddSystemFolder(unarchived, 43, "Without any Pictures", type, FolderGroupEnum.MissingPictures, 1);
            AddSystemFolder(unarchived, 5, "Submission errors", type, FolderGroupEnum.All, 1);
            var scheduled = AddSystemFolder(unarchived, 6, "Scheduled", type, FolderGroupEnum.Scheduled, 1, true);
            AddSystemFolder(scheduled, 15, "On DordaNix", type, FolderGroupEnum.Scheduled, 1, true);
            AddSystemFolder(scheduled, 16, "On eBay", type, FolderGroupEnum.Active, 1, true);
            var active = AddSystemFolder(unarchived, 7, "Active", type, FolderGroupEnum.Active, 2);
            AddSystemFolder(active, 33, "Having unanswered questions", type, FolderGroupEnum.Active, 2);
            AddSystemFolder(active, 17, "Fixed Price", type, FolderGroupEnum.Active, 2);
            AddSystemFolder(active, 18, "Auction", type, FolderGroupEnum.Active, 2);
            AddSystemFolder(active, 21, "Past End Time", type, FolderGroupEnum.Active, 1);
            AddSystemFolder(active, 19, "Out of Stock", type, FolderGroupEnum.Active, 3);
            AddSystemFolder(active, 20, "Error in Gallery Picture", type, FolderGroupEnum.Active, 4);
            var ended = AddSystemFolder(unarchived, 8, "Ended/Completed", type, FolderGroupEnum.Ended, 3);
            var sold = AddSystemFolder(ended, 9, "Sold", type, FolderGroupEnum.Ended, 4);
            if (customerId == "46017650")
            {
                AddSystemFolder(sold, 46, "Unpaid > 11 days", type, FolderGroupEnum.Ended, 9);
            }
            AddSystemFolder(ended, 10, "Unsold", type, FolderGroupEnum.Ended, 5);
            AddSystemFolder(ended, 32, "Not Relisted", type, FolderGroupEnum.Ended, 9);
            AddSystemFolder(root, 3, "Archived", type, FolderGroupEnum.Archived, 3);

            SetParentFolderIdOnSubFolders(root);
            return root;
        }

        public Folder BuildListOfSystemFoldersForListingTemplates()
        {
            const FolderTypeEnum type = FolderTypeEnum.ListingTemplates;
            var root = AddSystemFolder(null, 1, "All Listing Templates", type, FolderGroupEnum.All, 1);
            var unarchived = AddSystemFolder(root, 2, "Unarchived", type, FolderGroupEnum.All, 2);
            AddSystemFolder(unarchived, 8, "Work in progress", type, FolderGroupEnum.WorkInProgress, 1);
            AddSystemFolder(unarchived, 6, "Waiting to Upload", type, FolderGroupEnum.WaitingToUpload, 1);
            AddSystemFolder(unarchived, 10, "Without any Pictures", type, FolderGroupEnum.MissingPictures, 1);
            AddSystemFolder(unarchived, 11, "Scheduled", type, FolderGroupEnum.Scheduled, 1);
            AddSystemFolder(unarchived, 7, "Submitted", type, FolderGroupEnum.All, 1);
            AddSystemFolder(unarchived, 3, "Submission errors", type, FolderGroupEnum.All, 1);
            AddSystemFolder(root, 4, "Archived", type, FolderGroupEnum.Archived, 3);

            SetParentFolderIdOnSubFolders(root);
            return root;
        }

        /// <summary>
        /// Two levels only; ParentFolderId is not set on the children, as in the desktop manager.
        /// </summary>
        public Folder BuildListOfSystemFoldersForShopifyProducts()
        {
            const FolderTypeEnum type = FolderTypeEnum.ShopifyProducts;
            var root = AddSystemFolder(null, 1, "All Products", type, FolderGroupEnum.All, 1);
            AddSystemFolder(root, 2, "Published", type, FolderGroupEnum.All, 2);
            AddSystemFolder(root, 3, "UnPublished", type, FolderGroupEnum.All, 3);
            return root;
        }
    }
}
