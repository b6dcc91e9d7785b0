using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class ShowListingsRequest
    {
        public List<ColumnProperty> ColumnProperties { get; set; }
        public string ContinuationToken { get; set; }
        public string eBayUserId { get; set; }
        public long? FolderId { get; set; }
        public bool? IncludeArchived { get; set; }
        public bool IsRuleBasedFolder { get; set; }
        public bool IsSystemFolder { get; set; }
        public bool IsSystemView { get; set; }
        public bool IsTemplate { get; set; }
        public int MaxItemsToFetch { get; set; }
        public int PageNumber { get; set; }
        public SearchModel SearchParams { get; set; }
        public string Site { get; set; }
        public bool SortAscending { get; set; }
        public string SortColumn { get; set; }
        public string ViewName { get; set; }
    }
}
