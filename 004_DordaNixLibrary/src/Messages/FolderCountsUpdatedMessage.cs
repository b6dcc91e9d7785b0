/*
 * Immutable message carrying one FolderTypeEnum value, set only by its constructor.
 */
using DordaNix.Library.Types;

namespace DordaNix.Library.Messages;

public class FolderCountsUpdatedMessage
{
    public FolderTypeEnum FolderType { get; }

    public FolderCountsUpdatedMessage(FolderTypeEnum folderType)
    {
        FolderType = folderType;
    }
}
