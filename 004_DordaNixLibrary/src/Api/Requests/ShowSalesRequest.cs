using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class ShowSalesRequest
    {
        public List<ColumnProperty> ColumnProperties { get; set; }
        public string ContinuationToken { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public string eBaySiteId { get; set; }
        public string eBayUserId { get; set; }
        public long? FolderId { get; set; }
        public bool? IncludeArchived { get; set; }
        public bool IsRuleBasedFolder { get; set; }
        public bool? IsSystemFolder { get; set; }
        public bool IsSystemView { get; set; }
        public int MaxItemsToFetch { get; set; }
        public int PageNumber { get; set; }
        public SearchModel SearchParams { get; set; }
        public bool SortAscending { get; set; }
        public string SortColumn { get; set; }
        public List<int> StatusIds { get; set; }
        public string ViewName { get; set; }
    }
}
