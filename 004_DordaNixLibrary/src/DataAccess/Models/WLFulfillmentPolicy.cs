/*
 * Wraps an eBay Account API FulfillmentPolicy and exposes flat properties that read and write its
 * nested category types and shipping options, so callers never deal with those lists directly. The
 * wrapped Policy holds all the state. Getters mostly fall back to 0, null or NOT_SPECIFIED when a
 * structure is missing, while most setters first create the missing list or the DOMESTIC or
 * INTERNATIONAL option before writing. The derived properties carry JsonIgnore, so JSON keeps
 * their values once, inside Policy. Cost-type setters clear handling fees and per-service costs
 * that do not fit the new type, so set the cost type before setting fees.
 */
using System.Globalization;
using Newtonsoft.Json;
using DordaNix.Library.eBayApi.AccountApi;

namespace DordaNix.Library.DataAccess.Models
{
    using CategoryType = DordaNix.Library.eBayApi.AccountApi.CategoryType;

    public class WLFulfillmentPolicy : BaseModel
    {
        /// <summary>
        /// Has no storage of its own: it reads and writes the id inside Policy, and it is
        /// serialized because it has no JsonIgnore.
        /// </summary>
        public string PolicyId
        {
            get => Policy.FulfillmentPolicyId; 
            set => Policy.FulfillmentPolicyId = value;
        }
        
        public string PolicyName
        {
            get => Policy.Name;
            set => Policy.Name = value;
        }
        
        /// <summary>
        /// Reading this has a side effect: when CategoryTypes is null, the getter adds a list
        /// holding one non-default entry. It returns true if any entry is marked Default. The
        /// setter writes only the first entry, and an existing but empty list makes First throw.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault
        {
            get
            {
                if (Policy.CategoryTypes == null)
                {
                    Policy.CategoryTypes = new List<CategoryType>();
                    CategoryType catType = new CategoryType { Default = false };
                    Policy.CategoryTypes.Add(catType);
                }

                return Policy.CategoryTypes.FirstOrDefault(p => p.Default) != null;
            }
            set
            {
                if (Policy.CategoryTypes != null)
                {
                    Policy.CategoryTypes.First().Default = value;
                }
                else
                {
                    Policy.CategoryTypes = new List<CategoryType>();
                    CategoryType catType = new CategoryType { Default = value };
                    Policy.CategoryTypes.Add(catType);
                }
            }
        }

        [JsonIgnore]
        public int HandlingTime
        {
            // The stored unit is not checked on read, so only the number comes back, and a missing
            // HandlingTime reads as 0. The setter always stores the value in DAY units.
            get => Policy.HandlingTime?.Value ?? 0;
            set => Policy.HandlingTime = new TimeDuration { Unit = TimeDurationUnitEnum.DAY.ToString(), Value = value };
        }

        [JsonIgnore]
        public string DomesticShippingCostType
        {
            // Freight wins over local pickup, and both win over the domestic option's cost type.
            // For example, FreightShipping and LocalPickup both true read as "FREIGHT". If a
            // domestic option exists without a CostType, this returns that null and not
            // NOT_SPECIFIED.
            get
            {
                if (Policy.FreightShipping)
                {
                    return "FREIGHT";
                }
                else if (Policy.LocalPickup)
                {
                    return "LOCALPICKUP";
                }
                else
                {
                    if (Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == nameof(ShippingOptionTypeEnum.DOMESTIC)) != null)
                    {
                        return Policy.ShippingOptions.First(o => o.OptionType == nameof(ShippingOptionTypeEnum.DOMESTIC)).CostType;
                    }
                    else
                    {
                        return $"{ShippingCostTypeEnum.NOT_SPECIFIED}";
                    }
                }
            }
            
