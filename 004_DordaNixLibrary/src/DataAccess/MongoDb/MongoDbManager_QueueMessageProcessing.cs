/*
 * Reads, locks, counts, updates and deletes queue messages kept in a MongoDB collection, and every
 * query filters on the customer id. The fetch methods build equality filters through
 * CreateFilterDefinition, add driver filters for null, In and Lt conditions, and sort ascending by
 * id. When asked to lock, they stamp each returned message with this machine's name and an expiry
 * before saving it. ResetLock and ResetLockIfExpired clear those stamps, the status setters move a
 * message from Queued to InProgress to a completed state, and DeleteMessages removes messages
 * together with their descendants linked through ParentMessageId.
 */
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Returns up to maxMessagesToRead queued, unscheduled messages that carry an
        /// ActivityLogId, skipping those pinned to another computer; a negative maxMessagesToRead
        /// means no limit. With withLock, only unlocked messages are read and each returned one is
        /// locked for this machine.
        /// </summary>
        private async Task<List<QueueMessage>> GetQueuedMessagesHavingActivityLogIdSetForCustomer(string customerId, int maxMessagesToRead = 1, bool withLock = false)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "Status", $"{ProcessingStatusEnum.Queued}" },
                { "IsScheduled", false },
            };
            if (withLock)
            {
                // Only unlocked messages are candidates when the caller is going to lock what it
                // gets back.
                filterFields.Add("IsLocked", false);
            }
            FilterDefinition<QueueMessage> queuedMessagesFilter = CreateFilterDefinition<QueueMessage>(filterFields);
            // A not-equal-to-null condition in MongoDB excludes documents where ActivityLogId is
            // null as well as those lacking the field.
            queuedMessagesFilter = queuedMessagesFilter & Builders<QueueMessage>.Filter.Ne("ActivityLogId", (string)null);
            var sortDefinition = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "id", IsAscending = true } });

            // One extra message is fetched because the machine check below may drop some. For
            // example, with maxMessagesToRead 1 two are read, and if the first is pinned to
            // another computer the second can still be returned. A negative value maps to
            // Int32.MaxValue.
            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, queuedMessagesFilter, sortDefinition, new PaginationOption
            {
                MaxItemsToFetch = maxMessagesToRead < 0 ? Int32.MaxValue : (maxMessagesToRead + 1)
            }).ConfigureAwait(false);

            List<QueueMessage> messagesToDelete = new List<QueueMessage>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                // Messages not restricted to their creation computer are kept as they are.
                if (queueMessage.ProcessOnlyOnCreationComputer == false)
                {
                    continue;
                }

                // A message restricted to its creation computer is dropped from the result when
                // this process runs on a different machine, so it stays queued for that machine.
                if (Environment.MachineName != queueMessage.CreationComputerName)
                {
                    messagesToDelete.Add(queueMessage);
                }
            }

            // Removal happens after the loop because a List cannot be modified while foreach
            // enumerates it.
            foreach (var message in messagesToDelete)
            {
                queueMessages.Remove(message);
            }

            // Trims back to the requested count after the extra fetch; e.g. two fetched, none
            // dropped, max 1, so only the first is kept.
            if (maxMessagesToRead >= 0 && queueMessages.Count > maxMessagesToRead)
            {
                queueMessages = queueMessages.Take(maxMessagesToRead).ToList();
            }
            foreach (QueueMessage queueMessage in queueMessages)
            {
                // Locks are saved one at a time, each with LockedUntil set to now plus
                // DefaultLockTimeInMinutes, after which ResetLockIfExpired may release them.
                if (withLock)
                {
                    queueMessage.IsLocked = true;
                    queueMessage.LockedUntil = DateTime.UtcNow.AddMinutes(DefaultLockTimeInMinutes);
                    queueMessage.LockedBy = Environment.MachineName;

                    await SaveMessage(queueMessage).ConfigureAwait(false);
                }
            }
            return queueMessages;
        }

        /// <summary>
        /// Fetches queued, unscheduled initial-setup messages for a customer. There is no
        /// ActivityLogId or machine filter here, so the fetch size is exactly maxMessagesToRead, or
        /// Int32.MaxValue when it is negative.
        /// </summary>
        private async Task<List<QueueMessage>> GetQueuedMessagesInInitialSetupForCustomer(string customerId, int maxMessagesToRead = 1, bool withLock = false)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "Status", $"{ProcessingStatusEnum.Queued}" },
                { "IsScheduled", false },
                { "IsInInitialSetup", true },
            };
            if (withLock)
            {
                filterFields.Add("IsLocked", false);
            }
            FilterDefinition<QueueMessage> queuedMessagesFilter = CreateFilterDefinition<QueueMessage>(filterFields);
            var sortDefinition = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "id", IsAscending = true } });

            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, queuedMessagesFilter, sortDefinition, new PaginationOption
            {
                MaxItemsToFetch = maxMessagesToRead < 0 ? Int32.MaxValue : (maxMessagesToRead)
            }).ConfigureAwait(false);

            if (withLock)
            {
                List<QueueMessage> messagesToDelete = new List<QueueMessage>();
                foreach (QueueMessage queueMessage in queueMessages)
                {
                    queueMessage.IsLocked = true;
                    queueMessage.LockedUntil = DateTime.UtcNow.AddMinutes(DefaultLockTimeInMinutes);
                    queueMessage.LockedBy = Environment.MachineName;

                    // Messages whose save returns false are left out of the result, while those
                    // returning true are returned locked.
                    bool isNotSubscriptionAccount = await SaveMessage(queueMessage).ConfigureAwait(false);
                    if (!isNotSubscriptionAccount)
                    {
                        messagesToDelete.Add(queueMessage);
                    }
                }

                foreach (var message in messagesToDelete)
                {
                    queueMessages.Remove(message);
                }
            }
            return queueMessages;
        }

        /// <summary>
        /// Releases locks on a customer's messages that were taken by this machine or carry no
        /// owner name, and leaves locks held by other machines alone. The saves run concurrently,
        /// and the method completes after all of them finish.
        /// </summary>
        public async Task ResetLock(string customerId)
        {
            FilterDefinition<QueueMessage> filter = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "IsLocked", true }
                });
            var sortDefinition = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "id", IsAscending = true } });
            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter, sortDefinition, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);

            List<Task> tasks = new List<Task>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                if (String.IsNullOrWhiteSpace(queueMessage.LockedBy) == true || queueMessage.LockedBy == Environment.MachineName)
                {
                    queueMessage.IsLocked = false;
                    queueMessage.LockedUntil = null;
                    queueMessage.LockedBy = null;
                    tasks.Add(SaveMessage(queueMessage));
                }
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Releases every lock of a customer whose LockedUntil is in the past on messages still
        /// Queued or InProgress, whichever machine holds it. Those messages are put back to Queued
        /// so the fetch methods can pick them up again.
        /// </summary>
        public async Task ResetLockIfExpired(string customerId)
        {
            FilterDefinition<QueueMessage> filter = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "IsLocked", true }
                });

            filter &= Builders<QueueMessage>.Filter.In("Status", new List<String> { $"{ProcessingStatusEnum.Queued}", $"{ProcessingStatusEnum.InProgress}" });
            // The cutoff uses UTC, matching the DateTime.UtcNow values the fetch methods write
            // into LockedUntil.
            filter &= Builders<QueueMessage>.Filter.Lt("LockedUntil", DateTime.UtcNow);

            var sortDefinition = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "id", IsAscending = true } });
            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter, sortDefinition, new PaginationOption
            {
                MaxItemsToFetch = -1
            }).ConfigureAwait(false);

            List<Task> tasks = new List<Task>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                queueMessage.Status = $"{ProcessingStatusEnum.Queued}";
                queueMessage.IsLocked = false;
                queueMessage.LockedUntil = null;
                queueMessage.LockedBy = null;
                tasks.Add(SaveMessage(queueMessage));
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Returns the first message matching both customer and id, or null when none does.
        /// </summary>
        public async Task<QueueMessage> GetMessageById(string customerId, string messageId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "id", messageId },
                };

            List<QueueMessage> messages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields).ConfigureAwait(false);
            if (messages.Count > 0)
            {
                return messages[0];
            }
            return null;
        }

        public async Task<(bool, HashSet<string>)> IsInInitialSetup(string customerId)
        {
            FilterDefinition<QueueMessage> filter = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object> {
                { "CustomerId", customerId },
                });
            filter &= Builders<QueueMessage>.Filter.In("Status", new List<String> { $"{ProcessingStatusEnum.Queued}", $"{ProcessingStatusEnum.InProgress}" });
            // The compound assignment applies & to the whole right side, so the filter is
            // CustomerId and active status and (IsInInitialSetup or IsNewAccount).
            filter &= Builders<QueueMessage>.Filter.Eq("IsInInitialSetup", true) | Builders<QueueMessage>.Filter.Eq("IsNewAccount", true);

            List<QueueMessage> messages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter).ConfigureAwait(false);

            HashSet<string> messageIds = new HashSet<string>();
            foreach (QueueMessage queueMessage in messages)
            {
                messageIds.Add(queueMessage.id);
            }

            // The flag is true when at least one such message exists; the set holds their ids and
            // is empty when the flag is false.
            return (messages.Count > 0, messageIds);
        }

        public Task<List<QueueMessage>> GetAllMessagesForActivityLogId(string customerId, string activityLogId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ActivityLogId", activityLogId }
            };

            return SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields);
        }

        public Task<long> GetCountOfAllMessagesForActivityLogId(string customerId, string activityLogId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ActivityLogId", activityLogId }
            };

            return Count<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields);
        }

        public Task<long> GetCountOfAllInCompleteMessagesForActivityLogId(string customerId, string activityLogId)
        {
            FilterDefinition<QueueMessage> filter = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "ActivityLogId", activityLogId }
                });
            // Incomplete means still Queued or InProgress.
            filter = filter & Builders<QueueMessage>.Filter.In("Status", new List<string> { ProcessingStatusEnum.Queued.ToString(), ProcessingStatusEnum.InProgress.ToString() });
            return Count<QueueMessage>(MongoCollectionNames.QueueMessage, filter);
        }

        public Task<long> GetCountOfAllCompletedWithErrorMessagesForActivityLogId(string customerId, string activityLogId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "ActivityLogId", activityLogId },
                { "Status", ProcessingStatusEnum.CompletedWithErrors.ToString() }
            };

            return Count<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields);
        }

        public async Task<DateTime?> GetMaxProcessingEndTimeForActivityLogId(string customerId, string activityLogId)
        {
            Dictionary<string, object> filter = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "ActivityLogId", activityLogId },
                };

            // Sorting ProcessingEndTime descending and taking one document yields the latest end
            // time. In MongoDB's sort order null or missing values come last in a descending sort,
            // so null is returned only when no message matches or none has an end time.
            var sortDefinition = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "ProcessingEndTime", IsAscending = false } });
            var paginationOption = new PaginationOption
            {
                MaxItemsToFetch = 1,
                PageNumber = 1
            };
            List<QueueMessage> messages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter, sortDefinition, paginationOption).ConfigureAwait(false);
            if (messages.Count > 0)
            {
                return messages[0].ProcessingEndTime;
            }
            return null;
        }

        /// <summary>
        /// Returns the message itself first, followed by its direct children (one level, via
        /// ParentMessageId), or an empty list when the message does not exist.
        /// </summary>
        public async Task<List<QueueMessage>> GetAllMessagesByParentId(string customerId, string messageId)
        {
            List<QueueMessage> messages = new List<QueueMessage>();

            QueueMessage queueMessage = await GetMessageById(customerId, messageId).ConfigureAwait(false);
            if (queueMessage == null)
            {
                return messages;
            }
            messages.Add(queueMessage);

            Dictionary<string, object> filter = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "ParentMessageId", messageId }
                };

            messages.AddRange(await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter).ConfigureAwait(false));

            return messages;
        }
        /// <summary>
        /// Duplicates are looked up only for RefreshListing messages; any other type gets an empty
        /// list.
        /// </summary>
        internal async Task<List<QueueMessage>> GetAllSameQueuedMessages(QueueMessage queueMessage)
        {
            List<QueueMessage> queueMessages = new List<QueueMessage>();
            if (queueMessage.MessageType == nameof(MessageTypeEnum.RefreshListing))
            {
                queueMessages = await GetAllSameRefreshListingQueuedMessages(queueMessage.CustomerId, queueMessage.ListingId, queueMessage.eBayItemId).ConfigureAwait(false);
            }
            return queueMessages;
        }

        private Task<List<QueueMessage>> GetAllSameRefreshListingQueuedMessages(string customerId, long? listingId, string eBayItemId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "MessageType", nameof(MessageTypeEnum.RefreshListing) },
                { "Status", nameof(ProcessingStatusEnum.Queued) },
            };
            // ListingId is the matching key when present; eBayItemId is used only when there is no
            // listing id.
            if (listingId.HasValue)
            {
                filterFields.Add("ListingId", listingId);
            }
            else
            {
                filterFields.Add("eBayItemId", eBayItemId);
            }

            return SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields, null, new PaginationOption
            {
                MaxItemsToFetch = Int32.MaxValue
            });
        }

        /// <summary>
        /// Deletes the customer's messages with the listed ids plus their descendants. Each
        /// message's child deletion and its own deletion are started together and awaited as one
        /// group. Ids not found for that customer are ignored, and the method returns true once all
        /// tasks finish.
        /// </summary>
        public async Task<bool> DeleteMessages(string customerId, List<string> messageIds)
        {
            FilterDefinition<QueueMessage> filter = CreateFilterDefinition<QueueMessage>(new Dictionary<string, object> {
                { "CustomerId", customerId }
                });
            filter = filter & Builders<QueueMessage>.Filter.In("id", messageIds);

            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter).ConfigureAwait(false);

            List<Task> tasks = new List<Task>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                tasks.Add(DeleteChildren(customerId, queueMessage));
                tasks.Add(DeleteAsync<QueueMessage>(MongoCollectionNames.QueueMessage, queueMessage.id));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Collects the parent's direct children and passes their ids to DeleteMessages, which
        /// calls back into DeleteChildren for each of them, so the whole subtree is removed. An
        /// empty id list matches nothing through In, which ends the recursion.
        /// </summary>
        private async Task DeleteChildren(string customerId, QueueMessage parentQueueMessage)
        {

            List<QueueMessage> queueMessages = await GetAllMessagesByParentId(customerId, parentQueueMessage.id).ConfigureAwait(false);

            List<string> messageIdsToDelete = new List<string>();
            foreach (QueueMessage queueMessage in queueMessages)
            {
                // GetAllMessagesByParentId includes the parent itself, which is skipped because
                // DeleteMessages deletes it separately.
                if (queueMessage.id == parentQueueMessage.id)
                {
                    continue;
                }
                messageIdsToDelete.Add(queueMessage.id);
            }

            await DeleteMessages(customerId, messageIdsToDelete).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks run in order and the first failure is returned as a UserError built for the
        /// message; null means the message passed every check.
        /// </summary>
        public async Task<UserError> ValidateMessageAsync(QueueMessage queueMessage, Microsoft.Extensions.Localization.IStringLocalizer<LocalizedMessages> localizer)
        {
            if (string.IsNullOrWhiteSpace(queueMessage.CustomerId))
            {
                return UtilsType.CreateUserError(queueMessage, localizer["CustomerId is not specified"]);
            }

            if (String.IsNullOrWhiteSpace(queueMessage.RunTimeEnvironment))
            {
                return UtilsType.CreateUserError(queueMessage, localizer["RunTimeEnvironment is not specified"]);
            }

            // Enum.TryParse without the ignoreCase argument compares names case-sensitively; on
            // failure the rejected value is appended to the error list.
            if (!Enum.TryParse(queueMessage.RunTimeEnvironment, out RunTimeEnvironmentEnum runTimeEnvironment))
            {
                UserError userError = UtilsType.CreateUserError(queueMessage, localizer["RunTimeEnvironment specified is not a valid value"]);
                userError.Errors.Add("RunTimeEnvironment: " + queueMessage.RunTimeEnvironment);
                return userError;
            }

            // The subscription lookup happens only when the message asks for it.
            if (queueMessage.CheckForValidSubscription)
            {
                if (await HasAnActiveSubscriptionAsync(queueMessage.CustomerId, true).ConfigureAwait(false) == false)
                {
                    return UtilsType.CreateUserError(queueMessage, localizer["Entry not processed as there is no active subscription or customer Id is invalid"]);
                }
            }

            return null;
        }

        public Task<bool> HasAnActiveSubscriptionAsync(string customerId, bool sinceLaunchOfOnlineProgram)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Marks a message InProgress and records the UTC start time. A message that was not Queued
        /// when picked up, for example one still InProgress from an earlier attempt, counts as a
        /// retry: status InProgress with RetryCount 2 becomes RetryCount 3.
        /// </summary>
        public async Task SetMessageStatusToInProgressAsync(QueueMessage queueMessage)
        {
            if (queueMessage.Status != $"{ProcessingStatusEnum.Queued}")
            {
                queueMessage.RetryCount++;
            }
            queueMessage.Status = $"{ProcessingStatusEnum.InProgress}";
            queueMessage.ProcessingStartTime = DateTime.UtcNow;

            // Messages never stored in the database are updated only in memory.
            if (queueMessage.IsSavedInDb == false)
            {
                return;
            }

            await SaveMessage(queueMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns this machine's InProgress messages of a customer to Queued and clears their
        /// start time, saving them one by one; lock fields are left unchanged.
        /// </summary>
        public async Task ResetMessageStatusToQueuedAsync(string customerId)
        {
            Dictionary<string, object> filterFields = new Dictionary<string, object> {
                { "CustomerId", customerId },
                { "Status", $"{ProcessingStatusEnum.InProgress}" },
                { "LockedBy", Environment.MachineName }
            };

            List<QueueMessage> queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filterFields, null, new PaginationOption { MaxItemsToFetch = Int32.MaxValue }).ConfigureAwait(false);
            foreach (QueueMessage queueMessage in queueMessages)
            {
                queueMessage.Status = $"{ProcessingStatusEnum.Queued}";
                queueMessage.ProcessingStartTime = null;
                await SaveMessage(queueMessage).ConfigureAwait(false);
            }
        }

        public async Task SetMessageStatusToCompletedAsync(QueueMessage queueMessage, UserError userError, CodingError codingError)
        {
            // A message the job requeued (BaseFunction.RequeueMessage) stays queued, so that it runs again.
            if (queueMessage.Status == $"{ProcessingStatusEnum.Queued}")
            {
                return;
            }

            // When both errors are given, only the user error's list is added.
            if (userError != null)
            {
                queueMessage.Errors.AddRange(userError.Errors);
            }
            else if (codingError != null)
            {
                queueMessage.Errors.AddRange(codingError.Errors);
            }

            queueMessage.ProcessingEndTime = DateTime.UtcNow;

            // The outcome counts every error on the message, including any recorded before this
            // call, so a message with earlier errors completes with errors even when both
            // arguments are null.
            if (queueMessage.Errors.Count > 0)
            {
                queueMessage.Status = $"{ProcessingStatusEnum.CompletedWithErrors}";
            }
            else
            {
                queueMessage.Status = $"{ProcessingStatusEnum.CompletedSuccessfully}";
            }

            // As when processing starts, unsaved messages keep the new status and end time only in
            // memory.
            if (queueMessage.IsSavedInDb == false)
            {
                return;
            }

            await SaveMessage(queueMessage).ConfigureAwait(false);
        }
    }
}
