namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// Errors in the input or state of a queue message that the user can correct, as opposed to a CodingError.
    /// </summary>
    public class UserError : BaseModel
    {
        public DateTime DateCreated { get; set; } = DateTime.UtcNow;
        public QueueMessage? InputData { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
    }
}