            // Choosing freight or local pickup drops every shipping option, international
            // included, so the international cost type, handling fees and rate tables set before
            // are lost. Any other value keeps the options, only rewrites the domestic one, and
            // clears FreightShipping and LocalPickup.
            set
            {
                if (value == "FREIGHT")
                {
                    Policy.FreightShipping = true;
                    Policy.LocalPickup = false;
                    Policy.ShippingOptions = null;
                }
                else if (value == "LOCALPICKUP")
                {
                    Policy.FreightShipping = false;
                    Policy.LocalPickup = true;
                    Policy.ShippingOptions = null;
                }
                else
                {
                    Policy.FreightShipping = false;
                    Policy.LocalPickup = false;
                    if (Policy.ShippingOptions == null)
                    {
                        Policy.ShippingOptions = new List<ShippingOption>();
                    }
                    // Finds the domestic option or creates one, so CostType always has a target
                    // even on a policy that had no options.
                    ShippingOption? domesticShipping = Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}");
                    if (domesticShipping == null)
                    {
                        domesticShipping = new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.DOMESTIC}" };
                        Policy.ShippingOptions.Add(domesticShipping);
                    }

                    domesticShipping.CostType = value;
                    // A handling fee survives only under CALCULATED. For example, switching to
                    // FLAT_RATE drops PackageHandlingCost but keeps every service's costs.
                    if(value != $"{ShippingCostTypeEnum.CALCULATED}")
                    {
                        domesticShipping.PackageHandlingCost = null;
                    }

