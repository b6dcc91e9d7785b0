/*
 * Holds one eBay shipping profile for a user and site, with domestic and international cost
 * settings. Several list fields come in pairs: a JSON-ignored comma-separated string whose setter
 * splits it into a serialized string array. Code can fill the profile from one text column while
 * JSON carries only the arrays. IsDefault has no setter and is derived from
 * DefaultCategoryGroupName, so any non-blank group name marks the profile as default.
 */
namespace DordaNix.Library.DataAccess.Models;

using Newtonsoft.Json;

//Each account will have several shipping profiles
public class eBayShippingProfile : BaseModel
{
    #region Properties

    public string eBayUserId { get; set; } = string.Empty; // external property

    public string SiteId { get; set; } = string.Empty;

    public long ProfileId { get; set; }

    public string ProfileName { get; set; } = string.Empty;

    public string ProfileVersion { get; set; } = string.Empty;

    public string ProfileDesc { get; set; } = string.Empty;

    public DateTime? DeletedDate { get; set; } //external property

    private bool _isDefault = false;

    private string _categoryGroupNamesAsCSV = string.Empty;

    /// <summary>
    /// A non-blank value replaces CategoryGroupNames, e.g. "A,,B" gives ["A","B"]. Entries are not
    /// trimmed, and a blank or null value leaves the array as it was. After a JSON load this string
    /// stays empty while the array is restored directly.
    /// </summary>
    [JsonIgnoreAttribute]

    public string CategoryGroupNamesAsCSV
    {
        get { return _categoryGroupNamesAsCSV; }
        set
        {
            _categoryGroupNamesAsCSV = value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                CategoryGroupNames = _categoryGroupNamesAsCSV.Split(",",StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }

    public string[]? CategoryGroupNames { get; set; }

    private string _defaultCategoryGroupName = string.Empty;

    public string DefaultCategoryGroupName
    {
        get { return _defaultCategoryGroupName; }
        set
        {
            _defaultCategoryGroupName = value;
            // Keeps IsDefault in step with this field; because only this field is serialized,
            // loading it from JSON also restores IsDefault.
            _isDefault = !string.IsNullOrWhiteSpace(value);
        }
    }

    public bool IsDefault
    {
        get { return _isDefault; }
    }

    public int? DispatchTimeMax { get; set; }

    public string DispatchTimeReason { get; set; } = string.Empty;

    public string ShippingOption { get; set; } = string.Empty;

    private string _excludeShipToLocationsAsCSV = string.Empty;

    [JsonIgnoreAttribute]
    public string ExcludeShipToLocationsAsCSV
    {
        get { return _excludeShipToLocationsAsCSV; }
        set
        {
            _excludeShipToLocationsAsCSV = value;
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Same split as CategoryGroupNames, but the array starts empty rather than null,
                // and a blank value does not touch it.
                ExcludeShipToLocations = value.Split(",", StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }

    public string[] ExcludeShipToLocations { get; set; } = [];

    private string? _shipToLocationsAsCSV = string.Empty;

    public string[] ShipToLocations { get; set; } = [];

    //allows query
    [JsonIgnoreAttribute]
    public string? ShipToLocationsAsCSV
    {
        get { return _shipToLocationsAsCSV; }
        set
        {
            _shipToLocationsAsCSV = value;
            // Unlike the other CSV setters this checks only for null, so an empty string resets
            // ShipToLocations to an empty array while null leaves it unchanged.
            if (value != null)
            {
                ShipToLocations = value.Split(",", StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }

    public string DomesticShippingType { get; set; } = string.Empty;

    public decimal? DomesticPackagingHandlingCosts { get; set; }

    public string? DomesticRateTable { get; set; }

    public string CurrencyId { get; set; } = string.Empty;

    public bool? ApplyDomesticPromoShippingProfile { get; set; }

    //storeDiscountProfileId field to be kept empty if we cant find it in the merchandising api call
    public string? DomesticShippingDiscountProfileId { get; set; }

    public string InternationalShippingType { get; set; } = string.Empty;

    public decimal? InternationalPackagingHandlingCosts { get; set; }

    public string? InternationalRateTable { get; set; }

    public bool? ApplyInternationalPromoShippingProfile { get; set; }

    //storeDiscountProfileId field to be kept empty if we cant find it in the merchandising api call
    public string? InternationalShippingDiscountProfileId { get; set; }

    public bool? GlobalShipping { get; set; }

    /// <summary>
    /// Excluded from JSON, so this and WLProfileId live only in memory and are lost on a serialize
    /// round trip.
    /// </summary>
    [JsonIgnoreAttribute]
    public string? GivenName { get; set; }

    [JsonIgnoreAttribute]
    public long WLProfileId { get; set; }

    #endregion Properties
}
