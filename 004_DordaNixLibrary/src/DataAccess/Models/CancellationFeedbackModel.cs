namespace DordaNix.Library.DataAccess.Models
{
    public class CancellationFeedbackModel : BaseModel
    {
        public string? CancelationReason { get; set; }
        public string? Comments { get; set; }
        public string? StripeSubscriptionId { get; set; }
    }
}
