/*
 * A plain exception type with no members of its own; its three constructors pass message and inner
 * exception straight to Exception.
 */
using System;

namespace DordaNix.Library.Exceptions;

public class SubscriptionUpgradeRequiredException : Exception
{
    public SubscriptionUpgradeRequiredException() { }
    public SubscriptionUpgradeRequiredException(string message) : base(message) { }
    public SubscriptionUpgradeRequiredException(string message, Exception innerException) : base(message, innerException) { }
}
