using Microsoft.Extensions.Localization;
using ShopifySharp;
using ShopifySharp.Filters;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Api.Requests;

namespace DordaNix.Library.ShopifyApi
{
    /// <summary>
    /// Wraps ShopifySharp calls for one store; every public method is static and builds its own
    /// service from the store URL and access token, so the injected fields are never read by these
    /// methods.
    /// </summary>
    public class ShopifyManager
    {
        private const string ShopifyApiKey = "<SHOPIFY_API_KEY>";
        private const string ShopifySecretKey = "<SHOPIFY_SECRET_KEY>";

        private readonly IDbManager db;
        private readonly IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer;
        public ShopifyManager(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer)
        {
            this.db = db;
            this.localizer = localizer;
        }

        #region Authentication methods
        /// <summary>
        /// Generates an access token 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static async Task<string> GetAccessTokenAsync(GetShopifyStoreAccessTokenRequest request)
        {
            // Swaps the authorization code from the store's install callback for a permanent
            // access token, using the app's API key and secret.
            var accessToken = await AuthorizationService.Authorize(request.Code, request.Shop, ShopifyApiKey, ShopifySecretKey);
            return accessToken;
        }
        #endregion

        #region Public controllers
        /// <summary>
        /// Gets all products for a store
        /// </summary>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="myShopifyUrl">The store url</param>
        /// <returns>A sequence of Products</returns>
        public static async Task<IEnumerable<Product>> GetAllProducts(string myShopifyUrl, string shopAccessToken)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            // Each page returned by ListAsync is read in turn until no next page remains.
            var products = await service.ListAsync();        
            var allProducts = new List<Product>(products.Items);
            while (products.HasNextPage)
            {
                products = await service.ListAsync(products.GetNextPageFilter());
                allProducts.AddRange(products.Items);
            }
            return allProducts;
        }

        /// <summary>
        /// Gets a single product
        /// </summary>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="myShopifyUrl">The store url</param>
        /// <returns>The shopify product entity</returns>
        public static async Task<Product> GetProduct(string myShopifyUrl, string shopAccessToken, long productId)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            var product = await service.GetAsync(productId);

            return product;
        }

        /// <summary>
        /// Gets count of products synchronized in Shopify for logged in user.
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <returns></returns>
        public static async Task<int> GetCountOfProducts(string myShopifyUrl, string shopAccessToken)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            // The cast selects the CountAsync overload that takes a ProductCountFilter, and a null
            // filter counts every product in the store.
            var nullExpression = (ProductCountFilter)null;

            var count = await service.CountAsync(nullExpression);

            return count;
        }

        /// <summary>
        /// Creates a new Shopify product in Shopify store.
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="product">The listing or product to create</param>
        /// <returns></returns>
        public static async Task<Product> CreateProduct(string myShopifyUrl, string shopAccessToken, Product product, bool publish)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            // The publish flag decides whether the product is visible as soon as it is created.
            product = await service.CreateAsync(product, new ProductCreateOptions { Published = publish });

            return product;
        }

        /// <summary>
        /// Updates a Shopify product.
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="product">The listing or product to update</param>
        /// <returns></returns>
        public static async Task<Product> UpdateProduct(string myShopifyUrl, string shopAccessToken, Product product)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            // Each image gets the product id before the images are saved, because
            // UpdateProductImages sends them to that product.
            if (product.Images != null)
            {
                foreach (var image in product.Images)
                {
                    image.ProductId = product.Id;
                }
            }

            // Images are saved through the image service first, so the product sent next carries
            // images that already have ids.
            product = await UpdateProductImages(myShopifyUrl, shopAccessToken, product).ConfigureAwait(false);

            // Requires product.Id to hold a value; a null Id throws InvalidOperationException. The
            // product given back is the local object, not the response from this call.
            await service.UpdateAsync(product.Id.Value, product);

            return product;
        }

        /// <summary>
        /// Updates the pictures for the given product. Create new pictures that don't currently exist and update the pictures that do already exist.
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="product">The ShopifyProduct object with the list of pictures to create and update.</param>
        /// <returns>The updated ShopifyProduct</returns>
        public static async Task<Product> UpdateProductImages(string myShopifyUrl, string shopAccessToken, Product product)
        {
            var service = new ProductImageService(myShopifyUrl, shopAccessToken);

            var updatedImages = new List<ProductImage>();

            if (product.Images != null)
            {
                foreach (var image in product.Images)
                {
                    image.ProductId = product.Id;
                    // Spaces in the source URL are encoded as %20; for example "a b.png" becomes
                    // "a%20b.png". Src must not be null.
                    image.Src = image.Src.Replace(" ", "%20");

                    ProductImage updatedImage;

                    // An image with an id is updated in place; an image without one is created,
                    // and the store assigns its id.
                    if (image.Id != null)
                    {
                        updatedImage = await service.UpdateAsync(product.Id.Value, image.Id.Value, image);
                    }
                    else
                    {
                        updatedImage = await service.CreateAsync(product.Id.Value, image);
                    }

                    // Images are saved one at a time in list order. If a call fails partway
                    // through, the images saved before it stay saved, but product.Images is not
                    // replaced.
                    updatedImages.Add(updatedImage);
                }

                // Replaces the list with the store's copies, so newly created images now carry
                // their assigned ids.
                product.Images = updatedImages;
            }

            return product;
        }

        /// <summary>
        /// Deletes a product from a Shopify store.
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="productId">The product id of the product to be deleted</param>
        /// <returns></returns>
        public static async Task DeleteProduct(string myShopifyUrl, string shopAccessToken, long productId)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            await service.DeleteAsync(productId);
        }

        /// <summary>
        /// Publishes or unpublishes a shopify product
        /// </summary>
        /// <param name="myShopifyUrl">The store url</param>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="productId">The product id of the product to be published or unpublished</param>
        /// <param name="publish">Flag indicating if the product should be published  or unpublished</param>
        /// <returns></returns>
        public static async Task<Product> UpdatePublishStatusOfProduct(string myShopifyUrl, string shopAccessToken, long productId, bool publish)
        {
            var service = new ProductService(myShopifyUrl, shopAccessToken);

            if (publish)
            {
                return await service.PublishAsync(productId);
            }
            else
            {
                return await service.UnpublishAsync(productId);
            }
        }

        /// <summary>
        /// Gets all locations for a store
        /// </summary>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="myShopifyUrl">The store url</param>
        /// <returns>A sequence of locations</returns>
        public static async Task<IEnumerable<Location>> GetAllLocations(string myShopifyUrl, string shopAccessToken)
        {
            var service = new LocationService(myShopifyUrl, shopAccessToken);

            // If the response is null, null is returned instead of an empty sequence. Only the
            // first page of locations is read.
            var locations = (await service.ListAsync().ConfigureAwait(false))?.Items;

            return locations;
        }

        /// <summary>
        /// Updates the inventory for a specific product at a location
        /// </summary>
        /// <param name="shopAccessToken">The access token for the store</param>
        /// <param name="myShopifyUrl">The store url</param>
        public static async Task UpdateInventory(string myShopifyUrl, string shopAccessToken, long locationId, long inventoryItemId, long? availableQuantity)
        {
            var service = new InventoryLevelService(myShopifyUrl, shopAccessToken);

            // The level is set to an absolute quantity, not adjusted by a difference; the
            // inventory item must already be stocked at this location.
            var level = new InventoryLevel()
            {
                LocationId = locationId,
                InventoryItemId = inventoryItemId,
                Available = availableQuantity
            };
            await service.SetAsync(level).ConfigureAwait(false); ;
        }

        
        #endregion
    }
}
