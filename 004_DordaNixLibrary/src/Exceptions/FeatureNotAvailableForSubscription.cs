/*
 * Exception that adds nothing beyond passing its message to Exception.
 */
namespace DordaNix.Library.Exceptions;

public class FeatureNotAvailableForSubscription : Exception
{
    public FeatureNotAvailableForSubscription(string message)
        : base(message)
    {
    }
}
