/*
 * Reads and writes eBay description template groups (themes) in the CustomerData collection under
 * customer id "0", with a partition key made from that id, the group document type and the site
 * id. Both reads filter on that partition key: one returns every group for the site ordered by
 * GroupName, the other matches one GroupId. Save and delete first pass the model through
 * SetStandardFields, which stamps the shared fields and derives the id, so a group keeps the same
 * document id across calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<List<eBayDescTemplateGroup>> GetAlleBayThemesAsync(string siteId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplateGroup, siteId))}' " +
                $"ORDER BY c.{nameof(eBayDescTemplateGroup.GroupName)}";

            return await ExecuteSQLAsync<eBayDescTemplateGroup>(sql, CollectionIds.CustomerData);
        }

        public async Task<eBayDescTemplateGroup> GeteBayThemeByIdAsync(string siteId, string groupId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplateGroup, siteId))}' AND " +
                $"c.{nameof(eBayDescTemplateGroup.GroupId)} = '{EscapeQueryValue(groupId)}'";

            List<eBayDescTemplateGroup> existingModels = await ExecuteSQLAsync<eBayDescTemplateGroup>(sql, CollectionIds.CustomerData);
            if (existingModels != null && existingModels.Count > 0)
            {
                return existingModels[0];
            }
            // A missing theme throws NotFoundException instead of returning null, and a null
            // result list is handled the same way as an empty one.
            throw new NotFoundException("Theme not found for Id: " + groupId);
        }

        public Task<bool> SaveeBayThemeAsync(eBayDescTemplateGroup model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return SaveAsync<eBayDescTemplateGroup>(model);
        }

        public Task<bool> DeleteeBayThemeAsync(eBayDescTemplateGroup model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return DeleteAsync<eBayDescTemplateGroup>(model);
        }

        private void SetStandardFields(string customerId, eBayDescTemplateGroup model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.eBayDescTemplateGroup.ToString();
            model.PartitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplateGroup, model.SiteId);
            // The id depends only on GroupId: GroupId "12" gives "eBayDescTemplateGroup_12", while
            // SiteId affects only the partition key.
            model.id = model.Type + "_" + model.GroupId;
        }

    }
}
