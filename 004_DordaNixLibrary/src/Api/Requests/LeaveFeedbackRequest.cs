namespace DordaNix.Library.Api.Requests
{
    public class LeaveFeedbackRequest
    {
        public string CommentText { get; set; }
        public string CommentType { get; set; }
    }
}
