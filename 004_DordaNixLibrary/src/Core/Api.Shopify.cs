using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.ShopifyApi;
using ShopifySharp;

namespace DordaNix.Library.Core
{
    /// <summary>
    /// Conversion between the stored Shopify products and ShopifySharp products, and the import
    /// of a customer's products from the store.
    /// </summary>
    public partial class Api
    {
        /// <summary>
        /// The products of the customer's first Shopify store, as stored products of the customer;
        /// no store gives an empty list.
        /// </summary>
        public async Task<List<ShopifyProduct>> GetAllShopifyProducts(string customerId)
        {
            var stores = await db.GetShopifyStore(customerId, null).ConfigureAwait(false);
            if (stores == null || stores.Count == 0)
            {
                return new List<ShopifyProduct>();
            }
            var products = await ShopifyManager.GetAllProducts(stores[0].ShopifyStoreName, stores[0].AccessToken).ConfigureAwait(false);
            var shopifyProducts = ConvertToShopifyProducts(products?.ToList() ?? new List<Product>());
            shopifyProducts.ForEach(p => p.CustomerId = customerId);
            return shopifyProducts;
        }

        public List<ShopifyProduct> ConvertToShopifyProducts(List<Product> products)
            => products.Where(p => p != null).Select(p => new ShopifyProduct
            {
                id = p.Id.HasValue ? $"{p.Id.Value}" : null,
                Title = p.Title,
                BodyHtml = p.BodyHtml,
                vendor = p.Vendor,
                ProductType = p.ProductType,
                Tags = p.Tags,
                PublishedScope = p.PublishedScope,
                Variants = (p.Variants ?? []).Select(v => new ShopifyProductVariant
                {
                    Title = v.Title,
                    Price = v.Price,
                    Sku = v.SKU,
                    Position = v.Position ?? 0,
                    InventoryPolicy = v.InventoryPolicy,
                    InventoryManagement = v.InventoryManagement,
                    Option1 = v.Option1,
                    Option2 = v.Option2,
                    Option3 = v.Option3,
                    Taxable = v.Taxable ?? false,
                    Barcode = v.Barcode,
                    Grams = v.Grams,
                    InventoryQuantity = v.InventoryQuantity,
                    RequiresShipping = v.RequiresShipping ?? false
                }).ToList(),
                Options = (p.Options ?? []).Select(o => new ShopifyProductOption
                {
                    Name = o.Name,
                    Position = o.Position ?? 0,
                    Values = (o.Values ?? []).ToList()
                }).ToList(),
                Images = (p.Images ?? []).Select(i => new ShopifyProductImage { Position = i.Position ?? 0, Src = i.Src }).ToList(),
                metafields = (p.Metafields ?? []).Select(m => new ShopifyMetafield { Key = m.Key, Value = m.Value?.ToString() }).ToList()
            }).ToList();

        /// <summary>
        /// A stored product without a numeric id becomes a product with no Id, which Shopify creates.
        /// </summary>
        public List<Product> ConvertFromShopifyProducts(List<ShopifyProduct> shopifyProducts)
            => shopifyProducts.Where(p => p != null).Select(p => new Product
            {
                Id = long.TryParse(p.id, out var id) ? id : null,
                Title = p.Title,
                BodyHtml = p.BodyHtml,
                Vendor = p.vendor,
                ProductType = p.ProductType,
                Tags = p.Tags,
                PublishedScope = p.PublishedScope,
                Variants = (p.Variants ?? []).Select(v => new ProductVariant
                {
                    Title = v.Title,
                    Price = v.Price,
                    SKU = v.Sku,
                    Position = v.Position,
                    InventoryPolicy = v.InventoryPolicy,
                    InventoryManagement = v.InventoryManagement,
                    Option1 = v.Option1,
                    Option2 = v.Option2,
                    Option3 = v.Option3,
                    Taxable = v.Taxable,
                    Barcode = v.Barcode,
                    Grams = v.Grams,
                    InventoryQuantity = v.InventoryQuantity,
                    RequiresShipping = v.RequiresShipping
                }).ToList(),
                Options = (p.Options ?? []).Select(o => new ProductOption { Name = o.Name, Position = o.Position, Values = o.Values }).ToList(),
                Images = (p.Images ?? []).Select(i => new ProductImage { Position = i.Position, Src = i.Src }).ToList(),
                Metafields = (p.metafields ?? []).Select(m => new MetaField { Key = m.Key, Value = m.Value }).ToList()
            }).ToList();
    }
}
