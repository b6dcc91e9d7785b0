using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        #region Folder

        private Task<List<Folder>> GetUserFoldersWhereAsync(string customerId, string conditions, Dictionary<string, object> parameters)
        {
            return QueryPartitionAsync<Folder>(customerId, DocumentTypeEnum.Folder, $" AND c.{nameof(Folder.IsSystem)} = false" + conditions, parameters);
        }

        public Task<List<Folder>> GetAllChildrenFolders(string customerId, long folderIdToDelete)
        {
            return GetUserFoldersWhereAsync(customerId, $" AND c.{nameof(Folder.ParentFolderId)} = @parentFolderId",
                new Dictionary<string, object> { { "@parentFolderId", folderIdToDelete } });
        }

        public async Task<Folder?> GetUserFolderByIdAsync(string customerId, long folderId)
        {
            var folders = await GetUserFoldersWhereAsync(customerId, $" AND c.{nameof(Folder.FolderId)} = @folderId",
                new Dictionary<string, object> { { "@folderId", folderId } }).ConfigureAwait(false);
            return folders.FirstOrDefault();
        }

        private Task<List<Folder>> GetAllUserFoldersOfTypeAsync(string customerId, FolderTypeEnum folderType, bool isRuleBased)
        {
            return GetUserFoldersWhereAsync(customerId,
                $" AND c.{nameof(Folder.FolderType)} = @folderType AND c.{nameof(Folder.IsRuleBased)} = @isRuleBased ORDER BY c.{nameof(Folder.Title)}",
                new Dictionary<string, object> { { "@folderType", folderType.ToString() }, { "@isRuleBased", isRuleBased } });
        }

        public async Task<List<Folder>> GetAllUserManagedFoldersAsync(string customerId, ViewTypeEnum viewType)
        {
            var folderType = await GetFolderTypeFromPreferencesAsync(customerId, viewType).ConfigureAwait(false);
            return await GetAllUserFoldersOfTypeAsync(customerId, folderType, false).ConfigureAwait(false);
        }

        public Task<List<Folder>> GetAllRuleBasedFoldersAsync(string customerId, ViewTypeEnum viewType)
        {
            return GetAllUserFoldersOfTypeAsync(customerId, GetFolderTypeFromViewType(viewType), true);
        }

        public async Task<List<Folder>> GetAllUserFoldersAsync(string customerId, ViewTypeEnum viewType)
        {
            var userManagedFolders = await GetAllUserManagedFoldersAsync(customerId, viewType).ConfigureAwait(false);
            userManagedFolders.AddRange(await GetAllRuleBasedFoldersAsync(customerId, viewType).ConfigureAwait(false));
            return userManagedFolders;
        }

        #endregion Folder

        #region FolderContent

        private Task<List<FolderContent>> GetFolderContentsWhereAsync(string customerId, ContentTypeEnum contentType, long? folderId, string? contentId)
        {
            var parameters = new Dictionary<string, object> { { "@contentType", contentType.ToString() } };
            var conditions = $" AND c.{nameof(FolderContent.ContentType)} = @contentType";
            if (folderId != null)
            {
                conditions += $" AND c.{nameof(FolderContent.FolderId)} = @folderId";
                parameters.Add("@folderId", folderId.Value);
            }
            if (contentId != null)
            {
                conditions += $" AND c.{nameof(FolderContent.ContentId)} = @contentId";
                parameters.Add("@contentId", contentId);
            }
            return QueryPartitionAsync<FolderContent>(customerId, DocumentTypeEnum.FolderContent, conditions, parameters);
        }

        public Task<List<FolderContent>> GetAllFolderContentsInFolderAsync(string customerId, long folderId, ContentTypeEnum contentType)
            => GetFolderContentsWhereAsync(customerId, contentType, folderId, null);

        public Task<List<FolderContent>> GetAllFolderContentsOfSpecifiedTypeAsync(string customerId, ContentTypeEnum contentType)
            => GetFolderContentsWhereAsync(customerId, contentType, null, null);

        public Task<List<FolderContent>> GetFoldersForContentIdAsync(string customerId, ContentTypeEnum contentType, string contentId)
            => GetFolderContentsWhereAsync(customerId, contentType, null, contentId);

        public async Task<List<long>> GetFolderIdsForContentIdAsync(string customerId, ContentTypeEnum contentType, string contentId)
        {
            return (await GetFoldersForContentIdAsync(customerId, contentType, contentId).ConfigureAwait(false)).Select(fc => fc.FolderId).ToList();
        }

        public async Task<FolderContent?> GetFolderContentByIdAsync(string customerId, long folderId, ContentTypeEnum contentType, string contentId)
        {
            return (await GetFolderContentsWhereAsync(customerId, contentType, folderId, contentId).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task<long> GetCountOfFolderContentsInFolderAsync(string customerId, long folderId, ContentTypeEnum contentType)
        {
            return CountPartitionAsync(customerId, DocumentTypeEnum.FolderContent,
                $" AND c.{nameof(FolderContent.FolderId)} = @folderId AND c.{nameof(FolderContent.ContentType)} = @contentType",
                new Dictionary<string, object> { { "@folderId", folderId }, { "@contentType", contentType.ToString() } });
        }

        public Task<bool> SaveFolderContent(string customerId, FolderContent fc)
        {
            SetStandardFields(customerId, fc);
            return SaveAsync(fc);
        }

        public Task<bool> DeleteFolderContent(string customerId, FolderContent folderContent)
        {
            SetStandardFields(customerId, folderContent);
            return DeleteAsync(folderContent);
        }

        public async Task DeleteAllFolderContents(string customerId, long folderId)
        {
            var folderContents = await QueryPartitionAsync<FolderContent>(customerId, DocumentTypeEnum.FolderContent,
                $" AND c.{nameof(FolderContent.FolderId)} = @folderId", new Dictionary<string, object> { { "@folderId", folderId } }).ConfigureAwait(false);
            foreach (var folderContent in folderContents)
            {
                await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
            }
        }

        private void SetStandardFields(string customerId, FolderContent model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.FolderContent.ToString();
            // One document per folder, content type and content id.
            model.id = $"{model.Type}_{model.FolderId}_{model.ContentType}_{model.ContentId}";
        }

        #endregion FolderContent

        #region FolderCount

        public Task<List<FolderCount>> GetAllFolderCountsForCustomerAsync(string customerId, FolderTypeEnum? folderType)
        {
            var parameters = new Dictionary<string, object>();
            var conditions = "";
            if (folderType.HasValue)
            {
                conditions = $" AND c.{nameof(FolderCount.FolderType)} = @folderType";
                parameters.Add("@folderType", folderType.Value.ToString());
            }
            return QueryPartitionAsync<FolderCount>(customerId, DocumentTypeEnum.FolderCount, conditions, parameters);
        }

        public async Task DeleteAllFolderCountsForCustomerAsync(string customerId)
        {
            var folderCounts = await GetAllFolderCountsForCustomerAsync(customerId, null).ConfigureAwait(false);
            await Task.WhenAll(folderCounts.Select(DeleteAsync)).ConfigureAwait(false);
        }

        public Task<bool> SaveFolderCount(string customerId, FolderCount folderCount)
        {
            folderCount.CustomerId = customerId;
            folderCount.Type = DocumentTypeEnum.FolderCount.ToString();
            // The id is made of the key fields, so a later save for the same folder, site and seller
            // replaces the stored count.
            folderCount.id = $"{folderCount.Type}_{folderCount.FolderType}_{folderCount.FolderId}_{folderCount.IsSystem}_{folderCount.SiteCode}_{folderCount.eBayUserId}";
            return SaveAsync(folderCount);
        }

        public async Task<(Dictionary<long, long> systemFolderCounts, Dictionary<long, long> userFolderCounts)> GetFolderCountForSpecifiedFolderTypeAsync(
            string customerId, FolderTypeEnum folderTypeEnum, string site, string eBayUserId)
        {
            var parameters = new Dictionary<string, object> { { "@folderType", folderTypeEnum.ToString() } };
            var conditions = $" AND c.{nameof(FolderCount.FolderType)} = @folderType AND c.{nameof(FolderCount.IsSystem)} = true";
            if (!string.IsNullOrWhiteSpace(site))
            {
                conditions += $" AND c.{nameof(FolderCount.SiteCode)} = @siteCode";
                parameters.Add("@siteCode", site);
            }
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                conditions += $" AND c.{nameof(FolderCount.eBayUserId)} = @eBayUserId";
                parameters.Add("@eBayUserId", eBayUserId);
            }
            // Rows stored under "All" are skipped so they do not double the per-site and per-seller totals.
            var systemFolderCounts = (await QueryPartitionAsync<FolderCount>(customerId, DocumentTypeEnum.FolderCount, conditions, parameters).ConfigureAwait(false))
                .Where(fc => fc.eBayUserId != "All" && fc.SiteCode != "All")
                .GroupBy(fc => fc.FolderId).ToDictionary(g => g.Key, g => g.Sum(fc => fc.Count));

            // User folders count the contents of the matching content type; other folder types have none.
            var userFolderCounts = new Dictionary<long, long>();
            (ContentTypeEnum contentType, ViewTypeEnum viewType)? kind = folderTypeEnum switch
            {
                FolderTypeEnum.Listings => (ContentTypeEnum.LI, ViewTypeEnum.ListingView),
                FolderTypeEnum.ListingTemplates => (ContentTypeEnum.LT, ViewTypeEnum.ListingTemplateView),
                FolderTypeEnum.Sales => (ContentTypeEnum.SL, ViewTypeEnum.TransactionView),
                _ => null
            };
            if (kind != null)
            {
                foreach (var folder in await GetAllUserManagedFoldersAsync(customerId, kind.Value.viewType).ConfigureAwait(false))
                {
                    userFolderCounts.TryAdd(folder.FolderId, 0);
                }
                foreach (var folderContent in await GetAllFolderContentsOfSpecifiedTypeAsync(customerId, kind.Value.contentType).ConfigureAwait(false))
                {
                    if (userFolderCounts.ContainsKey(folderContent.FolderId))
                    {
                        userFolderCounts[folderContent.FolderId]++;
                    }
                }
            }
            return (systemFolderCounts, userFolderCounts);
        }

        #endregion FolderCount
    }
}
