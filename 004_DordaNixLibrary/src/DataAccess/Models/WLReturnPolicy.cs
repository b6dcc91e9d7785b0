/*
 * Wraps an Account API ReturnPolicy and presents it as flat properties, several of which depend on
 * each other through the wrapped object. Turning returns on defaults the cost payer to SELLER,
 * turning them off clears the payer, and ReturnPeriod is dropped unless returns are accepted, so
 * set AreReturnsAccepted before ReturnPeriod. The international settings follow the same order:
 * AreIntlReturnsAccepted must be true before IntlReturnPeriod or IsIntlShippingCostPaidByBuyer
 * take effect, and setting it false removes the whole override.
 */
using Newtonsoft.Json;
using System.Linq;
using DordaNix.Library.eBayApi.AccountApi;

namespace DordaNix.Library.DataAccess.Models
{
    using CategoryType = DordaNix.Library.eBayApi.AccountApi.CategoryType;

    public class WLReturnPolicy : BaseModel
    {
        public string eBayUserId { get; set; } = string.Empty;

        public string SiteId { get; set; } = string.Empty;

        public string PolicyId
        {
            get => Policy.ReturnPolicyId;
            set => Policy.ReturnPolicyId = value;
        }

        public string PolicyName
        {
            get => Policy.Name;
            set => Policy.Name = value;
        }

        public ReturnPolicy Policy { get; set; } = new ReturnPolicy();

        /// <summary>
        /// Reading installs one non-default category entry when the list is null; writing changes
        /// only the first entry and needs a non-empty list when one exists.
        /// </summary>
        [JsonIgnore]
        public bool IsDefault
        {
            get
            {
                if (Policy.CategoryTypes == null)
                {
                    Policy.CategoryTypes = new List<CategoryType>();
                    var cat = new CategoryType { Default = false };
                    Policy.CategoryTypes.Add(cat);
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
                    var cat = new CategoryType { Default = value };
                    Policy.CategoryTypes.Add(cat);
                }
            }
        }

        [JsonIgnore]
        public string? PolicyDesc
        {
            get => Policy.Description;
            set => Policy.Description = value;
        }

        [JsonIgnore]
        public bool AreReturnsAccepted
        {
            get => Policy.ReturnsAccepted;

            // An existing payer is kept when returns are turned on, so an earlier BUYER choice
            // survives as long as returns were not turned off in between.
            set
            {
                Policy.ReturnsAccepted = value;

                if (value)
                {
                    if (Policy.ReturnShippingCostPayer == null)
                    {
                        Policy.ReturnShippingCostPayer = $"{ReturnShippingCostPayerEnum.SELLER}";
                    }
                }
                else
                {
                    Policy.ReturnShippingCostPayer = null;
                }
            }
        }

        [JsonIgnore]
        public int ReturnPeriod
        {
            get
            {
                return Policy.ReturnPeriod?.Value ?? 0;
            }

            // With returns off, any value clears the period, so setting ReturnPeriod to 30 before
            // AreReturnsAccepted is true leaves it reading 0.
            set
            {
                if (!AreReturnsAccepted)
                {
                    Policy.ReturnPeriod = null;
                    return;
                }

                if (Policy.ReturnPeriod == null)
                {
                    Policy.ReturnPeriod = new TimeDuration()
                    {
                        Unit = $"{TimeDurationUnitEnum.DAY}"
                    };
                }

                Policy.ReturnPeriod.Value = value;
            }
        }

        /// <summary>
        /// Not tied to AreReturnsAccepted: setting false writes SELLER even when returns are off,
        /// and a null payer reads as false.
        /// </summary>
        [JsonIgnore]
        public bool IsShippingCostPaidByBuyer
        {
            get
            {
                return Policy.ReturnShippingCostPayer == $"{ReturnShippingCostPayerEnum.BUYER}";
            }
            
            set
            {
                if (value)
                {
                    Policy.ReturnShippingCostPayer = $"{ReturnShippingCostPayerEnum.BUYER}";
                }
                else
                {
                    Policy.ReturnShippingCostPayer = $"{ReturnShippingCostPayerEnum.SELLER}";
                }
            }
        }

        [JsonIgnore]
        public bool AreIntlReturnsAccepted
        {
            get => Policy.InternationalOverride?.ReturnsAccepted ?? false;
            
            // False drops the whole override, losing its period and payer along with the flag.
            set
            {
                if (value)
                {
                    if (Policy.InternationalOverride == null)
                    {
                        Policy.InternationalOverride = new InternationalReturnOverrideType();
                    }
                    Policy.InternationalOverride.ReturnsAccepted = value;
                }
                else
                {
                    Policy.InternationalOverride = null;
                }
            }
        }

        [JsonIgnore]
        public int IntlReturnPeriod
        {
            get
            {
                return Policy.InternationalOverride?.ReturnPeriod?.Value ?? 0;
            }

            // While international returns are off, the override is cleared instead of taking the
            // value; a newly created period gets the unit DAY.
            set
            {
                if (!AreIntlReturnsAccepted)
                {
                    Policy.InternationalOverride = null;
                }
                else
                {
                    if (Policy.InternationalOverride == null)
                    {
                        Policy.InternationalOverride = new InternationalReturnOverrideType();
                    }
                    if (Policy.InternationalOverride.ReturnPeriod == null)
                    {
                        Policy.InternationalOverride.ReturnPeriod = new TimeDuration()
                        {
                            Unit = $"{TimeDurationUnitEnum.DAY}"
                        };
                    }

                    Policy.InternationalOverride.ReturnPeriod.Value = value;
                }
            }
        }

        [JsonIgnore]
        public bool IsIntlShippingCostPaidByBuyer
        {
            get
            {
                return Policy.InternationalOverride?.ReturnShippingCostPayer == $"{ReturnShippingCostPayerEnum.BUYER}";
            }
            
            // Ignored while international returns are off, so this setter never creates the
            // override.
            set
            {
                if (AreIntlReturnsAccepted)
                {
                    if (value)
                    {
                        Policy.InternationalOverride.ReturnShippingCostPayer = $"{ReturnShippingCostPayerEnum.BUYER}";
                    }
                    else
                    {
                        Policy.InternationalOverride.ReturnShippingCostPayer = $"{ReturnShippingCostPayerEnum.SELLER}";
                    }
                }
            }
        }

        public long CountofListings { get; set; }
    }
}
