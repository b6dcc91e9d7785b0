/*
 * Holds one compatibility search value row: a long id, site and vehicle type, ten numbered
 * property value slots and one combined PropertyValues string, all strings null until set.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayCompatibilitySearchValue : BaseModel
{
	public long CompatibilitySearchValueId { get; set; }

	public string SiteId { get; set; }

	public string CompatibleVehicleType { get; set; }

	public string PropertyValue1 { get; set; }

	public string PropertyValue2 { get; set; }

	public string PropertyValue3 { get; set; }

	public string PropertyValue4 { get; set; }

	public string PropertyValue5 { get; set; }

	public string PropertyValue6 { get; set; }

	public string PropertyValue7 { get; set; }

	public string PropertyValue8 { get; set; }

	public string PropertyValue9 { get; set; }

	public string PropertyValue10 { get; set; }

	/// <summary>
	/// PropertyValues is set independently of the ten slots; nothing here builds it from them or
	/// checks that they agree.
	/// </summary>
	public string PropertyValues { get; set; }
}
