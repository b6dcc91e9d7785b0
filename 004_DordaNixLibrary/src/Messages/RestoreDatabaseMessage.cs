/*
 * Message with no fields; its type is the whole content.
 */
namespace DordaNix.Library.Messages;

public class RestoreDatabaseMessage
{
    public RestoreDatabaseMessage()
    {
    }
}
