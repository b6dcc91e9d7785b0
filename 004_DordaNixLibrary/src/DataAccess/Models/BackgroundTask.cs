namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// The last invocation of a named timer task of a customer, with the history of its runs.
    /// </summary>
    public class BackgroundTask : BaseModel
    {
        public string TaskName { get; set; } = string.Empty;
        public DateTime LastInvocationTime { get; set; }
        public double TimeTakenInMills { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ComputerName { get; set; }
        public string? OperatingSystem { get; set; }
        public List<BackgroundTaskHistory> History { get; set; } = new List<BackgroundTaskHistory>();
    }

    /// <summary>
    /// One run of a background task.
    /// </summary>
    public class BackgroundTaskHistory
    {
        public DateTime LastInvocationTime { get; set; }
        public double TimeTakenInMills { get; set; }
        public string? ErrorMessage { get; set; }
        public string? ComputerName { get; set; }
        public string? OperatingSystem { get; set; }
    }
}
