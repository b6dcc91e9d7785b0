using System;
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// A unit of background work: saved in the db (when IsSavedInDb) and sent to the queue while Queued.
    /// The fields below carry the inputs of the different message types.
    /// </summary>
    public class QueueMessage : BaseModel
    {
        public string MessageType { get; set; } = string.Empty;
        public string RunTimeEnvironment { get; set; } = string.Empty;
        public string Status { get; set; } = $"{ProcessingStatusEnum.Queued}";
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? ProcessingStartTime { get; set; }
        public DateTime? ProcessingEndTime { get; set; }
        public int RetryCount { get; set; }

        public string? ActivityLogId { get; set; }
        public string? ParentMessageId { get; set; }
        public string? RootMessageId { get; set; }
        public bool IsSavedInDb { get; set; }
        public bool IsUserInitiated { get; set; }
        public bool IsNewAccount { get; set; }
        public bool IsInInitialSetup { get; set; }
        public bool CheckForValidSubscription { get; set; } = true;
        public bool IsCustomerInTrialPeriod { get; set; }
        public bool IsScheduled { get; set; }
        public bool Hide { get; set; }
        /// <summary>
        /// A desktop message is run only by the computer that created it.
        /// </summary>
        public bool ProcessOnlyOnCreationComputer { get; set; }
        public string CreationComputerName { get; set; } = Environment.MachineName;

        public bool IsLocked { get; set; }
        public string? LockedBy { get; set; }
        public DateTime? LockedUntil { get; set; }

        public bool IsTemplate { get; set; }
        public long? ListingId { get; set; }
        public int? PageNumber { get; set; }
        public int? TotalNumberOfPages { get; set; }
        public string eBayUserId { get; set; } = string.Empty;
        public string Site { get; set; } = string.Empty;
        public string eBayItemId { get; set; } = string.Empty;
        public List<string>? eBayItemIds { get; set; }
        public string? OrderId { get; set; }
        public string? OrderLineItemId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? StartDateFrom { get; set; }
        public DateTime? StartDateTo { get; set; }
        public DateTime? EndDateFrom { get; set; }
        public DateTime? EndDateTo { get; set; }
        public DateTime? ModifiedDateFrom { get; set; }
        public DateTime? ModifiedDateTo { get; set; }
        public string? EndReasonCode { get; set; }
        public string? MapName { get; set; }
        public string? FileURL { get; set; }
        public string? CategoryId { get; set; }
        public bool ImportEndedListingsAlso { get; set; }
        public long? ConsignorId { get; set; }
        public bool? OnlyPaidConsignors { get; set; }
        public bool ProcessEndedListings { get; set; }
        public List<BulkEditField>? BulkEditFields { get; set; }
        public List<string>? ListOfItemsToImport { get; set; }
        public long? RuleId { get; set; }
        public string? MemberMessageId { get; set; }
        public string? ReplyToMemberMessage { get; set; }
        public string? CommentType { get; set; }
        public string? CommentText { get; set; }
        public bool UnconditionalRefresh { get; set; }
        public List<string>? CustomerIds { get; set; }
        public string? Subject { get; set; }
        public string? MessageBody { get; set; }
        public bool IsHtml { get; set; }
        public FolderTypeEnum? ComputeCountsForFolderType { get; set; }

        public List<string> Errors { get; set; } = new List<string>();
        public List<string> InfoMessages { get; set; } = new List<string>();
        public List<string> DebugMessages { get; set; } = new List<string>();
        public List<string> ApiCalls { get; set; } = new List<string>();

        public QueueMessage()
        {
        }

        public QueueMessage(string customerId, MessageTypeEnum messageType)
            : this(customerId, $"{UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId)}", messageType)
        {
        }

        public QueueMessage(string customerId, string runTimeEnvironment, MessageTypeEnum messageType)
        {
            // CustomerId goes before Type, so PartitionKey gets the customer prefix.
            CustomerId = customerId;
            Type = nameof(QueueMessage);
            RunTimeEnvironment = runTimeEnvironment;
            MessageType = $"{messageType}";
        }
    }
}
