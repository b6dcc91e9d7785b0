/*
 * Compatibility entry of a listing template that keeps the raw names-and-values string beside the
 * parsed NameAndValue list its setter rebuilds.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class ListingTemplateCompatibility : BaseModel
    {
        private string _compatibilityNamesAndValues;

        public long CompatibilityId { get; set; }
        public long ListingTemplateId { get; set; }

        /// <summary>
        /// Json.NET skips this string, so JSON carries only CompatibilityValues. Assigning it
        /// replaces that list, but edits to the list never update the string.
        /// </summary>
        [JsonIgnore]
        public string CompatibilityNamesAndValues
        {
            get
            {
                return _compatibilityNamesAndValues;
            }
            set
            {
                _compatibilityNamesAndValues = value;
                CompatibilityValues = Helpers.CreateListOfCompatibilityValues(value);
            }
        }
        public string CompatibilityNotes { get; set; }
        /// <summary>
        /// Starts empty, so it is never null before the string is set.
        /// </summary>
        public List<NameAndValue> CompatibilityValues { get; set; } = [];
    }
}
