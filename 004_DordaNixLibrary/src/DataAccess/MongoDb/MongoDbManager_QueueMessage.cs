/*
 * Queries the QueueMessage collection for one customer in two ways: a filtered, sorted and
 * paginated listing, and a dequeue path that hands out messages still Queued.
 * GetAllMessagesForCustomer turns its optional arguments into an equality dictionary, adds
 * status-group and creation-time conditions, and passes everything to SearchAsync.
 * GetQueuedMessagesForCustomer tries two narrower queued-message queries in turn and falls back to
 * unscheduled Queued messages, lowest id first. With withLock set, each picked message is marked
 * as locked by this machine and saved. Messages whose save fails are dropped, so the caller only
 * receives the ones it managed to mark.
 */
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        #region Queue Message

        /// <summary>
        /// All conditions are combined with AND. A status argument together with onlyCompleted
        /// therefore narrows twice, and conflicting values such as status "Queued" with
        /// onlyCompleted true return nothing.
        /// </summary>
        public Task<List<QueueMessage>> GetAllMessagesForCustomer(string customerId,
                                                     bool? onlyCompleted,
                                                     DateTime? from,
                                                     DateTime? to,
                                                     string eBayUserId,
                                                     string messageType,
                                                     string status,
                                                     string sortColumn,
                                                     bool sortAscending,
                                                     PaginationOption paginationOption)
        {
            var searchCriteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
            };

            // Blank strings mean "no filter" for eBayUserId, messageType and status. They are left
            // out of the dictionary because CreateFilterDefinition would otherwise turn a null
            // into an equality test against BSON null.
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                searchCriteria.Add("eBayUserId", eBayUserId);
            }
            if (!string.IsNullOrWhiteSpace(messageType))
            {
                searchCriteria.Add("MessageType", messageType);
            }
            if (!string.IsNullOrWhiteSpace(status))
            {
                searchCriteria.Add("Status", status);
            }

            var filter = CreateFilterDefinition<QueueMessage>(searchCriteria);

            if (onlyCompleted.HasValue)
            {
                if (onlyCompleted.Value)
                {
                    // Interpolating the enum values gives their member names, so this matches
                    // documents whose Status string is either completed state.
                    filter = filter & Builders<QueueMessage>.Filter.In("Status", new string[] { $"{ProcessingStatusEnum.CompletedSuccessfully}", $"{ProcessingStatusEnum.CompletedWithErrors}" });
                }
                else
                {
                    // false selects the unfinished states, in progress or queued. A null
                    // onlyCompleted skips both branches and applies no status-group filter.
                    filter = filter & Builders<QueueMessage>.Filter.In("Status", new string[] { $"{ProcessingStatusEnum.InProgress}", $"{ProcessingStatusEnum.Queued}" });
                }
            }

            if (from.HasValue)
            {
                // Both bounds are exclusive (greater than from, less than to). A message created
                // exactly at from or to is not returned.
                filter = filter & Builders<QueueMessage>.Filter.Gt("CreatedAt", from.Value);
            }
            if (to.HasValue)
            {
                filter = filter & Builders<QueueMessage>.Filter.Lt("CreatedAt", to.Value);
            }

            if (string.IsNullOrWhiteSpace(sortColumn))
            {
                // With no sort column the listing falls back to id descending, and sortAscending
                // is overridden even if the caller passed true.
                sortColumn = "id";
                sortAscending = false;
            }
            SortDefinition<QueueMessage> sort = CreateSortDefinition<QueueMessage>(new List<SortField>(1)
                {
                    new SortField
                    {
                        FieldName = sortColumn,
                        IsAscending = sortAscending
                    }
                });
            // Pagination is passed through unchanged to SearchAsync.
            return SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage, filter, sortDefinition: sort, paginationOption: paginationOption);
        }

        /// <summary>
        /// Gets all queued messages for customer
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="maxMessagesToRead">Maximum number of items to read from the message queue. Pass -1 to read all messages</param>
        /// <param name="withLock">If true, the items retrurned will be locked, so they get removed from queue</param>
        /// <param name="schedule">Send the schedule, if we need to fetch the messages only for this schedule</param>
        /// <returns>List of all queue messages</returns>
        public async Task<List<QueueMessage>> GetQueuedMessagesForCustomer(string customerId, int maxMessagesToRead = 1, bool withLock = false, OfficeSchedule schedule = null)
        {
            // The narrower queries run first, and the first one that yields any message decides
            // the result. The general Queued query below only runs when both return nothing.
            var messages = await GetQueuedMessagesInInitialSetupForCustomer(customerId, maxMessagesToRead, withLock).ConfigureAwait(false);
            if (messages.Count > 0)
            {
                return messages;
            }

            messages = await GetQueuedMessagesHavingActivityLogIdSetForCustomer(customerId, maxMessagesToRead, withLock).ConfigureAwait(false);
            if (messages.Count > 0)
            {
                return messages;
            }

            // IsScheduled false keeps scheduled messages out of this fallback. The schedule
            // parameter is not used in this query.
            var searchCriteria = new Dictionary<string, object>(4)
            {
                { "CustomerId", customerId },
                { "Status", $"{ProcessingStatusEnum.Queued}" },
                { "IsScheduled", false }
            };
            if (withLock)
            {
                // Only under withLock are already locked messages skipped, so a plain read also
                // sees messages another worker has claimed.
                searchCriteria.Add("IsLocked", false);
            }

            var filter = CreateFilterDefinition<QueueMessage>(searchCriteria);
            var sort = CreateSortDefinition<QueueMessage>(new List<SortField>(1) { new SortField { FieldName = "id", IsAscending = true } });
            // Ascending id gives the oldest-id messages first. A negative maxMessagesToRead
            // becomes int.MaxValue, so -1 reads every match and 0 is passed as is.
            var queueMessages = await SearchAsync<QueueMessage>(MongoCollectionNames.QueueMessage,
                                                                    filter,
                                                                    sort,
                                                                    new PaginationOption { MaxItemsToFetch = maxMessagesToRead < 0 ? int.MaxValue : maxMessagesToRead })
                                  .ConfigureAwait(false);
            //update all messages as locked, so other threads will not pickup the same message
            if (withLock)
            {
                var messagesToDelete = new List<QueueMessage>();
                foreach (var queueMessage in queueMessages)
                {
                    queueMessage.IsLocked = true;
                    // The lock expiry is the current UTC time plus DefaultLockTimeInMinutes. The
                    // machine name in LockedBy records which host claimed the message.
                    queueMessage.LockedUntil = DateTime.UtcNow.AddMinutes(DefaultLockTimeInMinutes);
                    queueMessage.LockedBy = Environment.MachineName;
                    // A message whose save reports false is not handed out, even though its fields
                    // were already changed in memory.
                    if (!await SaveMessage(queueMessage).ConfigureAwait(false))
                    {
                        messagesToDelete.Add(queueMessage);
                    }
                }

                // Failed messages are removed in a second loop because a List cannot be changed
                // while the foreach above is enumerating it.
                foreach (var queueMessage in messagesToDelete)
                {
                    queueMessages.Remove(queueMessage);
                }
            }

            return queueMessages;
        }

        #endregion Queue Message
    }
}
