/*
 * Holds a site and vehicle type with two version strings, one for names and one for values.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayCompatibilitySearchDataVersion : BaseModel
{
	public string SiteId { get; set; }

	public string CompatibleVehicleType { get; set; }

	public string NamesVersion { get; set; }

	public string ValuesVersion { get; set; }
}
