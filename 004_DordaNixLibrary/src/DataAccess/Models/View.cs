/*
 * A saved view of a given type with its name, system flag, frozen column count and column list.
 * IsPublic and CreatedBy are JsonIgnore, so Json.NET neither writes nor reads them.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class View : BaseModel
    {
        public bool IsSystem { get; set; }

        [JsonIgnore]
        public bool IsPublic { get; set; }

        [JsonIgnore]
        public string CreatedBy { get; set; }
        public string ViewType { get; set; } = string.Empty;
        public string ViewName { get; set; } = string.Empty;
        public int? NumOfFrozenColumns { get; set; }
        public List<ViewColumn> Columns { get; set; } = new List<ViewColumn>();
    }
}
