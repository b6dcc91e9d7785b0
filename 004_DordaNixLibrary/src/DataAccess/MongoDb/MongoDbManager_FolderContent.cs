/*
 * Queries and maintains folder-membership records in the FolderContent collection, and rebuilds
 * the stored per-folder counts of listings, listing templates and sales for a customer. Each
 * lookup builds a field-to-value filter dictionary that starts with the customer id and passes it
 * to the shared SearchAsync or Count helpers. SaveAllFolderCounts is the entry point for counting.
 * For each folder type it runs a system-folder pass, which queries counts for a fixed list of
 * folder ids, and then a user-folder pass, which prunes folder contents whose target record no
 * longer resolves before counting what remains. After each folder type is done, it saves a
 * last-updated timestamp setting and broadcasts a FolderCountsUpdatedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        #region Folder and FolderContent methods

        /// <summary>
        /// Returns the membership records of one content type in one folder by passing three
        /// equality filters (customer, folder, content type) to SearchAsync.
        /// </summary>
        public Task<List<FolderContent>> GetAllFolderContentsInFolderAsync(string customerId, long folderId, ContentTypeEnum contentType)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "FolderId", folderId },
                { "ContentType", contentType }
            };
            return SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters);
        }

        /// <summary>
        /// Uses the same filter as GetAllFolderContentsInFolderAsync but asks the store for a count
        /// instead of loading records. The user-folder passes call it after their deletions have
        /// been awaited, so the count leaves out pruned records.
        /// </summary>
        public Task<long> GetCountOfFolderContentsInFolderAsync(string customerId, long folderId, ContentTypeEnum contentType)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "FolderId", folderId },
                { "ContentType", contentType }
            };
            return this.Count<FolderContent>(MongoCollectionNames.FolderContent, filters);
        }

        /// <summary>
        /// Gets a FolderContent record.
        /// </summary>
        public async Task<FolderContent> GetFolderContentByIdAsync(string customerId, long folderId, ContentTypeEnum contentType, string contentId)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "FolderId", folderId },
                { "ContentType", contentType },
                { "ContentId", contentId }
            };
            // When several records match, only the first returned by the search is used. A null
            // result tells callers such as the sales pruning loop that the content is not in that
            // folder.
            var folderContents = await SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters).ConfigureAwait(false);
            if (folderContents.Count > 0)
            {
                return folderContents[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the folder ids.
        /// </summary>
        public async Task<List<long>> GetFolderIdsForContentIdAsync(string customerId, ContentTypeEnum contentType, string contentId)
        {
            // There is no folder filter, so the search spans all of the customer's folders. A
            // content id placed in three folders yields three folder ids, listed in search order.
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ContentType", contentType },
                { "ContentId", contentId }
            };
            // Folder ids are copied in search order; no de-duplication is done, so duplicate
            // membership records give repeated ids.
            var folderContents = await SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters).ConfigureAwait(false);
            var folderIds = new List<long>();
            foreach (var folderContent in folderContents)
            {
                folderIds.Add(folderContent.FolderId);
            }
            return folderIds;
        }

        /// <summary>
        /// Uses the same filter as GetFolderIdsForContentIdAsync but returns whole records, for
        /// callers that need more than the folder id.
        /// </summary>
        public Task<List<FolderContent>> GetFoldersForContentIdAsync(string customerId, ContentTypeEnum contentType, string contentId)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ContentType", contentType },
                { "ContentId", contentId }
            };
            return SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters);
        }

        /// <summary>
        /// contentType is optional. When it is null, only customer and folder filter the search, so
        /// records of every content type in the folder come back. DeleteAllFolderContents relies on
        /// this to clear a folder completely.
        /// </summary>
        public Task<List<FolderContent>> GetAllFolderContentsAsync(string customerId, long folderId, ContentTypeEnum? contentType = null)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "FolderId", folderId }
            };
            if (contentType.HasValue)
            {
                filters.Add("ContentType", contentType.ToString());
            }
            return SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters);
        }

        /// <summary>
        /// Loads the customer's membership records of one type across all folders.
        /// </summary>
        public Task<List<FolderContent>> GetAllFolderContentsOfSpecifiedTypeAsync(string customerId, ContentTypeEnum contentType)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ContentType", contentType }
            };
            return SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters);
        }

        public async Task<Dictionary<long, long>> GetFolderContentCountsOfSpecifiedTypeAsync(string customerId, ContentTypeEnum contentType)
        {
            var filters = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ContentType", contentType }
            };
            var folderContents = await SearchAsync<FolderContent>(MongoCollectionNames.FolderContent, filters).ConfigureAwait(false);
            // Tallies in memory rather than in the store. For records in folders 5, 5 and 9 the
            // result is {5: 2, 9: 1}. Folders with no records of this type are absent from the
            // dictionary, not present with a value of zero.
            var foldercontentCounts = new Dictionary<long, long>();
            foreach (var folderContent in folderContents)
            {
                long count;
                if (foldercontentCounts.TryGetValue(folderContent.FolderId, out count))
                {
                    count++;
                    foldercontentCounts[folderContent.FolderId] = count;
                }
                else
                {
                    foldercontentCounts.Add(folderContent.FolderId, 1);
                }
            }
            return foldercontentCounts;
        }

        /// <summary>
        /// The customer id is stamped onto the model before SaveAsync, so the record is written
        /// under the calling customer whatever CustomerId the model held.
        /// </summary>
        public Task<bool> SaveFolderContent(string customerId, FolderContent model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.FolderContent, model);
        }

        public async Task DeleteAllFolderContents(string customerId, long folderId)
        {
            // Loads the folder's records of every type, then deletes them one at a time, awaiting
            // each deletion before the next while the local list shrinks from the front. An empty
            // folder does nothing.
            var folderContents = await GetAllFolderContentsAsync(customerId, folderId).ConfigureAwait(false);
            while (folderContents.Count > 0)
            {
                await DeleteFolderContent(customerId, folderContents[0]).ConfigureAwait(false);
                folderContents.RemoveAt(0);
            }
        }

        /// <summary>
        /// The customer id is written onto the model first, but the delete call itself receives
        /// only model.id.
        /// </summary>
        public Task<bool> DeleteFolderContent(string customerId, FolderContent model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<FolderContent>(MongoCollectionNames.FolderContent, model.id);
        }

        /// <summary>
        /// Shared by the save and delete paths. Its only effect is to set CustomerId on the passed
        /// model.
        /// </summary>
        private static void SetStandardFields(string customerId, FolderContent model)
        {
            model.CustomerId = customerId;
        }

        #endregion Folder and FolderContent methods

        #region Folder Count Methods

        #region Save Folder Count methods

        /// <summary>
        /// A null folder type rebuilds all three folder types in a fixed order: listing templates,
        /// then listings, then sales. A specific type rebuilds only that one. Any other enum value
        /// matches no case and the method does nothing.
        /// </summary>
        public async Task SaveAllFolderCounts(string customerId, FolderTypeEnum? folderTypeEnum = null)
        {
            switch (folderTypeEnum)
            {
                // The ShouldDeleteFolderCounts setting works as a one-time marker. While it is
                // absent, every stored folder count for the customer is deleted and the setting is
                // then saved, so later full runs skip the wipe. Its stored value is false, but
                // only its presence is tested.
                case null:
                    // Check if folder counts should be deleted for this customer
                    if (await GetSettingByNameAsync(customerId, SettingNameEnum.ShouldDeleteFolderCounts).ConfigureAwait(false) == null)
                    {
                        await DeleteAllFolderCountsForCustomerAsync(customerId).ConfigureAwait(false);
                        var folderCountStatus = new Setting
                        {
                            SettingName = SettingNameEnum.ShouldDeleteFolderCounts.ToString(),
                            SettingValue = bool.FalseString
                        };
                        await SaveSettingAsync(customerId, folderCountStatus).ConfigureAwait(false);
                    }

                    // update again listing template folder counts
                    await SaveAllSystemFolderCountsForListing(customerId, true).ConfigureAwait(false);
                    await SaveAllUserFolderCountsForListing(customerId, true).ConfigureAwait(false);
                    // Each block saves its timestamp setting only after both the system and user
                    // passes have completed, and only then sends the message. Timestamps are UTC
                    // in the round-trip "O" format.
                    var listingTemplateFolderCountstatus = new Setting
                    {
                        SettingName = SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, listingTemplateFolderCountstatus).ConfigureAwait(false);
                    // Send delivers to recipients registered on the process-wide default messenger
                    // during this call. After ConfigureAwait(false), that may be a thread-pool
                    // thread rather than the caller's thread, so UI recipients may need to marshal
                    // back themselves.
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.ListingTemplates));

                    // update listing folder counts
                    await SaveAllSystemFolderCountsForListing(customerId, false);
                    await SaveAllUserFolderCountsForListing(customerId, false).ConfigureAwait(false);
                    var listingFolderCountStatus = new Setting
                    {
                        SettingName = SettingNameEnum.ListingFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, listingFolderCountStatus).ConfigureAwait(false);
                    // Listeners learn about listings only after template counts have already been
                    // announced, following the order of the blocks.
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.Listings));

                    // update sales folder counts
                    await SaveAllSystemFolderCountsForSales(customerId);
                    await SaveAllUserFolderCountsForSales(customerId).ConfigureAwait(false);
                    var salesFolderCountStatus = new Setting
                    {
                        SettingName = SettingNameEnum.SalesFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, salesFolderCountStatus).ConfigureAwait(false);
                    // Sales are announced last, so a listener waiting for all three types can
                    // treat this message as the end of a full run.
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.Sales));

                    break;

                // Single-type runs skip the deletion-marker check and refresh only the requested
                // type.
                case FolderTypeEnum.Listings:
                    await SaveAllSystemFolderCountsForListing(customerId, false).ConfigureAwait(false);
                    await SaveAllUserFolderCountsForListing(customerId, false).ConfigureAwait(false);
                    var listingStatus = new Setting
                    {
                        SettingName = SettingNameEnum.ListingFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, listingStatus).ConfigureAwait(false);
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.Listings));

                    break;

                case FolderTypeEnum.ListingTemplates:
                    await SaveAllSystemFolderCountsForListing(customerId, true).ConfigureAwait(false);
                    await SaveAllUserFolderCountsForListing(customerId, true).ConfigureAwait(false);
                    var listingTemplateStatus = new Setting
                    {
                        SettingName = SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, listingTemplateStatus).ConfigureAwait(false);
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.ListingTemplates));

                    break;

                case FolderTypeEnum.Sales:
                    await SaveAllSystemFolderCountsForSales(customerId);
                    await SaveAllUserFolderCountsForSales(customerId).ConfigureAwait(false);
                    var salesStatus = new Setting
                    {
                        SettingName = SettingNameEnum.SalesFolderCountsLastUpdatedOn.ToString(),
                        SettingValue = DateTime.UtcNow.ToString("O")
                    };
                    await SaveSettingAsync(customerId, salesStatus).ConfigureAwait(false);
                    WeakReferenceMessenger.Default.Send(new FolderCountsUpdatedMessage(FolderTypeEnum.Sales));

                    break;
            }
        }

        /// <summary>
        /// Writes one system count record per folder id with SiteCode and eBayUserId set to "All"
        /// for the unfiltered total. It then writes one record per seller account, site and folder
        /// id. With 2 accounts, 3 sites and the 21 listing ids, that is 21 + 2*3*21 = 147 count
        /// queries and saves.
        /// </summary>
        public async Task SaveAllSystemFolderCountsForListing(string customerId, bool isTemplate)
        {
            // set the current folders based on isTemplate bool
            var folderIdsToProcess = new List<long>();

            if (isTemplate == true)
            {
                // The template pass uses these 9 folder ids. Each id is passed unchanged to
                // ComputeListingCountForSystemFolder, which turns it into a listing filter.
                folderIdsToProcess = new List<long>() {
                    1,
                    2,
                    8,
                    6,
                    10,
                    11,
                    7,
                    3,
                    4
                };
            }
            else
            {
                // The non-template pass uses these 21 folder ids, with the same per-id handling.
                folderIdsToProcess = new List<long>() {
                    1,
                    2,
                    4,
                    47,
                    43,
                    5,
                    6,
                    15,
                    16,
                    7,
                    33,
                    17,
                    18,
                    21,
                    19,
                    20,
                    8,
                    9,
                    10,
                    32,
                    3
                };
            }

            // get all sites configured
            var sitesConfigured = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? Array.Empty<string>();

            // get all seller accounts
            var sellerAccounts = await GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);

            // create a list to save all processed folder counts
            var saveTasks = new List<Task>();

            // process system folder counts first
            foreach (var folderId in folderIdsToProcess)
            {
                // get count of listings/listing templates for this folder id across everything
                var count = await ComputeListingCountForSystemFolder(customerId, folderId, isTemplate, null, null).ConfigureAwait(false);
                // Count queries run one after another because each is awaited in the loop. The
                // saves are started without awaiting and collected, so they can overlap with later
                // queries.
                var folderCount = new FolderCount
                {
                    CustomerId = customerId,
                    SiteCode = "All",
                    eBayUserId = "All",
                    FolderType = isTemplate ? $"{FolderTypeEnum.ListingTemplates}" : $"{FolderTypeEnum.Listings}",
                    FolderId = folderId,
                    IsSystem = true,
                    Count = count,
                    UpdatedAt = DateTime.UtcNow,
                };
                saveTasks.Add(SaveFolderCount(customerId, folderCount));
            }

            // process system folder counts for all seller accounts and sites
            foreach (var account in sellerAccounts)
            {
                // A customer with no configured sites iterates nothing here, so only the "All"
                // totals are written.
                foreach (var siteCode in sitesConfigured)
                {
                    foreach (var folderId in folderIdsToProcess)
                    {
                        // The count is awaited inside the initializer, so the object is built only
                        // after its query returns.
                        var folderCount = new FolderCount
                        {
                            CustomerId = customerId,
                            SiteCode = siteCode,
                            eBayUserId = account.UserId,
                            FolderType = isTemplate ? $"{FolderTypeEnum.ListingTemplates}" : $"{FolderTypeEnum.Listings}",
                            FolderId = folderId,
                            IsSystem = true,
                            Count = await ComputeListingCountForSystemFolder(customerId, folderId, isTemplate, siteCode, account.UserId).ConfigureAwait(false),
                            UpdatedAt = DateTime.UtcNow
                        };
                        saveTasks.Add(SaveFolderCount(customerId, folderCount));
                    }
                }
            }

            // Every pending save must finish before the timestamp is written. If any save faults,
            // WhenAll rethrows and the timestamp is not saved.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);

            #region Save date

            // Update the lastupdated status
            var status = new Setting
            {
                SettingName = isTemplate ? SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn.ToString() : SettingNameEnum.ListingFolderCountsLastUpdatedOn.ToString(),
                SettingValue = DateTime.UtcNow.ToString("O")
            };
            // The setting name follows isTemplate, so the template and listing passes keep
            // separate timestamps.
            await SaveSettingAsync(customerId, status).ConfigureAwait(false);

            #endregion Save date
        }

        /// <summary>
        /// Follows the same pattern as the listing system pass, but for sales: 18 fixed folder ids,
        /// an "All" total per id, then one record per account, site and id. That gives 18 +
        /// accounts*sites*18 queries in total.
        /// </summary>
        public async Task SaveAllSystemFolderCountsForSales(string customerId)
        {
            // set the current folders based on view types
            var folderIdsToProcess = new List<long>()
            {
                1,
                1001,
                1002,
                1003,
                1004,
                1005,
                1007,
                1008,
                1009,
                1010,
                1011,
                1012,
                2001,
                2002,
                2003,
                2004,
                2005,
                2006
            };

            // get all sites configured
            var sitesConfigured = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? Array.Empty<string>();

            // get all seller accounts
            var sellerAccounts = await GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);

            // create a list to save all processed folder counts
            var saveTasks = new List<Task>();

            // process system folder counts first
            foreach (var folderId in folderIdsToProcess)
            {
                // get count of sales for this folder id across everything
                var count = await ComputeSalesCountForSystemFolder(customerId, folderId, null, null).ConfigureAwait(false);
                var folderCount = new FolderCount
                {
                    SiteCode = "All",
                    eBayUserId = "All",
                    FolderType = $"{FolderTypeEnum.Sales}",
                    FolderId = folderId,
                    IsSystem = true,
                    Count = count,
                    UpdatedAt = DateTime.UtcNow,
                };
                saveTasks.Add(SaveFolderCount(customerId, folderCount));
            }

            // process system folder counts for all seller accounts and sites
            foreach (var account in sellerAccounts)
            {
                foreach (var siteCode in sitesConfigured)
                {
                    foreach (var folderId in folderIdsToProcess)
                    {
                        // Each count is awaited before its record is built, so queries run in
                        // sequence while the saves overlap.
                        var count = await ComputeSalesCountForSystemFolder(customerId, folderId, siteCode, account.UserId).ConfigureAwait(false);
                        var folderCount = new FolderCount
                        {
                            SiteCode = siteCode,
                            eBayUserId = account.UserId,
                            FolderType = $"{FolderTypeEnum.Sales}",
                            FolderId = folderId,
                            IsSystem = true,
                            Count = count,
                            UpdatedAt = DateTime.UtcNow
                        };
                        saveTasks.Add(SaveFolderCount(customerId, folderCount));
                    }
                }
            }

            // The timestamp below is written only after every save has completed.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);

            #region Save date

            // Update the lastupdated status
            var status = new Setting
            {
                SettingName = SettingNameEnum.SalesFolderCountsLastUpdatedOn.ToString(),
                SettingValue = DateTime.UtcNow.ToString("O")
            };
            await SaveSettingAsync(customerId, status).ConfigureAwait(false);

            #endregion Save date
        }

        /// <summary>
        /// Before counting each user folder, prunes its listing or template records when ContentId
        /// is not a number, is 0, or no longer resolves through GetListingByIdAsync. User-folder
        /// counts are written once per folder, with the "All" scope only and IsSystem false.
        /// </summary>
        public async Task SaveAllUserFolderCountsForListing(string customerId, bool isTemplate)
        {
            var saveTasks = new List<Task>();
            // grab each user's folders
            var userFolders = await GetAllUserManagedFoldersAsync(customerId, isTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView).ConfigureAwait(false);
            foreach (var userFolder in userFolders)
            {
                var folderContents = await GetAllFolderContentsAsync(customerId, userFolder.FolderId, isTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI).ConfigureAwait(false);
                foreach (var folderContent in folderContents)
                {
                    // For example, "123" parses to 123 and is looked up. "abc" fails to parse and
                    // "0" parses to 0; both are deleted without any lookup.
                    if (long.TryParse(folderContent.ContentId, out long contentRecordId))
                    {
                        if (contentRecordId == 0)
                        {
                            await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                        }
                        else
                        {
                            // A null result means the lookup found no listing for that id, so the
                            // membership record is dropped.
                            if (await GetListingByIdAsync(customerId, contentRecordId, isTemplate, null, null, null, true).ConfigureAwait(false) == null)
                            {
                                await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                    }
                }
                // get the count
                var count = await GetCountOfFolderContentsInFolderAsync(customerId, userFolder.FolderId, isTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI).ConfigureAwait(false);
                // The count is read from the store after this folder's deletions have finished, so
                // it covers only surviving records.
                var folderCount = new FolderCount
                {
                    CustomerId = customerId,
                    SiteCode = "All",
                    eBayUserId = "All",
                    FolderType = isTemplate ? $"{FolderTypeEnum.ListingTemplates}" : $"{FolderTypeEnum.Listings}",
                    FolderId = userFolder.FolderId,
                    IsSystem = false,
                    Count = count,
                    UpdatedAt = DateTime.UtcNow
                };

                saveTasks.Add(SaveFolderCount(customerId, folderCount));
            }

            // The per-folder saves are started inside the loop and awaited together here.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Sales folder contents may hold either an order id or a line item id. Each record is
        /// first resolved as an order and, failing that, as a line item. In the line item case the
        /// record is rewritten to hold the order id, and other records in the same folder that name
        /// one of that order's line items are deleted. Records that resolve as neither are deleted.
        /// </summary>
        public async Task SaveAllUserFolderCountsForSales(string customerId)
        {
            var saveTasks = new List<Task>();
            // grab each user's folders
            var userFolders = await GetAllUserManagedFoldersAsync(customerId, ViewTypeEnum.TransactionView).ConfigureAwait(false);
            foreach (var userFolder in userFolders)
            {
                var folderContents = await GetAllFolderContentsAsync(customerId, userFolder.FolderId, ContentTypeEnum.SL).ConfigureAwait(false);
                // Remembers records deleted during this folder's cleanup. The outer loop runs over
                // the list loaded before those deletions, so it must skip them here.
                var cleanedContents = new List<FolderContent>();
                foreach (var folderContent in folderContents)
                {
                    // Uses static object.Equals, which accepts null ids and otherwise defers to
                    // the id type's own equality.
                    if (cleanedContents.Any(c => Equals(c.id, folderContent.id)))
                    {
                        continue;
                    }
                    // If any transaction carries this value as its order id, the record already
                    // holds an order id and is left as it is.
                    var transactions = await GetAllTransactionsByOrderIdAsync(customerId, folderContent.ContentId).ConfigureAwait(false);
                    if (transactions == null || transactions.Count == 0)
                    {
                        // this folder content might have order line item id saved, let's look for it in the transactions
                        // Remember that folder takes the view id in it, so if the content is transactionid, but it is a single line item,
                        // we need to check it is really an order id, or is it a line item id.
                        var transaction = await GetTransactionByOrderLineItemIdAsync(customerId, folderContent.ContentId).ConfigureAwait(false);
                        if (transaction == null)
                        {
                            // delete this content lets not worry about it.
                            await DeleteFolderContent(customerId, folderContent).ConfigureAwait(false);
                        }
                        else
                        {
                            // we got an order id, save it to content and find all matching records.
                            var orderId = transaction.OrderId;
                            // For example, a record holding line item L1 of an order O whose line
                            // items are L1 and L2 is rewritten to O and saved. The lookups for L1
                            // and L2 in this folder then find no L1 record, because it now holds
                            // O, and delete an L2 record if one exists.
                            folderContent.ContentId = orderId;
                            await SaveFolderContent(customerId, folderContent).ConfigureAwait(false);
                            // Reloads every transaction of the resolved order so that each of its
                            // line item ids can be checked.
                            transactions = await GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
                            // also cleanup any other accidental line item ids in the folder contents (if present)
                            foreach (var tran in transactions)
                            {
                                // Searches only the current folder; line item records in other
                                // folders are not touched here.
                                var otherContentToClean = await GetFolderContentByIdAsync(customerId, userFolder.FolderId, ContentTypeEnum.SL, tran.OrderLineItemId).ConfigureAwait(false);
                                if (otherContentToClean != null)
                                {
                                    await DeleteFolderContent(customerId, otherContentToClean).ConfigureAwait(false);
                                    // Recorded so the outer loop skips this record when it reaches
                                    // it in the list loaded earlier.
                                    cleanedContents.Add(otherContentToClean);
                                }
                            }
                        }
                    }
                }

                // get the count
                var count = await GetCountOfFolderContentsInFolderAsync(customerId, userFolder.FolderId, ContentTypeEnum.SL).ConfigureAwait(false);
                // Counted after the rewrites and deletions, so an order appears once even if
                // several of its line items had been added to the folder.
                var folderCount = new FolderCount
                {
                    CustomerId = customerId,
                    SiteCode = "All",
                    eBayUserId = "All",
                    FolderType = $"{FolderTypeEnum.Sales}",
                    FolderId = userFolder.FolderId,
                    IsSystem = false,
                    Count = count,
                    UpdatedAt = DateTime.UtcNow
                };

                saveTasks.Add(SaveFolderCount(customerId, folderCount));
            }
            // Waits for every folder's count save before returning to SaveAllFolderCounts, which
            // then saves the sales timestamp.
            await Task.WhenAll(saveTasks).ConfigureAwait(false);
        }

        #endregion Save Folder Count methods

        #region Helper methods

        /// <summary>
        /// Builds an equality filter from the customer id and the template flag. Site and
        /// eBayUserId are added only when the caller passes non-blank values, so null arguments
        /// count across all sites and accounts. The folder-specific clause is then combined with
        /// the driver's &amp;= operator, which ANDs the two filters, and the Listing collection is
        /// counted.
        /// </summary>
        private async Task<long> ComputeListingCountForSystemFolder(string customerId, long folderId, bool isTemplate, string siteCode, string eBayUserId)
        {
            var inputs = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate },
            };

            if (!string.IsNullOrWhiteSpace(siteCode))
            {
                inputs.Add("Site", siteCode);
            }

            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                inputs.Add("eBayUserId", eBayUserId);
            }

            // CreateFilterDefinition turns the input dictionary into a Listing filter before the
            // folder clause is added.
            var whereClause = CreateFilterDefinition<Listing>(inputs);

            // The template flag chooses which where-clause builder interprets folderId, since the
            // two passes use different folder id sets.
            if (isTemplate == true)
            {
                whereClause &= await GetListingTemplatesWhereClauseForSystemFolderAsync(customerId, folderId).ConfigureAwait(false);
            }
            else
            {
                whereClause &= await GetListingsWhereClauseForSystemFolderAsync(customerId, folderId).ConfigureAwait(false);
            }

            // Run the count....
            return await Count<Listing>(MongoCollectionNames.Listing, whereClause).ConfigureAwait(false);
        }

        #endregion Helper methods

        #endregion Folder Count Methods
    }
}
