/*
 * Reads and writes customer-scoped documents in the CustomerData Cosmos DB collection: PayPal
 * subscription status, preferences, promoted listings, promotions, quantity-sold records and queue
 * messages. Every document kind has a private SetStandardFields overload that stamps at least its
 * Type before the base SaveAsync or DeleteAsync runs. Preferences, promotions and promoted
 * listings also get an id built from their own fields, so one logical item always maps to one id.
 * Queries are SQL strings scoped by MakePartitionKey, with caller text passed through
 * EscapeSqlValue, and run through ExecuteSQLAsync or ExecuteCountSQLAsync. Queue messages move
 * from Queued to InProgress to a completed status through the status methods, and
 * SaveAndSendMessage sends them under a shared semaphore with a lazily created MessageService.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        #region PayPal

        /// <summary>
        /// Does nothing when no subscription matches subscr_id. Any non-blank status is stored
        /// together with the current UTC time in DateCancelled, whatever that status says. A null
        /// or blank status clears both fields.
        /// </summary>
        public async Task UpdatePayPalSubscriptionStatus(string subscr_id, string updatedStatus)
        {
            PaypalSubscription paypalSubscription = await this.GetPaypalSubscriptionBySubscrIdAsync(subscr_id).ConfigureAwait(false);
            if (paypalSubscription == null)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(updatedStatus))
            {
                paypalSubscription.Status = updatedStatus;
                paypalSubscription.DateCancelled = DateTime.UtcNow;
            }
            else
            {
                paypalSubscription.Status = null;
                paypalSubscription.DateCancelled = null;
            }
            // The subscription is saved under the CustomerId it already carries, since this method
            // is given no customer id.
            await SavePaypalSubscription(paypalSubscription.CustomerId, paypalSubscription).ConfigureAwait(false);
        }

        #endregion

        #region Preferences

        /// <summary>
        /// A cache hit returns at once. On a miss, every document in the customer's Preferences
        /// partition is loaded, strays are deleted, and the survivor is cached. The result is never
        /// null on a miss: when nothing usable is found, a new default Preferences is returned and
        /// cached but not saved.
        /// </summary>
        public async Task<Preferences> GetPreferencesAsync(string customerId)
        {
            if (this.CachingService != null)
            {
                string? preferencesAsJSON = await this.CachingService.GetStringAsync(customerId, preferencesCacheKey).ConfigureAwait(false);
                if (preferencesAsJSON != null)
                {
                    return JsonSerializer.Deserialize<Preferences>(preferencesAsJSON);
                }
            }

            // There can be multiple objects that are marked as the Preference Object for this customer.
            // So find all of these, keep the one with the document type as the Id and use it.
            // Delete the rest.
            string SQL = $"SELECT * FROM c WHERE c.{nameof(Preferences.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.Preferences)}'";
            // The partition can hold several documents, because older copies may have been saved
            // under other ids.
            List<Preferences> preferences = await this.ExecuteSQLAsync<Preferences>(SQL, CollectionIds.CustomerData).ConfigureAwait(false);
            Preferences model;
            if (preferences != null && preferences.Count > 0)
            {
                Preferences latest = null;
                // The current one is the one with the document type as the Id.
                for (int i = 0; i < preferences.Count; i++)
                {
                    // The canonical document is the one whose id equals its Type, which is the
                    // shape SetStandardFields writes. For example, id "Preferences" with Type
                    // "Preferences" is kept, while id "abc" is deleted. If several match, the last
                    // one in the list wins.
                    if (preferences[i].id == preferences[i].Type)
                    {
                        latest = preferences[i];
                    }
                    else
                    {
                        // DeletePreferencesAsync keeps the document's own id, so this removes the
                        // stray copy and not the canonical one. Each call also evicts the cache
                        // entry, which is rewritten below.
                        await DeletePreferencesAsync(customerId, preferences[i]).ConfigureAwait(false);
                    }
                }
                // When every document found was a stray, defaults are used and nothing new is
                // written to the database.
                model = latest ?? new Preferences();
            }
            else
            {
                model = new Preferences();
            }
            // Save it to cache.
            if (this.CachingService != null)
            {
                // The cache is written after all deletions, so their evictions cannot remove this
                // fresh entry.
                await this.CachingService.SetStringAsync(customerId, preferencesCacheKey, JsonSerializer.Serialize(model)).ConfigureAwait(false);
            }
            return model;
        }

        /// <summary>
        /// The cache is evicted first so the next read reloads from the database. SetStandardFields
        /// forces the id to "Preferences", so every save targets the single canonical document.
        /// </summary>
        public Task<bool> SavePreferencesAsync(string customerId, Preferences model)
        {
            this.CachingService?.Remove(customerId, preferencesCacheKey);
            SetStandardFields(customerId, model);
            return this.SaveAsync(model);
        }

        /// <summary>
        /// SetStandardFields would overwrite the id with the canonical value, so the original id is
        /// captured and put back. Only a null or empty id falls back to the canonical one. For
        /// example, a stray with id "x1" is deleted as "x1", while a model with no id deletes
        /// "Preferences".
        /// </summary>
        public Task<bool> DeletePreferencesAsync(string customerId, Preferences model)
        {
            this.CachingService?.Remove(customerId, preferencesCacheKey);
            string? originalId = model.id;
            SetStandardFields(customerId, model);
            model.id = string.IsNullOrEmpty(originalId) ? model.id : originalId;
            return this.DeleteAsync(model);
        }

        private static void SetStandardFields(string customerId, Preferences model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Preferences.ToString();
            // There can be multiple objects that are marked as the Preference Object for this customer.
            // This is the way we use to filter out and get the actual one.
            model.id = model.Type ?? "";
        }

        #endregion

        #region Promoted Listings

        /// <summary>
        /// A null or blank query from GetSQL means active filtering was requested but no active
        /// promotion exists. In that case no query runs and an empty list is returned.
        /// </summary>
        public async Task<List<PromotedListing>> GetAllPromotedListingsAsync(string customerId, string eBayUserId, bool fetchOnlyForActivePromotions)
        {
            List<PromotedListing> promotedListings;
            string SQL = await GetSQL(customerId, eBayUserId, fetchOnlyForActivePromotions);
            // If no active promotions are there, and fetchOnlyForActivePromotions is true, return empty list.
            if (!string.IsNullOrWhiteSpace(SQL))
            {
                promotedListings = await this.ExecuteSQLAsync<PromotedListing>(SQL, CollectionIds.CustomerData);
            }
            else
            {
                promotedListings = new List<PromotedListing>();
            }
            return promotedListings;
        }

        /// <summary>
        /// Scopes the query to the customer's PromotedListing partition and, when given, to one
        /// eBay user. With active filtering, it narrows to the sale ids of the customer's active
        /// promotions. Those promotions are fetched for every eBay user of the customer, not only
        /// the one passed in.
        /// </summary>
        private async Task<string> GetSQL(string customerId, string eBayUserId, bool fetchOnlyForActivePromotions)
        {
            string SQL = $"SELECT * FROM c WHERE c.{nameof(Promotion.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.PromotedListing)}'";
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                SQL += $" AND c.{nameof(TypedObject.eBayUserId)} = '{EscapeSqlValue(eBayUserId)}'";
            }
            if (fetchOnlyForActivePromotions)
            {
                // Fetch all active promotions for the customer.
                List<Promotion> promotions = await this.GetAllPromotionsAsync(customerId, true, true);
                // Builds a comma-separated list such as "101,202". The separator check on the
                // accumulated text keeps the first id free of a leading comma. Ids are written
                // unquoted, matching the numeric PromotionalSaleId used in GetPromotionByIdAsync.
                string allSaleIds = string.Empty;
                foreach (Promotion promotion in promotions)
                {
                    if (!string.IsNullOrWhiteSpace(allSaleIds))
                    {
                        allSaleIds += ",";
                    }
                    allSaleIds += $"{promotion.PromotionalSaleId}";
                }
                if (!string.IsNullOrWhiteSpace(allSaleIds))
                {
                    // With sales 101 and 202, this appends " AND c.PromotionalSaleId IN
                    // (101,202)".
                    SQL += $" AND c.{nameof(Promotion.PromotionalSaleId)} IN ({allSaleIds})";
                }
                else
                {
                    // Null tells the caller that no listing can match, so an empty IN list is
                    // never sent.
                    SQL = null;
                }
            }
            return SQL;
        }

        /// <summary>
        /// The id is derived from eBayUserId, PromotionalSaleId and eBayItemId, so those must be
        /// set before saving. Otherwise the document lands under a different id.
        /// </summary>
        public Task<bool> SavePromotedListingAsync(string customerId, PromotedListing model)
        {
            SetStandardFields(customerId, model);
            return this.SaveAsync<PromotedListing>(model);
        }

        /// <summary>
        /// Delete uses the same derived id, so the model only needs those three fields to address
        /// the stored document.
        /// </summary>
        public Task<bool> DeletePromotedListingAsync(string customerId, PromotedListing model)
        {
            SetStandardFields(customerId, model);
            return this.DeleteAsync<PromotedListing>(model);
        }

        private static void SetStandardFields(string customerId, PromotedListing model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.PromotedListing.ToString();
            // With user "seller1", sale 55 and item 99, the id is "PromotedListing_seller1_55_99".
            // Interpolation turns a null part into empty text, giving for example
            // "PromotedListing__55_99".
            model.id = $"{model.Type}_{model.eBayUserId}_{model.PromotionalSaleId}_{model.eBayItemId}";
        }

        #endregion

        #region Promotions

        /// <summary>
        /// With fetchOnlySaleId, only PromotionalSaleId is projected, so the returned Promotion
        /// objects have every other field at its default. The active filter is the literal status
        /// text 'Active'.
        /// </summary>
        public async Task<List<Promotion>> GetAllPromotionsAsync(string customerId, bool fetchOnlyActivePromotions, bool fetchOnlySaleId)
        {
            string fieldNameToFetch = fetchOnlySaleId ? $"c.{nameof(Promotion.PromotionalSaleId)}" : " *";
            string SQL = $"SELECT {fieldNameToFetch} FROM c WHERE c.{nameof(Promotion.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.Promotion)}'";
            if (fetchOnlyActivePromotions)
            {
                SQL += $" AND c.{nameof(Promotion.Status)} = 'Active'";
            }
            return await this.ExecuteSQLAsync<Promotion>(SQL, CollectionIds.CustomerData);
        }

        /// <summary>
        /// Same partition and status filter as GetAllPromotionsAsync, narrowed to one eBay user and
        /// always returning full documents.
        /// </summary>
        public async Task<List<Promotion>> GetAllPromotionsForUserIdAsync(string customerId, string eBayUserId, bool fetchOnlyActivePromotions)
        {
            string SQL = $"SELECT * FROM c WHERE c.{nameof(Promotion.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.Promotion)}' AND c.{nameof(Promotion.eBayUserId)} = '{EscapeSqlValue(eBayUserId)}'";
            if (fetchOnlyActivePromotions)
            {
                SQL += $" AND c.{nameof(Promotion.Status)} = 'Active'";
            }
            return await this.ExecuteSQLAsync<Promotion>(SQL, CollectionIds.CustomerData);
        }
        
        /// <summary>
        /// Returns the first match, or null when the query returns null or no rows.
        /// </summary>
        public async Task<Promotion> GetPromotionByIdAsync(string customerId, string eBayUserId, long promotionalSaleId)
        {
            string SQL = $"SELECT * FROM c WHERE c.{nameof(Promotion.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.Promotion)}' AND c.{nameof(Promotion.eBayUserId)} = '{EscapeSqlValue(eBayUserId)}' AND c.{nameof(Promotion.PromotionalSaleId)} = {promotionalSaleId}";
            List<Promotion> promotions = await this.ExecuteSQLAsync<Promotion>(SQL, CollectionIds.CustomerData);
            if (promotions != null && promotions.Count > 0)
            {
                return promotions[0];
            }
            return null;
        }

        public Task<bool> SavePromotionAsync(string customerId, Promotion model)
        {
            SetStandardFields(customerId, model);
            return this.SaveAsync<Promotion>(model);
        }

        public Task<bool> DeletePromotionAsync(string customerId, Promotion model)
        {
            SetStandardFields(customerId, model);
            return this.DeleteAsync<Promotion>(model);
        }

        private static void SetStandardFields(string customerId, Promotion model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Promotion.ToString();
            // With user "seller1" and sale 55, the id is "Promotion_seller1_55".
            model.id = $"{model.Type}_{model.eBayUserId}_{model.PromotionalSaleId}";
        }

        #endregion

        #region Quantity Sold For Listing

        /// <summary>
        /// Has no partition filter, so it scans quantity-sold records of all customers. It returns
        /// those created at least two days ago that are not yet processed.
        /// </summary>
        public async Task<List<QuantitySoldForListing>?> GetAllEligibleListingsThatNeedsQuantityUpdates()
        {
            DateTime twoDaysBack = DateTime.UtcNow.AddDays(-2);
            string SQL = $"SELECT * FROM c " +
                $"WHERE c.{nameof(QuantitySoldForListing.Type)} = '{DocumentTypeEnum.QuantitySoldForListing}'";
            // The cutoff is written in the round-trip "O" format, so the string comparison orders
            // correctly only against CreatedAt values stored in that same format.
            SQL += $" AND c.{nameof(QuantitySoldForListing.CreatedAt)} <= '{twoDaysBack:O}'";
            SQL += $" AND c.{nameof(QuantitySoldForListing.IsProcessed)} = false";
            return await ExecuteSQLAsync<QuantitySoldForListing>(SQL, CollectionIds.CustomerData).ConfigureAwait(false);
        }

        /// <summary>
        /// No id is set for this document kind, so the model is saved under whatever id it already
        /// carries.
        /// </summary>
        public async Task SaveQuantitySoldForListing(string customerId, QuantitySoldForListing model)
        {
            SetStandardFields(customerId, model);
            await this.SaveAsync(model).ConfigureAwait(false);
        }

        private static void SetStandardFields(string customerId, QuantitySoldForListing model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.QuantitySoldForListing.ToString();
        }

        #endregion

        #region Queue Messages

        /// <summary>
        /// Every filter is joined with AND, so combining clashing filters, such as onlyCompleted
        /// true with status "Queued", returns nothing. The from and to bounds are inclusive.
        /// Pagination is passed straight to ExecuteSQLAsync.
        /// </summary>
        public async Task<List<QueueMessage>> GetAllMessagesForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string eBayUserId,
            string messageType, string status, string sortColumn, bool sortAscending, PaginationOption paginationOption)
        {
            string SQL = $"SELECT * FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}'";
            // A null onlyCompleted adds no status filter. True keeps anything that is neither
            // Queued nor InProgress. False keeps only those two statuses.
            if (onlyCompleted != null)
            {
                if ((bool)onlyCompleted)
                {
                    SQL += $" AND (c.{nameof(QueueMessage.Status)} != '{ProcessingStatusEnum.Queued}' AND " +
                        $"c.{nameof(QueueMessage.Status)} != '{ProcessingStatusEnum.InProgress}')";
                }
                else
                {
                    SQL += $" AND (c.{nameof(QueueMessage.Status)} = '{ProcessingStatusEnum.Queued}' OR " +
                        $"c.{nameof(QueueMessage.Status)} = '{ProcessingStatusEnum.InProgress}')";
                }
            }
            if (from != null)
            {
                SQL += $" AND c.{nameof(QueueMessage.CreatedAt)} >= '{from:O}'";
            }
            if (to != null)
            {
                SQL += $" AND c.{nameof(QueueMessage.CreatedAt)} <= '{to:O}'";
            }
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                SQL += $" AND c.{nameof(QueueMessage.eBayUserId)} = '{EscapeSqlValue(eBayUserId)}'";
            }
            if (!string.IsNullOrWhiteSpace(messageType))
            {
                SQL += $" AND c.{nameof(QueueMessage.MessageType)} = '{EscapeSqlValue(messageType)}'";
            }
            if (!string.IsNullOrWhiteSpace(status))
            {
                SQL += $" AND c.{nameof(QueueMessage.Status)} = '{EscapeSqlValue(status)}'";
            }
            // The sort column is inlined as a field name, so it must pass IsValidColumnName. For
            // example, "CreatedAt" is accepted, while "CreatedAt DESC" is rejected because of the
            // space. A rejected column leaves the results unsorted and raises no error.
            if (!string.IsNullOrWhiteSpace(sortColumn) && IsValidColumnName(sortColumn))
            {
                SQL += $" ORDER BY c.{sortColumn}";
                if (!sortAscending)
                {
                    SQL += $" DESC";
                }
            }

            return await this.ExecuteSQLAsync<QueueMessage>(SQL, CollectionIds.CustomerData, paginationOption).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks up one message by id within the customer's QueueMessage partition. Returns the
        /// first row, or null when nothing matches.
        /// </summary>
        public async Task<QueueMessage> GetMessageById(string customerId, string messageId)
        {
            string SQL = $"SELECT * FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.id)} = '{EscapeSqlValue(messageId)}'";
            List<QueueMessage> queueMessages = await this.ExecuteSQLAsync<QueueMessage>(SQL, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption)
                .ConfigureAwait(false);
            if (queueMessages != null && queueMessages.Count > 0)
            {
                return queueMessages[0];
            }
            return null;
        }

        public async Task<List<QueueMessage>> GetAllMessagesForActivityLogId(string customerId, string activityLogId)
        {
            string SQL = $"SELECT * FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ActivityLogId)} = '{EscapeSqlValue(activityLogId)}'";
            return await this.ExecuteSQLAsync<QueueMessage>(SQL, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts every message of the activity log, whatever its status.
        /// </summary>
        public async Task<Int64> GetCountOfAllMessagesForActivityLogId(string customerId, string activityLogId)
        {
            string SQL = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ActivityLogId)} = '{EscapeSqlValue(activityLogId)}'";
            return await this.ExecuteCountSQLAsync(SQL, CollectionIds.CustomerData, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Incomplete means Queued or InProgress, the same pair that onlyCompleted false selects.
        /// </summary>
        public async Task<Int64> GetCountOfAllInCompleteMessagesForActivityLogId(string customerId, string activityLogId)
        {
            string SQL = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ActivityLogId)} = '{EscapeSqlValue(activityLogId)}' AND " +
                $"(c.{nameof(QueueMessage.Status)} = '{ProcessingStatusEnum.Queued}' OR c.{nameof(QueueMessage.Status)} = '{ProcessingStatusEnum.InProgress}')";
            return await this.ExecuteCountSQLAsync(SQL, CollectionIds.CustomerData, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts only CompletedWithErrors. CompletedSuccessfully and the in-flight statuses are
        /// excluded.
        /// </summary>
        public async Task<Int64> GetCountOfAllCompletedWithErrorMessagesForActivityLogId(string customerId, string activityLogId)
        {
            string SQL = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ActivityLogId)} = '{EscapeSqlValue(activityLogId)}' AND " +
                $"c.{nameof(QueueMessage.Status)} = '{ProcessingStatusEnum.CompletedWithErrors}'";
            return await this.ExecuteCountSQLAsync(SQL, CollectionIds.CustomerData, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses MAX over ProcessingEndTime within the activity log. Returns null when the query
        /// yields no value.
        /// </summary>
        public async Task<DateTime?> GetMaxProcessingEndTimeForActivityLogId(string customerId, string activityLogId)
        {
            string SQL = $"SELECT VALUE MAX(c.{nameof(QueueMessage.ProcessingEndTime)}) FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ActivityLogId)} = '{EscapeSqlValue(activityLogId)}'";
            List<DateTime?> dateTimes = await this.ExecuteSQLAsync<DateTime?>(SQL, CollectionIds.CustomerData).ConfigureAwait(false);
            if (dateTimes == null || dateTimes.Count == 0)
            {
                return null;
            }
            return dateTimes[0];
        }

        /// <summary>
        /// Returns the parent first, then its direct children only; grandchildren are not included.
        /// An unknown parent id gives an empty list without running the child query.
        /// </summary>
        public async Task<List<QueueMessage>> GetAllMessagesByParentId(string customerId, string messageId)
        {
            List<QueueMessage> messages = new List<QueueMessage>();
            QueueMessage parentMessage = await GetMessageById(customerId, messageId).ConfigureAwait(false);
            if (parentMessage == null)
            {
                return messages;
            }
            messages.Add(parentMessage);

            string SQL = $"SELECT * FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.ParentMessageId)} = '{EscapeSqlValue(messageId)}'";
            List<QueueMessage> queueMessages = await this.ExecuteSQLAsync<QueueMessage>(SQL, CollectionIds.CustomerData)
                .ConfigureAwait(false);
            messages.AddRange(queueMessages);
            return messages;
        }

        /// <summary>
        /// Loads the matching messages and deletes them all in parallel. Ids that match nothing are
        /// skipped. The method returns true once every delete task finishes, and the per-delete
        /// bool results are not inspected.
        /// </summary>
        public async Task<bool> DeleteMessages(string customerId, List<string> messageIds)
        {
            string csvIds = UtilsType.CollectionToCSV<string>(messageIds, true, true, ",");
            string SQL = $"SELECT * FROM c WHERE " +
                $"c.{nameof(QueueMessage.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.QueueMessage)}' AND " +
                $"c.{nameof(QueueMessage.id)} IN ({csvIds})";
            List<QueueMessage> queueMessages = await this.ExecuteSQLAsync<QueueMessage>(SQL, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
            List<Task> tasks = new List<Task>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                tasks.Add(this.DeleteAsync(queueMessage));
            }
            // Awaiting WhenAll rethrows an exception from any failed delete, so the true below is
            // reached only when no delete threw.
            await Task.WhenAll(tasks).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// GetAllMessagesByParentId puts the parent itself first in its list, so this deletes the
        /// parent along with its direct children.
        /// </summary>
        private async Task DeleteChildren(string customerId, QueueMessage parentQueueMessage)
        {
            var messages = await this.GetAllMessagesByParentId(customerId, parentQueueMessage.id).ConfigureAwait(false);
            var messageIds = new List<string>();
            foreach (var message in messages)
            {
                messageIds.Add(message.id);
            }
            await this.DeleteMessages(customerId, messageIds).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure; null means the message passed. The
        /// subscription check runs only when requested, and it runs last, after the local field
        /// checks.
        /// </summary>
        public async Task<UserError?> ValidateMessageAsync(QueueMessage queueMessage, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer)
        {
            if (string.IsNullOrWhiteSpace(queueMessage.CustomerId))
            {
                return UtilsType.CreateUserError(queueMessage, localizer["CustomerId is not specified"]);
            }
            if (string.IsNullOrWhiteSpace(queueMessage.RunTimeEnvironment))
            {
                return UtilsType.CreateUserError(queueMessage, localizer["RunTimeEnvironment is not specified"]);
            }
            RunTimeEnvironmentEnum runTimeEnvironment;
            // Enum.TryParse matches member names case-sensitively and also accepts numeric text.
            if (!Enum.TryParse<RunTimeEnvironmentEnum>(queueMessage.RunTimeEnvironment, out runTimeEnvironment))
            {
                UserError userError = UtilsType.CreateUserError(queueMessage, localizer["RunTimeEnvironment specified is not a valid value"]);
                // Adds the rejected value to the error so the caller can see what was sent.
                userError.Errors.Add("RunTimeEnvironment: " + queueMessage.RunTimeEnvironment);
                return userError;
            }
            if (queueMessage.CheckForValidSubscription)
            {
                if (!await HasAnActiveSubscriptionAsync(queueMessage.CustomerId, true).ConfigureAwait(false))
                {
                    return UtilsType.CreateUserError(queueMessage, localizer["Entry not processed as there is no active subscription or customer Id is invalid"]);
                }
            }
            return null;
        }

        /// <summary>
        /// Any status other than Queued means this is a retry, so RetryCount goes up. For example,
        /// the first pickup from Queued leaves it at 0, and a later pickup while still InProgress
        /// makes it 1. The in-memory fields always change, and the database is written only for
        /// messages marked IsSavedInDb.
        /// </summary>
        public async Task SetMessageStatusToInProgressAsync(QueueMessage queueMessage)
        {
            if (queueMessage.Status != $"{ProcessingStatusEnum.Queued}")
            {
                queueMessage.RetryCount++;
            }
            queueMessage.Status = $"{ProcessingStatusEnum.InProgress}";
            queueMessage.ProcessingStartTime = DateTime.UtcNow;
            if (!queueMessage.IsSavedInDb)
            {
                return;
            }

            try
            {
                await this.SaveMessage(queueMessage).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failed save is recorded in Errors instead of thrown, so
                // SetMessageStatusToCompletedAsync will later mark the message
                // CompletedWithErrors.
                queueMessage.Errors.Add(ex.Message);
            }

            return;
        }

        /// <summary>
        /// When both are given, the user error wins and the coding error's entries are not copied.
        /// </summary>
        public async Task SetMessageStatusToCompletedAsync(QueueMessage queueMessage, UserError? userError, CodingError? codingError)
        {
            // Set status field.
            if (userError != null)
            {
                queueMessage.Errors.AddRange(userError.Errors);
            }
            else if (codingError != null)
            {
                queueMessage.Errors.AddRange(codingError.Errors);
            }
            queueMessage.ProcessingEndTime = DateTime.UtcNow;
            // The status depends on every entry in Errors, including earlier ones such as a save
            // failure recorded while the message was InProgress.
            if (queueMessage.Errors.Count > 0)
            {
                queueMessage.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
            }
            else
            {
                queueMessage.Status = $"{ProcessingStatusEnum.CompletedSuccessfully}";
            }
            if (!queueMessage.IsSavedInDb)
            {
                return;
            }

            try
            {
                await this.SaveMessage(queueMessage).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // This entry is added after the status was chosen, so a failed save here does not
                // change the status.
                queueMessage.Errors.Add(ex.Message);
            }

            return;
        }
        
        /// <summary>
        /// Builds a child of the given message that has the same work fields, with ParentMessageId
        /// set to the source id. RootMessageId is inherited, or it becomes the source id when the
        /// source is itself a root. For example, A with no root gives child B with root A, and B
        /// gives C with parent B and root A.
        /// </summary>
        public QueueMessage DuplicateQueueMessage(QueueMessage queueMessage)
        {
            string? rootMessageId = string.IsNullOrWhiteSpace(queueMessage.RootMessageId) ? queueMessage.id : queueMessage.RootMessageId;
            // Enum.Parse throws when MessageType is null or not a member name, so the message is
            // not duplicated in that case.
            MessageTypeEnum messageType = Enum.Parse<MessageTypeEnum>(queueMessage.MessageType);
            // Status, Errors and processing times are not copied, so the child starts with
            // whatever the constructor sets. RetryCount is reset to 0.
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
                IsUserInitiated = queueMessage.IsUserInitiated,
            };
        }

        /// <summary>
        /// Only Type and PartitionKey are stamped here, so the message keeps its existing id and
        /// CustomerId.
        /// </summary>
        public Task<bool> SaveMessage(QueueMessage model)
        {
            this.SetStandardFields(model);
            return this.SaveAsync(model);
        }

        /// <summary>
        /// Always returns true; the outcome of a send shows up in the model's Status and Errors
        /// instead. Only messages whose status is Queued are sent.
        /// </summary>
        public async Task<bool> SaveAndSendMessage(QueueMessage model)
        {
            if (model.IsSavedInDb)
            {
                // Save to DB if it is suppose to be saved
                try
                {
                    await this.SaveMessage(model).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    // This is likely to occur, as the CustomerId referred may be a tenant and not a customer.
                    // In that case, just ignore the exception and process the message.
                    model.IsSavedInDb = false;
                }
            }
            //Send to Queue if Queued
            if (model.Status == $"{ProcessingStatusEnum.Queued}")
            {
                // The release in finally runs on every path, including exceptions. This keeps the
                // shared semaphore from staying taken after a failed send.
                await semaphoreSlim.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (messageService == null)
                    {
                        // One MessageService, created with "all", is reused by all later sends
                        // from this instance.
                        messageService = new MessageService("all");
                    }
                    bool ret = await messageService.SendMessage(model).ConfigureAwait(false);
                    if (!ret)
                    {
                        // This save runs even when IsSavedInDb is false. If it throws, the catch
                        // below adds the same error text again and retries the save.
                        model.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
                        model.Errors.Add("Could not send message to Azure Queue. Please try again after some time.");
                        // Save without checking for exception, as this is already in a dead end.
                        await SaveMessage(model).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from sending are logged, and the message is marked as finished
                    // with errors, as a failed send is, so it does not stay Queued unsent.
                    _logger?.LogError("SaveAndSendMessage Exception: {message}", ex.Message);
                    _logger?.LogError("SaveAndSendMessage StackTrace: {stackTrace}", ex.StackTrace);

                    // The full model is logged as indented JSON, so the stored state can be
                    // rebuilt from the logs.
                    var options = new JsonSerializerOptions { WriteIndented = true };
                    _logger?.LogError("SaveAndSendMessage queue message being saved: {data}", JsonSerializer.Serialize(model, options));
                    model.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
                    model.Errors.Add("Could not send message to Azure Queue. Please try again after some time.");
                    try
                    {
                        await SaveMessage(model).ConfigureAwait(false);
                    }
                    catch (Exception saveEx)
                    {
                        // A second failure is only logged and not rethrown, so the caller still
                        // receives true.
                        _logger?.LogError("SaveAndSendMessage save after send failure Exception: {message}", saveEx.Message);
                    }
                }
                finally
                {
                    semaphoreSlim.Release();
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the other overloads, this one sets neither CustomerId nor id. The partition key
        /// is derived from the CustomerId the model already holds.
        /// </summary>
        private void SetStandardFields(QueueMessage model)
        {
            model.Type = DocumentTypeEnum.QueueMessage.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.QueueMessage);
        }

        #endregion

        #region Query Helpers

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, and this order matters. Escaping
        /// quotes first would produce \' and then double its backslash, which would end the string
        /// literal. For example, O'Brien becomes O\'Brien and a\b becomes a\\b. A null input stays
        /// null and interpolates as empty text.
        /// </summary>
        private static string? EscapeSqlValue(string? value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Allows only letters, digits and underscores, where char.IsLetterOrDigit also accepts
        /// non-ASCII letters. An empty string passes, but the caller rejects blank names first.
        /// </summary>
        private static bool IsValidColumnName(string columnName)
        {
            foreach (char ch in columnName)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
