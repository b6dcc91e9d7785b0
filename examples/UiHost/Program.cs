// UiHost stands in, on this machine only, for 003_WLDesktopApp's WPF window: WPF and its BlazorWebView cannot
// run on Linux. This Blazor Server program does the part of 003's App (App.xaml.cs), MainWindow
// (MainWindow.xaml.cs) and MainWindowViewModel (ViewModels/MainWindowViewModel.cs) that 001's screens rely
// on, and serves 003's own wwwroot/index.html with 003's own root component WLDesktopApp.wwwroot.App.
// Left out, being WPF or Windows only: the first-run database wizard (the setup file must exist), the
// WebView2 pane for the Stripe page, MessageBoxes, the version-check popup, the Windows
// event log, and database backup/restore. Not part of the product.
using System.Globalization;
using System.Reflection;
using Azure.Identity;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using MongoDB.Driver;
using MudBlazor;
using MudBlazor.Services;
using Serilog;
using Serilog.Events;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using StackExchange.Redis;
using Syncfusion.Blazor;
using Toolbelt.Blazor.Extensions.DependencyInjection;
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using WLWebApp.Resources;
using DordaNix.Library;
using DordaNix.Library.Api;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using SharedUserInterface;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using WLDesktopBackgroundServices;

namespace UiHost;

public static class Program
{
    private static string MongoDbConnectionString = string.Empty;
    private static string MongoDbName = string.Empty;
    private static string CustomerId = string.Empty;
    private static string EmployeeCustomerId = string.Empty;
    private static string SetupFileName = string.Empty;

    // The messenger holds its recipients weakly, so the recipient is kept here.
    private static readonly object messageRecipient = new();
    private static readonly SemaphoreLocker locker = new();
    private static bool isUserLoginProcessed;
    private static WLBackgroundServiceImpl? svcImpl;
    // The eBay sign-in page waiting to be shown (MainWindowViewModel.ShoweBayLoginPage); the browser side of
    // wwwroot/_framework/blazor.webview.js asks for it at /eBayLoginPane and goes there in place of the screens.
    private static string? eBayLoginUrl;
    // MainWindowViewModel.Message, which MainWindow's row 0 shows above the screens; blazor.webview.js shows it from
    // /MainWindowMessage.
    private static AbstractMessageType? windowMessage;

    public static async Task Main(string[] args)
    {
        // App.OnStartup sets en-US on the UI thread, where the BlazorWebView renders; here circuits render on pool threads.
        CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");

        // MainWindowViewModel.ReadCommandLineParameters and IsFirstRunOnLocalMachine
        SetupFileName = args.FirstOrDefault(arg => arg.StartsWith("/pfn=", StringComparison.CurrentCultureIgnoreCase))?.Replace("/pfn=", "")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DordaNix", "WLSetup.properties");
        if (!File.Exists(SetupFileName) || string.IsNullOrWhiteSpace(await ReadSetupFileAsync(SetupFileName)))
        {
            Console.Error.WriteLine($"No MongoConnectionString in setup file '{SetupFileName}': 003's first-run wizard (WPF) writes it; write it by hand (as 002's WLSetup.sample.properties) and start again.");
            Environment.Exit(1);
        }

        var builder = WebApplication.CreateBuilder(args);

        // App(): Serilog to the user's DordaNix/logs folder, then the configuration sources and the Key Vault.
        var logFileName = Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DordaNix", "logs", "WLDesktopAppLog.txt");
        builder.Host.UseSerilog((context, loggerConfiguration) => loggerConfiguration
            .MinimumLevel.Information()
            .WriteTo.File(logFileName, LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 1024 * 1024 * 1024, shared: true, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7));
        builder.Configuration
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true, reloadOnChange: true)
            .AddEnvironmentVariables()
            .AddCommandLine(args);
        builder.Configuration.AddAzureKeyVault(new Uri("https://keyvault.example/"), new ClientSecretCredential(
            SharedNonUIConstants.GetTenantId(), SharedNonUIConstants.GetClientId(), SharedNonUIConstants.GetClientSecret()));
        WLWebApiClient.SetBaseUrl(builder.Configuration.GetSection("Endpoints")["ApiEndpoint"]);

