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

        /// <summary>
        /// The positional form used by the column lists. The meaning of each argument is read from
        /// the callers: toolTip, isNumeric, defaultValue and isMultiValued are passed by them but
        /// read nowhere, so they are not kept.
        /// </summary>
        public ColumnProperty(DocumentTypeEnum documentType, string propertyName, string? columnTitle, string? toolTip,
            bool isNumeric, bool isAvailableInBulkEdit, object? defaultValue, string? excelColumnName, DataTypeEnum dataType,
            bool isMultiValued, bool isSortable, bool isAvailableInGridLayout, bool isSearchable, bool isHidden,
            bool isCustomField, bool isNotAneBayField, BulkEditGroupEnum bulkEditGroup = BulkEditGroupEnum.CommonFields,
            List<NameAndValue>? availableValues = null, bool isMandatory = false)
        {
            DocumentType = documentType;
            PropertyName = propertyName;
            ColumnTitle = columnTitle ?? string.Empty;
            ExcelColumnName = excelColumnName;
            DataType = dataType;
            IsAvailableInBulkEdit = isAvailableInBulkEdit;
            IsSortable = isSortable;
            IsAvailableInGridLayout = isAvailableInGridLayout;
            IsSearchable = isSearchable;
            IsHidden = isHidden;
            IsCustomField = isCustomField;
            IsNotAneBayField = isNotAneBayField;
            BulkEditGroup = bulkEditGroup;
            AvailableValues = availableValues;
            IsMandatory = isMandatory;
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
        public bool IsAvailableInBulkEdit { get; set; }
        public bool IsCustomField { get; set; }
        public bool IsNotAneBayField { get; set; }
        public bool IsMandatory { get; set; }
        public BulkEditGroupEnum BulkEditGroup { get; set; }
    }
}
