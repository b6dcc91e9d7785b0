/*
 * Treats the eBay return policy as one document per site under customer id "0", in a partition
 * built from the return-policy type and site id. The read keeps the first document found and
 * deletes any others in that partition one at a time. The model-based save and delete both run
 * SetStandardFields, which assigns an id from GetNextId only to a model without one. Removing by
 * site id selects only id and partition key, then deletes those rows directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<eBayReturnPolicy> GeteBayReturnPolicyForSiteAsync(string siteId)
        {
            eBayReturnPolicy returnPolicy = null;

            const string customerId = "0";
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBayReturnPolicy, siteId);
            string sql = $"SELECT * FROM c WHERE " +
                            $"c.{PARTITION_KEY} = '{EscapeQueryValue(partitionKey)}'";

            // The partition key is passed both in the query text and as an argument to
            // ExecuteSQLAsync.
            var returnPolicyModels = await ExecuteSQLAsync<eBayReturnPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);
            if (returnPolicyModels != null && returnPolicyModels.Count > 0)
            {
                // The SQL has no ORDER BY, so which document is kept depends on the order the
                // query returns. Each extra deletion is awaited before the next starts.
                returnPolicy = returnPolicyModels[0];

                //clean up and delete any other records
                for (int index = 1; index < returnPolicyModels.Count; index++)
                {
                    // Each delete goes through SetStandardFields, which keeps the model's existing id
                    // and only assigns a new one when it has none.
                    await DeleteeBayReturnPolicy(returnPolicyModels[index]);
                }
            }


            // Null when the partition holds no return policy.
            return returnPolicy;
        }

        public Task<bool> SaveeBayReturnPolicy(eBayReturnPolicy model)
        {
            SetStandardFields(model);
            return SaveAsync<eBayReturnPolicy>(model);
        }

        public Task<bool> DeleteeBayReturnPolicy(eBayReturnPolicy model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayReturnPolicy>(model);
        }

        public async Task<bool> DeleteeBayReturnPolicy(string siteId)
        {
            const string customerId = "0";
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBayReturnPolicy, siteId);
            string sql = $"SELECT c.id, c.{PARTITION_KEY} FROM c WHERE " +
                            $"c.{PARTITION_KEY} = '{EscapeQueryValue(partitionKey)}'";

            // Only id and the partition key come back, so every other field of these models stays
            // at its default.
            List<eBayReturnPolicy> existingModels = await ExecuteSQLAsync<eBayReturnPolicy>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
            // The query runs before the try, so its failures propagate. Inside the try, a throwing
            // delete, or a null list reaching the foreach, turns the result into false. The result
            // does not reflect the bool each DeleteAsync returns.
            try
            {
                foreach (eBayReturnPolicy model in existingModels)
                {
                    // DeleteAsync is called without SetStandardFields, so the id and partition key
                    // read by the query are used unchanged.
                    await DeleteAsync<eBayReturnPolicy>(model);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void SetStandardFields(eBayReturnPolicy model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayReturnPolicy.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayReturnPolicy, model.SiteId);
            // A new id is taken from GetNextId only when the model has none, so an existing
            // document keeps its id.
            if (string.IsNullOrEmpty(model.id))
            {
                // GetNextId is called with customer id "0" and the return-policy type, and its
                // value is stored as a string.
                model.id = GetNextId("0", DocumentTypeEnum.eBayReturnPolicy).ToString();
            }
        }


    }
}
