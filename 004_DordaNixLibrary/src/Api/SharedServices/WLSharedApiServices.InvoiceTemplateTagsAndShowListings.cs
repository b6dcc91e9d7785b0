/*
 * Serves a customer's invoice template tags and the listings page. Tag reads merge system and user
 * tags sorted by name. Tag writes check the employee's permission, then validate the request, copy
 * it onto a model and save it, throwing a typed exception at the first failure. ShowListingsAsync
 * fills each missing folder, view, eBay user and site from the customer's last-used settings or
 * from defaults. It remembers explicit choices unless isCSLoggedIn is true, fetches a count and a
 * page of listings from db or lm, and attaches folder counts and the last search.
 */
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ShopifySharp;
using System.Security.Claims;
using System.Text.Json;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// System tags and user tags go into one list sized for both, then are sorted together by
        /// TagName, so the caller cannot tell the two kinds apart by position.
        /// </summary>
        public async Task<List<InvoiceTemplateTag>> GetInvoiceTemplateTagsAsync(string customerId)
        {
            var systemmodels = await db.GetAllSystemInvoiceTemplateTagsAsync().ConfigureAwait(false);
            var usermodels = await db.GetAllUserInvoiceTemplateTagsAsync(customerId).ConfigureAwait(false);
            //create a new list of models that combines the system and user models
            List<InvoiceTemplateTag> models = new List<InvoiceTemplateTag>(systemmodels.Count + usermodels.Count);
            models.AddRange(systemmodels);
            models.AddRange(usermodels);
            models.Sort(InvoiceTemplateTagComparer);
            return models;
        }
        /// <summary>
        /// Returns only this customer's own tags, sorted the same way as the combined list.
        /// </summary>
        public async Task<List<InvoiceTemplateTag>> GetUserInvoiceTemplateTagsAsync(string customerId)
        {
            var models = await db.GetAllUserInvoiceTemplateTagsAsync(customerId).ConfigureAwait(false);
            models.Sort(InvoiceTemplateTagComparer);
            return models;

        }
        /// <summary>
        /// Uses string.CompareTo, which compares by the current culture rather than ordinally, so
        /// the order can differ between cultures.
        /// </summary>
        private int InvoiceTemplateTagComparer(InvoiceTemplateTag x, InvoiceTemplateTag y)
        {
            return x.TagName.CompareTo(y.TagName);
        }
        public async Task<InvoiceTemplateTag> GetUserInvoiceTemplateTagByTagNameAsync(string customerId, string tagName)
        {
            // A null result from the lookup becomes a NotFoundException, so callers never receive
            // null.
            return await db.GetUserInvoiceTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false) ?? throw new NotFoundException(localizer["NotFound", "Invoice template tagname", tagName]);
        }

        public async Task<InvoiceTemplateTag> CreateUserInvoiceTemplateTagAsync(string customerId, string employeeCustomerId, InvoiceTemplateTagRequest request)
        {
            // The permission check is made against employeeCustomerId, not against the customer
            // who owns the tag, and it runs before any validation or database read.
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            // Passing false makes ValidateAsync check that the name clashes with neither an
            // existing user tag nor a system tag.
            errorMessage = await ValidateAsync(customerId, request, false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            var model = CreateModelFromRequest(request, customerId);
            // A false result from the save is turned into a SaveToDbException naming the tag; the
            // model is returned only after a successful save.
            if (!await db.SaveInvoiceTemplateTagAsync(customerId, model)) { throw new SaveToDbException(localizer["ErrorUpdating", "invoice template tag", model.TagName].Value); }

            return model;
        }
        public async Task<InvoiceTemplateTag> UpdateUserInvoiceTemplateTagAsync(string customerId, string employeeCustomerId, string tagName, InvoiceTemplateTagRequest request)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            // The name from the tagName argument overrides any name in the request body, so the
            // update always targets the tag that was looked up.
            request.TagName = tagName;

            var model = await db.GetUserInvoiceTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false)
                    ?? throw new NotFoundException(localizer["NotFound", tagName]);

            // The existing model is passed so the update branch of ValidateAsync can compare
            // names; uniqueness is not rechecked on update.
            errorMessage = await ValidateAsync(customerId, request, true, model);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            // Only the three request fields are copied onto the loaded model; its other stored
            // values are saved back unchanged.
            UpdateModelFromRequest(model, request);

            if (!await db.SaveInvoiceTemplateTagAsync(customerId, model)) { throw new SaveToDbException(localizer["ErrorUpdating", "invoice template tag", model.TagName].Value); }

            return model;
        }

        public async Task<InvoiceTemplateTag> DeleteUserInvoiceTemplateTagAsync(string customerId, string employeeCustomerId, string tagName)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageInvoiceTemplates);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            var model = await db.GetUserInvoiceTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false) 
                ?? throw new NotFoundException(localizer["NotFound", tagName]);

            // A tag still used by any invoice template cannot be deleted; this is checked only
            // after the tag is known to exist.
            if (await db.IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(customerId, tagName))
                throw new InvalidInputDataException(localizer["InvoiceTemplateTagWhichIsInUseCannotBeDeleted"]);

            if (!await db.DeleteUserInvoiceTemplateTagAsync(customerId, model).ConfigureAwait(false))
            { throw new SaveToDbException(localizer["ErrorDeleting", "invoice template tag", model.TagName].Value); }
            
            // The deleted model is returned, so the caller still has its content after removal.
            return model;
        }
        /// <summary>
        /// Returns the first failing rule as a localized message, or null when all pass; callers
        /// treat a null or blank result as valid. For example, a 101-character name fails at the
        /// first check, before any database lookup.
        /// </summary>
        private async Task<string?> ValidateAsync(string customerId, InvoiceTemplateTagRequest request, bool forUpdate, InvoiceTemplateTag? existingInvoiceTemplateTag = null)
        {
            if (string.IsNullOrWhiteSpace(request.TagName) || request.TagName.Length > 100)
                return localizer["Tag name must be specified and must be no more than 100 characters"];

            if (!forUpdate)
            {
                if (await db.IsInvoiceTemplateTagNameAnExistingUserTagNameAsync(customerId, request.TagName).ConfigureAwait(false))
                    return localizer["Invoice template tag '{0}' is already in use. Please use a different name", request.TagName];

                if (await db.IsInvoiceTemplateTagNameAnExistingSystemTagNameAsync(customerId, request.TagName).ConfigureAwait(false))
                    return localizer["Invoice template tag '{0}' is a system defined tag name. Please use a different name", request.TagName];
            }
            else
            {
                // On the update path existingInvoiceTemplateTag must be supplied, because its
                // TagName is read here.
                if (request.TagName != existingInvoiceTemplateTag.TagName) 
                    return localizer["Tag name can't be modified"];
            }

            // Description is optional; the 250-character limit applies only when it is non-blank,
            // whereas HTMLContent is required.
            if (!string.IsNullOrWhiteSpace(request.Description) && request.Description.Length > 250)
                return localizer["Tag description must be no more than 250 characters"];
            if (string.IsNullOrWhiteSpace(request.HTMLContent))
                return localizer["HTML must be specified"];

            return null;
        }

        private InvoiceTemplateTag CreateModelFromRequest(InvoiceTemplateTagRequest request, string customerId)
        {
            var model = new InvoiceTemplateTag();
            UpdateModelFromRequest(model, request);
            return model;
        }
        /// <summary>
        /// Shared by create and update, so both paths set exactly the same fields.
        /// </summary>
        static private void UpdateModelFromRequest(InvoiceTemplateTag model, InvoiceTemplateTagRequest request)
        {
            model.TagName = request.TagName;
            model.Description = request.Description;
            model.HTMLContent = request.HTMLContent;
        }

        /// <summary>
        /// The order matters: the folder is resolved first because the view name is looked up per
        /// folder. The eBay user and site are resolved per view type, and only then are the
        /// listings queried with the completed request.
        /// </summary>
        public async Task<ApiResponse> ShowListingsAsync(string customerId, bool isCSLoggedIn, ShowListingsRequest request)
        {
            if (!request.FolderId.HasValue)
            {
                //get the users last used folder/view if none specified
                (string lastFolderIdUsed, var lastFolderWasSystemFolder) = await GetLastUsedFolderAsync(customerId, request.IsTemplate).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(lastFolderIdUsed))
                {
                    // long.Parse throws a FormatException if the stored folder id is not numeric.
                    request.FolderId = long.Parse(lastFolderIdUsed);
                    request.IsSystemFolder = lastFolderWasSystemFolder;
                }
                else
                {
                    // With no remembered folder, a fixed system folder is used: 1 for templates, 7
                    // for listings. The default is not saved.
                    if (request.IsTemplate)
                        request.FolderId = 1L;
                    else
                        request.FolderId = 7L;
                    request.IsSystemFolder = true;
                }
            }
            else
            {
                //save the last used folder as the folder they used to see the listings
                if (!isCSLoggedIn) await SaveLastUsedFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate).ConfigureAwait(false);
            }
            if (string.IsNullOrWhiteSpace(request.ViewName))
            {
                // The folder is always set by this point, from the request, the saved value or the
                // default, so .Value cannot fail here.
                request.ViewName = await GetLastUsedViewNameOrDefaultForFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate).ConfigureAwait(false);
            }
            else
            {
                if (!isCSLoggedIn) await SaveLastUsedViewNameForFolderAsync(customerId, request.FolderId.Value, request.IsSystemFolder, request.IsTemplate, request.ViewName).ConfigureAwait(false);
            }
            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                request.eBayUserId = await GetLastUsedeBayUserIdForViewAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView).ConfigureAwait(false);
            }
            else
            {
                // "all" means no eBay user filter; it becomes null, and that null is what is saved
                // as the last used value.
                if (request.eBayUserId == "all")
                    request.eBayUserId = null;
                
                if (!isCSLoggedIn) await SaveLastUsedeBayUserIdForViewAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView, request.eBayUserId).ConfigureAwait(false);
            }
            if (string.IsNullOrWhiteSpace(request.Site))
            {
                request.Site = await GetLastUsedSiteForViewAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView).ConfigureAwait(false);
                //no need to save the default
            }
            else
            {
                // As with the eBay user, "all" clears the site filter and the cleared value is
                // remembered.
                if (request.Site == "all")
                    request.Site = null;

                if (!isCSLoggedIn) await SaveLastUsedSiteForViewAsync(customerId, request.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView, request.Site).ConfigureAwait(false);
            }

            // IsSystemView is derived from the resolved view name, so it reflects remembered and
            // default views too.
            request.IsSystemView = IsSystemView(request.ViewName);
            // A zero or negative page size falls back to 50; the same value is returned as
            // PageSize.
            request.MaxItemsToFetch = request.MaxItemsToFetch > 0 ? request.MaxItemsToFetch : 50;

            long countOfListings;
            string idsSql;
            List<Listing> models;
            // Desktop reads come from db and others from lm; both give the total count plus the
            // SQL text used to select the listing ids.
            if (IsDesktop)
            {
                (countOfListings, idsSql) = await db.GetCountOfListingsAsync(customerId, request).ConfigureAwait(false); ;

                //used by the web to show what we used to query the db for listings
                logger.LogInformation("idsSql: {idsSql}", idsSql);

                models = await db.GetAllAsync(customerId, request).ConfigureAwait(false);
            }
            else
            {
                (countOfListings, idsSql) = await lm.GetCountOfListingsAsync(customerId, request).ConfigureAwait(false); ;

                models = await lm.GetAllAsync(customerId, request).ConfigureAwait(false);
            }

            // Per-folder counts are filtered by the resolved site and eBay user but not by folder,
            // so every folder of the type gets a count.
            var (mapOfCountsBySystemFolderId, mapOfCountsByUserFolderId) =
                await db.GetFolderCountForSpecifiedFolderTypeAsync(customerId, request.IsTemplate ? FolderTypeEnum.ListingTemplates : FolderTypeEnum.Listings
                , request.Site, request.eBayUserId).ConfigureAwait(false);

            // Runs on the fetched models with the requested column properties before they are
            // copied into response objects.
            await ConvertIdsToDescriptions(customerId, models, request.ColumnProperties).ConfigureAwait(false);

            var listings = UtilsType.CreateTargetsFromSources<ListingResponse, Listing>(models);

            ApiResponse apiResponse = new DordaNix.Library.Api.Responses.ApiResponse
            {
                StatusCode = 200,
                Data = listings,
                ContinuationToken = string.IsNullOrWhiteSpace(request.ContinuationToken) ? null : request.ContinuationToken,
                FolderId = request.FolderId,
                IsSystemFolder = request.IsSystemFolder,
                SortColumn = request.SortColumn,
                SortAscending = request.SortAscending,
                ViewName = request.ViewName,
                ColumnProperties = request.ColumnProperties,
                TotalDocumentCount = countOfListings,
                PageSize = request.MaxItemsToFetch,
                eBayUserId = request.eBayUserId,
                Site = request.Site,
                SystemFolderCountsByFolderId = mapOfCountsBySystemFolderId,
                UserFolderCountsByFolderId = mapOfCountsByUserFolderId,
                Query = UtilsType.EncryptString(idsSql, customerId)
            };

            //save search model used, if there is one
            if (request.SearchParams != null)
            {
                // The search is saved whether or not isCSLoggedIn is true, unlike the folder,
                // view, eBay user and site choices.
                var searchParamsAsJson = JsonSerializer.Serialize<SearchModel>(request.SearchParams);
                string settingName;
                // Single searches and full searches are kept under separate setting names, each
                // split by template or listing, which gives four possible settings.
                if (request.SearchParams.IsSingleSearch)
                {
                    settingName = request.IsTemplate ? SettingNameEnum.ListingTemplateLastSingleSearchModel.ToString() : SettingNameEnum.ListingLastSingleSearchModel.ToString();
                }
                else
                {
                    settingName = request.IsTemplate ? SettingNameEnum.ListingTemplateLastSearchModel.ToString() : SettingNameEnum.ListingLastSearchModel.ToString();
                }
                var setting = await db.GetSettingByNameAsync(customerId, settingName);
                // A new Setting is created when none exists yet, so the save below either inserts
                // or overwrites.
                if (setting == null)
                {
                    setting = new Setting
                    {
                        SettingName = settingName
                    };
                }
                setting.SettingValue = searchParamsAsJson;
                await db.SaveSettingAsync(customerId, setting);
            }

            // The time the folder counts were last updated is read from the template or the
            // listing setting to match the request.
            var s = await db.GetSettingByNameAsync(customerId, (request.IsTemplate ? 
                SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn.ToString() : 
                SettingNameEnum.ListingFolderCountsLastUpdatedOn.ToString())).ConfigureAwait(false);
            if (s != null)
            {
                // DateTime.Parse uses the current culture and throws if the stored value is not a
                // valid date; with no setting, CountsLastUpdatedOn is left unset.
                apiResponse.CountsLastUpdatedOn = DateTime.Parse(s.SettingValue);
            }
            return apiResponse;
        }
    }
}
