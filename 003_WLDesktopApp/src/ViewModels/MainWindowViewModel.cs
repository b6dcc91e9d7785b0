/*
 * Hosts the main window's startup and lifetime logic. On launch it reads the setup file, or runs a
 * first-time wizard that installs or locates a MongoDB server and can migrate older SQL data. It
 * then connects, prepares customer data and starts background tasks once a login message arrives.
 * Most of its work is driven by messenger registrations made in the constructor, and the
 * connection details are held in static fields that read and write the setup file. Setup-file
 * writes are gated by okToWriteSetupFile, so they are blocked during the wizard until it succeeds.
 * A one-shot timer re-arms itself to check for a newer version every day, and backups can be
 * zipped and uploaded over FTP.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using FluentFTP;

using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;

using MongoDB.Bson.Serialization;
using MongoDB.Driver;

using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json.Serialization;
using System.Timers;
using System.Web;
using System.Windows;
using System.Windows.Controls;

using WLDesktopApp.Helpers;
using WLDesktopApp.ViewModels;
using WLDesktopApp.WpfUserControls;

using WLDesktopBackgroundServices;
using WLDesktopSharedStartup;

using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

using Version = System.Version;
using Timer = System.Timers.Timer;
using Path = System.IO.Path;
using Microsoft.Web.WebView2.Wpf;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using System.Collections.Generic;


namespace WLDesktopApp.ViewModels;

[SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
public partial class MainWindowViewModel : BaseViewModel
{
    /// <summary>
    /// Banner shown while IsInFirstTimeSetupMode is true; the ClearMessage handler restores it
    /// instead of clearing, so it stays visible until setup ends.
    /// </summary>
    private const string ImportingDataConst = "Importing your data from eBay. This may take a long time depending on much data needs to be imported. Some options may not work correctly while data is being imported. This message will automatically disappear once data import is completed. Please be patient.";
    /// <summary>
    /// Exit code returned by MongoDbManager.BackupDatabase when a backup is refused; in that case
    /// the second tuple item holds the error text instead of a file name.
    /// </summary>
    private const int BackupAllowdOnlyOnServerComputer = -100;

    /// <summary>
    /// Set once by SetupEnvironment; apostrophes and any domain prefix are already removed.
    /// </summary>
    private static string WindowsUserName = string.Empty;
    internal static string AppVersionString = string.Empty;
    /// <summary>
    /// Connection and identity settings loaded by ReadSetupFileAsync and saved by
    /// WriteSetupFileAsync; they are static so the static read, write and install helpers can share
    /// them.
    /// </summary>
    private static string ComputerName { get; set; } = default!;
    private static string InstanceName { get; set; } = default!;
    private static string SqlDatabaseName { get; set; } = default!;
    private static bool IsNtAuthentication { get; set; }
    private static string Username { get; set; } = default!;
    private static string Password { get; set; } = default!;
    private static bool IsDbInCloud { get; set; }
    private static string MongoDbConnectionString { get; set; } = default!;
    private static string MongoDbName { get; set; } = default!;
    private static string CustomerId { get; set; } = string.Empty;
    private static string EmployeeCustomerId { get; set; } = string.Empty;

    /// <summary>
    /// Set only by the /pfn= command-line switch; when empty, GetSetupFileName falls back to a file
    /// under the user profile.
    /// </summary>
    private static string SetupFileName = default!;
    private static RunTimeEnvironmentEnum RunTimeEnvironment;
    private static bool IsDebugModeEnabled;
    private static bool ProcessQueueEntriesInDebug;
    private static SubscriptionLevelEnum OverrideSubscriptionLevel;
    private static bool IgnoreTrial;

    /// <summary>
    /// Filled from the executing assembly version and compared against the server's version in
    /// OnCheckVersion.
    /// </summary>
    private static int MajorVersion;
    private static int MinorVersion;
    private static int BuildVersion;

    /// <summary>
    /// Mirrors the last IsInInitialSetupMessage value; the handler only acts when the value
    /// actually changes.
    /// </summary>
    private static bool IsInFirstTimeSetupMode;
    /// <summary>
    /// Cleared while the first-time wizard runs so that a login during setup cannot write a partial
    /// setup file; set back to true only after setup succeeds.
    /// </summary>
    private static bool okToWriteSetupFile = true;
    /// <summary>
    /// Fixed date shown in the window title next to the version.
    /// </summary>
    private readonly DateTime releaseDate = new(2024, 4, 23);

    /// <summary>
    /// Collection that AddMongoService adds the database manager to before rebuilding
    /// serviceProvider from it.
    /// </summary>
    internal IServiceCollection Services { get; set; }

    private static ILoggerFactory loggerFactory = default!;
    private static ILogger<MainWindowViewModel> logger = default!;

    private string mySqlConnectionString = default!;

    private MongoDbManager mongoDbManager = default!;


    [ObservableProperty]
    [NotNull]
    private string mainWindowTitle = string.Empty;

    [ObservableProperty]
    private UserControl? currentView;

    [ObservableProperty]
    private bool isUserControlVisible;
    /// <summary>
    /// Ensures HandleUserLogin does its work once per run even if several login messages arrive.
    /// </summary>
    private bool isUserLoginProcessed;
    /// <summary>
    /// Serializes login handling so two concurrent login messages cannot both pass the
    /// isUserLoginProcessed check.
    /// </summary>
    private readonly static SemaphoreLocker locker = new();

    /// <summary>
    /// Created on first login; later used to reset the queue timer and stopped on dispose.
    /// </summary>
    private WLBackgroundServiceImpl? svcImpl;

    /// <summary>
    /// One-shot timer whose handler stretches its interval to one day, turning it into a daily
    /// check.
    /// </summary>
    private static Timer checkVersionTimer = default!;


    private IConfiguration Configuration { get; }

    [SuppressMessage("Major Code Smell", "S2696:Instance members should not write to \"static\" fields", Justification = "<Pending>")]
    public MainWindowViewModel(IServiceProvider sp, IConfiguration configuration)
    {
        // The first provider given by the host; AddMongoService later replaces it with one built
        // from Services.
        serviceProvider = sp;
        Configuration = configuration;
        loggerFactory = serviceProvider.GetService<ILoggerFactory>()!;
        // The logger is static and shared with static helpers such as ReadSetupFileAsync.
        logger = loggerFactory?.CreateLogger<MainWindowViewModel>()!;
        SharedAppState.SetLogger(logger);
        // Runs synchronously, so construction blocks until any WebView2 installer exits.
        InstallWebView2IfNeeded();
        RegisterMessageHandlers();
    }


    private void RegisterMessageHandlers()
    {
        // The weak-reference messenger does not keep this view model alive; handlers stop when it
        // is collected.
        WeakReferenceMessenger.Default.Register<ExceptionOccurredMessage>(this, OnExceptionOccurred);
        WeakReferenceMessenger.Default.Register<CheckVersionMessage>(this, async (r, m) => await OnCheckVersion().ConfigureAwait(false));
        WeakReferenceMessenger.Default.Register<IsInInitialSetupMessage>(this, (r, m) =>
        {
            // Acts only on a real change, so repeated messages with the same value do not wipe a
            // newer message on screen.
            if (IsInFirstTimeSetupMode != m.IsInInitialSetup)
            {
                IsInFirstTimeSetupMode = m.IsInInitialSetup;
                if (m.IsInInitialSetup)
                {
                    Message = new InfoMessageType(ImportingDataConst);
                }
                else
                {
                    Message = null;
                }
            }
        });
        WeakReferenceMessenger.Default.Register<ClearMessageMessage>(this, (r, m) =>
        {
            // Clearing while data is still importing restores the import banner rather than
            // leaving the status area empty.
            if (IsInFirstTimeSetupMode)
            {
                Message = new InfoMessageType(ImportingDataConst);
            }
            else
            {
                Message = null;
            }
        });
        WeakReferenceMessenger.Default.Register<InfoMessageType>(this, (r, m) => { Message = m; });
        WeakReferenceMessenger.Default.Register<WarningMessageType>(this, (r, m) => { Message = m; });
        WeakReferenceMessenger.Default.Register<ErrorMessageType>(this, (r, m) => { Message = m; });
        WeakReferenceMessenger.Default.Register<UserLoggedInMessage>(this, async (r, m) =>
        {
            // LockAsync runs HandleUserLogin under the shared semaphore, so logins are processed
            // one at a time.
            await locker.LockAsync(async () => await HandleUserLogin().ConfigureAwait(false)).ConfigureAwait(false);
        });
        // Any change to the account list puts the app back into setup mode; the message is handled
        // by the IsInInitialSetupMessage handler above, which shows the import banner.
        WeakReferenceMessenger.Default.Register<ListOfeBayAccountsChangedMessage>(this, (r, m) =>
        {
            IsInInitialSetupMessage isInInitialSetupMessage = new(true);
            WeakReferenceMessenger.Default.Send(isInInitialSetupMessage);
        });
        WeakReferenceMessenger.Default.Register<ListOfSitesChangedMessage>(this, async (r, m) =>
        {
            // Policies are refreshed in setup mode first; queue entries for a newly added site are
            // inserted only when the message names one.
            var autoRunRefreshPoliciesForCustomer = serviceProvider.GetRequiredService<AutoRunRefreshPoliciesForCustomer>();
            DesktopContext context = DesktopContext.CreateFor(SharedAppState.CustomerId);
            context.IsInInitialSetup = true;
            await autoRunRefreshPoliciesForCustomer.RunAsync(context).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(m.SiteAdded))
            {
                await InsertDefaultSystemQueueEntries(m.SiteAdded).ConfigureAwait(false);
            }
        });
        WeakReferenceMessenger.Default.Register<SendDatabaseToServerMessage>(this, async (r, m) => await UploadDatabaseToServer().ConfigureAwait(false));
        WeakReferenceMessenger.Default.Register<RestoreDatabaseMessage>(this, async (r, m) => await RestoreDatabase().ConfigureAwait(false));
        // Saving a queue message shortens the wait before the background service next processes
        // the queue; nothing happens before the first login creates svcImpl.
        WeakReferenceMessenger.Default.Register<QueueMessageSavedMessage>(this, (r, m) =>
        {
            svcImpl?.ResetProcessQueueMessagesTimer();
        });
    }


    private void OnExceptionOccurred(object recipient, ExceptionOccurredMessage message)
    {
        // The message text is used as a log template, with message.Data supplying its arguments.
        logger?.LogError(message.Ex, message.Message, message.Data);
    }

    [SuppressMessage("Usage", "CA1031:Do not catch general exception types", Justification = "<Pending>")]
    private static async Task OnCheckVersion()
    {
        try
        {
            var mustUpdate = false;
            string? versionInfoString = null;

            ApiResponse apiResponse = await SharedAppState.ApiHelperForFrontEnd.GetVersionInfo().ConfigureAwait(false);
            // Only a 200 response is parsed; any other status leaves mustUpdate false, so no
            // prompt appears.
            if (apiResponse != null && apiResponse.StatusCode == 200)
            {
                WLVersionInfo? versionInfo = JTokenToDotNetObject.Convert<WLVersionInfo>(apiResponse);
                if (versionInfo != null)
                {
                    versionInfoString = $"{versionInfo.MajorVersion}.{versionInfo.MinorVersion}.{versionInfo.BuildVersion}";
                    if (versionInfo.MajorVersion > MajorVersion)
                    {
                        mustUpdate = true;
                    }
                    else if (versionInfo.MajorVersion == MajorVersion && versionInfo.MinorVersion > MinorVersion)
                    {
                        mustUpdate = true;
                    }
                    else if (versionInfo.MajorVersion == MajorVersion && versionInfo.MinorVersion == MinorVersion && versionInfo.BuildVersion > BuildVersion)
                    {
                        mustUpdate = true;
                    }
                }
            }

            if (mustUpdate)
            {
                MessageBox.Show("An updated version " + versionInfoString + " is available. Please download the updated installer from https://www.vendor.example and run the installer to update DordaNix", "Version Upgrade", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }
        catch (Exception)
        {

        }
    }

    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    private async Task HandleUserLogin()
    {
        if (!string.IsNullOrWhiteSpace(SharedAppState.CustomerId) && !isUserLoginProcessed)
        {
            if (CustomerId != SharedAppState.CustomerId)
            {
                CustomerId = SharedAppState.CustomerId;
                await WriteSetupFileAsync().ConfigureAwait(false);
            }
            logger?.LogInformation("User Login message received for CustomerId: {CustomerId}", SharedAppState.CustomerId);
            // Set before the awaited database calls, so a later message will not repeat the work
            // even if one of them throws.
            isUserLoginProcessed = true;
            await mongoDbManager.SaveCustomerAsync(SharedAppState.WLSharedApiService.Customer!).ConfigureAwait(false);
            await mongoDbManager.InsertAllSystemDescriptionTemplateTags().ConfigureAwait(false);
            await mongoDbManager.InsertAllSystemInvoiceTemplates().ConfigureAwait(false);
            await mongoDbManager.InsertAllSystemInvoiceTemplateTags().ConfigureAwait(false);

            WLBackgroundServiceImpl.CustomerId = CustomerId;
            WLBackgroundServiceImpl.IsDatabaseOnLocalComputer = SharedAppState.IsDatabaseOnLocalComputer;
            svcImpl = new WLBackgroundServiceImpl(serviceProvider, mongoDbManager);
            await svcImpl.StartAllTasks().ConfigureAwait(false);
        }
    }


    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    internal async Task StartInitializeAsync()
    {
        Message = new InfoMessageType("Initializing. Please wait...");
        mySqlConnectionString = Configuration.GetValue<string>("MySqlConnectionString");
        BaseModel.RegisterClassMaps();
        SetupEnvironment();
        SetWindowTitle();
        ReadCommandLineParameters();

        if (await IsFirstRunOnLocalMachine().ConfigureAwait(false))
        {
            // Blocks setup-file writes until the wizard finishes successfully.
            okToWriteSetupFile = false;
            Message = new InfoMessageType("Launcing first time setup wizard. Please wait...");
            GetDatabaseConnectionInfoFromUser();
        }
        else
        {
            await ProceedNormallyAsync().ConfigureAwait(false);
        }
    }


    /// <summary>
    /// Registers and starts the background Windows service through sc.exe. The service is passed
    /// the same setup file path through /pfn= so it reads the same settings. A "create" or "start"
    /// failure throws, except for the two exit codes noted below, which mean the service already
    /// exists or is already running.
    /// </summary>
    private static void InstallBackgroundService()
    {
        string setupFileName = GetSetupFileName();

        string serviceName = "WLDesktopBackgroundServices";

        string displayName = "DordaNix Desktop App Background Services";

        string assemblyLocation = Assembly.GetEntryAssembly()!.Location;
        assemblyLocation = Path.GetDirectoryName(assemblyLocation)!;
        string arguments;

        // sc.exe needs the space after each "name=" option; the quoted binpath keeps the
        // executable path and its /pfn argument together as one value.
        arguments = $"create {serviceName} start= auto binpath= \"{assemblyLocation}\\WLDesktopBackgroundServices.exe /pfn={setupFileName}\" displayname= \"{displayName}\"";
        Process srvcProcess = Process.Start("sc", arguments);
        srvcProcess.WaitForExit();

        if (srvcProcess.ExitCode != 0 && srvcProcess.ExitCode != 1073)
        {
            // 1073 is The specified service already exists.
            throw new Exception($"Could not install Background Service, exit code: {srvcProcess.ExitCode}");
        }

        arguments = $"start {serviceName}";
        srvcProcess = Process.Start("sc", arguments);
        srvcProcess.WaitForExit();

        if (srvcProcess.ExitCode != 0 && srvcProcess.ExitCode != 1056)
        {
            // 1056 is An instance of the service is already running.
            throw new Exception($"Could not start Background Service, exit code: {srvcProcess.ExitCode}");
        }
    }


    private void SetWindowTitle()
    {
        MainWindowTitle = $"DordaNix Desktop App ver. {AppVersionString}, Release date: {releaseDate:dd MMM yyyy}";
        if (!string.IsNullOrWhiteSpace(MongoDbConnectionString))
        {
            string hostPart = MongoDbConnectionString.Replace("mongodb://", "");
            int slashIndex = hostPart.IndexOf("/");
            if (slashIndex != -1)
            {
                hostPart = hostPart.Substring(0, slashIndex);
            }
            MainWindowTitle = $"{MainWindowTitle}, Host: {hostPart}, Database Name: {MongoDbName}";
        }
    }


    /// <summary>
    /// Creates the database manager and registers it as a singleton, then rebuilds serviceProvider
    /// so that later GetService&lt;IDbManager&gt; calls resolve this instance. Services resolved
    /// from the earlier provider are not shared with the new one.
    /// </summary>
    private void AddMongoService(string mongoConnectionString, string databaseName)
    {
        ApiCredentials apiCredentials = ApiCredentials.FromConfig(Configuration);
        IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer = serviceProvider.GetService<IStringLocalizer<WLWebApp.Resources.LocalizedMessages>>()!;
        WeakReferenceMessenger.Default.Send(new InfoMessageType("Connecting to database..."));

        mongoDbManager = new MongoDbManager(mongoConnectionString, databaseName, localizer,
            apiCredentials, isDesktop: true, loggerFactory: loggerFactory);
        Services.AddSingleton<IDbManager>(mongoDbManager);
        serviceProvider = Services.BuildServiceProvider();
    }

    [SuppressMessage("Minor Bug", "S1215:\"GC.Collect\" should not be called", Justification = "<Pending>")]
    [SuppressMessage("Performance", "CA1806:Do not ignore method results", Justification = "<Pending>")]
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    private async Task ProceedNormallyAsync()
    {
        SetWindowTitle();
        MongoDbManager.AddMongoBinPathToSystemPath();
        // Loads the settings again so that values just written by the wizard are used.
        await ReadSetupFileAsync().ConfigureAwait(false);

        // Parsed before connecting so the error box can name the server; a malformed connection
        // string throws here, before the try block.
        MongoServerAddress serverAddress = new MongoUrlBuilder(MongoDbConnectionString).Server;

        try
        {
            AddMongoService(MongoDbConnectionString, MongoDbName);

        }
        catch (Exception e)
        {
            logger?.LogError(e, e.Message);
            string setupFileName = GetSetupFileName();
            MessageBox.Show($"Could not connect to database: {MongoDbName} on server: {serverAddress}. If you renamed the server, make sure to edit the MongoConnectionString to reflect the new name in file: '{setupFileName}'", "Application will now shut down", MessageBoxButton.OK, MessageBoxImage.Error);
            // Rethrown after the message box so startup stops instead of running without a
            // database.
            throw;
        }

        IDbManager db = serviceProvider.GetService<IDbManager>()!;


        SharedAppState.CustomerId = string.IsNullOrWhiteSpace(CustomerId) ? string.Empty : CustomerId;
        SharedAppState.EmployeeCustomerId = string.IsNullOrWhiteSpace(EmployeeCustomerId) ? string.Empty : EmployeeCustomerId;

        SharedAppState.WLVersionInUse = AppVersionString;

        try
        {
            // Resolving the shared state forces its construction now; failures are logged and
            // startup carries on.
            serviceProvider.GetService<SharedAppState>();
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, ex.Message);
        }

        serverAddress = new MongoUrlBuilder(MongoDbConnectionString).Server;

        SharedAppState.IsDatabaseOnLocalComputer = UtilsType.IsLocalComputer(serverAddress.Host);
        // Indexes are created only when the database runs on this computer, so remote clients do
        // not rebuild indexes on a shared server.
        if (UtilsType.IsLocalComputer(serverAddress.Host) && !string.IsNullOrWhiteSpace(SharedAppState.CustomerId))
        {
            ((MongoDbManager)db).CreateAllIndexes(SharedAppState.CustomerId);
        }

        if (!string.IsNullOrWhiteSpace(SharedAppState.CustomerId))
        {
            List<WLFulfillmentPolicy> wlFulfillmentPolicies = await db.GetAllWLFulfillmentPolicies(SharedAppState.CustomerId).ConfigureAwait(false);
            // With no stored fulfillment policies, the collection is dropped and reloaded from the
            // API, and the reload is recorded under a new activity log id.
            if (wlFulfillmentPolicies == null || wlFulfillmentPolicies.Count == 0)
            {
                await MongoDbManager.DeleteCollection(MongoCollectionNames.WLFulfillmentPolicy).ConfigureAwait(false);
                ActivityLog activityLog = new ActivityLog(ActivityTypeEnum.AutoReloadPolicies, SharedAppState.CustomerId);
                await SharedAppState.WLSharedApiService.RefreshBusinessPoliciesAsync(
                    SharedAppState.CustomerId!,
                    UtilsType.DetermineRunTimeEnvironmentForCustomer(SharedAppState.CustomerId!),
                    activityLog.id).ConfigureAwait(false);
                await db.SaveActivityLog(activityLog).ConfigureAwait(false);
            }

            string versionInDb = await ((MongoDbManager)db).GetWLVersionAsync(SharedAppState.CustomerId).ConfigureAwait(false);
            // VersionChanged is set only when an older version was stored, so a first run with an
            // empty stored value records the version without flagging a change. For example,
            // stored "01.02.03" against current "01.02.04" saves the new value and flags it.
            if (string.IsNullOrWhiteSpace(versionInDb) || versionInDb != AppVersionString)
            {
                await ((MongoDbManager)db).SaveWLVersionAsync(SharedAppState.CustomerId, AppVersionString).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(versionInDb))
                {
                    SharedAppState.VersionChanged = true;
                }
            }

            // Messages left mid-processing by an earlier run are put back in the queue so
            // background tasks pick them up again.
            await ((MongoDbManager)db).ResetMessageStatusToQueuedAsync(SharedAppState.CustomerId).ConfigureAwait(false);

            (bool isInInitialSetup, HashSet<string> messageIds) result = await ((MongoDbManager)db).IsInInitialSetup(SharedAppState.CustomerId).ConfigureAwait(false);
            WeakReferenceMessenger.Default.Send(new IsInInitialSetupMessage(result.isInInitialSetup));

            Setting? setting = await db.GetSettingByNameAsync(SharedAppState.CustomerId, SettingNameEnum.LastVersionCheckCompletedOnUtc).ConfigureAwait(false);
            // Seeds the last-check setting with DateTime.MinValue in round-trip format, so the
            // first comparison treats a check as long overdue.
            if (setting == null)
            {
                await db.SaveSettingAsync(SharedAppState.CustomerId, new Setting()
                {
                    SettingName = $"{SettingNameEnum.LastVersionCheckCompletedOnUtc}",
                    SettingValue = $"{DateTime.MinValue:O}"
                }).ConfigureAwait(false);
            }
            // The first version check fires about one second later and then daily.
            CreateTimerForVersionCheck();
        }

        Message = null;
        WeakReferenceMessenger.Default.Send(new CompleteInitializationMessage());
        return;
    }



    /// <summary>
    /// Clears any current view, then builds the wizard control on the UI thread as WPF requires.
    /// Data migration is offered only when the setup file named an older SQL database.
    /// </summary>
    private void GetDatabaseConnectionInfoFromUser()
    {
        if (CurrentView != null)
        {
            CurrentView = null;
        }
        var viewModel = serviceProvider.GetService<GetDatabaseConnectionInfoViewModel>()!;
        viewModel.CanMigrateData = !string.IsNullOrWhiteSpace(SqlDatabaseName);
        Application.Current.Dispatcher.Invoke(() => { CurrentView = new GetDatabaseConnectionInfoUserControl(viewModel); });
        IsUserControlVisible = true;
        Message = null;
    }


    [SuppressMessage("Performance", "U2U1007:SyncOverAsync", Justification = "<Pending>")]
    [SuppressMessage("Usage", "CA1031:Do not catch general exception types", Justification = "<Pending>")]
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    internal async Task OnContinueFirstTimeSetupMessage(object recipient, ContinueFirstTimeSetupMessage message)
    {
        string? errorMessage = null;
        // Hides the wizard page, then waits briefly so the UI can update before long blocking work
        // starts.
        await Task.Run(() => WeakReferenceMessenger.Default.Send(new HidePageMessage(true))).ConfigureAwait(false);
        await Task.Delay(100);

        try
        {
            if (message.InstallDbLocally)
            {
                if (!MongoDbManager.IsMongoSvcInstalled())
                {
                    // first install mongo and its tools
                    errorMessage = await InstallMongoAndTools().ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        Message = new ErrorMessageType(errorMessage);
                        // This return and the ones below still run finally, which sees
                        // errorMessage and shuts the app down.
                        return;
                    }
                }

                // it is already installed and running, or we just installed it and started it

                string mongoHost = "localhost";

                // A local install always uses this fixed host, port and database name.
                MongoDbConnectionString = $"mongodb://{mongoHost}:{27017}/";
                MongoDbName = "DordaNix";
                if (MongoDbManager.IsMongoDbServiceRunning())
                {
                    try
                    {
                        logger?.LogInformation("Creating admin user in mongo db: {MongoDbName}", MongoDbName);
                        MongoDbManager.CreateAdminUser();
                        logger?.LogInformation("Aadmin user in mongo db: {MongoDbName} successfully created.", MongoDbName);
                        logger?.LogInformation("Trying to open mongodb port...");
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        logger?.LogError(e.Message, e);
                        return;
                    }
                }
                else
                {
                    errorMessage = "Mongo Db service is not running. Please start 'MongoDb Server' service first.";
                    logger?.LogError(errorMessage);
                    return;
                }
            }
            else
            {
                MongoDbConnectionString = $"mongodb://{message.RemoteComputerName}:{message.RemoteComputerPort}/";
                MongoDbName = message.DatabaseName;
            }

            SetWindowTitle();
            string? customerId = null;
            if (!string.IsNullOrWhiteSpace(SqlDatabaseName))
            {
                if (message.IsDataMigrationEnabled)
                {
                    Message = new InfoMessageType("Migrating your data. This may take a long time depending on how much data you had. Please be patient...");
                    DataMigrator dm = serviceProvider.GetRequiredService<DataMigrator>();
                    logger?.LogInformation("Migrating sql database: {SqlDatabaseName} to mongo: {MongoDbConnectionString}", SqlDatabaseName, MongoDbConnectionString);
                    (MongoDbName, customerId, errorMessage) = await dm.MigrateData(ComputerName, InstanceName, SqlDatabaseName, IsNtAuthentication, Username, Password, MongoDbConnectionString).ConfigureAwait(false);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        Message = new ErrorMessageType(errorMessage);
                        return;
                    }
                }
                else
                {
                    // Without migration, only the customer id is taken from the old SQL settings.
                    customerId = await DataMigrator.GetCustomerIdFromSettings(SqlDatabaseName).ConfigureAwait(false);
                }
            }

            // An id is only set when one was found, so an id already in shared state is kept
            // otherwise.
            if (!string.IsNullOrWhiteSpace(customerId))
            {
                SharedAppState.CustomerId = customerId;
            }
        }
        catch (Exception ex)
        {
            errorMessage = ex.Message;
            logger?.LogError(ex, ex.Message);
        }
        finally
        {
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                okToWriteSetupFile = true;

                Message = new InfoMessageType("Writing setup file. Please wait...");
                await WriteSetupFileAsync().ConfigureAwait(false);

                Message = new InfoMessageType("Launching the application. Please wait...");
                await ProceedNormallyAsync().ConfigureAwait(false);
            }
            else
            {
                // Setup cannot be retried in this run; the thrown exception ends startup after the
                // user sees the reason.
                MessageBox.Show(errorMessage, "Application will now shutdown.", MessageBoxButton.OK, MessageBoxImage.Error);
                throw new Exception("First time setup failed.");
            }
        }
    }

    /// <summary>
    /// Returns null on success, or an error text to show. It requires an administrator session,
    /// then installs the server and then the tools, stopping at the first non-zero exit code.
    /// </summary>
    private async Task<string?> InstallMongoAndTools()
    {
        if (!UtilsType.IsAdministrator())
        {
            return "First time, you must login to windows as an administrator to run the program";
        }

        Message = new InfoMessageType("Installing Database services. Please wait...");
        int exitcode = await MongoDbManager.InstallMongo().ConfigureAwait(false);
        if (exitcode != 0)
        {
            return $"Mongo Db installation failed. Exit code: {exitcode}";
        }

        Message = new InfoMessageType("Installing Database tools. Please wait...");
        exitcode = await MongoDbManager.InstallMongoTools().ConfigureAwait(false);
        if (exitcode != 0)
        {
            return $"Mongo Database Tools installation failed. Exit code: {exitcode}";
        }

        return null;
    }

    [SuppressMessage("Reliability", "CA2017:Parameter count mismatch", Justification = "<Pending>")]
    private static void SetupEnvironment()
    {
        // Reads the running assembly version into the three static parts and builds a two-digit
        // padded string. For example, 1.2.3 becomes "01.02.03". That string is what gets stored
        // and compared in the database.
        WindowsUserName = GetWindowsUserName();

        Version? version = Assembly.GetExecutingAssembly().GetName().Version;
        if (version != null)
        {
            MajorVersion = version.Major;
            MinorVersion = version.Minor;
            BuildVersion = version.Build;
        }
        AppVersionString = MajorVersion.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0') + "." + MinorVersion.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0') + "." + BuildVersion.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
    }


    private static string GetWindowsUserName()
    {
        string userName = WindowsIdentity.GetCurrent().Name;
        while (userName.Contains('\\'))
        {
            userName = userName[(userName.IndexOf("\\", StringComparison.Ordinal) + 1)..];
        }
        if (string.IsNullOrWhiteSpace(userName))
        {
            userName = "WLUser";
        }

        userName = userName.Replace("'", "");

        return userName;
    }


    /// <summary>
    /// Switches are matched whole and case-insensitively, and unknown arguments are ignored. When
    /// several subscription switches are given, the last one wins. The environment is reset to
    /// Production before the loop, so it is Sandbox only when /sandbox is present.
    /// </summary>
    private static void ReadCommandLineParameters()
    {
        string[] arguments = Environment.GetCommandLineArgs();
        RunTimeEnvironment = RunTimeEnvironmentEnum.Production;
        foreach (string arg in arguments)
        {
            if (arg.Equals("/sandbox", StringComparison.CurrentCultureIgnoreCase))
            {
                RunTimeEnvironment = RunTimeEnvironmentEnum.Sandbox;
            }
            else if (arg.Equals("/debug", StringComparison.CurrentCultureIgnoreCase))
            {
                IsDebugModeEnabled = true;
            }
            else if (arg.Equals("/pqe", StringComparison.CurrentCultureIgnoreCase))
            {
                ProcessQueueEntriesInDebug = true;
            }
            else if (arg.Equals("/freepack", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.FreePack;
            }
            else if (arg.Equals("/beginner", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Beginner;
            }
            else if (arg.Equals("/bronze", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Bronze;
            }
            else if (arg.Equals("/silver", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Silver;
            }
            else if (arg.Equals("/gold", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Gold;
            }
            else if (arg.Equals("/platinum", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Platinum;
            }
            else if (arg.Equals("/diamond", StringComparison.CurrentCultureIgnoreCase))
            {
                OverrideSubscriptionLevel = SubscriptionLevelEnum.Diamond;
            }
            else if (arg.StartsWith("/pfn=", StringComparison.CurrentCultureIgnoreCase))
            {
                // Everything after the prefix is the setup file path; it is not checked for
                // existence here.
                SetupFileName = arg.Replace("/pfn=", "");
            }
            else if (arg.Equals("/IgnoreTrial", StringComparison.CurrentCultureIgnoreCase))
            {
                IgnoreTrial = true;
            }
        }
        // If environment is set to development, enable debug mode
        if (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") == "Development")
        {
            IsDebugModeEnabled = true;
        }
    }


    /// <summary>
    /// Counts as a first run when the setup file is missing or has no MongoDB connection string.
    /// Reading the file here also loads all of its settings into the static fields.
    /// </summary>
    private static async Task<bool> IsFirstRunOnLocalMachine()
    {
        if (File.Exists(GetSetupFileName()))
        {
            await ReadSetupFileAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(MongoDbConnectionString))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// The /pfn= path wins; otherwise the file sits in a fixed folder under the current user's
    /// profile.
    /// </summary>
    private static string GetSetupFileName()
    {
        string setupFileName;
        if (string.IsNullOrWhiteSpace(SetupFileName))
        {
            setupFileName = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            setupFileName = Path.Combine(setupFileName, @"DordaNix\WLSetup.properties");
        }
        else
        {
            setupFileName = SetupFileName;
        }
        return setupFileName;
    }

    private static async Task ReadSetupFileAsync()
    {
        string setupFileName = GetSetupFileName();
        logger?.LogInformation("Reading setup file name: {setupFileName}", setupFileName);

        string[] lines = await File.ReadAllLinesAsync(setupFileName).ConfigureAwait(false);
        foreach (string line in lines)
        {
            int index = line.IndexOf("=", StringComparison.Ordinal);
            if (index < 0)
                continue;

            string[] words = { line[0..index], line[(index + 1)..] };
            string key = words[0] + "=";
            if (key.Equals("ComputerName=", StringComparison.CurrentCultureIgnoreCase))
            {
                ComputerName = words[1];
            }
            else if (key.Equals("InstanceName=", StringComparison.CurrentCultureIgnoreCase))
            {
                InstanceName = words[1];
            }
            else if (key.Equals("IsNTAuthentication=", StringComparison.CurrentCultureIgnoreCase))
            {
                IsNtAuthentication = bool.Parse(words[1]);
            }
            else if (key.Equals("Username=", StringComparison.CurrentCultureIgnoreCase))
            {
                Username = words[1];
            }
            else if (key.Equals("Password=", StringComparison.CurrentCultureIgnoreCase))
            {
                Password = words[1];
            }
            else if (key.Equals("DatabaseName=", StringComparison.CurrentCultureIgnoreCase))
            {
                SqlDatabaseName = words[1];
            }
            else if (key.Equals("IsDbInCloud=", StringComparison.CurrentCultureIgnoreCase))
            {
                IsDbInCloud = bool.Parse(words[1]);
            }
            else if (key.Equals("MongoConnectionString=", StringComparison.CurrentCultureIgnoreCase))
            {
                MongoDbConnectionString = words[1];
            }
            else if (key.Equals("MongoDatabaseName=", StringComparison.CurrentCultureIgnoreCase))
            {
                MongoDbName = words[1];
            }
            else if (key.Equals("CustomerId=", StringComparison.CurrentCultureIgnoreCase))
            {
                CustomerId = words[1];
            }
            else if (key.Equals("EmployeeCustomerId=", StringComparison.CurrentCultureIgnoreCase))
            {
                EmployeeCustomerId = words[1];
            }
        }
    }

    /// <summary>
    /// Rewrites the whole setup file from the static fields and does nothing while
    /// okToWriteSetupFile is false. The SQL server lines are written only when ComputerName is set.
    /// The customer ids are taken from shared state rather than from the static copies. The folder
    /// is created first so a first write succeeds.
    /// </summary>
    internal static async Task WriteSetupFileAsync()
    {
        if (!okToWriteSetupFile) return;

        string setupFileName = GetSetupFileName();

        List<string> lines = new List<string>();
        string line;
        if (!string.IsNullOrWhiteSpace(ComputerName))
        {
            line = "ComputerName=" + ComputerName;
            lines.Add(line);
            line = "InstanceName=" + InstanceName;
            lines.Add(line);
            line = $"{"IsNTAuthentication="}{IsNtAuthentication}";
            lines.Add(line);
            line = "Username=" + Username;
            lines.Add(line);
            line = "Password=" + Password;
            lines.Add(line);
        }
        line = "DatabaseName=" + SqlDatabaseName;
        lines.Add(line);

        line = "MongoConnectionString=" + MongoDbConnectionString;
        lines.Add(line);
        line = "MongoDatabaseName=" + MongoDbName;
        lines.Add(line);

        line = "CustomerId=" + SharedAppState.CustomerId;
        lines.Add(line);
        line = "EmployeeCustomerId=" + SharedAppState.EmployeeCustomerId;
        lines.Add(line);

        Directory.CreateDirectory(Path.GetDirectoryName(setupFileName)!);
        await File.WriteAllLinesAsync(setupFileName, lines.ToArray()).ConfigureAwait(false);
    }

    /// <summary>
    /// Replaces the current view with the eBay login control, built on the UI thread, and clears
    /// the status message.
    /// </summary>
    internal void ShoweBayLoginPage(string loginUrl)
    {
        if (CurrentView != null)
        {
            CurrentView = null;
        }
        var viewModel = serviceProvider.GetService<LoginToeBayViewModel>()!;
        viewModel.eBayLoginUrl = loginUrl;

        Application.Current.Dispatcher.Invoke(() => { CurrentView = new LoginToeBayUserControl(viewModel); });
        IsUserControlVisible = true;
        Message = null;
    }


    /// <summary>
    /// Same pattern as the eBay login page, but shows the subscription checkout page at the given
    /// session URL.
    /// </summary>
    internal void ShowCreateSubscriptionPage(string stripeSessionUrl)
    {
        if (CurrentView != null)
        {
            CurrentView = null;
        }
        var viewModel = serviceProvider.GetService<CreateStripeSubscriptionViewModel>()!;
        viewModel.StripeSessionUrl = stripeSessionUrl;

        Application.Current.Dispatcher.Invoke(() => { CurrentView = new CreateStripeSubscriptionUserControl(viewModel); });
        IsUserControlVisible = true;
        Message = null;
    }

    /// <summary>
    /// Queues the six refresh jobs a newly added site needs, all flagged as initial setup. It uses
    /// the static CustomerId and the manager created by AddMongoService, so it must not run before
    /// startup has connected.
    /// </summary>
    internal async Task InsertDefaultSystemQueueEntries(string site)
    {
        bool isInInitialSetup = true;
        await UtilsType.InsertMessage_RefresheBayDetailsForSite(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
        await UtilsType.InsertMessage_RefreshCategoriesForSite(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
        await UtilsType.InsertMessage_RefreshCategoryMappingsForSite(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
        await UtilsType.InsertMessage_RefreshCategoryFeaturesForSiteAsync(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
        await UtilsType.InsertMessage_RefreshThemesAndDesignsForSite(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
        await UtilsType.InsertMessage_RefreshItemCondtionPolicyForSite(mongoDbManager, CustomerId, true, site, isInInitialSetup).ConfigureAwait(false);
    }

    /// <summary>
    /// Restores from the latest backup. On success it tells the user and closes the main window on
    /// the UI thread, because other computers must restart against the restored data. On failure it
    /// only shows the exit code, and the tuple is returned either way.
    /// </summary>
    private async Task<(int returnCode, string errorMessage)> RestoreDatabase()
    {
        Message = new InfoMessageType("Restoring database from latest backup. Please wait...");
        (int exitCode, string outputMessage) = await MongoDbManager.RestoreDatabase().ConfigureAwait(false);

        if (exitCode == 0)
        {
            Message = new InfoMessageType("Database successfully restored. Please restart DordaNix on all computers.");
            MessageBox.Show("Database successfully restored. Please restart DordaNix on all computers.", "DordaNix will now close.", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow.Close());
        }
        else
        {
            Message = new ErrorMessageType($"Database restore failed. Exit code: {exitCode}");
        }
        return (exitCode, outputMessage);
    }

    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "<Pending>")]
    [SuppressMessage("Minor Bug", "S2219:Runtime type checking should be simplified", Justification = "<Pending>")]
    [SuppressMessage("Usage", "CA1031:Do not catch general exception types", Justification = "<Pending>")]
    private async Task<bool> UploadDatabaseToServer()
    {
        Message = new InfoMessageType("Performing database backup. Please wait...");
        Preferences sp = await mongoDbManager.GetPreferencesAsync(SharedAppState.CustomerId).ConfigureAwait(false);
        bool returnValue = false;

        (int exitCode, string backupFileName) = await MongoDbManager.BackupDatabase(sp.Database.BackupDirectory, SharedAppState.CustomerId).ConfigureAwait(false);

        if (exitCode == 0)
        {
            Message = null;
            // After a successful backup, the current UTC time is stored in round-trip format under
            // this setting name.
            await mongoDbManager.SaveSettingAsync(SharedAppState.CustomerId, new Setting()
            {
                SettingName = $"{SettingNameEnum.LastVersionCheckCompletedOnUtc}",
                SettingValue = $"{DateTime.UtcNow:O}"
            }).ConfigureAwait(false);

            Message = new InfoMessageType("Zipping database backup and sending to server. Please wait...");
            try
            {
                (returnValue, string zipFileName) = UploadFileToServer(CustomerId, backupFileName);
                if (returnValue)
                {
                    Message = new InfoMessageType("Database successfully sent to server.");
                    // The local zip is deleted only after a successful upload; the backup folder
                    // itself is kept.
                    File.Delete(zipFileName);
                }
                else
                {
                    Message = new ErrorMessageType("Could not send Database to server.");
                }
            }
            catch (Exception ex)
            {
                Message = new ErrorMessageType("An error occurred. Message: " + ex.Message);
                logger?.LogError(ex, ex.Message);
            }
        }
        else if (exitCode == BackupAllowdOnlyOnServerComputer)
        {
            Message = new ErrorMessageType(backupFileName);
        }
        else
        {
            Message = new ErrorMessageType($"Database backup failed. Exit code: {exitCode}, errorMessage: {backupFileName}");
        }
        return returnValue;
    }
    [SuppressMessage("Major Code Smell", "S2696:Instance members should not write to \"static\" fields", Justification = "<Pending>")]
    public static (bool result, string zipFilename) UploadFileToServer(string customerId, string dirName)
    {
        if (!Directory.Exists(dirName))
        {
            return (false, string.Empty);
        }
        string zipFile = dirName + "_" + customerId + ".zip";
        ZipFile.CreateFromDirectory(dirName, zipFile, CompressionLevel.SmallestSize, includeBaseDirectory: false);

        const string host = "ftp.vendor.example";
        const int port = 8890;
        var client = new FtpClient(host, port);
        client.AutoConnect();
        // Uploads to the remote root under the zip's file name, replacing any existing file, with
        // no verification; each progress report goes to ShowUploadProgress.
        client.UploadFile(zipFile, Path.GetFileName(zipFile), FtpRemoteExists.Overwrite, false, FtpVerify.None, ShowUploadProgress);

        return (true, zipFile);
    }

    private static void ShowUploadProgress(FtpProgress progress)
    {
        // Forwards the FTP progress object through the messenger so any listener can display it.
        WeakReferenceMessenger.Default.Send(progress);
    }


    [SuppressMessage("Interoperability", "CA1416:Validate platform compatibility", Justification = "<Pending>")]
    private static bool ConfirmIfWebView2IsInstalled()
    {
        bool confirm = false;
        object? value;
        if (Environment.Is64BitProcess)
        {
            var key = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            value = Microsoft.Win32.Registry.GetValue(key, "pv", null);
            if (value is null)
            {
                key = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
                value = Microsoft.Win32.Registry.GetValue(key, "pv", null);
            }
        }
        else
        {
            var key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            value = Microsoft.Win32.Registry.GetValue(key, "pv", null);
            if (value is null)
            {
                key = @"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
                value = Microsoft.Win32.Registry.GetValue(key, "pv", null);
            }
        }

        if (value != null)
        {
            string? version = value.ToString();
            if (!string.IsNullOrWhiteSpace(version) && version != "0.0.0.0")
            {
                confirm = true;
            }
        }

        return confirm;
    }

    private static void InstallWebView2IfNeeded()
    {
        if (!ConfirmIfWebView2IsInstalled())
        {
            const string installerFilename = "MicrosoftEdgeWebview2Setup.exe";
            // The installer is started by file name alone, so it is resolved from the working
            // directory or the search path; the call blocks until the installer exits.
            Process p = Process.Start(installerFilename);
            p.WaitForExit();
        }
    }


    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing)
        {
            checkVersionTimer?.Dispose();
            // Stopping the background tasks is started but not awaited; the empty continuation
            // drops its result.
            svcImpl?.StopAllTasks().ContinueWith(t => { });
        }
    }

    private void CreateTimerForVersionCheck()
    {
        // AutoReset is false, so the timer fires once; CheckVersion re-arms it.
        checkVersionTimer = new Timer(1000) { AutoReset = false };
        checkVersionTimer.Elapsed += CheckVersion;
        checkVersionTimer.Start();
    }

    private void CheckVersion(object? sender, ElapsedEventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new CheckVersionMessage());
        // Setting Interval on the stopped one-shot timer arms it again, so the next check runs one
        // day after this one.
        checkVersionTimer.Interval = TimeSpan.FromDays(1).TotalMilliseconds; // every day
    }

}
