/*
 * Holds one product record with listing text, identifiers, package sizes and image paths, plus
 * custom fields kept in two linked forms. Assigning the raw CFNamesAndValues string rebuilds the
 * CustomFields list through Helpers.CreateListOfCustomFields, and only the list is written by
 * Newtonsoft JSON.
 */
using Newtonsoft.Json;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    public class AmznProduct : BaseModel
    {
        #region fields
        private string? _cfNamesAndValues;
        #endregion
        #region Properties
        public long ProductId { get; set; }
        public string? Sku { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? Bullet1 { get; set; }
        public string? Bullet2 { get; set; }
        public string? Bullet3 { get; set; }
        public string? Bullet4 { get; set; }
        public string? Bullet5 { get; set; }
        public string? Platinum1 { get; set; }
        public string? Platinum2 { get; set; }
        public string? Platinum3 { get; set; }
        public string? Platinum4 { get; set; }
        public string? Platinum5 { get; set; }
        public string? Keyword1 { get; set; }
        public string? Keyword2 { get; set; }
        public string? Keyword3 { get; set; }
        public string? Keyword4 { get; set; }
        public string? Keyword5 { get; set; }
        public string? GenericKeywords { get; set; }
        public string? MeasurementSystem { get; set; }
        public decimal? PackageLength { get; set; }
        public decimal? PackageWidth { get; set; }
        public decimal? PackageHeight { get; set; }
        public decimal? WeightMajor { get; set; }
        public decimal? WeightMinor { get; set; }
        public string? ASIN { get; set; }
        public string? UPC { get; set; }
        public string? ISBN { get; set; }
        public string? ISBN_13 { get; set; }
        public string? EAN { get; set; }
        public string? Brand { get; set; }
        public string? MPN { get; set; }
        public string? Mfg { get; set; }

        public string? StorageLocationBin { get; set; }
        /// <summary>
        /// The counts and the path strings are separate properties, and nothing here keeps
        /// NumOfLocalPaths or NumOfUploadedPaths in step with LocalPaths or UploadedPaths.
        /// </summary>
        public int NumOfLocalPaths { get; set; }
        public int NumOfUploadedPaths { get; set; }
        public string? LocalPaths { get; set; }
        public string? UploadedPaths { get; set; }

        [JsonIgnore]
        public string? CFNamesAndValues
        {
            get => _cfNamesAndValues;
            // Each assignment replaces CustomFields with a list built from the new string and
            // discards any list set earlier. Setting CustomFields directly does not update this
            // string.
            set
            {
                _cfNamesAndValues = value;
                CustomFields = Helpers.CreateListOfCustomFields(value);
            }
        }
        /// <summary>
        /// The string is skipped by JSON, so deserializing fills this list but leaves
        /// CFNamesAndValues unset.
        /// </summary>
        public List<NameAndValue>? CustomFields { get; set; }

        public DateTime CreatedAt { get; set; }
        public DateTime LastUpdatedAt { get; set; }

        public bool IsImported { get; set; }
        #endregion Properties
    }
}
