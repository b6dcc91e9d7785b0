using System.Collections.Generic;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models.Shared
{
    /// <summary>
    /// Describes one property of a document as a column of a grid, an export sheet or a search.
    /// </summary>
    public class ColumnProperty
    {
        public ColumnProperty()
        {
        }

        public ColumnProperty(DocumentTypeEnum documentType)
        {
            DocumentType = documentType;
        }

        public DocumentTypeEnum DocumentType { get; set; }
        public string PropertyName { get; set; } = string.Empty;
        public string ColumnTitle { get; set; } = string.Empty;
        public string? ExcelColumnName { get; set; }
        public DataTypeEnum DataType { get; set; }
        public List<NameAndValue>? AvailableValues { get; set; }
        public bool IsAvailableInGridLayout { get; set; }
        public bool IsSearchable { get; set; }
        public bool IsSortable { get; set; }
        public bool IsHidden { get; set; }
        public int DisplayIndex { get; set; }
    }
}
