/*
 * Signal message with no fields; only its type is meaningful.
 */
namespace DordaNix.Library.Messages;

public class ListOfeBayAccountsChangedMessage
{
    public ListOfeBayAccountsChangedMessage()
    {
    }
}
