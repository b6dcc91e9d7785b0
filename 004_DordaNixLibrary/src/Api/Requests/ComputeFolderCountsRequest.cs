using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class ComputeFolderCountsRequest
    {
        public FolderTypeEnum FolderType { get; set; }
        public bool IsUserInitiated { get; set; }
    }
}
