namespace DordaNix.Library.DataAccess.Models;

public class Job : BaseModel
{
    public string? JobId { get; set; } // Represents the unique identifier for the job

    public string? InputFileReferenceId { get; set; } // Represents the file reference ID for the input file of the job. Not used anymore because we provide our own ref ids when creating upload task

    public string? eBayUserId { get; set; } // Represents the user ID associated with the job

    /// <summary>
    /// Nullable: no limit is stored when unset.
    /// </summary>
    public long? MaxFileSize { get; set; } // Represents the maximum file size allowed for the job

    public string? UUID { get; set; } // Represents the UUID for the job created by the client on a per-call basis

    public string? JobType { get; set; } // Represents the type of job

    public string? JobStatus { get; set; } // Represents the status of the job

    /// <summary>
    /// Not nullable, so an unset time is DateTime.MinValue.
    /// </summary>
    public DateTime CreationTime { get; set; } // Represents the creation time of the job

    public DateTime? CompletionTime { get; set; } // Represents the completion time of the job

    public int? ErrorCount { get; set; } // Represents the number of errors encountered during the PreProcessingt of the job

    /// <summary>
    /// decimal, so the percentage is kept without binary rounding.
    /// </summary>
    public decimal? PercentComplete { get; set; } // Represents the percentage of completion for the job

    public string? FileReferenceId { get; set; } // Represents the file reference ID for the job

    public string? ResponseFileName { get; set; } // Represents the name of the response file for the job

    public DateTime? ResponseFileDownloadedAt { get; set; } // Represents the date and time when the response file was downloaded

    public DateTime? ResponseFileProcessingStartTime { get; set; } // Represents the start time of the response file Post-Processing

    public DateTime? ResponseFileProcessingEndTime { get; set; } // Represents the end time of the response file Post-Processing

    public string? InputCSVFileName { get; set; } // Represents the name of the input CSV file for the job

    /// <summary>
    /// long? lets an unknown row count differ from zero.
    /// </summary>
    public long? NbrOfRowsInInputCSVFile { get; set; } // Represents the number of rows in the input CSV file for the job

    public DateTime? StartTime { get; set; } // Represents the start time of the job

    public string? SiteId { get; set; } // Represents the ID of the site where the job is being executed
}
