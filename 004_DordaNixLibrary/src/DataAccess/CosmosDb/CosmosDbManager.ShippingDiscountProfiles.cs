/*
 * Stores eBay shipping discount profiles per customer, in a partition built from the customer id
 * and profile type, with no site id. The reads narrow step by step within that partition: all
 * profiles, then one eBayUserId, then that user on one SiteId, then one DiscountProfileId. The
 * three list reads pass MaxPaginationOption; the single read uses the default and returns the
 * first match or null. Save and delete run SetStandardFields, which stamps CustomerId and Type and
 * builds the id from user, site and profile id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Only the partition key is filtered, so the result covers every eBay user and site of the
        /// customer.
        /// </summary>
        public async Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfilesAsync(string customerId)
        {
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayShippingDiscountProfile))}'";

            return await ExecuteSQLAsync<eBayShippingDiscountProfile>(sql, CollectionIds.CustomerData, DordaNix.Library.DataAccess.Models.Shared.PaginationOption.MaxPaginationOption);
        }

        /// <summary>
        /// Returns one eBay user's profiles across all sites; eBayUserId is matched exactly, with
        /// no lowering.
        /// </summary>
        public async Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAsync(string customerId, string eBayUserId)
        {
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayShippingDiscountProfile))}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.eBayUserId)} = '{EscapeQueryValue(eBayUserId)}'";

            return await ExecuteSQLAsync<eBayShippingDiscountProfile>(sql, CollectionIds.CustomerData, DordaNix.Library.DataAccess.Models.Shared.PaginationOption.MaxPaginationOption);
        }

        /// <summary>
        /// Adding SiteId to the user filter limits the result to that user's profiles on one site.
        /// </summary>
        public async Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(string customerId, string eBayUserId, string siteId)
        {
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayShippingDiscountProfile))}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.eBayUserId)} = '{EscapeQueryValue(eBayUserId)}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.SiteId)} = '{EscapeQueryValue(siteId)}'";

            return await ExecuteSQLAsync<eBayShippingDiscountProfile>(sql, CollectionIds.CustomerData, DordaNix.Library.DataAccess.Models.Shared.PaginationOption.MaxPaginationOption);
        }
        public async Task<eBayShippingDiscountProfile> GeteBayShippingDiscountProfileByIdAsync(string customerId, string eBayUserId, string siteId, string discountProfileId)
        {
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayShippingDiscountProfile))}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.eBayUserId)} = '{EscapeQueryValue(eBayUserId)}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.SiteId)} = '{EscapeQueryValue(siteId)}' AND " +
                $"c.{nameof(eBayShippingDiscountProfile.DiscountProfileId)} = '{EscapeQueryValue(discountProfileId)}'";

            // Returns null when no profile matches; a null list from ExecuteSQLAsync is handled
            // the same way.
            List<eBayShippingDiscountProfile> existingModels = await ExecuteSQLAsync<eBayShippingDiscountProfile>(sql, CollectionIds.CustomerData);
            if (existingModels != null && existingModels.Count > 0)
            {
                return existingModels[0];
            }
            return null;
        }

        public Task<bool> SaveeBayShippingDiscountProfile(string customerId, eBayShippingDiscountProfile model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync<eBayShippingDiscountProfile>(model);
        }

        public Task<bool> DeleteeBayShippingDiscountProfile(string customerId, eBayShippingDiscountProfile model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<eBayShippingDiscountProfile>(model);
        }
        /// <summary>
        /// PartitionKey is left as the model carried it. eBayUserId "shop1", SiteId "3" and
        /// DiscountProfileId "55" give "eBayShippingDiscountProfile_shop1_3_55", so those three
        /// values together name one document.
        /// </summary>
        private static void SetStandardFields(string customerId, eBayShippingDiscountProfile model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.eBayShippingDiscountProfile.ToString();
            model.id = $"{model.Type}_{model.eBayUserId}_{model.SiteId}_{model.DiscountProfileId}";
        }

    }
}
