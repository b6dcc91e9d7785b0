/*
 * Stores eBay seller accounts per customer, in a partition built from the customer id and the
 * seller-account type, with no site id. One read returns whole accounts and another only their
 * UserId column. The single-account read matches a user id case-insensitively against two lowered
 * fields, deletes extra rows that share a UserId, then returns the first row. SetStandardFields
 * derives the id from UserId and runs before each save and delete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public Task<List<eBaySellerAccount>> GetAlleBaySellerAccounts(string customerId)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBaySellerAccount);

            string sql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY} = '{EscapeQueryValue(partitionKey)}'";

            return ExecuteSQLAsync<eBaySellerAccount>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
        }

        public Task<List<eBaySellerAccount>> GetAlleBaySellerAccountUserIds(string customerId)
        {
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBaySellerAccount);

            string sql = $"SELECT c.{nameof(eBaySellerAccount.UserId)} FROM c WHERE " +
                $"c.{PARTITION_KEY} = '{EscapeQueryValue(partitionKey)}'";

            // Because only UserId is selected, every other property of the returned accounts stays
            // at its default value.
            return ExecuteSQLAsync<eBaySellerAccount>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
        }


        public async Task<eBaySellerAccount> GeteBaySellerAccountAsync(string customerId, string userId)
        {
            // userId must not be null, since it is lowered with ToLowerInvariant while the query
            // is built.
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBaySellerAccount);

            //eBay changed from Username to UserId. To cater for these as well as any lost in migration, have to check both values in db
            string sql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"(c.{nameof(eBaySellerAccount.UserIdLower)} = '{EscapeQueryValue(userId.ToLowerInvariant())}' OR " +
                $"c.{nameof(eBaySellerAccount.NewUserIdLower)} = '{EscapeQueryValue(userId.ToLowerInvariant())}')";

            var existingModels = await ExecuteSQLAsync<eBaySellerAccount>(sql, CollectionIds.CustomerData, partitionKey: partitionKey).ConfigureAwait(false);
            if (existingModels != null && existingModels.Count > 0)
            {
                // The HashSet uses the default case-sensitive comparer. Rows whose UserId differ
                // only in case, such as "Seller" and "seller", can both match the lowered query
                // yet are not treated as duplicates.
                var existingUserIds = new HashSet<string>();
                var duplicates = new List<eBaySellerAccount>();
                foreach (eBaySellerAccount sellAccount in existingModels)
                {
                    // First occurrence wins: for rows A ("x"), B ("y"), C ("x") in that order, C
                    // is removed and deleted and A is returned.
                    if (existingUserIds.Contains(sellAccount.UserId))
                    {
                        duplicates.Add(sellAccount);
                    }
                    else
                    {
                        existingUserIds.Add(sellAccount.UserId);
                    }
                }
                foreach (eBaySellerAccount sellAccount in duplicates)
                {
                    existingModels.Remove(sellAccount);
                    // The duplicate is deleted by the id it was stored with, since rebuilding the
                    // id from UserId would give the same id the kept row has.
                    await DeleteAsync<eBaySellerAccount>(sellAccount).ConfigureAwait(false);
                }
                // The first row can never be a duplicate, so it survives the removals and is the
                // row returned.
                return existingModels[0];
            }
            return null;
        }

        public Task<bool> SaveeBaySellerAccount(string customerId, eBaySellerAccount model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync<eBaySellerAccount>(model);
        }

        public Task<bool> DeleteeBaySellerAccount(string customerId, eBaySellerAccount model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<eBaySellerAccount>(model);
        }

        private static void SetStandardFields(string customerId, eBaySellerAccount model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.eBaySellerAccount.ToString();
            // PartitionKey is not set here, so it keeps whatever the model carried. UserId "shop1"
            // gives id "eBaySellerAccount_shop1".
            model.id = model.Type + "_" + model.UserId;
        }
    }
}
