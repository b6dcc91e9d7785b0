/*
 * Helpers behind the shared listing API: they fill a listing's editor dropdown data, flatten and
 * build folder trees, resolve which listing ids a request covers, and either schedule listings or
 * submit them now through queue messages. PopulateAdditionalDataForListing starts its database
 * lookups together and then awaits them one by one, copying each result onto EditorSupport. The
 * scheduling and submit-now helpers share one pattern. Each listing is loaded, its submission mode
 * is chosen, and any message already pending for it is cancelled through the messageService field,
 * which is created on first need and reused. Errors are gathered and thrown together only after
 * every id has been handled.
 */
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Localization;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using DordaNix.Library.eBayApi;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices
{

    #region Helper methods

    //For internal use only
    private async Task PopulateAdditionalDataForListing(string customerId, ListingResponse listingResponse)
    {
        // EditorSupport is replaced on every call, so any dropdown data already on the response is
        // dropped before the lookups below fill it again.
        listingResponse.EditorSupport = new EditorSupport();

        //These values will be used in all scenarios
        var availableStorageLocationsTask = db.GetAllStorageLocationsAsync(customerId);
        // These tasks start here and are awaited further down, so the lookups run at the same time
        // and the wait is about as long as the slowest one rather than their sum.
        var availableDescriptionTemplatesTask = db.GetAllDescriptionTemplates(customerId);

        //Folders dropdown
        Task<FoldersViewResponse> availableUserManagedFoldersTask;
        // IsTemplate decides which folder tree is built; template folders come from
        // BuildFoldersForListingTemplateAsync below.
        if (listingResponse.IsTemplate)
            availableUserManagedFoldersTask = BuildFoldersForListingTemplateAsync(customerId); //Folders for listing template
        else
            availableUserManagedFoldersTask = BuildFoldersForListingAsync(customerId); //Folders for listing


        var availableConsignorsTask = db.GetAllConsignors(customerId);
        var availableConsignorPoliciesTask = db.GetAllConsignorPolicies(customerId);

        //Category editor support
        Task<eBayCategory> primaryCategoryDetailsTask = null;
        // Category details need both a site and a primary category id; if either is blank the task
        // stays null, its await block is skipped, and PrimaryCategoryDetails is left unset.
        if (!string.IsNullOrWhiteSpace(listingResponse.Site) && !string.IsNullOrWhiteSpace(listingResponse.PrimaryCategoryId))
        {
            primaryCategoryDetailsTask = GetCategoryDetails(listingResponse.Site, listingResponse.PrimaryCategoryId);
        }

        //Category dropdown
        Task<List<eBayCategory>> availableRootCategoriesTask = null;
        // Root categories depend only on the site, so they load even when no primary category is
        // chosen.
        if (!string.IsNullOrWhiteSpace(listingResponse.Site))
        {
            availableRootCategoriesTask = db.GetAllRooteBayCategoriesForSite(listingResponse.Site);
        }

        //Durations dropdown
        Task<Dictionary<string, List<string>>> mapOfDurationsByListingTypeTask = null;
        // Durations are keyed by site and category id; these are the values read before the
        // deleted-category check below clears PrimaryCategoryId.
        if (!string.IsNullOrWhiteSpace(listingResponse.Site) && !string.IsNullOrWhiteSpace(listingResponse.PrimaryCategoryId))
        {
            mapOfDurationsByListingTypeTask = db.GetDurationValuesAsync(listingResponse.Site, listingResponse.PrimaryCategoryId);
        }

        //Store Cetegory dropdown
        Task<List<StoreCategory>> availableStoreCategoriesTask = null;
        // Store categories are per seller, so they need an eBay user id but no site.
        if (!string.IsNullOrWhiteSpace(listingResponse.eBayUserId))
        {
            availableStoreCategoriesTask = db.GetAllLeafStoreCategoriesAsync(customerId, listingResponse.eBayUserId);
        }
        
        //Payment Policy
        Task<List<WLPaymentPolicy>> availablePaymentPoliciesTask = null;
        Task<List<WLFulfillmentPolicy>> availableShippingPoliciesTask = null; //Fulfullment policy
        Task<List<WLReturnPolicy>> availableReturnPoliciesTask = null;
        // All three policy lists need both the seller and the site, and they share the same
        // adjusted site code.
        if (!string.IsNullOrWhiteSpace(listingResponse.eBayUserId) && !string.IsNullOrWhiteSpace(listingResponse.Site))
        {
            // A local copy is adjusted so the Motors-to-US switch changes only the policy queries,
            // while listingResponse.Site keeps its own value.
            var siteCode = listingResponse.Site;
            //eBay Motors policies are looked up under the US site
            if(siteCode == $"{SiteCodeType.eBayMotors}")
                siteCode = $"{SiteCodeType.US}";

            availablePaymentPoliciesTask = db.GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(customerId, listingResponse.eBayUserId, siteCode);
            availableShippingPoliciesTask = db.GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(customerId, listingResponse.eBayUserId, siteCode);
            availableReturnPoliciesTask = db.GetAllWLReturnPoliciesForeBayUserIdAndSiteId(customerId, listingResponse.eBayUserId, siteCode);
        }

        //Custom fields
        var availableCustomFieldsTask = db.GetAllCustomFieldsByTypeAsync(customerId, CustomFieldTypeEnum.Products);

        //Wait for tasks and load values
        if (availableStorageLocationsTask != null)
        {
            // The awaits run in this fixed order, so a faulted task rethrows here and ends the
            // method, leaving every later EditorSupport property unset.
            var response = await availableStorageLocationsTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableStorageLocations = response;
        }
        if (availableDescriptionTemplatesTask != null)
        {
            var response = await availableDescriptionTemplatesTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableDescriptionTemplates = response;
        }
        if (availableUserManagedFoldersTask != null)
        {
            var response = await availableUserManagedFoldersTask.ConfigureAwait(false);

            // FlattenListOfFolders changes response.UserManagedFolders in place and returns that
            // same list, now one level deep with path titles.
            listingResponse.EditorSupport.AvailableUserManagedFolders = FlattenListOfFolders(response.UserManagedFolders);
        }
        if (availableConsignorsTask != null)
        {
            var response = await availableConsignorsTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableConsignors = response;
        }
        if (availableConsignorPoliciesTask != null)
        {
            var response = await availableConsignorPoliciesTask.ConfigureAwait(false);
            // The policies are copied into a new List<ConsignorPolicy>, so EditorSupport holds a
            // list separate from the one the lookup returned.
            var policies = new List<ConsignorPolicy>();
            foreach (var policy in response)
            {
                policies.Add(policy);
            }

            listingResponse.EditorSupport.AvailableConsignorPolicies = policies;
        }
        // Item specifics are fetched only for a leaf category, and that is known only once the
        // category details arrive, so this task cannot start together with the others.
        Task<ItemSpecificsResponse> availableItemSpecificsTask = null;
        if (primaryCategoryDetailsTask != null)
        {
            listingResponse.EditorSupport.PrimaryCategoryDetails = await primaryCategoryDetailsTask.ConfigureAwait(false);

            // When the lookup finds no category, the id is cleared, so neither the condition
            // policy nor item specifics are requested.
            if (listingResponse.EditorSupport.PrimaryCategoryDetails == null)
            {
                //We are here when category is deleted
                listingResponse.PrimaryCategoryId = null;

            }
            else if (listingResponse.EditorSupport.PrimaryCategoryDetails.LeafCategory)
            {
                //Get item conditions
                if (!string.IsNullOrWhiteSpace(listingResponse.eBayUserId))
                {
                    // Any exception is swallowed, for example when Enum.Parse meets a site string
                    // that is not a SiteCodeType name, or when the lookup fails;
                    // ItemConditionPolicy is then left unset and the rest still loads.
                    try
                    {
                        // The site string becomes a SiteCodeType, then a marketplace id, then that
                        // marketplace's default category tree id; the tree id and the category id
                        // together select the condition policy.
                        var treeId = eBayAPIManagerType.GetDefaultCategoryTreeIdForMarketplaceId(eBayAPIManagerType.GetMarketplaceIdFromSiteCode(Enum.Parse<SiteCodeType>(listingResponse.Site)));
                      listingResponse.EditorSupport.PrimaryCategoryDetails.ItemConditionPolicy =   await db.GetWLItemConditionPolicyForCategoryAsync(treeId, listingResponse.EditorSupport.PrimaryCategoryDetails.CategoryId).ConfigureAwait(false);
                    }
                    catch
                    {
                        //Do nothing, if condition is not available
                    }
                }
                
                // Started here but awaited only after root categories and durations; it uses the
                // response's Site and PrimaryCategoryId, not fields of the details object.
                availableItemSpecificsTask = GetAllItemSpecificsForSiteAndCategoryIdAsync(listingResponse.Site, listingResponse.PrimaryCategoryId);
            }
        }
        if (availableRootCategoriesTask != null)
        {
            var response = await availableRootCategoriesTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableRootCategories = response;
        }
        if (mapOfDurationsByListingTypeTask != null)
        {
            var response = await mapOfDurationsByListingTypeTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableDurations = response;
        }
        if (availableItemSpecificsTask != null)
        {
            listingResponse.EditorSupport.AvailableItemSpecifics = await availableItemSpecificsTask.ConfigureAwait(false);
        }
        if (availableStoreCategoriesTask != null)
        {
            // BuildLeafLevelCategories keeps only categories that no other category names as
            // parent, and sorts them.
            var response = await availableStoreCategoriesTask.ConfigureAwait(false);
            // Replace 3-level deep list with only leaf categories from response to allow category selection
            listingResponse.EditorSupport.AvailableStoreCategories = BuildLeafLevelCategories(response);
        }
        if (availablePaymentPoliciesTask != null)
        {
            var response = await availablePaymentPoliciesTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailablePaymentPolicies = response;
        }
        if (availableShippingPoliciesTask != null)
        {
            var response = await availableShippingPoliciesTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableShippingPolicies = response;
        }
        if (availableReturnPoliciesTask != null)
        {
            var response = await availableReturnPoliciesTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableReturnPolicies = response;
        }
        if (availableCustomFieldsTask != null)
        {
            var response = await availableCustomFieldsTask.ConfigureAwait(false);
            listingResponse.EditorSupport.AvailableCustomFields = UtilsType.CreateTargetsFromSources<CustomField, CustomField>(response);
        }
        // Site codes are fetched last and on their own rather than with the other tasks; a null
        // array yields null AvailableSites rather than an empty list.
        var availableSiteCodes = await db.GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false);
        listingResponse.EditorSupport.AvailableSites = availableSiteCodes != null ? availableSiteCodes.ToList() : null;

        //eBaySitesData (Site Details)  are preloaded into eBaySiteResponse
        var eBaySitesData = new eBaySiteResponse();
        listingResponse.EditorSupport.AvailableCurrenciesBySite = eBaySitesData.AvailableCurrenciesBySite;
    }

    /// <summary>
    /// Builds a list containing only the leaf level categories.
    /// Categories that are parents of other categories are excluded.
    /// </summary>
    private static List<StoreCategory> BuildLeafLevelCategories(List<StoreCategory> availableCategories)
    {
        // Two passes decide the leaves. The first collects every ParentCategoryId; the second
        // keeps each category whose own id never appears there. Example: A(1, no parent), B(2,
        // parent 1), C(3, parent 2) gives parents {1, 2}, so only C is kept.
        var leafCategories = new List<StoreCategory>();
        
        // Build a set of category IDs that are parents (have children)
        var parentCategoryIds = new HashSet<long>();
        foreach (var category in availableCategories)
        {
            // Null entries are skipped in both passes, so they never reach the result.
            if (category != null && category.ParentCategoryId.HasValue)
            {
                if (!parentCategoryIds.Contains(category.ParentCategoryId.Value))
                {
                    parentCategoryIds.Add(category.ParentCategoryId.Value);
                }
            }
        }

        // Add only leaf categories (categories that are not parents of other categories)
        foreach (var category in availableCategories)
        {
            // A top-level category with no children has no parent id and is not anyone's parent,
            // so it is kept as a leaf too.
            if (category != null && !parentCategoryIds.Contains(category.CategoryId))
            {
                leafCategories.Add(category);
            }
        }

        // Sort by Order to maintain proper display order
        leafCategories.Sort(new StoreCategoryComparer());

        // ToList hands back a new list holding the sorted leaves.
        return leafCategories.ToList();
    }

    /// <summary>
    /// Mutates the list it is given, and the folders' titles, and returns that same list.
    /// </summary>
    private static List<UserManagedFolderData> FlattenListOfFolders(List<UserManagedFolderData> listOfUserManagedFolderData)
    {

        // Count is read again on each pass, so subfolders appended to the end are visited later
        // and flattened too, to any depth. Example: Root > A > B; visiting Root appends A titled
        // "Root > A", then visiting A appends B titled "Root > A > B".
        for (var i = 0; i < listOfUserManagedFolderData.Count; i++)
        {
            var folder = listOfUserManagedFolderData[i];
            // Folders with null SubFolders are skipped; the others end with empty SubFolders after
            // their children move up.
            if (folder.SubFolders != null)
            {
                foreach (var subFolder in folder.SubFolders)
                {
                    //Update title to have full path
                    subFolder.Title = folder.Title + " > " + subFolder.Title;

                    //Move this to top level list
                    listOfUserManagedFolderData.Add(subFolder); 
                }

                // Now remove all subfolders
                folder.SubFolders.Clear();
            }
        }

        // Lastly sort the entire list by folder path
        listOfUserManagedFolderData.Sort(new Comparison<UserManagedFolderData>((x, y) =>
        {
            // Sorting by full path puts each parent right before its children, since "Root" sorts
            // before "Root > A"; a null Title on x would throw.
            return x.Title.CompareTo(y.Title);
        }));

        return listOfUserManagedFolderData;
    }

    //Used for Listing Template View
    private async Task<FoldersViewResponse> BuildFoldersForListingTemplateAsync(string customerId)
    {
        // The result has one system folder entry plus the user folder tree for the
        // listing-template view.
        var response = new FoldersViewResponse();

        //Folder counts
        Dictionary<string, long> mapOfFolderCountById = null;
        // Counts load only on desktop or when the folder-count feature is on; otherwise the map
        // stays null and null is passed to the folder builders.
        if (IsDesktop || SharedNonUIConstants.IsFeatureShowFolderCountsEnabled())
        {
            var folderCounts = await db.GetAllFolderCountsForCustomerAsync(customerId, FolderTypeEnum.ListingTemplates).ConfigureAwait(false);

            mapOfFolderCountById = new Dictionary<string, long>();

            foreach (var folderCount in folderCounts)
            {
                // The key joins site, seller, folder id and system flag, lowercased, e.g. US,
                // seller1, 5, False gives "us_seller1_5_false"; only the first count for a key is
                // kept.
                var key = $"{folderCount.SiteCode}_{folderCount.eBayUserId}_{folderCount.FolderId}_{folderCount.IsSystem}".ToLowerInvariant();
                if (!mapOfFolderCountById.TryGetValue(key, out var value))
                {
                    mapOfFolderCountById.Add(key, folderCount.Count);
                }
            }
        }

        //System folders
        var listingAttributes = db.BuildListOfSystemFoldersForListingTemplates();
        // All template system folders are wrapped into a single entry by
        // CreateSystemFolderDataFromFolder.
        response.SystemFolders.Add(CreateSystemFolderDataFromFolder(listingAttributes, mapOfFolderCountById));

        var userFolders = await db.GetAllUserFoldersAsync(customerId, ViewTypeEnum.ListingTemplateView); // for listing template
        // The id map lets the parent lookup below run in constant time; Add throws if two folders
        // share a FolderId.
        var mapOfUserFolderById = new Dictionary<long, Folder>();
        foreach (var userFolder in userFolders)
        {
            mapOfUserFolderById.Add(userFolder.FolderId, userFolder);
        }

        //Search for parent and save them, validate parentId
        var foldersToRemoveFromList = new List<Folder>();
        // Each child is attached to its parent's SubFolders, which must be non-null. Because the
        // map holds the same objects, the chains form a nested tree, e.g. grandparent > parent >
        // child.
        foreach (var userFolder in userFolders)
        {
            if (userFolder.ParentFolderId != null)
            {
                if (mapOfUserFolderById.ContainsKey((long)userFolder.ParentFolderId))
                {
                    mapOfUserFolderById[(long)userFolder.ParentFolderId].SubFolders.Add(userFolder);
                    foldersToRemoveFromList.Add(userFolder);
                }
                else
                {
                    // A folder whose parent is not in this set is promoted to top level, and the
                    // cleared ParentFolderId is saved, so it loads as top level next time too.
                    userFolder.ParentFolderId = null;
                    await db.SaveFolder(customerId, userFolder).ConfigureAwait(false);
                }
            }
        }
        // Removal happens after the loop, because removing from userFolders while enumerating it
        // would throw InvalidOperationException.
        foreach(var folder in foldersToRemoveFromList)
        {
            userFolders.Remove(folder);
        }

        //RemoveRuleBased
        var listingsTempFolder = new List<Folder>();
        foreach (var folderItem in userFolders)
        {
            // Only top-level folders are filtered; a rule-based folder already attached under a
            // non-rule-based parent stays in that parent's SubFolders.
            if (!folderItem.IsRuleBased)
            {
                listingsTempFolder.Add(folderItem);
            }               
        }

        //User managed folders
        foreach (var folder in listingsTempFolder) // for listing templates
        {
            // Each remaining top-level folder, together with its attached subfolders, is converted
            // with its count from the map.
            response.UserManagedFolders.Add(CreateUserManagedFolderDataFromFolder(folder, mapOfFolderCountById));
        }



        return response;
    }

    /// <summary>
    /// When ProcessAllEligible is false, the ids passed in are returned as they are, with null
    /// turned into an empty list.
    /// </summary>
    private async Task<List<long>> GetListingIdsFromRequestAsync(string customerId, bool ProcessAllEligible, string query, List<long> ListingIds)
    {
        //Determine Listing Ids
        if (ProcessAllEligible)
        {
            // With ProcessAllEligible set, the passed-in ids are ignored; a blank query gives an
            // empty list rather than an error.
            if (string.IsNullOrWhiteSpace(query))
                return new List<long>();

            // The query arrives encrypted and is decrypted with the customer id into the SQL that
            // selects the listings.
            var sql = UtilsType.DecryptString(query, customerId);

            if (!IsDesktop)
            {
                // MaxItemsToFetch is int.MaxValue so pagination does not cap how many eligible ids
                // come back.
                ListingIds = await db.ExecuteSQLAsync<long>(sql, CollectionIds.CustomerData, new PaginationOption() { MaxItemsToFetch = int.MaxValue }, null).ConfigureAwait(false);
            }
            else //Desktop
            {
                // On desktop, GetAllIds returns ids as strings read through the ListingId
                // property; long.Parse throws FormatException on any non-numeric id.
                var listingIdProperty = typeof(Listing).GetProperty("ListingId");
                var stringListOfListingIds = await db.GetAllIds<Listing>($"{MongoCollectionNames.Listing}", sql, listingIdProperty);

                ListingIds = new List<long>();
                foreach (var id in stringListOfListingIds)
                {
                    ListingIds.Add(long.Parse(id));
                }
            }
        }

        return ListingIds ?? new List<long>();
    }

    private async Task<KeyValuePair<string, List<string>>> ScheduleListingsOnWLAsync(string customerId, bool isTemplate, long[] listingIds, DateTime scheduleDateTimeUTC, long? incrementScheduleDateTimeInSecs, RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId)
    {
        // Errors are gathered instead of thrown at once, so one bad listing does not stop the
        // rest; the ones that succeeded stay scheduled even when the method throws at the end.
        var errorMessages = new List<string>();
        var messageIds = new List<string>();
        // The working time moves forward only after a listing is scheduled. Example: start
        // 10:00:00 with a 30-second increment gives 10:00:00, 10:00:30, 10:01:00; skipped or
        // failed listings do not use up a slot.
        var tmpScheduleDateTimeUTC = scheduleDateTimeUTC;

        var saveTasks = new List<Task>();

        foreach (var listingId in listingIds)
        {
            // Listings are loaded and processed one after another, not in parallel.
            var listing = await db.GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null).ConfigureAwait(false);
            if (listing == null) //Listing does not exists
            {
                errorMessages.Add(localizer["Listing can not be submitted as it does not exist"]);
                continue;
            }

            var submissionMode = ListingManager.DetermineSubmissionMode(listing);
            // Listings whose mode is Unknown are skipped without recording an error.
            if (submissionMode == SubmissionModeEnum.Unknown)
                continue;

            //Delete any existing scheduled message
            if (submissionMode == SubmissionModeEnum.Add || submissionMode == SubmissionModeEnum.Relist)
            {
                // The pending submit message named by the stored sequence number is cancelled
                // before a new one is scheduled.
                if (listing.SubmitSequenceNumber != null && listing.SubmitSequenceNumber.HasValue)
                {
                    if (IsDesktop)
                    {
                        // messageService is created on first need and then reused; desktop passes
                        // the customer id, otherwise null is passed.
                        messageService ??= new MessageService(customerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }
                    await messageService.CancelMessageAsync((long)listing.SubmitSequenceNumber).ConfigureAwait(false);
                }
            }
            else //Revise
            {
                if (listing.ReviseSequenceNumber != null && listing.ReviseSequenceNumber.HasValue)
                {
                    if (IsDesktop)
                    {
                        messageService ??= new MessageService(customerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }
                    await messageService.CancelMessageAsync((long)listing.ReviseSequenceNumber).ConfigureAwait(false); //Revise
                }
            }

            // IsScheduled and IsSavedInDb mark this message as a stored, delayed submission,
            // unlike the one sent by SubmitListingsNowAsync.
            var queueMessage = new QueueMessage(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.SubmitListing)
            {
                ActivityLogId = activityLogId,
                ListingId = listingId,
                IsTemplate = isTemplate,
                IsSavedInDb = true,
                IsScheduled = true
            };
            // The save runs in the background and is awaited only by Task.WhenAll at the end;
            // scheduling below does not wait for it.
            saveTasks.Add(db.SaveMessage(queueMessage));

            //Schedule message
            long? scheduleSeqNumber = null;
            try
            {
                if (IsDesktop)
                {
                    messageService ??= new MessageService(customerId);
                }
                else
                {
                    messageService ??= new MessageService(null);
                }
                // The returned sequence number is kept on the listing so a later schedule or
                // submit can cancel this message.
                var msgSeqId = await messageService.ScheduleMessageAsync<QueueMessage>(queueMessage, tmpScheduleDateTimeUTC).ConfigureAwait(false);
                scheduleSeqNumber = msgSeqId;

            }
            catch (Exception ex)
            {
                // On failure the listing is not saved, so it still holds its previous sequence
                // number, while the message save already queued above still runs.
                errorMessages.Add(ex.Message);
                continue;
            }

            //Update Listing With Schedule Message SequenceNumber
            if (submissionMode == SubmissionModeEnum.Add || submissionMode == SubmissionModeEnum.Relist)
            {
                // Add and Relist record the number in SubmitSequenceNumber and clear
                // WaitingToUpload; Revise records it in ReviseSequenceNumber.
                listing.SubmitSequenceNumber = scheduleSeqNumber;
                listing.WaitingToUpload = false;
            }
            else
            {
                listing.ReviseSequenceNumber = scheduleSeqNumber;
            }

            listing.ScheduleTime = tmpScheduleDateTimeUTC;
            // Clearing the processed time and the last error marks the listing as pending again
            // for the new schedule.
            listing.WLScheduleProcessedOn = null;
            listing.SubmissionError = null;

            await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            messageIds.Add(queueMessage.id);

            // Update scheduleDateTimeUTC[OPTIONAL] for submitting next listing
            if (incrementScheduleDateTimeInSecs != null)
            {
                tmpScheduleDateTimeUTC = tmpScheduleDateTimeUTC.AddSeconds((double)incrementScheduleDateTimeInSecs);
            }
        }

        // A failed message save rethrows here, before the gathered errors are checked.
        await Task.WhenAll(saveTasks).ConfigureAwait(false);

        var response = new KeyValuePair<string, List<string>>("MessageIds", messageIds);
        if (errorMessages.Count > 0)
        {
            // When any listing failed, the exception replaces the result, so callers do not
            // receive the message ids of the listings that were scheduled.
            throw new Exceptions.InvalidInputDataException(errorMessages);
        }
        return response;
    }

    private async Task<KeyValuePair<string, List<string>>> SubmitListingsNowAsync(string customerId, bool isTemplate, long[] listingIds, DateTime? scheduleDateTimeUTC, long? incrementScheduleDateTimeInSecs, RunTimeEnvironmentEnum runTimeEnvironment, string activityLogId)
    {
        var errorMessages = new List<string>();
        var messageIds = new List<string>();
        var sendTasks = new List<Task>();
        // scheduleDateTimeUTC is optional; when it is null, ScheduleTime is cleared on each
        // listing and no increment is applied.
        DateTime? tmpScheduleDateTimeUTC = scheduleDateTimeUTC;

        foreach (var listingId in listingIds)
        {
            var listing = await db.GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null).ConfigureAwait(false);
            if (listing == null) //Listing does not exists
            {
                errorMessages.Add(localizer["Listing can not be submitted as it does not exist"]);
                continue;
            }

            //Update
            var submissionMode = ListingManager.DetermineSubmissionMode(listing);
            if (submissionMode == SubmissionModeEnum.Unknown)
                continue;

            var listingNeedsToBeSaved = false;

            //Cancel message if it is scheduled already
            if (submissionMode == SubmissionModeEnum.Add || submissionMode == SubmissionModeEnum.Relist)
            {
                // A message that is still scheduled is cancelled and its number cleared, so the
                // immediate send below replaces it.
                if (listing.SubmitSequenceNumber != null)
                {
                    if (IsDesktop)
                    {
                        messageService ??= new MessageService(customerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }
                    await messageService.CancelMessageAsync((long)listing.SubmitSequenceNumber);
                    listing.SubmitSequenceNumber = null;
                }

                //Update Schedule Time
                listing.ScheduleTime = tmpScheduleDateTimeUTC;

                //Flip WaitingToUpload attribute
                listing.WaitingToUpload = false;
                listingNeedsToBeSaved = true;
            }
            else //Revise
            {
                if (listing.ReviseSequenceNumber != null)
                {
                    //Cancel message if it is scheduled already
                    if (IsDesktop)
                    {
                        messageService ??= new MessageService(customerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }
                    await messageService.CancelMessageAsync((long)listing.ReviseSequenceNumber);
                    listing.ReviseSequenceNumber = null;

                }
                //Update Schedule Time
                listing.ScheduleTime = tmpScheduleDateTimeUTC;
                // Both branches set the flag, so each listing with a known mode is saved before
                // its message is queued.
                listingNeedsToBeSaved = true;
            }

            //Save if required
            if (listingNeedsToBeSaved)
            {
                await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }

            //Queue Message and notify Azure Funciton
            var queueMessage = new QueueMessage(customerId, runTimeEnvironment.ToString(), MessageTypeEnum.SubmitListing)
            {
                ActivityLogId = activityLogId,
                ListingId = listingId,
                IsTemplate = isTemplate
            };

            //Save and Send Message
            sendTasks.Add(db.SaveAndSendMessage(queueMessage));
            // SaveAndSendMessage sends at once, with no IsScheduled flag; the sends overlap and
            // are awaited together below.
            messageIds.Add(queueMessage.id);

            // Update scheduleDateTimeUTC[OPTIONAL] for submitting next listing
            if (tmpScheduleDateTimeUTC.HasValue && incrementScheduleDateTimeInSecs != null)
            {
                // The increment applies only when a start time was given, e.g. 12:00 with 60
                // seconds gives the second listing 12:01.
                tmpScheduleDateTimeUTC = tmpScheduleDateTimeUTC.Value.AddSeconds((double)incrementScheduleDateTimeInSecs);
            }
        }

        //Send messages
        await Task.WhenAll(sendTasks).ConfigureAwait(false);

        var response = new KeyValuePair<string, List<string>>("MessageIds", messageIds);
        if (errorMessages.Count > 0)
        {
            // As with scheduling, any gathered error is thrown after all sends finish, and the
            // message ids are then not returned.
            throw new Exceptions.InvalidInputDataException(errorMessages);
        }
        return response;
    }


    #endregion
}
