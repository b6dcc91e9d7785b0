/*
 * Holds one seller account with its access keys, enablement text, account name and a set of
 * per-marketplace authorization flags.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class AmznSellerAccount : BaseModel
    {
        #region Properties
        public string? SellerId { get; set; }
        public string? AccessKey { get; set; }
        public string? SecretKey { get; set; }
        public string? MWSEnabledOn { get; set; }
        /// <summary>
        /// There is one bool per country code, each starting false, so a new account has no
        /// marketplace flagged. Supporting another marketplace means adding another property.
        /// </summary>
        public bool IsAuthorizedToSellOnCA { get; set; }
        public bool IsAuthorizedToSellOnUS { get; set; }
        public bool IsAuthorizedToSellOnMX { get; set; }
        public bool IsAuthorizedToSellOnDE { get; set; }
        public bool IsAuthorizedToSellOnES { get; set; }
        public bool IsAuthorizedToSellOnFR { get; set; }
        public bool IsAuthorizedToSellOnIN { get; set; }
        public bool IsAuthorizedToSellOnIT { get; set; }
        public bool IsAuthorizedToSellOnUK { get; set; }
        public bool IsAuthorizedToSellOnJP { get; set; }
        public bool IsAuthorizedToSellOnCN { get; set; }
        public string? AccountName { get; set; }
        #endregion Properties
    }
}
