/*
 * Holds one automatic listing rule with its schedule: a start time, an optional end time, a run
 * interval in days and the next time it is due.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AutoListRule : BaseModel
    {
        #region Properties
        public long RuleId { get; set; }
        public string RuleName { get; set; } = string.Empty;
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// The interval is a whole number of days, and nothing here rejects zero or negative
        /// values.
        /// </summary>
        public long ExecutionIntervalInDays { get; set; }
        public bool IsDisabled { get; set; }
        public DateTime NextExecutionTime { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public long SequenceNumber { get; set; }
        #endregion Properties
    }
}
