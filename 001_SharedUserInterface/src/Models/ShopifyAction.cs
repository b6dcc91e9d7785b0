/*
 * Shopify product action strings; names differ from values, e.g. New holds "Add Product",
 * UnPublish holds "Un-Publish".
 */
namespace SharedUserInterface.Models
{
    public static class ShopifyAction
    {
        public const string New = "Add Product";
        public const string Edit = "Edit Product";
        public const string ImportProducts = "Import Products";
        public const string Publish = "Publish";
        public const string UnPublish = "Un-Publish";
    }
}
