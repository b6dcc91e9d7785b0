/*
 * Describes one item specific name for a site and category, with its allowed values and limits.
 * The identity strings default to empty and AvailableValues starts as an empty list, so callers
 * can add to it without a null check.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models;

public class eBayItemSpecificName : BaseModel
{
	public string SiteId { get; set; } = string.Empty;

	public string CategoryId { get; set; } = string.Empty;

	public string Name { get; set; } = string.Empty;

	public List<string> AvailableValues { get; set; } = new List<string>();

	public string HelpText { get; set; }

	public string HelpURL { get; set; }

	/// <summary>
	/// MinValues and MaxValues are int? and are not checked against each other, while
	/// MaxValueLength is a plain int that defaults to 0.
	/// </summary>
	public int? MinValues { get; set; }

	public int? MaxValues { get; set; }

	public string SelectionMode { get; set; }

	public string ValueType { get; set; }

	public string ValueFormat { get; set; }

	public string VariationPicture { get; set; }

	public string VariationSpecifics { get; set; }

	public string ParentNames { get; set; }

	public DateTime? LastUpdatedTime { get; set; }

	public bool? IsUserCreated { get; set; }

	public string ChildrenNames { get; set; }

	public int MaxValueLength { get; set; }
}
