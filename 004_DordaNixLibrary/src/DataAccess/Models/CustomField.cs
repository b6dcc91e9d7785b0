/*
 * Holds one custom field definition with its type, name, display name, default value, creation
 * time and optional update time.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class CustomField : BaseModel
    {
        #region Properties
        public string? CFType { get; set; }
        public string? CFName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateLastUpdated { get; set; }
        public string? CFDisplayName { get; set; }
        public string? DefaultValue { get; set; }
        #endregion Properties
    }
}
