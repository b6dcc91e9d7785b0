using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    public class BulkEditField
    {
        public BulkEditField(string propertyName)
        {
            PropertyName = propertyName;
        }

        public TextFieldChangeOption ChangeOption { get; set; }
        public bool? MatchCase { get; set; }
        public string NewValue { get; set; }
        public List<string> NewValues { get; set; } = new List<string>();
        public PriceChangeModeEnum? PriceChangeMode { get; set; }
        public string PropertyName { get; set; }
        public QuantityChangeModeEnum? QuantityChangeMode { get; set; }
        public ReplacementModeEnum? ReplacementMode { get; set; }
        public string TextToReplace { get; set; }
        public string TextToSearch { get; set; }
    }
}
