/*
 * Lists event names; SignUpButtonClicked is the only member, value 0.
 */
namespace SharedUserInterface.Helpers;

public enum GoogleEvents
{
    SignUpButtonClicked
}
