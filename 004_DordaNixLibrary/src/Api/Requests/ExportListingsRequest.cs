using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.Api.Requests
{
    public class ExportListingsRequest
    {
        public List<ColumnProperty> ColumnsToExport { get; set; }
        public bool ExportAsSingleFile { get; set; }
        public bool ExportCompatibilities { get; set; }
        public bool ExportConditionDescriptors { get; set; }
        public bool ExportItemSpecifics { get; set; }
        public bool ExportPictures { get; set; }
        public bool ExportVariations { get; set; }
        public bool IsDesktop { get; set; }
        public bool IsTemplate { get; set; }
        public List<long> ListingIds { get; set; }
        public bool ProcessAllEligible { get; set; }
        public string Query { get; set; }
    }
}
