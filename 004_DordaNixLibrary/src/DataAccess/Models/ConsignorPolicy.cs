/*
 * Holds a consignor fee policy as a header with its list of rate lines, and that list starts empty
 * rather than null. Each ConsignorPolicyRate gives a policy type and a percent or amount, with
 * flags for how the sale amount and shipping are counted.
 */
using Newtonsoft.Json;

namespace DordaNix.Library.DataAccess.Models
{
    public class ConsignorPolicy : BaseModel
    {
        #region Properties
        public long ConsignorPolicyId { get; set; }
        public string PolicyName { get; set; } = string.Empty;
        public DateTime DateCreated { get; set; }
        public DateTime? DateLastUpdated { get; set; }
        public decimal? AmountToChargeForEachListing { get; set; }
        public List<ConsignorPolicyRate> ConsignorPolicyRates { get; set; } = new();
        #endregion Properties
    }

    public class ConsignorPolicyRate
    {
        #region Properties
        /// <summary>
        /// The parent policy id is left out of JSON, so a deserialized rate keeps 0 here until the
        /// caller sets it.
        /// </summary>
        [JsonIgnore]
        public long ConsignorPolicyId { get; set; }
        public long LineId { get; set; }

        /// <summary>
        /// PolicyType travels in JSON as the enum member name, and the DataAnnotations attribute
        /// lets validation reject values that are not defined members.
        /// </summary>
        [System.ComponentModel.DataAnnotations.EnumDataType(typeof(Types.PolicyTypeEnum))]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Types.PolicyTypeEnum PolicyType { get; set; }

        public decimal PercentOrAmount { get; set; }
        public decimal? EndingSaleAmount { get; set; }
        public bool SaleAmountIncludesBuyerPaidShipping { get; set; }
        public bool ExcludeShippingIncurredFromExpenses { get; set; }
        public decimal? AdditionalAmountToChargeForPercentBasedSlabRate { get; set; }
        #endregion Properties
    }
}
