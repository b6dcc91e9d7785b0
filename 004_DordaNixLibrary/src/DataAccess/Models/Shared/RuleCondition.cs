using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models.Shared
{
    public class RuleCondition
    {
        public DataTypeEnum DataType { get; set; }
        public string EndingFieldValue { get; set; }
        public string FieldName { get; set; }
        public OperationEnum Operator { get; set; }
        public string StartingFieldValue { get; set; }
        public bool CaseSensitiveSearch { get; set; }
    }
}