        // App(): the same registrations, less the WPF windows and view models and the event log.
        var services = builder.Services;
        services.AddStackExchangeRedisCache(options =>
            options.ConfigurationOptions = ConfigurationOptions.Parse("cache.example:6380,password=REDIS_PASSWORD_PLACEHOLDER,ssl=True,abortConnect=False"));
        services.AddLogging();
        services.AddLocalization();
        services.AddHttpClient();
        services.AddStorage();
        services.AddHotKeys2();
        services.AddMudServices(config => config.SnackbarConfiguration.PositionClass = "mud-snackbar-location-bottom-center");
        services.AddSyncfusionBlazor();
        services.AddSingleton<IStringLocalizer<LocalizedMessages>, StringLocalizer<LocalizedMessages>>();
        services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
        services.AddSingleton<ListingManager>();
        services.AddSingleton<Api>();
        services.AddSingleton<IApiHelperForFrontEnd, ApiHelperDesktop>();
        services.AddSingleton<IWLWebApiClient, WLWebApiClient>();
        services.AddSingleton<SharedAppState>();
        services.AddSingleton<CachingService>();
        services.AddTransient<ComputeFolderCountsTimerService>();
        foreach (var type in typeof(IWLQueueTriggeredAzureFunction).Assembly.GetTypes().Where(type => !type.IsAbstract
            && (type.GetInterfaces().Contains(typeof(IWLQueueTriggeredAzureFunction)) || type.GetInterfaces().Contains(typeof(IWLTimerTriggeredAzureFunction)))))
        {
            services.AddTransient(type);
        }

        // MainWindowViewModel.AddMongoService
        services.AddSingleton<IDbManager>(sp => new MongoDbManager(MongoDbConnectionString, MongoDbName,
            sp.GetRequiredService<IStringLocalizer<LocalizedMessages>>(), ApiCredentials.FromConfig(builder.Configuration),
            isDesktop: true, loggerFactory: sp.GetRequiredService<ILoggerFactory>()));

        // MainWindow.CompleteInitialization: the BlazorWebView with root component App at "#app".
        services.AddServerSideBlazor(options => options.RootComponents.RegisterForJavaScript<WLDesktopApp.wwwroot.App>("app"));
        builder.WebHost.UseStaticWebAssets();

        var app = builder.Build();
        var logger = app.Services.GetRequiredService<ILogger<SharedAppState>>();
        SharedAppState.SetLogger(logger);
        RegisterMessageHandlers(app.Services, logger);
        BaseModel.RegisterClassMaps();
        await ProceedNormallyAsync(app.Services, logger);
        app.Lifetime.ApplicationStopping.Register(() => svcImpl?.StopAllTasks().ContinueWith(t => { }));

