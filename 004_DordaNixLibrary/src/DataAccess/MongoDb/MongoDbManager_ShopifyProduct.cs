/*
 * Deletes a Shopify product record by its id from the ShopifyProduct collection, first writing the
 * caller's customer id onto the model.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        public Task<bool> DeleteShopifyProduct(string customerId, ShopifyProduct model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<ShopifyProduct>(MongoCollectionNames.ShopifyProduct, model.id);
        }

        /// <summary>
        /// This mutates the caller's model, so CustomerId is already changed before DeleteAsync
        /// runs, whatever its outcome.
        /// </summary>
        private static void SetStandardFields(string customerId, ShopifyProduct model)
        {
            model.CustomerId = customerId;
        }
    }
}
