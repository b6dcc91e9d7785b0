/*
 * Keeps eBay detail records for each site under customer id "0", with a partition key built from
 * the detail document type and the site id. Reads narrow from the whole site, to one DetailType,
 * to one DetailType and DetailId pair. The list reads pass PaginationOption.MaxPaginationOption;
 * the single lookup uses the default and returns the first match or null. Save and delete both
 * call SetStandardFields first, so the id and partition key are rebuilt from the model's own
 * fields before the write.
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
        public async Task<List<eBayDetail>> GetAlleBayDetailsForSiteAsync(string siteId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDetail, siteId))}'";

            return await ExecuteSQLAsync<eBayDetail>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        public async Task<List<eBayDetail>> GetAlleBayDetailsByTypeAsync(string siteId, string detailType)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDetail, siteId))}' AND " +
                $"c.{nameof(eBayDetail.DetailType)} = '{EscapeQueryValue(detailType)}'";

            return await ExecuteSQLAsync<eBayDetail>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        public async Task<eBayDetail> GeteBayDetailByTypeAndIdAsync(string siteId, string detailType, string detailId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDetail, siteId))}' AND " +
                $"c.{nameof(eBayDetail.DetailType)} = '{EscapeQueryValue(detailType)}' AND c.{nameof(eBayDetail.DetailId)} = '{EscapeQueryValue(detailId)}'";

            List<eBayDetail> existingModels = await ExecuteSQLAsync<eBayDetail>(sql, CollectionIds.CustomerData);
            if (existingModels != null && existingModels.Count > 0)
            {
                return existingModels[0];
            }
            // A missing detail yields null rather than an exception, so callers must check the
            // result.
            return null;
        }

        public Task<bool> SaveeBayDetailAsync(eBayDetail model)
        {
            SetStandardFields(model);
            return SaveAsync<eBayDetail>(model);
        }

        public Task<bool> DeleteeBayDetailAsync(eBayDetail model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayDetail>(model);
        }

        private void SetStandardFields(eBayDetail model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayDetail.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayDetail, model.SiteId);
            // DetailType "Region" with DetailId "7" gives "eBayDetail_Region_7", so the same pair
            // always maps to one document id; SiteId affects only the partition key.
            model.id = $"{model.Type}_{model.DetailType}_{model.DetailId}";
        }

    }
}