        // 003's index.html and js/app.js from 003's own folder; _content/*, blazor.server.js and UiHost's
        // stand-in for blazor.webview.js as static web assets.
        var hostPage = new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath, "../../003_WLDesktopApp/src/wwwroot"))) };
        app.UseStaticFiles(hostPage);
        app.UseStaticFiles();
        app.MapBlazorHub();
        app.MapGet("/OAuthAcceptedCallbackUrl", (Delegate)HandleOAuthAcceptedCallbackAsync);
        app.MapGet("/MainWindowMessage", () => Results.Json(new { windowMessage?.Content, Type = windowMessage?.MessageType.ToString() }));
        app.MapGet("/eBayLoginPane", () => Interlocked.Exchange(ref eBayLoginUrl, null) is string url ? Results.Text(url) : Results.NoContent());
        app.MapFallbackToFile("index.html", hostPage);
        await app.RunAsync();
    }

    /// <summary>
    /// As LoginToeBayUserControl.Webbrowser_NavigationStarting and LoginToeBayViewModel.HandleOAuthAcceptedCallbackAsync:
    /// eBay's accept URL (registered for the RuName) hides the sign-in pane and links the account from its state
    /// and code; the browser then goes back to the accounts screen.
    /// </summary>
    private static async Task<IResult> HandleOAuthAcceptedCallbackAsync(HttpContext context)
    {
        WeakReferenceMessenger.Default.Send(new ShoweBayLoginPageMessage("") { Hide = true });
        string? state = context.Request.Query["state"], code = context.Request.Query["code"];
        try
        {
            await SharedAppState.WLSharedApiService.OAuthAcceptedCallbackUrl(state, code, null);
            UtilsType.ShowInfoMessage("eBay account successfully added/reauthorized.");
        }
        catch (Exception ex)
        {
            UtilsType.ShowErrorMessage(ex.Message);
        }
        return Results.Redirect("/ManageeBayAccounts");
    }

    /// <summary>As MainWindowViewModel.ReadSetupFileAsync; returns the Mongo connection string.</summary>
    private static async Task<string> ReadSetupFileAsync(string setupFileName)
    {
        foreach (string line in await File.ReadAllLinesAsync(setupFileName))
        {
            int index = line.IndexOf("=", StringComparison.Ordinal);
            if (index < 0) continue;
            string key = line[0..index] + "=", value = line[(index + 1)..];
            if (key.Equals("MongoConnectionString=", StringComparison.CurrentCultureIgnoreCase)) MongoDbConnectionString = value;
            else if (key.Equals("MongoDatabaseName=", StringComparison.CurrentCultureIgnoreCase)) MongoDbName = value;
            else if (key.Equals("CustomerId=", StringComparison.CurrentCultureIgnoreCase)) CustomerId = value;
            else if (key.Equals("EmployeeCustomerId=", StringComparison.CurrentCultureIgnoreCase)) EmployeeCustomerId = value;
        }
        return MongoDbConnectionString;
    }

    /// <summary>As MainWindowViewModel.ProceedNormallyAsync, less its WPF parts.</summary>
    private static async Task ProceedNormallyAsync(IServiceProvider serviceProvider, ILogger logger)
    {
        MongoDbManager.AddMongoBinPathToSystemPath();
        MongoServerAddress serverAddress = new MongoUrlBuilder(MongoDbConnectionString).Server;
        IDbManager db;
        try
        {
            db = serviceProvider.GetRequiredService<IDbManager>();
        }
        catch (Exception e)
        {
            logger.LogError(e, "Could not connect to database: {MongoDbName} on server: {serverAddress}", MongoDbName, serverAddress);
            throw;
        }

        SharedAppState.CustomerId = CustomerId;
        SharedAppState.EmployeeCustomerId = EmployeeCustomerId;
        Version version = Assembly.GetExecutingAssembly().GetName().Version!;
        string appVersionString = $"{version.Major:00}.{version.Minor:00}.{version.Build:00}";
        SharedAppState.WLVersionInUse = appVersionString;
        serviceProvider.GetService<SharedAppState>();

        SharedAppState.IsDatabaseOnLocalComputer = UtilsType.IsLocalComputer(serverAddress.Host);
        if (SharedAppState.IsDatabaseOnLocalComputer && !string.IsNullOrWhiteSpace(SharedAppState.CustomerId))
        {
            _ = ((MongoDbManager)db).CreateAllIndexes(SharedAppState.CustomerId);
        }

        if (!string.IsNullOrWhiteSpace(SharedAppState.CustomerId))
        {
            List<WLFulfillmentPolicy> wlFulfillmentPolicies = await db.GetAllWLFulfillmentPolicies(SharedAppState.CustomerId);
            if (wlFulfillmentPolicies == null || wlFulfillmentPolicies.Count == 0)
            {
                await MongoDbManager.DeleteCollection(MongoCollectionNames.WLFulfillmentPolicy);
                ActivityLog activityLog = new ActivityLog(ActivityTypeEnum.AutoReloadPolicies, SharedAppState.CustomerId);
                await SharedAppState.WLSharedApiService.RefreshBusinessPoliciesAsync(SharedAppState.CustomerId,
                    UtilsType.DetermineRunTimeEnvironmentForCustomer(SharedAppState.CustomerId), activityLog.id);
                await db.SaveActivityLog(activityLog);
            }

            string? versionInDb = await ((MongoDbManager)db).GetWLVersionAsync(SharedAppState.CustomerId);
            if (string.IsNullOrWhiteSpace(versionInDb) || versionInDb != appVersionString)
            {
                await ((MongoDbManager)db).SaveWLVersionAsync(SharedAppState.CustomerId, appVersionString);
                SharedAppState.VersionChanged = !string.IsNullOrWhiteSpace(versionInDb);
            }

            await ((MongoDbManager)db).ResetMessageStatusToQueuedAsync(SharedAppState.CustomerId);
            if (await db.GetSettingByNameAsync(SharedAppState.CustomerId, SettingNameEnum.LastVersionCheckCompletedOnUtc) == null)
            {
                await db.SaveSettingAsync(SharedAppState.CustomerId, new Setting()
                {
                    SettingName = $"{SettingNameEnum.LastVersionCheckCompletedOnUtc}",
                    SettingValue = $"{DateTime.MinValue:O}"
                });
            }
        }
    }

    /// <summary>The handlers of MainWindowViewModel.RegisterMessageHandlers that the screens rely on.</summary>
    private static void RegisterMessageHandlers(IServiceProvider serviceProvider, ILogger logger)
    {
        WeakReferenceMessenger.Default.Register<ExceptionOccurredMessage>(messageRecipient, (r, m) => logger.LogError(m.Ex, m.Message, m.Data));
        WeakReferenceMessenger.Default.Register<UserLoggedInMessage>(messageRecipient, async (r, m) =>
            await locker.LockAsync(async () => await HandleUserLogin(serviceProvider, logger)));
        WeakReferenceMessenger.Default.Register<ListOfSitesChangedMessage>(messageRecipient, async (r, m) =>
        {
            var autoRunRefreshPoliciesForCustomer = serviceProvider.GetRequiredService<AutoRunRefreshPoliciesForCustomer>();
            await autoRunRefreshPoliciesForCustomer.RunAsync(DesktopContext.CreateFor(SharedAppState.CustomerId, true));
            if (!string.IsNullOrWhiteSpace(m.SiteAdded))
            {
                IDbManager db = serviceProvider.GetRequiredService<IDbManager>();
                await UtilsType.InsertMessage_RefresheBayDetailsForSite(db, CustomerId, true, m.SiteAdded, true);
                await UtilsType.InsertMessage_RefreshCategoriesForSite(db, CustomerId, true, m.SiteAdded, true);
                await UtilsType.InsertMessage_RefreshCategoryMappingsForSite(db, CustomerId, true, m.SiteAdded, true);
                await UtilsType.InsertMessage_RefreshCategoryFeaturesForSiteAsync(db, CustomerId, true, m.SiteAdded, true);
                await UtilsType.InsertMessage_RefreshThemesAndDesignsForSite(db, CustomerId, true, m.SiteAdded, true);
                await UtilsType.InsertMessage_RefreshItemCondtionPolicyForSite(db, CustomerId, true, m.SiteAdded, true);
            }
        });
        WeakReferenceMessenger.Default.Register<QueueMessageSavedMessage>(messageRecipient, (r, m) => svcImpl?.ResetProcessQueueMessagesTimer());
        WeakReferenceMessenger.Default.Register<InfoMessageType>(messageRecipient, (r, m) => windowMessage = m);
        WeakReferenceMessenger.Default.Register<WarningMessageType>(messageRecipient, (r, m) => windowMessage = m);
        WeakReferenceMessenger.Default.Register<ErrorMessageType>(messageRecipient, (r, m) => windowMessage = m);
        // MainWindow's handler: the sign-in page takes the place of the screens, or is closed again (Hide).
        WeakReferenceMessenger.Default.Register<ShoweBayLoginPageMessage>(messageRecipient, (r, m) =>
            eBayLoginUrl = m.Hide is true || string.IsNullOrWhiteSpace(m.LoginUrl) ? null : m.LoginUrl);
    }

    /// <summary>As MainWindowViewModel.HandleUserLogin: after sign-in, starts 002's background engine in-process.</summary>
    private static async Task HandleUserLogin(IServiceProvider serviceProvider, ILogger logger)
    {
        if (string.IsNullOrWhiteSpace(SharedAppState.CustomerId) || isUserLoginProcessed) return;
        var mongoDbManager = (MongoDbManager)serviceProvider.GetRequiredService<IDbManager>();
        if (CustomerId != SharedAppState.CustomerId)
        {
            // MainWindowViewModel.WriteSetupFileAsync writes the new CustomerId and EmployeeCustomerId into the setup file.
            CustomerId = SharedAppState.CustomerId;
            await File.WriteAllLinesAsync(SetupFileName, (await File.ReadAllLinesAsync(SetupFileName))
                .Where(line => !line.StartsWith("CustomerId=", StringComparison.CurrentCultureIgnoreCase) && !line.StartsWith("EmployeeCustomerId=", StringComparison.CurrentCultureIgnoreCase))
                .Append("CustomerId=" + CustomerId).Append("EmployeeCustomerId=" + SharedAppState.EmployeeCustomerId));
        }
        logger.LogInformation("User Login message received for CustomerId: {CustomerId}", SharedAppState.CustomerId);
        isUserLoginProcessed = true;
        await mongoDbManager.SaveCustomerAsync(SharedAppState.WLSharedApiService.Customer!);
        await mongoDbManager.InsertAllSystemDescriptionTemplateTags();
        await mongoDbManager.InsertAllSystemInvoiceTemplates();
        await mongoDbManager.InsertAllSystemInvoiceTemplateTags();

        WLBackgroundServiceImpl.CustomerId = CustomerId;
        WLBackgroundServiceImpl.IsDatabaseOnLocalComputer = SharedAppState.IsDatabaseOnLocalComputer;
        svcImpl = new WLBackgroundServiceImpl(serviceProvider, mongoDbManager);
        await svcImpl.StartAllTasks();
    }
}
