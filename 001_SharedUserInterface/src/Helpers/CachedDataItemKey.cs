/*
 * Enumerates keys for cached data items. Members are numbered from 0 in declared order, so
 * inserting or reordering members shifts every later value.
 */
namespace SharedUserInterface.Helpers;

public enum CachedDataItemKey
{
    UserPreferences,
    AvailableSites,
    AvailableCurrenciesBySite,
    AvailableAccounts,
    AvailableDescriptionTemplates,
    UserManagedFolders,
    AvailableConsignors,
    AvailableConsignorPolicies,
    AvailableCustomFields,
    ApiToken,
    IsUserLoggedIn,
    AvailablePackageTypes,
    SimpleSearchValue,
    Customer,
    SelectedIdsForBestOffers,
    GenerateBarCodesForIds,
    AllSelected,
    Query,
    IsDevEnvironment,
    ListingsPageSize,
    ListingsPageNumber,
    ListingTemplatesPageSize,
    ListingTemplatesPageNumber,
    TransactionsPageSize,
    TransactionsPageNumber,
    RefreshListingsPageOnVisibilityChangeDisabled,
    RefreshListingTemplatesPageOnVisibilityChangeDisabled,
    IsMarketplaceSetToeBay,
    IsMarketplaceSetToShopify,
    IsCSLoggedIn,
    /// <summary>
    /// LastLoginAt is the last member, with value 30, so adding new members after it leaves earlier
    /// values unchanged.
    /// </summary>
    LastLoginAt
}
