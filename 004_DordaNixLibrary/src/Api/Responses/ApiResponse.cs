/*
 * Response envelope for list queries. It adds column layout, paging size, sorting, folder context
 * and per-folder document counts to the error, status and data fields inherited from
 * BaseApiResponse.
 */
using DordaNix.Library.DataAccess.Models.Shared;
using System.Collections.Generic;

namespace DordaNix.Library.Api.Responses
{
    public class ApiResponse : BaseApiResponse
    {
        public List<ColumnProperty> ColumnProperties { get; set; } = new List<ColumnProperty>();
        public int PageSize { get; set; }

        /// <summary>
        /// Derived rather than stored: it is true exactly when the inherited Errors dictionary is
        /// null or empty, so adding any error key flips it to false.
        /// </summary>
        public bool IsSuccessful => !HasErrors;
        public string Query { get; set; }

        public long? FolderId { get; set; }

        public bool IsSystemFolder { get; set; }

        public string SortColumn { get; set; }

        public bool SortAscending { get; set; }

        /// <summary>
        ///  Added for WL Online compatibility
        /// </summary>
        public string eBayUserId { get; set; }

        public string Site { get; set; }

        /// <summary>
        ///  YYYY-MM-DD HH:mm:ss UTC
        /// </summary>
        public DateTime? CountsLastUpdatedOn { get; set; }

        public Dictionary<long, long> SystemFolderCountsByFolderId { get; set; } = new Dictionary<long, long>();

        public Dictionary<long, long> UserFolderCountsByFolderId { get; set; } = new Dictionary<long, long>();

        /// <summary>
        /// Name of cosmos view, where results were sourced from
        /// </summary>
        public string ViewName { get; internal set; }
    }
}
