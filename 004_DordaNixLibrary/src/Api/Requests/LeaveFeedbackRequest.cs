namespace DordaNix.Library.Api.Requests
{
    public class LeaveFeedbackRequest
    {
        public string CommentText { get; set; }
        public string CommentType { get; set; }
        public string OrderLineItemId { get; set; }
        public string ItemId { get; set; }
        public string TransactionId { get; set; }
        public string TargetUser { get; set; }
    }
}
