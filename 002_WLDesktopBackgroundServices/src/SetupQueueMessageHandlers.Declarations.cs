/*
 * Connects one customer's Service Bus topic, named by the customer id, to the handler classes that
 * process its messages. The constructor stores the client, the admin client, the service provider
 * and the logger in static fields, which the static message callbacks later read, so an instance
 * must be built before CreateTopicAndSubscriptions is called. That call creates the topic if
 * missing, brings selected subscriptions to fixed lock, lifetime and delivery settings, creates
 * absent ones with a filter on the message type, and starts a processor per subscription. Each
 * received message is handed to a handler resolved by type, then completed, or abandoned if the
 * handler throws.
 */
using System.Reflection;
using System.Text.Json;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.BackgroundTasks.DordaNix;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace WLDesktopBackgroundServices;

internal class SetupQueueMessageHandlers
{
    /// <summary>
    /// Static, so concurrent calls from any instance run topic and subscription setup one at a
    /// time.
    /// </summary>
    private static SemaphoreSlim CreateTopicAndSubscriptionsLocker = new SemaphoreSlim(1, 1);

    [System.Diagnostics.CodeAnalysis.DisallowNull]
    private static ServiceBusAdministrationClient serviceBusAdministrationClient;

    [System.Diagnostics.CodeAnalysis.DisallowNull]
    private static ServiceBusClient client;
    /// <summary>
    /// Names of the message types that get subscriptions and processors. The constructor adds
    /// ProcessAutoListRule, SubmitListing and ForceEndListing, and every name check in this class
    /// tests membership with Contains.
    /// </summary>
    private static readonly List<string> listOfQueueMessagesToConfigure = new List<string>();
    private readonly string customerId;
    /// <summary>
    /// Also used as the processor's MaxConcurrentCalls, so up to 10 messages per subscription are
    /// handled at once.
    /// </summary>
    private const int maxDeliveryCount = 10;
    private const int lockDurationInMins = 5;
    private const int timeToLiveInDays = 14;

    [System.Diagnostics.CodeAnalysis.DisallowNull]
    private static IServiceProvider serviceProvider;

    private static ILoggerFactory? loggerFactory;

    private static ILogger<SetupQueueMessageHandlers>? logger;

    public SetupQueueMessageHandlers(string customerId, IServiceProvider sp, string serviceBusConnectionString)
    {
        this.customerId = customerId;
        // GetService returns null when no ILoggerFactory is registered, leaving logger null. Every
        // log call uses ?. for that case.
        loggerFactory = sp.GetService<ILoggerFactory>();
        logger = loggerFactory?.CreateLogger<SetupQueueMessageHandlers>();

        // These statics are replaced by each new instance, so later setup calls use the clients
        // from the most recent constructor call.
        client = new ServiceBusClient(serviceBusConnectionString);
        serviceBusAdministrationClient = new ServiceBusAdministrationClient(serviceBusConnectionString);
        serviceProvider = sp;

        listOfQueueMessagesToConfigure.Add(nameof(ProcessAutoListRule));
        listOfQueueMessagesToConfigure.Add(nameof(SubmitListing));
        listOfQueueMessagesToConfigure.Add(nameof(ForceEndListing));
    }

    /// <summary>
    /// Probes for the topic by name. GetTopicAsync signals a missing topic with a
    /// ServiceBusException whose reason is MessagingEntityNotFound, which triggers creation. Any
    /// other ServiceBusException is caught with no action, and other exception types propagate.
    /// </summary>
    private async Task CreateTopicIfNotExistAsync()
    {
        try
        {
            await serviceBusAdministrationClient.GetTopicAsync(customerId).ConfigureAwait(false);
        }
        catch (ServiceBusException sbe)
        {
            if (sbe.Reason == ServiceBusFailureReason.MessagingEntityNotFound)
            {
                await serviceBusAdministrationClient.CreateTopicAsync(customerId).ConfigureAwait(false);
            }
        }
    }

    internal async Task CreateTopicAndSubscriptions()
    {
        try
        {
            await CreateTopicAndSubscriptionsLocker.WaitAsync().ConfigureAwait(false);

            // The topic comes first because the subscriptions listed and created next live under
            // it.
            await CreateTopicIfNotExistAsync().ConfigureAwait(false);

            await CreateOrUpdateSubscriptions().ConfigureAwait(false);
        }
        finally
        {
            CreateTopicAndSubscriptionsLocker.Release();
        }
    }

