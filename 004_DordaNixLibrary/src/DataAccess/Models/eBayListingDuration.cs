/*
 * Holds one listing duration string with its int DurationSetId for a site; the strings default to
 * empty.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayListingDuration : BaseModel
{
	public string SiteId { get; set; } = string.Empty;

	public string Duration { get; set; } = string.Empty;

	public int DurationSetId { get; set; }
}
