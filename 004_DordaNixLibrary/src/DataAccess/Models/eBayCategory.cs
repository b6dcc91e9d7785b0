/*
 * Holds one category with its place in the tree and the features it supports. The four identifying
 * strings start empty and both lists start empty, so on a new instance only the members declared
 * nullable can be null.
 */
namespace DordaNix.Library.DataAccess.Models
{
    public class eBayCategory : BaseModel
    {
        #region Properties
        /// <summary>
        /// The new modifier hides any inherited SiteId, so code holding this object as a BaseModel
        /// reads the inherited member, not this one.
        /// </summary>
        public new string SiteId { get; set; } = string.Empty;
        public string CategoryId { get; set; } = string.Empty;
        public string CategoryName { get; set; } = string.Empty;
        public string CategoryParentId { get; set; } = string.Empty;

        public bool AutoPayEnabled { get; set; }
        public bool B2BVATEnabled { get; set; }
        public bool BestOfferEnabled { get; set; }
        public int CategoryLevel { get; set; }
        public List<NameAndValue> Conditions { get; set; } = new();
        public string[]? CategoryParentIds { get; set; }
        public bool Expired { get; set; }
        public bool IntlAutosFixedCat { get; set; }
        public bool LeafCategory { get; set; }
        public bool LSD { get; set; }
        public bool ORPA { get; set; }
        public bool ORRA { get; set; }
        public bool SellerGuaranteeEligible { get; set; }
        public bool Virtual { get; set; }
        public WLItemConditionPolicy? ItemConditionPolicy { get; set; }
        public bool SupportsVariations { get; set; }
        public bool SupportsKTypes { get; set; }
        public string? CompatibleVehicleType { get; set; }
        public bool BestOfferAutoAcceptEnabled { get; set; }
        public bool BestOfferAutoDeclineEnabled { get; set; }
        /// <summary>
        /// ParentCategories nests full objects of this same type, while CategoryParentIds is a
        /// separate array, and nothing here keeps the two in step.
        /// </summary>
        public List<eBayCategory> ParentCategories { get; set; } = new();

        #endregion Properties
    }
}