                    // The services themselves stay in place; only their cost amounts are cleared.
                    // So switching from FLAT_RATE to CALCULATED keeps the service list but nulls
                    // ShippingCost and AdditionalShippingCost on each entry.
                    if(value != $"{ShippingCostTypeEnum.FLAT_RATE}" && domesticShipping.ShippingServices != null)
                    {
                        foreach (ShippingService service in domesticShipping.ShippingServices)
                        {
                            service.ShippingCost = null;
                            service.AdditionalShippingCost = null;
                        }
                    } 
                }
            }
        }

        [JsonIgnore]
        public string InternationalShippingCostType
        {
            get
            {
                // Reading does not create an option. A policy with no INTERNATIONAL option reads
                // as NOT_SPECIFIED.
                if (Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == nameof(ShippingOptionTypeEnum.INTERNATIONAL)) != null)
                {
                    return Policy.ShippingOptions.First(o => o.OptionType == nameof(ShippingOptionTypeEnum.INTERNATIONAL)).CostType;
                }
                else
                {
                    return $"{ShippingCostTypeEnum.NOT_SPECIFIED}";
                }
            }

            set
            {
                // Setting any value, NOT_SPECIFIED included, makes sure an INTERNATIONAL option
                // exists. So writing NOT_SPECIFIED leaves an option entry that has that cost type
                // and no services.
                if (Policy.ShippingOptions == null)
                {
                    Policy.ShippingOptions = new List<ShippingOption>();
                }
                ShippingOption? InternationalShipping = Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}");
                if (InternationalShipping == null)
                {
                    InternationalShipping = new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.INTERNATIONAL}" };
                    Policy.ShippingOptions.Add(InternationalShipping);
                }
                
                InternationalShipping.CostType = value;
                if (value != $"{ShippingCostTypeEnum.CALCULATED}")
                {
                    InternationalShipping.PackageHandlingCost = null;
                }

                // Unlike the domestic setter, NOT_SPECIFIED removes the international service list
                // altogether. Because the list is then null, the loop below is skipped.
                if (value == $"{ShippingCostTypeEnum.NOT_SPECIFIED}")
                {
                    InternationalShipping.ShippingServices = null;
                }

                if (value != $"{ShippingCostTypeEnum.FLAT_RATE}" && InternationalShipping.ShippingServices != null)
                {
                    foreach (ShippingService service in InternationalShipping.ShippingServices)
                    {
                        service.ShippingCost = null;
                        service.AdditionalShippingCost = null;
                    }
                }    
            }
            
        }

        [JsonIgnore]
        public decimal? DomesticPackagingHandlingCosts
        {
            get
            {
                // The stored string is parsed with the invariant culture, so "4.50" reads as 4.50.
                // A missing option, a missing fee or text that cannot be parsed all read as null.
                if (Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}")?.PackageHandlingCost?.Value is string amountValue && decimal.TryParse(amountValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value))
                {
                    return value;
                }
                return null;
            }
            // Assigning null does not remove the fee. Convert.ToString on a null decimal? gives an
            // empty string, which the getter cannot parse and so reads back as null. A missing
            // domestic option is created first.
            set
            {
                if (Policy.ShippingOptions == null)
                {
                    Policy.ShippingOptions = new List<ShippingOption>();
                }
                if (Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}") == null)
                {
                    Policy.ShippingOptions.Add(new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.DOMESTIC}" });
                }
                // The fee is kept as a string made with the invariant culture, and the getter parses
                // it with the invariant culture too.
                Policy.ShippingOptions.First(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}").PackageHandlingCost = new Amount { Value = Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
        }

        [JsonIgnore]
        public decimal? InternationalPackagingHandlingCosts
        {
            get
            {
                // Uses the same invariant-culture parse as the domestic fee, on the INTERNATIONAL
                // option only.
                if (Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}")?.PackageHandlingCost?.Value is string amountValue && decimal.TryParse(amountValue, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value))
                {
                    return value;
                }
                return null;
            }
            // Mirrors the domestic fee setter, including how a null value is stored and read back.
            // A fee set here survives only until the next international cost-type assignment that
            // is not CALCULATED.
            set
            {
                if(Policy.ShippingOptions == null)
                {
                    Policy.ShippingOptions = new List<ShippingOption>();
                }
                if (Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}") == null)
                {
                    Policy.ShippingOptions.Add(new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.INTERNATIONAL}" });
                }
                Policy.ShippingOptions.First(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}").PackageHandlingCost = new Amount { Value = Convert.ToString(value, CultureInfo.InvariantCulture) };
            }
        }

        [JsonIgnore]
        public string? DomesticRateTableId
        {
            get
            {
                // Reads without creating anything, so a policy with no domestic option returns
                // null.
                return Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}")?.RateTableId;
            }
            set
            {
                // Even assigning null creates the missing list and domestic option, so clearing a
                // rate table on an empty policy adds an empty DOMESTIC option.
                if (Policy.ShippingOptions == null)
                {
                    Policy.ShippingOptions = new List<ShippingOption>();
                }
                if (Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}") == null)
                {
                    Policy.ShippingOptions.Add(new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.DOMESTIC}" });
                }
                Policy.ShippingOptions.First(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}").RateTableId = value;
            }
        }

        [JsonIgnore]
        public string? InternationalRateTableId
        {
            get
            {
                return Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}")?.RateTableId;
            }
            set
            {
                // Same create-then-write steps as the domestic rate table, aimed at the
                // INTERNATIONAL option.
                if (Policy.ShippingOptions == null)
                {
                    Policy.ShippingOptions = new List<ShippingOption>();
                }
                if (Policy.ShippingOptions.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}") == null)
                {
                    Policy.ShippingOptions.Add(new ShippingOption { OptionType = $"{ShippingOptionTypeEnum.INTERNATIONAL}" });
                }
                Policy.ShippingOptions.First(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}").RateTableId = value;
            }
        }

        [JsonIgnore]
        public string? PolicyDesc 
        {
            get => Policy.Description;
            set => Policy.Description = value; 
        }

        [JsonIgnore]
        public ShippingOption? DomesticShipping
        {
            get
            {
                // Returns the same ShippingOption instance held in Policy's list, so edits made
                // through it change the policy directly. It is null when no domestic option
                // exists.
                return Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.DOMESTIC}");
            }
        }

        [JsonIgnore]
        public ShippingOption? IntlShipping 
        {
            get
            {
                // Read-only lookup with no side effects. It returns the live INTERNATIONAL option,
                // or null when there is none.
                return Policy.ShippingOptions?.FirstOrDefault(o => o.OptionType == $"{ShippingOptionTypeEnum.INTERNATIONAL}");
            }
        }

        [JsonIgnore]
        public bool GlobalShipping
        {
            get => Policy.GlobalShipping;
            set => Policy.GlobalShipping = value;
        }

        /// <summary>
        /// Stored on the wrapper itself and serialized alongside Policy, not derived from it.
        /// </summary>
        public string eBayUserId { get; set; } = string.Empty;
        public string SiteId { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to an empty FulfillmentPolicy so that every property above can dereference it
        /// right away. Replacing the whole object changes what all of those properties read and
        /// write.
        /// </summary>
        public FulfillmentPolicy Policy { get; set; } = new FulfillmentPolicy();
        /// <summary>
        /// A plain stored count. Nothing in this class updates it from Policy.
        /// </summary>
        public long CountofListings { get; set; }
    }
}
