/*
 * Records one run of an activity: who ran it and on which machine, its timing and outcome, the
 * queue messages and background tasks involved, and the errors, API calls, inputs and
 * informational messages gathered along the way. Every collection starts empty, so callers can
 * append without null checks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models
{
    public class ActivityLog : BaseModel
    {
        public string ActivityType { get; set; }

        public bool IsUserInitiated { get; set; }

        public string ComputerName { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public long CountOfQueueMessages { get; set; }

        public List<string> QueueMessageIds { get; set; } = new List<string>();

        public bool IsSuccessful { get; set; }

        public DateTime? CreatedAt { get; set; }

        /// <summary>
        /// Time when the task starts executing
        /// </summary>
        public DateTime? ProcessingStartTime { get; set; } = DateTime.UtcNow;

        public DateTime? ProcessingEndTime { get; set; }

        public string Status { get; set; }

        public bool IsCompleted { get; set; }

        public bool HasErrors { get; set; }

        public List<QueueMessage> BackgroundTasks { get; set; } = new List<QueueMessage>();

        public List<string> Errors { get; set; } = new List<string>();

        public List<string> ApiCalls { get; set; } = new List<string>();

        /// <summary>
        /// This is a public field rather than a property, and Newtonsoft.Json still serializes
        /// public fields by default.
        /// </summary>
        public Dictionary<string, object> InputData = new Dictionary<string, object>();

        public List<string> InfoMessages { get; set; } = new List<string>();

        public ActivityLog() { }

        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor. A deserialized log therefore
        /// first gets the current UTC time and the deserializing machine's name and user, and any
        /// matching JSON values are then written over them.
        /// </summary>
        [JsonConstructor]
        public ActivityLog(string activityType, string customerId)
        {
            this.ActivityType = activityType;
            this.CustomerId = customerId;
            this.CreatedAt = DateTime.UtcNow;
            this.IsSuccessful = false;
            this.IsUserInitiated = true;
            this.ComputerName = Environment.MachineName;
            this.UserName = Environment.UserName;
        }

        /// <summary>
        /// Stores the enum member's name as the activity type string.
        /// </summary>
        public ActivityLog(ActivityTypeEnum activityType, string customerId) : this(activityType.ToString(), customerId)
        {
        }
    }
}
