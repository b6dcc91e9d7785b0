/*
 * Records that a listing was tweeted from an account, with the tweet's identifier and date.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class ListingTweeted
    {
        public long ListingId { get; set; }
        public string AccountName { get; set; }
        public DateTime DateTweeted { get; set; }
        public string TweetId { get; set; }
    }
}
