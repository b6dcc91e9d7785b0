/*
 * Holds one detail entry identified by site, type and id strings that default to empty, with a
 * version, optional description and extra text, and a nullable update time.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;

namespace DordaNix.Library.DataAccess.Models;

public class eBayDetail : BaseModel
{
	public string SiteId { get; set; } = string.Empty;

	public string DetailType { get; set; } = string.Empty;

	public string DetailId { get; set; } = string.Empty;

	public string Version { get; set; } = string.Empty;

	public string Description { get; set; }

	public string ExtraInfo { get; set; }

	public DateTime? UpdateTime { get; set; }
}
