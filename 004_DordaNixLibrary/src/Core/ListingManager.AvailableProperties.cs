/*
 * Builds the catalogue of column descriptors for listing documents, one ColumnProperty per listing
 * field, and can attach the pick list each field offers. GetListOfAvailablePropertiesAsync works
 * in four steps. First, if asked, it loads each pick list, either from static Helpers methods or
 * from customer-scoped async calls on _helpers, and flattens each one with
 * Helpers.ConvertSortedListToListOfNameAndValue. Second, it builds a fixed base list. Third, it
 * appends either the non-template block or the template-only entry, depending on isTemplate, and
 * then one scheduling-interval entry. Fourth, it adds one entry per product custom field that db
 * returns for the customer. The isDesktop flag only fills one argument slot in some entries and
 * never changes which entries appear.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.Core
{
    public partial class ListingManager
    {
        /// <summary>
        /// Returns a new list in a fixed order: base entries, then the block chosen by isTemplate,
        /// then SchedulingInterval, then custom fields in the order db returns them. customerId is
        /// passed to every _helpers lookup and to the custom-field query. populateAvailableValues
        /// only controls whether the pick-list locals are filled. Every await runs after the
        /// previous one finishes, so the total time is the sum of all the lookups. An exception
        /// from any lookup propagates to the caller, and no list is returned.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailablePropertiesAsync(
            string customerId,
            bool populateAvailableValues,
            bool isTemplate,
            bool isDesktop)
        {
            // Twenty-one pick-list locals, declared up front so each can be passed to its entry
            // below whether or not it was loaded. All of them start as null. When
            // populateAvailableValues is false, every entry that takes a pick list receives null
            // here, so a null list in the result means values were not requested.
            List<NameAndValue> availableListingTypes = null,
                availableSellerAccounts = null,
                availableDurations = null,
                availableCustomFieldGroupNames = null,
                availableConsignors = null,
                availableConsignorPolicies = null,
                availableCompatibilitySets = null,
                availableDescriptionTemplates = null,
                availablePaymentProfiles = null,
                availableShippingProfiles = null,
                availableReturnPolicyProfiles = null,
                availableSites = null,
                availableListingStatus = null,
                availableStoreCategories = null,
                availableStorageLocations = null,
                availableMeasurementSystems = null,
                availableCurrencies = null,
                availableShippingPackageTypes = null,
                availableAutoListRules = null,
                availableAutoRelistRules = null,
                availableSalePromotions = null;

            // Every assignment in this block follows the same pattern: get a source, then convert
            // it to List<NameAndValue>. Sources come in three kinds: static Helpers methods called
            // without customerId, _helpers methods awaited with customerId, and two inline
            // SortedList<string, object> literals. The lookups run strictly in the order written.
            // If one throws, none of the later ones start.
            if (populateAvailableValues)
            {
                // Listing types are built without customerId and without an await, unlike the
                // customer-scoped lookups after it. The result goes only to the ListingType entry,
                // which also receives isDesktop.
                availableListingTypes = Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableListingTypes());
                // Seller accounts are the first customer-scoped lookup. ConfigureAwait(false),
                // used on every await in this method, lets the code after it resume without
                // returning to the captured synchronization context. This list goes only to the
                // eBayUserId entry, whose name is a string literal rather than a
                // ListingPropertyName member.
                availableSellerAccounts =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateAvailableSellerAccountsAsync(customerId).ConfigureAwait(false));
                // Durations come from a static helper, like listing types, and take no customer.
                // The converted list goes to the ListingDuration entry, whose single alias uses
                // the resource key Duration.
                availableDurations = Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableDurations());
                // Custom field group names are loaded per customer and go to the CFGroupName
                // entry. That entry has a null alias string, so this pick list and its label are
                // the only extra data it carries.
                availableCustomFieldGroupNames =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateAvailableCustomFieldGroupNamesAsync(customerId).ConfigureAwait(false));
                // Consignors go to the ConsignorId entry, typed Number. The ConsignorName entry
                // further down takes no pick list, even though it covers the same records by name.
                availableConsignors =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateConsignorsAsync(customerId).ConfigureAwait(false));
                // Consignor policies go to ConsignorPolicyId. Its arguments match ConsignorId's in
                // every boolean slot, isDesktop included; only the name, labels and pick list
                // differ.
                availableConsignorPolicies =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateConsignorPoliciesAsync(customerId).ConfigureAwait(false));
                // Compatibility sets go to the CSId entry. With a localizer that returned its key
                // unchanged, that entry's aliases would read "Compatibility Set Id,
                // CompatibilitySetId".
                availableCompatibilitySets =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateCompatibilitySetsAsync(customerId).ConfigureAwait(false));
                // Description templates go to the entry named by the literal "AdTemplateId", not
                // by a ListingPropertyName member. Renaming enum members therefore never changes
                // that entry's name. The DescriptionTemplateName entry takes no pick list.
                availableDescriptionTemplates =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateDescriptionTemplatesAsync(customerId).ConfigureAwait(false));
                // Payment profiles go to PaymentProfileId. That entry is typed String even though
                // the first boolean before its aliases is true, the combination most numeric
                // entries use.
                availablePaymentProfiles =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulatePaymentProfilesAsync(customerId).ConfigureAwait(false));
                // Shipping profiles go to ShippingProfileId. Its arguments match
                // PaymentProfileId's apart from name, labels and pick list.
                availableShippingProfiles =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateShippingProfilesAsync(customerId).ConfigureAwait(false));
                // Return policy profiles go to the ReturnProfileId entry. The local's name and the
                // entry's name differ, so search by the local when tracing where this list ends
                // up.
                availableReturnPolicyProfiles =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateReturnPolicyProfilesAsync(customerId).ConfigureAwait(false));
                // Sites go to the Site entry. Its label uses the key "eBay Site", and its aliases
                // use "Site ID" and "SiteID".
                availableSites =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateSitesAsync(customerId).ConfigureAwait(false));
                // Listing status is built inline from three ListingStatusCodeType members, with
                // each key equal to its value. The initializer calls Add for every pair, so a
                // repeated member would throw ArgumentException when this line runs. The three
                // keys are already alphabetical (Active, Completed, Ended), so sorting keeps that
                // order. Only the non-template ListingStatus entry uses this list.
                availableListingStatus = Helpers.ConvertSortedListToListOfNameAndValue(new SortedList<string, object>
                {
                    { ListingStatusCodeType.Active.ToString(), ListingStatusCodeType.Active.ToString() },
                    { ListingStatusCodeType.Completed.ToString(), ListingStatusCodeType.Completed.ToString() },
                    { ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Ended.ToString() }
                });
                // Store categories are loaded once and passed to both Storefront_StoreCategoryId
                // and Storefront_StoreCategory2Id, so both store category columns offer the same
                // choices.
                availableStoreCategories =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateStoreCategoriesAsync(customerId).ConfigureAwait(false));
                // Storage locations go to StorageLocationId, typed Number. StorageLocationBin and
                // StorageLocationName take no pick list.
                availableStorageLocations =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateStorageLocationsAsync(customerId).ConfigureAwait(false));
                // Measurement systems are also built inline. The interpolated $"{...}" form
                // produces the same text as ToString() on the enum member, so English becomes the
                // pair (English, English). English sorts before Metric, which fixes the converted
                // order.
                availableMeasurementSystems = Helpers.ConvertSortedListToListOfNameAndValue(new SortedList<string, object>
                {
                    { $"{MeasurementSystemCodeType.English}", $"{MeasurementSystemCodeType.English}" },
                    { $"{MeasurementSystemCodeType.Metric}", $"{MeasurementSystemCodeType.Metric}" }
                });
                // Currencies come from a static helper. The Currency entry that uses them takes
                // its display label from the key Currency, built from the enum name.
                availableCurrencies = Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableCurrencies());
                // Shipping package types come from a static helper and go to the ShippingPackage
                // entry, whose seven booleans after the data type are all false.
                availableShippingPackageTypes =
                    Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableShippingPackageTypes());
                // Auto list rules are loaded whatever isTemplate is, but only the template
                // branch's RuleId entry uses them.
                availableAutoListRules =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateAvailableAutoListRulesAsync(customerId).ConfigureAwait(false));
                // Auto relist rules are also loaded on both paths. Only the non-template RuleId
                // entry uses them, so in template results this await contributes nothing to the
                // output.
                availableAutoRelistRules =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateAvailableAutoRelistRulesAsync(customerId).ConfigureAwait(false));
                // Sale promotions are the last lookup in the block. Like the relist rules, only
                // the non-template branch attaches them, to PromotionalSaleId.
                availableSalePromotions =
                    Helpers.ConvertSortedListToListOfNameAndValue(
                        await _helpers.PopulateAvailableSalePromotionsAsync(customerId).ConfigureAwait(false));
            }

            // Base entries, present in every result. Each ColumnProperty is built by position:
            // document type, name, localized label, a slot that is null everywhere except
            // SchedulingInterval, two booleans, a null, an alias string, the DataTypeEnum, seven
            // booleans, the bulk-edit group, an optional pick list and a final false. Alias
            // strings join localizer lookups with ", "; with a key-returning localizer,
            // BuyItNowPrice's reads "BIN Price, Buy It Now Price, BuyItNowPrice". Most names come
            // from ListingPropertyName.ToString(), but AdTemplateId, eBayPlus, eBayUserId and
            // PrimaryCategoryId are literals.
            var columnProperties = new List<ColumnProperty>
            {
                new(DocumentTypeEnum.Listing, ListingPropertyName.AverageUnitCost.ToString(),
                    localizer["Average Unit Cost"], null, true, true, null,
                    localizer["Average Unit Cost"] + ", " + localizer[ListingPropertyName.AverageUnitCost.ToString()],
                    DataTypeEnum.Amount, false, true, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.BestOfferAutoAcceptPrice.ToString(),
                    localizer["Best Offer Auto Accept Price"], null, true, true, null,
                    localizer["Best Offer Auto Accept Amount"] + ", " +
                    localizer["BestOfferAutoAcceptAmount"] + ", " + localizer["Best Offer Auto Accept Price"] +
                    ", " + localizer["BestOfferAutoAcceptPrice"],
                    DataTypeEnum.Amount, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.BestOfferEnabled.ToString(),
                    localizer["Is Best Offer Enabled?"], null, false, true, null,
                    localizer["Enable Best Offer"] + ", " + localizer["EnableBestOffer"] + ", " +
                    localizer["Best Offer Enabled"] + ", " + localizer["BestOfferEnabled"],
                    DataTypeEnum.Boolean, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Brand.ToString(), localizer["Brand"], null,
                    false, true, null, localizer["Brand"] + ", " + localizer["C:Brand"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.BuyItNowPrice.ToString(),
                    localizer["Buy It Now Price"], null, true, true, null,
                    localizer["BIN Price"] + ", " + localizer["Buy It Now Price"] + ", " + localizer["BuyItNowPrice"],
                    DataTypeEnum.Amount, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.CFGroupName.ToString(),
                    localizer["Custom Field Group Name"], null, false, true, null, null,
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableCustomFieldGroupNames, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.CharityId.ToString(),
                    localizer["Charity Id"], null, false, true, null, null,
                    DataTypeEnum.Number, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConditionDescription.ToString(),
                    localizer["Condition Description"], null, false, true, null,
                    localizer["Condition Description"] + ", " + localizer["ConditionDescription"],
                    DataTypeEnum.Memo, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.CSVFileName.ToString(),
                    localizer["Excel File Name"], null, false, false, null, null,
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConditionDisplayName.ToString(),
                    localizer["Condition Display Name"], null, false, false, null,
                    localizer["Condition Display Name"] + ", " + localizer["ConditionDisplayName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConditionId.ToString(),
                    localizer["Condition Id"], null, true, true, null, localizer["Condition"],
                    DataTypeEnum.Number, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConsignorId.ToString(),
                    localizer["Consignor Id"], null, true, true, null,
                    localizer["ConsignorID"] + ", " + localizer["Consignor ID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableConsignors, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConsignorPolicyId.ToString(),
                    localizer["Consignor Policy Id"], null, true, true, null,
                    localizer["ConsignorPolicyID"] + ", " + localizer["Consignor Policy ID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableConsignorPolicies, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.CrossBorderTrade.ToString(),
                    localizer["Cross Border Trade"], null, false, true, null,
                    localizer["Cross Border Trade"] + ", " + localizer["CrossBorderTrade"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.CSId.ToString(),
                    localizer["Compatibility Set Id"], null, true, true, null,
                    localizer["Compatibility Set Id"] + ", " + localizer["CompatibilitySetId"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableCompatibilitySets, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Currency.ToString(),
                    localizer[ListingPropertyName.Currency.ToString()], null, false, true, null,
                    localizer["Currency"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableCurrencies, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.DateCreated.ToString(),
                    localizer["Date Created"], null, false, false, null, null,
                    DataTypeEnum.DateTime, false, true, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.DateLastModifiedByWL.ToString(),
                    localizer["Date Last Modified"], null, false, false, null, null,
                    DataTypeEnum.DateTime, false, true, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Description.ToString(),
                    localizer["Description"], null, false, true, null, "Description",
                    DataTypeEnum.Memo, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, "AdTemplateId",
                    localizer["Description Template Id"], null, true, true, null,
                    localizer["Description Template ID"] + ", " + localizer["DescriptionTemplateID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableDescriptionTemplates, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.DonationPercent.ToString(),
                    localizer["Donation Percent"], null, true, true, null, null,
                    DataTypeEnum.Percentage, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.EAN.ToString(), localizer["EAN"], null,
                    false, true, null, localizer["EAN"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Notes.ToString(), localizer["Notes"], null,
                    false, true, null, localizer["Notes"],
                    DataTypeEnum.Memo, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, "eBayPlus",
                    localizer["eBay Plus enabled?"], null, false, true, null,
                    localizer["eBayPlus"] + ", " + localizer["eBay Plus"] + ", " + localizer["eBay Plus enabled"] + ", " + localizer["eBayPlusEnabled"],
                    DataTypeEnum.Boolean, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, "eBayUserId",
                    localizer["eBay User Id"], null, false, true, null,
                    localizer["eBay User ID"] + ", " + localizer["eBayUserID"],
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableSellerAccounts, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ForceEndListingBeforeAutoRenewal.ToString(),
                    localizer["Force End Listing Before Auto Renewal?"], null, false, true, null,
                    localizer["Force End Listing Before Auto Renewal"],
                    DataTypeEnum.Boolean, false, false, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.HasReservePrice.ToString(),
                    localizer["Has Reserve Price?"], null, false, false, null, null,
                    DataTypeEnum.Boolean, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.IncludeeBayProductDetails.ToString(),
                    localizer["Include eBay Product Details?"], null, false, true, null, null,
                    DataTypeEnum.Boolean, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.IncludeStockPhotoURL.ToString(),
                    localizer["Include Stock Photo Url?"], null, false, true, null, null,
                    DataTypeEnum.Boolean, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.IsArchived.ToString(),
                    localizer["Is Archived?"], null, false, true, null, null,
                    DataTypeEnum.Boolean, false, false, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ISBN.ToString(), localizer["ISBN"], null,
                    false, true, null, localizer["ISBN"] + ", " + localizer["ISBN_13"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ListingDuration.ToString(),
                    localizer["Listing Duration"], null, false, true, null, localizer["Duration"],
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableDurations, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ListingId.ToString(),
                    localizer["Listing Id"], null, true, false, null,
                    localizer["ListingId"] + ", " + localizer["Listing Id"],
                    DataTypeEnum.Number, false, true, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ListingType.ToString(),
                    localizer["Listing Type"], null, false, true, null,
                    localizer["Listing Type"] + ", " + localizer["Format"],
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableListingTypes, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.LotSize.ToString(),
                    localizer["Lot Size"], null, true, true, null,
                    localizer["Lot Size"] + ", " + localizer["LotSize"],
                    DataTypeEnum.Number, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.MeasurementSystem.ToString(),
                    localizer["Measurement System"], null, false, true, null,
                    localizer["Measurement System"] + ", " + localizer["MeasurementSystem"] + ", " +
                    localizer["Measurement Unit"] + ", " + localizer["MeasurementUnit"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableMeasurementSystems, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PackageHeight.ToString(),
                    localizer["Package Height"], null, true, true, null,
                    localizer["Package Height"] + ", " + localizer["PackageHeight"] + ", " +
                    localizer["Package Depth"] + ", " + localizer["PackageDepth"],
                    DataTypeEnum.Decimal, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PackageLength.ToString(),
                    localizer["Package Length"], null, true, true, null,
                    localizer["Package Length"] + ", " + localizer["PackageLength"],
                    DataTypeEnum.Decimal, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PackageWidth.ToString(),
                    localizer["Package Width"], null, true, true, null,
                    localizer["Package Width"] + ", " + localizer["PackageWidth"],
                    DataTypeEnum.Decimal, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.WeightMajor.ToString(),
                    localizer["Weight Major"], null, true, true, null,
                    localizer["Weight Major"] + ", " + localizer["WeightMajor"],
                    DataTypeEnum.Decimal, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.WeightMinor.ToString(),
                    localizer["Weight Minor"], null, true, true, null,
                    localizer["Weight Minor"] + ", " + localizer["WeightMinor"],
                    DataTypeEnum.Decimal, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.WeightInGrams.ToString(),
                    localizer["Weight in Grams"], null, true, true, null,
                    localizer["Weight in Grams"] + ", " + localizer["WeightInGrams"],
                    DataTypeEnum.Decimal, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.WeightInOunces.ToString(),
                    localizer["Weight in Ounces"], null, true, true, null,
                    localizer["Weight in Ounces"] + ", " + localizer["WeightInOunces"],
                    DataTypeEnum.Decimal, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.MinimumBestOfferPrice.ToString(),
                    localizer["Minimum Best Offer Price"], null, true, true, null,
                    localizer["Best Offer Auto Decline Amount"] + ", " +
                    localizer["BestOfferAutoDeclineAmount"] + ", " + localizer["Minimum Best Offer Price"] +
                    ", " + localizer["MinimumBestOfferPrice"],
                    DataTypeEnum.Amount, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.MPN.ToString(), localizer["MPN"], null,
                    false, true, null, localizer["MPN"] + ", " + localizer["C:MPN"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.NumCompatibilities.ToString(),
                    localizer["Number of Compatibilities"], null, true, false, null, null,
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.NumVariations.ToString(),
                    localizer["Number of Variations"], null, true, false, null, null,
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.OriginalRetailPrice.ToString(),
                    localizer["Original Retail Price"], null, true, true, null,
                    localizer["Original Retail Price"] + ", " + localizer["OriginalRetailPrice"],
                    DataTypeEnum.Amount, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PaymentProfileId.ToString(),
                    localizer["Payment Profile Id"], null, true, true, null,
                    localizer["Payment Profile Id"] + ", " + localizer["PaymentProfileId"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availablePaymentProfiles, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PictureVariationSpecificName.ToString(),
                    localizer["Picture Variation Specific Name"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, "PrimaryCategoryId",
                    localizer["Primary Category Id"], null, true, true, null,
                    localizer["Primary Category ID"] + ", " + localizer["PrimaryCategoryID"] + ", " +
                    localizer["Category"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PrivateListing.ToString(),
                    localizer["Private Listing?"], null, false, true, null,
                    localizer["Private Listing"] + ", " + localizer["PrivateListing"] + ", " + 
                    localizer["Private Auction"] + ", " + localizer["PrivateAuction"],
                    DataTypeEnum.Boolean, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.QuantityAvailable.ToString(),
                    localizer["Quantity Available"], null, true, true, null,
                    localizer["Quantity"] + ", " + localizer["Available Quantity"] + ", " +
                    localizer["AvailableQuantity"],
                    DataTypeEnum.Quantity, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ReservePrice.ToString(),
                    localizer["Reserve Price"], null, true, true, null,
                    localizer["Reserve Price"] + ", " + localizer["ReservePrice"],
                    DataTypeEnum.Amount, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ReturnProfileId.ToString(),
                    localizer["Return Profile Id"], null, true, true, null,
                    localizer["Return Profile Id"] + ", " + localizer["ReturnProfileId"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableReturnPolicyProfiles, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ScheduleTime.ToString(),
                    localizer["Schedule Time"], null, false, true, null,
                    localizer["Schedule Time"] + ", " + localizer["ScheduleTime"],
                    DataTypeEnum.DateTime, false, true, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.SecondaryCategory_CategoryId.ToString(),
                    localizer["Secondary Category Id"], null, true, true, null,
                    localizer["Secondary Category ID"] + ", " + localizer["SecondaryCategoryID"] +
                    ", " + localizer["Category2"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ShippingPackage.ToString(),
                    localizer["Shipping Package Type"], null, false, true, null,
                    localizer["Shipping Package"] + ", " + localizer["ShippingPackage"],
                    DataTypeEnum.String, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableShippingPackageTypes, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ShippingIrregular.ToString(),
                    localizer["Shipping Irregular?"], null, false, true, null,
                    localizer["Shipping Irregular"] + ", " + localizer["ShippingIrregular"],
                    DataTypeEnum.Boolean, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ShippingProfileId.ToString(),
                    localizer["Shipping Profile Id"], null, true, true, null,
                    localizer["Shipping Profile Id"] + ", " + localizer["ShippingProfileId"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableShippingProfiles, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Site.ToString(),
                    localizer["eBay Site"], null, false, true, null,
                    localizer["Site ID"] + ", " + localizer["SiteID"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableSites, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Sku.ToString(), localizer["SKU"], null,
                    false, true, null,
                    localizer["SKU"] + ", " + localizer["Custom Label"] + ", " + localizer["CustomLabel"],
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StartPrice.ToString(),
                    localizer["Start Price"], null, true, true, null,
                    localizer["Price"] + ", " + localizer["StartPrice"],
                    DataTypeEnum.Amount, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StorageLocationBin.ToString(),
                    localizer["Storage Location Bin"], null, false, true, null,
                    localizer["Storage Location Bin"] + ", " + localizer["StorageLocationBin"],
                    DataTypeEnum.String, false, false, true, true, false, false, true,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StorageLocationId.ToString(),
                    localizer["Storage Location Id"], null, true, true, null,
                    localizer["Storage Location ID"] + ", " + localizer["StorageLocationID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableStorageLocations, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Storefront_StoreCategory2Id.ToString(),
                    localizer["Store Category Id 2"], null, true, true, null,
                    localizer["Store Category ID2"] + ", " + localizer["StoreCategoryID2"] + ", " +
                    localizer["StoreCategory2"],
                    DataTypeEnum.Number, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableStoreCategories, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Storefront_StoreCategoryId.ToString(),
                    localizer["Store Category Id"], null, true, true, null,
                    localizer["Store Category ID"] + ", " + localizer["StoreCategoryID"] + ", " +
                    localizer["StoreCategory"],
                    DataTypeEnum.Number, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableStoreCategories, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.SubTitle.ToString(),
                    localizer["Sub Title"], null, false, true, null,
                    localizer["Sub Title"] + ", " + localizer["SubTitle"],
                    DataTypeEnum.String, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Title.ToString(), localizer["Title"], null,
                    false, true, null, localizer["Title"],
                    DataTypeEnum.String, false, true, true, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.UPC.ToString(), localizer["UPC"], null,
                    false, true, null, localizer["UPC"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.UseStockPhotoURLAsGallery.ToString(),
                    localizer["Use Stock Photo As Gallery?"], null, false, true, null, null,
                    DataTypeEnum.Boolean, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.UseTaxTable.ToString(),
                    localizer["Use Tax Table?"], null, false, true, null,
                    localizer["Use Tax Table"] + ", " + localizer["UseTaxTable"],
                    DataTypeEnum.Boolean, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VATDetails_VATPercent.ToString(),
                    localizer["VAT Percent"], null, true, true, null,
                    localizer["VAT %"] + ", " + localizer["VAT%"] + ", " +
                    localizer["VAT Percent"] + ", " + localizer["VATPercent"],
                    DataTypeEnum.Number, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.WLScheduleProcessedOn.ToString(),
                    localizer["WL Schedule Processed On"], null, false, false, null, null,
                    DataTypeEnum.DateTime, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.SubmissionError.ToString(),
                    localizer["Error(s)"], null, false, false, null, null,
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.Pictures.ToString(),
                    localizer[ListingPropertyName.Pictures.ToString()], null, false, true, null,
                    localizer["Pictures"],
                    DataTypeEnum.String, true, false, true, false, false, false, false,
                    BulkEditGroupEnum.Pictures, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PaymentProfileName.ToString(),
                    localizer["Payment Profile Name"], null, false, false, null,
                    localizer["Payment Profile Name"] + ", " + localizer["PaymentProfileName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ShippingProfileName.ToString(),
                    localizer["Shipping Profile Name"], null, false, false, null,
                    localizer["Shipping Profile Name"] + ", " + localizer["ShippingProfileName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ReturnProfileName.ToString(),
                    localizer["Return Profile Name"], null, false, false, null,
                    localizer["Return Profile Name"] + ", " + localizer["ReturnProfileName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConsignorName.ToString(),
                    localizer["Consignor Name"], null, false, false, null,
                    localizer["Consignor Name"] + ", " + localizer["ConsignorName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.ConsignorPolicyName.ToString(),
                    localizer["Consignor Policy Name"], null, false, false, null,
                    localizer["Consignor Policy Name"] + ", " + localizer["ConsignorPolicyName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.DescriptionTemplateName.ToString(),
                    localizer["Description Template Name"], null, false, false, null,
                    localizer["Description Template Name"] + ", " + localizer["DescriptionTemplateName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StoreCategoryName1.ToString(),
                    localizer["Store Category Name 1"], null, false, false, null,
                    localizer["Store Category Name 1"] + ", " + localizer["StoreCategoryName1"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StoreCategoryName2.ToString(),
                    localizer["Store Category Name 2"], null, false, false, null,
                    localizer["Store Category Name 2"] + ", " + localizer["StoreCategoryName2"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.StorageLocationName.ToString(),
                    localizer["Storage Location Name"], null, false, false, null,
                    localizer["Storage Location Name"] + ", " + localizer["StorageLocationName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.PrimaryCategoryName.ToString(),
                    localizer["Primary Category Name"], null, false, false, null,
                    localizer["Primary Category Name"] + ", " + localizer["PrimaryCategoryName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.SecondaryCategoryName.ToString(),
                    localizer["Secondary Category Name"], null, false, false, null,
                    localizer["Secondary Category Name"] + ", " + localizer["SecondaryCategoryName"],
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VariationSku.ToString(),
                    localizer["Variation SKU"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VariationUpc.ToString(),
                    localizer["Variation UPC"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VariationIsbn.ToString(),
                    localizer["Variation ISBN"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VariationEan.ToString(),
                    localizer["Variation EAN"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
                new(DocumentTypeEnum.Listing, ListingPropertyName.VariationMpn.ToString(),
                    localizer["Variation MPN"], null, false, true, null, null,
                    DataTypeEnum.String, false, false, false, true, false, false, false,
                    BulkEditGroupEnum.TextFields, null, false),
            };

            // Twenty-nine entries appended only for non-template results, in the order written. In
            // this block, the first boolean before the aliases is true for exactly the Number,
            // Amount and Quantity entries. The second is true only for IsLocallyEdited, RuleId and
            // PromotionalSaleId. Each call produces exactly one RuleId entry, from this branch or
            // from the else branch, and its label, aliases and pick list differ between the two.
            if (!isTemplate)
            {
                // AdminEnded has no aliases and no pick list. After its Boolean type, only the
                // third of the seven booleans is true, the same pattern ReserveMet and both
                // Sent-to entries use.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.AdminEnded.ToString(), localizer["Is ended by eBay admin?"], null, false,
                    false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // BestOfferCount is the first entry in this block to receive isDesktop, in the
                // second of the seven booleans after the type. The caller's flag changes that one
                // slot and nothing else about the entry.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.BestOfferCount.ToString(), localizer["Best Offer Count"], null, true,
                    false, null, null, DataTypeEnum.Number, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // BestOfferStatus is a String with both leading booleans false. It takes a
                // constant false in the slot where BestOfferCount takes isDesktop.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.BestOfferStatus.ToString(), localizer["Best Offer Status"], null,
                    false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                // BidCount has a true first boolean, as every numeric entry in this block does. It
                // has no aliases, so its only text is the localized label.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.BidCount.ToString(), localizer["Bid Count"], null, true, false, null, null,
                    DataTypeEnum.Number, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // CurrentPrice is an Amount, like OriginalPrice further down. Only CurrentPrice
                // receives isDesktop and a true fourth boolean after the type.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.CurrentPrice.ToString(), localizer["Current Price"], null, true, false,
                    null, null, DataTypeEnum.Amount, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // DateLastRefreshed is one of three entries in this block whose seventh boolean
                // after the type is true; the others are IsLocallyEdited and the auto-relist
                // RuleId. Its second boolean after the type is a constant true rather than
                // isDesktop.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.DateLastRefreshed.ToString(), localizer["Date Last Refreshed"], null,
                    false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false,
                    true, BulkEditGroupEnum.CommonFields, null, false));
                // eBayItemId has three aliases; with a key-returning localizer the alias string
                // would read "eBayId, eBay Id, eBayItemId". It is typed String, with both leading
                // booleans false.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.eBayItemId.ToString(), localizer["eBay Item Id"], null, false, false, null,
                    localizer["eBayId"] + ", " + localizer["eBay Id"] + ", " + localizer["eBayItemId"],
                    DataTypeEnum.String, false, false, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // EndTime gets its label from localizer["EndTime"], keyed by the enum name. Its
                // single alias uses the spaced key "End Time", so the label and the alias come
                // from two different resource keys.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.EndTime.ToString(), localizer[ListingPropertyName.EndTime.ToString()],
                    null, false, false, null, localizer["End Time"], DataTypeEnum.DateTime, false, true, true,
                    true, false, false, false, BulkEditGroupEnum.CommonFields, null, false));
                // HasPublicMessages differs from its Boolean neighbours by having false in the
                // third boolean after the type and true in the fourth.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.HasPublicMessages.ToString(), localizer["Has Public Messages?"],
                    null, false, false, null, null, DataTypeEnum.Boolean, false, false, false, true, false,
                    false, false, BulkEditGroupEnum.CommonFields, null, false));
                // HasUnansweredQuestions has the same arguments as HideFromSearch apart from name
                // and label: Boolean, no aliases, and the third and fourth booleans after the type
                // both true.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.HasUnansweredQuestions.ToString(),
                    localizer["Has Unanswered Questions?"], null, false, false, null, null, DataTypeEnum.Boolean,
                    false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, null, false));
                // HideFromSearch pairs with ReasonHideFromSearch further down. That entry is a
                // String whose fourth boolean after the type is false.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.HideFromSearch.ToString(), localizer["Hide From Search?"], null,
                    false, false, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                // HitCount has the same arguments as BidCount and WatchCount: Number, first
                // leading boolean true, no aliases, and only the third boolean after the type set.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.HitCount.ToString(), localizer["Hit Count"], null, true, false, null, null,
                    DataTypeEnum.Number, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // IsLocallyEdited is the only Boolean in this block whose second leading boolean
                // is true. Its seventh boolean after the type is also true.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.IsLocallyEdited.ToString(), localizer["Is Locally Edited?"], null,
                    false, true, null, null, DataTypeEnum.Boolean, false, false, true, true, false, false,
                    true, BulkEditGroupEnum.CommonFields, null, false));
                // ListingStatus is the only entry that uses availableListingStatus, so in template
                // results that list is built when populating but never attached. Its single alias
                // reuses the label key "Listing Status".
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.ListingStatus.ToString(), localizer["Listing Status"], null, false,
                    false, null, localizer["Listing Status"], DataTypeEnum.String, false, isDesktop, true, true,
                    false, false, false, BulkEditGroupEnum.CommonFields, availableListingStatus, false));
                // OriginalPrice takes a constant false where CurrentPrice takes isDesktop, and it
                // has no aliases.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.OriginalPrice.ToString(), localizer["Original Price"], null, true,
                    false, null, null, DataTypeEnum.Amount, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // Quantity is typed DataTypeEnum.Quantity, like QuantitySold next and
                // QuantityAvailable in the base list. Like them, it receives isDesktop in the
                // second boolean after the type.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.Quantity.ToString(), localizer["Quantity"], null, true,
                    false, null, null, DataTypeEnum.Quantity, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // QuantitySold matches Quantity in every argument except name, label and its
                // single alias, keyed "Quantity Sold".
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.QuantitySold.ToString(), localizer["Quantity Sold"], null, true, false,
                    null, localizer["Quantity Sold"], DataTypeEnum.Quantity, false, isDesktop, true, true, false,
                    false, false, BulkEditGroupEnum.CommonFields, null, false));
                // ReasonHideFromSearch has no aliases and no pick list, so only its localized
                // label identifies it in a header.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.ReasonHideFromSearch.ToString(),
                    localizer["Reason Hidden from Search"], null, false, false, null, null,
                    DataTypeEnum.String, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // RelistedItemId and the next entry have all seven booleans after the type false.
                // In this block only ViewItemURL shares that pattern.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.RelistedItemId.ToString(), localizer["Relisted Item Id"], null,
                    false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                // RelistFromeBayItemId is labelled with the key "Relisted from Item Id". Like
                // RelistedItemId, it is a String with no aliases and no pick list.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.RelistFromeBayItemId.ToString(),
                    localizer["Relisted from Item Id"], null, false, false, null, null, DataTypeEnum.String,
                    false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, null, false));
                // ReserveMet follows AdminEnded's argument pattern. It appears only in
                // non-template results, while HasReservePrice and ReservePrice in the base list
                // appear in both.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.ReserveMet.ToString(), localizer["Reserve Met?"], null, false,
                    false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // SentToFacebook and the next entry, SentToTwitter, differ only in name and label.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.SentToFacebook.ToString(), localizer["Sent to Facebook?"], null,
                    false, false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.SentToTwitter.ToString(), localizer["Sent to Twitter?"], null,
                    false, false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                // StartTime matches EndTime in every argument except that its label uses the
                // spaced key "Start Time" instead of the enum name; its alias key is "Start Time"
                // as well.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.StartTime.ToString(), localizer["Start Time"], null, false, false,
                    null, localizer["Start Time"], DataTypeEnum.DateTime, false, true, true, true, false, false,
                    false, BulkEditGroupEnum.CommonFields, null, false));
                // TotalQuestionCount has the same arguments as BestOfferCount apart from name and
                // label, including isDesktop in the second boolean after the type.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.TotalQuestionCount.ToString(), localizer["Total Question Count"],
                    null, true, false, null, null, DataTypeEnum.Number, false, isDesktop, true, true, false,
                    false, false, BulkEditGroupEnum.CommonFields, null, false));
                // ViewItemURL is a String entry with no aliases and no pick list, and all seven
                // booleans after its type are false.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.ViewItemURL.ToString(), localizer["View Item URL"], null, false,
                    false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // WatchCount closes the run of counter entries. Its arguments match BidCount and
                // HitCount apart from name and label.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.WatchCount.ToString(), localizer["Watch Count"], null, true, false,
                    null, null, DataTypeEnum.Number, false, false, true, false, false, false, false,
                    BulkEditGroupEnum.CommonFields, null, false));
                // Relist-rule picker for non-template results. It is named
                // ListingPropertyName.RuleId, the same name the template branch uses, so a
                // consumer keyed by name sees one RuleId column whose label, aliases and pick list
                // depend on isTemplate. With a key-returning localizer its aliases read "Auto
                // Relist Rule ID, AutoRelistRuleID". Its pick list is availableAutoRelistRules,
                // which is null when values were not requested.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.RuleId.ToString(), localizer["Auto Relist Rule"], null, true, true, null,
                    localizer["Auto Relist Rule ID"] + ", " + localizer["AutoRelistRuleID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, true,
                    BulkEditGroupEnum.CommonFields, availableAutoRelistRules, false));
                // PromotionalSaleId receives availableSalePromotions. With a key-returning
                // localizer its aliases read "Promotional Sale ID, PromotionalSaleID". Unlike the
                // relist RuleId above, its seventh boolean after the type is false.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.PromotionalSaleId.ToString(), localizer["Sale Promotion"], null, true,
                    true, null, localizer["Promotional Sale ID"] + ", " + localizer["PromotionalSaleID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableSalePromotions, false));

            }
            else
            {
                // Template-only entry: the single RuleId here carries the auto list rule picker
                // instead. With a key-returning localizer its aliases read "Auto List Rule,
                // AutoListRuleID". Its seventh boolean after the type is false, where the relist
                // RuleId has true. On this path availableAutoRelistRules and
                // availableSalePromotions are never attached, even if they were loaded.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing,
                    ListingPropertyName.RuleId.ToString(), localizer["Auto List Rule"], null, true, true, null,
                    localizer["Auto List Rule"] + ", " + localizer["AutoListRuleID"],
                    DataTypeEnum.Number, false, isDesktop, true, true, false, false, false,
                    BulkEditGroupEnum.CommonFields, availableAutoListRules, false));
            }

            // add the SchedulingInterval edit prop
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, ListingPropertyName.SchedulingInterval.ToString(), "Scheduling Interval", localizer["schedulingInterval"],
                false, true, null, null, DataTypeEnum.TimeSpan, false, false, false, false, false, false, false,
                BulkEditGroupEnum.CommonFields, null, false));

            // Custom fields are read last, after all fixed entries, using
            // CustomFieldTypeEnum.Products for this customer. This await runs whether or not
            // populateAvailableValues is true.
            var customFields =
                await db.GetAllCustomFieldsByTypeAsync(customerId, CustomFieldTypeEnum.Products).ConfigureAwait(false);
            // Appends one entry per custom field, in the order returned; an empty result adds
            // nothing. Names are not checked for duplicates, so two fields with the same display
            // name produce two entries with the same name.
            foreach (var customField in customFields)
            {
                // The display name falls back to CFName when CFDisplayName is null, empty or
                // whitespace. For example, a CFDisplayName of two spaces with a CFName of Color
                // gives Color, while a CFDisplayName of Colour gives Colour whatever CFName is.
                var displayControlName = string.IsNullOrWhiteSpace(customField.CFDisplayName)
                    ? customField.CFName
                    : customField.CFDisplayName;

                // The entry name and its only alias are both "CF:" plus the display name, e.g.
                // CF:Color, and the label is "Custom Field 'Color'"; none of these go through
                // localizer. A null display name concatenates as empty, giving just CF:. These
                // entries are Strings in TextFields, with the fourth and sixth booleans after the
                // type true; no other entry sets the sixth.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "CF:" + displayControlName,
                    "Custom Field '" + displayControlName + "'", null, false, false, null,
                    "CF:" + displayControlName, DataTypeEnum.String,
                    false, false, false, true, false, true, false, BulkEditGroupEnum.TextFields, null, false));
            }

            // A new list is created on every call, so the caller can add, remove or reorder
            // entries without affecting later calls.
            return columnProperties;
        }
    }
}
