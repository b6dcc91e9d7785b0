/*
 * Pairs an old category id with a new one for a site, as three plain strings.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayCategoryMapping : BaseModel
{
	public string SiteId { get; set; }
	public string OldCategoryId { get; set; }
	public string NewCategoryId { get; set; }
}
