/*
 * Message with one init-only flag, fixed once the constructor has set it.
 */
namespace DordaNix.Library.Messages;
public class IsInInitialSetupMessage
{
    public bool IsInInitialSetup { get; init; }

    public IsInInitialSetupMessage(bool isInInitialSetup)
    {
        IsInInitialSetup = isInInitialSetup;
    }
}
