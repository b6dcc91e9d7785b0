/*
 * Stores and looks up description template tags in the database; customer tags sit under a
 * partition built from the customer id and user tag type, and system tags under customer "0". Each
 * lookup builds a SQL string with an escaped partition key and tag name and runs it on the
 * CustomerData collection. Save and delete first stamp the customer id, document type and id on
 * the model, so a tag's document id comes from its name.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        // this does not automatically know that it's supposed to be a system collection, we have to make it be that
        public async Task<List<DescriptionTemplateTag>> GetAllSystemDescriptionTemplateTagsAsync()
        {
            string partitionKey = "0";
            List<DescriptionTemplateTag> models = await GetAllAsync<DescriptionTemplateTag>(partitionKey, DocumentTypeEnum.SystemDescriptionTemplateTag, null).ConfigureAwait(false);
            // The stored system documents carry no IsSystem value, so the flag is set in memory on
            // every loaded tag before returning.
            foreach (DescriptionTemplateTag model in models)
            {
                model.IsSystem = true;
            }
            return models;
        }

        public async Task<List<DescriptionTemplateTag>> GetAllUserDescriptionTemplateTagsAsync(string customerId)
        {
            return await GetAllAsync<DescriptionTemplateTag>(customerId, DocumentTypeEnum.UserDescriptionTemplateTag, null);
        }

        public async Task<DescriptionTemplateTag?> GetUserDescriptionTemplateTagByTagNameAsync(string customerId, string tagName)
        {
            // Finds the tag by partition and TagName, and returns the first match or null when
            // none exist.
            string theCommand = @$"SELECT * FROM c WHERE c.{nameof(DescriptionTemplateTag.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(customerId, DocumentTypeEnum.UserDescriptionTemplateTag))}' AND c.{nameof(DescriptionTemplateTag.TagName)} = '{EscapeForQuery(tagName)}'";

            List<DescriptionTemplateTag> models = await ExecuteSQLAsync<DescriptionTemplateTag>(theCommand, CollectionIds.CustomerData, null, null, false);

            if (models != null && models.Count > 0)
            {
                return models[0];
            }

            return null;
        }

        public async Task<bool> IsDescriptionTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName)
        {
            // Uses the same query as the by-name lookup; the tag exists when at least one document
            // matches.
            string theCommand = @$"SELECT * FROM c WHERE c.{nameof(DescriptionTemplateTag.PartitionKey)} = '{EscapeForQuery(MakePartitionKey(customerId, DocumentTypeEnum.UserDescriptionTemplateTag))}' AND c.{nameof(DescriptionTemplateTag.TagName)} = '{EscapeForQuery(tagName)}'";
            List<DescriptionTemplateTag> models = await ExecuteSQLAsync<DescriptionTemplateTag>(theCommand, CollectionIds.CustomerData, null, null, false);

            if (models != null && models.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<bool> IsDescriptionTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName)
        {
            // System tags live under customer "0"; TOP 1 stops at the first match, since only
            // existence matters.
            string theCommand = @$"SELECT TOP 1 * FROM c WHERE c.{nameof(DescriptionTemplateTag.PartitionKey)} = '{MakePartitionKey("0", DocumentTypeEnum.SystemDescriptionTemplateTag)}' AND c.{nameof(DescriptionTemplateTag.TagName)} = '{EscapeForQuery(tagName)}'";
            List<DescriptionTemplateTag> models = await ExecuteSQLAsync<DescriptionTemplateTag>(theCommand, CollectionIds.CustomerData, null, null, false);

            if (models != null && models.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Task<bool> SaveDescriptionTemplateTag(string customerId, DescriptionTemplateTag model)
        {
            // The standard fields must be set before saving so the id and type match what the
            // lookups expect.
            SetStandardFields(customerId, model);
            return SaveAsync<DescriptionTemplateTag>(model);
        }

        public Task<bool> DeleteDescriptionTemplateTag(string customerId, DescriptionTemplateTag model)
        {
            // Delete rebuilds the id from TagName, so the model's TagName must match the stored
            // document's.
            SetStandardFields(customerId, model);
            return DeleteAsync<DescriptionTemplateTag>(model);
        }

        /// <summary>
        /// The type is always the user tag type; for TagName "Color" the id becomes
        /// "UserDescriptionTemplateTag_Color".
        /// </summary>
        private static void SetStandardFields(string customerId, DescriptionTemplateTag model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.UserDescriptionTemplateTag.ToString();
            model.id = model.Type + '_' + model.TagName;
        }
    }
}
