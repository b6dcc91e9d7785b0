/*
 * Holds a named group of custom fields. The CustomFields list starts empty rather than null, so
 * callers can add to it without a null check.
 */
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.Models
{
    public class CustomFieldGroup : BaseModel
    {
        #region Properties
        public string? CFGroupName { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateLastUpdated { get; set; }
        public List<CustomFieldData> CustomFields { get; set; } = new List<CustomFieldData>();
        #endregion Properties
    }
}
