using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class ListingRequest
    {
        public long? AdTemplateId { get; set; }
        public decimal AverageUnitCost { get; set; }
        public decimal? BestOfferAutoAcceptPrice { get; set; }
        public bool BestOfferEnabled { get; set; }
        public string Brand { get; set; }
        public decimal? BuyItNowPrice { get; set; }
        public string CFGroupName { get; set; }
        public string CharityId { get; set; }
        public List<CompatibilityRequest> Compatibilities { get; set; }
        public string ConditionDescription { get; set; }
        public ConditionDescriptorType[] ConditionDescriptors { get; set; }
        public string ConditionId { get; set; }
        public long? ConsignorId { get; set; }
        public long? ConsignorPolicyId { get; set; }
        public string CrossBorderTrade { get; set; }
        public long CSId { get; set; }
        public string Currency { get; set; }
        public List<NameAndValue> CustomFields { get; set; }
        public string Description { get; set; }
        public decimal? DonationPercent { get; set; }
        public string EAN { get; set; }
        public bool? eBayPlus { get; set; }
        public string eBayUserId { get; set; }
        public bool EligibleForPickupDropOff { get; set; }
        public bool EligibleForPickupInStore { get; set; }
        public long? FolderId { get; set; }
        /// <summary>ListingResponse serializes its folders as FolderIds; the first one is FolderId.</summary>
        public List<long> FolderIds { set => FolderId = value?.Count > 0 ? value[0] : null; }
        public bool ForceEndListingBeforeAutoRenewal { get; set; }
        public string ISBN { get; set; }
        public bool IsTemplate { get; set; }
        public List<ListingItemSpecific> ItemSpecifics { get; set; }
        public string ListingDuration { get; set; }
        public long ListingId { get; set; }
        public string ListingType { get; set; }
        public int? LotSize { get; set; }
        public string MeasurementSystem { get; set; }
        public decimal? MinimumBestOfferPrice { get; set; }
        public string MPN { get; set; }
        public string Notes { get; set; }
        public decimal? OriginalRetailPrice { get; set; }
        public decimal? PackageHeight { get; set; }
        public decimal? PackageLength { get; set; }
        public decimal? PackageWidth { get; set; }
        public string PaymentProfileId { get; set; }
        public List<PictureRequest> Pictures { get; set; }
        public string PictureVariationSpecificName { get; set; }
        public string PrimaryCategoryId { get; set; }
        public bool PrivateListing { get; set; }
        public int? QuantityAvailable { get; set; }
        public decimal? ReservePrice { get; set; }
        public string ReturnProfileId { get; set; }
        public string SecondaryCategory_CategoryId { get; set; }
        public List<ShippingCostOverrideRequest> ShippingCostOverride { get; set; }
        public bool? ShippingIrregular { get; set; }
        public string ShippingPackage { get; set; }
        public string ShippingProfileId { get; set; }
        public string Site { get; set; }
        public string Sku { get; set; }
        public decimal? StartPrice { get; set; }
        public string StorageLocationBin { get; set; }
        public long? StorageLocationId { get; set; }
        public long? Storefront_StoreCategory2Id { get; set; }
        public long? Storefront_StoreCategoryId { get; set; }
        public string SubTitle { get; set; }
        public string Title { get; set; }
        public string UPC { get; set; }
        public bool UseTaxTable { get; set; }
        public List<NameAndValues> ValuesSelectedForEachVariationName { get; set; }
        public List<VariationPictureRequest> VariationPictures { get; set; }
        public List<VariationRequest> Variations { get; set; }
        public decimal? VATDetails_VATPercent { get; set; }
        public decimal? WeightMajor { get; set; }
        public decimal? WeightMinor { get; set; }
    }
}
