namespace DordaNix.Library.DataAccess.Models
{
    public class QuantitySoldForListing : BaseModel
    {
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public bool IsProcessed { get; set; }
        public long ListingId { get; set; }
        public DateTime ProcessedAt { get; set; }
        public string ProcessingResult { get; set; }
        public int QtySold { get; set; }
    }
}
