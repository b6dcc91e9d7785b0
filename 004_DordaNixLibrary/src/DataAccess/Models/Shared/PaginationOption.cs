namespace DordaNix.Library.DataAccess.Models.Shared
{
    /// <summary>
    /// Paging of a query: page size (0 or less fetches all), page number (from 1) or a continuation token.
    /// </summary>
    public class PaginationOption
    {
        public int MaxItemsToFetch { get; set; }
        public int PageNumber { get; set; } = 1;
        public string? ContinuationToken { get; set; }
        public string? ContinuationOrLastWatermark { get; set; }

        /// <summary>
        /// A new option each time that fetches every item, so callers may change it freely.
        /// </summary>
        public static PaginationOption MaxPaginationOption => new PaginationOption { MaxItemsToFetch = -1 };
    }
}
