/*
 * Stores queue messages, sales report rows, settings and Shopify products in MongoDB collections,
 * each scoped by a customer id. Saving a queue message also works out whether the customer is
 * still in initial setup. It keeps the ids of the queued or in-progress setup messages in the
 * shared messageIds collection and the last result in previousSetupStatus, and broadcasts
 * IsInInitialSetupMessage through WeakReferenceMessenger whenever that result flips.
 * SaveAndSendMessage saves first and then, outside desktop runs, pushes queued messages through a
 * lazily built MessageService, one at a time under semaphoreSlim. Settings are looked up by
 * CustomerId plus a SettingName, often a composite string built from view and folder parameters,
 * and SaveSettingAsync reuses the id of any stored setting with the same name.
 */
#region Using Directives

using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using MongoDB.Driver;
using System.Collections;
using MongoDB.Bson;
using Microsoft.Extensions.Logging;
using static DordaNix.Library.UtilsType;
using DordaNix.Library.Api.Requests;

#endregion

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Builds a child copy of a message for re-running it. The copy's ParentMessageId points at
        /// the source, and RootMessageId keeps the first ancestor. RetryCount starts again at 0.
        /// The id is not set here, so SetStandardFields assigns a new one when the copy is saved
        /// with a blank id.
        /// </summary>
        public QueueMessage DuplicateQueueMessage(QueueMessage queueMessage)
        {
            // A message with no RootMessageId is itself the root. Example: root A → copy B gets
            // root A, parent A → copy C of B still gets root A, parent B.
            var rootMessageId = string.IsNullOrWhiteSpace(queueMessage.RootMessageId) ? queueMessage.id : queueMessage.RootMessageId;
            // Enum.Parse throws when MessageType is not a MessageTypeEnum name, so an unrecognised
            // type stops the duplication.
            var messageType = Enum.Parse<MessageTypeEnum>(queueMessage.MessageType);

            return new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, messageType)
            {
                ActivityLogId = queueMessage.ActivityLogId,
                ParentMessageId = queueMessage.id,
                RootMessageId = rootMessageId,
                IsTemplate = queueMessage.IsTemplate,
                ListingId = queueMessage.ListingId,
                PageNumber = queueMessage.PageNumber,
                eBayUserId = queueMessage.eBayUserId,
                Site = queueMessage.Site,
                eBayItemId = queueMessage.eBayItemId,
                eBayItemIds = queueMessage.eBayItemIds,
                OrderId = queueMessage.OrderId,
                StartDate = queueMessage.StartDate,
                EndDate = queueMessage.EndDate,
                StartDateFrom = queueMessage.StartDateFrom,
                StartDateTo = queueMessage.StartDateTo,
                EndDateFrom = queueMessage.EndDateFrom,
                EndDateTo = queueMessage.EndDateTo,
                RetryCount = 0,
                EndReasonCode = queueMessage.EndReasonCode,
                MapName = queueMessage.MapName,
                FileURL = queueMessage.FileURL,
                CategoryId = queueMessage.CategoryId,
                ImportEndedListingsAlso = queueMessage.ImportEndedListingsAlso,
                ConsignorId = queueMessage.ConsignorId,
                OnlyPaidConsignors = queueMessage.OnlyPaidConsignors,
                ProcessEndedListings = queueMessage.ProcessEndedListings,
                BulkEditFields = queueMessage.BulkEditFields,
                CheckForValidSubscription = queueMessage.CheckForValidSubscription,
                ListOfItemsToImport = queueMessage.ListOfItemsToImport,
                ModifiedDateFrom = queueMessage.ModifiedDateFrom,
                ModifiedDateTo = queueMessage.ModifiedDateTo,
                RuleId = queueMessage.RuleId,
                OrderLineItemId = queueMessage.OrderLineItemId,
                MemberMessageId = queueMessage.MemberMessageId,
                ReplyToMemberMessage = queueMessage.ReplyToMemberMessage,
                CommentType = queueMessage.CommentType,
                CommentText = queueMessage.CommentText,
                UnconditionalRefresh = queueMessage.UnconditionalRefresh,
                CustomerIds = queueMessage.CustomerIds,
                Subject = queueMessage.Subject,
                MessageBody = queueMessage.MessageBody,
                IsHtml = queueMessage.IsHtml,
                IsSavedInDb = queueMessage.IsSavedInDb,
                IsNewAccount = queueMessage.IsNewAccount,
                IsInInitialSetup = queueMessage.IsInInitialSetup,
                IsUserInitiated = queueMessage.IsUserInitiated
            };
        }

        /// <summary>
        /// Saves the message and keeps the customer's initial-setup flag current across calls. The
        /// flag is true while any tracked message, this one included, is Queued or InProgress and
        /// marked IsInInitialSetup or IsNewAccount. The tracked ids live in the shared messageIds
        /// field.
        /// </summary>
        public async Task<bool> SaveMessage(QueueMessage model)
        {
            bool hasStatusChanged = false;
            // When the ids are already loaded, the status before this save is just whether any
            // setup message is still tracked.
            bool statusBeforeSave = messageIds.Count > 0;
            bool statusOfCurrentModel = false;

            // The current message counts toward setup only while it is still pending; a Completed
            // status takes it out of the set.
            if (model.Status == $"{ProcessingStatusEnum.Queued}" || model.Status == $"{ProcessingStatusEnum.InProgress}")
            {
                if (model.IsInInitialSetup || model.IsNewAccount)
                {
                    statusOfCurrentModel = true;
                }
            }

            // Runs before any use of model.id, so a new message has an id before it is added to or
            // removed from messageIds.
            await SetStandardFields(model).ConfigureAwait(false);

            // On the first save, previousSetupStatus is still null, so the tracked set and prior
            // status are loaded from the database through IsInInitialSetup. These replace the
            // in-memory values computed above.
            if (previousSetupStatus == null)
            {
                var setupResult = await IsInInitialSetup(model.CustomerId).ConfigureAwait(false);
                statusBeforeSave = setupResult.Item1;
                messageIds = setupResult.Item2;
            }

            // Example: messageIds = {A}, and A is now saved as completed. The count is 1 and
            // contains A, so the result is false, while the before status was true. Status changes
            // to false. If B were also tracked, the default arm keeps it true.
            var statusAfterSave = messageIds.Count switch
            {
                0 => statusOfCurrentModel,
                1 when messageIds.Contains(model.id) => statusOfCurrentModel,
                _ => statusOfCurrentModel || statusBeforeSave
            };

            if (statusBeforeSave != statusAfterSave)
            {
                hasStatusChanged = true;
            }

            // The set is updated after the comparison, so statusBeforeSave still reflects the
            // messages as they were before this save.
            if (statusOfCurrentModel)
            {
                messageIds.Add(model.id);
            }
            else
            {
                messageIds.Remove(model.id);
            }

            previousSetupStatus = statusAfterSave;

            // Listeners are told only when the flag actually flips, not on every save.
            if (hasStatusChanged)
            {
                WeakReferenceMessenger.Default.Send(new IsInInitialSetupMessage(statusAfterSave));
            }

            // The returned bool comes straight from SaveAsync; the setup bookkeeping above does
            // not affect it.
            return await SaveAsync(MongoCollectionNames.QueueMessage, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes every message for the customer with IsUserInitiated false. Deletions run in
        /// concurrent batches of up to 500, and each batch is awaited before the next starts.
        /// </summary>
        public async Task DeleteAllSystemCreatedQueueMessages(string customerId)
        {
            var filterDef = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsUserInitiated", false }
            });

            // Sorted by id ascending, so older messages are deleted first.
            var sortDef = CreateSortDefinition<QueueMessage>(new List<SortField> { new SortField { FieldName = "id", IsAscending = true } });
            var tasks = new List<Task>();
            var queueMessages = await SearchAsync(MongoCollectionNames.QueueMessage, filterDef, sortDef).ConfigureAwait(false);
            foreach (var queueMessage in queueMessages)
            {
                tasks.Add(DeleteMessage(queueMessage));
                if (tasks.Count >= 500)
                {
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    tasks.Clear();
                }
            }

            // Awaits the remaining partial batch. When the count was an exact multiple of 500, the
            // list is empty and this completes at once.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// SetStandardFields gives a blank id a fresh value from GetNextId before the delete by id
        /// runs.
        /// </summary>
        public async Task<bool> DeleteMessage(QueueMessage model)
        {
            await SetStandardFields(model).ConfigureAwait(false);
            return await DeleteAsync<QueueMessage>(MongoCollectionNames.QueueMessage, model.id).ConfigureAwait(false);
        }

        public async Task<bool> SaveAndSendMessage(QueueMessage model)
        {
            var okToSend = false;
            // Only non-desktop runs send to the queue. A desktop run has no queue, so its messages
            // are always saved.
            if (!IsDesktop) { okToSend = true; } else { model.IsSavedInDb = true; }

            // A failed save is swallowed. IsSavedInDb is reset to false, and
            // QueueMessageSavedMessage is sent only after a successful save.
            if (model.IsSavedInDb)
            {
                try
                {
                    await SaveMessage(model).ConfigureAwait(false);
                    WeakReferenceMessenger.Default.Send(new QueueMessageSavedMessage());
                }
                catch (Exception)
                {
                    model.IsSavedInDb = false;
                }
            }

            if (okToSend)
            {
                // Only Queued messages go to the queue. Messages saved in any other status are
                // stored but not sent.
                if (model.Status == $"{ProcessingStatusEnum.Queued}")
                {
                    // The semaphore serialises sends and the lazy creation of messageService, so
                    // concurrent callers never build two services.
                    await semaphoreSlim.WaitAsync().ConfigureAwait(false);
                    try
                    {
                        // The service is built with the CustomerId of the first model to reach
                        // this point and is reused for every later send.
                        if (messageService == null) { messageService = new MessageService(model.CustomerId); }
                        var res = await messageService.SendMessage(model).ConfigureAwait(false);
                        // A false result from SendMessage is recorded on the message and saved
                        // again, whatever IsSavedInDb was.
                        if (!res)
                        {
                            model.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
                            model.Errors.Add("Could not send message to Azure Queue. Please try again after some time.");
                            await SaveMessage(model).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Send exceptions are logged and not rethrown. The message is marked as
                        // completed with errors, and callers still get true.
                        _logger?.LogError("SaveAndSendMessage Exception: {message}", ex.Message);
                        _logger?.LogError("SaveAndSendMessage StackTrace: {stackTrace}", ex.StackTrace);
                        JsonSerializerOptions options = new()
                        {
                            WriteIndented = true
                        };
                        // The whole model is written to the log as indented JSON, so the failed
                        // message can be rebuilt from the log.
                        _logger?.LogError("SaveAndSendMessage queue message being saved: {data}", JsonSerializer.Serialize(model, options));
                        model.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
                        model.Errors.Add("Could not send message to Azure Queue. Please try again after some time.");
                        try
                        {
                            await SaveMessage(model).ConfigureAwait(false);
                        }
                        catch (Exception saveEx)
                        {
                            _logger?.LogError("SaveAndSendMessage save after send failure Exception: {message}", saveEx.Message);
                        }
                    }
                    finally
                    {
                        semaphoreSlim.Release();
                    }
                }
            }

            // The result does not reflect save or send failures; those show up in model.Status,
            // model.Errors and IsSavedInDb.
            return true;
        }

        /// <summary>
        /// Fills a blank or whitespace id from GetNextId, turned into a string; an id that is
        /// already set is left alone.
        /// </summary>
        private static async Task SetStandardFields(QueueMessage model)
        {
            if (string.IsNullOrWhiteSpace(model.id))
            {
                model.id = (await GetNextId().ConfigureAwait(false)).ToString();
            }
        }
        #region Sales Report
        /// <summary>
        /// Returns the customer's sales rows with SaleDate between startDate and endDate, both ends
        /// inclusive. Seller, consignor and paid filters are added only when given.
        /// </summary>
        public Task<List<SalesReportLineItem>> GetSalesReportForCustomer(string customerId, DateTime startDate, DateTime endDate, string eBayUserId, bool onlyForConsignor, long? consignorId, bool? onlyPaidConsignors)
        {
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            };

            if (!string.IsNullOrWhiteSpace(eBayUserId)) { filter.Add("SellerUserId", eBayUserId); }
            // A specific consignor id already implies a non-null ConsignorId, so the
            // onlyForConsignor check is switched off. Example: consignorId 7 with onlyForConsignor
            // true gives ConsignorId == 7 and no Ne filter.
            if ((consignorId ?? 0) > 0) { onlyForConsignor = false; filter.Add("ConsignorId", consignorId); }
            var filterDef = CreateFilterDefinition<SalesReportLineItem>(filter);
            filterDef &= Builders<SalesReportLineItem>.Filter.Gte("SaleDate", startDate);
            filterDef &= Builders<SalesReportLineItem>.Filter.Lte("SaleDate", endDate);
            // Only rows that have a consignor.
            if (onlyForConsignor) { filterDef &= Builders<SalesReportLineItem>.Filter.Ne("ConsignorId", BsonNull.Value); }
            // A null onlyPaidConsignors means paid and unpaid rows are both returned.
            if (onlyPaidConsignors != null) { filterDef &= Builders<SalesReportLineItem>.Filter.Eq("IsConsignorPaid", onlyPaidConsignors.Value); }
            return SearchAsync<SalesReportLineItem>(MongoCollectionNames.SalesReport, filterDef);
        }

        /// <summary>
        /// Matches rows for one order line item by exact equality on every field in the dictionary.
        /// A consignorId of null or 0 and a null onlyPaidConsignors add no condition.
        /// </summary>
        public Task<List<SalesReportLineItem>> GetSalesReportForCustomer(string customerId, string orderLineItemId, string eBayUserId, long? consignorId, bool? onlyPaidConsignors)
        {
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "OrderLineItemId", orderLineItemId },
            };

            if (!string.IsNullOrWhiteSpace(eBayUserId)) { filter.Add("SellerUserId", eBayUserId); }
            if ((consignorId ?? 0) > 0) { filter.Add("ConsignorId", consignorId); }
            if (onlyPaidConsignors != null) { filter.Add("IsConsignorPaid", onlyPaidConsignors); }
            return SearchAsync<SalesReportLineItem>(MongoCollectionNames.SalesReport, filter);
        }

        /// <summary>
        /// Replaces the stored rows for each order line item key with the supplied rows. All
        /// matching old rows are deleted before any new row is written, so a row inserted by this
        /// call is never removed by it. A key with an empty list just clears its rows.
        /// </summary>
        public async Task<bool> SaveSalesReport(string customerId, Dictionary<string, List<SalesReportLineItem>> salesReportLineItems, string eBayUserId, long? consignorId, bool? onlyPaidConsignors)
        {
            var tasks = new List<Task>();
            foreach (var orderLineItemId in salesReportLineItems.Keys)
            {
                // Lookups run one key at a time; only the deletes run concurrently.
                var existingRecords = await GetSalesReportForCustomer(customerId, orderLineItemId, eBayUserId, consignorId, onlyPaidConsignors).ConfigureAwait(false);
                foreach (var existingRecord in existingRecords)
                {
                    tasks.Add(DeleteAsync<SalesReportLineItem>(MongoCollectionNames.SalesReport, existingRecord.id));
                }
            }

            // A failing delete makes WhenAll throw, and the new rows are then not written.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            tasks.Clear();
            foreach (var orderLineItemId in salesReportLineItems.Keys)
            {
                foreach (var model in salesReportLineItems[orderLineItemId])
                {
                    // Every row is stamped with the customer id before saving, whatever it carried
                    // before.
                    model.CustomerId = customerId;
                    tasks.Add(SaveAsync(MongoCollectionNames.SalesReport, model));
                }
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            return true;
        }

        #endregion Sales Report

        #region Settings

        /// <summary>
        /// Returns every setting stored for the customer, with no filter on name.
        /// </summary>
        public Task<List<Setting>> GetAllSettingsAsync(string customerId)
        {
            return GetAllAsync<Setting>(MongoCollectionNames.Setting, customerId);
        }

        /// <summary>
        /// Uses the enum member's name as the stored SettingName.
        /// </summary>
        public Task<Setting?> GetSettingByNameAsync(string customerId, SettingNameEnum settingName)
        {
            return GetSettingByNameAsync(customerId, $"{settingName}");
        }

        /// <summary>
        /// Returns the first setting with this exact name for the customer, or null when none
        /// exists. A blank customerId throws instead of querying across customers.
        /// </summary>
        public async Task<Setting?> GetSettingByNameAsync(string customerId, string settingName)
        {
            if (string.IsNullOrWhiteSpace(customerId)) { throw new ArgumentNullException(nameof(customerId)); }
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "SettingName", settingName }
            };

            var settings = await SearchAsync<Setting>(MongoCollectionNames.Setting, filter).ConfigureAwait(false);
            var setting = settings.FirstOrDefault();
            return setting;
        }

        /// <summary>
        /// Returns null when no SelectedSites setting exists. Otherwise it splits the
        /// comma-separated value and drops empty entries: "US,,UK" gives ["US", "UK"], and an empty
        /// value gives an empty array.
        /// </summary>
        public async Task<string[]?> GetAlleBaySitesConfiguredAsArrayAsync(string customerId)
        {
            var setting = await GetSettingByNameAsync(customerId, SettingNameEnum.SelectedSites).ConfigureAwait(false);
            return setting?.SettingValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Adds a site to SelectedSites, stored sorted. Example: "UK,US" plus "DE" saves
        /// "DE,UK,US". It does nothing, including sending no message, when the site is already
        /// present. The exact-match check is case-sensitive.
        /// </summary>
        public async Task AddSiteIfMissing(string customerId, string site)
        {
            var existing = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? [];
            if (!existing.Contains(site))
            {
                var newList = new List<string>(existing);
                newList.Add(site);
                newList.Sort();
                var newSetting = string.Join(',', newList);
                var setting = new Setting
                {
                    SettingName = SettingNameEnum.SelectedSites.ToString(),
                    SettingValue = newSetting
                };

                // The message is sent only after the save has been awaited, so listeners that
                // re-read the setting see the new list.
                await SaveSettingAsync(customerId, setting).ConfigureAwait(false);
                var listOfSitesChangedMessage = new ListOfSitesChangedMessage()
                {
                    SiteAdded = site
                };
                WeakReferenceMessenger.Default.Send(listOfSitesChangedMessage);
            }
        }

        /// <summary>
        /// Removes a site from SelectedSites and notifies listeners with SiteDeleted. Removing the
        /// last site stores an empty value, which later reads return as an empty array rather than
        /// null.
        /// </summary>
        public async Task DeleteSiteIfConfigured(string customerId, string site)
        {
            var existing = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? [];
            if (existing.Contains(site))
            {
                var newList = new List<string>(existing);
                // List.Remove drops only the first matching entry.
                newList.Remove(site);
                newList.Sort();
                var newSetting = string.Join(',', newList);
                var setting = new Setting
                {
                    SettingName = SettingNameEnum.SelectedSites.ToString(),
                    SettingValue = newSetting
                };

                await SaveSettingAsync(customerId, setting).ConfigureAwait(false);
                var listOfSitesChangedMessage = new ListOfSitesChangedMessage()
                {
                    SiteDeleted = site
                };
                WeakReferenceMessenger.Default.Send(listOfSitesChangedMessage);
            }
        }

        /// <summary>
        /// Looks up a per-view sort column whose setting name joins customer, template flag,
        /// folder, system flag and view. Example: "ListingsViewSortColumns_42_True_5_False_Main".
        /// Bools appear as True or False. It falls back to "ListingId:desc" when nothing is stored.
        /// </summary>
        public async Task<string> GetSortColumnForListingViewOrDefaultAsync(string customerId, long folderId, bool isSystemFolder, bool isTemplate, string viewName)
        {
            var settingName = $"{SettingNameEnum.ListingsViewSortColumns}_{customerId}_{isTemplate}_{folderId}_{isSystemFolder}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            var sortColumn = (record != null) ? record.SettingValue : "ListingId:desc";
            // Strips every "c." occurrence, so a stored "c.Title:asc" comes back as "Title:asc".
            sortColumn = sortColumn.Replace("c.", "");
            return sortColumn;
        }

        /// <summary>
        /// Upserts the value under the same composite name the getter builds. The two name formats
        /// must stay identical, or saved sorts are never read back.
        /// </summary>
        public async Task<bool> SaveSortColumnForListingViewOrDefaultAsync(string customerId, long folderId, bool isSystemFolder, bool isTemplate, string viewName, string sortColumn)
        {
            var settingName = $"{SettingNameEnum.ListingsViewSortColumns}_{customerId}_{isTemplate}_{folderId}_{isSystemFolder}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            if (record != null)
            {
                record.SettingValue = sortColumn;
            }
            else
            {
                record = new Setting
                {
                    SettingName = settingName,
                    SettingValue = sortColumn
                };
            }

            return await SaveSettingAsync(customerId, record).ConfigureAwait(false);
        }

        /// <summary>
        /// The name here has only the customer and view parts, with no folder or flags, so all
        /// template views with the same viewName share one sort.
        /// </summary>
        public async Task<string> GetSortColumnForListingTemplateViewOrDefaultAsync(string customerId, string viewName)
        {
            var settingName = $"{SettingNameEnum.ListingTemplatesViewSortColumns}_{customerId}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            var sortColumn = (record != null) ? record.SettingValue : "ListingId:desc";
            sortColumn = sortColumn.Replace("c.", "");
            return sortColumn;
        }

        /// <summary>
        /// The transaction name omits the template flag, unlike the listing key: customer, folder,
        /// system flag, view.
        /// </summary>
        public async Task<bool> SaveSortColumnForTransactionViewOrDefaultAsync(string customerId, long folderId, bool isSystemFolder, string viewName, string sortColumn)
        {
            var settingName = $"{SettingNameEnum.TransactionsViewSortColumns}_{customerId}_{folderId}_{isSystemFolder}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            if (record != null)
            {
                record.SettingValue = sortColumn;
            }
            else
            {
                record = new Setting
                {
                    SettingName = settingName,
                    SettingValue = sortColumn
                };
            }

            return await SaveSettingAsync(customerId, record).ConfigureAwait(false);
        }


        /// <summary>
        /// Reads the MaxAppVersion setting value, or returns null when the customer has none
        /// stored.
        /// </summary>
        public async Task<string?> GetWLVersionAsync(string customerId)
        {
            var settingName = $"{SettingNameEnum.MaxAppVersion}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            string? maxAppVersion = null;
            if (record != null)
            {
                maxAppVersion = record.SettingValue;
            }

            return maxAppVersion;
        }

        /// <summary>
        /// Creates or overwrites the customer's MaxAppVersion setting with the given string.
        /// </summary>
        public async Task<bool> SaveWLVersionAsync(string customerId, string version)
        {
            var settingName = $"{SettingNameEnum.MaxAppVersion}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            if (record != null)
            {
                record.SettingValue = version;
            }
            else
            {
                record = new Setting
                {
                    SettingName = settingName,
                    SettingValue = version
                };
            }

            return await SaveSettingAsync(customerId, record).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same name format as SaveSortColumnForTransactionViewOrDefaultAsync, and falls
        /// back to "CreatedDate:DESC".
        /// </summary>
        public async Task<string> GetSortColumnForTransactionViewOrDefaultAsync(string customerId, long folderId, bool isSystemFolder, string viewName)
        {
            var settingName = $"{SettingNameEnum.TransactionsViewSortColumns}_{customerId}_{folderId}_{isSystemFolder}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            var sortColumn = (record != null) ? record.SettingValue : "CreatedDate:DESC";
            sortColumn = sortColumn.Replace("c.", "");
            return sortColumn;
        }

        /// <summary>
        /// Only a stored value has its "c." prefix stripped; the default is returned as "c.Title",
        /// with the prefix.
        /// </summary>
        public async Task<string> GetSortColumnForShopifyProductsViewOrDefaultAsync(string customerId, string viewName)
        {
            var settingName = $"{SettingNameEnum.ShopifyProductsViewSortColumns}_{customerId}_{viewName}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            var sortColumn = (record != null) ? record.SettingValue.Replace("c.", "") : "c.Title";
            return sortColumn;
        }

        /// <summary>
        /// Stores the expanded folder ids for one view type and folder kind as a single CSV
        /// setting, replacing any earlier list.
        /// </summary>
        public async Task<bool> SaveFolderExpansionStateForViewAsync(string customerId, List<long> folderIds, bool isSystemFolder, ViewTypeEnum viewType)
        {
            var settingName = $"{SettingNameEnum.ExpandedFolders}_{customerId}_{viewType}_{isSystemFolder}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            if (record != null)
            {
                record.SettingValue = UtilsType.CollectionToCSV(folderIds, false, true);
            }
            else
            {
                record = new Setting
                {
                    SettingName = settingName,
                    SettingValue = UtilsType.CollectionToCSV(folderIds, false, true)
                };
            }

            return await SaveSettingAsync(customerId, record).ConfigureAwait(false);
        }

        /// <summary>
        /// Parses the stored list and silently skips entries that are not valid longs. Example:
        /// "3,x,7" gives [3, 7]. With no setting, it returns an empty list.
        /// </summary>
        public async Task<List<long>> GetFolderExpansionStateForViewAsync(string customerId, bool isSystemFolder, ViewTypeEnum viewType)
        {
            var settingName = $"{SettingNameEnum.ExpandedFolders}_{customerId}_{viewType}_{isSystemFolder}";
            var record = await GetSettingByNameAsync(customerId, settingName).ConfigureAwait(false);
            var folders = new List<long>();
            if (record != null)
            {
                var stringValues = record.SettingValue.Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var strFolderId in stringValues)
                {
                    if (long.TryParse(strFolderId, out var folderId))
                    {
                        folders.Add(folderId);
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// The customer id and SettingId are stamped first. When a setting with this name already
        /// exists, its id is copied onto the model, so the save targets that stored record instead
        /// of the model's own id.
        /// </summary>
        public async Task<bool> SaveSettingAsync(string customerId, Setting model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            var dbModel = await GetSettingByNameAsync(customerId, model.SettingName).ConfigureAwait(false);
            if (dbModel != null) { model.id = dbModel.id; }
            return await SaveAsync(MongoCollectionNames.Setting, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes by model.id; SetStandardFields does not touch id, so the caller must pass a
        /// setting that carries its stored id.
        /// </summary>
        public async Task<bool> DeleteSettingAsync(string customerId, Setting model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            return await DeleteAsync<Setting>(MongoCollectionNames.Setting, model.id).ConfigureAwait(false);
        }


        /// <summary>
        /// Overwrites CustomerId with the given value and assigns a SettingId from GetNextId only
        /// when it is still 0.
        /// </summary>
        private async Task SetStandardFields(string customerId, Setting model)
        {
            model.CustomerId = customerId;

            if (model.SettingId == 0)
            {
                model.SettingId = await GetNextId().ConfigureAwait(false);
            }
        }

        #endregion Settings

        #region Shopify

        public Task<List<ShopifyProduct>> GetAllShopifyProducts(string customerId, ShowShopifyProductsRequest request)
        {
            return GetAllAsync<ShopifyProduct>(MongoCollectionNames.ShopifyProduct, customerId);            
        }

        /// <summary>
        /// Requires both the customer and the id to match, so another customer's product id returns
        /// null.
        /// </summary>
        public async Task<ShopifyProduct?> GetShopifyProductById(string customerId, string shopifyProductId)
        {
            var filter = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "id", shopifyProductId }
            };

            var shopifyProducts = await SearchAsync<ShopifyProduct>(MongoCollectionNames.ShopifyProduct, filter).ConfigureAwait(false);
            var shopifyProduct = shopifyProducts.FirstOrDefault();
            return shopifyProduct;
        }


        public Task<bool> SaveShopifyProduct(string customerId, ShopifyProduct model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.ShopifyProduct, model);
        }

        #endregion

    }
}
