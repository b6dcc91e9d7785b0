/*
 * Holds a compatibility search name, display text and int order; strings default to empty, not
 * null, and DisplaySequence to 0.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayCompatibilitySearchName : BaseModel
{
	public string SiteId { get; set; } = string.Empty;

	public string CompatibleVehicleType { get; set; } = string.Empty;

	public string Name { get; set; } = string.Empty;

	public string DisplayName { get; set; } = string.Empty;

	public int DisplaySequence { get; set; }
}
