/*
 * Fills human-readable names into listings from their id fields, loads one listing for display or
 * editing, and turns bulk import, refresh, verify, end, duplicate and delete requests into work.
 * The bulk methods resolve their listing ids through GetListingIdsFromRequestAsync and build one
 * QueueMessage per id, handed to db.SaveAndSendMessage. Verify and End await each send in turn,
 * Refresh starts all sends at once, and Duplicate and Delete wait after every 100. End, Duplicate
 * and Delete refuse more than 10 listings for a customer in trial. Delete runs small batches
 * directly through lm instead of queueing them.
 */
#pragma warning disable PH_P008,PH_P005
namespace DordaNix.Library.Api.SharedServices;
using Models = DordaNix.Library.DataAccess.Models;

public partial class WLSharedApiServices
{
    /// <summary>
    /// Changes the given listings in place. Each lookup table maps display text (key) to an id
    /// (value), so each match is a reverse search: scan the values, compare their ToString with the
    /// listing's id, and take the key. The cost is listings times table entries for every lookup
    /// that is turned on.
    /// </summary>
    private async Task ConvertIdsToDescriptions(
    string customerId,
	List<Models.Listing> listings,
	List<Models.Shared.ColumnProperty> columnProperties)
    {
        // An empty but non-null columnProperties list does not return here; it turns on no lookup
        // except categories.
        if (listings == null || listings.Count == 0 || columnProperties == null)
            return;

        bool fetchPaymentProfiles = false;
        bool fetchShippingProfiles = false;
        bool fetchReturnProfiles = false;
        bool fetchConsignors = false;
        bool fetchConsignorPolicies = false;
        bool fetchDescriptionTemplates = false;
        bool fetchStoreCategories = false;
        bool fetchStorageLocations = false;
        // Starts true, so primary and secondary category names are looked up on every call that
        // passes the guard, whatever columns were asked for.
        bool fetchCategories = true;

        // Matching is exact and case-sensitive; property names not listed here are ignored. Both
        // store category columns set one flag because both names come from the same table.
        foreach (var c in columnProperties)
        {
            if (c.PropertyName.Equals("PaymentProfileName"))
            {
                fetchPaymentProfiles = true;
            }
            else if (c.PropertyName.Equals("ShippingProfileName"))
            {
                fetchShippingProfiles = true;
            }
            else if (c.PropertyName.Equals("ReturnProfileName"))
            {
                fetchReturnProfiles = true;
            }
            else if (c.PropertyName.Equals("ConsignorName"))
            {
                fetchConsignors = true;
            }
            else if (c.PropertyName.Equals("ConsignorPolicyName"))
            {
                fetchConsignorPolicies = true;
            }
            else if (c.PropertyName.Equals("DescriptionTemplateName"))
            {
                fetchDescriptionTemplates = true;
            }
            else if (c.PropertyName.Equals("StoreCategoryName1"))
            {
                fetchStoreCategories = true;
            }
            else if (c.PropertyName.Equals("StoreCategoryName2"))
            {
                fetchStoreCategories = true;
            }
            else if (c.PropertyName.Equals("StorageLocationName"))
            {
                fetchStorageLocations = true;
            }
            else if (c.PropertyName.Equals("PrimaryCategoryName"))
            {
                fetchCategories = true;
            }
            else if (c.PropertyName.Equals("SecondaryCategoryName"))
            {
                fetchCategories = true;
            }
        }

        SortedList<string, object>? availablePaymentProfiles = null;
        SortedList<string, object>? availableShippingProfiles = null;
        SortedList<string, object>? availableReturnProfiles = null;
        SortedList<string, object>? availableConsignors = null;
        SortedList<string, object>? availableConsignorPolicies = null;
        SortedList<string, object>? availableDescriptionTemplates = null;
        SortedList<string, object>? availableStoreCategories = null;
        SortedList<string, object>? availableStorageLocations = null;

        // Each table is loaded at most once per call, one after another, only when its flag is
        // set.
        if (fetchPaymentProfiles)
        {
            availablePaymentProfiles = await helpers.PopulatePaymentProfilesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchShippingProfiles)
        {
            availableShippingProfiles = await helpers.PopulateShippingProfilesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchReturnProfiles)
        {
            availableReturnProfiles = await helpers.PopulateReturnPolicyProfilesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchConsignors)
        {
            availableConsignors = await helpers.PopulateConsignorsAsync(customerId).ConfigureAwait(false);
        }

        if (fetchConsignorPolicies)
        {
            availableConsignorPolicies = await helpers.PopulateConsignorPoliciesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchDescriptionTemplates)
        {
            availableDescriptionTemplates = await helpers.PopulateDescriptionTemplatesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchStoreCategories)
        {
            availableStoreCategories = await helpers.PopulateStoreCategoriesAsync(customerId).ConfigureAwait(false);
        }

        if (fetchStorageLocations)
        {
            availableStorageLocations = await helpers.PopulateStorageLocationsAsync(customerId).ConfigureAwait(false);
        }

        // Cache of category names keyed "site:categoryId", shared by primary and secondary
        // categories for this call only. An empty value marks a key whose database lookup found
        // nothing.
        Dictionary<string, string> mapOfCategoryNameByCategoryId = new();

        foreach (var listing in listings)
        {
            if (fetchPaymentProfiles)
            {
                if (!string.IsNullOrWhiteSpace(listing.PaymentProfileId) && availablePaymentProfiles != null)
                {
                    // If several keys hold the same id, the first in SortedList key order wins.
                    // The name is the text before the first '[': a key "Standard [x]" gives
                    // "Standard ", trailing space kept since nothing is trimmed. A key with no '['
                    // leaves PaymentProfileName unchanged.
                    var paymentProfile = availablePaymentProfiles.Where(p => p.Value.ToString() == listing.PaymentProfileId).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(paymentProfile))
                    {
                        int pos = paymentProfile.IndexOf('[');
                        if (pos >= 0)
                        {
                            listing.PaymentProfileName = paymentProfile[..pos];
                        }
                    }
                }
            }

            if (fetchShippingProfiles)
            {
                if (!string.IsNullOrWhiteSpace(listing.ShippingProfileId) && availableShippingProfiles != null)
                {
                    // Same reverse lookup and '[' cut as for payment profiles.
                    var shippingPolicyProfile = availableShippingProfiles.Where(p => p.Value.ToString() == listing.ShippingProfileId).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(shippingPolicyProfile))
                    {
                        int pos = shippingPolicyProfile.IndexOf('[');
                        if (pos >= 0)
                        {
                            listing.ShippingProfileName = shippingPolicyProfile[..pos];
                        }
                    }
                }
            }

