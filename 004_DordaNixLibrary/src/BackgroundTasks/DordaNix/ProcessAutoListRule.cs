/*
 * Runs one auto-list rule from a queue message. After Init and a check that the message carries a
 * RuleId, it loads the rule and skips it if the rule is disabled or past its end time. Otherwise
 * it queues a SubmitListing message for each listing template attached to the rule. It then moves
 * the rule's next execution time forward by its interval and schedules a follow-up
 * ProcessAutoListRule message for that time. The returned sequence number is saved on the rule,
 * and the finally block always marks the incoming message completed with any user or coding error.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

public class ProcessAutoListRule : BaseFunction
{
    public ProcessAutoListRule(IDbManager db, IStringLocalizer<LocalizedMessages> localizer,
        IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
        : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<ProcessAutoListRule>();
    }

    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);

        await RunAsync(qm).ConfigureAwait(false);
    }

    public async Task RunAsync(QueueMessage qm)
    {
        try
        {
            await Init(qm).ConfigureAwait(false);
            // If Init left no message, processing stops here, but the finally block below still
            // runs with queueMessage null.
            if (queueMessage == null) return;

            // ValidateRequest throws when RuleId is missing, so the RuleId!.Value reads below only
            // run when a RuleId is present.
            ValidateRequest();

            var rule = await db.GetAutoListRuleById(queueMessage.CustomerId, queueMessage.RuleId!.Value).ConfigureAwait(false);

            if (rule == null)
            {
                // A missing rule is recorded as a user error instead of an exception; the finally
                // block passes it to SetMessageStatusToCompletedAsync.
                userError = UtilsType.CreateUserError(
                    queueMessage,
                    localizer["Rule Id: {0} does not exist", queueMessage.RuleId!.Value]);
                return;
            }

            // EndTime is compared with UtcNow, so it is read as UTC; a rule with no EndTime keeps
            // running until it is disabled.
            if (rule.IsDisabled || (rule.EndTime is not null && rule.EndTime < DateTime.UtcNow))
            {
                queueMessage.DebugMessages.Add(
                    localizer["Rule execution skipped as either it is disabled or it's end time has already passed"]);
                return;
            }

            var listingTemplates = await
                db.GetAllListingTemplatesHavingAutoListRule(queueMessage.CustomerId, queueMessage.RuleId!.Value);

            var tasks = new List<Task>();
            foreach (var listing in listingTemplates)
            {
                // Each child message links back through ParentMessageId and has the subscription
                // check turned off.
                var m = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.SubmitListing)
                {
                    ListingId = listing.ListingId,
                    IsTemplate = listing.IsTemplate,
                    ParentMessageId = queueMessage.id,
                    CheckForValidSubscription = false,
                    IsUserInitiated = false,
                };
                // All sends are started before any is awaited; WhenAll then waits for every one
                // and lets a failure reach the catch below.
                tasks.Add(db.SaveAndSendMessage(m));
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            // The next time is counted from the previous scheduled time, not from now: a
            // NextExecutionTime of the 10th with an interval of 7 days gives the 17th, even if
            // this run started late.
            rule.NextExecutionTime = rule.NextExecutionTime.AddDays(rule.ExecutionIntervalInDays);
            var m2 = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment ?? "",
                MessageTypeEnum.ProcessAutoListRule)
            {
                RuleId = rule.RuleId,
                StartDate = rule.NextExecutionTime,
                IsScheduled = true,
                IsUserInitiated = false,
            };
            // An existing messageService is reused; otherwise desktop builds one for the
            // customer's queue.
            if (IsDesktop) messageService ??= new MessageService(queueMessage.CustomerId);
            else messageService ??= new MessageService(null); // Webapp - Init the messageservice without a queue name
            // The sequence number is kept on the rule, and the rule is saved with it in the next
            // step.
            rule.SequenceNumber = await messageService.ScheduleMessageAsync(m2, rule.NextExecutionTime).ConfigureAwait(false);
            await db.SaveAutoListRule(queueMessage.CustomerId, rule).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Main handler
            codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
        }
        finally
        {
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A missing RuleId sets userError and throws; the catch in RunAsync handles the exception, and
    /// the finally block records the user error.
    /// </summary>
    private void ValidateRequest()
    {
        if (!queueMessage.RuleId.HasValue) userError = UtilsType.CreateUserError(queueMessage, localizer["No RuleId in message"]);

        if (userError != null) throw new Exception(localizer["Validation failed"]);
    }
}
