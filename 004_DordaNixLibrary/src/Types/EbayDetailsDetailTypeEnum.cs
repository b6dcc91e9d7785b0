/*
 * Names the kinds of eBay site detail records, with members numbered from 0 in declared order, so
 * inserting a member shifts every later number.
 */
namespace DordaNix.Library.Types;

public enum EbayDetailsDetailTypeEnum
{
	CountryDetails,
	CurrencyDetails,
	DispatchTimeMaxDetails,
	ExcludeShippingLocationDetails,
	ItemSpecificDetails,
	ListingFeatureDetails,
	ListingStartPriceDetails,
	PaymentOptionDetails,
	RegionDetails,
	RecoupmentPolicyDetails,
	RegionOfOriginDetails,
	ReturnPolicyDetails,
	/// <summary>
	/// Each underscore member adds a sub-part to a prefix such as ReturnPolicy or
	/// ShippingServiceDetails. Each is its own value, not a flag combined with another member.
	/// </summary>
	ReturnPolicy_Refund_Details,
	ReturnPolicy_ReturnsAccepted,
	ReturnPolicy_ReturnsWithin,
	ReturnPolicy_ShippingCostPaidBy,
	ReturnPolicy_WarrantyDuration,
	ReturnPolicy_WarrantyOffered,
	ReturnPolicy_WarrantyType,
	ShippingCarrierDetails,
	ShippingCategoryDetails,
	ShippingLocationDetails,
	ShippingPackageDetails,
	ShippingServiceDetails,
	ShippingServiceDetails_DeprecationDetails,
	ShippingServiceDetails_ServiceType,
	ShippingServiceDetails_ShippingCarrier,
	ShippingServiceDetails_ShippingPackage,
	ShippingServiceDetails_ShippingServicePackageDetails,
	SiteDetails,
	TaxJurisdiction,
	TimeZoneDetails,
	UnitOfMeasurementDetails,
	URLDetails,
	VariationDetails
}
