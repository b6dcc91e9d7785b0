/*
 * Message with a read-only view type, plus a name and a new-or-changed flag that stay settable
 * after construction.
 */
using DordaNix.Library.Types;

namespace DordaNix.Library.Messages;

public class LayoutCreatedOrChangedMessage
{
    public ViewTypeEnum ViewType { get; }

    public string Name { get; set; }

    public bool IsNew { get; set; }

    public LayoutCreatedOrChangedMessage(ViewTypeEnum viewType, string name, bool isNew)
    {
        this.ViewType = viewType;
        Name = name;
        IsNew = isNew;
    }
}
