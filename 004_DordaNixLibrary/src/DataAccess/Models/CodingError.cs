namespace DordaNix.Library.DataAccess.Models
{

    /// <summary>
    /// Stores one failure of a named use case with its input and errors; the use case name can only
    /// be set through the constructor.
    /// </summary>
    public class CodingError : BaseModel
    {
        // We'd consider creating a subclass in the future for different usecases if it adds value.
        public CodingError(string useCaseName)
        {
            this.UseCaseName = useCaseName;
        }


        public DateTime DateCreated { get; set; } = DateTime.UtcNow;
        public string UseCaseName { get; }
        public QueueMessage? InputData { get; set; }
        /// <summary>
        /// Only code in the same assembly can set the stack trace.
        /// </summary>
        public string? StackTrace { get; internal set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
