/*
 * Service methods for activity logs, automatic list and relist rules, client settings and
 * Cloudinary account data. Write operations run in a fixed order: argument checks, then the
 * employee permission check, then the subscription feature check (create only), then a
 * FluentValidation validator, and only then the db write. Localized messages come back as
 * exceptions. IsDesktop switches between desktop and server data paths and decides how the shared
 * messageService field is built. For auto list rules, each stored rule's SequenceNumber ties it to
 * one scheduled queue message, and create, update and delete keep that message in step with the
 * rule.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Types;
using Feature = DordaNix.Library.Types.Feature;
using MessageService = DordaNix.Library.MessageService;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices
{
    #region Private Constants

    /// <summary>
    /// Item identifiers for the subscription tiers and the no-logo item. The enterprise sizes are
    /// declared twice, once without and once with an underscore before the size, so both spellings
    /// exist as separate constants.
    /// </summary>
    private const string ITEM_ID_OF_WL_SUBSCRIPTION = "WLMS";
    private const string ITEM_ID_OF_SUBSCRIPTION_BEGINNER = "BEGINNER";
    private const string ITEM_ID_OF_SUBSCRIPTION_BRONZE = "BRONZE";
    private const string ITEM_ID_OF_SUBSCRIPTION_SILVER = "SILVER";
    private const string ITEM_ID_OF_SUBSCRIPTION_GOLD = "GOLD";
    private const string ITEM_ID_OF_SUBSCRIPTION_PLATINUM = "PLATINUM";
    private const string ITEM_ID_OF_SUBSCRIPTION_DIAMOND = "DIAMOND";
    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE = "ENTERPRISE";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE125 = "ENTERPRISE125";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE150 = "ENTERPRISE150";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE200 = "ENTERPRISE200";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE250 = "ENTERPRISE250";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE300 = "ENTERPRISE300";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE500 = "ENTERPRISE500";

    private const string ITEM_ID_OF_NOLOGO = "NOLOGO";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_125 = "ENTERPRISE_125";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_150 = "ENTERPRISE_150";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_200 = "ENTERPRISE_200";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_250 = "ENTERPRISE_250";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_300 = "ENTERPRISE_300";

    private const string ITEM_ID_OF_SUBSCRIPTION_ENTERPRISE_500 = "ENTERPRISE_500";

    private const string WLSYBEDEX = "19365588";

    private const string DRADAFEN = "12649877";
    private const string DRAVEMEX = "34721323";
    private const string VELRANEX = "1330272";
    private const string MELNOREX = "19022477";
    private const string EVREVO_UK = "86254343";
    private const string RALBEREX = "42822143";

    private const string BRANOREX = "22601729";

    private const short LatestBillingMethod = 4;

    // shopify access scopes
    private const string WRITE_PRODUCTS = "write_products";
    private const string WRITE_INVENTORY = "write_inventory";
    private const string WRITE_ORDERS = "write_orders";
    private const string WRITE_FULFILLMENTS = "write_fulfillments";
    private const string WRITE_SHIPPING = "write_shipping";
    private const string WRITE_CHECKOUTS = "write_checkouts";
    private const string WRITE_PRICE_RULES = "write_price_rules";
    private const string WRITE_REPORTS = "write_reports";
    private const string READ_CONTENT = "read_content";
    private const string READ_THEMES = "read_themes";
    private const string READ_CUSTOMERS = "read_customers";
    private const string READ_ANALYTICS = "read_analytics";

    #endregion

    #region Private Fields

    private bool StripeApiSandboxMode;

    #endregion

    public const string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
    public const string TWITTER_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";

    #region ActivityLog

    /// <summary>
    /// Returns the logs, a total count and the watermark for fetching the next page. The desktop
    /// path returns early, so everything after it runs only for the server build.
    /// </summary>
    public async Task<(List<ActivityLog>, int TotalItems, string ContinuationOrLastWatermark)> GetAllActivityLogsAsync(string customerId, GetActivityLogsRequest request)
    {
        if (IsDesktop)
        {
            // The desktop's list takes the request's activity type, dates and sort, and works out
            // each log's completion and errors (GetAllActivityLogsForCustomer).
            return await GetPaginatedList(customerId, request).ConfigureAwait(false);
        }

        // This builder is never assigned here, so the query argument below is null whether or not
        // IgnoreQueryString is set.
        CustomerDataQueryBuilder cdQueryBuilder = null;

        List<ActivityLog> logs;
        // On this path the paginated overload runs and reads a single page of at most
        // MaxItemsToFetch items, starting at the caller's continuation or watermark.
        logs = !IsDesktop
            ? await db.GetAllActivityLogs(customerId, new PaginationOption()
            {
                ContinuationOrLastWatermark = request.ContinuationOrLastWatermark,
                MaxItemsToFetch = request.MaxItemsToFetch
            }, request.IgnoreQueryString ? null : cdQueryBuilder).ConfigureAwait(false)
            : await db.GetAllActivityLogs(customerId, request.IgnoreQueryString ? null : cdQueryBuilder).ConfigureAwait(false);

        int totalItems;
        // The total comes from db.TotalItems, which the paged call above fills for the whole
        // result set, not for this page alone.
        totalItems = IsDesktop ? logs.Count : Convert.ToInt32(db.TotalItems);
        // The watermark is read back from db after the call, so it belongs to the query just run
        // and the caller passes it in again to get the next page.
        return (logs, totalItems, db.ContinuationOrLastWatermark);
    }

    /// <summary>
    /// Deletes either an explicit list of activity ids or every id matched by an encrypted query,
    /// and returns a localized message with the number deleted.
    /// </summary>
    public async Task<string> DeleteActivityLogsAsync(string customerId, DeleteActivityLogsRequest req)
    {

        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        // Bulk mode needs a query and ignores ActivityIds. List mode needs at least one id. Either
        // missing input is rejected before any db call.
        if (req.ProcessAllEligible)
        {
            if (string.IsNullOrWhiteSpace(req.Query))
            {
                throw new ArgumentException(localizer["{0} must be specified", "Query"]);
            }
        }
        else if (req.ActivityIds == null || req.ActivityIds.Length == 0)
        {
            throw new ArgumentException(localizer["{0} must be specified", "ActivityIds"]);
        }

        List<string> activityIds;
        if (req.ProcessAllEligible)
        {
            if (!IsDesktop)
            {
                // The query arrives encrypted with the customer id as key. On the server it runs
                // against the CustomerData collection with MaxItemsToFetch set to int.MaxValue, so
                // every matching id is collected in one call.
                activityIds = await db.ExecuteSQLAsync<string>(
                    UtilsType.DecryptString(req.Query, customerId),
                    CollectionIds.CustomerData,
                    new PaginationOption() {MaxItemsToFetch = int.MaxValue}, null, false).ConfigureAwait(false);
            }
            else
            {
                var originalQuery = UtilsType.DecryptString(req.Query, customerId);

                // The desktop build gives the decrypted query to a dedicated db method instead of
                // running it as raw SQL.
                activityIds = await db.GetAllActivityLogIdsForCustomer(customerId, originalQuery);
            }
        }
        else
        {
            // Copies the array so the delete works on its own list.
            activityIds = new List<string>(req.ActivityIds);
        }

        // A query that matches nothing, or returns null, skips the delete call, and the returned
        // message then reports 0.
        if (activityIds != null && activityIds.Count > 0)
        {
            await db.DeleteActivityLogs(customerId, activityIds).ConfigureAwait(false);
        }

        return localizer["{0} messages deleted", (activityIds == null ? 0 : activityIds.Count)];
    }

    #endregion

    

    #region AutoListRules

    /// <summary>
    /// Lists every auto list rule of the customer once the id is checked.
    /// </summary>
    public async Task<List<AutoListRule>> GetAutoListRulesAsync(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        return await db.GetAllAutoListRules(customerId).ConfigureAwait(false);
    }

    /// <summary>
    /// Ids must be positive, so 0 or a negative value throws before the db is queried.
    /// </summary>
    public async Task<AutoListRule> GetAutoListRuleByIdAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        return await db.GetAutoListRuleById(customerId, id).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates an auto list rule and, unless it is disabled, schedules its first run. The first
    /// save comes before scheduling because the queue message reads model.RuleId after that save. A
    /// second save then stores the sequence number.
    /// </summary>
    public async Task<AutoListRule> CreateAutoListRuleAsync(string customerId, string employeeCustomerId, AutoListRuleRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        // CheckPermissionAsync returns an empty string when the employee may act. Any other text
        // is the denial reason and becomes the exception message.
        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoListRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        // Rules need the Automation feature of the customer's subscription, checked before the
        // request is even mapped.
        var isFeatureAvailable = await db.IsFeatureAvailableToCustomer(customerId, Feature.Automation).ConfigureAwait(false);
        if (!isFeatureAvailable)
        {
            throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
        }

        var model = CreateModelFromRequest(request, customerId);

        // The validator gets the db and customer id, so its checks can look at stored data as well
        // as the model.
        var validator = new Api.Validators.AddAutoListRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        var success = await db.SaveAutoListRule(customerId, model);
        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorCreating", "auto list rule"].Value);
        }

        // The runtime environment string goes into the queue message so the consumer can route it.
        var env = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

        if (!model.IsDisabled)
        {
            // The first run is scheduled at StartTime, not at the computed NextExecutionTime. With
            // a past start the message is due at once.
            var msg = new QueueMessage(customerId, $"{env}", MessageTypeEnum.ProcessAutoListRule)
                {RuleId = model.RuleId, StartDate = model.StartTime, IsScheduled = true, IsUserInitiated = false};

            if (IsDesktop)
            {
                // The message service is created lazily and kept in the field for later calls. The
                // desktop build binds it to the customer id, and the server build creates it with
                // null.
                if (messageService == null)
                {
                    messageService = new MessageService(customerId);
                }
            }
            else
            {
                if (messageService == null)
                {
                    messageService = new MessageService(null);
                }
            }

            var sequenceNumber = await messageService
                .ScheduleMessageAsync(msg, model.StartTime).ConfigureAwait(false);
            // Keeping the returned sequence number on the rule is what later lets update and
            // delete cancel exactly this scheduled message.
            model.SequenceNumber = sequenceNumber;
            await db.SaveAutoListRule(customerId, model).ConfigureAwait(false);
            await db.SaveMessage(msg).ConfigureAwait(false);
        }

        return model;
    }

    /// <summary>
    /// Reschedules a rule after it changes. Any pending message is cancelled first, a new one is
    /// scheduled at the recomputed NextExecutionTime if the rule will still run, and the rule is
    /// then saved.
    /// </summary>
    public async Task<AutoListRule> UpdateAutoListRuleAsync(string customerId, string employeeCustomerId, long id, AutoListRuleRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoListRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        var model = await db.GetAutoListRuleById(customerId, id).ConfigureAwait(false);
        if (model == null)
        {
            throw new NotFoundException(localizer["NotFound", "Auto list rule", id].Value);
        }

        // Overwrites all request fields on the stored model and recomputes NextExecutionTime from
        // the request's StartTime.
        UpdateModelFromRequest(model, request);

        var validator = new Api.Validators.UpdateAutoListRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        // The old message is cancelled and SequenceNumber cleared before deciding whether to
        // reschedule, so a rule that ends disabled or expired is left with no pending message and
        // SequenceNumber 0.
        if (model.SequenceNumber > 0)
        {
            if (IsDesktop)
            {
                if (messageService == null)
                {
                    messageService = new MessageService(customerId);
                }
            }
            else
            {
                if (messageService == null)
                {
                    messageService = new MessageService(null);
                }
            }

            await messageService
                .CancelMessageAsync(model.SequenceNumber).ConfigureAwait(false);
            model.SequenceNumber = 0;
        }

        // If the next run would come after the requested EndTime, no message is scheduled. For
        // example, a next run two days ahead with an end one day ahead leaves the rule
        // unscheduled.
        var willNotExecute = false;
        if (request.EndTime.HasValue)
        {
            if (model.NextExecutionTime > request.EndTime.Value)
            {
                willNotExecute = true;
            }
        }

        var env = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
        if (!model.IsDisabled && !willNotExecute)
        {
            // The rescheduled message starts at NextExecutionTime, which is always later than now
            // whenever the interval is positive.
            var msg = new QueueMessage(customerId, $"{env}", MessageTypeEnum.ProcessAutoListRule)
                {RuleId = model.RuleId, StartDate = model.NextExecutionTime, IsScheduled = true, IsUserInitiated = false};

            if (IsDesktop)
            {
                if (messageService == null)
                {
                    messageService = new MessageService(customerId);
                }
            }
            else
            {
                if (messageService == null)
                {
                    messageService = new MessageService(null);
                }
            }

            var sequenceNumber = await messageService
                .ScheduleMessageAsync(msg, model.NextExecutionTime).ConfigureAwait(false);
            model.SequenceNumber = sequenceNumber;
            // The message record is saved before the rule, so a failed rule save can still leave
            // this record in the db.
            await db.SaveMessage(msg).ConfigureAwait(false);
        }

        var success = await db.SaveAutoListRule(customerId, model).ConfigureAwait(false);
        // If the rule cannot be saved, the message just scheduled is cancelled and SequenceNumber
        // reset, so the queue does not run a rule whose stored state is older. The old message was
        // cancelled earlier, so the rule ends with nothing scheduled.
        if (!success)
        {
            if (model.SequenceNumber > 0)
            {
                if (IsDesktop)
                {
                    if (messageService == null)
                    {
                        messageService = new MessageService(customerId);
                    }
                }
                else
                {
                    if (messageService == null)
                    {
                        messageService = new MessageService(null);
                    }
                }

                await messageService
                    .CancelMessageAsync(model.SequenceNumber).ConfigureAwait(false);
                model.SequenceNumber = 0;
                // This second save is attempted even though the first failed, and its result is
                // not checked before the exception is thrown.
                await db.SaveAutoListRule(customerId, model).ConfigureAwait(false);
            }

            throw new SaveToDbException(localizer["ErrorUpdating", "auto list rule", model.RuleId].Value);
        }

        return model;
    }

    /// <summary>
    /// Deletes a rule after cancelling its scheduled message, and returns the deleted model.
    /// </summary>
    public async Task<AutoListRule> DeleteAutoListRuleAsync(string customerId, string employeeCustomerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoListRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        var model = await db.GetAutoListRuleById(customerId, id).ConfigureAwait(false);
        if (model == null)
        {
            throw new NotFoundException(localizer["NotFound", "Auto list rule", id].Value);
        }

        // The delete validator can refuse the delete, and nothing is cancelled or removed in that
        // case.
        var validator = new Api.Validators.DeleteAutoListRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        if (model.SequenceNumber > 0)
        {
            if (IsDesktop)
            {
                if (messageService == null)
                {
                    messageService = new MessageService(customerId);
                }
            }
            else
            {
                if (messageService == null)
                {
                    messageService = new MessageService(null);
                }
            }

            // Cancelling comes before the db delete, so a failed delete leaves a stored rule whose
            // message is already cancelled.
            await messageService
                .CancelMessageAsync(model.SequenceNumber).ConfigureAwait(false);
        }

        var success = await db.DeleteAutoListRule(customerId, model).ConfigureAwait(false);
        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorDeleting", "auto list rule", model.RuleId].Value);
        }

        return model;
    }

    /// <summary>
    /// New models start with RuleId 0 and a UTC creation time. The rest comes from the request
    /// mapping shared with update.
    /// </summary>
    private AutoListRule CreateModelFromRequest(AutoListRuleRequest request, string customerId)
    {
        var autoListRule = new AutoListRule
        {
            RuleId = 0,
            DateCreated = DateTime.UtcNow
        };

        UpdateModelFromRequest(autoListRule, request);

        return autoListRule;
    }

    private void UpdateModelFromRequest(AutoListRule autoListRule, AutoListRuleRequest request)
    {
        autoListRule.RuleName = request.RuleName;
        autoListRule.StartTime = request.StartTime;
        // A null request EndTime clears any stored end time, so an update without EndTime removes
        // the limit.
        autoListRule.EndTime = request.EndTime == null ? null : request.EndTime.Value;
        autoListRule.ExecutionIntervalInDays = request.ExecutionIntervalInDays;
        autoListRule.IsDisabled = request.IsDisabled;
        autoListRule.DateLastUpdated = DateTime.UtcNow;
        autoListRule.NextExecutionTime = ComputeNextExecutionTime(request.StartTime, request.ExecutionIntervalInDays);
    }

    /// <summary>
    /// Moves startTime forward in whole intervals until it is strictly after the current UTC time.
    /// A start 10 days ago with a 3 day interval steps to 7, 4 and 1 days ago and stops at 2 days
    /// ahead.
    /// </summary>
    private static DateTime ComputeNextExecutionTime(DateTime startTime, long executionIntervalInDays)
    {
        var nextStart = startTime;
        // A zero or negative interval would never advance the loop, so the start is returned
        // unchanged. A start already in the future is also returned unchanged because the loop
        // does not run.
        if (executionIntervalInDays <= 0)
        {
            return nextStart;
        }

        while (nextStart <= DateTime.UtcNow)
        {
            nextStart = nextStart.AddDays(executionIntervalInDays);
        }

        return nextStart;
    }

    #endregion

    #region AutoRelistRules

    /// <summary>
    /// Gets all the auto relist rules of a customer
    /// </summary>
    public async Task<List<AutoRelistRule>> GetAutoRelistRulesAsync(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        return await db.GetAllAutoRelistRules(customerId).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets a specific auto relist rule by its Id
    /// </summary>
    public async Task<AutoRelistRule> GetAutoRelistRuleByIdAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        return await db.GetAutoRelistRuleById(customerId, id).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a new auto relist rule
    /// </summary>
    public async Task<AutoRelistRule> CreateAutoRelistRuleAsync(string customerId, string employeeCustomerId, AutoRelistRuleRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoRelistRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        var isFeatureAvailable = await db.IsFeatureAvailableToCustomer(customerId, Feature.Automation).ConfigureAwait(false);
        if (!isFeatureAvailable)
        {
            throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
        }

        var model = CreateAutoRelistRuleModelFromRequest(request, customerId);
        // Immediate rules have no delay, so hours and minutes are zeroed before validation. The
        // mapping method does the same, so the result does not depend on the request's values.
        if (model.Immediately)
        {
            model.Hours = 0;
            model.Minutes = 0;
        }

        // With the original price kept, the price percentage is forced to zero so a stored
        // percentage cannot apply.
        if (model.OriginalPrice)
        {
            model.NewPricePercentage = 0M;
        }

        // Relist rules are only validated and stored. Unlike auto list rules, no queue message is
        // scheduled here.
        var validator = new Api.Validators.AddAutoRelistRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        var success = await db.SaveAutoRelistRule(customerId, model).ConfigureAwait(false);
        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorCreating", "auto relist rule"].Value);
        }

        return model;
    }

    /// <summary>
    /// Updates the data of an existing auto relist rule
    /// </summary>
    public async Task<AutoRelistRule> UpdateAutoRelistRuleAsync(string customerId, string employeeCustomerId, long id, AutoRelistRuleRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoRelistRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        var model = await db.GetAutoRelistRuleById(customerId, id).ConfigureAwait(false);
        if (model == null)
        {
            throw new NotFoundException(localizer["NotFound", "Auto relist rule", id].Value);
        }

        UpdateAutoRelistRuleModelFromRequest(model, request);
        if (model.Immediately)
        {
            model.Hours = 0;
            model.Minutes = 0;
        }

        if (model.OriginalPrice)
        {
            model.NewPricePercentage = 0M;
        }

        var validator = new Api.Validators.UpdateAutoRelistRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        // A false result from the save becomes a SaveToDbException that carries the rule id.
        var success = await db.SaveAutoRelistRule(customerId, model);
        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorUpdating", "auto relist rule", model.RuleId].Value);
        }

        return model;
    }

    /// <summary>
    /// Deletes an existing auto relist rule
    /// </summary>
    public async Task<AutoRelistRule> DeleteAutoRelistRuleAsync(string customerId, string employeeCustomerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", "id"]);
        }

        var isCustomerServiceRep = await CheckPermissionAsync(employeeCustomerId, Permission.ManageAutoRelistRules);
        if (!string.IsNullOrWhiteSpace(isCustomerServiceRep))
        {
            throw new InsufficientPermissionException(isCustomerServiceRep);
        }

        var model = await db.GetAutoRelistRuleById(customerId, id).ConfigureAwait(false);
        if (model == null)
        {
            throw new NotFoundException(localizer["NotFound", "Auto relist rule", id].Value);
        }

        var validator = new Api.Validators.DeleteAutoRelistRuleValidator(customerId, localizer, db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }

        // Relist rules have no scheduled message, so deleting only needs the db call.
        var success = await db.DeleteAutoRelistRule(customerId, model).ConfigureAwait(false);
        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorDeleting", "auto relist rule", model.RuleId].Value);
        }

        return model;
    }

    
    /// <summary>
    /// Sets only CreatedOn. The rule id is left at its default and every other field comes from the
    /// shared mapping.
    /// </summary>
    private AutoRelistRule CreateAutoRelistRuleModelFromRequest(AutoRelistRuleRequest request, string customerId)
    {
        var model = new AutoRelistRule()
        {
            CreatedOn = DateTime.UtcNow
        };

        UpdateAutoRelistRuleModelFromRequest(model, request);

        return model;
    }

    /// <summary>
    /// Copies every request field onto the model and zeroes the delay for immediate rules. Create
    /// and update therefore give the same result for the same request.
    /// </summary>
    private static void UpdateAutoRelistRuleModelFromRequest(AutoRelistRule model, AutoRelistRuleRequest request)
    {
        model.RuleName = request.RuleName;
        model.ExecuteOnlyIfUnsold = request.ExecuteOnlyIfUnsold;
        model.OriginalQuantity = request.OriginalQuantity;
        model.OriginalPrice = request.OriginalPrice;
        model.NewPricePercentage = request.NewPricePercentage;
        model.Immediately = request.Immediately;
        model.Hours = request.Hours;
        model.Minutes = request.Minutes;
        model.WillBorrow = request.WillBorrow;
        model.IsDisabled = request.IsDisabled;
        if (model.Immediately)
        {
            model.Hours = 0;
            model.Minutes = 0;
        }
    }

    #endregion

    #region ClientSettings

    /// <summary>
    /// The customer id is only checked for presence. The query itself is not filtered by customer.
    /// </summary>
    public async Task<List<ClientSetting>> GetAllClientSettingsAsync(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        return await db.GetAllClientSettingsAsync();
    }

    #endregion

    #region Cloudinary

    /// <summary>
    /// Reads the customer's Cloudinary setting and parses it into a response. A missing setting
    /// throws NotFoundException, while an empty value returns a response with no fields set.
    /// </summary>
    public async Task<CloudinaryAccountResponse> GetAllCloudinaryAccountsAsync(string customerId)
    {
        var setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.CLOUDINARY_ACCOUNT).ConfigureAwait(false);
        if (setting == null)
        {
            throw new NotFoundException(localizer["No cloudinary account found"]);
        }

        var colorResponses = new CloudinaryAccountResponse();

        var data = setting.SettingValue;
        if (!string.IsNullOrWhiteSpace(data))
        {
            // The value is a comma-separated list of key-value entries, so a value that contains a
            // comma is cut into separate entries.
            var lines = data.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                // Splitting on the characters of "||" splits at each pipe, and RemoveEmptyEntries
                // drops the empty piece between the two pipes. So "Cloudinary_CloudName||abc"
                // gives the key and "abc". A value that contains a pipe keeps only the part before
                // the pipe.
                var newValues = line.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Only the three Cloudinary keys are read. Other entries are skipped, and a
                // repeated key overwrites the earlier value.
                if (newValues[0].Equals("Cloudinary_CloudName"))
                {
                    colorResponses.CloudName = newValues[1];
                }
                else if (newValues[0].Equals("Cloudinary_APIKey"))
                {
                    colorResponses.APIKey = newValues[1];
                }
                else if (newValues[0].Equals("Cloudinary_APISecret"))
                {
                    colorResponses.APISecret = newValues[1];
                }
            }
        }

        return colorResponses;
    }

    #endregion
}
