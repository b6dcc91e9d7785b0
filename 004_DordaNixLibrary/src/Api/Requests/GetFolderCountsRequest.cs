using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class GetFolderCountsRequest
    {
        public string eBayUserId { get; set; }
        public FolderTypeEnum FolderType { get; set; }
        public string Site { get; set; }
    }
}
