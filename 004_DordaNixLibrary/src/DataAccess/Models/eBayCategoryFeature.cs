/*
 * Holds one category's feature settings for a site as a flat property bag derived from BaseModel,
 * with no logic of its own, so each value is stored exactly as the code that fills it sets it.
 * Most flags are bool?, giving three states (true, false, null), and a null stays distinct from
 * false wherever a caller tests it. Some flag-like members are typed string instead. Counts and
 * amounts are nullable numbers, so callers must handle null for nearly every member.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models;

public class eBayCategoryFeature : BaseModel
{
	/// <summary>
	/// SiteId and CategoryId are plain strings with no initializer, so a new instance has both null
	/// until a caller sets them; nothing here checks their format.
	/// </summary>
	public string SiteId { get; set; }

	public string CategoryId { get; set; }

	/// <summary>
	/// AdFormatEnabled is a string rather than bool?, unlike most *Enabled members, so its text is
	/// kept as given and any test of it must compare text rather than read a bool.
	/// </summary>
	public string AdFormatEnabled { get; set; }

	public string AttributeConversionEnabled { get; set; }

	/// <summary>
	/// The four BestOffer flags are independent bool? values; nothing in this class makes
	/// auto-accept, auto-decline or counter depend on BestOfferEnabled, so any combination can be
	/// stored.
	/// </summary>
	public bool? BestOfferAutoAcceptEnabled { get; set; }

	public bool? BestOfferAutoDeclineEnabled { get; set; }

	public bool? BestOfferCounterEnabled { get; set; }

	public bool? BestOfferEnabled { get; set; }

	public bool? BuyerGuaranteeEnabled { get; set; }

	public bool? ClassifiedAdAutoAcceptEnabled { get; set; }

	public bool? ClassifiedAdAutoDeclineEnabled { get; set; }

	/// <summary>
	/// ClassifiedAdBestOfferEnabled and ClassifiedAdPaymentMethodEnabled are strings while the
	/// neighbouring ClassifiedAd flags are bool?, so the same check cannot be applied to the whole
	/// group.
	/// </summary>
	public string ClassifiedAdBestOfferEnabled { get; set; }

	public bool? ClassifiedAdCompanyNameEnabled { get; set; }

	public bool? ClassifiedAdContactByAddressEnabled { get; set; }

	public bool? ClassifiedAdContactByEmailEnabled { get; set; }

	public bool? ClassifiedAdContactByPhoneEnabled { get; set; }

	public bool? ClassifiedAdCounterOfferEnabled { get; set; }

	public string ClassifiedAdPaymentMethodEnabled { get; set; }

	public bool? ClassifiedAdPayPerLeadEnabled { get; set; }

	/// <summary>
	/// ClassifiedAdPhoneCount and ClassifiedAdStreetCount are int?, so null is kept apart from 0;
	/// no range check applies, so any int, including a negative one, is stored as given.
	/// </summary>
	public int? ClassifiedAdPhoneCount { get; set; }

	public bool? ClassifiedAdShippingMethodEnabled { get; set; }

	public int? ClassifiedAdStreetCount { get; set; }

	public bool? CombinedFixedPriceTreatmentEnabled { get; set; }

	public string CompatibleVehicleType { get; set; }

	public string ConditionEnabled { get; set; }

	/// <summary>
	/// ConditionValues is a single string, so any list of values must be packed into it and parsed
	/// back out by callers.
	/// </summary>
	public string ConditionValues { get; set; }

	public bool? CrossBorderTradeAustraliaEnabled { get; set; }

	public bool? CrossBorderTradeGBEnabled { get; set; }

	public bool? CrossBorderTradeNorthAmericaEnabled { get; set; }

	public bool? DepositSupported { get; set; }

	public bool? DutchBINEnabled { get; set; }

	/// <summary>
	/// The eBayMotorsPro members use the same typing pattern as the ClassifiedAd ones: string for
	/// ad format, best offer and payment method check-out, bool? for the other flags, and int? for
	/// phone and street counts.
	/// </summary>
	public string eBayMotorsProAdFormatEnabled { get; set; }

	public bool? eBayMotorsProAutoAcceptEnabled { get; set; }

	public bool? eBayMotorsProAutoDeclineEnabled { get; set; }

	public string eBayMotorsProBestOfferEnabled { get; set; }

	public bool? eBayMotorsProCompanyNameEnabled { get; set; }

	public bool? eBayMotorsProContactByAddressEnabled { get; set; }

	public bool? eBayMotorsProContactByEmailEnabled { get; set; }

	public bool? eBayMotorsProContactByPhoneEnabled { get; set; }

	public bool? eBayMotorsProCounterOfferEnabled { get; set; }

	public string eBayMotorsProPaymentMethodCheckOutEnabled { get; set; }

	public int? eBayMotorsProPhoneCount { get; set; }

	public bool? eBayMotorsProSellerContactDetailsEnabled { get; set; }

	public bool? eBayMotorsProShippingMethodEnabled { get; set; }

	public int? eBayMotorsProStreetCount { get; set; }

	public bool? ExpressConditionRequired { get; set; }

	public bool? ExpressEnabled { get; set; }

	public bool? ExpressPicturesRequired { get; set; }

	public bool? FreeGalleryPlusEnabled { get; set; }

	public bool? FreePicturePackEnabled { get; set; }

	public string GalleryFeaturedDurations { get; set; }

	public bool? GlobalShippingEnabled { get; set; }

	/// <summary>
	/// Each GroupN maximum flat shipping cost is a decimal? paired with a separate currency string;
	/// the two are set independently, so an amount such as 5.00 is only meaningful read together
	/// with its currency, and nothing stops one being null while the other is set.
	/// </summary>
	public decimal? Group1MaxFlatShippingCost { get; set; }

	public string Group1MaxFlatShippingCostCurrency { get; set; }

	public decimal? Group2MaxFlatShippingCost { get; set; }

	public string Group2MaxFlatShippingCostCurrency { get; set; }

	public decimal? Group3MaxFlatShippingCost { get; set; }

	public string Group3MaxFlatShippingCostCurrency { get; set; }

	public bool? HandlingTimeEnabled { get; set; }

	public bool? HomePageFeaturedEnabled { get; set; }

	public string INEscrowWorkflowTimeline { get; set; }

	public string ItemCompatibilityEnabled { get; set; }

	public string ItemSpecificsEnabled { get; set; }

	public string ListingDuration { get; set; }

	/// <summary>
	/// The LocalMarket members follow the same string/bool?/int? pattern, and their four
	/// subscription members are bool?.
	/// </summary>
	public string LocalMarketAdFormatEnabled { get; set; }

	public bool? LocalMarketAutoAcceptEnabled { get; set; }

	public bool? LocalMarketAutoDeclineEnabled { get; set; }

	public string LocalMarketBestOfferEnabled { get; set; }

	public bool? LocalMarketCompanyNameEnabled { get; set; }

	public bool? LocalMarketContactByAddressEnabled { get; set; }

	public bool? LocalMarketContactByEmailEnabled { get; set; }

	public bool? LocalMarketContactByPhoneEnabled { get; set; }

	public bool? LocalMarketCounterOfferEnabled { get; set; }

	public bool? LocalMarketNonSubscription { get; set; }

	public string LocalMarketPaymentMethodCheckOutEnabled { get; set; }

	public int? LocalMarketPhoneCount { get; set; }

	public bool? LocalMarketPremiumSubscription { get; set; }

	public bool? LocalMarketRegularSubscription { get; set; }

	public bool? LocalMarketSellerContactDetailsEnabled { get; set; }

	public bool? LocalMarketShippingMethodEnabled { get; set; }

	public bool? LocalMarketSpecialitySubscription { get; set; }

	public int? LocalMarketStreetCount { get; set; }

	/// <summary>
	/// MaxFlatShippingCost and its currency string follow the same separate amount-and-currency
	/// pairing as the GroupN members.
	/// </summary>
	public decimal? MaxFlatShippingCost { get; set; }

	public string MaxFlatShippingCostCurrency { get; set; }

	/// <summary>
	/// MaxGranularFitmentCount, MaxItemCompatibility and MinItemCompatibility are int? with no
	/// check between them here, so min not exceeding max holds only if the incoming data keeps it.
	/// </summary>
	public int? MaxGranularFitmentCount { get; set; }

	public int? MaxItemCompatibility { get; set; }

	public decimal? MinimumReservePrice { get; set; }

	public int? MinItemCompatibility { get; set; }

	/// <summary>
	/// NonSubscription, PremiumSubscription, RegularSubscription and SpecialitySubscription are
	/// strings, whereas the LocalMarket*Subscription members are bool?, so the two sets cannot be
	/// compared directly.
	/// </summary>
	public string NonSubscription { get; set; }

	public bool? PaisaPayFullEscrowEnabled { get; set; }

	public string PaymentMethod { get; set; }

	public string PaymentOptionsGroup { get; set; }

	public string PaymentProfileCategoryGroup { get; set; }

	public bool? PayPalBuyerProtectionEnabled { get; set; }

	public bool? PayPalRequired { get; set; }

	public bool? PayPalRequiredForStoreOwner { get; set; }

	public string PremiumSubscription { get; set; }

	public string ProductCreationEnabled { get; set; }

	public bool? ProPackEnabled { get; set; }

	public bool? ProPackPlusEnabled { get; set; }

	public string RegularSubscription { get; set; }

	public bool? ReturnPolicyEnabled { get; set; }

	public string ReturnPolicyProfileCategoryGroup { get; set; }

	public bool? RevisePriceAllowed { get; set; }

	public bool? ReviseQuantityAllowed { get; set; }

	public bool? SafePaymentRequired { get; set; }

	public bool? SellerContactDetailsEnabled { get; set; }

	public string ShippingProfileCategoryGroup { get; set; }

	public bool? ShippingTermsRequired { get; set; }

	public bool? SkypeMeNonTransactionalEnabled { get; set; }

	public bool? SkypeMeTransactionalEnabled { get; set; }

	public string SpecialitySubscription { get; set; }

	public bool? StoreInventoryEnabled { get; set; }

	/// <summary>
	/// StoreOwnerExtendedListingDurations is a string set independently of the bool?
	/// StoreOwnerExtendedListingDurationsEnabled further down; nothing keeps the two consistent.
	/// </summary>
	public string StoreOwnerExtendedListingDurations { get; set; }

	public bool? TransactionConfirmationRequestEnabled { get; set; }

	public bool? UserConsentRequired { get; set; }

	public bool? ValueCategory { get; set; }

	public bool? ValuePackEnabled { get; set; }

	public bool? VariationsEnabled { get; set; }

	public bool? VINSupported { get; set; }

	public bool? VRMSupported { get; set; }

	/// <summary>
	/// EANEnabled, ISBNEnabled and UPCEnabled below are strings, while BrandMPNIdentifierEnabled
	/// and the other flags here are bool?.
	/// </summary>
	public bool? AdditionalCompatibilityEnabled { get; set; }

	public bool? BrandMPNIdentifierEnabled { get; set; }

	public string EANEnabled { get; set; }

	public string ISBNEnabled { get; set; }

	public bool? PickupDropOffEnabled { get; set; }

	public bool? SellerProvidedTitleSupported { get; set; }

	public bool? StoreOwnerExtendedListingDurationsEnabled { get; set; }

	public string UPCEnabled { get; set; }
}
