/*
 * Holds a named CSV column mapping: each map carries creation and update times, a usage tag and a
 * list of external-to-internal column name pairs.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class CSVMap : BaseModel
    {
        public DateTime DateCreated { get; set; }
        public DateTime DateLastUpdated { get; set; }
        public string MapName { get; set; } = string.Empty;
        public string Usage { get; set; } = string.Empty;
        public List<CSVMappedColumn> MappedColumns { get; set; } = new List<CSVMappedColumn>();
    }

    public class CSVMappedColumn
    {
        /// <summary>
        /// Excluded from Json.NET output and input, so a serialized map lists its columns without
        /// repeating the map's name on each one.
        /// </summary>
        [JsonIgnore]
        public string MapName { get; set; }
        public string ExternalColumnName { get; set; }
        public string InternalColumnName { get; set; }
    }
}
