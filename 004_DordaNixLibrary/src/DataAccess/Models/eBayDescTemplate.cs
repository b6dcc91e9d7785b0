/*
 * Describes a template in a group; ImageURL and TemplateXML carry [JsonIgnore], so Newtonsoft.Json
 * skips them and they are not kept in serialized form.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayDescTemplate : BaseModel
{
	public string SiteId { get; set; } = string.Empty;

	public string GroupId { get; set; } = string.Empty;

	public string Name { get; set; } = string.Empty;

	public int TemplateId { get; set; }

	[JsonIgnore]
	public string ImageURL { get; set; }

	[JsonIgnore]
	public string TemplateXML { get; set; }
}
