/*
 * Describes automatic feedback settings; both switches default to off, and Comments stays unset
 * until assigned.
 */
using System.ComponentModel.DataAnnotations;

namespace DordaNix.Library.Api.Responses
{
    public class FeedbackAutomationRuleResponse
    {
        public bool LeaveAutomaticFeedback { get; set; } = false;
        public bool AfterReceivingPositiveFeedback { get; set; } = false;

        [MinLength(1), MaxLength(10)]
        public string[] Comments { get; set; }
    }
}
