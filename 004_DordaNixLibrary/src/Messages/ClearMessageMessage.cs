/*
 * Empty signal message; holding no data, it is identified by its type alone.
 */
namespace DordaNix.Library.Messages;

public class ClearMessageMessage
{
    public ClearMessageMessage()
    {
    }
}
