/*
 * Stores a description template with title and HTML body; Newtonsoft skips BTTemplateId when
 * reading and writing JSON.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class DescriptionTemplate : BaseModel
    {
        public long TemplateId { get; set; }
        public string? Title { get; set; }
        public string? HTMLContent { get; set; }
        [JsonIgnore]
        public long? BTTemplateId { get; set; }
    }
}
