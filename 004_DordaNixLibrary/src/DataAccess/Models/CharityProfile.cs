/*
 * Holds one charity profile with its identifiers, name, logo, status and donation percentage.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class CharityProfile : BaseModel
    {
        #region Properties
        public long CharityProfileId { get; set; }
        public string? CharityId { get; set; }
        public string? CharityName { get; set; }
        public int? CharityNumber { get; set; }
        /// <summary>
        /// DonationPercent is nullable and unchecked, so keeping it in range is left to callers.
        /// </summary>
        public decimal? DonationPercent { get; set; }
        public string? LogoURL { get; set; }
        public string? Status { get; set; }
        #endregion Properties
    }
}
