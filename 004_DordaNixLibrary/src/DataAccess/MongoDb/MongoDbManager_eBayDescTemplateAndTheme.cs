/*
 * Reads, saves and deletes description templates and the themes, stored as template groups, that
 * they belong to, per site. List reads filter by SiteId, and templates can also be filtered by
 * GroupId. Results are sorted ascending by Name or GroupName. Template save sets CustomerId, then
 * finds a stored template by site and TemplateId and reuses its document id, while theme save sets
 * CustomerId and saves the model as passed. Deletes go by the model's document id.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    /// <summary>
    /// Interface  for MongoDB operations
    /// </summary>
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// get all templates for given site
        /// </summary>
        public Task<List<eBayDescTemplate>> GetAlleBayDescTemplatesForSiteAsync(string siteId)
        {
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId }
            };
            var sortCollection = CreateSortDefinition<eBayDescTemplate>(new List<SortField>
                {
                    new SortField {FieldName = "Name", IsAscending = true }
                });
            return SearchAsync(
                MongoCollectionNames.eBayDescTemplate, dictionary, sortCollection);
        }
        public Task<List<eBayDescTemplate>>
            GetAlleBayDesignsForThemeAsync(string siteId, string groupId)
        {
            // The templates of one theme are those whose GroupId matches. The site filter also
            // applies, so the same GroupId on another site is not returned.
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "GroupId", groupId },
            };
            var sortCollection = CreateSortDefinition<eBayDescTemplate>(new List<SortField>
                {
                    new SortField {FieldName = "Name", IsAscending = true }
                });
            return SearchAsync(
                MongoCollectionNames.eBayDescTemplate, dictionary, sortCollection);
        }
        private async Task<eBayDescTemplate?> GeteBayDescTemplateByIdAsync(string siteId, int templateId)
        {
            // TemplateId is the lookup key within a site. When several templates share it, the
            // first result is returned, and null means none is stored.
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "TemplateId", templateId }
            };
            var results = await SearchAsync<eBayDescTemplate>(
                MongoCollectionNames.eBayDescTemplate, dictionary)
                .ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }
        public async Task<bool> SaveeBayDescTemplateAsync(eBayDescTemplate model)
        {
            // CustomerId is set before the lookup, but the lookup reads only SiteId and
            // TemplateId, so this order does not change which record is found.
            SetStandardFields(model);
            var existing = await GeteBayDescTemplateByIdAsync(model.SiteId, model.TemplateId)
                .ConfigureAwait(false);
            if (existing != null)
            {
                // Copying the stored id means the save carries the existing template's document id
                // instead of the id the model arrived with.
                model.id = existing.id;
            }
            return await SaveAsync(MongoCollectionNames.eBayDescTemplate, model).ConfigureAwait(false);
        }
        public Task<bool> DeleteeBayDescTemplateAsync(eBayDescTemplate model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayDescTemplate>(MongoCollectionNames.eBayDescTemplate, model.id);
        }
        private static void SetStandardFields(eBayDescTemplate model)
        {
            model.CustomerId = "0";
        }
        /// <summary>
        /// get all templates for given site
        /// </summary>
        public Task<List<eBayDescTemplateGroup>> GetAlleBayThemesAsync(string siteId)
        {
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId }
            };
            var sortCollection = CreateSortDefinition<eBayDescTemplateGroup>(new List<SortField>
                {
                    new SortField {FieldName = "GroupName", IsAscending = true }
                });
            return SearchAsync(
                MongoCollectionNames.eBayDescTemplateGroup, dictionary, sortCollection);
        }
        public async Task<eBayDescTemplateGroup?> GeteBayThemeByIdAsync(string siteId, string groupId)
        {
            // This uses the same first-match rule as the template lookup, keyed on site and
            // GroupId. It is public and is not called by the theme save below.
            var dictionary = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "GroupId", groupId }
            };
            var results = await SearchAsync<eBayDescTemplateGroup>(
                MongoCollectionNames.eBayDescTemplateGroup, dictionary)
                .ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }
        public Task<bool> SaveeBayThemeAsync(eBayDescTemplateGroup model)
        {
            // There is no lookup for an existing record here, so SaveAsync receives the model's
            // own id unchanged.
            SetStandardFields(model);
            return SaveAsync(MongoCollectionNames.eBayDescTemplateGroup, model);
        }
        public Task<bool> DeleteeBayThemeAsync(eBayDescTemplateGroup model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayDescTemplateGroup>(MongoCollectionNames.eBayDescTemplateGroup, model.id);
        }
        private static void SetStandardFields(eBayDescTemplateGroup model)
        {
            model.CustomerId = "0";
        }
    }
}
