/*
 * Plain data holders for a transfer run. TransferSummary carries run-wide settings, the start
 * time, total seconds and an error message, plus a list of TransferLogRecord entries with
 * per-table read, transferred, error and timing counts.
 */
using System.Collections.Generic;

namespace WLDesktopApp.Helpers
{
    public class TransferLogRecord
    {
        public string TableName { get; set; }
        public string DocumentType { get; set; }
        /// <summary>
        /// Only code in the same assembly can set this.
        /// </summary>
        public string PartitionKey { get; internal set; }
        public int NumRead { get; set; }
        public int NumTransferred { get; set; }
        public long CountInDb { get; set; }
        public int NumErrors { get; set; }
        public double TimeTakenInSecs { get; set; }
        public string LastErrorMessage { get; set; }
    }

    public class TransferSummary
    {
        public string CustomerId { get; set; } = string.Empty;
        public string DatabaseName { get; set; } = string.Empty;
        public int BatchSize { get; set; }
        /// <summary>
        /// Nullable, so null can stand for no throughput value given.
        /// </summary>
        public int? Throughput { get; set; }
        public System.DateTime StartTime { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Starts as an empty list, so records can be added without first creating it.
        /// </summary>
        public List<TransferLogRecord> LogRecords { get; set; } = new List<TransferLogRecord>();
        public double TotalTimeInSecsForTransfer { get; set; }
    }
}
