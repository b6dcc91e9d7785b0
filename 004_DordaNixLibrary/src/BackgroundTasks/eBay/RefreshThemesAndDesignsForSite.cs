using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.BackgroundTasks.eBay;

#region

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using eBayApi;
using Types;

#endregion

/// <summary>
/// Queue job that syncs a site's eBay theme groups and description templates into the local store,
/// then records the message outcome.
/// </summary>
public class RefreshThemesAndDesignsForSite : BaseFunction
{
    public RefreshThemesAndDesignsForSite(
        IDbManager db,
        IStringLocalizer<LocalizedMessages> localizer,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ListingManager listingManager,
        Core.Api api
    ) : base(db, localizer, configuration, loggerFactory, listingManager, api) => _log = this.GetLogger<RefreshThemesAndDesignsForSite>();

    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

        var queueMsg = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

        await RunAsync(queueMsg).ConfigureAwait(false);
    }

    /// <summary>
    /// Every path ends by marking the message completed in the finally block, carrying whichever
    /// userError or codingError was set.
    /// </summary>
    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);

            // Init may leave queueMessage null; the job then skips all work but still reaches the
            // completion call.
            if (queueMessage != null)
            {
                // Throws when Site or eBayUserId is blank, so the catch runs and the recorded
                // userError stays alongside it.
                ValidateRequest();

                // Site must match a SiteCodeType name; otherwise a user error is recorded and no
                // eBay call is made.
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCode))
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not a valid site"]);
                }
                else
                {
                    RunTimeEnvironmentEnum runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(queueMessage.CustomerId);

                    var systemSellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId)
                        .ConfigureAwait(false);

                    if (systemSellerAccount == null)
                    {
                        userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                    }
                    else
                    {
                        // Sets authToken and apiCredentials from the seller account; both are used
                        // by the API manager and call below.
                        await CreateAuthTokenFromAccount(systemSellerAccount).ConfigureAwait(false);

                        var eBayApiManager = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);

                        // Call eBay to get the description templates ...
                        TradingApiResponse response = await eBayApiManager.GetDescriptionTemplatesAsync(queueMessage.CustomerId,
                            queueMessage.eBayUserId, authToken, siteCode, null).ConfigureAwait(false);

                        // Only a response that ProcessApiResponse accepts is applied, so a failed
                        // call never deletes local data.
                        if (await ProcessApiResponse(response, []).ConfigureAwait(false))
                        {
                            var desc = (GetDescriptionTemplatesResponseType)response.Response;

                            // Get a list of the themes we have for the site we are processing
                            List<eBayDescTemplateGroup> localThemes = await db.GetAlleBayThemesAsync(queueMessage.Site).ConfigureAwait(false);
                            var localThemesDictionary = new Dictionary<string, eBayDescTemplateGroup>();

                            foreach (var theme in localThemes)
                            {
                                // Add throws on a duplicate GroupId, so two local themes sharing
                                // an id abort the whole sync.
                                localThemesDictionary.Add(theme.GroupId, theme);
                            }

                            List<Task> tasks = [];

                            if (desc.ThemeGroup != null)
                            {
                                // Matching is by GroupID as a string, the same form it is stored
                                // in; Remove both tests and marks a theme as kept.
                                foreach (ThemeGroupType themeGroup in desc.ThemeGroup)
                                {
                                    // See if we already have the record, if so, this tells
                                    // us the record is a keeper!, so remove the record from the dictionary
                                    if (!localThemesDictionary.Remove(themeGroup.GroupID.ToString()))
                                    {
                                        // Record not found, so we have a new theme
                                        var newTheme = new eBayDescTemplateGroup
                                        {
                                            SiteId = queueMessage.Site,
                                            GroupId = themeGroup.GroupID.ToString(),
                                            GroupName = themeGroup.GroupName
                                        };

                                        // Saves and deletes are only started here and awaited
                                        // together further down, so they run concurrently.
                                        tasks.Add(db.SaveeBayThemeAsync(newTheme));
                                    }
                                }
                            }

                            // Any theme left in the local dictionary must be deleted,
                            // because on eBay, the theme is no longer valid for the site we are processing.
                            foreach (string localTheme in localThemesDictionary.Keys)
                            {
                                tasks.Add(db.DeleteeBayThemeAsync(localThemesDictionary[localTheme]));
                            }

                            // Get a list of all the design templates we have for the site we are processing
                            List<eBayDescTemplate> localTemplates = await db.GetAlleBayDescTemplatesForSiteAsync(queueMessage.Site)
                                .ConfigureAwait(false);

                            var localTemplatesDictionary = new Dictionary<int, eBayDescTemplate>();

                            foreach (eBayDescTemplate template in localTemplates)
                            {
                                localTemplatesDictionary.Add(template.TemplateId, template);
                            }

                            // Unlike themes, every remote template is saved each run, new or
                            // existing, so local copies take on the remote fields.
                            foreach (DescriptionTemplateType descTemplate in desc.DescriptionTemplate)
                            {
                                var newTemplate = new eBayDescTemplate
                                {
                                    SiteId = queueMessage.Site,
                                    GroupId = descTemplate.GroupID.ToString(),
                                    ImageURL = descTemplate.ImageURL,
                                    Name = descTemplate.Name,
                                    TemplateXML = descTemplate.TemplateXML,
                                    id = descTemplate.ID.ToString(),
                                    TemplateId = descTemplate.ID
                                };

                                tasks.Add(db.SaveeBayDescTemplateAsync(newTemplate));

                                // Remove the newTemplate from the local dictionary, because we want to
                                // delete the any local templates that are not in the new list. To do this
                                // remove all permanent templates from the dictionary, and any left-over
                                // templates are then not needed, and can be deleted.
                                localTemplatesDictionary.Remove(newTemplate.TemplateId);
                            }

                            // Any templates left are now deleted
                            foreach (int templateId in localTemplatesDictionary.Keys)
                            {
                                // Only templates whose id no longer appears remotely reach here;
                                // for example local ids 1,2,3 against remote 2,3 deletes only 1.
                                tasks.Add(db.DeleteeBayDescTemplateAsync(localTemplatesDictionary[templateId]));
                            }

                            // One failed save or delete sends the exception to the catch, and
                            // errors from the previous run are then left in place.
                            await Task.WhenAll(tasks).ConfigureAwait(false);

                            // Clear errors from last time, because we have been successful
                            queueMessage.Errors.Clear();

                            // set all objects to null ...
                            response = null;
                            desc = null;
                            tasks = null;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
            _log?.LogError("Exception: {ex}", e);
            _log?.LogError("Stack trace: {stackTrace}", e.StackTrace);
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both fields are checked before throwing, but a second failure overwrites userError, so only
    /// the eBayUserId message is kept.
    /// </summary>
    private void ValidateRequest()
    {
        if (string.IsNullOrWhiteSpace(queueMessage.Site))
        {
            userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not specified"]);
        }

        if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
        {
            userError = UtilsType.CreateUserError(queueMessage, localizer["eBayUserId is not specified"]);
        }

        if (userError != null)
        {
            throw new(localizer["Validation failed"]);
        }
    }
}
