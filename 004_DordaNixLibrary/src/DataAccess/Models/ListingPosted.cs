/*
 * Records that a listing was posted under an account, with the post's identifier and date.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingPosted
    {
        public long ListingId { get; set; }
        public string AccountName { get; set; }
        public DateTime DatePosted { get; set; }
        public string PostId { get; set; }
    }
}