    private async Task CreateOrUpdateSubscriptions()
    {
        // Lists the topic's subscriptions page by page. Ones not named in the configured list are
        // left unchanged.
        var asyncPageable = serviceBusAdministrationClient.GetSubscriptionsAsync(customerId);

        HashSet<string> existingSubscriptions = new HashSet<string>();

        await foreach (SubscriptionProperties subscription in asyncPageable)
        {
            if (!listOfQueueMessagesToConfigure.Contains(subscription.SubscriptionName))
            {
                continue;
            }

            existingSubscriptions.Add(subscription.SubscriptionName);

            // Compares four settings with the class constants and sends one
            // UpdateSubscriptionAsync only when at least one differs, so a matching subscription
            // costs no write. Example: a subscription with a 1-minute lock and all else matching
            // gets LockDuration set to 5 minutes and a single update.
            bool update = false;
            if (subscription.LockDuration != TimeSpan.FromMinutes(lockDurationInMins))
            {
                subscription.LockDuration = TimeSpan.FromMinutes(lockDurationInMins);
                update = true;
            }

            if (subscription.DefaultMessageTimeToLive != TimeSpan.FromDays(timeToLiveInDays))
            {
                subscription.DefaultMessageTimeToLive = TimeSpan.FromDays(timeToLiveInDays);
                update = true;
            }

            if (subscription.MaxDeliveryCount != maxDeliveryCount)
            {
                subscription.MaxDeliveryCount = maxDeliveryCount;
                update = true;
            }

            if (subscription.AutoDeleteOnIdle != TimeSpan.MaxValue)
            {
                subscription.AutoDeleteOnIdle = TimeSpan.MaxValue;
                update = true;
            }

            if (update)
            {
                await serviceBusAdministrationClient.UpdateSubscriptionAsync(subscription).ConfigureAwait(false);
            }
        }

        // The second pass scans the concrete queue-triggered types and creates a subscription for
        // each configured name the first pass did not find. Adding the name to
        // existingSubscriptions makes each name get created once.
        IEnumerable<Type> functionTypes = Assembly.GetAssembly(typeof(IWLQueueTriggeredAzureFunction))!.GetTypes()
            .Where(type => type.GetInterfaces()
                .Contains(typeof(IWLQueueTriggeredAzureFunction)));

        foreach (Type type in functionTypes)
        {
            if (!type.IsAbstract)
            {
                string name = type.Name;
                if (!listOfQueueMessagesToConfigure.Contains(name))
                {
                    continue;
                }
                else if (!existingSubscriptions.Contains(name))
                {
                    existingSubscriptions.Add(name);
                    CorrelationRuleFilter filter = new CorrelationRuleFilter();
                    // The correlation filter passes only messages whose "Type" application
                    // property (as MessageService sets it) equals the class name.
                    filter.ApplicationProperties.Add("Type", name);

                    // Passing the rule with the create call puts the Type filter on the
                    // subscription from the start, instead of the default rule that accepts every
                    // message.
                    CreateRuleOptions filterOptions = new CreateRuleOptions
                    {
                        Name = name,
                        Filter = filter
                    };

                    // New subscriptions use the same lock, delivery and lifetime values the first
                    // pass enforces, with idle auto-delete at 4 hours.
                    var subscriptionCreateOptions = new CreateSubscriptionOptions(customerId, name)
                    {
                        LockDuration = TimeSpan.FromMinutes(lockDurationInMins),
                        MaxDeliveryCount = maxDeliveryCount,
                        DefaultMessageTimeToLive = TimeSpan.FromDays(timeToLiveInDays),
                        AutoDeleteOnIdle = TimeSpan.FromHours(4)
                    };

                    await serviceBusAdministrationClient.CreateSubscriptionAsync(subscriptionCreateOptions, filterOptions);
                }
            }
        }

        // Each call returns at once unless the type name is in the configured list. With the
        // constructor's three names, processors start for ForceEndListing, ProcessAutoListRule and
        // SubmitListing, and starting another also needs its name added to that list.
        await SetupQueueMessageSubscriptionAsync<BulkChangeListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<CreateListingsFromCsv>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<DeleteListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<DuplicateListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<EndListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ForceEndListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<GenerateSalesReport>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportBestOffersForItem>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportBestOffersForUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportListingsForUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportMemberMessagesForItem>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportOrdersForUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ImportOrRefreshOrder>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<LeaveAutomaticFeedback>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ProcessAutoListRule>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshAccountForUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshBusinessPoliciesForCustomer>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshCategoriesForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshCategoryFeaturesForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshCategoryMappingsForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshCompatibilitiesForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefresheBayDetailsForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshItemConditionPolicies>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshFeedbackLeftByUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshFeedbackReceivedByUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshListingsForCustomer>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshOrder>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshOrdersForUser>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshStoreForCustomer>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshThemesAndDesignsForSite>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshToken>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RefreshUserPreferencesForCustomer>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<RespondToMemberMessageForItem>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<SendBulkEmails>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<SubmitListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<UndoChangesToListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<UpdateListingsFromCsv>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<VerifyListing>().ConfigureAwait(false);
        await SetupQueueMessageSubscriptionAsync<ComputeFolderCountsForCustomer>().ConfigureAwait(false);
    }

