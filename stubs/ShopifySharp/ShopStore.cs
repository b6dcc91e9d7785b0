// Stand-in for the ShopifySharp package (not served here): where the stand-in keeps each shop's data.

using System.Security.Cryptography;
using System.Text.Json;

namespace ShopifySharp
{
    /// <summary>One shop's data, kept as one JSON file per shop.</summary>
    internal sealed class ShopData
    {
        public List<Product> Products { get; set; } = new List<Product>();
        public List<Location> Locations { get; set; } = new List<Location>();
        public List<InventoryLevel> InventoryLevels { get; set; } = new List<InventoryLevel>();
        public List<string> AccessTokens { get; set; } = new List<string>();
        public long LastId { get; set; }

        internal long NextId() => ++LastId;
    }

    internal static class ShopStore
    {
        private static readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { WriteIndented = true };

        private static string Folder =>
            Environment.GetEnvironmentVariable("SHOPIFY_STUB_DIR") is { Length: > 0 } folder ? folder : Path.Combine(Path.GetTempPath(), "ShopifySharpStub");

        /// <summary>"https://My-Shop.myshopify.com/" and "my-shop.myshopify.com" name the same file.</summary>
        private static string FilePath(string shopDomain)
        {
            var name = shopDomain.Trim().ToLowerInvariant().Replace("https://", "").Replace("http://", "").TrimEnd('/');
            return Path.Combine(Folder, string.Concat(name.Select(c => char.IsLetterOrDigit(c) || c is '.' or '-' ? c : '_')) + ".json");
        }

        /// <summary>
        /// Loads the shop, runs the action and saves the shop, one call at a time. Once a token has been
        /// issued for the shop, only issued tokens are accepted. A new shop starts with one location, as
        /// every Shopify store has.
        /// </summary>
        internal static async Task<T> Use<T>(string shopDomain, string accessToken, Func<ShopData, T> action)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                var path = FilePath(shopDomain);
                ShopData shop;
                if (File.Exists(path))
                    shop = JsonSerializer.Deserialize<ShopData>(await File.ReadAllTextAsync(path).ConfigureAwait(false), jsonOptions);
                else
                {
                    shop = new ShopData();
                    shop.Locations.Add(new Location { Id = shop.NextId(), Name = "Shop location", Active = true });
                }
                if (accessToken != null && shop.AccessTokens.Count > 0 && !shop.AccessTokens.Contains(accessToken))
                    throw new UnauthorizedAccessException($"[API] Invalid API key or access token for {shopDomain}");

                var result = action(shop);
                Directory.CreateDirectory(Folder);
                await File.WriteAllTextAsync(path, JsonSerializer.Serialize(shop, jsonOptions)).ConfigureAwait(false);
                return result;
            }
            finally
            {
                gate.Release();
            }
        }

        internal static string NewAccessToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        /// <summary>A detached copy, so the caller's object is never changed by the store.</summary>
        internal static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, jsonOptions), jsonOptions);

        /// <summary>Copies every property the update sets (not null) onto the stored entity.</summary>
        internal static T Merge<T>(T stored, T update)
        {
            foreach (var property in typeof(T).GetProperties())
                if (property.GetValue(update) is { } value)
                    property.SetValue(stored, value);
            return stored;
        }

        internal static Product FindProduct(ShopData shop, long productId) =>
            shop.Products.FirstOrDefault(product => product.Id == productId) ?? throw new KeyNotFoundException($"Not Found: product {productId}");
    }
}
