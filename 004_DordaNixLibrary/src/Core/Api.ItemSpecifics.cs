using System.Net.Http;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.TaxonomyApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.Core
{
    public partial class Api
    {
        /// <summary>
        /// Fetches the item specifics (aspects) of a leaf category from the Taxonomy API with the
        /// given seller account and stores them for the site and category, replacing the stored
        /// ones of the same name. Returns the error text, or null.
        /// </summary>
        public async Task<string?> ExecuteRefreshItemSpecificsApi(string customerId, string eBayUserId, string siteId, string categoryId)
        {
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            var (apiManager, authToken) = await GetApiManagerForAccountAsync(customerId, eBayUserId, $"{runTimeEnvironment}").ConfigureAwait(false);
            var marketplaceId = GetMarketplaceId(siteId);
            var categoryTreeId = eBayAPIManagerType.GetDefaultCategoryTreeIdForMarketplaceId(marketplaceId);
            var response = await apiManager.ExecuteRestApiRequest<AspectMetadata>(HttpMethod.Get,
                $"/commerce/taxonomy/v1/category_tree/{categoryTreeId}/get_item_aspects_for_category?category_id={Uri.EscapeDataString(categoryId)}",
                authToken, null, marketplaceId).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(response.Error) || response.ResponseData == null)
            {
                return response.Error ?? "There was no response from eBay";
            }

            var storedByName = (await db.GetAllItemSpecificsForCategoryAsync(siteId, categoryId).ConfigureAwait(false) ?? new List<eBayItemSpecificName>())
                .GroupBy(i => i.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var aspect in response.ResponseData.Aspects ?? new List<Aspect>())
            {
                var constraint = aspect.AspectConstraint ?? new AspectConstraint();
                if (!storedByName.TryGetValue(aspect.LocalizedAspectName, out var itemSpecific))
                {
                    itemSpecific = new eBayItemSpecificName { SiteId = siteId, CategoryId = categoryId, Name = aspect.LocalizedAspectName };
                }
                itemSpecific.AvailableValues = (aspect.AspectValues ?? new List<AspectValue>()).Select(v => v.LocalizedValue).ToList();
                itemSpecific.MinValues = constraint.AspectRequired ? 1 : 0;
                itemSpecific.MaxValues = constraint.ItemToAspectCardinality == "MULTI" ? null : 1;
                itemSpecific.SelectionMode = constraint.AspectMode;
                itemSpecific.ValueType = constraint.AspectDataType;
                itemSpecific.ValueFormat = constraint.AspectFormat;
                itemSpecific.VariationSpecifics = constraint.AspectEnabledForVariations ? "Enabled" : "Disabled";
                itemSpecific.MaxValueLength = constraint.AspectMaxLength;
                itemSpecific.LastUpdatedTime = DateTime.UtcNow;
                await db.SaveeBayItemSpecificName(itemSpecific).ConfigureAwait(false);
            }
            return null;
        }
    }
}
