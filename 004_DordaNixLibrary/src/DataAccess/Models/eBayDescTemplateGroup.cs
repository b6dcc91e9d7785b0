/*
 * Names a template group for a site with three strings, each null until set.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayDescTemplateGroup : BaseModel
{
	public string SiteId { get; set; }

	public string GroupId { get; set; }

	public string GroupName { get; set; }
}
