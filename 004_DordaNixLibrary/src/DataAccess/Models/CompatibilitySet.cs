/*
 * Holds one compatibility set attached to either a listing or a template. IsTemplate decides which
 * kind of id ListingOrTemplateId holds.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class CompatibilitySet : BaseModel
    {
        #region Properties
        public long CSId { get; set; }
        public string? Name { get; set; }
        public bool IsTemplate { get; set; }
        public long ListingOrTemplateId { get; set; }
        public string? CompatibleVehicleType { get; set; }
        public DateTime DateCreated { get; set; }
        #endregion Properties
    }
}
