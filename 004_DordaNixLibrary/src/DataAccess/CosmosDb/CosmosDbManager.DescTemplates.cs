/*
 * Stores eBay description templates (designs) under customer id "0", partitioned by the template
 * document type and site id. One query returns every template for a site with MaxItemsToFetch set
 * to -1; the other narrows to one GroupId ordered by Name, so designs are listed per theme. Save
 * and delete go through the SetStandardFields overload picked by the eBayDescTemplate parameter
 * type, which fills the shared fields and prefixes the id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<List<eBayDescTemplate>> GetAlleBayDescTemplatesForSiteAsync(string siteId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplate, siteId))}'";

            return await ExecuteSQLAsync<eBayDescTemplate>(sql, CollectionIds.CustomerData, new DordaNix.Library.DataAccess.Models.Shared.PaginationOption { MaxItemsToFetch = -1 });
        }

        public async Task<List<eBayDescTemplate>> GetAlleBayDesignsForThemeAsync(string siteId, string groupId)
        {
            const string customerId = "0";
            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplate, siteId))}' AND " +
                $"c.{nameof(eBayDescTemplate.GroupId)} = '{EscapeQueryValue(groupId)}' ORDER BY c.{nameof(eBayDescTemplate.Name)}";

            return await ExecuteSQLAsync<eBayDescTemplate>(sql, CollectionIds.CustomerData);
        }

        public Task<bool> SaveeBayDescTemplateAsync(eBayDescTemplate model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return SaveAsync<eBayDescTemplate>(model);
        }

        public Task<bool> DeleteeBayDescTemplateAsync(eBayDescTemplate model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return DeleteAsync<eBayDescTemplate>(model);
        }

        private void SetStandardFields(string customerId, eBayDescTemplate model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.eBayDescTemplate.ToString();
            model.PartitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBayDescTemplate, model.SiteId);
            // The type prefix is added to the existing id only when it is not already present.
            string idPrefix = model.Type + "_";
            // The check is ordinal and case-sensitive: id "5" becomes "eBayDescTemplate_5", and a
            // second save leaves it unchanged. A null id becomes just "eBayDescTemplate_", because
            // null concatenates as an empty string.
            if (model.id == null || !model.id.StartsWith(idPrefix, StringComparison.Ordinal))
                model.id = idPrefix + model.id;
        }
    }
}
