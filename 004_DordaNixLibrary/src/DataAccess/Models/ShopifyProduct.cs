using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.Models
{
    public class ShopifyProduct : BaseModel
    {
        public string BodyHtml { get; set; }
        public bool IsArchived { get; set; }
        public List<ShopifyProductImage> Images { get; set; } = new List<ShopifyProductImage>();
        public List<ShopifyMetafield> metafields { get; set; } = new List<ShopifyMetafield>();
        public List<ShopifyProductOption> Options { get; set; } = new List<ShopifyProductOption>();
        public string ProductType { get; set; }
        public string PublishedScope { get; set; }
        public string Tags { get; set; }
        public string Title { get; set; }
        public List<ShopifyProductVariant> Variants { get; set; } = new List<ShopifyProductVariant>();
        public string vendor { get; set; }
        public bool IsLocallyEdited { get; set; }
        public string SubmissionError { get; set; }
        public int NumVariants { get; set; }
    }
}
