namespace DordaNix.Library.Api.Requests
{
    public class FeedbackAutomationRuleRequest
    {
        public bool AfterReceivingPositiveFeedback { get; set; }
        public string[] Comments { get; set; }
        public bool LeaveAutomaticFeedback { get; set; }
    }
}
