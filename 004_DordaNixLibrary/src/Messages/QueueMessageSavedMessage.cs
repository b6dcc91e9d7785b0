/*
 * Completely empty class used as a message; it has no members.
 */
namespace DordaNix.Library.Messages;

public class QueueMessageSavedMessage
{
}
