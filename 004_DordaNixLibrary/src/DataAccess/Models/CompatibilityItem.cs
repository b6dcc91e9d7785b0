namespace DordaNix.Library.DataAccess.Models
{
    public class CompatibilityItem
    {
        public long CompatibilityId { get; set; }
        public string KType { get; set; }
        public string Notes { get; set; }
        public string PropertyValue1 { get; set; }
        public string PropertyValue10 { get; set; }
        public string PropertyValue2 { get; set; }
        public string PropertyValue3 { get; set; }
        public string PropertyValue4 { get; set; }
        public string PropertyValue5 { get; set; }
        public string PropertyValue6 { get; set; }
        public string PropertyValue7 { get; set; }
        public string PropertyValue8 { get; set; }
        public string PropertyValue9 { get; set; }
    }
}
