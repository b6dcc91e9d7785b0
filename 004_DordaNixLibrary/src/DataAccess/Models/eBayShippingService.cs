/*
 * Holds one shipping service entry for an eBay site, with its codes, timing range and requirement
 * flags. Two JSON-ignored text setters expand their input into serialized fields: ServiceTypes
 * into three booleans and ShippingCarriers into a string array. Stored JSON therefore carries the
 * derived values rather than the raw text. ShippingServicePackageDetails lists named packages,
 * each with its own dimension requirement.
 */
namespace DordaNix.Library.DataAccess.Models;

using Newtonsoft.Json;
using System;

//this is simply a lookup table to help in mapping codes - dont need internal ids to be in sync for this table
public class eBayShippingService : BaseModel
{
    #region Properties

    public string SiteId { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string ShippingService { get; set; } = string.Empty;

    public string CostGroupFlat { get; set; } = string.Empty;

    public string ShippingCategory { get; set; } = string.Empty;

    public int ShippingServiceId { get; set; }

    public bool ExpeditedService { get; set; }

    public bool InternationalService { get; set; }

    public int? ShippingTimeMax { get; set; }

    public int? ShippingTimeMin { get; set; }

    public string? ShippingServiceCode { get; set; }

    public bool DimensionsRequired { get; set; }

    public bool ValidForSellingFlow { get; set; }

    public bool SurchargeApplicable { get; set; }

    public bool CODService { get; set; }

    public int? MappedToShippingServiceId { get; set; }

    public bool WeightRequired { get; set; }

    /// <summary>
    /// possible values - Calculated, Flat and Freight (can be any one or multiples)
    /// </summary>
    private string? _serviceTypes = string.Empty;

    [JsonIgnoreAttribute]
    public string? ServiceTypes
    {
        get { return _serviceTypes; }
        set
        {
            _serviceTypes = value;
            if (value != null)
            {
                // Each flag is a case-sensitive substring test, e.g. "Flat,Calculated" sets
                // IsForFlatShipping and IsForCalculatedShipping true and IsForFreightShipping
                // false; a null value leaves all three flags as they were.
                IsForFlatShipping = value.IndexOf("Flat") == -1 ? false : true;
                IsForCalculatedShipping = value.IndexOf("Calculated") == -1 ? false : true;
                IsForFreightShipping = value.IndexOf("Freight") == -1 ? false : true;
            }
        }
    }

    public bool IsForFlatShipping { get; set; }

    public bool IsForCalculatedShipping { get; set; }

    public bool IsForFreightShipping { get; set; }

    private string? _shippingCarriers = string.Empty;

    [JsonIgnoreAttribute]
    public string? ShippingCarriers
    {
        get { return _shippingCarriers; }
        set
        {
            _shippingCarriers = value;
            if (value != null)
            {
                // Splits on commas without trimming and drops empty entries, e.g. "A,,B" gives
                // ["A","B"]; null leaves the array unchanged, while an empty string yields an
                // empty array.
                SupportedShippingCarriers = value.Split(",", StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }

    public string[]? SupportedShippingCarriers { get; set; }

    public ShippingServicePackageDetails[]? ShippingServicePackageDetails { get; set; }

    #endregion Properties
}

/// <summary>
/// Names one package type and whether it needs dimensions.
/// </summary>
public class ShippingServicePackageDetails
{
    public bool DimensionsRequired { get; set; }
    public string? Name { get; set; }
}