    /// <summary>
    /// Creates one processor on the customer topic for the subscription named after T, wires both
    /// handlers with typeof(T) captured, and starts it. The processor object is not kept in a
    /// field.
    /// </summary>
    private async Task SetupQueueMessageSubscriptionAsync<T>() where T : IWLQueueTriggeredAzureFunction
    {
        string subscriptionName = typeof(T).Name;
        if (!listOfQueueMessagesToConfigure.Contains(subscriptionName))
        {
            return;
        }

        // Prefetches up to 50 messages, handles up to 10 at once, and renews each message lock
        // automatically for up to one hour, which covers handlers that run past the 5-minute lock.
        ServiceBusProcessor processor = client.CreateProcessor(
            customerId, 
            subscriptionName, 
            new ServiceBusProcessorOptions
            {
                PrefetchCount = 50,
                MaxConcurrentCalls = maxDeliveryCount,
                MaxAutoLockRenewalDuration = TimeSpan.FromHours(1)
            });

        processor.ProcessMessageAsync += args => ProcessMessageAsync(typeof(T), args);
        processor.ProcessErrorAsync += args => ProcessError(typeof(T), args);

        await processor.StartProcessingAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Handles one message. It resolves a new handler of the given type from the service provider,
    /// where Program.RegisterFunctions registered it as transient. It then runs the handler, logs
    /// its run time in milliseconds, and completes the message so it leaves the subscription.
    /// </summary>
    private static async Task ProcessMessageAsync(Type type, ProcessMessageEventArgs args)
    {
        try
        {
            var messageAsString = JsonSerializer.Serialize(args.Message);
            logger?.LogDebug("Received messageId: {messageId}, message: {message}", args.Message.MessageId, messageAsString);

            var body = args.Message.Body.ToString();

            IWLQueueTriggeredAzureFunction queueTriggeredAzureFunction =
                (IWLQueueTriggeredAzureFunction)serviceProvider.GetService(type)!;

            DateTime startTime = DateTime.UtcNow;
            await queueTriggeredAzureFunction.RunAsync(args.Message).ConfigureAwait(false);
            DateTime endTime = DateTime.UtcNow;
            double timeTaken = (endTime - startTime).TotalMilliseconds;
            logger?.LogDebug("MessageId: {messageId} took {timeTakenInMills} ms to complete", args.Message.MessageId, timeTaken);

            await args.CompleteMessageAsync(args.Message).ConfigureAwait(false);

            logger?.LogDebug("MessageId: {messageId} marked as complete", args.Message.MessageId);
        }
        catch
        {
            // On any failure the message is abandoned so it can be delivered again, and after 10
            // deliveries Service Bus moves it to the dead-letter queue. Rethrowing lets the
            // processor report the exception through ProcessErrorAsync.
            await args.AbandonMessageAsync(args.Message).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Logs the failing type name, the processor identifier and the error source with the
    /// exception, and returns a completed task so the processor keeps running.
    /// </summary>
    private static Task ProcessError(Type type, ProcessErrorEventArgs args)
    {
        logger?.LogError("Error handling message type: {type}, Message Identifier: {identifier}, Source:{source} encountered an exception: {ex}", type.Name, args.Identifier, args.ErrorSource, args.Exception);

        return Task.CompletedTask;
    }
}
