// Stand-in for the ShopifySharp package (not served here): the services the project calls, working
// on the stand-in's per-shop store instead of the Shopify API.

using ShopifySharp.Filters;
using ShopifySharp.Lists;
using static ShopifySharp.ShopStore;

namespace ShopifySharp
{
    public static class AuthorizationService
    {
        /// <summary>Exchanges the code from the shop's install callback for a new access token for that shop.</summary>
        public static Task<string> Authorize(string code, string myShopifyUrl, string shopifyApiKey, string shopifySecretKey)
        {
            if (string.IsNullOrWhiteSpace(code))
                throw new ArgumentException("An authorization code is required.", nameof(code));
            var accessToken = NewAccessToken();
            return Use(myShopifyUrl, null, shop =>
            {
                shop.AccessTokens.Add(accessToken);
                return accessToken;
            });
        }
    }

    public class ProductService
    {
        private readonly string shopDomain;
        private readonly string accessToken;

        public ProductService(string myShopifyUrl, string shopAccessToken)
        {
            shopDomain = myShopifyUrl;
            accessToken = shopAccessToken;
        }

        /// <summary>
        /// One page of products, of Shopify's default page size (50): the first, or the one that the filter's
        /// cursor (here the offset of its first product) names.
        /// </summary>
        public Task<ListResult<Product>> ListAsync(ListFilter<Product> filter = null) => Use(shopDomain, accessToken, shop =>
        {
            var offset = filter?.PageInfo == null ? 0 : int.Parse(filter.PageInfo);
            var next = offset + 50 < shop.Products.Count ? (offset + 50).ToString() : null;
            return new ListResult<Product>(shop.Products.Skip(offset).Take(50).ToList(), next);
        });

        public Task<Product> GetAsync(long productId) => Use(shopDomain, accessToken, shop => FindProduct(shop, productId));

        public Task<int> CountAsync(ProductCountFilter filter = null) => Use(shopDomain, accessToken, shop => shop.Products.Count);

        /// <summary>Unless options say Published = false, the product is published at once.</summary>
        public Task<Product> CreateAsync(Product product, ProductCreateOptions options = null) => Use(shopDomain, accessToken, shop =>
        {
            var created = Copy(product);
            created.Id = shop.NextId();
            created.CreatedAt = created.UpdatedAt = DateTimeOffset.UtcNow;
            created.PublishedAt = options?.Published == false ? null : created.CreatedAt;
            AssignIds(shop, created);
            shop.Products.Add(created);
            return created;
        });

        /// <summary>
        /// Fields the update sets replace the stored ones. Variants, options and images given replace the
        /// stored lists; an entry with a known id keeps the stored fields it does not set, one without an
        /// id is created.
        /// </summary>
        public Task<Product> UpdateAsync(long productId, Product product) => Use(shopDomain, accessToken, shop =>
        {
            var stored = FindProduct(shop, productId);
            var update = Copy(product);
            update.Variants = MergeById(stored.Variants, update.Variants, variant => variant.Id);
            update.Options = MergeById(stored.Options, update.Options, option => option.Id);
            update.Images = MergeById(stored.Images, update.Images, image => image.Id);
            Merge(stored, update);
            stored.Id = productId;
            stored.UpdatedAt = DateTimeOffset.UtcNow;
            AssignIds(shop, stored);
            return stored;
        });

        /// <summary>Removes the product and the inventory levels of its variants.</summary>
        public Task DeleteAsync(long productId) => Use(shopDomain, accessToken, shop =>
        {
            var product = FindProduct(shop, productId);
            var inventoryItemIds = product.Variants?.Select(variant => variant.InventoryItemId).ToList() ?? new List<long?>();
            shop.InventoryLevels.RemoveAll(level => inventoryItemIds.Contains(level.InventoryItemId));
            return shop.Products.Remove(product);
        });

        public Task<Product> PublishAsync(long productId) => SetPublished(productId, true);

        public Task<Product> UnpublishAsync(long productId) => SetPublished(productId, false);

        private Task<Product> SetPublished(long productId, bool publish) => Use(shopDomain, accessToken, shop =>
        {
            var product = FindProduct(shop, productId);
            product.PublishedAt = publish ? DateTimeOffset.UtcNow : null;
            product.UpdatedAt = DateTimeOffset.UtcNow;
            return product;
        });

        private static List<T> MergeById<T>(IEnumerable<T> stored, IEnumerable<T> update, Func<T, long?> id) where T : class =>
            update?.Select(entry => stored?.FirstOrDefault(old => id(entry) != null && id(old) == id(entry)) is { } old ? Merge(old, entry) : entry).ToList();

