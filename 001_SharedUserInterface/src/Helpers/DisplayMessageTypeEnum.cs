/*
 * Lists message kinds, valued 0 to 3 in declared order.
 */
namespace SharedUserInterface.Helpers;

public enum DisplayMessageTypeEnum
{
    Info,
    Warning,
    Success,
    Error
}
