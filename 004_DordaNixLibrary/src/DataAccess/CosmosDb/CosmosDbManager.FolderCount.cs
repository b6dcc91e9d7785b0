using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Recomputes and saves the folder counts of one folder type, or of listing templates, listings
        /// and sales in turn when folderTypeEnum is null (which first clears the stored counts once per
        /// customer). Each type then stamps its last-updated setting and sends FolderCountsUpdatedMessage.
        /// </summary>
        public async Task SaveAllFolderCounts(string customerId, FolderTypeEnum? folderTypeEnum = null)
        {
            if (folderTypeEnum == null && await GetSettingByNameAsync(customerId, SettingNameEnum.ShouldDeleteFolderCounts).ConfigureAwait(false) == null)
            {
                await DeleteAllFolderCountsForCustomerAsync(customerId).ConfigureAwait(false);
                await SaveSettingAsync(customerId, new Setting { SettingName = SettingNameEnum.ShouldDeleteFolderCounts.ToString(), SettingValue = bool.FalseString }).ConfigureAwait(false);
            }
            var folderTypes = folderTypeEnum != null ? [folderTypeEnum.Value] : new[] { FolderTypeEnum.ListingTemplates, FolderTypeEnum.Listings, FolderTypeEnum.Sales };
            foreach (var folderType in folderTypes.Where(t => t is FolderTypeEnum.ListingTemplates or FolderTypeEnum.Listings or FolderTypeEnum.Sales))
            {
                // Folder 46 (Unpaid > 11 days) gets no count, as in the desktop manager.
                var (folderIds, lastUpdatedSetting) = folderType switch
                {
                    FolderTypeEnum.Listings => (listingSystemFolderConditions.Keys.Where(id => id != 46).ToArray(), SettingNameEnum.ListingFolderCountsLastUpdatedOn),
                    FolderTypeEnum.ListingTemplates => (listingTemplateSystemFolderConditions.Keys.ToArray(), SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn),
                    _ => (salesSystemFolderIds, SettingNameEnum.SalesFolderCountsLastUpdatedOn)
                };
                await SaveAllSystemFolderCountsAsync(customerId, folderType, folderIds).ConfigureAwait(false);
                await SaveAllUserFolderCountsAsync(customerId, folderType).ConfigureAwait(false);
                await SaveSettingAsync(customerId, new Setting { SettingName = lastUpdatedSetting.ToString(), SettingValue = DateTime.UtcNow.ToString("O") }).ConfigureAwait(false);
                WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(folderType));
            }
        }

        /// <summary>
        /// One count per system folder over everything ("All" as site and seller), then one per seller
        /// account, configured site and system folder.
        /// </summary>
        private async Task SaveAllSystemFolderCountsAsync(string customerId, FolderTypeEnum folderType, long[] folderIds)
        {
            var sitesConfigured = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? Array.Empty<string>();
            var sellerAccounts = await GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
            var scopes = new List<(string? siteCode, string? eBayUserId)> { (null, null) };
            scopes.AddRange(from account in sellerAccounts from siteCode in sitesConfigured select ((string?)siteCode, (string?)account.UserId));
            var saveTasks = new List<Task>();
            foreach (var (siteCode, eBayUserId) in scopes)
            {
                foreach (var folderId in folderIds)
                {
                    long count;
                    if (folderType == FolderTypeEnum.Sales)
                    {
                        count = (await GetCountOfOrdersAsync(customerId, new ShowSalesRequest { FolderId = folderId, IsSystemFolder = true, eBaySiteId = siteCode!, eBayUserId = eBayUserId! }).ConfigureAwait(false)).count;
                    }
                    else
                    {
                        var (conditions, parameters) = await BuildWhereClauseAsync(customerId, new ShowListingsRequest
                        {
                            IsTemplate = folderType == FolderTypeEnum.ListingTemplates, FolderId = folderId, IsSystemFolder = true, Site = siteCode!, eBayUserId = eBayUserId!
                        }).ConfigureAwait(false);
                        count = await CountPartitionAsync(customerId, DocumentTypeEnum.Listing, conditions, parameters).ConfigureAwait(false);
                    }
                    saveTasks.Add(SaveFolderCount(customerId, new FolderCount
                    {
                        SiteCode = siteCode ?? "All",
                        eBayUserId = eBayUserId ?? "All",
                        FolderType = folderType.ToString(),
                        FolderId = folderId,
                        IsSystem = true,
                        Count = count,
                        UpdatedAt = DateTime.UtcNow
                    }));
                }
            }
            await Task.WhenAll(saveTasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Drops folder contents that no longer name a listing or sale (a sale is kept under its order
        /// id, in place of entries naming its line items), then saves each user folder's count.
        /// </summary>
        private async Task SaveAllUserFolderCountsAsync(string customerId, FolderTypeEnum folderType)
        {
            var (contentType, viewType) = folderType switch
            {
                FolderTypeEnum.Sales => (ContentTypeEnum.SL, ViewTypeEnum.TransactionView),
                FolderTypeEnum.ListingTemplates => (ContentTypeEnum.LT, ViewTypeEnum.ListingTemplateView),
                _ => (ContentTypeEnum.LI, ViewTypeEnum.ListingView)
            };
            var saveTasks = new List<Task>();
            foreach (var userFolder in await GetAllUserManagedFoldersAsync(customerId, viewType).ConfigureAwait(false))
            {
                foreach (var folderContent in await GetAllFolderContentsInFolderAsync(customerId, userFolder.FolderId, contentType).ConfigureAwait(false))
                {
                    if (contentType != ContentTypeEnum.SL)
                    {
                        if (!long.TryParse(folderContent.ContentId, out var listingId) || listingId == 0
                            || await GetListingByIdAsync(customerId, listingId, folderType == FolderTypeEnum.ListingTemplates, null!, null, null).ConfigureAwait(false) == null)
                        {
                            await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                        }
                    }
                    else if ((await GetAllTransactionsByOrderIdAsync(customerId, folderContent.ContentId!).ConfigureAwait(false)).Count == 0)
                    {
                        var transaction = await GetTransactionByOrderLineItemIdAsync(customerId, folderContent.ContentId!).ConfigureAwait(false);
                        if (transaction == null)
                        {
                            await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                            continue;
                        }
                        folderContent.ContentId = transaction.OrderId;
                        await SaveFolderContent(customerId, folderContent).ConfigureAwait(false);
                        foreach (var orderTransaction in await GetAllTransactionsByOrderIdAsync(customerId, transaction.OrderId).ConfigureAwait(false))
                        {
                            var otherContent = await GetFolderContentByIdAsync(customerId, userFolder.FolderId, ContentTypeEnum.SL, orderTransaction.OrderLineItemId).ConfigureAwait(false);
                            if (otherContent != null)
                            {
                                await DeleteFolderContent(customerId, otherContent).ConfigureAwait(false);
                            }
                        }
                    }
                }
                var count = await GetCountOfFolderContentsInFolderAsync(customerId, userFolder.FolderId, contentType).ConfigureAwait(false);
                saveTasks.Add(SaveFolderCount(customerId, new FolderCount
                {
                    SiteCode = "All",
                    eBayUserId = "All",
                    FolderType = folderType.ToString(),
                    FolderId = userFolder.FolderId,
                    IsSystem = false,
                    Count = count,
                    UpdatedAt = DateTime.UtcNow
                }));
            }
            await Task.WhenAll(saveTasks).ConfigureAwait(false);
        }
    }
}
