namespace DordaNix.Library.DataAccess.Models
{
    public class StripeSubscription : BaseModel
    {
        public DateTime Created { get; set; }
        public string Interval { get; set; }
        public int Interval_Count { get; set; }
        public bool Livemode { get; set; }
        public string Plan { get; set; }
        public string Status { get; set; }
    }
}
