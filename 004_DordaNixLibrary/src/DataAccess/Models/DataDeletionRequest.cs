namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Holds a user's request to delete data; DateProcessed stays null until the request has been
    /// handled.
    /// </summary>
    public class DataDeletionRequest : BaseModel
    {
        public string? eBayUserId { get; set; }

        public string? eBayUserName { get; set; }

        public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

        public DateTime? DateProcessed { get; set; }
    }
}
