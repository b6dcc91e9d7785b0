/*
 * Describes a site's return policy options. Each of the eight *Details string setters stores the
 * raw text in a private field and then replaces its paired *AsNameValue list with the result of
 * Helpers.ExtracteBayDetail on that text. The raw strings carry [JsonIgnore], so of this class's
 * own members only SiteId, the lists, Description and EAN are serialized, and after
 * deserialization the raw strings are null.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DordaNix.Library.DataAccess.Models;

public class eBayReturnPolicy : BaseModel
{
	private string _refundDetails;

	private string _returnsWithinDetails;

	private string _returnsAcceptedDetails;

	private string _warrantyOfferedDetails;

	private string _warrantyTypeDetails;

	private string _warrantyDurationDetails;

	private string _shippingCostPaidByDetails;

	private string _restockingFeeValueDetails;

	public string SiteId { get; set; }

	[JsonIgnore]
	public string RefundDetails
	{
		get { return _refundDetails; }
		set
		{
			_refundDetails = value;
			// The list is rebuilt on every set, including a null one, so whatever
			// Helpers.ExtracteBayDetail returns for that input replaces the old list; every other
			// *Details setter uses this same store-then-rebuild order.
			RefundDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	/// <summary>
	/// The list has its own public setter, so assigning it directly does not update RefundDetails;
	/// the string and the list stay in step only when the string setter is used.
	/// </summary>
	public List<NameAndValue> RefundDetailsAsNameValue { get; set; }

	[JsonIgnore]
	public string ReturnsWithinDetails
	{
		get { return _returnsWithinDetails; }
		set
		{
			_returnsWithinDetails = value;
			ReturnsWithinDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> ReturnsWithinDetailsAsNameValue { get; set; }

	[JsonIgnore]
	public string ReturnsAcceptedDetails
	{
		get { return _returnsAcceptedDetails; }
		set
		{
			_returnsAcceptedDetails = value;
			ReturnsAcceptedDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> ReturnsAcceptedDetailsAsNameValue { get; set; }

	public string Description { get; set; }

	[JsonIgnore]
	public string WarrantyOfferedDetails
	{
		get { return _warrantyOfferedDetails; }
		set
		{
			_warrantyOfferedDetails = value;
			WarrantyOfferedDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> WarrantyOfferedDetailsAsNameValue { get; set; }

	[JsonIgnore]
	public string WarrantyTypeDetails
	{
		get { return _warrantyTypeDetails; }
		set
		{
			_warrantyTypeDetails = value;
			WarrantyTypeDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> WarrantyTypeDetailsAsNameValue { get; set; }

	[JsonIgnore]
	public string WarrantyDurationDetails
	{
		get { return _warrantyDurationDetails; }
		set
		{
			_warrantyDurationDetails = value;
			WarrantyDurationDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> WarrantyDurationDetailsAsNameValue { get; set; }

	/// <summary>
	/// EAN here is bool?, unlike the string EAN on eBayReturnPolicyProfile.
	/// </summary>
	public bool? EAN { get; set; }

	[JsonIgnore]
	public string ShippingCostPaidByDetails
	{
		get { return _shippingCostPaidByDetails; }
		set
		{
			_shippingCostPaidByDetails = value;
			ShippingCostPaidByDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> ShippingCostPaidByDetailsAsNameValue { get; set; }

	[JsonIgnore]
	public string RestockingFeeValueDetails
	{
		get { return _restockingFeeValueDetails; }
		set
		{
			_restockingFeeValueDetails = value;
			// Deserialization fills the lists directly from JSON without running
			// ExtracteBayDetail, because the raw strings are ignored by the serializer.
			RestockingFeeValueDetailsAsNameValue = Helpers.ExtracteBayDetail(value);
		}
	}

	public List<NameAndValue> RestockingFeeValueDetailsAsNameValue { get; set; }
}
