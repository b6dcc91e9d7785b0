/*
 * Holds one consignor's contact details, notes and custom fields. The raw CFNamesAndValues string
 * drives the CustomFields list: each assignment rebuilds the list through
 * Helpers.CreateListOfCustomFields, and only the list is written to Newtonsoft JSON.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class Consignor : BaseModel
    {
        #region fields
        private string? _cfNamesAndValues;
        #endregion

        #region Properties
        public long ConsignorId { get; set; }
        /// <summary>
        /// ConsignorName starts as an empty string, so it is not null on a new instance.
        /// </summary>
        public string ConsignorName { get; set; } = string.Empty;
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public string? AddressLine3 { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string? ZipCode { get; set; }
        public string? Country { get; set; }
        public string? Tel01 { get; set; }
        public string? Tel02 { get; set; }
        public string? Email01 { get; set; }
        public string? Email02 { get; set; }
        public string? WebPage { get; set; }

        /// <summary>
        /// BTConsignorId is left out of Newtonsoft JSON in both directions.
        /// </summary>
        [JsonIgnore]
        public long? BTConsignorId { get; set; }
        public string? Notes { get; set; }

        [JsonIgnore]
        public string? CFNamesAndValues
        {
            get => _cfNamesAndValues;
            set
            {
                // Setting CustomFields directly leaves this string unchanged, and deserialized
                // JSON fills only the list.
                _cfNamesAndValues = value;
                CustomFields = Helpers.CreateListOfCustomFields(value);
            }
        }
        public List<NameAndValue>? CustomFields { get; set; }
        #endregion
    }
}
