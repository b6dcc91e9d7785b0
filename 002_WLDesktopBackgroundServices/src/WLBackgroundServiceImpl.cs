/*
 * Runs one customer's background work: scheduled maintenance functions, a memory-snapshot timer,
 * and a polling loop that drains queued messages with at most three running at once. The
 * constructor fills shared static state once, and StartAllTasks runs Configure a single time.
 * Configure sets up the message handlers and creates the snapshot and queue timers. When the
 * database is local, it also builds one timer per scheduled function, each bound to its own
 * instance. Every timer is non-auto-reset, and its handler rearms it by assigning Interval unless
 * stopRequested is set. Before a scheduled function runs, its stored last-run record is compared
 * with that function's frequency.
 */
namespace WLDesktopBackgroundServices;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using DordaNix.Library.BackgroundTasks.DordaNix;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using Timer = System.Timers.Timer;

/// <summary>
/// Two kinds of instance exist: the one the host creates and calls StartAllTasks on, and one per
/// scheduled function that Configure creates to own that function's timer, instance and
/// desktopContext.
/// </summary>
public class WLBackgroundServiceImpl : IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly MongoDbManager mongoDbManager;

    #region Statics

    /// <summary>
    /// Minutes between runs, keyed by the scheduled function's type name. Configure fills it and
    /// Timer_Elapsed reads it both for the run check and for rescheduling.
    /// </summary>
    private static readonly Dictionary<string, double> frequencyInMinutesByTaskName = new();
    /// <summary>
    /// Static, so every scheduled function from every per-task instance goes through this same
    /// locker in ExecuteFunction.
    /// </summary>
    private static readonly SemaphoreLocker configSemaphoreLocker = new();
    /// <summary>
    /// Starts true so that the first StartAllTasks call starts the timers. Handlers stop rearming
    /// their timers while it is true.
    /// </summary>
    private static bool stopRequested = true;

    /// <summary>
    /// Per-task timers from PrepareToRunBackgroundTask. They are created stopped and only started
    /// by StartAllTasks.
    /// </summary>
    private static readonly List<Timer> timers = new();
    /// <summary>
    /// Set at the start of Configure so that its one-time setup, including the Add calls into the
    /// frequency map, runs once per process.
    /// </summary>
    private static bool isConfigured = false;
    /// <summary>
    /// Null when no ILoggerFactory is registered, which is why every log call uses ?.
    /// </summary>
    private static ILogger? logger;
    /// <summary>
    /// Every type in the assembly that holds IWLQueueTriggeredAzureFunction. ProcessMessage matches
    /// a message's MessageType against these simple names.
    /// </summary>
    private static Type[]? queueTriggeredFunctionTypes = null;
    private DordaNix.Library.Types.DesktopContext desktopContext;
    /// <summary>
    /// Set only on per-task instances through the object initializer in Configure. On the
    /// host-created instance it stays unset.
    /// </summary>
    private DordaNix.Library.Types.IWLTimerTriggeredAzureFunction instance;

    /// <summary>
    /// The interval constants are in minutes, the unit frequencyInMinutesByTaskName and
    /// Timer_Elapsed use.
    /// </summary>
    private const double OneMinute = 1;
    private const double TenMinutes = 10;
    private const double ThirtyMinutes = 30;
    private const double SixtyMinutes = 60;
    private const double ThreeHoursInMinutes = 180;
    private const double OneDayInMinutes = 1440;
    private const double OneWeekInMinutes = 1440 * 7;
    /// <summary>
    /// Cleared while a handler runs and set again in its finally. StopAllTasks polls both flags to
    /// know when in-flight work has ended.
    /// </summary>
    private bool isProcessQueueMessagesTimerIdle = true;
    private bool isSaveMemorySnapshotTimerIdle = true;

    private static Timer? saveMemorySnapshotTimer;
    private static Timer? processQueueMessagesTimer;
    /// <summary>
    /// Upper bound on queue functions running concurrently within one ProcessQueueMessages run.
    /// </summary>
    private const short MaxQueueMessagesToProcessInParallel = 3;
    /// <summary>
    /// Backoff step for the queue timer. The next wait is (waitId + 1) squared seconds.
    /// </summary>
    private short waitId = 0;
    /// <summary>
    /// Read with ! throughout, so it has to be set before StartAllTasks. It also names the queue
    /// entity path and scopes every database call.
    /// </summary>
    public static string? CustomerId { get; set; } = null;
    /// <summary>
    /// Gates work done only where the database lives: folder counts, lock resets, backups and the
    /// scheduled functions.
    /// </summary>
    public static bool IsDatabaseOnLocalComputer = false;
    /// <summary>
    /// Makes the first snapshot tick skip the local-database upkeep.
    /// </summary>
    private bool isFirstInvocationOfSaveMemorySnapshotTimer = true;
    private const int BackupAllowdOnlyOnServerComputer = -100;
    /// <summary>
    /// Passed into every GetQueuedMessagesForCustomer call. It is built once in the constructor.
    /// </summary>
    private static OfficeSchedule schedule = null;
    /// <summary>
    /// Guards the one-time static setup in the constructor, which also runs for each per-task
    /// instance Configure creates.
    /// </summary>
    private static readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);
    private static bool staticsInitialized = false;
    #endregion Statics

    #region Public Methods

    /// <summary>
    /// The cast means dbManager has to be a MongoDbManager, or construction throws
    /// InvalidCastException.
    /// </summary>
    public WLBackgroundServiceImpl(IServiceProvider serviceProvider, IDbManager dbManager)
    {
        this.serviceProvider = serviceProvider;
        mongoDbManager = (MongoDbManager)dbManager;

        // Waits synchronously, so concurrent constructions queue here and only the first fills the
        // statics.
        semaphoreSlim.Wait();
        try
        {
            if (staticsInitialized == false)
            {
                logger = serviceProvider.GetService<ILoggerFactory>()?.CreateLogger<WLBackgroundServiceImpl>();
                // Loads all types, not only those implementing the interface. Lookup by name
                // happens later, per message.
                queueTriggeredFunctionTypes = Assembly.GetAssembly(typeof(IWLQueueTriggeredAzureFunction))!.GetTypes();
                if (CustomerId == 39973815.ToString())
                {
                    schedule = new OfficeSchedule();
                }
                else
                {
                    schedule = new OfficeSchedule();
                }
            }
        }
        finally
        {
            // Set in finally, so the static setup is attempted only once even if it throws.
            staticsInitialized = true;
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Called from every StartAllTasks call, but does its work only on the first.
    /// Scheduled-function timers are created here and started later by StartAllTasks.
    /// </summary>
    private async Task Configure()
    {
        if (isConfigured == true)
        {
            return;
        }

        isConfigured = true;

        var endpoint = "Endpoint=sb://sample-bus.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<shared-access-key>";
        // The CustomerId is appended as the entity path, so each customer gets its own queue
        // entity.
        endpoint += ";EntityPath=" + CustomerId;

        logger?.LogInformation("Setting up Queue triggered message handlers for CustomerId: {CustomerId}", CustomerId);
        // Awaited before any timer exists, so handlers are in place before polling begins.
        await new SetupQueueMessageHandlers(CustomerId, serviceProvider, endpoint).CreateTopicAndSubscriptions().ConfigureAwait(false);
        // This context is shared by every per-task instance below and is passed to each scheduled
        // function's RunAsync.
        desktopContext = DordaNix.Library.Types.DesktopContext.CreateFor(CustomerId!, true);
        // This class is used only by WLBackgroundServices API, so any settings that need to be done only there should be done here.
        if (IsDatabaseOnLocalComputer)
        {
            // Not awaited, so Configure carries on while the folder counts are being saved.
            mongoDbManager.SaveAllFolderCounts(CustomerId!, default);
            if (CustomerId == 19022477.ToString())
            {
                mongoDbManager.DeleteAllListingsHavingUnconfiguredSite(CustomerId);
            }
        }

        // Both timers start ticking here, one second after creation, before StartAllTasks calls
        // Start on them again.
        CreateTimerForMemorySnapshot();
        CreateTimerToProcessQueueMessages();

        if (IsDatabaseOnLocalComputer == true)
        {
            // Lazy query over every type that implements IWLTimerTriggeredAzureFunction. It is
            // re-enumerated on each First call in the loop below.
            var functionsToProcess = Assembly.GetAssembly(
                typeof(IWLTimerTriggeredAzureFunction)
                ).GetTypes().Where(type => (type.GetInterfaces()).Contains(typeof(IWLTimerTriggeredAzureFunction)
                ));

                // Sets which scheduled functions get a timer. A name that matches no type makes
                // First throw and ends Configure.
                List<string> functionNames = new List<string>(18)
                {
                    nameof(AutoRunImportListingsForCustomer),
                    nameof(AutoRunImportOrdersForCustomer),
                    nameof(AutoRunRefreshAccountForCustomer),
                    nameof(AutoRunRefreshUserPreferencesForCustomer),
                    nameof(AutoRunOptInToBusinessPolicies),
                    nameof(AutoRunRefreshPoliciesForCustomer),
                    nameof(AutoRunRefreshStoreForCustomer),
                    nameof(AutoRunInsertDefaultSystemQueueEntries),
                    nameof(AutoRunRefreshItemConditionPolicies),
                    nameof(AutoRunRefreshListingsForCustomer),
                    nameof(AutoRunRefreshOrdersForCustomer),
                    nameof(AutoRunImportBestOffersForCustomer),
                    nameof(AutoRunRefreshFeedbackLeftByCustomer),
                    nameof(AutoRunRefreshFeedbackReceivedByCustomer),
                    nameof(AutoRunProcessAutoListRules),
                    nameof(AutoRunProcessListingsWithForceEndFlagSet),
                    nameof(AutoRunDeleteActivityLogs),
                    nameof(AutoRunDeleteQueueMessages),
                };

            foreach (var functionToProcess in functionNames)
            {
                // Matches by simple type name, so two such types sharing a name would make this
                // pick whichever appears first.
                var type = functionsToProcess.First(t => t.Name == functionToProcess);

                // Each listed name gets its frequency through Add, which throws on a duplicate
                // key. That stays safe only because Configure runs once and the list has no
                // repeats. For example, AutoRunDeleteQueueMessages gets 1440 * 3 = 4320 minutes.
                switch (functionToProcess)
                {
                    case nameof(AutoRunImportListingsForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunImportOrdersForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, ThirtyMinutes);
                        break;
                    case nameof(AutoRunRefreshListingsForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, ThirtyMinutes);
                        break;
                    case nameof(AutoRunRefreshOrdersForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, SixtyMinutes);
                        break;
                    case nameof(AutoRunRefreshPoliciesForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunRefreshStoreForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunRefreshUserPreferencesForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunRefreshAccountForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunInsertDefaultSystemQueueEntries):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunInsertQueueMessageToComputeFolderCounts):
                        frequencyInMinutesByTaskName.Add(type.Name, TenMinutes);
                        break;
                    case nameof(AutoRunRefreshItemConditionPolicies):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunImportBestOffersForCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunRefreshFeedbackLeftByCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunRefreshFeedbackReceivedByCustomer):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunOptInToBusinessPolicies):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes);
                        break;
                    case nameof(AutoRunProcessAutoListRules):
                        frequencyInMinutesByTaskName.Add(type.Name, ThirtyMinutes);
                        break;
                    case nameof(AutoRunProcessListingsWithForceEndFlagSet):
                        frequencyInMinutesByTaskName.Add(type.Name, TenMinutes);
                        break;
                    case nameof(AutoRunDeleteActivityLogs):
                        frequencyInMinutesByTaskName.Add(type.Name, OneWeekInMinutes);
                        break;
                    case nameof(AutoRunDeleteQueueMessages):
                        frequencyInMinutesByTaskName.Add(type.Name, OneDayInMinutes * 3);
                        break;
                    default:
                        continue;
                }

                // Resolves the scheduled function from DI. The cast below throws if the
                // registration returns some other type.
                var functionToRun = serviceProvider.GetService(type);

                // Running the constructor again finds the statics initialized and skips setup. The
                // new instance carries its own function, and its timer handler is bound to it.
                var impl = new WLBackgroundServiceImpl(serviceProvider, mongoDbManager)
                {
                    desktopContext = desktopContext,
                    instance = ((DordaNix.Library.Types.IWLTimerTriggeredAzureFunction)functionToRun)
                };

                frequencyInMinutesByTaskName.TryAdd(type.Name, TenMinutes);
                // Only creates and registers the timer. Nothing runs until StartAllTasks starts
                // everything in timers.
                impl.PrepareToRunBackgroundTask();
            }
        }
    }

    /// <summary>
    /// Safe to call repeatedly. Configure does its work once, and timers are started only when
    /// going from stopped to running.
    /// </summary>
    public async Task StartAllTasks()
    {
        logger?.LogInformation("Is Background service running on database server?: {IsDatabaseOnLocalComputer}", IsDatabaseOnLocalComputer);
        await Configure().ConfigureAwait(false);

        // A second call while running finds stopRequested false and starts nothing again.
        if (stopRequested == true)
        {
            stopRequested = false;

            foreach (var timer in timers)
            {
                timer.Start();
            }

            saveMemorySnapshotTimer?.Start();
            processQueueMessagesTimer?.Start();
        }
    }

    /// <summary>
    /// Stops only the snapshot and queue timers. Per-task timers keep their schedule, but with
    /// stopRequested set Timer_Elapsed does not rearm them after they fire.
    /// </summary>
    public async Task StopAllTasks()
    {
        stopRequested = true;
        saveMemorySnapshotTimer?.Stop();
        processQueueMessagesTimer?.Stop();

        // Polls once a second until both handlers of this instance report idle, so a queue run
        // that has started finishes its finally block before this returns.
        while (true)
        {
            logger?.LogInformation("Waiting for background tasks to finish");
            if (isSaveMemorySnapshotTimerIdle == false)
            {
                await Task.Delay(1000);
                continue;
            }

            if (isProcessQueueMessagesTimerIdle == false)
            {
                await Task.Delay(1000);
                continue;
            }

            break;
        }

        logger?.LogInformation("Service is stopped");
    }

    #endregion Public Methods

    /// <summary>
    /// Every scheduled function first fires one minute after the timers start. After that,
    /// Timer_Elapsed works out each interval from the stored frequency.
    /// </summary>
    private void PrepareToRunBackgroundTask()
    {
        var taskName = instance.GetType().Name;

        var timer = new Timer(OneMinute * 60 * 1000);
        timers.Add(timer);
        timer.Elapsed += Timer_Elapsed;
        // With AutoReset false, each firing runs once and Timer_Elapsed decides the next interval
        // itself.
        timer.AutoReset = false;

        logger?.LogInformation(
            "Timer created for type: {name}, timer interval (in ms): {interval}",
            taskName,
            timer.Interval
        );
    }

    /// <summary>
    /// Runs on the per-task instance, so instance is the scheduled function this timer belongs to.
    /// It runs the function only if enough time has passed since the stored last run, then
    /// reschedules from firedAt.
    /// </summary>
    private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        var firedAt = DateTime.UtcNow;
        var timer = (Timer)sender;
        var taskName = instance.GetType().Name;

        // For one specific CustomerId, the two import functions run only on Sundays. On other days
        // the timer is pushed out to the next Sunday and the run is skipped.
        if (CustomerId == 39973815.ToString())
        {
            // If the timer has been fired on any day other than Sunday... ignore it.
            var now = DateTime.Now;
            if (now.DayOfWeek != System.DayOfWeek.Sunday)
            {
                if (taskName == "AutoRunImportListingsForCustomer" || taskName == "AutoRunImportOrdersForCustomer")
                {
                    // calculate interval to next sunday.
                    var nextSunday = DateTime.Now;
                    // Steps forward a day at a time from today until it reaches a Sunday. It never
                    // passes more than six days.
                    while (nextSunday.DayOfWeek != System.DayOfWeek.Sunday)
                    {
                        nextSunday = nextSunday.AddDays(1);
                    }

                    // Midnight local time at the start of that Sunday, converted to UTC so it can
                    // be subtracted from firedAt. Fired on a Wednesday at 10:00 local, the
                    // interval comes out at about 4 days 14 hours.
                    nextSunday = new DateTime(nextSunday.Year, nextSunday.Month, nextSunday.Day, 0, 0, 0, DateTimeKind.Local);
                    nextSunday = nextSunday.ToUniversalTime();

                    timer.Interval = (nextSunday - firedAt).TotalMilliseconds;

                    var nextInvocation = firedAt.AddMilliseconds(timer.Interval);

                    logger?.LogInformation("Fired on a weekday, so, ignoring timer invocation. Next invocation is at: {nextInvocation} local time for: {functionName}", nextInvocation.ToLocalTime().ToString(), taskName);

                    return;
                }
            }
        }

        try
        {
            // A missing record is treated as a run at DateTime.MinValue, so a function with no
            // history always runs on its first firing.
            BackgroundTask? lastInvocationTime = await mongoDbManager.GetBackgroundTaskLastRunByName(CustomerId!, taskName).ConfigureAwait(false);

            if (lastInvocationTime == null)
            {
                lastInvocationTime = new BackgroundTask()
                {
                    LastInvocationTime = DateTime.MinValue,
                };
            }

            // Check if we need to actually fire this function...
            if ((firedAt - lastInvocationTime.LastInvocationTime).TotalMinutes >= frequencyInMinutesByTaskName[taskName])
            {
                // Create a new background task associated with the CustomerId...
                lastInvocationTime = new BackgroundTask()
                {
                    TaskName = taskName,
                    LastInvocationTime = firedAt,
                    TimeTakenInMills = 0,
                    ErrorMessage = null,
                    ComputerName = Environment.MachineName,
                    OperatingSystem = Environment.OSVersion.ToString(),
                    History = new List<BackgroundTaskHistory>(),
                };

                // The record is saved before the function runs, so the new invocation time is
                // stored even if the run never completes. It is saved again afterwards with the
                // duration and error.
                await mongoDbManager.SaveBackgroundTask(desktopContext.CustomerId, lastInvocationTime).ConfigureAwait(false);
                // ExecuteFunction catches the function's exceptions and returns them as
                // errorMessage, so this await does not throw for a failing function.
                var (timeTakenInMills, errorMessage) = await this.ExecuteFunction(instance).ConfigureAwait(false);
                lastInvocationTime.TimeTakenInMills = timeTakenInMills;
                lastInvocationTime.ErrorMessage = errorMessage;

                var backgroundTaskHistory = new BackgroundTaskHistory
                {
                    LastInvocationTime = firedAt,
                    TimeTakenInMills = timeTakenInMills,
                    ErrorMessage = errorMessage,
                    ComputerName = Environment.MachineName,
                    OperatingSystem = Environment.OSVersion.ToString(),
                };

                // The record object is built fresh for this run, so its History list holds just
                // this run's entry.
                lastInvocationTime.History.Add(backgroundTaskHistory);
                await mongoDbManager.SaveBackgroundTask(desktopContext.CustomerId, lastInvocationTime).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Background task: {taskName} could not read or save its run record", taskName);
        }

        // Rescheduling happens whether the run check passed or not. A skipped firing still waits
        // one more frequency step.
        if (stopRequested == false)
        {
            var frequencyInMinutes = frequencyInMinutesByTaskName[taskName];
            var nextInvocationTime = firedAt.AddMinutes(frequencyInMinutes);
            // Skips over slots already in the past. Example: frequency 10 minutes, fired at 12:00,
            // run ended 12:25, so 12:10 and 12:20 are skipped and the timer waits 5 minutes for
            // 12:30.
            while (nextInvocationTime <= DateTime.UtcNow)
            {
                nextInvocationTime = nextInvocationTime.AddMinutes(frequencyInMinutes);
            }

            timer.Interval = (nextInvocationTime - DateTime.UtcNow).TotalMilliseconds;
        }
    }

    /// <summary>
    /// Returns the elapsed milliseconds and, on failure, the message plus stack trace. The caller
    /// stores both in the background task record.
    /// </summary>
    private async Task<(double timeTakenInMills, string? errorMessage)> ExecuteFunction(IWLTimerTriggeredAzureFunction function)
    {
        // Measured before the lock is taken, so the time reported includes any wait for other
        // scheduled functions.
        var startTime = DateTime.UtcNow;
        string? errorMessage = null;
        var typeName = function.GetType().Name;
        logger?.LogInformation("Waiting to execute function type: {typeName}", typeName);
        await configSemaphoreLocker.LockAsync(async () =>
        {
            try
            {
                logger?.LogInformation("Running function: {typeName}", typeName);
                await function.RunAsync(desktopContext).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is captured rather than rethrown, so a failing function still gets
                // its record saved and its timer rearmed.
                errorMessage = ex.Message + Environment.NewLine + ex.StackTrace;
                logger?.LogInformation("Function: {typeName} encountered an exception: {message}", typeName, ex.Message);
            }

        }).ConfigureAwait(false);

        var timeTakenInMills = (DateTime.UtcNow - startTime).TotalMilliseconds;
        return (timeTakenInMills, errorMessage);
    }

    #region QueueProcessing...

    private void CreateTimerForMemorySnapshot()
    {
        // First snapshot one second after creation. Each handler run then sets a 10-minute
        // interval.
        saveMemorySnapshotTimer = new Timer(1000);

        // We use AutoReset = false, so that even if the function execution takes longer to finish
        // We don't concurrently fire the function even if the timeout occurs due to delay in execution.
        saveMemorySnapshotTimer.AutoReset = false;
        saveMemorySnapshotTimer.Elapsed += SaveMemorySnapshot;
        saveMemorySnapshotTimer.Start();
    }
    /// <summary>
    /// Backoff steps in the handler: waitId 0 waits 1 s, 1 waits 4 s, 2 waits 9 s, up to waitId 25,
    /// which waits 676 s.
    /// </summary>
    private void CreateTimerToProcessQueueMessages()
    {
        // The below timer is a very specialized timer which basically starts with an interval of 1 second...
        // But if we didn't find any messages to process in that last run...
        // We bump up the wait step by one, and the interval becomes the square of (step + 1) seconds...
        // The step stops growing once it reaches its max, and from then on the interval stays constant...
        // If at any point during the invocations, we find a message to process, we set the step back to zero...
        // This helps us to not hog up on the computing resources to constantly invoke the timer...
        // but at the same time be very responsive to incoming messages to foster a very responsive UI...
        processQueueMessagesTimer = new Timer(1 * 1 * 1000) { AutoReset = false };
        processQueueMessagesTimer.Elapsed += OnProcessQueueMessagesTimerElapsed;
        processQueueMessagesTimer.Start();
    }

    /// <summary>
    /// Saves a memory snapshot on every tick. On a local database, every tick after the first also
    /// saves folder counts, resets an expired lock and checks whether a backup is due.
    /// </summary>
    private async void SaveMemorySnapshot(object? sender, ElapsedEventArgs e)
    {
        try
        {
            // Cleared before any await so StopAllTasks waits for this tick to finish.
            isSaveMemorySnapshotTimerIdle = false;
            var snapshotData = new MemorySnapshot();
            await mongoDbManager.SaveMemorySnapshot(CustomerId!, snapshotData).ConfigureAwait(false);

            // Configure already saves folder counts at startup, so skipping this block on the
            // first tick puts the next save on the 10-minute cadence.
            if (IsDatabaseOnLocalComputer && isFirstInvocationOfSaveMemorySnapshotTimer == false)
            {
                await mongoDbManager.SaveAllFolderCounts(CustomerId!, default).ConfigureAwait(false);
                await mongoDbManager.ResetLockIfExpired(CustomerId!).ConfigureAwait(false);
                await BackupDatabaseIfDue().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "Saving memory snapshot failed");
        }
        finally
        {
            isFirstInvocationOfSaveMemorySnapshotTimer = false;
            // This runs in finally, so the 10-minute cadence holds even when saving fails. Because
            // AutoReset is false, this assignment is what rearms the timer. Once a stop is
            // requested the timer is left idle.
            if (stopRequested == false)
            {
                saveMemorySnapshotTimer.Interval = 10 * 60 * 1000; // Set interval to save memory-snapshot every 10-mins for backgroundService instance
            }
            isSaveMemorySnapshotTimerIdle = true;
        }
    }

    /// <summary>
    /// async void wrapper for the timer event. ProcessQueueMessages catches its own exceptions.
    /// </summary>
    private async void OnProcessQueueMessagesTimerElapsed(object sender, ElapsedEventArgs e)
    {
        await ProcessQueueMessages().ConfigureAwait(false);
    }

    /// <summary>
    /// Keeps up to three queue functions running. Each time one completes it fetches enough new
    /// messages to refill the free slots, and it stops when a fetch returns nothing. The finally
    /// block sets the next polling delay.
    /// </summary>
    private async Task ProcessQueueMessages()
    {
        // Holds the latest fetch, which the finally block reads to choose the backoff.
        List<QueueMessage> messages = new();
        try
        {
            logger?.LogInformation("ProcessQueueMessage() fired");
            isProcessQueueMessagesTimerIdle = false;

            if (IsDatabaseOnLocalComputer)
            {
                await mongoDbManager.ResetLockIfExpired(CustomerId!).ConfigureAwait(false);
            }

            var functionsInvoked = new List<Task>();
            while (true)
            {
                // Check if there are any new messages queued up to be processed...
                var maxNumberOfMessagesToReturn = (MaxQueueMessagesToProcessInParallel - functionsInvoked.Count);
                // Asks only for free slots: 3 at first, then 1 after one of three running
                // functions completes.
                messages = await mongoDbManager.GetQueuedMessagesForCustomer(
                    CustomerId!,
                    maxNumberOfMessagesToReturn,
                    true,
                    schedule
                ).ConfigureAwait(false);

                // Running functions still in functionsInvoked are not awaited after this break.
                if (messages.Count == 0)
                {
                    break; // no more queued messages available to process...
                }

                // Combined with the finally block, a run that found messages ends with an empty
                // fetch, which bumps waitId from 0 to 1, so the next poll comes after 4 s.
                waitId = 0; // Found messages to process, hence reset waitId so that we fire again shortly to check for new messages...

                logger?.LogInformation("ProcessQueueMessage() processing {count} messages...", messages.Count);
                foreach (var message in messages)
                {
                    // ProcessMessage returns the already started RunAsync task without awaiting
                    // it, so the messages of one fetch run concurrently.
                    var functionInvoked = await this.ProcessMessage(message).ConfigureAwait(false);
                    if (functionInvoked != null)
                    {
                        // Add the invoked functionTask returned...
                        functionsInvoked.Add(functionInvoked);
                    }
                }

                // Every message of this fetch was marked failed and none is running: fetch again.
                if (functionsInvoked.Count == 0)
                {
                    continue;
                }

                // WhenAny returns the first task to complete without throwing its exception, which
                // frees one slot for the next fetch.
                var task = await Task.WhenAny(functionsInvoked).ConfigureAwait(false);
                functionsInvoked.Remove(task);
            }
        }
        catch (Exception ex)
        {
            logger?.LogError(ex.Message, ex);
        }
        finally
        {
            // Recalculate the wait time...
            if (messages.Count > 0)
            {
                // Reached only when an exception ended the loop right after a non-empty fetch. A
                // normal exit always has an empty last fetch.
                waitId = 0; // If we found any messages to process, reset the wait time back to 1 second. 
            }
            else
            {
                // bump the wait step up by one, but don't exceed the max step...
                if (waitId <= 24)
                {
                    // The check runs before the increment, so waitId peaks at 25 and the wait at
                    // 26 * 26 = 676 seconds.
                    waitId += 1;
                }
            }

            var waitTimeInSeconds = (waitId + 1) * (waitId + 1);

            logger?.LogInformation("ProcessQueueMessage() finished processing messages... Will fire again after {waitTimeInSecs} sec", waitTimeInSeconds);
            // Assigning Interval rearms this non-auto-reset timer, so each run schedules exactly
            // one more, unless a stop was requested.
            if (stopRequested == false)
            {
                // Skipped once stop is requested, so the timer stays idle after this run.
                processQueueMessagesTimer.Interval = waitTimeInSeconds * 1000;
            }
            isProcessQueueMessagesTimerIdle = true;
        }
    }

    /// <summary>
    /// Returns the running function's task, or null after marking the message Failed and saving it
    /// when no type or DI registration matches.
    /// </summary>
    private async Task<Task?> ProcessMessage(QueueMessage message)
    {
        logger?.LogInformation("ProcessQueueMessage() processing message type: {messageType}, id: {id} ...", message.MessageType, message.id);
        // Matches by simple type name across the whole assembly's types, not only those
        // implementing the interface.
        var functionType = queueTriggeredFunctionTypes?.FirstOrDefault(type => type.Name == message.MessageType);

        // An unknown type is recorded on the message rather than thrown, so one bad message does
        // not stop the rest of the fetch.
        if (functionType == null)
        {
            message.Status = $"{ProcessingStatusEnum.Failed}";
            message.Errors.Add("No queue triggered function of type: " + message.MessageType + " exists.");
            await mongoDbManager.SaveMessage(message).ConfigureAwait(false);
            return null;
        }

        // The function receives the whole message as JSON, not only its payload.
        var messageAsJson = JsonSerializer.Serialize(message);
        // A non-null service of some other type would make this cast throw, ending the current
        // ProcessQueueMessages loop.
        IWLQueueTriggeredAzureFunction? functionToRun = (IWLQueueTriggeredAzureFunction?)serviceProvider.GetService(functionType);

        if (functionToRun == null)
        {
            message.Status = $"{ProcessingStatusEnum.Failed}";
            message.Errors.Add("Queue triggered function of type: " + message.MessageType + " not configured in DI container.");
            logger?.LogError("Queue triggered function of type: {messageType} not configured in DI container.", message.MessageType);
            await mongoDbManager.SaveMessage(message).ConfigureAwait(false);
            return null;
        }

        var task = functionToRun.RunAsync(messageAsJson);
        return task;
    }
    #endregion

    /// <summary>
    /// Lets a caller cut a long backoff so the queue is polled about one second later. waitId is
    /// left as it was, so if that poll finds nothing the backoff carries on from its previous step.
    /// </summary>
    public void ResetProcessQueueMessagesTimer()
    {
        // Only when idle, so an assignment cannot rearm the timer in the middle of a run. Only
        // when above 1 s, since a shorter wait needs no change.
        if (isProcessQueueMessagesTimerIdle && processQueueMessagesTimer.Interval > 1000)
        {
            logger?.LogInformation("Resetting ProcessQueueMessagesTimer to 1 sec...");
            processQueueMessagesTimer.Interval = 1000;
        }
    }

    /// <summary>
    /// These timers are static, so disposing any instance, including a per-task one, disposes them
    /// for all instances.
    /// </summary>
    public void Dispose()
    {
        saveMemorySnapshotTimer?.Dispose();
        processQueueMessagesTimer?.Dispose();
    }

    /// <summary>
    /// Runs a backup when the stored last-backup time is older than the configured frequency.
    /// Returns the backup's exit code, 0 when none was due, or -98 when the setting is missing.
    /// </summary>
    public async Task<int> BackupDatabaseIfDue()
    {
        var exitCode = 0;
        Setting? backupSetting = await mongoDbManager.GetSettingByNameAsync(CustomerId!, SettingNameEnum.LastInvocationTimeOfBackupMongoDatabase).ConfigureAwait(false);
        if (backupSetting == null)
        {
            // Without the setting no backup is ever attempted.
            return -98;
        }

        // Parse throws on an unreadable value, and the snapshot handler's catch logs it.
        var dateOfLastBackup = DateTime.Parse(backupSetting.SettingValue!);
        var preferences = await mongoDbManager.GetPreferencesAsync(CustomerId!).ConfigureAwait(false);
        // Example: BackupFrequencyInDays of 7 gives 168 hours, so a last backup 170 hours ago
        // triggers a new one.
        if ((DateTime.UtcNow - dateOfLastBackup).TotalHours > (preferences.Database.BackupFrequencyInDays * 24))
        {
            var (exitCode2, output) = await BackupDatabase(preferences.Database.BackupDirectory!).ConfigureAwait(false);
            exitCode = exitCode2;

            // The timestamp is saved only on success, so a failed backup is tried again on the
            // next snapshot tick. It is saved in round-trip "O" format.
            if (exitCode == 0)
            {
                await mongoDbManager.SaveSettingAsync(CustomerId!, new Setting()
                {
                    SettingName = $"{SettingNameEnum.LastInvocationTimeOfBackupMongoDatabase}",
                    SettingValue = $"{DateTime.UtcNow:O}",
                }).ConfigureAwait(false);
            }
        }

        return exitCode;
    }

    private static async Task<(int exitCode, string output)> BackupDatabase(string backupDirectory)
    {
        // A null, empty or whitespace directory from preferences falls back to a fixed default
        // folder.
        if (string.IsNullOrWhiteSpace(backupDirectory))
        {
            backupDirectory = @"C:\MongoDbBackups\";
        }

        var (exitCode, output) = await MongoDbManager.BackupDatabase(backupDirectory, CustomerId!).ConfigureAwait(false);
        return (exitCode, output);
    }
}