        /// <summary>New variants, options and images get ids (and each variant an inventory item) and a position.</summary>
        private static void AssignIds(ShopData shop, Product product)
        {
            var position = 0;
            foreach (var variant in product.Variants ?? Enumerable.Empty<ProductVariant>())
            {
                variant.Id ??= shop.NextId();
                variant.ProductId = product.Id;
                variant.InventoryItemId ??= shop.NextId();
                variant.Position ??= position + 1;
                position = variant.Position.Value;
            }
            position = 0;
            foreach (var option in product.Options ?? Enumerable.Empty<ProductOption>())
            {
                option.Id ??= shop.NextId();
                option.ProductId = product.Id;
                option.Position ??= position + 1;
                position = option.Position.Value;
            }
            position = 0;
            foreach (var image in product.Images ?? Enumerable.Empty<ProductImage>())
            {
                image.Id ??= shop.NextId();
                image.ProductId = product.Id;
                image.Position ??= position + 1;
                position = image.Position.Value;
            }
        }
    }

    public class ProductImageService
    {
        private readonly string shopDomain;
        private readonly string accessToken;

        public ProductImageService(string myShopifyUrl, string shopAccessToken)
        {
            shopDomain = myShopifyUrl;
            accessToken = shopAccessToken;
        }

        public Task<ProductImage> CreateAsync(long productId, ProductImage image) => Use(shopDomain, accessToken, shop =>
        {
            var product = FindProduct(shop, productId);
            var images = product.Images?.ToList() ?? new List<ProductImage>();
            var created = Copy(image);
            created.Id = shop.NextId();
            created.ProductId = productId;
            created.Position ??= images.Count + 1;
            images.Add(created);
            product.Images = images;
            product.UpdatedAt = DateTimeOffset.UtcNow;
            return created;
        });

        public Task<ProductImage> UpdateAsync(long productId, long imageId, ProductImage image) => Use(shopDomain, accessToken, shop =>
        {
            var product = FindProduct(shop, productId);
            var stored = product.Images?.FirstOrDefault(old => old.Id == imageId) ?? throw new KeyNotFoundException($"Not Found: image {imageId} of product {productId}");
            Merge(stored, Copy(image));
            stored.Id = imageId;
            stored.ProductId = productId;
            product.UpdatedAt = DateTimeOffset.UtcNow;
            return stored;
        });
    }

    public class LocationService
    {
        private readonly string shopDomain;
        private readonly string accessToken;

        public LocationService(string myShopifyUrl, string shopAccessToken)
        {
            shopDomain = myShopifyUrl;
            accessToken = shopAccessToken;
        }

        public Task<ListResult<Location>> ListAsync() => Use(shopDomain, accessToken, shop => new ListResult<Location>(shop.Locations));
    }

    public class InventoryLevelService
    {
        private readonly string shopDomain;
        private readonly string accessToken;

        public InventoryLevelService(string myShopifyUrl, string shopAccessToken)
        {
            shopDomain = myShopifyUrl;
            accessToken = shopAccessToken;
        }

        /// <summary>
        /// Sets the available quantity of an inventory item at a location (stocking it there if it was not),
        /// and the variant's inventory quantity to its total over all locations.
        /// </summary>
        public Task<InventoryLevel> SetAsync(InventoryLevel level) => Use(shopDomain, accessToken, shop =>
        {
            if (shop.Locations.All(location => location.Id != level.LocationId))
                throw new KeyNotFoundException($"Not Found: location {level.LocationId}");
            var stored = shop.InventoryLevels.FirstOrDefault(old => old.LocationId == level.LocationId && old.InventoryItemId == level.InventoryItemId);
            if (stored == null)
            {
                stored = new InventoryLevel { LocationId = level.LocationId, InventoryItemId = level.InventoryItemId };
                shop.InventoryLevels.Add(stored);
            }
            stored.Available = level.Available;
            stored.UpdatedAt = DateTimeOffset.UtcNow;
            var total = shop.InventoryLevels.Where(old => old.InventoryItemId == level.InventoryItemId).Sum(old => old.Available ?? 0);
            foreach (var variant in shop.Products.SelectMany(product => product.Variants ?? Enumerable.Empty<ProductVariant>()))
                if (variant.InventoryItemId == level.InventoryItemId)
                    variant.InventoryQuantity = total;
            return stored;
        });
    }
}
