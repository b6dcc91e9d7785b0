/*
 * Feedback kinds; Positive is value zero, so an unset field reads Positive.
 */
namespace SharedUserInterface.Shared
{
    public enum FeedbackTypeEnum
    {
        Positive,
        Negative,
        Neutral
    }
}
