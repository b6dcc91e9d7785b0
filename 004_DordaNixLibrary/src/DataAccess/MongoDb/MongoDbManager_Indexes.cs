/*
 * Creates the MongoDB indexes for the library's collections. CreateAllIndexes awaits the
 * per-collection methods one at a time in a fixed order, so a slow index build delays every later
 * one. Each per-collection method builds ordered lists of field names and passes them to the
 * shared generic CreateIndexes helper, sometimes with an explicit true or false third argument.
 * The per-collection methods in this file catch their own exceptions and log them through the
 * optional _logger, so a failure in one collection does not stop the rest. Only the account entry
 * method retries, and it retries once. A few methods finish at once without creating anything.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager
{
    #region Create Indexes

    /// <summary>
    /// Ensures all indexes exist
    /// </summary>
    public async Task CreateAllIndexes(string customerId)
    {
        // customerId is passed on to only four of these calls (AccountEntry, FolderCount, Listing,
        // StoreCategory). The others build the same indexes whatever the customer.
        await CreateIndexesForAccountEntry(customerId).ConfigureAwait(false);
        await CreateIndexesForActivityLog().ConfigureAwait(false);
        await CreateIndexesForBackgroundTask().ConfigureAwait(false);
        await CreateIndexesForCISNameAndValue().ConfigureAwait(false);
        await CreateIndexesForCustomField().ConfigureAwait(false);
        await CreateIndexesForDescriptionTemplate().ConfigureAwait(false);
        await CreateIndexesForDescriptionTemplateTag().ConfigureAwait(false);
        await CreateIndexesForAutoListRule().ConfigureAwait(false);
        await CreateIndexesForeBayCategory().ConfigureAwait(false);
        await CreateIndexesForeBayCategoryFeature().ConfigureAwait(false);
        await CreateIndexesForeBayCategoryMapping().ConfigureAwait(false);
        await CreateIndexesForeBayCompatibilitySearchDataVersion().ConfigureAwait(false);
        await CreateIndexesForeBayCompatibilitySearchName().ConfigureAwait(false);
        await CreateIndexesForeBayCompatibilitySearchValue().ConfigureAwait(false);
        await CreateIndexesForeBayDescTemplate().ConfigureAwait(false);
        await CreateIndexesForeBayDescTemplateGroup().ConfigureAwait(false);
        await CreateIndexesForeBayDetail().ConfigureAwait(false);
        await CreateIndexesForeBayItemSpecificName().ConfigureAwait(false);
        await CreateIndexesForeBayListingDuration().ConfigureAwait(false);
        await CreateIndexesForeBayReturnPolicy().ConfigureAwait(false);
        await CreateIndexesForeBaySellerAccount().ConfigureAwait(false);
        await CreateIndexesForeBayShippingDiscountProfile().ConfigureAwait(false);
        await CreateIndexesForeBayShippingService().ConfigureAwait(false);
        await CreateIndexesForeBaySiteProperty().ConfigureAwait(false);
        await CreateIndexesForFacebookAccount().ConfigureAwait(false);
        await CreateIndexesForFolderContent().ConfigureAwait(false);
        await CreateIndexesForFolderCount(customerId).ConfigureAwait(false);
        await CreateIndexesForFolder().ConfigureAwait(false);
        await CreateIndexesForInvoiceTemplate().ConfigureAwait(false);
        await CreateIndexesForInvoiceTemplateTag().ConfigureAwait(false);
        await CreateIndexesForListingCompatibility().ConfigureAwait(false);
        await CreateIndexesForListing(customerId).ConfigureAwait(false);
        await CreateIndexesForMemberMessage().ConfigureAwait(false);
        await CreateIndexesForPreferences().ConfigureAwait(false);
        await CreateIndexesForQueueMessage().ConfigureAwait(false);
        await CreateIndexesForSalesReport().ConfigureAwait(false);
        await CreateIndexesForSetting().ConfigureAwait(false);
        await CreateIndexesForStorageLocation().ConfigureAwait(false);
        await CreateIndexesForStoreCategory(customerId).ConfigureAwait(false);
        await CreateIndexesForShopifyProduct().ConfigureAwait(false);
        await CreateIndexesForTransaction().ConfigureAwait(false);
        await CreateIndexesForTwitterAccount().ConfigureAwait(false);
        await CreateIndexesForWLItemConditionPolicy().ConfigureAwait(false);
        await CreateIndexesForWLPaymentPolicy().ConfigureAwait(false);
        await CreateIndexesForWLFulfillmentPolicy().ConfigureAwait(false);
        await CreateIndexesForWLReturnPolicy().ConfigureAwait(false);
    }

    /// <summary>
    /// Builds two indexes on the AccountEntry collection. On any exception the method calls itself
    /// once with isRetrying true, and that run repeats both CreateIndexes calls from the start,
    /// including one that may already have succeeded. customerId is carried into the retry but is
    /// not used to build either index.
    /// </summary>
    private async Task CreateIndexesForAccountEntry(string customerId, bool isRetrying = false)
    {
        try
        {
            // Field order sets the compound index's prefixes. Following MongoDB prefix rules, a
            // query on CustomerId alone, or on CustomerId and Date, can use this index, while a
            // query on Date alone cannot.
            var fieldNames = new List<string>
            {
                "CustomerId",
                "Date", 
                "EntryType",
                "ItemId",
                "RefNumber",
                "Memo"
            };

            await CreateIndexes<AccountEntry>(MongoCollectionNames.AccountEntry, fieldNames).ConfigureAwait(false);

            fieldNames = new List<string>
            {
                "CustomerId",
                "ItemId"
            };

            // The first call leaves out the third argument and takes the helper's default, while
            // this call passes false explicitly for the CustomerId and ItemId pair.
            await CreateIndexes<AccountEntry>(MongoCollectionNames.AccountEntry, fieldNames, false).ConfigureAwait(false);

        }
        catch (Exception ex)
        {
            // The first failure is not logged; it only triggers the retry. If the retry succeeds,
            // nothing about the first exception is recorded.
            if (!isRetrying)
            {
                await CreateIndexesForAccountEntry(customerId, true).ConfigureAwait(false);
            }
            else
            {
                // The log records only ex.Message from the second failure, so the stack trace and
                // the first attempt's exception are dropped.
                _logger?.LogError("CreateIndexesForAccountEntry(): Error creating indexes, exception: {message}",
                    ex.Message);
            }
        }
    }

    /// <summary>
    /// This method and the three after it complete at once. Awaiting Task.CompletedTask only
    /// satisfies the async signature, and no index is created for these collections.
    /// </summary>
    private async Task CreateIndexesForActivityLog()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForBackgroundTask()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForCISNameAndValue()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForCustomField()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForDescriptionTemplate()
    {
        // A failure here is logged once with no retry, and execution returns normally, so
        // CreateAllIndexes goes on to the next collection.
        try
        {
            var fieldNames = new List<string>
            {
                "CustomerId",
                "TemplateId"
            };

            await CreateIndexes<DescriptionTemplate>(MongoCollectionNames.DescriptionTemplate, fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForDescriptionTemplate(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForDescriptionTemplateTag()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "CustomerId",
                "TagName"
            };

            // The same two-field list is applied to both the system and the user tag collections.
            // Both calls share one try block, so an exception on the system collection skips the
            // user collection too.
            await CreateIndexes<DescriptionTemplateTag>(MongoCollectionNames.SystemDescriptionTemplateTag,
                    fieldNames).ConfigureAwait(false);

            await CreateIndexes<DescriptionTemplateTag>(MongoCollectionNames.UserDescriptionTemplateTag,
                    fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForDescriptionTemplateTag(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForAutoListRule()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "CustomerId",
                "RuleId"
            };

            // Two separate indexes are created, both led by CustomerId: one with RuleId and one
            // with RuleName. If the first call throws, the second is never attempted.
            await CreateIndexes<AutoListRule>(MongoCollectionNames.AutoListRule, fieldNames).ConfigureAwait(false);

            fieldNames = new List<string>
            {
                "CustomerId",
                "RuleName"
            };

            await CreateIndexes<AutoListRule>(MongoCollectionNames.AutoListRule, fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForAutoListRule(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCategory()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "CategoryId"
            };

            // The first index covers lookups by SiteId and CategoryId. The second, on SiteId,
            // CategoryParentId and CategoryId, lets a query on SiteId plus CategoryParentId use
            // its prefix.
            await CreateIndexes<eBayCategory>(MongoCollectionNames.eBayCategory, fieldNames).ConfigureAwait(false);

            fieldNames = new List<string>
            {
                "SiteId",
                "CategoryParentId",
                "CategoryId"
            };

            await CreateIndexes<eBayCategory>(MongoCollectionNames.eBayCategory, fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayCategory(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCategoryFeature()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "CategoryId"
            };

            await CreateIndexes<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, fieldNames)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayCategoryFeature(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCategoryMapping()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "OldCategoryId"
            };

            // The category mapping collection is indexed on SiteId and OldCategoryId only.
            await CreateIndexes<eBayCategoryMapping>(MongoCollectionNames.eBayCategoryMapping, fieldNames)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayCategoryMapping(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCompatibilitySearchDataVersion()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "CompatibleVehicleType"
            };

            // A single two-field index on SiteId and CompatibleVehicleType, using the helper's
            // default third argument.
            await CreateIndexes<eBayCompatibilitySearchDataVersion>(MongoCollectionNames.eBayCompatibilitySearchDataVersion, fieldNames)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError(
                "CreateIndexesForeBayCompatibilitySearchDataVersion(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCompatibilitySearchName()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "CompatibleVehicleType",
                "Name"
            };

            // Passes true for the third argument on this three-field index. The single-field list
            // created in the method just below also passes true.
            await CreateIndexes<eBayCompatibilitySearchName>(MongoCollectionNames.eBayCompatibilitySearchName, fieldNames,
                    true)
                .ConfigureAwait(false);

        }
        catch (Exception ex)
        {
            _logger?.LogError(
                "CreateIndexesForeBayCompatibilitySearchName(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayItemSpecificName()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "CategoryId",
                "Name"
            };

            await CreateIndexes<eBayItemSpecificName>(MongoCollectionNames.eBayItemSpecificName,
                fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayItemSpecificName(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayListingDuration()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "DurationSetId",
                "Duration"
            };

            await CreateIndexes<eBayItemSpecificName>(MongoCollectionNames.eBayListingDuration,
                fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayListingDuration(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayCompatibilitySearchValue()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "CompatibilitySearchValueId"
            };

            // Three independent indexes on the same collection, built in order. If one throws, the
            // later ones are skipped: first CompatibilitySearchValueId with true, then a
            // five-field compound with false, then PropertyValues with true.
            await CreateIndexes<eBayCompatibilitySearchValue>(MongoCollectionNames.eBayCompatibilitySearchValue,
                    fieldNames,true)
                .ConfigureAwait(false);

            // The fields are stored in this exact order, PropertyValue2, PropertyValue3, then
            // PropertyValue1, after SiteId and CompatibleVehicleType. A query can only use the
            // prefixes in that order.
            fieldNames = new List<string>
            {
                "SiteId",
                "CompatibleVehicleType",
                "PropertyValue2",
                "PropertyValue3",
                "PropertyValue1"
            };

            await CreateIndexes<eBayCompatibilitySearchValue>(MongoCollectionNames.eBayCompatibilitySearchValue,
                    fieldNames, false)
                .ConfigureAwait(false);

            fieldNames = new List<string>
            {
                "PropertyValues",
            };

            // The trailing comma in the list above is allowed by the collection initializer, so
            // this list still holds exactly one field.
            await CreateIndexes<eBayCompatibilitySearchValue>(MongoCollectionNames.eBayCompatibilitySearchValue,
                    fieldNames, true)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError(
                "CreateIndexesForeBayCompatibilitySearchValue(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayDescTemplate()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "TemplateId"
            };

            // The template collection gets one index on SiteId and TemplateId. A failure is logged
            // and not retried.
            await CreateIndexes<eBayDetail>(MongoCollectionNames.eBayDescTemplate, fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayDescTemplate(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    private async Task CreateIndexesForeBayDescTemplateGroup()
    {
        try
        {
            var fieldNames = new List<string>
            {
                "SiteId",
                "GroupId"
            };

            // The template group collection gets one index on SiteId and GroupId, built the same
            // way as the template index above.
            await CreateIndexes<eBayDetail>(MongoCollectionNames.eBayDescTemplateGroup, fieldNames).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayDescTemplateGroup(): Error creating indexes, exception: {message}",
                ex.Message);
        }
    }

    #endregion
}
