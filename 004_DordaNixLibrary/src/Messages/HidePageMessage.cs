/*
 * Message with one settable flag, initialised by its constructor.
 */
namespace DordaNix.Library.Messages;
public class HidePageMessage
{
    public bool Hide { get; set; }

    public HidePageMessage(bool hide)
    {
        Hide = hide;
    }
}
