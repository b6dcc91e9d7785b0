/*
 * Signal message without data; its type alone identifies the event.
 */
namespace DordaNix.Library.Messages;

public class ListOfFoldersChangedMessage
{
    public ListOfFoldersChangedMessage()
    {
    }
}
