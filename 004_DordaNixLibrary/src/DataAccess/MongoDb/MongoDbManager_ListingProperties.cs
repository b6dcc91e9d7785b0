/*
 * Builds the catalogue of listing columns for one customer as a list of ColumnProperty
 * descriptors. Each descriptor carries a property name, a localized label, a data type, a row of
 * flags and, for some columns, a list of selectable values. When asked, the method first gathers
 * those value lists one after another, from per-customer lookups and from static helpers, and
 * converts each sorted list into name/value pairs. It then lays down the fixed columns, adds
 * either the non-template columns or the template rule column, then a scheduling column, and
 * finally one column for each product custom field stored for the customer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models.Shared;


namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Returns the columns in the order they are added: the initializer entries, the fixed name
        /// columns, the isTemplate branch, the scheduling interval, then the custom fields. Before
        /// custom fields, a call with isTemplate false yields 85 + 29 + 1 = 115 columns and a call
        /// with isTemplate true yields 85 + 1 + 1 = 87. customerId is passed to every per-customer
        /// lookup and to the custom field query, so it scopes both the value lists and the custom
        /// field columns.
        /// </summary>
        public async Task<List<ColumnProperty>> GetListOfAvailableListingPropertiesAsync(string customerId, bool populateAvailableValues, bool isTemplate)
        {
            // Every value list starts null and stays null when populateAvailableValues is false.
            // In that case each column that takes a value list gets null there, but the set of
            // columns is the same. The custom field query further down still runs either way, so
            // skipping population does not skip all database work.
            List<NameAndValue>? availableListingTypes = null;
            List<NameAndValue>? availableSellerAccounts = null;
            List<NameAndValue>? availableDurations = null;
            List<NameAndValue>? availableCustomFieldGroupNames = null;
            List<NameAndValue>? availableConsignors = null;
            List<NameAndValue>? availableConsignorPolicies = null;
            List<NameAndValue>? availableCompatibilitySets = null;
            List<NameAndValue>? availableDescriptionTemplates = null;
            List<NameAndValue>? availablePaymentProfiles = null;
            List<NameAndValue>? availableShippingProfiles = null;
            List<NameAndValue>? availableReturnPolicyProfiles = null;
            List<NameAndValue>? availableSites = null;
            List<NameAndValue>? availableListingStatus = null;
            List<NameAndValue>? availableStoreCategories = null;
            List<NameAndValue>? availableStorageLocations = null;
            List<NameAndValue>? availableMeasurementSystems = null;
            List<NameAndValue>? availableCurrencies = null;
            List<NameAndValue>? availableShippingPackageTypes = null;
            List<NameAndValue>? availableAutoListRules = null;
            List<NameAndValue>? availableAutoRelistRules = null;
            List<NameAndValue>? availableSalePromotions = null;
            // The lookups run in sequence: each awaited call finishes before the next one starts,
            // so the total wait is the sum of all of them. If any call throws, the exception
            // leaves this method and the lists gathered so far are dropped. ConfigureAwait(false)
            // lets each continuation resume without the caller's synchronization context.
            if (populateAvailableValues)
            {
                // Listing types come from a static helper that takes no customerId, so this list
                // is the same for every customer. Durations, currencies and shipping package types
                // work the same way. Every other list goes through the helpers instance with
                // customerId and can differ per customer. This list feeds the ListingType column,
                // which is the only column typed DataTypeEnum.List.
                SortedList<string, object> availableListingTypesAsSortedList = Helpers.PopulateAvailableListingTypes();
                availableListingTypes = Helpers.ConvertSortedListToListOfNameAndValue(availableListingTypesAsSortedList);

                // Each per-customer list follows the same two steps: fetch a SortedList keyed by
                // string, then convert it to a List of NameAndValue. Only the converted list
                // reaches a column. Seller accounts go to the eBayUserId column.
                SortedList<string, object> availableSellerAccountsAsSortedList = await helpers.PopulateAvailableSellerAccountsAsync(customerId).ConfigureAwait(false);
                availableSellerAccounts = Helpers.ConvertSortedListToListOfNameAndValue(availableSellerAccountsAsSortedList);

                // Durations need no customer context. They feed the ListingDuration column, which
                // is a String column in the CommonFields bulk edit group.
                SortedList<string, object> availableDurationsAsSortedList = Helpers.PopulateAvailableDurations();
                availableDurations = Helpers.ConvertSortedListToListOfNameAndValue(availableDurationsAsSortedList);

                // Custom field group names feed the CFGroupName column. That is a Listing column,
                // not a ListingImport one, and it has no joined localized string.
                SortedList<string, object> availableCustomFieldGroupNamesAsSortedList = await helpers.PopulateAvailableCustomFieldGroupNamesAsync(customerId).ConfigureAwait(false);
                availableCustomFieldGroupNames = Helpers.ConvertSortedListToListOfNameAndValue(availableCustomFieldGroupNamesAsSortedList);

                // Consignors and consignor policies feed the ConsignorId and ConsignorPolicyId
                // columns. The ConsignorName and ConsignorPolicyName columns added later take no
                // value list.
                SortedList<string, object> availableConsignorsAsSortedList = await helpers.PopulateConsignorsAsync(customerId).ConfigureAwait(false);
                availableConsignors = Helpers.ConvertSortedListToListOfNameAndValue(availableConsignorsAsSortedList);

                SortedList<string, object> availableConsignorPoliciesAsSortedList = await helpers.PopulateConsignorPoliciesAsync(customerId).ConfigureAwait(false);
                availableConsignorPolicies = Helpers.ConvertSortedListToListOfNameAndValue(availableConsignorPoliciesAsSortedList);

                // Compatibility sets feed the CSId column. Description templates feed the column
                // whose property name is AdTemplateId, even though its label reads Description
                // Template Id.
                SortedList<string, object> availableCompatibilitySetsAsSortedList = await helpers.PopulateCompatibilitySetsAsync(customerId).ConfigureAwait(false);
                availableCompatibilitySets = Helpers.ConvertSortedListToListOfNameAndValue(availableCompatibilitySetsAsSortedList);

                SortedList<string, object> availableDescriptionTemplatesAsSortedList = await helpers.PopulateDescriptionTemplatesAsync(customerId).ConfigureAwait(false);
                availableDescriptionTemplates = Helpers.ConvertSortedListToListOfNameAndValue(availableDescriptionTemplatesAsSortedList);

                // Payment, shipping and return profiles feed PaymentProfileId, ShippingProfileId
                // and ReturnProfileId. Those three columns are String typed, unlike the Number
                // typed consignor, template and storage location Id columns.
                SortedList<string, object> availablePaymentProfilesAsSortedList = await helpers.PopulatePaymentProfilesAsync(customerId).ConfigureAwait(false);
                availablePaymentProfiles = Helpers.ConvertSortedListToListOfNameAndValue(availablePaymentProfilesAsSortedList);

                SortedList<string, object> availableShippingProfilesAsSortedList = await helpers.PopulateShippingProfilesAsync(customerId).ConfigureAwait(false);
                availableShippingProfiles = Helpers.ConvertSortedListToListOfNameAndValue(availableShippingProfilesAsSortedList);

                SortedList<string, object> availableReturnPolicyProfilesAsSortedList = await helpers.PopulateReturnPolicyProfilesAsync(customerId).ConfigureAwait(false);
                availableReturnPolicyProfiles = Helpers.ConvertSortedListToListOfNameAndValue(availableReturnPolicyProfilesAsSortedList);

                // Sites feed the column named Site, which is labelled eBay Site.
                SortedList<string, object> availableSitesAsSortedList = await helpers.PopulateSitesAsync(customerId).ConfigureAwait(false);
                availableSites = Helpers.ConvertSortedListToListOfNameAndValue(availableSitesAsSortedList);

                // Listing status values are built here rather than looked up. There are two
                // entries, and each key and value is the enum member name, so Active.ToString()
                // gives "Active". SortedList.Add throws on a duplicate key; the two distinct
                // members avoid that. The result is attached only to the ListingStatus column,
                // which is added only when isTemplate is false.
                SortedList<string, object> availableListingStatusAsSortedList = new();
                availableListingStatusAsSortedList.Add(ListingStatusCodeType.Active.ToString(), ListingStatusCodeType.Active.ToString());
                availableListingStatusAsSortedList.Add(ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Ended.ToString());
                availableListingStatus = Helpers.ConvertSortedListToListOfNameAndValue(availableListingStatusAsSortedList);

                // Store categories are fetched once. The same list object goes to both
                // Storefront_StoreCategoryId and Storefront_StoreCategory2Id, so both columns
                // share one instance and offer identical choices.
                SortedList<string, object> availableStoreCategoriesAsSortedList = await helpers.PopulateStoreCategoriesAsync(customerId).ConfigureAwait(false);
                availableStoreCategories = Helpers.ConvertSortedListToListOfNameAndValue(availableStoreCategoriesAsSortedList);

                // Storage locations feed the StorageLocationId column. The StorageLocationBin
                // column is a free text column and gets no list.
                SortedList<string, object> availableStorageLocationsAsSortedList = await helpers.PopulateStorageLocationsAsync(customerId).ConfigureAwait(false);
                availableStorageLocations = Helpers.ConvertSortedListToListOfNameAndValue(availableStorageLocationsAsSortedList);

                // Measurement systems are also built here. Interpolating an enum value gives its
                // member name, the same text ToString would return, so the keys and values read
                // "English" and "Metric". The list goes to the MeasurementSystem column.
                SortedList<string, object> availableMeasurementSystemsAsSortedList = new();
                availableMeasurementSystemsAsSortedList.Add($"{MeasurementSystemCodeType.English}", $"{MeasurementSystemCodeType.English}");
                availableMeasurementSystemsAsSortedList.Add($"{MeasurementSystemCodeType.Metric}", $"{MeasurementSystemCodeType.Metric}");
                availableMeasurementSystems = Helpers.ConvertSortedListToListOfNameAndValue(availableMeasurementSystemsAsSortedList);

                // Currencies and shipping package types skip the local SortedList variable. The
                // static helper's result is converted directly and goes to the Currency and
                // ShippingPackage columns.
                availableCurrencies = Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableCurrencies());

                availableShippingPackageTypes = Helpers.ConvertSortedListToListOfNameAndValue(Helpers.PopulateAvailableShippingPackageTypes());

                // Auto list rules and auto relist rules are both fetched on every populated call,
                // but each call attaches only one of them. Relist rules go to the RuleId column in
                // the non-template branch. Auto list rules go to the RuleId column in the template
                // branch.
                SortedList<string, object> availableAutoListRulesAsSortedList = await helpers.PopulateAvailableAutoListRulesAsync(customerId).ConfigureAwait(false);
                availableAutoListRules = Helpers.ConvertSortedListToListOfNameAndValue(availableAutoListRulesAsSortedList);

                SortedList<string, object> availableAutoRelistRulesAsSortedList = await helpers.PopulateAvailableAutoRelistRulesAsync(customerId).ConfigureAwait(false);
                availableAutoRelistRules = Helpers.ConvertSortedListToListOfNameAndValue(availableAutoRelistRulesAsSortedList);

                // Sale promotions feed PromotionalSaleId, which is added only when isTemplate is
                // false.
                SortedList<string, object> availableSalePromotionsAsSortedList = await helpers.PopulateAvailableSalePromotionsAsync(customerId).ConfigureAwait(false);
                availableSalePromotions = Helpers.ConvertSortedListToListOfNameAndValue(availableSalePromotionsAsSortedList);
            }

            // The capacity of 85 equals the 71 entries of this initializer plus the 14 columns
            // added straight after it. The list therefore holds exactly 85 items when the
            // isTemplate branch starts, and any further Add grows it. The eighth argument is a
            // comma-and-space joined string of localizer lookups. It is null for all Listing
            // entries except Description, which passes a plain literal. Every entry that gets a
            // value list also names BulkEditGroupEnum.CommonFields. Several flags pass IsDesktop,
            // so those descriptors change with that member.
            List<ColumnProperty> columnProperties = new(85)
            {
                new ColumnProperty(DocumentTypeEnum.ListingImport, "AverageUnitCost", localizer["Average Unit Cost"], null, true, true, null, $"{localizer["Average Unit Cost"]}, {localizer["AverageUnitCost"]}", DataTypeEnum.Amount,  false, IsDesktop, true, true, false, false, true),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "BestOfferAutoAcceptPrice", localizer["Best Offer Auto Accept Price"], null, true, true, null, $"{localizer["Best Offer Auto Accept Amount"]}, {localizer["BestOfferAutoAcceptAmount"]}, {localizer["Best Offer Auto Accept Price"]}, {localizer["BestOfferAutoAcceptPrice"]}", DataTypeEnum.Amount,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "BestOfferEnabled", localizer["Is Best Offer Enabled?"], null, false, true, null, $"{localizer["Enable Best Offer"]}, {localizer["EnableBestOffer"]}, {localizer["Best Offer Enabled"]}, {localizer["BestOfferEnabled"]}", DataTypeEnum.Boolean,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Brand", localizer["Brand"], null, false, true, null, $"{localizer["Brand"]}, {localizer["C:Brand"]}", DataTypeEnum.String,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "BuyItNowPrice", localizer["Buy It Now Price"], null, true, true, null, $"{localizer["BIN Price"]}, {localizer["Buy It Now Price"]}, {localizer["BuyItNowPrice"]}", DataTypeEnum.Amount, false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "CFGroupName", localizer["Custom Field Group Name"], null, false, true, null, null, DataTypeEnum.String,  false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableCustomFieldGroupNames),
                new ColumnProperty(DocumentTypeEnum.Listing, "CharityId", localizer["Charity Id"], null, false, true, null, null, DataTypeEnum.Number,  false, false, false, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ConditionDescription", localizer["Condition Description"], null, false, true, null, $"{localizer["Condition Description"]}, {localizer["ConditionDescription"]}", DataTypeEnum.Memo, false, false, true, true, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.Listing, "CSVFileName", localizer["Excel File Name"], null, false, false, null, null, DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ConditionDisplayName", localizer["Condition Display Name"], null, false, false, null, $"{localizer["Condition Display Name"]}, {localizer["ConditionDisplayName"]}", DataTypeEnum.String,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ConditionId", localizer["Condition Id"], null, true, true, null, $"{localizer["Condition"]}", DataTypeEnum.Number,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ConsignorId", localizer["Consignor Id"], null, true, true, null, $"{localizer["ConsignorID"]}, {localizer["Consignor ID"]}", DataTypeEnum.Number, false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableConsignors),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ConsignorPolicyId", localizer["Consignor Policy Id"], null, true, true, null, $"{localizer["ConsignorPolicyID"]}, {localizer["Consignor Policy ID"]}", DataTypeEnum.Number,  false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableConsignorPolicies),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "CrossBorderTrade", localizer["Cross Border Trade"], null, false, true, null, $"{localizer["Cross Border Trade"]}, {localizer["CrossBorderTrade"]}", DataTypeEnum.String,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "CSId", localizer["Compatibility Set Id"], null, true, true, null, $"{localizer["Compatibility Set Id"]}, {localizer["CompatibilitySetId"]}", DataTypeEnum.Number,  false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableCompatibilitySets),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Currency", localizer["Currency"], null, false, true, null, $"{localizer["Currency"]}", DataTypeEnum.String,  false, false, true, false, false,  false, false, BulkEditGroupEnum.CommonFields, availableCurrencies),
                new ColumnProperty(DocumentTypeEnum.Listing, "DateCreated", localizer["Date Created"], null, false, false, null, null, DataTypeEnum.DateTime,  false, true, true, true, false, false, true),
                new ColumnProperty(DocumentTypeEnum.Listing, "DateLastModifiedByWL", localizer["Date Last Modified"], null, false, false, null, null, DataTypeEnum.DateTime,  false, true, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "Description", localizer["Description"], null, false, true, null, "Description", DataTypeEnum.Memo, false, false, false, false, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "AdTemplateId", localizer["Description Template Id"], null, true, true, null, $"{localizer["Description Template ID"]}, {localizer["DescriptionTemplateID"]}", DataTypeEnum.Number,  false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableDescriptionTemplates),
                new ColumnProperty(DocumentTypeEnum.Listing, "DonationPercent", localizer["Donation Percent"], null, true, true, null, null, DataTypeEnum.Percentage,  false, false, true, false, false,  false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "EAN", localizer["EAN"], null, false, true, null, $"{localizer["EAN"]}", DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Notes", localizer["Notes"], null, false, true, null, $"{localizer["Notes"]}", DataTypeEnum.Memo,  false, false, true, false, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "eBayPlus", localizer["eBay Plus enabled?"], null, false, true, null, $"{localizer["eBayPlus"]}, {localizer["eBay Plus"]}, {localizer["eBay Plus enabled"]}, {localizer["eBayPlusEnabled"]}", DataTypeEnum.Boolean,  false, false, true, false, false,  false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "eBayUserId", localizer["eBay User Id"], null, false, true, null, $"{localizer["eBay User ID"]}, {localizer["eBayUserID"]}", DataTypeEnum.String,  false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableSellerAccounts),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ForceEndListingBeforeAutoRenewal", localizer["Force End Listing Before Auto Renewal?"], null, false, true, null, $"{localizer["Force End Listing Before Auto Renewal"]}", DataTypeEnum.Boolean, false,  false, true, true, false, false, true, BulkEditGroupEnum.CommonFields),
                new ColumnProperty(DocumentTypeEnum.Listing, "HasReservePrice", localizer["Has Reserve Price?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "IncludeeBayProductDetails", localizer["Include eBay Product Details?"], null, false, true, null, null, DataTypeEnum.Boolean, false, false, false, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "IncludeStockPhotoURL", localizer["Include Stock Photo Url?"], null, false, true, null, null, DataTypeEnum.Boolean, false, false, false, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "IsArchived", localizer["Is Archived?"], null, false, true, null, null, DataTypeEnum.Boolean,  false, false, true, true, false, false, true),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ISBN", localizer["ISBN"], null, false, true, null, $"{localizer["ISBN"]}, {localizer["ISBN_13"]}", DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ListingDuration", localizer["Listing Duration"], null, false, true, null, $"{localizer["Duration"]}", DataTypeEnum.String,  false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableDurations),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ListingId", localizer["Listing Id"], null, true, false, null, $"{localizer["ListingId"]}, {localizer["Listing Id"]}", DataTypeEnum.Number,  false, true, true, true, false, false, true),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ListingType", localizer["Listing Type"], null, false, true, null, $"{localizer["Listing Type"]}, {localizer["Format"]}",  DataTypeEnum.List,  false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableListingTypes),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "LotSize", localizer["Lot Size"], null, true, true, null, $"{localizer["Lot Size"]}, {localizer["LotSize"]}", DataTypeEnum.Number,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "MeasurementSystem", localizer["Measurement System"], null, false, true, null, $"{localizer["Measurement System"]}, {localizer["MeasurementSystem"]}, {localizer["Measurement Unit"]}, {localizer["MeasurementUnit"]}", DataTypeEnum.String,  false, false, true, false, false,  false, false, BulkEditGroupEnum.CommonFields, availableMeasurementSystems),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PackageHeight", localizer["Package Height"], null, true, true, null, $"{localizer["Package Height"]}, {localizer["PackageHeight"]}, {localizer["Package Depth"]}, {localizer["PackageDepth"]}", DataTypeEnum.Decimal,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PackageLength", localizer["Package Length"], null, true, true, null, $"{localizer["Package Length"]}, {localizer["PackageLength"]}", DataTypeEnum.Decimal,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PackageWidth", localizer["Package Width"], null, true, true, null, $"{localizer["Package Width"]}, {localizer["PackageWidth"]}", DataTypeEnum.Decimal,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "WeightMajor", localizer["Weight Major"], null, true, true, null, $"{localizer["Weight Major"]}, {localizer["WeightMajor"]}", DataTypeEnum.Decimal,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "WeightMinor", localizer["Weight Minor"], null, true, true, null, $"{localizer["Weight Minor"]}, {localizer["WeightMinor"]}", DataTypeEnum.Number,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "MinimumBestOfferPrice", localizer["Minimum Best Offer Price"], null, true, true, null, $"{localizer["Best Offer Auto Decline Amount"]}, {localizer["BestOfferAutoDeclineAmount"]}, {localizer["Minimum Best Offer Price"]}, {localizer["MinimumBestOfferPrice"]}", DataTypeEnum.Amount, false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "MPN", localizer["MPN"], null, false, true, null, $"{localizer["MPN"]}, {localizer["C:MPN"]}", DataTypeEnum.String,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "NumCompatibilities", localizer["Number of Compatibilities"], null, true, false, null, null, DataTypeEnum.Number,  false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "NumVariations", localizer["Number of Variations"], null, true, false, null, null, DataTypeEnum.Number,  false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "OriginalRetailPrice", localizer["Original Retail Price"], null, true, true, null, null, DataTypeEnum.Amount, false, false, false, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PaymentProfileId", localizer["Payment Profile Id"], null, true, true, null, $"{localizer["Payment Profile Id"]}, {localizer["PaymentProfileId"]}", DataTypeEnum.String,  false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availablePaymentProfiles),
                new ColumnProperty(DocumentTypeEnum.Listing, "PictureVariationSpecificName", localizer["Picture Variation Specific Name"], null, false, true, null, null, DataTypeEnum.String,  false, false, true, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PrimaryCategoryId", localizer["Primary Category Id"], null, true, true, null, $"{localizer["Primary Category ID"]}, {localizer["PrimaryCategoryID"]}, {localizer["Category"]}", DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "PrivateListing", localizer["Private Listing?"], null, false, true, null, $"{localizer["Private Listing"]}, {localizer["PrivateListing"]}, {localizer["Private Auction"]}, {localizer["PrivateAuction"]}", DataTypeEnum.Boolean, false, false, false, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "QuantityAvailable", localizer["Quantity Available"], null, true, true, null, $"{localizer["Available Quantity"]}, {localizer["AvailableQuantity"]}, {localizer["Quantity"]}", DataTypeEnum.Quantity,  false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ReservePrice", localizer["Reserve Price"], null, true, true, null, $"{localizer["Reserve Price"]}, {localizer["ReservePrice"]}", DataTypeEnum.Amount,  false, false, true, false, false,  false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ReturnProfileId", localizer["Return Profile Id"], null, true, true, null, $"{localizer["Return Profile Id"]}, {localizer["ReturnProfileId"]}", DataTypeEnum.String,  false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableReturnPolicyProfiles),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ScheduleTime", localizer["Schedule Time"], null, false, true, null, $"{localizer["Schedule Time"]}, {localizer["ScheduleTime"]}", DataTypeEnum.DateTime,  false, true, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "SecondaryCategory_CategoryId", localizer["Secondary Category Id"], null, true, true, null, $"{localizer["Secondary Category ID"]}, {localizer["SecondaryCategoryID"]}, {localizer["Category2"]}", DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ShippingPackage", localizer["Shipping Package Type"], null, false, true, null, $"{localizer["Shipping Package"]}, {localizer["ShippingPackage"]}", DataTypeEnum.String,  false, false, false, false, false, false, false, BulkEditGroupEnum.CommonFields, availableShippingPackageTypes),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ShippingIrregular", localizer["Shipping Irregular?"], null, false, true, null, $"{localizer["Shipping Irregular"]}, {localizer["ShippingIrregular"]}", DataTypeEnum.Boolean,  false, false, false, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "ShippingProfileId", localizer["Shipping Profile Id"], null, true, true, null, $"{localizer["Shipping Profile Id"]}, {localizer["ShippingProfileId"]}", DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableShippingProfiles),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Site", localizer["eBay Site"], null, false, true, null, $"{localizer["Site ID"]}, {localizer["SiteID"]}", DataTypeEnum.String, false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableSites),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Sku", localizer["SKU"], null, false, true, null, $"{localizer["SKU"]}, {localizer["Custom Label"]}, {localizer["CustomLabel"]}", DataTypeEnum.String,  false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "StartPrice", localizer["Start Price"], null, true, true, null, $"{localizer["Price"]}, {localizer["StartPrice"]}", DataTypeEnum.Amount,  false, IsDesktop, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "StorageLocationBin", localizer["Storage Location Bin"], null, false, true, null, $"{localizer["Storage Location Bin"]}, {localizer["StorageLocationBin"]}", DataTypeEnum.String,  false, false, true, false, false, false, true, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "StorageLocationId", localizer["Storage Location Id"], null, true, true, null, $"{localizer["Storage Location ID"]}, {localizer["StorageLocationID"]}", DataTypeEnum.Number, false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableStorageLocations),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Storefront_StoreCategory2Id", localizer["Store Category Id 2"], null, true, true, null, $"{localizer["Store Category ID2"]}, {localizer["StoreCategoryID2"]}, {localizer["StoreCategory2"]}", DataTypeEnum.Number,  false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableStoreCategories),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Storefront_StoreCategoryId", localizer["Store Category Id"], null, true, true, null, $"{localizer["Store Category ID"]}, {localizer["StoreCategoryID"]}, {localizer["StoreCategory"]}", DataTypeEnum.Number,  false, false, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableStoreCategories),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "SubTitle", localizer["Sub Title"], null, false, true, null, $"{localizer["Sub Title"]}, {localizer["SubTitle"]}", DataTypeEnum.String,  false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "Title", localizer["Title"], null, false, true, null, $"{localizer["Title"]}", DataTypeEnum.String,  false, true, true, true, false, false, false, BulkEditGroupEnum.TextFields),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "UPC", localizer["UPC"], null, false, true, null, $"{localizer["UPC"]}", DataTypeEnum.String,  false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.Listing, "UseStockPhotoURLAsGallery", localizer["Use Stock Photo As Gallery?"], null, false, true, null, null, DataTypeEnum.Boolean, false, false, false, false, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "UseTaxTable", localizer["Use Tax Table?"], null, false, true, null, $"{localizer["Use Tax Table"]}, {localizer["UseTaxTable"]}", DataTypeEnum.Boolean, false, false, true, true, false, false, false),
                new ColumnProperty(DocumentTypeEnum.ListingImport, "VATDetails_VATPercent", localizer["VAT Percent"], null, true, true, null, $"{localizer["VAT %"]}, {localizer["VAT%"]}, {localizer["VAT Percent"]}, {localizer["VATPercent"]}", DataTypeEnum.Number,  false, false, false, true,  false, false, false),
            };

            // These two Listing columns have no joined string and no value list. Their sixth
            // argument is false, so they differ from most initializer entries.
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "WLScheduleProcessedOn", localizer["WL Schedule Processed On"], null, false, false, null, null, DataTypeEnum.DateTime, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "SubmissionError", localizer["Error(s)"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false));
            // Pictures is the only column in the whole result whose first flag after the data type
            // is true. It is also the only column in the Pictures bulk edit group.
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "Pictures", localizer["Pictures"], null, false, true, null, $"{localizer["Pictures"]}", DataTypeEnum.String, true, false, true, false, false, false, false, BulkEditGroupEnum.Pictures));

            // The eleven columns from here through SecondaryCategoryName mirror Id columns by
            // property name, for example PaymentProfileName beside PaymentProfileId. Each one is a
            // ListingImport String column with a joined localized string, false as its sixth
            // argument and no value list or bulk edit group.
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "PaymentProfileName", localizer["Payment Profile Name"], null, false, false, null, $"{localizer["Payment Profile Name"]}, {localizer["PaymentProfileName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "ShippingProfileName", localizer["Shipping Profile Name"], null, false, false, null, $"{localizer["Shipping Profile Name"]}, {localizer["ShippingProfileName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "ReturnProfileName", localizer["Return Profile Name"], null, false, false, null, $"{localizer["Return Profile Name"]}, {localizer["ReturnProfileName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "ConsignorName", localizer["Consignor Name"], null, false, false, null, $"{localizer["Consignor Name"]}, {localizer["ConsignorName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "ConsignorPolicyName", localizer["Consignor Policy Name"], null, false, false, null, $"{localizer["Consignor Policy Name"]}, {localizer["ConsignorPolicyName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "DescriptionTemplateName", localizer["Description Template Name"], null, false, false, null, $"{localizer["Description Template Name"]}, {localizer["DescriptionTemplateName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "StoreCategoryName1", localizer["Store Category Name 1"], null, false, false, null, $"{localizer["Store Category Name 1"]}, {localizer["StoreCategoryName1"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "StoreCategoryName2", localizer["Store Category Name 2"], null, false, false, null, $"{localizer["Store Category Name 2"]}, {localizer["StoreCategoryName2"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "StorageLocationName", localizer["Storage Location Name"], null, false, false, null, $"{localizer["Storage Location Name"]}, {localizer["StorageLocationName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "PrimaryCategoryName", localizer["Primary Category Name"], null, false, false, null, $"{localizer["Primary Category Name"]}, {localizer["PrimaryCategoryName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "SecondaryCategoryName", localizer["Secondary Category Name"], null, false, false, null, $"{localizer["Secondary Category Name"]}, {localizer["SecondaryCategoryName"]}", DataTypeEnum.String, false, false, true, false, false, false, false));

            // Only this branch depends on the request type. When isTemplate is false, it adds 29
            // columns, among them BidCount, CurrentPrice, WatchCount, StartTime, EndTime,
            // eBayItemId, ListingStatus and the relist RuleId. When isTemplate is true, it adds
            // only the auto list RuleId. Each call adds exactly one RuleId column, so that
            // property name never appears twice.
            if (isTemplate == false)
            {
                // In this branch, eBayItemId, EndTime, ListingStatus, QuantitySold, StartTime,
                // RuleId and PromotionalSaleId are ListingImport columns with a joined localized
                // string. All the others are Listing columns with null in that position.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "AdminEnded", localizer["Is ended by eBay admin?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "BestOfferCount", localizer["Best Offer Count"], null, true, false, null, null, DataTypeEnum.Number, false, IsDesktop, true, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "BestOfferStatus", localizer["Best Offer Status"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "BidCount", localizer["Bid Count"], null, true, false, null, null, DataTypeEnum.Number, false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "CurrentPrice", localizer["Current Price"], null, true, false, null, null, DataTypeEnum.Amount, false, IsDesktop, true, true, false, false, false));
                // DateLastRefreshed matches DateCreated from the initializer in its flags,
                // including the true last flag. Both use DataTypeEnum.DateTime.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "DateLastRefreshed", localizer["Date Last Refreshed"], null, false, false, null, null, DataTypeEnum.DateTime, false, true, true, true, false, false, true));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "eBayItemId", localizer["eBay Item Id"], null, false, false, null, $"{localizer["eBayId"]}, {localizer["eBay Id"]}, {localizer["eBayItemId"]}", DataTypeEnum.String, false, false, true, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "EndTime", localizer["EndTime"], null, false, false, null, $"{localizer["End Time"]}", DataTypeEnum.DateTime, false, true, true, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "HasPublicMessages", localizer["Has Public Messages?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, false, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "HasUnansweredQuestions", localizer["Has Unanswered Questions?"], null, false, false, null, null, DataTypeEnum.Boolean, false, false, true,true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "HideFromSearch", localizer["Hide From Search?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, true, true,  false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "HitCount", localizer["Hit Count"], null, true, false, null, null, DataTypeEnum.Number,  false, false, true, false, false, false, false));
                // IsLocallyEdited passes true as its sixth argument and as its last flag. The
                // Boolean columns next to it pass false in both places.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "IsLocallyEdited", localizer["Is Locally Edited?"], null, false, true, null, null, DataTypeEnum.Boolean,  false, false, true, true, false, false, true));
                // ListingStatus takes the Active/Ended list built above. This column exists only
                // in this branch, so template requests never see those values.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "ListingStatus", localizer["Listing Status"], null, false, false, null, $"{localizer["Listing Status"]}", DataTypeEnum.String, false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableListingStatus));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "OriginalPrice", localizer["Original Price"], null, true, false, null, null, DataTypeEnum.Amount,  false, false, true, false, false, false, false));
                // Quantity is a separate Listing column from the QuantityAvailable ListingImport
                // column in the initializer. Both use DataTypeEnum.Quantity, as QuantitySold does
                // below.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "Quantity", localizer["Quantity"], null, true, false, null, null, DataTypeEnum.Quantity, false, IsDesktop, true, true,  false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "QuantitySold", localizer["Quantity Sold"], null, true, false, null, $"{localizer["Quantity Sold"]}", DataTypeEnum.Quantity,  false, IsDesktop, true, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "ReasonHideFromSearch", localizer["Reason Hidden from Search"], null, false, false, null, null, DataTypeEnum.String, false, false, true, false, false, false, false));
                // RelistedItemId, RelistFromeBayItemId and ViewItemURL pass false for all seven
                // flags after the data type. The other columns in this branch set at least one of
                // those flags.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "RelistedItemId", localizer["Relisted Item Id"], null, false, false, null, null, DataTypeEnum.String,  false, false, false, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "RelistFromeBayItemId", localizer["Relisted from Item Id"], null, false, false, null, null, DataTypeEnum.String,  false, false, false, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "ReserveMet", localizer["Reserve Met?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "SentToFacebook", localizer["Sent to Facebook?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "SentToTwitter", localizer["Sent to Twitter?"], null, false, false, null, null, DataTypeEnum.Boolean,  false, false, true, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "StartTime", localizer["Start Time"], null, false, false, null, $"{localizer["Start Time"]}", DataTypeEnum.DateTime, false, true, true, true, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "TotalQuestionCount", localizer["Total Question Count"], null, true, false, null, null, DataTypeEnum.Number, false, IsDesktop, true, true,  false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "ViewItemURL", localizer["View Item URL"], null, false, false, null, null, DataTypeEnum.String, false, false, false, false, false, false, false));
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, "WatchCount", localizer["Watch Count"], null, true, false, null, null, DataTypeEnum.Number,  false, false, true, false, false, false, false));
                // The relist form of RuleId is labelled Auto Relist Rule and passes true as its
                // last flag. The template form below passes false there.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "RuleId", localizer["Auto Relist Rule"], null, true, true, null, $"{localizer["Auto Relist Rule ID"]}, {localizer["AutoRelistRuleID"]}", DataTypeEnum.Number, false, IsDesktop, true, true, false, false, true, BulkEditGroupEnum.CommonFields, availableAutoRelistRules));

                // PromotionalSaleId is a Number column that takes the sale promotion list. Like
                // RuleId, it sits in the CommonFields group.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "PromotionalSaleId", localizer["Sale Promotion"], null, true, true, null, $"{localizer["Promotional Sale ID"]}, {localizer["PromotionalSaleID"]}", DataTypeEnum.Number, false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableSalePromotions));
            }
            else
            {
                // Template requests reuse the property name RuleId but label it Auto List Rule and
                // attach the auto list rules. A lookup by the name RuleId therefore succeeds in
                // both modes but returns different labels, flags and choices.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.ListingImport, "RuleId", localizer["Auto List Rule"], null, true, true, null, $"{localizer["Auto List Rule"]}, {localizer["AutoListRuleID"]}", DataTypeEnum.Number, false, IsDesktop, true, true, false, false, false, BulkEditGroupEnum.CommonFields, availableAutoListRules));
            }

            SortedList<string, object> schedulingIntervalValues = new();
            schedulingIntervalValues.Add("Minutes", "Minutes");
            schedulingIntervalValues.Add("Hours", "Hours");
            schedulingIntervalValues.Add("Days", "Days");
            // The property name is the enum member name from
            // ListingPropertyName.SchedulingInterval.ToString(). Unlike every other column, the
            // third argument is the fixed text "Scheduling Interval" and the localizer result goes
            // in the fourth position, where all other columns pass null. It is a TimeSpan column,
            // all seven of its flags are false, and it is added in both modes.
            columnProperties.Add(new ColumnProperty(DocumentTypeEnum.Listing, ListingPropertyName.SchedulingInterval.ToString(), "Scheduling Interval", localizer["schedulingInterval"], false, true, null, null, DataTypeEnum.TimeSpan, false, false, false, false, false, false, false));

            // Custom fields are read after all fixed columns and only for the products type, so
            // they always come last in the list. The query runs whether or not
            // populateAvailableValues is set. An empty result adds no columns.
            var allCustomFieldsByType = await GetAllCustomFieldsByTypeAsync(customerId, CustomFieldTypeEnum.Products).ConfigureAwait(false);
            foreach (var customField in allCustomFieldsByType)
            {
                // The label falls back to the raw field name when the display name is null, empty
                // or whitespace. For example, CFName "Color" with CFDisplayName "  " gives
                // "Color", while CFDisplayName "Shade" gives "Shade".
                string labelName = string.IsNullOrWhiteSpace(customField.CFDisplayName) ? customField.CFName : customField.CFDisplayName;
                // Each custom field column uses DocumentTypeEnum.CustomField and keeps CFName as
                // its property name even when the label differs. The eighth argument is "CF:" plus
                // the label, so the example above yields "CF:Shade". The label is raw field text
                // rather than a localizer lookup. These are the only columns whose sixth flag
                // after the data type is true.
                columnProperties.Add(new ColumnProperty(DocumentTypeEnum.CustomField, customField.CFName, labelName, null, false, true, null, $"CF:{labelName}", DataTypeEnum.String, false, false, true, false, false, true, false, BulkEditGroupEnum.TextFields));
            }

            // Every call builds a new list, so callers can modify it without affecting other
            // calls.
            return columnProperties;
        }
    }
}
