/*
 * Maps system and user folder ids to counts, plus an optional time of the last count update.
 */
namespace DordaNix.Library.Api.Responses
{
    public class GetFolderCountsResponse
    {
        public Dictionary<long, long> SystemFolderCountsByFolderId { get; set; } = [];
        public Dictionary<long, long> UserFolderCountsByFolderId { get; set; } = [];
        public DateTime? CountsLastUpdatedOn { get; set; }
    }
}
