/*
 * Reads, saves and deletes a customer's Shopify store records. A save first looks up records for
 * the same customer and store name and copies the first match's id onto the model, so SaveAsync
 * receives the stored record's id rather than the model's own. Every save and delete writes the
 * customer id onto the model first.
 */
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        public Task<List<ShopifyStore>> GetShopifyStore(string customerId, string storeName)
        {

            Dictionary<string, object> criteria = new Dictionary<string, object>()
            {
                { "CustomerId", customerId },
            };
            // A blank store name adds no name criterion, so the search covers all of the
            // customer's stores.
            if (!string.IsNullOrWhiteSpace(storeName)) criteria.Add("ShopifyStoreName", storeName);
            return SearchAsync<ShopifyStore>(MongoCollectionNames.ShopifyStore, criteria);
        }

        public async Task<bool> SaveShopifyStore(string customerId, ShopifyStore model)
        {
            var existing = await GetShopifyStore(customerId, model.ShopifyStoreName).ConfigureAwait(false);
            // The name check matters: with a blank name the lookup above returned every store of
            // the customer, and copying existing[0].id would point the save at an unrelated store.
            if (!string.IsNullOrWhiteSpace(model.ShopifyStoreName) && existing.Count > 0)
            {
                model.id = existing[0].id;
            }
            SetStandardFields(customerId, model);
            return await SaveAsync(MongoCollectionNames.ShopifyStore, model).ConfigureAwait(false);
        }

        public Task<bool> DeleteShopifyStore(string customerId, ShopifyStore model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<ShopifyStore>(MongoCollectionNames.ShopifyStore, model.id);
        }

        private static void SetStandardFields(string customerId, ShopifyStore model)
        {
            model.CustomerId = customerId;
        }
    }
}
