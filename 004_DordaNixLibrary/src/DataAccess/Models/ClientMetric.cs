/*
 * Holds a snapshot of counts, a DateCreated timestamp, and per-currency sales as plain settable
 * properties on top of BaseModel, with no logic of its own. Each currency suffix pairs a decimal
 * amount with a long order count. When serialized with System.Text.Json, every property is written
 * except the three marked JsonIgnore.
 */
using System;
using System.Text.Json.Serialization;

namespace DordaNix.Library.DataAccess.Models
{
    public class ClientMetric : BaseModel
    {
        /// <summary>
        /// If never assigned, this stays DateTime.MinValue and is serialized as that value.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public long NumComputers { get; set; }
        public long NumSites { get; set; }
        public long NumProducts { get; set; }
        public long NumInventoryProducts { get; set; }
        public long NumListings { get; set; }
        public long NumActiveListings { get; set; }
        public long NumWLScheduledistings { get; set; }
        public long NumeBayScheduledistings { get; set; }
        public long NumListingsWithLogo { get; set; }
        public long NumListingsWithVariations { get; set; }
        public long NumListingsWithCompatibilities { get; set; }
        public long NumListingsWithBestOffer { get; set; }
        public long NumTransactions { get; set; }
        public long NumOrders { get; set; }
        public long NumCategoriesUsed { get; set; }
        /// <summary>
        /// Decimal keeps base-10 amounts exact, so a total such as 0.10 plus 0.20 is exactly 0.30.
        /// </summary>
        public decimal SaleAmount_USD { get; set; }
        public long NumOrders_USD { get; set; }
        public decimal SaleAmount_CAD { get; set; }
        public long NumOrders_CAD { get; set; }
        public decimal SaleAmount_AUD { get; set; }
        public long NumOrders_AUD { get; set; }
        public decimal SaleAmount_GBP { get; set; }
        public long NumOrders_GBP { get; set; }
        public decimal SaleAmount_EUR { get; set; }
        public long NumOrders_EUR { get; set; }
        /// <summary>
        /// JsonIgnore leaves this out of JSON output and unset when JSON is read back.
        /// </summary>
        [JsonIgnore]
        public string DBConnectionString { get; set; }
        [JsonIgnore]
        public string SQLServerProperties { get; set; }
        /// <summary>
        /// From here on the counts are nullable, so an unassigned one stays null instead of
        /// becoming 0 like the counts above.
        /// </summary>
        public long? NumTwitterAccounts { get; set; }
        public long? NumFacebookAccounts { get; set; }
        public long? NumProductCustomFields { get; set; }
        public long? NumAdTemplates { get; set; }
        public long? NumAutomationRulesDefined { get; set; }
        public long? NumUniqueListingsWithPendingAutomationRule { get; set; }
        public long? NumConsignors { get; set; }
        public long? NumConsignorPolicies { get; set; }
        public long? NumListingsWithConsignor { get; set; }
        public long? NumPaymentProfiles { get; set; }
        public long? NumShippingProfiles { get; set; }
        public long? NumReturnPolicyProfiles { get; set; }
        /// <summary>
        /// Excluded from JSON, like the two string properties above.
        /// </summary>
        [JsonIgnore]
        public long? DBSizeInMB { get; set; }
    }
}