            if (fetchReturnProfiles)
            {
                if (!string.IsNullOrWhiteSpace(listing.ReturnProfileId) && availableReturnProfiles != null)
                {
                    // Same reverse lookup and '[' cut as for payment profiles.
                    var returnProfile = availableReturnProfiles.Where(p => p.Value.ToString() == listing.ReturnProfileId).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(returnProfile))
                    {
                        int pos = returnProfile.IndexOf('[');
                        if (pos >= 0)
                        {
                            listing.ReturnProfileName = returnProfile[..pos];
                        }
                    }
                }
            }

            if (fetchConsignors)
            {
                if (listing.ConsignorId.HasValue && availableConsignors != null)
                {
                    // Nullable id compared through its string form; unlike the profile names, the
                    // whole key becomes the name with no '[' cut.
                    var consignor = availableConsignors.Where(p => p.Value.ToString() == listing.ConsignorId.ToString()).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(consignor))
                    {
                        listing.ConsignorName = consignor;
                    }
                }
            }

            if (fetchConsignorPolicies)
            {
                if (listing.ConsignorPolicyId.HasValue && availableConsignorPolicies != null)
                {
                    // Same whole-key reverse lookup as consignors.
                    var consignorPolicy = availableConsignorPolicies.Where(p => p.Value.ToString() == listing.ConsignorPolicyId.ToString()).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(consignorPolicy))
                    {
                        listing.ConsignorPolicyName = consignorPolicy;
                    }
                }
            }

            if (fetchDescriptionTemplates)
            {
                if (listing.AdTemplateId.HasValue && availableDescriptionTemplates != null)
                {
                    // The template id comes from AdTemplateId, and the whole matching key becomes
                    // DescriptionTemplateName.
                    var descriptionTemplates = availableDescriptionTemplates.Where(p => p.Value.ToString() == listing.AdTemplateId.ToString()).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(descriptionTemplates))
                    {
                        listing.DescriptionTemplateName = descriptionTemplates;
                    }
                }
            }

            if (fetchStoreCategories)
            {
                if (listing.Storefront_StoreCategoryId.HasValue && availableStoreCategories != null)
                {
                    // Store category values pair the seller account with the category id, so user
                    // "seller1" and category 42 give "seller1:42"; the same category id under
                    // another account does not match.
                    var userAndCategoryId = $"{listing.eBayUserId}:{listing.Storefront_StoreCategoryId}";

                    var templateName = availableStoreCategories.Where(p => p.Value.ToString() == userAndCategoryId).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(templateName))
                    {
                        listing.StoreCategoryName1 = templateName;
                    }
                }
            }

            // Second store category, resolved against the same table with the same user-prefixed
            // value.
            if (fetchStoreCategories)
            {
                if (listing.Storefront_StoreCategory2Id.HasValue && availableStoreCategories != null)
                {
                    var userAndCategoryId = $"{listing.eBayUserId}:{listing.Storefront_StoreCategory2Id}";

                    var templateName = availableStoreCategories.Where(p => p.Value.ToString() == userAndCategoryId).Select(p => p.Key).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(templateName))
                    {
                        listing.StoreCategoryName2 = templateName;
                    }
                }
            }

            if (fetchStorageLocations)
            {
                if (listing.StorageLocationId.HasValue && availableStorageLocations != null)
                {
                    // Unlike the other lookups, the result is assigned even when nothing matches,
                    // so StorageLocationName becomes null in that case.
                    var templateName = availableStorageLocations.Where(p => p.Value.ToString() == $"{listing.StorageLocationId}").Select(p => p.Key).FirstOrDefault();
                    listing.StorageLocationName = templateName;
                }
            }

            if (fetchCategories)
            {
                if (!string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
                {
                    var key = listing.Site + ":" + listing.PrimaryCategoryId;
                    // TryAdd succeeds only the first time a key is seen and stores an empty
                    // placeholder before the database call. If the category is not found, the
                    // placeholder stays, the first listing keeps its old name, and later listings
                    // with that key get an empty string.
                    if (mapOfCategoryNameByCategoryId.TryAdd(key, string.Empty))
                    {
                        var category = await db.GeteBayCategoryByIdAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
                        if (category != null)
                        {
                            mapOfCategoryNameByCategoryId[key] = category.CategoryName;
                            listing.PrimaryCategoryName = category.CategoryName;
                        }
                    }
                    else
                    {
                        listing.PrimaryCategoryName = mapOfCategoryNameByCategoryId[key];
                    }
                }

                if (!string.IsNullOrWhiteSpace(listing.SecondaryCategory_CategoryId))
                {
                    var key = listing.Site + ":" + listing.SecondaryCategory_CategoryId;
                    // Uses the same cache as the primary category, so an id already seen as a
                    // primary on the same site is not fetched again.
                    if (mapOfCategoryNameByCategoryId.TryAdd(key, string.Empty))
                    {
                        var category = await db.GeteBayCategoryByIdAsync(listing.Site, listing.SecondaryCategory_CategoryId).ConfigureAwait(false);
                        if (category != null)
                        {
                            mapOfCategoryNameByCategoryId[key] = category.CategoryName;
                            listing.SecondaryCategoryName = category.CategoryName;
                        }
                    }
                    else
                    {
                        listing.SecondaryCategoryName = mapOfCategoryNameByCategoryId[key];
                    }
                }
            }
        }
    }

    /// <summary>
    /// The database call receives the inverse of foredit. When editing and nothing is found, a
    /// blank listing with only IsTemplate set is returned instead, so the editor gets a new record.
    /// Otherwise a missing listing raises NotFoundException.
    /// </summary>
    public async Task<Responses.ListingResponse> GetListingByIdAsync(string customerId, long id, bool isTemplate, string eBayItemId, string applicationData, string uuid, bool foredit)
    {
        Models.Listing? model = await db.GetListingByIdAsync(customerId, id, isTemplate, eBayItemId, applicationData, uuid, !foredit).ConfigureAwait(false);
        if (foredit && model == null)
        {
            model = new Models.Listing()
            {
                IsTemplate = isTemplate
            };
        }
        if (model == null)
        {
            throw new Exceptions.NotFoundException(localizer["No such listing"]);
        }

        return await CreateListingResponseFromListingModelAsync(customerId, model, foredit).ConfigureAwait(false);
    }

    /// <summary>
    /// A blank eBayUserId means every seller account of the customer; with no accounts nothing is
    /// imported. An error from one account does not stop the others; all messages are joined by
    /// newlines into one exception at the end.
    /// </summary>
    public async Task ImportListingsAsync(string customerId, Requests.ImportListingsRequest request, string activityLogId)
    {
        List<string> eBayUserIdsToProcess = new();

        if (string.IsNullOrWhiteSpace(request.eBayUserId))
        {
            foreach (var account in await db.GetAlleBaySellerAccountUserIds(customerId).ConfigureAwait(false))
            {
                eBayUserIdsToProcess.Add(account.UserId);
            }
        }
        else
        {
            eBayUserIdsToProcess.Add(request.eBayUserId);
        }

        List<string> errorMessages = new();
        foreach (var userId in eBayUserIdsToProcess)
        {
            // ImportListingsForUserAsync takes the account from the request, so it is overwritten
            // per account; after the call the request holds the last account processed.
            request.eBayUserId = userId;
            var (_, errorMsg) = await ImportListingsForUserAsync(customerId, request, activityLogId).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                errorMessages.Add(errorMsg);
            }
        }

        if (errorMessages.Count > 0)
        {
            throw new Exceptions.InvalidInputDataException(string.Join(Environment.NewLine, errorMessages));
        }
    }

    public async Task<List<Models.QueueMessage>> RefreshUserSpecifiedListingsAsync(string customerId, Requests.RefreshListingsRequest req, string activityLogId)
    {
        // The subscription is checked once here, which is why each message below sets
        // CheckForValidSubscription to false.
        if (!await db.HasAnActiveSubscriptionAsync(customerId, true).ConfigureAwait(false)) 
        {
            throw new Exceptions.InvalidInputDataException(localizer["Request not processed as there is no active subscription or customer Id is invalid"]);
        }

        List<Models.QueueMessage> queueMessages = new();
        // Ids come from every eligible listing, a query, or an explicit list, depending on the
        // request.
        var ids = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
        // All sends are started together with no batch limit and awaited at once; if any send
        // fails, WhenAll rethrows after all have finished.
        var tasks = new List<Task>();
        foreach (var id in ids)
        {
            var message = new Models.QueueMessage(customerId, $"{runTimeEnvironment}", Types.MessageTypeEnum.RefreshListing)
            {
                ActivityLogId = activityLogId,
                ListingId = id,
                UnconditionalRefresh = req.UnconditionalRefresh,
                CheckForValidSubscription = false,
            };
            queueMessages.Add(message);
            tasks.Add(db.SaveAndSendMessage(message));
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
        return queueMessages;
    }

    /// <summary>
    /// Sends one message at a time, each awaited before the next; no subscription or trial check is
    /// made here.
    /// </summary>
    public async Task<List<Models.QueueMessage>> VerifyListingsAsync(string customerId, Requests.VerifyListingsRequest req, string activityLogId)
    {
        List<Models.QueueMessage> queueMessages = new();
        var ids = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

        foreach (var id in ids)
        {
            var message = new Models.QueueMessage(customerId, runTimeEnvironment.ToString(), Types.MessageTypeEnum.VerifyListing)
            {
                ActivityLogId = activityLogId,
                IsTemplate = req.IsTemplate,
                ListingId = id,
            };
            queueMessages.Add(message);
            await db.SaveAndSendMessage(message).ConfigureAwait(false);
        }

        return queueMessages;
    }

    public async Task<List<Models.QueueMessage>> EndListingsAsync(string customerId, string employeeCustomerId, Requests.EndListingsRequest req, string activityLogId)
    {
        // The permission is checked for employeeCustomerId, while listings are resolved for
        // customerId. ConfigureAwait(true) resumes on the captured context.
        var errorMessage = await CheckPermissionAsync(employeeCustomerId, Types.Permission.EndListings).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            throw new Exceptions.InsufficientPermissionException(errorMessage);
        }

        List<Models.QueueMessage> queueMessages = new();
        var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
        // IsInTrial is asked only above 10 ids, so a trial customer may still end 10 or fewer
        // listings.
        if (listingIds.Count > 10) // processing more than 10 listings during trial is not allowed
        {
            if (await IsInTrial(customerId).ConfigureAwait(false))
            {
                throw new Exceptions.InvalidInputDataException(GetTrialPeriodLimitExceededMessage());
            }
        }

        // The environment goes into the message as its ToString text; Refresh builds the same text
        // by interpolation.
        var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
        foreach (var id in listingIds)
        {
            var message = new Models.QueueMessage(customerId, runTimeEnvironment.ToString(), Types.MessageTypeEnum.EndListing)
            {
                ActivityLogId = activityLogId,
                ListingId = id,
                EndReasonCode = req.EndReason,
            };
            queueMessages.Add(message);
            await db.SaveAndSendMessage(message).ConfigureAwait(false);
        }

        return queueMessages;
    }

    public async Task DuplicateListingsAsync(string customerId, Requests.DuplicateListingsRequest req, string activityLogId)
    {
        // A missing, zero or negative count is set to 1 on the request object itself.
        if (req.DuplicationCount == null || req.DuplicationCount.Value <= 0) 
        {
            req.DuplicationCount = 1;
        }
        var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
        if (listingIds.Count > 10) // processing more than 10 listings during trial is not allowed
        {
            if (await IsInTrial(customerId).ConfigureAwait(false))
            {
                throw new Exceptions.InvalidInputDataException(GetTrialPeriodLimitExceededMessage());
            }
        }

        // fan out
        var tasks = new List<Task>();
        // Caps how many sends are pending at once: with 250 ids the loop waits after 100 and 200,
        // and the last 50 are awaited after the loop.
        var maxTasksInBlock = 100;
        foreach (var id in listingIds)
        {
            // Built without a run-time environment argument, unlike the refresh, verify and end
            // messages.
            var message = new Models.QueueMessage(customerId, Types.MessageTypeEnum.DuplicateListing)
            {
                ListingId = id,
                IsTemplate = req.IsTemplate,
                IsUserInitiated = req.IsUserInitiated,
                ActivityLogId = activityLogId
            };

            tasks.Add(db.SaveAndSendMessage(message));

            if (tasks.Count >= maxTasksInBlock)
            {
                await Task.WhenAll(tasks).ConfigureAwait(false);
                tasks.Clear();
            }
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true when the listings were deleted during this call and false when deletion was
    /// only queued for background processing.
    /// </summary>
    public async Task<bool> DeleteListingsAsync(string customerId, string employeeCustomerId, Requests.DeleteListingsRequest req, string activityLogId)
    {
        var errorMessage = await CheckPermissionAsync(employeeCustomerId, Types.Permission.DeleteListings).ConfigureAwait(true);
        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            throw new Exceptions.InsufficientPermissionException(errorMessage);
        }

        var listingIds = await GetListingIdsFromRequestAsync(customerId, req.ProcessAllEligible, req.Query, req.ListingIds).ConfigureAwait(false);
        if (listingIds.Count > 10) // deleting more than 10 listings during trial is not allowed
        {
            if (await IsInTrial(customerId).ConfigureAwait(false))
            {
                throw new Exceptions.InvalidInputDataException(GetTrialPeriodLimitExceededMessage());
            }
        }

        // fan out
        var tasks = new List<Task>();
        bool isRequestProcessingCompleted = false;
        // Up to 500 ids are deleted directly and all at once through lm; 501 or more are queued as
        // DeleteListing messages in blocks of 100.
        if (listingIds.Count <= 500)
        {
            // delete all listings by firing async tasks
            foreach (var id in listingIds)
            {
                tasks.Add(lm.DeleteListingAsync(customerId, id, req.IsTemplate, true));
            }

            isRequestProcessingCompleted = true;
        }
        else
        {
            // create messages for bg process
            var maxTasksInBlock = 100;
            foreach (var id in listingIds)
            {
                var message = new Models.QueueMessage(customerId, Types.MessageTypeEnum.DeleteListing)
                {
                    ListingId = id,
                    IsTemplate = req.IsTemplate,
                    ActivityLogId = activityLogId
                };

                tasks.Add(db.SaveAndSendMessage(message));

                if (tasks.Count >= maxTasksInBlock)
                {
                    await Task.WhenAll(tasks).ConfigureAwait(false);
                    tasks.Clear();
                }
            }
        }

        // Awaits the direct deletes, or the last partial block of queued sends; an exception from
        // any task is rethrown here after all have finished.
        await Task.WhenAll(tasks).ConfigureAwait(false);
        return isRequestProcessingCompleted;
    }
}
