/*
 * Stores eBay listing durations under customer id "0", partitioned by document type and site id,
 * with ids built from DurationSetId and Duration. One read returns every duration in a numeric
 * duration set. The other returns the first duration matching both a set id and a duration, or
 * null. Save and delete first run SetStandardFields, so the partition key and id are rebuilt from
 * the model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        public async Task<List<eBayListingDuration>> GetAlleBayListingDurationsByDurationSetIdAsync(string siteId, string durationSetId)
        {
            const string customerId = "0";

            // durationSetId goes into the query without quotes or escaping, so it must parse as a
            // number first. Only a leading sign and a decimal point are allowed, under the
            // invariant culture: "12" and "-1.5" pass, while "1,000", " 12" or "1e3" throw
            // ArgumentException.
            if (!decimal.TryParse(durationSetId, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
            {
                throw new ArgumentException("Duration set id must be numeric.", nameof(durationSetId));
            }

            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayListingDuration, siteId))}' AND " +
                $"c.{nameof(eBayListingDuration.DurationSetId)} = {durationSetId}";

            return await ExecuteSQLAsync<eBayListingDuration>(sql, CollectionIds.CustomerData);
        }

        public async Task<eBayListingDuration> GetAlleBayListingDurationsByDurationSetIdAndDurationAsync(string siteId, string durationSetId, string duration)
        {
            const string customerId = "0";

            string sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.eBayListingDuration, siteId))}' AND " +
                $"c.{nameof(eBayListingDuration.DurationSetId)} = '{EscapeQueryValue(durationSetId)}' AND " +
                $"c.{nameof(eBayListingDuration.Duration)} = '{EscapeQueryValue(duration)}'";

            List<eBayListingDuration> existingDurations = await ExecuteSQLAsync<eBayListingDuration>(sql, CollectionIds.CustomerData);
            if (existingDurations != null && existingDurations.Count > 0)
            {
                return existingDurations[0];
            }
            // No match gives null; a null list from ExecuteSQLAsync is handled the same way.
            return null;
        }

        public Task<bool> SaveeBayListingDurationAsync(eBayListingDuration model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return SaveAsync<eBayListingDuration>(model);
        }

        public Task<bool> DeleteeBayListingDurationAsync(eBayListingDuration model)
        {
            const string customerId = "0";
            SetStandardFields(customerId, model);
            return DeleteAsync<eBayListingDuration>(model);
        }

        private void SetStandardFields(string customerId, eBayListingDuration model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.eBayListingDuration.ToString();
            model.PartitionKey = MakePartitionKey(customerId, DocumentTypeEnum.eBayListingDuration, model.SiteId);
            // DurationSetId "3" and Duration "30" give "eBayListingDuration_3_30".
            model.id = $"{model.Type}_{model.DurationSetId}_{model.Duration}";
        }

    }
}
