/*
 * Builds, for each stored model type, ordered lists of field names and passes them to the shared
 * CreateIndexes helper of this partial MongoDbManager, together with a boolean flag and, for some
 * Listing lists, a filter made with the driver's Builders. Each private method handles one model
 * type, or two collections for the invoice template types, and awaits its CreateIndexes calls one
 * after another inside a single try block, so a failure stops the rest of that method's calls.
 * Failures are reported through the optional _logger with only the exception message, and the
 * methods without a retry path let no exception escape. The FolderCount, Listing and StoreCategory
 * methods take a customer id. After their first failure they run a cleanup routine for that
 * customer and call themselves once more with isRetrying set, logging only if the second attempt
 * also fails.
 */
using Microsoft.Extensions.Logging;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

public partial class MongoDbManager : IDbManager
{
    #region Initialization

    /// <summary>
    /// Sends one three-field list for eBayDetail. Most methods below repeat this try-and-log shape
    /// and differ only in model type, collection name and fields.
    /// </summary>
    private async Task CreateIndexesForeBayDetail()
    {
        try
        {
            // nameof yields the C# property names, so renaming a model property changes this list
            // at compile time. The capacity passed to List equals the element count and only
            // presizes the list.
            var indexFieldnames = new List<string>(3)
            {
                nameof(eBayDetail.SiteId),
                nameof(eBayDetail.DetailType),
                nameof(eBayDetail.DetailId),
            };

            // ConfigureAwait(false) lets the continuation run without the captured synchronization
            // context, and every await in this file does the same. The flag is true here, as it is
            // for the first list of every method in the file.
            await CreateIndexes<eBayDetail>(MongoCollectionNames.eBayDetail, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Only ex.Message is logged, not the stack trace or inner exception. When _logger is
            // null the failure leaves no trace, and the method still completes normally.
            _logger?.LogError("CreateIndexesForeBayDetail(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForeBayReturnPolicy()
    {
        try
        {
            // The return policy collection gets a single field, SiteId.
            var indexFieldnames = new List<string>(1)
            {
                nameof(eBayReturnPolicy.SiteId),
            };

            await CreateIndexes<eBayReturnPolicy>(MongoCollectionNames.eBayReturnPolicy, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayReturnPolicy(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForeBaySellerAccount()
    {
        try
        {
            // CustomerId comes first, then UserId. Every list in this file that includes
            // CustomerId puts it in the first position.
            var indexFieldnames = new List<string>(2)
            {
                nameof(eBaySellerAccount.CustomerId),
                nameof(eBaySellerAccount.UserId),
            };

            await CreateIndexes<eBaySellerAccount>(MongoCollectionNames.eBaySellerAccount, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBaySellerAccount(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForeBayShippingDiscountProfile()
    {
        try
        {
            // The single list for shipping discount profiles has six fields and ends with the
            // boolean IsFlatShippingDiscount.
            var indexFieldnames = new List<string>(6)
            {
                nameof(eBayShippingDiscountProfile.CustomerId),
                nameof(eBayShippingDiscountProfile.eBayUserId),
                nameof(eBayShippingDiscountProfile.SiteId),
                nameof(eBayShippingDiscountProfile.DiscountProfileId),
                nameof(eBayShippingDiscountProfile.DiscountName),
                nameof(eBayShippingDiscountProfile.IsFlatShippingDiscount),
            };

            await CreateIndexes<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayShippingDiscountProfile(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForeBayShippingService()
    {
        try
        {
            // The order is SiteId, then ShippingServiceId.
            var indexFieldnames = new List<string>(2)
            {
                nameof(eBayShippingService.SiteId),
                nameof(eBayShippingService.ShippingServiceId),
            };

            await CreateIndexes<eBayShippingService>(MongoCollectionNames.eBayShippingService, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBayShippingService(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForeBaySiteProperty()
    {
        try
        {
            // As with the return policy method, SiteId is the only field.
            var indexFieldnames = new List<string>(1)
            {
                nameof(eBaySiteProperty.SiteId),
            };

            await CreateIndexes<eBaySiteProperty>(MongoCollectionNames.eBaySiteProperty, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForeBaySiteProperty(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForFacebookAccount()
    {
        try
        {
            // Pairs CustomerId with AccountName. The Twitter method further down sends the same
            // pair for its own collection.
            var indexFieldnames = new List<string>(2)
            {
                nameof(FacebookAccount.CustomerId),
                nameof(FacebookAccount.AccountName),
            };

            await CreateIndexes<FacebookAccount>(MongoCollectionNames.FacebookAccount, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForFacebookAccount(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForFolderContent()
    {
        try
        {
            // Four fields, with FolderId, ContentId and ContentType after CustomerId.
            var indexFieldnames = new List<string>(4)
            {
                nameof(FolderContent.CustomerId),
                nameof(FolderContent.FolderId),
                nameof(FolderContent.ContentId),
                nameof(FolderContent.ContentType),
            };

            await CreateIndexes<FolderContent>(MongoCollectionNames.FolderContent, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForFolderContent(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    /// <summary>
    /// customerId is used only on the retry path, where it goes to the cleanup call. isRetrying
    /// defaults to false for outside callers and is set to true only by the recursive call below,
    /// so there are at most two attempts.
    /// </summary>
    private async Task CreateIndexesForFolderCount(string? customerId, bool isRetrying = false)
    {
        try
        {
            var indexFieldnames = new List<string>(6)
            {
                nameof(FolderCount.CustomerId),
                nameof(FolderCount.SiteCode),
                nameof(FolderCount.eBayUserId),
                nameof(FolderCount.FolderType),
                nameof(FolderCount.FolderId),
                nameof(FolderCount.IsSystem),
            };

            await CreateIndexes<FolderCount>(MongoCollectionNames.FolderCount, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // On the first failure nothing is logged. The catch deletes the FolderCount data for
            // the given customer and reruns the whole index creation.
            if (!isRetrying)
            {
                // This cleanup runs inside the catch but outside any try, so an exception it
                // throws reaches the caller instead of being logged. What a null customerId does
                // depends on DeleteAllFolderCountsForCustomerAsync.
                await DeleteAllFolderCountsForCustomerAsync(customerId).ConfigureAwait(false);
                // The recursive call passes true, so a second failure lands in the else branch and
                // is logged, with no third attempt. Example: the call fails, the counts are
                // deleted, the retry succeeds, and nothing is logged.
                await CreateIndexesForFolderCount(customerId, true).ConfigureAwait(false);
            }
            else
            {
                // Only the second failure is logged. The message from the first failure is
                // discarded.
                _logger?.LogError("CreateIndexesForFolderCount(): Error creating indexes, exception: {message}", ex.Message);
            }
        }
    }

    private async Task CreateIndexesForFolder()
    {
        try
        {
            // Two lists go to the Folder collection. If the first call throws, the second list is
            // never sent because both share this try block.
            var indexFieldnames = new List<string>(2)
            {
                nameof(Folder.CustomerId),
                nameof(Folder.FolderId),
            };

            await CreateIndexes<Folder>(MongoCollectionNames.Folder, indexFieldnames, true).ConfigureAwait(false);

            // The second list pairs CustomerId with FolderType and Title, and the flag is true for
            // both Folder lists.
            var indexFieldnames2 = new List<string>(3)
            {
                nameof(Folder.CustomerId),
                nameof(Folder.FolderType),
                nameof(Folder.Title),
            };

            await CreateIndexes<Folder>(MongoCollectionNames.Folder, indexFieldnames2, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForFolder(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForInvoiceTemplate()
    {
        try
        {
            // One field list serves two collections: the system and user template collections both
            // receive this CustomerId/TemplateId list.
            var indexFieldnames = new List<string>(2)
            {
                nameof(InvoiceTemplate.CustomerId),
                nameof(InvoiceTemplate.TemplateId),
            };

            // The system collection comes first, so a failure here also skips the user collection
            // call.
            await CreateIndexes<InvoiceTemplate>(MongoCollectionNames.SystemInvoiceTemplate, indexFieldnames, true).ConfigureAwait(false);
            await CreateIndexes<InvoiceTemplate>(MongoCollectionNames.UserInvoiceTemplate, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForInvoiceTemplate(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForInvoiceTemplateTag()
    {
        try
        {
            var indexFieldnames = new List<string>(2)
            {
                nameof(InvoiceTemplateTag.CustomerId),
                nameof(InvoiceTemplateTag.TagName),
            };

            // Same arrangement as for invoice templates: one CustomerId/TagName list is sent to
            // the system collection and then the user collection, and a failure on the first skips
            // the second.
            await CreateIndexes<InvoiceTemplateTag>(MongoCollectionNames.SystemInvoiceTemplateTag, indexFieldnames, true).ConfigureAwait(false);
            await CreateIndexes<InvoiceTemplateTag>(MongoCollectionNames.UserInvoiceTemplateTag, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForInvoiceTemplateTag(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    /// <summary>
    /// Thirteen lists are sent to the Listing collection in order. The flag is true for the first,
    /// third, fourth and fifth lists and false for the rest. On a first failure the catch runs
    /// FixDuplicatesInListings and reruns all thirteen from the start.
    /// </summary>
    private async Task CreateIndexesForListing(string? customerId, bool isRetrying = false)
    {
        try
        {
            var indexFieldnames = new List<string>(2)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.eBayItemId),
            };

            // Filter.Eq on IsTemplate false matches only non-template listings. It goes with the
            // CustomerId/eBayItemId list as the fourth argument of CreateIndexes.
            FilterDefinition<Listing> filter = Builders<Listing>.Filter.Eq(x => x.IsTemplate, false);

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, true, filter).ConfigureAwait(false);

            // indexFieldnames is given a new list each time instead of being cleared, so a list
            // already passed to CreateIndexes is not changed afterwards.
            indexFieldnames = new List<string>(2)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
            };

            // Sent without a filter and with the flag false.
            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(3)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.ListingId),
            };

            // The flag is true here, and no filter is passed, unlike the eBayItemId list above.
            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, true).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.UUID),
            };

            // The & operator joins the two driver filters with AND. A listing matches only if
            // IsTemplate is false and UUID is stored as a BSON string, so documents whose UUID is
            // missing, null or of another type do not match.
            filter = Builders<Listing>.Filter.Eq(x => x.IsTemplate, false) & Builders<Listing>.Filter.Type(nameof(Listing.UUID), BsonType.String);

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, true, filter).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.ApplicationData),
            };

            // Filter.Eq tests exact equality, so this filter matches documents whose
            // ApplicationData equals the string WL- itself.
            filter = Builders<Listing>.Filter.Eq(x => x.ApplicationData, "WL-");

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, true, filter).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.eBayUserId),
            };

            // Pairs CustomerId with eBayUserId, with the flag false and no filter.
            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            // The next four lists share the prefix CustomerId, IsTemplate, IsArchived. They end in
            // ListingStatus alone, ListingStatus then SubmissionError, eBayUserId then
            // ListingStatus, and Site then ListingStatus.
            indexFieldnames = new List<string>(4)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.IsArchived),
                nameof(Listing.ListingStatus),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(5)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.IsArchived),
                nameof(Listing.ListingStatus),
                nameof(Listing.SubmissionError),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(5)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.IsArchived),
                nameof(Listing.eBayUserId),
                nameof(Listing.ListingStatus),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(5)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.IsArchived),
                nameof(Listing.Site),
                nameof(Listing.ListingStatus),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            // The Title and Sku lists below share the prefix CustomerId, IsTemplate, and both have
            // the flag false.
            indexFieldnames = new List<string>(3)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.Title),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(3)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                nameof(Listing.Sku),
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);

            // The interpolated string builds the dotted path Variations.SKU, which names the SKU
            // field inside Variations. nameof checks only the Variations part, because the SKU
            // suffix is a literal that a rename does not update.
            indexFieldnames = new List<string>(3)
            {
                nameof(Listing.CustomerId),
                nameof(Listing.IsTemplate),
                $"{nameof(Listing.Variations)}.SKU",
            };

            await CreateIndexes<Listing>(MongoCollectionNames.Listing, indexFieldnames, false).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            if (!isRetrying)
            {
                // FixDuplicatesInListings runs outside any try, so its exceptions reach the
                // caller. On the retry every list is sent again from the first, including those
                // that had already succeeded before the failure.
                await FixDuplicatesInListings(customerId).ConfigureAwait(false);
                await CreateIndexesForListing(customerId, true).ConfigureAwait(false);
            }
            else
            {
                // Reached only when the retried call fails, so one log entry covers both attempts.
                _logger?.LogError("CreateIndexesForListing(): Error creating indexes, exception: {message}", ex.Message);
            }
        }
    }

    private async Task CreateIndexesForListingCompatibility()
    {
        try
        {
            // The CustomerId/CompatibilityId list has the flag true. The CustomerId/ListingId list
            // that follows has it false.
            var indexFieldnames = new List<string>(2)
            {
                nameof(ListingCompatibility.CustomerId),
                nameof(ListingCompatibility.CompatibilityId),
            };

            await CreateIndexes<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, indexFieldnames, true).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(ListingCompatibility.CustomerId),
                nameof(ListingCompatibility.ListingId),
            };

            await CreateIndexes<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, indexFieldnames, false).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForListingCompatibility(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForMemberMessage()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForPreferences()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForQueueMessage()
    {
        try
        {
            // The first list pairs CustomerId with id and has the flag true. The second,
            // CustomerId with Status, has it false.
            var indexFieldnames = new List<string>(2)
            {
                nameof(QueueMessage.CustomerId),
                nameof(QueueMessage.id), // id is actually the message-id
            };

            await CreateIndexes<QueueMessage>(MongoCollectionNames.QueueMessage, indexFieldnames, true).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(QueueMessage.CustomerId),
                nameof(QueueMessage.Status),
            };

            await CreateIndexes<QueueMessage>(MongoCollectionNames.QueueMessage, indexFieldnames, false).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForQueueMessage(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForSalesReport()
    {
        await Task.CompletedTask;
    }

    private async Task CreateIndexesForSetting()
    {
        try
        {
            // CustomerId/SettingId is sent with true, then CustomerId, SettingName, SiteId with
            // false. A failure on the first call skips the second.
            var indexFieldnames = new List<string>(2)
            {
                nameof(Setting.CustomerId),
                nameof(Setting.SettingId),
            };

            await CreateIndexes<Setting>(MongoCollectionNames.Setting, indexFieldnames, true).ConfigureAwait(false);

            indexFieldnames = new List<string>(3)
            {
                nameof(Setting.CustomerId),
                nameof(Setting.SettingName),
                nameof(Setting.SiteId),
            };

            await CreateIndexes<Setting>(MongoCollectionNames.Setting, indexFieldnames, false).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForSetting(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForStorageLocation()
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Same two-attempt shape as the FolderCount and Listing methods. customerId matters only to
    /// the cleanup call.
    /// </summary>
    private async Task CreateIndexesForStoreCategory(string? customerId, bool isRetrying = false)
    {
        try
        {
            var indexFieldnames = new List<string>(3)
            {
                nameof(StoreCategory.CustomerId),
                nameof(StoreCategory.eBayUserId),
                nameof(StoreCategory.CategoryId),
            };

            await CreateIndexes<StoreCategory>(MongoCollectionNames.StoreCategory, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The first failure triggers FixDuplicatesInStoreCategory for this customer, then one
            // rerun. The cleanup is not guarded, so its exceptions propagate.
            if (!isRetrying)
            {
                await FixDuplicatesInStoreCategory(customerId).ConfigureAwait(false);
                await CreateIndexesForStoreCategory(customerId, true).ConfigureAwait(false);
            }
            else
            {
                // Logged only after the rerun also fails.
                _logger?.LogError("CreateIndexesForStoreCategory(): Error creating indexes, exception: {message}", ex.Message);
            }
        }
    }

    private async Task CreateIndexesForShopifyProduct()
    {
        try
        {
            // Pairs CustomerId with the product's id member.
            var indexFieldnames = new List<string>(2)
            {
                nameof(ShopifyProduct.CustomerId),
                nameof(ShopifyProduct.id),
            };

            await CreateIndexes<ShopifyProduct>(MongoCollectionNames.ShopifyProduct, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForShopifyProduct(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    /// <summary>
    /// Seven lists are sent to Transaction. Only the first, CustomerId/OrderLineItemId, has the
    /// flag true. There is no retry path, so any failure logs once and skips every later list.
    /// </summary>
    private async Task CreateIndexesForTransaction()
    {
        try
        {
            var indexFieldnames = new List<string>(2)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.OrderLineItemId),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, true).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.OrderId),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);

            // Three fields: CustomerId, ItemId, then TransactionId.
            indexFieldnames = new List<string>(3)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.ItemId),
                nameof(Transaction.TransactionId),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(2)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.ConsignorId),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);

            // Six fields: CreatedDate, the booleans IsArchived, IsPaid and IsShipped, and
            // OrderStatus, all after CustomerId.
            indexFieldnames = new List<string>(6)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.CreatedDate),
                nameof(Transaction.IsArchived),
                nameof(Transaction.IsPaid),
                nameof(Transaction.IsShipped),
                nameof(Transaction.OrderStatus),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);

            // The SellerUserId list and the ListingSiteId list below both put IsArchived last.
            indexFieldnames = new List<string>(3)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.SellerUserId),
                nameof(Transaction.IsArchived),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);

            indexFieldnames = new List<string>(3)
            {
                nameof(Transaction.CustomerId),
                nameof(Transaction.ListingSiteId),
                nameof(Transaction.IsArchived),
            };

            await CreateIndexes<Transaction>(MongoCollectionNames.Transaction, indexFieldnames, false).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForTransaction(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForTwitterAccount()
    {
        try
        {
            // Same CustomerId/AccountName pair as the Facebook method, sent to the Twitter account
            // collection.
            var indexFieldnames = new List<string>(2)
            {
                nameof(TwitterAccount.CustomerId),
                nameof(TwitterAccount.AccountName),
            };

            await CreateIndexes<TwitterAccount>(MongoCollectionNames.TwitterAccount, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForTwitterAccount(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForWLItemConditionPolicy()
    {
        try
        {
            // Like the eBay site-level lists, this one has no CustomerId. Its fields are
            // CategoryTreeId, then CategoryId.
            var indexFieldnames = new List<string>(2)
            {
                nameof(WLItemConditionPolicy.CategoryTreeId),
                nameof(WLItemConditionPolicy.CategoryId),
            };

            await CreateIndexes<WLItemConditionPolicy>(MongoCollectionNames.WLItemConditionPolicy, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForWLItemConditionPolicy(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForWLPaymentPolicy()
    {
        try
        {
            // The payment and fulfillment policy methods send identical field shapes: CustomerId,
            // eBayUserId, SiteId, PolicyId.
            var indexFieldnames = new List<string>(4)
            {
                nameof(WLPaymentPolicy.CustomerId),
                nameof(WLPaymentPolicy.eBayUserId),
                nameof(WLPaymentPolicy.SiteId),
                nameof(WLPaymentPolicy.PolicyId),
            };

            await CreateIndexes<WLPaymentPolicy>(MongoCollectionNames.WLPaymentPolicy, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForWLPaymentPolicy(): Error creating indexes, exception: {message}", ex.Message);
        }
    }

    private async Task CreateIndexesForWLFulfillmentPolicy()
    {
        try
        {
            // Mirrors the payment policy list field for field, but sends it to the fulfillment
            // policy collection.
            var indexFieldnames = new List<string>(4)
            {
                nameof(WLFulfillmentPolicy.CustomerId),
                nameof(WLFulfillmentPolicy.eBayUserId),
                nameof(WLFulfillmentPolicy.SiteId),
                nameof(WLFulfillmentPolicy.PolicyId),
            };

            await CreateIndexes<WLFulfillmentPolicy>(MongoCollectionNames.WLFulfillmentPolicy, indexFieldnames, true).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogError("CreateIndexesForWLFulfillmentPolicy(): Error creating indexes, exception: {message}", ex.Message);
        }
    }
    #endregion
}
