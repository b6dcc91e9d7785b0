/*
 * Describes a seller's return policy profile for a site, with domestic and international option
 * strings. Category groups are handled as in the payment profile: the CSV setter splits into
 * CategoryGroupNames, and setting the default group name sets IsDefault. Four option setters
 * assign only when the new value differs, which leaves the same end state as a plain assignment.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;

namespace DordaNix.Library.DataAccess.Models;

public class eBayReturnPolicyProfile : BaseModel
{
	private string _categoryGroupNamesAsCSV;

	private string _defaultCategoryGroupName;

	private bool _isDefault;

	private string returnsAcceptedOption;

	private string shippingCostPaidByOption;

	private string intlReturnsAcceptedOption;

	private string intlShippingCostPaidByOption;

	public string eBayUserId { get; set; }

	public string SiteId { get; set; }

	public long ProfileId { get; set; }

	public string ProfileName { get; set; }

	public string ProfileVersion { get; set; }

	public string ProfileDesc { get; set; }

	public DateTime? DeletedDate { get; set; }

	[JsonIgnore]
	public string CategoryGroupNamesAsCSV
	{
		get { return _categoryGroupNamesAsCSV; }
		set
		{
			_categoryGroupNamesAsCSV = value;
			// Null or whitespace input keeps the previous CategoryGroupNames; "X,Y," yields
			// ["X","Y"] because empty entries are removed.
			if (!string.IsNullOrWhiteSpace(value))
			{
				CategoryGroupNames = _categoryGroupNamesAsCSV.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			}

		}
	}

	public string[] CategoryGroupNames { get; set; }

	public string DefaultCategoryGroupName
	{
		get { return _defaultCategoryGroupName; }
		set
		{
			_defaultCategoryGroupName = value;
			_isDefault = !string.IsNullOrWhiteSpace(value);
		}
	}

	public bool IsDefault => _isDefault;

	public string Description { get; set; }

	public string ReturnsAcceptedOption
	{
		get { return returnsAcceptedOption; }
		set
		{
			// The inequality test uses string value equality, so assigning an equal string keeps
			// the existing instance; nothing else here depends on whether the assignment happened.
			if (returnsAcceptedOption != value)
			{
				returnsAcceptedOption = value;
			}
		}
	}

	public string RefundOption { get; set; }

	public string ReturnsWithinOption { get; set; }

	public string ShippingCostPaidByOption
	{
		get { return shippingCostPaidByOption; }
		set
		{
			if (shippingCostPaidByOption != value)
			{
				shippingCostPaidByOption = value;
			}
		}
	}

	public string RestockingFeeValueOption { get; set; } 

	public string WarrantyOfferedOption { get; set; }

	public string WarrantyDurationOption { get; set; }

	public string WarrantyTypeOption { get; set; }

	/// <summary>
	/// EAN, ExtendedHolidayReturns, GivenName and WLProfileId carry [JsonIgnore], so
	/// Newtonsoft.Json neither writes nor reads them, and they are lost on a serialization round
	/// trip unless set again.
	/// </summary>
	[JsonIgnore]
	public string EAN { get; set; }

	[JsonIgnore]
	public bool? ExtendedHolidayReturns { get; set; }

	[JsonIgnore]
	public string GivenName { get; set; }

	[JsonIgnore]
	public long WLProfileId { get; set; }

	public string IntlReturnsAcceptedOption
	{
		get { return intlReturnsAcceptedOption; }
		set
		{
			if (intlReturnsAcceptedOption != value)
			{
				intlReturnsAcceptedOption = value;
			}
		}
	}

	public string IntlRefundOption { get; set; }

	public string IntlReturnsWithinOption { get; set; }

	public string IntlShippingCostPaidByOption
	{
		get { return intlShippingCostPaidByOption; }
		set
		{
			if (intlShippingCostPaidByOption != value)
			{
				intlShippingCostPaidByOption = value;
			}
		}
	}
}
