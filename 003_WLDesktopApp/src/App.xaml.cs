/*
 * Builds and starts the WPF desktop application. The constructor installs global exception
 * logging, then builds a generic host whose callbacks configure Serilog file logging, layer
 * configuration sources ending with Azure Key Vault, point the web API client at the configured
 * endpoint, and register services. Inside the service callback it also keeps the service
 * collection and builds its own provider from it; that provider and collection are what
 * `OnStartup` hands to the main window and what the exception logger uses. Startup then fixes the
 * UI culture to en-US before showing the window.
 */
using System;
using System.IO;
using Path = System.IO.Path;
using System.Data;
using System.Reflection;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using Azure.Core;
using Azure.Identity;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;
using Microsoft.Extensions.Logging.EventLog;
using MudBlazor;
using MudBlazor.Services;
using MongoDB.Bson.Serialization.Conventions;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Serilog;
using Serilog.Events;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Licensing;
using Toolbelt.Blazor.Extensions.DependencyInjection;
using WLWebApp.Resources;
using DordaNix.Library;
using DordaNix.Library.Api;
using DordaNix.Library.Api.SharedServices;
using WLDesktopApp.ViewModels;
using SharedUserInterface;
using SharedUserInterface.Helpers;
using DordaNix.Library.Core;
using WLDesktopSharedStartup;
using DordaNix.Library.Types;
using WLDesktopApp.Helpers;
using DordaNix.Library.DataAccess;
using Serilog.Sinks.File;
using System.Diagnostics;
using StackExchange.Redis;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebView;

namespace WLDesktopApp;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : System.Windows.Application
{
    /// <summary>
    /// License key string passed to Syncfusion registration before any Syncfusion component is
    /// used.
    /// </summary>
    private static readonly string sflicKey = "SYNCFUSION_LICENSE_KEY_PLACEHOLDER";

    private readonly Microsoft.Extensions.Hosting.IHost host;

    /// <summary>
    /// Collection captured inside the ConfigureServices callback so it can be passed to MainWindow;
    /// null until the host is built.
    /// </summary>
    private IServiceCollection services;

    /// <summary>
    /// Both fields are assigned inside host builder callbacks, so they stay null until `Build()`
    /// runs those callbacks.
    /// </summary>
    IServiceProvider serviceProvider;
    IConfigurationRoot configuration;
    public App()
    {
        SyncfusionLicenseProvider.RegisterLicense(sflicKey);

        // Registered first so that failures during host construction below are also logged; at
        // that point serviceProvider is still null, so they go to the console.
        SetupExceptionHandlers();

        string keyVaultEndpoint = "https://keyvault.example/";

        var args = Environment.GetCommandLineArgs();

        var logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DordaNix\\logs");

        if (!Directory.Exists(logDirectory))
        {
            Directory.CreateDirectory(logDirectory);
        }

        var logFileName = Path.Join(logDirectory, "WLDesktopAppLog.txt");

        // Minimum level Information applies to the whole logger, so the Verbose sink level admits
        // nothing below Information. The file limit is 1024*1024*1024 = 1,073,741,824 bytes; files
        // roll daily, 7 are kept, and shared allows several processes to write the same file.
        host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder()
        .UseSerilog((context, loggerConfiguration) => loggerConfiguration
                .MinimumLevel.Information()
                .WriteTo.File(logFileName, LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                 fileSizeLimitBytes: 1024 * 1024 * 1024,
                 shared: true,
                 rollingInterval: RollingInterval.Day,
                 retainedFileCountLimit: 7))
            .ConfigureAppConfiguration(builder =>
            {
                // Later sources override earlier ones: appsettings.json, then the environment file
                // (appsettings.Production.json when ASPNETCORE_ENVIRONMENT is unset), environment
                // variables, command-line arguments, and finally Key Vault.
                builder
                    .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                    .AddJsonFile($"appsettings.{Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "Production"}.json", optional: true, reloadOnChange: true)
                    .AddEnvironmentVariables()
                    .AddCommandLine(args);

                var azureCredential = new ClientSecretCredential(
                    SharedNonUIConstants.GetTenantId(),
                    SharedNonUIConstants.GetClientId(),
                    SharedNonUIConstants.GetClientSecret());

                builder.AddAzureKeyVault(new Uri(keyVaultEndpoint), azureCredential);

                // Building here gives SetupConfiguration a complete configuration, Key Vault
                // values included, before services are registered.
                configuration = builder.Build();

                SetupConfiguration();
            })
            .ConfigureServices(services =>
            {
                services.AddStackExchangeRedisCache(options =>
                {
                    options.ConfigurationOptions = ConfigurationOptions.Parse("cache.example:6380,password=REDIS_PASSWORD_PLACEHOLDER,ssl=True,abortConnect=False");

                });

                LoggerProviderOptions.RegisterProviderOptions<EventLogSettings, EventLogLoggerProvider>(services);
                services.AddLogging();

                _ = services.AddLocalization();
                services.AddHttpClient();
                services.AddStorage();
                services.AddHotKeys2();
                services.AddMudServices(config =>
                {
                    config.SnackbarConfiguration.PositionClass = "mud-snackbar-location-bottom-center";
                });
                services.AddSyncfusionBlazor();
                services.AddWpfBlazorWebView();
                services.AddSingleton<IStringLocalizer<LocalizedMessages>, StringLocalizer<LocalizedMessages>>();
                services.AddSingleton<MainWindow>();
                services.AddSingleton<ProgressMessageWindow>();
                services.AddSingleton<MainWindowViewModel>();
                services.AddSingleton<ProgressMessageViewModel>();
                services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
                services.AddSingleton<ListingManager>();
                services.AddSingleton<Api>();
                services.AddSingleton<IApiHelperForFrontEnd, ApiHelperDesktop>();
                services.AddSingleton<IWLWebApiClient, WLWebApiClient>();
                services.AddSingleton<SharedAppState>();
                services.AddSingleton<DataMigrator>();
                services.AddSingleton<CachingService>();
                services.AddTransient<ComputeFolderCountsTimerService>();

                // IsSubclassOf excludes BaseViewModel itself. MainWindowViewModel is skipped
                // because a later transient registration would win over its singleton registration
                // when resolved.
                foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(BaseViewModel))))
                {
                    if (type != typeof(MainWindowViewModel))
                    {
                        services.AddTransient(type);
                    }

                }

