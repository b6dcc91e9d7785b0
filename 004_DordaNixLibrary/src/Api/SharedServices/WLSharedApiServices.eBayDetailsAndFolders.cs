/*
 * Handles a seller's eBay setup and the folder views for one customer. Some methods only queue
 * work: RefresheBayDetailsAsync and RefreshStoreCategoriesFromEbay build a QueueMessage, pass it
 * to db.SaveAndSendMessage and return it without waiting for the work itself. Most other methods
 * read or write per-customer settings and rows through the shared db field, check them, and shape
 * the results into response objects or JObjects. Folder requests go from GetFoldersForViewAsync to
 * one builder per view type. Each builder merges optional counts, system folders and a
 * parent/child tree of user folders into one FoldersViewResponse.
 */
#nullable enable

using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Newtonsoft.Json.Linq;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices
{
    /// <summary>
    /// Takes no customer id. The customer and the eBay account come from
    /// DetermineUserIdToUseForeBaySpecificApiCall, and the run-time environment is derived from
    /// that customer. The message skips the subscription check and is returned after it has been
    /// saved and sent, so the caller can follow it by its ids.
    /// </summary>
    public async Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefresheBayDetailsAsync(string eBaySiteId, string activityLogId)
    {
        var (userId, eBayAccountUserId) = await DetermineUserIdToUseForeBaySpecificApiCall().ConfigureAwait(false);
        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(userId);
        // The environment enum goes into the message as text through string interpolation, which
        // is the same form RefreshStoreCategoriesFromEbay uses.
        var qm = new DordaNix.Library.DataAccess.Models.QueueMessage(userId, $"{runTimeEnvironment}", DordaNix.Library.Types.MessageTypeEnum.RefresheBayDetailsForSite)
        {
            ActivityLogId = activityLogId,
            Site = eBaySiteId,
            eBayUserId = eBayAccountUserId,
            CheckForValidSubscription = false
        };

        await db.SaveAndSendMessage(qm).ConfigureAwait(false);
        return qm;
    }

    /// <summary>
    /// The customer id is only checked to be non-blank. The list is the same for every customer and
    /// is built synchronously, then wrapped in a completed task.
    /// </summary>
    public Task<List<string>> GetAllShippingPackageTypesAsync(string customerId)
    {
        return string.IsNullOrWhiteSpace(customerId)
            ? throw new ArgumentException($"'{nameof(customerId)}' cannot be null or empty.", nameof(customerId))
            : Task.FromResult(BuildAvailablePackageTypes());
    }

    /// <summary>
    /// Every ShippingPackageCodeType value except None and CustomCode is sorted by name with the
    /// default string comparison. None is then inserted at index 0, so it always comes first and is
    /// never part of the sort, and CustomCode is never offered at all.
    /// </summary>
    private static List<string> BuildAvailablePackageTypes()
    {
        List<string> availablePackageTypes = [];

        foreach (ShippingPackageCodeType packageCodeEnum in Enum.GetValues<ShippingPackageCodeType>())
        {
            switch (packageCodeEnum)
            {
                case ShippingPackageCodeType.None:
                case ShippingPackageCodeType.CustomCode:
                    break;
                default:
                    availablePackageTypes.Add(packageCodeEnum.ToString());
                    break;
            }
        }

        availablePackageTypes.Sort();
        // Inserting after the sort is what keeps None at the top. If it were added before Sort, it
        // would end up wherever its name falls alphabetically.
        availablePackageTypes.Insert(0, ShippingPackageCodeType.None.ToString());

        return availablePackageTypes;
    }

    /// <summary>
    /// Turns the stored profiles into {"shippingDiscountProfiles":[{"discountProfileId":…,
    /// "discountProfileName":…}, …]} in the order the db returns them. With no profiles the array
    /// is empty, not missing.
    /// </summary>
    public async Task<JObject> GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(string customerId, string eBayUserId, string siteId, bool includeCounts)
    {
        var eBayShippingDiscountProfiles = await db.GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(customerId, eBayUserId, siteId);
        var eBayShippingDiscountProfileListings = new List<JObject>();
        foreach (var eBayShippingDiscountProfile in eBayShippingDiscountProfiles)
        {
            var eBayShippingDiscountProfileListingObject = new JObject
            {
                ["discountProfileId"] = eBayShippingDiscountProfile.DiscountProfileId
            };

            if (!string.IsNullOrWhiteSpace(eBayShippingDiscountProfile.DiscountProfileName))
            {
                eBayShippingDiscountProfileListingObject["discountProfileName"] = eBayShippingDiscountProfile.DiscountProfileName;
            }
            else
            {
                eBayShippingDiscountProfileListingObject["discountProfileName"] = eBayShippingDiscountProfile.DiscountName; // Fall back on discount name if the profile name is null or empty.
            }

            eBayShippingDiscountProfileListings.Add(eBayShippingDiscountProfileListingObject);
        }

        return new JObject
        {
            ["shippingDiscountProfiles"] = new JArray(eBayShippingDiscountProfileListings)
        };
    }

    /// <summary>
    /// The SelectedSites setting holds a comma-separated list. For example, "US,,UK," splits into
    /// ["US","UK"] because empty entries are dropped. Entries are not trimmed, so " UK" keeps its
    /// space. With no setting the response keeps its default Sites.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.eBaySiteResponse> GetAlleBaySitesConfiguredAsync(string customerId)
    {
        var settingSelectedSite = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.SelectedSites)
                                         .ConfigureAwait(false);

        var response = new DordaNix.Library.Api.Responses.eBaySiteResponse();
        if (settingSelectedSite != null)
        {
            var sites = settingSelectedSite.SettingValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            response.Sites = [.. sites];
        }
        return response;
    }

    /// <summary>
    /// Reads the eBay details of type "PaymentOptionDetails" for the site and returns them under
    /// the single key "paymentOptions". The customer id does not affect the lookup.
    /// </summary>
    public async Task<Dictionary<string, List<DordaNix.Library.DataAccess.Models.eBayDetail>>> GetPaymentOptions(string customerId, string site)
    {
        var paymentOptions = await db.GetAlleBayDetailsByTypeAsync(site, "PaymentOptionDetails").ConfigureAwait(false);
        var dictResponse = new Dictionary<string, List<DordaNix.Library.DataAccess.Models.eBayDetail>>
        {
            ["paymentOptions"] = paymentOptions
        };

        return dictResponse;
    }

    public async Task<DordaNix.Library.DataAccess.Models.eBayReturnPolicy> GeteBayReturnPolicyForSite(string customerId, string site)
    {
        var returnPolicy = await db.GeteBayReturnPolicyForSiteAsync(site).ConfigureAwait(false);
        // A site with no stored return policy raises NotFoundException instead of returning null.
        // The localizer key is built by joining the site code into the message text.
        return returnPolicy ?? throw new DordaNix.Library.Exceptions.NotFoundException(localizer["eBay return policy for site: " + site + " is not found."]);
    }

    /// <summary>
    /// The order matters. First the permission check, then the non-empty check, then validation of
    /// every site, then the linked-account check, and only then any writes. A request that fails
    /// any check leaves the stored sites untouched. Sites missing from the stored list are added,
    /// and stored sites missing from the request are deleted.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.eBaySiteResponse> UpdateeBaySitesConfiguredAsync(string customerId, string employeeCustomerId, DordaNix.Library.Api.Requests.eBaySiteRequest request)
    {
        // Check permission if employee
        if (!string.IsNullOrWhiteSpace(employeeCustomerId))
        {
            var eBayConfigurationPermissionCheck = await CheckPermissionAsync(employeeCustomerId, DordaNix.Library.Types.Permission.ManageeBaySites);
            if (!string.IsNullOrWhiteSpace(eBayConfigurationPermissionCheck))
            {
                throw new DordaNix.Library.Exceptions.InsufficientPermissionException(eBayConfigurationPermissionCheck);
            }
        }

        var response = new DordaNix.Library.Api.Responses.eBaySiteResponse();

        if (request.Sites == null || request.Sites.Count == 0)
        {
            throw new DordaNix.Library.Exceptions.InvalidInputDataException(localizer["At least one site must be selected"]);
        }

        // Validate all requested sites first
        foreach (var site in request.Sites)
        {
            // A site counts as valid only if it is a key of AvailableCurrenciesBySite on the
            // freshly created response. The set of accepted sites is therefore whatever that
            // response type fills in by default.
            if (!response.AvailableCurrenciesBySite.ContainsKey(site))
            {
                throw new DordaNix.Library.Exceptions.InvalidInputDataException(localizer["Site '{0}' is not a valid site", site]);
            }
        }

        // Check if any accounts are linked to sites that are being removed
        var linkedSellerAccounts = await db.GetAlleBaySellerAccounts(customerId)
                                          .ConfigureAwait(false);
        foreach (var sellerAccount in linkedSellerAccounts)
        {
            // Every linked seller account's site must stay in the request. For example, with an
            // account on "UK" and a request of ["US"], the call fails before anything is added or
            // deleted.
            if (!request.Sites.Contains(sellerAccount.Site))
            {
                throw new DordaNix.Library.Exceptions.InvalidInputDataException(localizer["Site '{0}' can't be removed as there is a linked eBay account for this site", sellerAccount.Site]);
            }
        }

        var existingSitesForCustomerProgram = await db.GetAlleBaySitesConfiguredAsArrayAsync(customerId)
                                                      .ConfigureAwait(false);
        // A customer with no stored sites is treated as having an empty list, so every requested
        // site is then added and nothing is deleted.
        string[] existingSites = existingSitesForCustomerProgram ?? [];
        foreach (var site in request.Sites)
        {
            // new site to add for the user
            if (!existingSites.Contains(site))
            {
                await db.AddSiteIfMissing(customerId, site).ConfigureAwait(false);
            }
        }

        foreach (var existingSite in existingSites)
        {
            if (!request.Sites.Contains(existingSite))
            {
                await db.DeleteSiteIfConfigured(customerId, existingSite).ConfigureAwait(false);
            }
        }

        // The response echoes the requested list rather than reading the stored sites back.
        response.Sites = request.Sites;
        return response;
    }

    /// <summary>
    /// Store categories are returned only for an eBay user id that matches one of the customer's
    /// linked seller accounts. Otherwise the call throws before the category query runs, so one
    /// customer cannot read another account's categories through this method.
    /// </summary>
    public async Task<List<DordaNix.Library.DataAccess.Models.StoreCategory>> GetAllStoreCategoriesForeBayUserIdAsync(string customerId, string eBayUserId)
    {
        // Verify the accountUserId exists for this customer in our database.
        var linkedSellerAccounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
        var dbUserIdFound = false;
        foreach (var sellerAccount in linkedSellerAccounts)
        {
            // The match is an exact, case-sensitive string comparison, and the scan stops at the
            // first hit.
            if (sellerAccount.UserId == eBayUserId)
            {
                dbUserIdFound = true;
                break;
            }
        }

        if (!dbUserIdFound)
        {
            throw new DordaNix.Library.Exceptions.InvalidInputDataException(localizer["{0} is not a valid eBay account", eBayUserId]);
        }

        return await db.GetAllLeafStoreCategoriesAsync(customerId, eBayUserId).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike RefresheBayDetailsAsync, the caller supplies the customer and the environment
    /// directly. The message names no site or eBay user, so it covers the customer as a whole.
    /// </summary>
    public async Task<DordaNix.Library.DataAccess.Models.QueueMessage> RefreshStoreCategoriesFromEbay(string customerId, DordaNix.Library.Types.RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId)
    {
        var qm = new DordaNix.Library.DataAccess.Models.QueueMessage(customerId,
                                                                         $"{runTimeEnvironment}",
                                                                         DordaNix.Library.Types.MessageTypeEnum.RefreshStoreForCustomer)
        {
            ActivityLogId = activityLogId
        };
        await db.SaveAndSendMessage(qm).ConfigureAwait(false);

        return qm;
    }

    public async Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> GetFeedbackAutomationRuleSettingsAsync(string customerId)
    {
        return await helpers.GetFeedbackAutomationRuleSettingsAsync(customerId).ConfigureAwait(false);
    }

    /// <summary>
    /// The feature check comes before validation. A customer without Automation gets the
    /// subscription error even when the request is also invalid.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> UpdateFeedbackAutomationRuleSettingsAsync(string customerId, DordaNix.Library.Api.Requests.FeedbackAutomationRuleRequest request)
    {
        if (!await db.IsFeatureAvailableToCustomer(customerId, DordaNix.Library.Types.Feature.Automation)
            .ConfigureAwait(false))
        {
            throw new DordaNix.Library.Exceptions.FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
        }

        // Validate
        var error = Validate(request);
        if (!string.IsNullOrWhiteSpace(error))
        {
            throw new DordaNix.Library.Exceptions.InvalidInputDataException(error);
        }

        // Non-blank comments are joined with ";|;", and the separator goes only between kept
        // entries. For example, ["Great", "", "Thanks"] becomes "Great;|;Thanks", and a request
        // with only blank comments stores an empty string.
        var comments = string.Empty;
        foreach (var comment in request.Comments)
        {
            if (!string.IsNullOrWhiteSpace(comment))
            {
                if (!string.IsNullOrWhiteSpace(comments))
                {
                    comments += ";|;";
                }
                comments += comment;
            }
        }

        var automaticFeedbackSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback)
                                              .ConfigureAwait(false);
        var automaticFeedbackWhenSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback_AfterReceivingPositiveFeedback)
                                                  .ConfigureAwait(false);
        var automaticFeedbackCommentsSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedbackComments)
                                                       .ConfigureAwait(false);

        // Each of the three settings is reused if it exists and created if not, then given its
        // name and new value and saved on its own before the next one. The response is built from
        // these same objects, so it shows what was just written.
        if (automaticFeedbackSetting == null)
        {
            automaticFeedbackSetting = new DordaNix.Library.DataAccess.Models.Setting();
        }
        automaticFeedbackSetting.SettingName = DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback.ToString();
        // The booleans are stored through ToString, so the stored values are "True" or "False".
        automaticFeedbackSetting.SettingValue = request.LeaveAutomaticFeedback.ToString();
        await db.SaveSettingAsync(customerId, automaticFeedbackSetting);

        if (automaticFeedbackWhenSetting == null)
        {
            automaticFeedbackWhenSetting = new DordaNix.Library.DataAccess.Models.Setting();
        }
        automaticFeedbackWhenSetting.SettingName = DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback_AfterReceivingPositiveFeedback.ToString();
        automaticFeedbackWhenSetting.SettingValue = request.AfterReceivingPositiveFeedback.ToString();
        await db.SaveSettingAsync(customerId, automaticFeedbackWhenSetting);

        if (automaticFeedbackCommentsSetting == null)
        {
            automaticFeedbackCommentsSetting = new DordaNix.Library.DataAccess.Models.Setting();
        }
        automaticFeedbackCommentsSetting.SettingName = DordaNix.Library.Types.SettingNameEnum.AutomaticFeedbackComments.ToString();
        automaticFeedbackCommentsSetting.SettingValue = comments;
        await db.SaveSettingAsync(customerId, automaticFeedbackCommentsSetting);

        return DordaNix.Library.DataAccess.Helpers.BuildFeedbackAutomationRuleResponse(customerId, automaticFeedbackSetting, automaticFeedbackWhenSetting, automaticFeedbackCommentsSetting);
    }

    /// <summary>
    /// The response is built before the three deletes, so the caller gets the settings as they were
    /// just before removal.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.FeedbackAutomationRuleResponse> DeleteFeedbackAutomationRuleSettingsAsync(string customerId)
    {
        var automaticFeedbackSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback)
                                                .ConfigureAwait(false);
        var automaticFeedbackWhenSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedback_AfterReceivingPositiveFeedback)
                                                  .ConfigureAwait(false);
        var automaticFeedbackCommentsSetting = await db.GetSettingByNameAsync(customerId, DordaNix.Library.Types.SettingNameEnum.AutomaticFeedbackComments)
                                                       .ConfigureAwait(false);

        var response = DordaNix.Library.DataAccess.Helpers.BuildFeedbackAutomationRuleResponse(customerId, automaticFeedbackSetting, automaticFeedbackWhenSetting, automaticFeedbackCommentsSetting);

        await db.DeleteSettingAsync(customerId, automaticFeedbackSetting);
        await db.DeleteSettingAsync(customerId, automaticFeedbackWhenSetting);
        await db.DeleteSettingAsync(customerId, automaticFeedbackCommentsSetting);

        return response;
    }

    /// <summary>
    /// The only rule checked is that at least one comment entry is present. Entries that are blank
    /// still pass here and are dropped later when the comments are joined.
    /// </summary>
    private string Validate(DordaNix.Library.Api.Requests.FeedbackAutomationRuleRequest request)
    {
        if (request.Comments == null || request.Comments.Length == 0)
        {
            return localizer["At least one Comment must be specified"];
        }

        return null;
    }

    /// <summary>
    /// Each customer has its own container, named by the customer id, which is created with public
    /// blob access if it does not exist yet. Only top-level virtual folders are expanded. Blobs
    /// stored directly at the container root are not returned.
    /// </summary>
    public async Task<List<DordaNix.Library.DataAccess.Models.Shared.WLBlobItem>> ListFilesInBlobStorage(string customerId)
    {
        List<DordaNix.Library.DataAccess.Models.Shared.WLBlobItem> wlBlobItems = [];
        BlobServiceClient blobServiceClient = new(storageConnectionStringForImagesFolder);
        BlobContainerClient blobContainerClient = blobServiceClient.GetBlobContainerClient(customerId ?? "");
        await blobContainerClient.CreateIfNotExistsAsync(PublicAccessType.Blob);

        // With "/" as the delimiter, this listing yields the root blobs and one prefix item per
        // top-level folder. Only the prefix items are used below.
        await foreach (BlobHierarchyItem item in blobContainerClient.GetBlobsByHierarchyAsync(traits: BlobTraits.All, states: BlobStates.None, prefix: null, delimiter: "/", cancellationToken: default))
        {
            if (item.IsPrefix)
            {
                // Item is a folder
                await foreach (BlobItem blobItem in blobContainerClient.GetBlobsAsync(traits: BlobTraits.All, states: BlobStates.None, prefix: item.Prefix, cancellationToken: default))
                {
                    var wlBlobItem = new DordaNix.Library.DataAccess.Models.Shared.WLBlobItem()
                    {
                        Prefix = item.Prefix,
                        Name = blobItem.Name,
                        MetaData = blobItem.Metadata,
                        ContentLength = blobItem.Properties.ContentLength,
                        CreatedOn = blobItem.Properties.CreatedOn,
                        DeletedOn = blobItem.Properties.DeletedOn,
                        LastAccessedOn = blobItem.Properties.LastAccessedOn,
                        LastModified = blobItem.Properties.LastModified
                    };

                    wlBlobItems.Add(wlBlobItem);
                }
            }
        }

        return wlBlobItems;
    }

    public async Task<DordaNix.Library.Api.Responses.UploadFileResponse> UploadFilesToBlobStorage(string customerId, DordaNix.Library.Api.Requests.UploadFileRequest request)
    {
        // A new Helpers instance is built on each call. The upload is handled as the CSV file type
        // and uses the images storage connection string.
        DataAccess.Helpers helpers = new(db, localizer, apiCredentials);
        var response = await helpers.UploadFilesToBlobStorage(customerId, request, DataAccess.Helpers.FileType.CSV, storageConnectionStringForImagesFolder)
                                    .ConfigureAwait(false);

        // A non-blank ErrorMessage in the response is raised as a plain Exception, so callers
        // never receive a response that carries an error.
        if (!string.IsNullOrWhiteSpace(response.ErrorMessage))
        {
            throw new Exception(response.ErrorMessage);
        }

        return response;
    }

    public async Task<List<DordaNix.Library.DataAccess.Models.Shared.ColumnProperty>> GetFiltersForViewAsync(string customerId, DordaNix.Library.Types.ViewTypeEnum viewType)
    {
        var dotNetViewColumns = new List<DordaNix.Library.DataAccess.Models.Shared.ColumnProperty>();
        // Only ListingView and ListingTemplateView load columns. Every other view type returns an empty filter list.
        if (viewType == DordaNix.Library.Types.ViewTypeEnum.ListingView || viewType == DordaNix.Library.Types.ViewTypeEnum.ListingTemplateView)
        {
            // The second argument is always true. The third tells template columns from listing
            // columns, and IsDesktop is passed through unchanged.
            dotNetViewColumns = await lm.GetListOfAvailablePropertiesAsync(customerId, true, viewType == DordaNix.Library.Types.ViewTypeEnum.ListingTemplateView, IsDesktop)
                                       .ConfigureAwait(false);
        }

        var searchFilters = new List<DordaNix.Library.DataAccess.Models.Shared.ColumnProperty>();

        foreach (var dotNetViewColumn in dotNetViewColumns)
        {
            // Only searchable columns become filters, and they keep the order the column list had.
            if (dotNetViewColumn.IsSearchable)
            {
                searchFilters.Add(dotNetViewColumn);
            }
        }

        return searchFilters;
    }

    /// <summary>
    /// View types other than the four handled here get an empty FoldersViewResponse instead of an
    /// error.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.FoldersViewResponse> GetFoldersForViewAsync(string customerId, DordaNix.Library.Types.ViewTypeEnum viewType)
    {
        DordaNix.Library.Api.Responses.FoldersViewResponse folderResponse = new();
        if (viewType == DordaNix.Library.Types.ViewTypeEnum.ListingView)
        {
            folderResponse = await BuildFoldersForListingAsync(customerId);
        }
        else if (viewType == DordaNix.Library.Types.ViewTypeEnum.ListingTemplateView)
        {
            folderResponse = await BuildFoldersForListingTemplateAsync(customerId);
        }
        else if (viewType == DordaNix.Library.Types.ViewTypeEnum.TransactionView)
        {
            folderResponse = await BuildFoldersForSalesAsync(customerId);
        }
        else if (viewType == DordaNix.Library.Types.ViewTypeEnum.ShopifyProductsView)
        {
            folderResponse = await BuildFoldersForShopifyProductsAsync(customerId);
        }
        return folderResponse;
    }

    /// <summary>
    /// Uses two passes: the first gathers every id used as a parent, and the second keeps folders
    /// whose own id is not in that set. Leaves under any parent are returned as one flat list, with
    /// no folder counts.
    /// </summary>
    public async Task<DordaNix.Library.Api.Responses.FoldersViewResponse> GetAllLeafLevelUserManagedFoldersForViewAsync(string customerId, DordaNix.Library.Types.ViewTypeEnum viewType)
    {
        var allFolders = await db.GetAllUserManagedFoldersAsync(customerId, viewType);
        var parentFolderIds = new HashSet<long>();

        // Identify parent folders
        foreach (var folder in allFolders)
        {
            if (folder.ParentFolderId.HasValue)
            {
                // The Contains check is redundant with HashSet.Add, which already ignores
                // duplicates, but the result is the same.
                if (!parentFolderIds.Contains(folder.ParentFolderId.Value))
                {
                    parentFolderIds.Add(folder.ParentFolderId.Value);
                }
            }
        }

        // Filter out leaf folders (folders that are not in the parentFolderIds list)
        var leafFolders = new SortedDictionary<(string, long), DordaNix.Library.DataAccess.Models.Folder>(); // Unique on folder ids, sorted by title
        foreach (var folder in allFolders)
        {
            // A parent id that points to a folder not in the list has no effect, because only ids
            // of listed folders are tested against the set.
            if (!parentFolderIds.Contains(folder.FolderId))
            {
                // The key pairs the title with the folder id, so leaf folders of the same title
                // (under different parents) are all kept, in folder id order. Titles compare with
                // the default case-sensitive comparer.
                leafFolders.Add((folder.Title, folder.FolderId), folder);
            }
        }

        DordaNix.Library.Api.Responses.FoldersViewResponse folderResponse = new();

        foreach (var folder in leafFolders.Values)
        {
            folderResponse.UserManagedFolders.Add(CreateUserManagedFolderDataFromFolder(folder, null));
        }

        return folderResponse;
    }

    #region HELPER METHODS
    /// <summary>
    /// Builds the listing view in a fixed order: optional counts, one system folder entry, then the
    /// user folders turned into a tree. Only the top-level user folders are split into user-managed
    /// and rule-based lists. Only user-managed folders receive the count map.
    /// </summary>
    private async Task<DordaNix.Library.Api.Responses.FoldersViewResponse> BuildFoldersForListingAsync(string customerId)
    {
        DordaNix.Library.Api.Responses.FoldersViewResponse response = new();
        Dictionary<string, long>? mapOfFolderCountById = null;
        // Counts are loaded only on desktop or when the feature flag is on. Otherwise the map
        // stays null and null is passed to the folder builders.
        if (IsDesktop || DordaNix.Library.Types.SharedNonUIConstants.IsFeatureShowFolderCountsEnabled())
        {
            var folderCounts = await db.GetAllFolderCountsForCustomerAsync(customerId, DordaNix.Library.Types.FolderTypeEnum.Listings)
                                      .ConfigureAwait(false);

            mapOfFolderCountById = [];

            foreach (var folderCount in folderCounts)
            {
                // The key is lowercased so that lookups ignore case. For example, SiteCode "US",
                // eBayUserId "Seller1", FolderId 42 and IsSystem true give "us_seller1_42_true".
                var folderCountId = $"{folderCount.SiteCode}_{folderCount.eBayUserId}_{folderCount.FolderId}_{folderCount.IsSystem}".ToLowerInvariant();
                // For duplicate keys, the first count returned is the one kept.
                if (!mapOfFolderCountById.TryGetValue(folderCountId, out _))
                {
                    // There can be multiple site for an account, eBayUserId will be same but site wil be different - hence will result in duplicates.
                    // There can not be more than one system folder at any time, so adding only once is fine.
                    mapOfFolderCountById.Add(folderCountId, folderCount.Count);
                }
            }
        }

        // This call is synchronous and takes the customer id. The sales version takes no
        // arguments.
        var systemFolder = db.BuildListOfSystemFoldersForListings(customerId);
        response.SystemFolders.Add(CreateSystemFolderDataFromFolder(systemFolder, mapOfFolderCountById));

        var userFolders = await db.GetAllUserFoldersAsync(customerId, DordaNix.Library.Types.ViewTypeEnum.ListingView);

        Dictionary<long, DordaNix.Library.DataAccess.Models.Folder> mapOfUserFolderById = [];
        // Indexing every folder by id before linking lets a child find its parent whatever order
        // the db returns them in, so a tree of any depth is built in a single pass. Add throws if
        // two folders share an id.
        foreach (var userFolder in userFolders)
        {
            mapOfUserFolderById.Add(userFolder.FolderId, userFolder);
        }

        List<DordaNix.Library.DataAccess.Models.Folder> foldersToRemoveFromList = [];

        foreach (var userFolder in userFolders)
        {
            if (userFolder.ParentFolderId != null)
            {
                // A child is attached to its parent's SubFolders and marked for removal from the
                // top level. Children are removed only after the loop, because removing from a
                // list while it is being looped over throws.
                if (mapOfUserFolderById.TryGetValue(userFolder.ParentFolderId.Value, out var parentFolder))
                {
                    parentFolder.SubFolders.Add(userFolder);
                    foldersToRemoveFromList.Add(userFolder);
                }
                else
                {
                    // The parentFolderId was set but the parent folder not found - this can happen when the parent folder is deleted for these users.
                    userFolder.ParentFolderId = null;
                    await db.SaveFolder(customerId, userFolder).ConfigureAwait(false);
                }
            }
        }

        foreach (var folderToRemove in foldersToRemoveFromList)
        {
            userFolders.Remove(folderToRemove);
        }

        List<DordaNix.Library.DataAccess.Models.Folder> userManagedFolders = [];
        List<DordaNix.Library.DataAccess.Models.Folder> ruleBasedFolders = [];

        // Only folders still at the top level are split here. Subfolders stay inside their
        // parent's SubFolders, whatever their own IsRuleBased flag is.
        foreach (var userFolder in userFolders)
        {
            if (userFolder.IsRuleBased)
            {
                ruleBasedFolders.Add(userFolder);
            }
            else
            {
                userManagedFolders.Add(userFolder);
            }
        }

        foreach (var userManagedFolder in userManagedFolders)
        {
            response.UserManagedFolders.Add(CreateUserManagedFolderDataFromFolder(userManagedFolder, mapOfFolderCountById));
        }

        foreach (var ruleBasedFolder in ruleBasedFolders)
        {
            response.RuleBasedFolders.Add(CreateRuleBasedFolderDataFromFolder(ruleBasedFolder));
        }

        return response;
    }

    /// <summary>
    /// Follows the same steps as BuildFoldersForListingAsync but for the sales view. Counts are
    /// read for the Sales folder type, the system folder comes from the parameterless sales
    /// builder, and user folders are read for TransactionView.
    /// </summary>
    private async Task<DordaNix.Library.Api.Responses.FoldersViewResponse> BuildFoldersForSalesAsync(string customerId)
    {
        DordaNix.Library.Api.Responses.FoldersViewResponse response = new();

        Dictionary<string, long>? mapOfFolderCountById = null;
        if (IsDesktop || DordaNix.Library.Types.SharedNonUIConstants.IsFeatureShowFolderCountsEnabled())
        {
            var folderCounts = await db.GetAllFolderCountsForCustomerAsync(customerId, DordaNix.Library.Types.FolderTypeEnum.Sales)
                                      .ConfigureAwait(false);

            mapOfFolderCountById = [];

            foreach (var folderCount in folderCounts)
            {
                // The count key is built the same way as for listings, as site, user, folder id
                // and system flag lowercased, so the shared folder builders can look counts up by
                // the same key.
                var folderCountId = $"{folderCount.SiteCode}_{folderCount.eBayUserId}_{folderCount.FolderId}_{folderCount.IsSystem}".ToLowerInvariant();
                if (!mapOfFolderCountById.TryGetValue(folderCountId, out _))
                {
                    // There can be multiple site for an account, eBayUserId will be same but site wil be different - hence will result in duplicates.
                    // There can not be more than one system folder at any time, so adding only once is fine.
                    mapOfFolderCountById.Add(folderCountId, folderCount.Count);
                }
            }
        }

        var systemFolder = db.BuildListOfSystemFoldersForSales();
        response.SystemFolders.Add(CreateSystemFolderDataFromFolder(systemFolder, mapOfFolderCountById));

        var userFolders = await db.GetAllUserFoldersAsync(customerId, DordaNix.Library.Types.ViewTypeEnum.TransactionView);

        Dictionary<long, DordaNix.Library.DataAccess.Models.Folder> mapOfUserFolderById = [];
        foreach (var userFolder in userFolders)
        {
            mapOfUserFolderById.Add(userFolder.FolderId, userFolder);
        }

        List<DordaNix.Library.DataAccess.Models.Folder> foldersToRemoveFromList = [];

        foreach (var userFolder in userFolders)
        {
            if (userFolder.ParentFolderId != null)
            {
                // Children are attached to their parents and removed from the top level after the
                // loop, as for listings. A child whose parent is gone is made top-level and saved.
                if (mapOfUserFolderById.TryGetValue(userFolder.ParentFolderId.Value, out var parentFolder))
                {
                    parentFolder.SubFolders.Add(userFolder);
                    foldersToRemoveFromList.Add(userFolder);
                }
                else
                {
                    // The parentFolderId was set but the parent folder not found - this can happen when the parent folder is deleted for these users.
                    userFolder.ParentFolderId = null;
                    await db.SaveFolder(customerId, userFolder).ConfigureAwait(false);
                }
            }
        }

        foreach (var folderToRemove in foldersToRemoveFromList)
        {
            userFolders.Remove(folderToRemove);
        }

        List<DordaNix.Library.DataAccess.Models.Folder> userManagedFolders = [];
        List<DordaNix.Library.DataAccess.Models.Folder> ruleBasedFolders = [];

        foreach (var userFolder in userFolders)
        {
            if (userFolder.IsRuleBased)
            {
                ruleBasedFolders.Add(userFolder);
            }
            else
            {
                userManagedFolders.Add(userFolder);
            }
        }

        foreach (var userManagedFolder in userManagedFolders)
        {
            // User-managed sales folders get the count map. Rule-based ones are built without it,
            // as in the listing view.
            response.UserManagedFolders.Add(CreateUserManagedFolderDataFromFolder(userManagedFolder, mapOfFolderCountById));
        }

        foreach (var ruleBasedFolder in ruleBasedFolders)
        {
            response.RuleBasedFolders.Add(CreateRuleBasedFolderDataFromFolder(ruleBasedFolder));
        }

        return response;
    }

    #endregion
}
