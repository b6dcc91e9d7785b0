/*
 * Reads, saves and deletes invoice templates and invoice template tags for a customer, and checks
 * whether tags or tag names are already used. User data sits in partitions built from the customer
 * id. System templates and tags sit under customer "0", and the lookups fall back to them or check
 * them as well. Every user-supplied string placed in a SQL literal goes through
 * EscapeSqlStringLiteral. The save and delete paths run a SetStandardFields overload, which fixes
 * the customer, type and id before the base call.
 */
using System;
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;
using System.Linq.Expressions;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager: BaseCosmosDbManager, IDbManager
    {

        //User Invoice Templates
        public async Task<List<InvoiceTemplate>> GetAllUserInvoiceTemplatesAsync(string customerId)
        {
            // Results are sorted in memory by Title, since the call returns them unordered.
            List<InvoiceTemplate> models = await GetAllAsync<InvoiceTemplate>(customerId, DocumentTypeEnum.UserInvoiceTemplate);
            models.Sort(InvoiceTemplateComparer);
            return models;
        }

        public async Task<InvoiceTemplate> GetDefaultInvoiceTemplateAsync(string customerId)
        {

            // The user's own template marked IsDefault wins. Only if none is found does the method
            // read the system partition under customer "0".
            string sql = $"SELECT * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey(customerId, DocumentTypeEnum.UserInvoiceTemplate)}' " +
                $"AND c.{"IsDefault"} = true";

            List<InvoiceTemplate> models = await ExecuteSQLAsync<InvoiceTemplate>(sql, CollectionIds.CustomerData);
            if (models != null && models.Count > 0)
            {
                // If more than one user template is marked default, the first one the query
                // returns is used.
                return models[0];
            }

            //get the system one
            sql = $"SELECT * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey("0", DocumentTypeEnum.SystemInvoiceTemplate)}'";

            models = await ExecuteSQLAsync<InvoiceTemplate>(sql, CollectionIds.CustomerData);
            // The system fallback has no IsDefault filter, so the first document in that partition
            // is returned.
            return models[0];


        }


        /// <summary>
        /// Comparison delegate for List.Sort. It uses string.CompareTo, which orders titles by
        /// culture-sensitive rules.
        /// </summary>
        private Int32 InvoiceTemplateComparer(InvoiceTemplate x, InvoiceTemplate y)
        {
            return x.Title.CompareTo(y.Title);
        }

        public async Task<InvoiceTemplate> GetUserInvoiceTemplateByIdAsync(string customerId, long templateId)
        {
            return await GetByIdAsync<InvoiceTemplate>(customerId, DocumentTypeEnum.UserInvoiceTemplate, templateId.ToString());
        }

        public async Task<List<InvoiceTemplate>> GetInvoiceTemplateByTitleAsync(string customerId, string title)
        {
            // Two partitions are queried with the same title filter. The first uses the
            // SystemInvoiceTemplate type with this customer's id, and the second uses the
            // UserInvoiceTemplate type.
            string sql = $"SELECT * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey(customerId, DocumentTypeEnum.SystemInvoiceTemplate)}' " +
                $"AND c.{"Title"} = '{EscapeSqlStringLiteral(title)}'";

            List<InvoiceTemplate> models = await ExecuteSQLAsync<InvoiceTemplate>(sql, CollectionIds.CustomerData).ConfigureAwait(false);

            sql = $"SELECT * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey(customerId, DocumentTypeEnum.UserInvoiceTemplate)}' " +
                $"AND c.{"Title"} = '{EscapeSqlStringLiteral(title)}'";

            List<InvoiceTemplate> models1 = await ExecuteSQLAsync<InvoiceTemplate>(sql, CollectionIds.CustomerData).ConfigureAwait(false);

            // The results from the first query come first in the list, so callers that take
            // element 0 prefer them.
            models.AddRange(models1);


            return models;
        }

        public async Task<bool> IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(string customerId, string tagName)
        {
            // Looks for the literal placeholder "[[tagName]]" inside the template HTML. TOP 1
            // stops at the first match, because only existence matters.
            string tagSQL = $"SELECT TOP 1 * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey(customerId, DocumentTypeEnum.UserInvoiceTemplate)}' AND CONTAINS(c.{"HTMLContent"}, '[[{EscapeSqlStringLiteral(tagName)}]]')";
            List<InvoiceTemplate> results = await ExecuteSQLAsync<InvoiceTemplate>(tagSQL, CollectionIds.CustomerData);
            if (results != null && results.Count > 0)
            {
                return true;
            }

            // User templates are checked first. System templates under customer "0" are only
            // searched when no user template uses the tag.
            tagSQL = $"SELECT TOP 1 * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey("0", DocumentTypeEnum.SystemInvoiceTemplate)}' AND CONTAINS(c.{"HTMLContent"}, '[[{EscapeSqlStringLiteral(tagName)}]]')";
            results = await ExecuteSQLAsync<InvoiceTemplate>(tagSQL, CollectionIds.CustomerData);
            if (results != null && results.Count > 0)
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// A template whose title matches an existing one reuses that template's id. When the model
        /// has TemplateId 0, it also takes over the existing TemplateId, so the save goes to the
        /// existing document instead of a new one.
        /// </summary>
        public async Task<bool> SaveInvoiceTemplateAsync(string customerId, InvoiceTemplate model)
        {
            List<InvoiceTemplate> results = await GetInvoiceTemplateByTitleAsync(customerId, model.Title);
            if (results != null && results.Count > 0)
            {
                model.id = results[0].id;
                if (model.TemplateId == 0)
                {
                    model.TemplateId = results[0].TemplateId;
                }
            }
            // The id copied above is rebuilt here from Type and TemplateId. The TemplateId taken
            // from the match is therefore what decides the document written.
            SetStandardFields(customerId, model);
            return await base.SaveAsync(model).ConfigureAwait(false);
        }

        public Task<bool> DeleteUserInvoiceTemplateAsync(string customerId, InvoiceTemplate model)
        {
            SetStandardFields(customerId, model);
            return base.DeleteAsync(model);
        }

        /// <summary>
        /// When TemplateId is 0, it takes a new id from GetNextId. The document id is then
        /// "{Type}_{TemplateId}", for example "UserInvoiceTemplate_7" for TemplateId 7.
        /// </summary>
        private void SetStandardFields(string customerId, InvoiceTemplate model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.UserInvoiceTemplate.ToString();
            if (model.TemplateId == 0)
            {
                model.TemplateId = GetNextId(customerId, DocumentTypeEnum.UserInvoiceTemplate);
            }
            model.id = $"{model.Type}_{model.TemplateId}";
        }




        //User Invoice Tags
        public async Task<List<InvoiceTemplateTag>> GetAllUserInvoiceTemplateTagsAsync(string customerId)
        {
            return await GetAllAsync<InvoiceTemplateTag>(customerId, DocumentTypeEnum.UserInvoiceTemplateTag);
        }

        /// <summary>
        /// System tags are stored under customer "0". Each one is marked IsSystem in memory after
        /// loading, so callers can tell them apart from user tags.
        /// </summary>
        public async Task<List<InvoiceTemplateTag>> GetAllSystemInvoiceTemplateTagsAsync()
        {
            string customerId = "0";
            List<InvoiceTemplateTag> models = await GetAllAsync<InvoiceTemplateTag>(customerId, DocumentTypeEnum.SystemInvoiceTemplateTag).ConfigureAwait(false);
            foreach (InvoiceTemplateTag model in models)
            {
                model.IsSystem = true;
            }
            return models;


        }

        /// <summary>
        /// Passes the tag name where other lookups pass a numeric id. This matches the tag document
        /// id built by SetStandardFields, which is "{Type}_{TagName}".
        /// </summary>
        public Task<InvoiceTemplateTag> GetUserInvoiceTemplateTagByTagNameAsync(string customerId, string tagName)
        {
            return GetByIdAsync<InvoiceTemplateTag>(customerId, DocumentTypeEnum.UserInvoiceTemplateTag, tagName);
        }

        public async Task<bool> IsInvoiceTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName)
        {
            string tagSQL = $"SELECT TOP 1 * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey(customerId, DocumentTypeEnum.UserInvoiceTemplateTag)}' AND c.{"TagName"} = '{EscapeSqlStringLiteral(tagName)}'";
            List<InvoiceTemplateTag> results = await ExecuteSQLAsync<InvoiceTemplateTag>(tagSQL, CollectionIds.CustomerData);
            if (results != null && results.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The customerId argument is not used in the query. System tags are always looked up under
        /// customer "0".
        /// </summary>
        public async Task<bool> IsInvoiceTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName)
        {
            string tagSQL = $"SELECT TOP 1 * FROM c WHERE c.{"PartitionKey"} = '{MakePartitionKey("0", DocumentTypeEnum.SystemInvoiceTemplateTag)}' AND c.{"TagName"} = '{EscapeSqlStringLiteral(tagName)}'";
            List<InvoiceTemplateTag> results = await ExecuteSQLAsync<InvoiceTemplateTag>(tagSQL, CollectionIds.CustomerData);
            if (results != null && results.Count > 0)
            {
                return true;
            }

            return false;
        }

        public Task<bool> SaveInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model)
        {
            SetStandardFields(customerId, model);
            return base.SaveAsync(model);
        }

        public Task<bool> DeleteUserInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model)
        {
            SetStandardFields(customerId, model);
            return base.DeleteAsync(model);
        }

        /// <summary>
        /// Tags get no generated id. The tag name itself forms the document id, so two tags with
        /// the same name map to the same document.
        /// </summary>
        private static void SetStandardFields(string customerId, InvoiceTemplateTag model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.UserInvoiceTemplateTag.ToString();
            model.id = model.Type + "_" + model.TagName;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. Doing it the other way round would
        /// double the backslash just added for each quote. For example, O'Brien becomes O\'Brien,
        /// and a\b becomes a\\b. A null input returns null.
        /// </summary>
        private static string EscapeSqlStringLiteral(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }

    }
}
