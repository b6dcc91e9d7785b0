using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        #region Custom fields

        public async Task<List<CustomField>> GetAllCustomFieldsAsync(string customerId) => await db.GetAllCustomFieldsAsync(customerId).ConfigureAwait(false);

        public async Task<List<CustomField>> GetAllCustomFieldsByTypeAsync(string customerId, CustomFieldTypeEnum type) => await db.GetAllCustomFieldsByTypeAsync(customerId, type).ConfigureAwait(false);

        public async Task<CustomField> GetCustomFieldByTypeAndNameAsync(string customerId, CustomFieldTypeEnum type, string name) =>
            await db.GetCustomFieldByTypeAndNameAsync(customerId, type.ToString(), name).ConfigureAwait(false) ?? throw new NotFoundException(localizer["NotFound", "Custom field", name]);

        public async Task<CustomField> CreateCustomFieldAsync(string customerId, CustomFieldTypeEnum type, string name, CustomFieldRequest request)
        {
            if (string.IsNullOrWhiteSpace(name)) { throw new InvalidInputDataException(localizer["{0} must be specified", "Custom field name"]); }
            if (await db.GetCustomFieldByTypeAndNameAsync(customerId, type.ToString(), name).ConfigureAwait(false) != null)
            { throw new InvalidInputDataException(localizer["Custom field '{0}' is already in use. Please use a different name", name]); }

            var model = new CustomField { CFType = type.ToString(), CFName = name, DateCreated = DateTime.UtcNow, CFDisplayName = request.CFDisplayName, DefaultValue = request.DefaultValue };
            if (!await db.SaveCustomFieldAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorCreating", "custom field", name].Value); }
            return model;
        }

        public async Task<CustomField> UpdateCustomFieldAsync(string customerId, CustomFieldTypeEnum type, string name, CustomFieldRequest request)
        {
            var model = await GetCustomFieldByTypeAndNameAsync(customerId, type, name).ConfigureAwait(false);
            model.CFDisplayName = request.CFDisplayName;
            model.DefaultValue = request.DefaultValue;
            model.DateLastUpdated = DateTime.UtcNow;
            if (!await db.SaveCustomFieldAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "custom field", name].Value); }
            return model;
        }

        public async Task<CustomField> DeleteCustomFieldAsync(string customerId, CustomFieldTypeEnum type, string name)
        {
            var model = await GetCustomFieldByTypeAndNameAsync(customerId, type, name).ConfigureAwait(false);
            if (!await db.DeleteCustomFieldAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorDeleting", "custom field", name].Value); }
            return model;
        }

        #endregion

        #region Custom field groups

        public async Task<List<CustomFieldGroup>> GetAllCustomFieldGroupsAsync(string customerId) => await db.GetAllCustomFieldGroupsAsync(customerId).ConfigureAwait(false);

        public async Task<CustomFieldGroup> GetCustomFieldGroupByGroupNameAsync(string customerId, string groupName) =>
            await db.GetCustomFieldGroupByGroupNameAsync(customerId, groupName).ConfigureAwait(false) ?? throw new NotFoundException(localizer["NotFound", "Custom field group", groupName]);

        public async Task<CustomFieldGroup> CreateCustomFieldGroupAsync(string customerId, CustomFieldGroupRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.CFGroupName)) { throw new InvalidInputDataException(localizer["{0} must be specified", "Custom field group name"]); }
            if (await db.GetCustomFieldGroupByGroupNameAsync(customerId, request.CFGroupName).ConfigureAwait(false) != null)
            { throw new InvalidInputDataException(localizer["Custom field group '{0}' is already in use. Please use a different name", request.CFGroupName]); }

            var model = new CustomFieldGroup { CFGroupName = request.CFGroupName, DateCreated = DateTime.UtcNow, CustomFields = request.CustomFields ?? new List<CustomFieldData>() };
            if (!await db.SaveCustomFieldGroupAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorCreating", "custom field group", model.CFGroupName].Value); }
            return model;
        }

        public async Task<CustomFieldGroup> UpdateCustomFieldGroupAsync(string customerId, CustomFieldGroupRequest request)
        {
            var model = await GetCustomFieldGroupByGroupNameAsync(customerId, request.CFGroupName).ConfigureAwait(false);
            model.CustomFields = request.CustomFields ?? new List<CustomFieldData>();
            model.DateLastUpdated = DateTime.UtcNow;
            if (!await db.SaveCustomFieldGroupAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "custom field group", model.CFGroupName].Value); }
            return model;
        }

        public async Task<CustomFieldGroup> DeleteCustomFieldGroupAsync(string customerId, string groupName)
        {
            var model = await GetCustomFieldGroupByGroupNameAsync(customerId, groupName).ConfigureAwait(false);
            if (!await db.DeleteCustomFieldGroupAsync(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorDeleting", "custom field group", groupName].Value); }
            return model;
        }

        #endregion

        #region Description templates

        public async Task<List<DescriptionTemplate>> GetDescriptionTemplatesAsync(string customerId) => await db.GetAllDescriptionTemplates(customerId).ConfigureAwait(false);

        public async Task<DescriptionTemplate> GetDescriptionTemplateByIdAsync(string customerId, long id) =>
            await db.GetDescriptionTemplateByIdAsync(customerId, id).ConfigureAwait(false) ?? throw new NotFoundException(localizer["NotFound", id]);

        public async Task<DescriptionTemplate> CreateDescriptionTemplateAsync(string customerId, string employeeCustomerId, DescriptionTemplateRequest request)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            errorMessage = await ValidateAsync(customerId, request, null).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            var model = new DescriptionTemplate { Title = request.Title, HTMLContent = request.HTMLContent };
            if (!await db.SaveDescriptionTemplate(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "description template", model.TemplateId].Value); }
            return model;
        }

        public async Task<DescriptionTemplate> UpdateDescriptionTemplateAsync(string customerId, string employeeCustomerId, long id, DescriptionTemplateRequest request)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            var model = await GetDescriptionTemplateByIdAsync(customerId, id).ConfigureAwait(false);
            errorMessage = await ValidateAsync(customerId, request, model).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            model.Title = request.Title;
            model.HTMLContent = request.HTMLContent;
            if (!await db.SaveDescriptionTemplate(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "description template", model.TemplateId].Value); }
            return model;
        }

        public async Task<DescriptionTemplate> DeleteDescriptionTemplateAsync(string customerId, string employeeCustomerId, long id)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            var model = await GetDescriptionTemplateByIdAsync(customerId, id).ConfigureAwait(false);
            if (await db.IsDescriptionTemplateInUse(customerId, id).ConfigureAwait(false))
            { throw new InvalidInputDataException(localizer["Description template which is in use by active listings cannot be deleted"]); }

            if (!await db.DeleteDescriptionTemplate(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorDeleting", "description template", model.TemplateId].Value); }
            return model;
        }

        /// <summary>
        /// existingDescriptionTemplate is null on create; on update the template may keep its own title.
        /// </summary>
        private async Task<string?> ValidateAsync(string customerId, DescriptionTemplateRequest request, DescriptionTemplate? existingDescriptionTemplate)
        {
            if (string.IsNullOrWhiteSpace(request.Title) || request.Title.Length > 100)
                return localizer["Title must be specified and must be no more than 100 characters"];

            var templatesWithSameTitle = await db.GetDescriptionTemplateByTitle(customerId, request.Title).ConfigureAwait(false);
            if (templatesWithSameTitle.Any(t => t.TemplateId != existingDescriptionTemplate?.TemplateId))
                return localizer["Description template title '{0}' is already in use. Please use a different name", request.Title];

            if (string.IsNullOrWhiteSpace(request.HTMLContent))
                return localizer["HTML must be specified"];

            return null;
        }

        #endregion

        #region Description template tags

        public async Task<List<DescriptionTemplateTag>> GetDescriptionTemplateTagsAsync(string customerId)
        {
            var models = await db.GetAllSystemDescriptionTemplateTagsAsync().ConfigureAwait(false);
            models.AddRange(await db.GetAllUserDescriptionTemplateTagsAsync(customerId).ConfigureAwait(false));
            models.Sort((x, y) => x.TagName.CompareTo(y.TagName));
            return models;
        }

        public async Task<List<DescriptionTemplateTag>> GetUserDescriptionTemplateTagsAsync(string customerId)
        {
            var models = await db.GetAllUserDescriptionTemplateTagsAsync(customerId).ConfigureAwait(false);
            models.Sort((x, y) => x.TagName.CompareTo(y.TagName));
            return models;
        }

        public async Task<DescriptionTemplateTag> GetDescriptionTemplateTagByTagNameAsync(string customerId, string tagName) =>
            await db.GetUserDescriptionTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false) ?? throw new NotFoundException(localizer["NotFound", "Description template tagname", tagName]);

        public async Task<DescriptionTemplateTag> CreateDescriptionTemplateTagAsync(string customerId, string employeeCustomerId, DescriptionTemplateTagRequest request)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            errorMessage = await ValidateAsync(customerId, request, null).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            var model = new DescriptionTemplateTag(request.TagName, request.Description, request.HTMLContent, false);
            if (!await db.SaveDescriptionTemplateTag(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "description template tag", model.TagName].Value); }
            return model;
        }

        public async Task<DescriptionTemplateTag> UpdateDescriptionTemplateTagAsync(string customerId, string employeeCustomerId, string tagName, DescriptionTemplateTagRequest request)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            request.TagName = tagName;
            var model = await GetDescriptionTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false);
            errorMessage = await ValidateAsync(customerId, request, model).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }

            model.Description = request.Description;
            model.HTMLContent = request.HTMLContent;
            if (!await db.SaveDescriptionTemplateTag(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorUpdating", "description template tag", model.TagName].Value); }
            return model;
        }

        public async Task<DescriptionTemplateTag> DeleteDescriptionTemplateTagAsync(string customerId, string employeeCustomerId, string tagName)
        {
            var errorMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ManageDescriptionTemplates).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            var model = await GetDescriptionTemplateTagByTagNameAsync(customerId, tagName).ConfigureAwait(false);
            if (await db.IsDescriptionTemplateTagInUseByAnyDescriptionTemplate(customerId, tagName).ConfigureAwait(false))
            { throw new InvalidInputDataException(localizer["Description template tag which is in use cannot be deleted"]); }

            if (!await db.DeleteDescriptionTemplateTag(customerId, model).ConfigureAwait(false)) { throw new SaveToDbException(localizer["ErrorDeleting", "description template tag", model.TagName].Value); }
            return model;
        }

        /// <summary>
        /// existingTag is null on create, when the name must not match a user or system tag; a tag
        /// keeps its name on update.
        /// </summary>
        private async Task<string?> ValidateAsync(string customerId, DescriptionTemplateTagRequest request, DescriptionTemplateTag? existingTag)
        {
            if (string.IsNullOrWhiteSpace(request.TagName) || request.TagName.Length > 100)
                return localizer["Tag name must be specified and must be no more than 100 characters"];

            if (existingTag == null)
            {
                if (await db.IsDescriptionTemplateTagNameAnExistingUserTagNameAsync(customerId, request.TagName).ConfigureAwait(false))
                    return localizer["Description template tag '{0}' is already in use. Please use a different name", request.TagName];

                if (await db.IsDescriptionTemplateTagNameAnExistingSystemTagNameAsync(customerId, request.TagName).ConfigureAwait(false))
                    return localizer["Description template tag '{0}' is a system defined tag name. Please use a different name", request.TagName];
            }

            if (!string.IsNullOrWhiteSpace(request.Description) && request.Description.Length > 250)
                return localizer["Tag description must be no more than 250 characters"];

            if (string.IsNullOrWhiteSpace(request.HTMLContent))
                return localizer["HTML must be specified"];

            return null;
        }

        #endregion

        #region eBay account linking, themes and designs

        /// <summary>
        /// The state sent to eBay carries the customer and employee ids, encrypted, so that
        /// OAuthAcceptedCallbackUrl knows which account to link the returned code to.
        /// </summary>
        public async Task<string> GetEbayOAuthLoginUrl(string customerId, string empCustomerId, bool redirectBackToWLOnline, bool forDesktop)
        {
            var errorMessage = await CheckPermissionAsync(empCustomerId, Permission.ManageeBayAccounts).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InsufficientPermissionException(errorMessage); }

            var isSandbox = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId) == RunTimeEnvironmentEnum.Sandbox;
            var state = $"{customerId}|{empCustomerId}|{redirectBackToWLOnline}|{forDesktop}".EncryptString(string.Empty);
            return string.Format(isSandbox ? SharedNonUIConstants.SBOX_AUTHORIZE_URL : SharedNonUIConstants.PROD_AUTHORIZE_URL,
                isSandbox ? apiCredentials.eBaySboxAppId : apiCredentials.eBayProdAppId,
                isSandbox ? apiCredentials.eBaySboxRuName : apiCredentials.eBayProdRuName,
                Uri.EscapeDataString(SharedNonUIConstants.ApiScopes)) + "&state=" + Uri.EscapeDataString(state);
        }

        /// <summary>
        /// Links the eBay account from the code eBay returned. Returns the eBay user id; a failed
        /// exchange throws.
        /// </summary>
        public async Task<string> OAuthAcceptedCallbackUrl(string state, string code, ActivityLog activityLog)
        {
            if (string.IsNullOrWhiteSpace(state) || string.IsNullOrWhiteSpace(code))
            { throw new InvalidInputDataException(localizer["{0} must be specified", "state and code"]); }

            var parts = state.DecryptString(string.Empty).Split('|');
            (string errorMessage, string eBayUserId) = await GeteBayAccessTokenAsync(parts[0], parts[1], code, activityLog).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage)) { throw new InvalidInputDataException(errorMessage); }
            return eBayUserId;
        }

        public async Task<List<DesignResponse>> GetAlleBayDesignsForThemeAsync(string customerId, string siteId, string groupId)
        {
            var designs = await db.GetAlleBayDesignsForThemeAsync(siteId, groupId).ConfigureAwait(false);
            return UtilsType.CreateTargetsFromSources<DesignResponse, eBayDescTemplate>(designs);
        }

        public async Task<QueueMessage> RefresheBayThemesAndDesigns(string eBaySiteId, string activityLogId)
        {
            var (userId, eBayAccountUserId) = await DetermineUserIdToUseForeBaySpecificApiCall().ConfigureAwait(false);
            var qm = new QueueMessage(userId, $"{UtilsType.DetermineRunTimeEnvironmentForCustomer(userId)}", MessageTypeEnum.RefreshThemesAndDesignsForSite)
            { ActivityLogId = activityLogId, Site = eBaySiteId, eBayUserId = eBayAccountUserId, CheckForValidSubscription = false };
            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
            return qm;
        }

        #endregion
    }
}
