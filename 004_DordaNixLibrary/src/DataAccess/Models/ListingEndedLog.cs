/*
 * Log entry for an ended eBay item with quantity sold and a message; EndTime is always set, while
 * EndedAt is nullable and stays null until assigned.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingEndedLog : BaseModel
    {
        public long LogId { get; set; }
        public string eBayItemId { get; set; }
        public int QuantitySold { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime? EndedAt { get; set; }
        public string Message { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
