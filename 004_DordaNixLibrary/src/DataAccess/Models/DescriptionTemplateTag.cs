/*
 * Describes a named tag for description templates, with its text and optional HTML; Newtonsoft
 * JSON skips IsSystem in both directions.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class DescriptionTemplateTag : BaseModel
    {
        public string TagName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string? HTMLContent { get; set; }
        [JsonIgnore]
        public bool IsSystem { get; set; }

        public DescriptionTemplateTag(string tagName, string description, string htmlContent, bool isSystem)
        {
            this.TagName = tagName;
            this.Description = description;
            this.HTMLContent = htmlContent;
            this.IsSystem = isSystem;
        }

        /// <summary>
        /// Leaves TagName and Description as empty strings rather than null, and gives Newtonsoft
        /// an empty object to fill property by property.
        /// </summary>
        public DescriptionTemplateTag()
        {
        }
    }
}
