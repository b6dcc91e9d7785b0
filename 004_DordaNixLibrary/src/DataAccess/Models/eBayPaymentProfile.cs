/*
 * Describes a seller's payment profile for a site. Two CSV setters split their input on commas
 * into the string arrays, which are the serialized form, while the CSV strings themselves carry
 * [JsonIgnore]. Setting DefaultCategoryGroupName also sets IsDefault, which has no setter of its
 * own.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System;

namespace DordaNix.Library.DataAccess.Models;

public class eBayPaymentProfile : BaseModel
{
	private string _categoryGroupNamesAsCSV;

	private string _defaultCategoryGroupName;

	private bool _isDefault;

	private string _acceptedPaymentMethodsAsCSV;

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
			// A null or whitespace value stores the CSV but leaves CategoryGroupNames unchanged,
			// so clearing the CSV does not clear the array. For example, "A,,B" gives ["A","B"],
			// and " A" keeps its space because entries are not trimmed.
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
			// IsDefault is true only when the default group name holds a non-whitespace character,
			// and it is recomputed on every set.
			_isDefault = !string.IsNullOrWhiteSpace(value);
		}
	}

	public bool IsDefault => _isDefault;

	[JsonIgnore]
	public string AcceptedPaymentMethodsAsCSV
	{
		get { return _acceptedPaymentMethodsAsCSV; }
		set
		{
			_acceptedPaymentMethodsAsCSV = value;
			// Whitespace or null input keeps the previous AcceptedPaymentMethods, as with the
			// category CSV.
			if (!string.IsNullOrWhiteSpace(_acceptedPaymentMethodsAsCSV))
			{
				AcceptedPaymentMethods = _acceptedPaymentMethodsAsCSV.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
			}

		}
	}

	public string[] AcceptedPaymentMethods { get; set; }

	public bool ImmediatePay { get; set; }

	public string PaymentInstructions { get; set; }

	public string PaypalEmailAddress { get; set; }

	/// <summary>
	/// GivenName and WLProfileId carry [JsonIgnore], so they exist only in memory and are absent
	/// after deserialization.
	/// </summary>
	[JsonIgnore]
	public string GivenName { get; set; }

	public int? HoursToDeposit { get; set; }

	public decimal? DepositAmount { get; set; }

	public int? DaysToFullPayment { get; set; }

	[JsonIgnore]
	public long WLProfileId { get; set; }
}