                // GetInterfaces includes inherited interfaces, so classes that implement the
                // trigger interface only through a base class are found too; only the assembly
                // defining the interface is scanned.
                var queueTriggers = Assembly.GetAssembly(typeof(IWLQueueTriggeredAzureFunction))
                                            .GetTypes().
                                            Where(type => type.GetInterfaces().Contains(typeof(IWLQueueTriggeredAzureFunction))).ToList();

                foreach (var type in queueTriggers)
                {
                    if (!type.IsAbstract)
                    {
                        services.AddTransient(type);
                    }
                }

                var timerTriggers = Assembly.GetAssembly(typeof(IWLTimerTriggeredAzureFunction))
                            .GetTypes().
                            Where(type => type.GetInterfaces().
                            Contains(typeof(IWLTimerTriggeredAzureFunction))).ToList();

                foreach (var type in timerTriggers)
                {
                    if (!type.IsAbstract)
                    {
                        services.AddTransient(type);
                    }
                }

                this.services = services;
                // The app resolves from this provider rather than host.Services, so its singletons
                // are separate instances from any resolved through the host.
                serviceProvider = services.BuildServiceProvider();
            })
            .ConfigureLogging((context, logging) => logging.AddEventLog(new EventLogSettings { SourceName = "WLDesktopApp" }))
            .Build();
    }

    private void SetupConfiguration()
    {

        // Reads the "ApiEndpoint" key of the "Endpoints" section; if the key is absent this passes
        // null.
        WLWebApiClient.SetBaseUrl(configuration.GetSection("Endpoints")["ApiEndpoint"]);
    }

    private void SetupExceptionHandlers()
    {

        // Catch exceptions from all threads in the AppDomain.
        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            LogUnhandledException((Exception)e.ExceptionObject, "AppDomain.CurrentDomain.UnhandledException");

        // Catch exceptions from each AppDomain that uses a task scheduler for async operations.
        TaskScheduler.UnobservedTaskException += (s, e) =>
         LogUnhandledException(e.Exception, "TaskScheduler.UnobservedTaskException");


        // Catch exceptions from the main UI dispatcher thread.
        DispatcherUnhandledException += (s, e) =>
        {
            // e.Handled is left false, so WPF still treats the exception as unhandled after it is
            // logged.
            LogUnhandledException(e.Exception, "Application.Current.DispatcherUnhandledException");

        };
    }

    private void LogUnhandledException(Exception exception, string eventData)
    {
        // Falls back to the console when the provider is not built yet or has no logger factory,
        // e.g. for exceptions raised while the constructor is still running.
        var logger = serviceProvider?.GetService<ILoggerFactory>()?.CreateLogger<App>();

        if (logger != null)
        {
            logger.LogError(exception, eventData);
        }
        else
        {
            Console.WriteLine($"Unhandled exception: {exception.Message}, Stacktrace: {exception.StackTrace}, EventData: {eventData}");
        }
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // Fixes number and date formatting to en-US for the UI thread regardless of the machine's
        // regional settings.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        // Without this override WPF bindings format with their own default language rather than
        // the thread culture; OverrideMetadata may only be applied once per type, so this must run
        // a single time before any element is created.
        FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));

        base.OnStartup(e);

        // Constructed directly rather than resolved from DI, so this window is not the MainWindow
        // singleton registered above.
        var mainWindow = new MainWindow(serviceProvider, services);
        mainWindow.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {

        base.OnExit(e);

    }
}
