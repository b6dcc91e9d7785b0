/*
 * Manages placeholder tags for description templates, kept in two collections: a system collection
 * stored under customer id "0" and a per-customer user collection. Loading system tags sets
 * IsSystem on each one, and SaveDescriptionTemplateTag routes a tag to the system or user
 * collection by that flag, so a loaded system tag that is saved back returns to the system
 * collection. InsertAllSystemDescriptionTemplateTags seeds the system collection from a fixed list
 * and adds only names not yet stored. The existence checks search by CustomerId and TagName and
 * report whether anything matched.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;
public partial class MongoDbManager
{
    public async Task<List<DescriptionTemplateTag>> GetAllSystemDescriptionTemplateTagsAsync()
    {
        // A single sort key, TagName ascending, is handed to the sorted GetAllAsync overload.
        var sortFields = new List<SortField>(1)
        {
            new()
            {
                FieldName = "TagName",
                IsAscending = true
            }
        };
        // System tags live under customer id "0", the same value the seeding code saves them with.
        var customerId = "0";
        var sortDef = CreateSortDefinition<DescriptionTemplateTag>(sortFields);
        // The sorted overload takes the collection name first, then the customer id.
        var tags = await GetAllAsync<DescriptionTemplateTag>(MongoCollectionNames.SystemDescriptionTemplateTag, customerId, sortDef).ConfigureAwait(false);

        // The flag is set in memory after loading, and it is what later steers
        // SaveDescriptionTemplateTag back to the system collection.
        foreach (var tag in tags)
        {
            tag.IsSystem = true;
        }
        return tags;
    }

    public async Task<List<DescriptionTemplateTag>> GetAllUserDescriptionTemplateTagsAsync(string customerId)
    {
        // Unlike the system tag list, this one is unsorted, so its order is whatever GetAllAsync
        // returns.
        return await GetAllAsync<DescriptionTemplateTag>(customerId, MongoCollectionNames.UserDescriptionTemplateTag);
    }

    public async Task<DescriptionTemplateTag?> GetUserDescriptionTemplateTagByTagNameAsync(string customerId, string tagName)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(DescriptionTemplateTag.CustomerId), customerId },
            { nameof(DescriptionTemplateTag.TagName), tagName },
        };
        // Only the first tag with this name is returned, and no match gives null, which the
        // name-existence check below relies on.
        var tags = await SearchAsync<DescriptionTemplateTag>(MongoCollectionNames.UserDescriptionTemplateTag, search).ConfigureAwait(false);

        if (tags.Count > 0)
        {
            return tags[0];
        }

        return null;
    }

    public async Task<bool> IsDescriptionTemplateTagNameAnExistingUserTagNameAsync(string customerId, string tagName)
    {
        // Existence comes down to a non-null lookup result.
        var tag = await GetUserDescriptionTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false);

        return tag != null;
    }

    public async Task<bool> IsDescriptionTemplateTagNameAnExistingSystemTagNameAsync(string customerId, string tagName)
    {
        var search = new Dictionary<string, object>
        {
            { nameof(DescriptionTemplateTag.CustomerId), customerId },
            { nameof(DescriptionTemplateTag.TagName), tagName },
        };
        // A match needs both the given customerId and the tag name in the system collection, and
        // seeded tags are stored under "0".
        var tags = await SearchAsync<DescriptionTemplateTag>(MongoCollectionNames.SystemDescriptionTemplateTag, search).ConfigureAwait(false);

        // True means at least one system tag with that name exists under that customerId.
        return tags.Count > 0;
    }

    public async Task InsertAllSystemDescriptionTemplateTags()
    {
        // Each entry gives a tag name, a description and an empty third argument, with true as the
        // last constructor argument. The tag names are the placeholders that templates embed as
        // [[Name]], which is the form the usage check in the template code searches for.
        var systemTags = new List<DescriptionTemplateTag>(61)
        {
            new DescriptionTemplateTag("Title", "eBay Listing title", string.Empty, true) ,
            new DescriptionTemplateTag("SubTitle", "Listing sub title", string.Empty, true ),
            new DescriptionTemplateTag("Description", "eBay Listing description", string.Empty, true ),
            new DescriptionTemplateTag("ConditionDescription", "Condition description" , string.Empty, true),
            new DescriptionTemplateTag("Condition", "Condition" , string.Empty, true),
            new DescriptionTemplateTag("BusName", "Your Business name" , string.Empty, true),
            new DescriptionTemplateTag("ASIN", "Amazon ASIN" , string.Empty, true),
            new DescriptionTemplateTag("Mfg", "Manufacturer" , string.Empty, true),
            new DescriptionTemplateTag("AmznTitle", "Amazon title" , string.Empty, true),
            new DescriptionTemplateTag("AmznDescription", "Amazon description" , string.Empty, true),
            new DescriptionTemplateTag("Bullet1", "Amazon bullet1" , string.Empty, true),
            new DescriptionTemplateTag("Bullet2", "Amazon bullet2" , string.Empty, true),
            new DescriptionTemplateTag("Bullet3", "Amazon bullet3" , string.Empty, true),
            new DescriptionTemplateTag("Bullet4", "Amazon bullet4" , string.Empty, true),
            new DescriptionTemplateTag("Bullet5", "Amazon bullet5" , string.Empty, true),
            new DescriptionTemplateTag("Platinum1", "Amazon platinum1" , string.Empty, true),
            new DescriptionTemplateTag("Platinum2", "Amazon platinum2" , string.Empty, true),
            new DescriptionTemplateTag("Platinum3", "Amazon platinum3" , string.Empty, true),
            new DescriptionTemplateTag("Platinum4", "Amazon platinum4" , string.Empty, true),
            new DescriptionTemplateTag("Platinum5", "Amazon platinum5" , string.Empty, true),
            new DescriptionTemplateTag("Keyword1", "Amazon Keyword1" , string.Empty, true),
            new DescriptionTemplateTag("Keyword2", "Amazon Keyword2" , string.Empty, true),
            new DescriptionTemplateTag("Keyword3", "Amazon Keyword3" , string.Empty, true),
            new DescriptionTemplateTag("Keyword4", "Amazon Keyword4" , string.Empty, true),
            new DescriptionTemplateTag("Keyword5", "Amazon Keyword5" , string.Empty, true),
            new DescriptionTemplateTag("GenericKeywords", "Amazon Generic Keywords" , string.Empty, true),
            new DescriptionTemplateTag("Picture1", "First Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture2", "Second Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture3", "Third Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture4", "Fourth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture5", "Fifth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture6", "Sixth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture7", "Seventh Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture8", "Eighth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture9", "Ninth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture10", "Tenth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture11", "Eleventh Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("Picture12", "Twelveth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc1", "Source for First Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc2", "Source for Second Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc3", "Source for Third Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc4", "Source for Fourth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc5", "Source for Fifth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc6", "Source for Sixth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc7", "Source for Seventh Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc8", "Source for Eighth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc9", "Source for Ninth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc10", "Source for Tenth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc11", "Source for Eleventh Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PicSrc12", "Source for Twelveth Picture of the listing" , string.Empty, true),
            new DescriptionTemplateTag("PaymentPolicyDescription", "The description of the payment policy associated with this listing" , string.Empty, true),
            new DescriptionTemplateTag("ShippingPolicyDescription", "The description of the shipping policy associated with this listing" , string.Empty, true),
            new DescriptionTemplateTag("ReturnPolicyDescription", "The description of the return policy associated with this listing" , string.Empty, true),
            new DescriptionTemplateTag("ReturnWithin", "Number of days during which Returns are expected" , string.Empty, true),
            new DescriptionTemplateTag("SKU", "SKU" , string.Empty, true),
            new DescriptionTemplateTag("SKU_VALUE", "Just the SKU Value without any HTML comments" , string.Empty, true),
            new DescriptionTemplateTag("FixedPrice", "Fixed Price as set in the listing" , string.Empty, true),
            new DescriptionTemplateTag("PackageLength", "Package Length" , string.Empty, true),
            new DescriptionTemplateTag("PackageWidth", "Package Width" , string.Empty, true),
            new DescriptionTemplateTag("PackageDepth", "Package Depth" , string.Empty, true),
            new DescriptionTemplateTag("WeightMajor", "Weight Major" , string.Empty, true),
            new DescriptionTemplateTag("WeightMinor", "Weight Minor" , string.Empty, true),
            new DescriptionTemplateTag("FormattedWeight", "Weight" , string.Empty, true),
            new DescriptionTemplateTag("eBayUserID", "eBay User ID" , string.Empty, true)
        };

        // Reading the stored tags first makes seeding repeatable: a second run finds every name
        // and saves nothing. Names that are stored but absent from this list stay, and stored tags
        // whose description differs are not updated.
        var existingSystemTags = await GetAllSystemDescriptionTemplateTagsAsync().ConfigureAwait(false);
        // A HashSet gives constant-time name checks. Its default comparison is ordinal and
        // case-sensitive, so Title and title count as different names.
        var existingTags = new HashSet<string>();

        foreach (var tag in existingSystemTags)
        {
            existingTags.Add(tag.TagName);
        }

        var tasks = new List<Task>();

        // The loop walks the fixed list in order, but the saves are not guaranteed to finish in
        // that order.
        foreach (var tag in systemTags)
        {
            // Names already present are skipped. The set is not updated here, so if this list held
            // a name twice and that name was not yet stored, both copies would be saved.
            if (existingTags.Contains(tag.TagName))
                continue;

            // Each save starts without being awaited, under customer id "0", so the saves run
            // concurrently.
            tasks.Add(SaveDescriptionTemplateTag("0", tag));
        }

        // WhenAll waits for every save. A failed save surfaces as an exception once the rest
        // finish, and the bool results of the saves are not inspected.
        await Task.WhenAll(tasks).ConfigureAwait(false);

    }

    public Task<bool> SaveDescriptionTemplateTag(string customerId, DescriptionTemplateTag model)
    {

        // CustomerId is overwritten with the caller's value before saving, so for system tags
        // callers pass "0", as the seeding does.
        SetStandardFields(customerId, model);
        // IsSystem alone picks the collection, and the customerId argument has no influence on it.
        return SaveAsync(model.IsSystem ? MongoCollectionNames.SystemDescriptionTemplateTag : MongoCollectionNames.UserDescriptionTemplateTag, model);
    }

    public Task<bool> DeleteDescriptionTemplateTag(string customerId, DescriptionTemplateTag model)
    {
        SetStandardFields(customerId, model);
        // Deletion always targets the user tag collection by model.id, whatever IsSystem holds.
        return DeleteAsync<DescriptionTemplateTag>(MongoCollectionNames.UserDescriptionTemplateTag, model.id);
    }

    private static void SetStandardFields(string customerId, DescriptionTemplateTag model)
    {
        model.CustomerId = customerId;
    }
}
