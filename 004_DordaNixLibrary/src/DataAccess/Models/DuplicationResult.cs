namespace DordaNix.Library.DataAccess.Models
{
    public class DuplicationResult
    {
        public string ErrorMessage { get; set; }
        public bool IsTemplate { get; set; }
        public long NewListingId { get; set; }
        public long OriginalListingId { get; set; }
    }
}
