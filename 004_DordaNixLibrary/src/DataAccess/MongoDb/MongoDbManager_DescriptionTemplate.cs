/*
 * Stores and queries a customer's HTML description templates and reports whether a template or a
 * tag is referenced. Templates carry a numeric TemplateId besides the document id. The async
 * SetStandardFields fills TemplateId from GetNextId when it is 0, so save and delete both await it
 * before calling the generic helpers. The two usage checks build driver filter definitions
 * directly and count matches instead of loading documents.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public Task<List<DescriptionTemplate>> GetAllDescriptionTemplates(string customerId)
    {
        var sortFields = new List<SortField>
        {
            new SortField
            {
                FieldName = "Title",
                IsAscending = true
            }
        };
        var sortDef = CreateSortDefinition<DescriptionTemplate>(sortFields);
        // Results come back sorted by Title ascending, through the overload that takes a sort
        // definition.
        return GetAllAsync<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, customerId, sortDef);
    }

    public async Task<DescriptionTemplate?> GetDescriptionTemplateByIdAsync(string customerId, long templateId)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(DescriptionTemplate.CustomerId), customerId },
            { nameof(DescriptionTemplate.TemplateId), templateId },
        };

        var templates = await SearchAsync<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, search).ConfigureAwait(false);

        if (templates.Count > 0)
        {
            return templates[0];
        }
        return null;
    }

    public Task<List<DescriptionTemplate>> GetDescriptionTemplateByTitle(string customerId, string title)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(DescriptionTemplate.CustomerId), customerId },
            { nameof(DescriptionTemplate.Title), title },
        };

        return SearchAsync<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, search);
    }

    public async Task<bool> IsDescriptionTemplateTagInUseByAnyDescriptionTemplate(string customerId, string tagName)
    {
        var nameIsBetweenStringTag = "[[" + tagName + "]]";
        var filter = CreateFilterDefinition<DescriptionTemplate>(new Dictionary<string, object> { { nameof(DescriptionTemplate.CustomerId), customerId } });

        // Regex.Escape makes the brackets and any metacharacters in the name literal: tag SKU
        // becomes the pattern \[\[SKU]]. That matches [[SKU]] anywhere in HTMLContent,
        // case-sensitively, since no options are given.
        filter &= Builders<DescriptionTemplate>.Filter.Regex(nameof(DescriptionTemplate.HTMLContent), new BsonRegularExpression(Regex.Escape(nameIsBetweenStringTag)));

        var count = await Count<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, filter).ConfigureAwait(false);

        return count > 0;
    }

    public async Task<bool> IsDescriptionTemplateInUse(string customerId, long templateId)
    {
        var filter = CreateFilterDefinition<DescriptionTemplate>(new Dictionary<string, object>
        {
                { nameof(DescriptionTemplate.CustomerId), customerId },
                { "AdTemplateId", templateId }
        });

        // In MongoDB an $in list that holds null also matches documents where ListingStatus is
        // missing, so listings with no status count as using the template.
        filter &= Builders<DescriptionTemplate>.Filter.In("ListingStatus", new[] { "Active", null });

        // The count runs against the listing collection and matches on AdTemplateId, not against
        // the template collection.
        var count = await Count<DescriptionTemplate>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);

        return count > 0;
    }

    public async Task<bool> SaveDescriptionTemplate(string customerId, DescriptionTemplate model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await SaveAsync(MongoCollectionNames.DescriptionTemplate, model).ConfigureAwait(false);
    }

    public async Task<bool> DeleteDescriptionTemplate(string customerId, DescriptionTemplate model)
    {
        await SetStandardFields(customerId, model).ConfigureAwait(false);
        return await DeleteAsync<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, model.id).ConfigureAwait(false);
    }

    private async Task SetStandardFields(string customerId, DescriptionTemplate model)
    {
        model.CustomerId = customerId;

        // Zero marks a template with no TemplateId yet, and a nonzero id is kept, so resaving does
        // not renumber a template. Deletion also runs this step, so deleting an unnumbered model
        // draws an id as well.
        if (model.TemplateId == 0)
        {
            model.TemplateId = await GetNextId().ConfigureAwait(false);
        }
    }
}
