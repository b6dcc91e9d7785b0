/*
 * Starts a Windows-service host that runs background work for one customer. Main reads
 * command-line switches, waits for a properties file named by /pfn, and loads the Mongo connection
 * details and customer ids from it into static fields before the host is built. The host layers
 * configuration from a JSON file, environment variables, the command line and Azure Key Vault. It
 * registers the background service, the handler classes found by reflection and one
 * MongoDbManager, and logs through Serilog to a folder beside the properties file. The static
 * configuration and setup fields must be filled before the Mongo singleton is first resolved,
 * because AddMongoService reads them at that point.
 */
using System.Reflection;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using WLWebApp.Resources;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.BackgroundTasks.DordaNix;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace WLDesktopBackgroundServices;

public class Program
{
    /// <summary>
    /// Holds switches other than /pfn, /sandbox and /debug, keyed by the lowercased, trimmed text
    /// before '='. A repeated name makes Dictionary.Add throw ArgumentException.
    /// </summary>
    private static readonly Dictionary<string, string> mapOfArgumentsByName = new();

    private static IHost? host = null;
    /// <summary>
    /// Set inside the ConfigureAppConfiguration callback and read later by AddMongoService, which
    /// runs when the Mongo singleton is first resolved.
    /// </summary>
    private static IConfigurationRoot? configuration = null;
    private static IServiceCollection? services = null;
    private static bool IsDebugModeEnabled = false;
    private static RunTimeEnvironmentEnum RunTimeEnvironment = RunTimeEnvironmentEnum.Production;
    /// <summary>
    /// These four are filled by ReadSetupFileAsync, and any key the file lacks leaves its field
    /// null.
    /// </summary>
    private static string? MongoDbConnectionString = null;
    private static string? MongoDbName = null;
    private static string? CustomerId = null;
    private static string? EmployeeCustomerId = null;

    private const string constServiceName = "WLDesktopBackgroundServices";

    private const string MongoConnectionString_Equals = "MongoConnectionString=";
    private const string MongoDatabaseName_Equals = "MongoDatabaseName=";
    private const string CustomerId_Equals = "CustomerId=";
    private const string EmployeeCustomerId_Equals = "EmployeeCustomerId=";

    public static async Task Main(string[] args)
    {
        string? pfn = null;

        foreach (string arg in args)
        {
            // Splitting on every '=' means a value that itself contains '=' keeps just the text up
            // to the second '='. For example, "/pfn=a=b" gives "a".
            string[] argParts = arg.Split('=');
            // StartsWith accepts any switch beginning with "/pfn", while /sandbox and /debug must
            // match exactly.
            if (argParts[0].StartsWith("/pfn"))
            {
                pfn = argParts[1].Trim();
                continue;
            }

            if (argParts[0] == "/sandbox")
            {
                RunTimeEnvironment = RunTimeEnvironmentEnum.Sandbox;
                continue;
            }

            if (argParts[0] == "/debug")
            {
                IsDebugModeEnabled = true;
                continue;
            }

            mapOfArgumentsByName.Add(argParts[0].ToLowerInvariant().Trim(), argParts[1].Trim());
        }

        if (string.IsNullOrWhiteSpace(pfn))
        {
            throw new ArgumentException("Missing required argument key: /pfn");
        }

        // The properties file may not exist yet at start. The loop polls every 30,000 ms until the
        // file appears or 1,800,000 ms (30 minutes, 60 waits) have passed, and the check after the
        // loop then fails start-up.
        const int delay = 30000;
        int totalDelay = 0;
        const int maxDelay = 30 * 60 * 1000;

        while (!File.Exists(pfn) && maxDelay > totalDelay)
        {
            await Task.Delay(delay).ConfigureAwait(false);
            totalDelay += delay;
        }

        if (!File.Exists(pfn))
        {
            throw new Exception("Missing properties file: " + pfn);
        }

        await ReadSetupFileAsync(pfn);

        // Set on WLBackgroundServiceImpl before the host starts, so the background work uses the
        // customer id from the properties file.
        WLBackgroundServiceImpl.CustomerId = CustomerId;
        WLBackgroundServiceImpl.IsDatabaseOnLocalComputer = true;
        // As 003 and UiHost do at start, before any model is read or written.
        BaseModel.RegisterClassMaps();

        FileInfo fileInfo = new FileInfo(pfn);
        string? parentPath = fileInfo.DirectoryName;

        // Logs go to a "logs" folder beside the properties file, which is created on first run.
        var logFilePath = Path.Combine(parentPath!, "logs");
        if (!Directory.Exists(logFilePath))
        {
            Directory.CreateDirectory(logFilePath);
        }

        var logFileName = Path.Join(logFilePath, "WLBackgroundSvcLog.txt");

        // Clears this folder's earlier log files before a new run, including Serilog's dated
        // rolled files matched by the wildcard. A file that cannot be deleted, such as one still
        // open, is skipped silently.
        foreach (var oldLogFileName in Directory.EnumerateFiles(logFilePath, "WLBackgroundSvcLog*.txt"))
        {
            try
            {
                File.Delete(oldLogFileName);
            }
            catch
            {
            }
        }

        const string keyVaultEndpoint = "https://app-secrets-vault.example/";

        host = Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration(builder =>
            {
                // Sources added later override earlier ones for the same key, so Key Vault values
                // win over the command line, the environment and the JSON file.
                builder.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
                builder.AddEnvironmentVariables();
                builder.AddCommandLine(args);

                ClientSecretCredential clientSecretCredential = new ClientSecretCredential(
                    SharedNonUIConstants.GetTenantId(),
                    SharedNonUIConstants.GetClientId(),
                    SharedNonUIConstants.GetClientSecret());

                builder.AddAzureKeyVault(
                    new Uri(keyVaultEndpoint),
                    clientSecretCredential);

                // Captures the configuration built here so AddMongoService can read ApiCredentials
                // from it outside the DI container.
                configuration = builder.Build();
            }).ConfigureServices((_, services) =>
            {
                Program.services = services;
                services.AddWindowsService(options =>
                {
                    options.ServiceName = constServiceName;
                });

                services.AddLocalization();

                services.AddHostedService<WLBackgroundService>();
                services.AddSingleton<ListingManager>();
                services.AddSingleton<Api>();
                RegisterFunctions(services);
                services.AddSingleton<IStringLocalizer<LocalizedMessages>, StringLocalizer<LocalizedMessages>>();
                // The factory runs on first resolution, after configuration has been built, so
                // AddMongoService finds configuration and the setup values already set.
                services.AddSingleton(sp =>
                {
                    IStringLocalizer<LocalizedMessages> localizer = sp.GetRequiredService<IStringLocalizer<LocalizedMessages>>();
                    ILoggerFactory loggerFactory = sp.GetRequiredService<ILoggerFactory>();
                    return AddMongoService(localizer, loggerFactory);
                });
                // IDbManager resolves to the same MongoDbManager instance instead of building a
                // second one.
                services.AddSingleton<IDbManager>(sp => sp.GetRequiredService<MongoDbManager>());
            })
            .UseSerilog((context, loggerConfiguration) =>
                loggerConfiguration.MinimumLevel.Information()
                    .WriteTo.File(
                        path: logFileName,
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                        rollingInterval: RollingInterval.Day,
                        retainedFileCountLimit: 7,
                        fileSizeLimitBytes: 1024 * 1024 * 1024))
            .Build();

        // Runs until the host stops, for example when the Windows service is stopped.
        await host.RunAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Parses "key=value" lines, splitting at the first '=' so values such as connection strings
    /// may contain '='. Keys compare case-insensitively and values are kept untrimmed. Lines
    /// without '=' and unknown keys are ignored, and a repeated key overwrites the earlier one.
    /// Example: "mongodatabasename=Shop" sets MongoDbName to "Shop".
    /// </summary>
    private static async Task ReadSetupFileAsync(string setupFileName)
    {
        string[] lines = await File.ReadAllLinesAsync(setupFileName).ConfigureAwait(false);
        foreach (string line in lines)
        {
            int indexOfEqual = line.IndexOf('=', StringComparison.Ordinal);
            if (indexOfEqual < 0)
            {
                continue;
            }
            string[] parts = new[] { line[..indexOfEqual], line[(indexOfEqual + 1)..] };

            string checkPart = parts[0] + '=';

            if (checkPart.Equals(MongoConnectionString_Equals, StringComparison.CurrentCultureIgnoreCase))
            {
                MongoDbConnectionString = parts[1];
            }
            else if (checkPart.Equals(MongoDatabaseName_Equals, StringComparison.CurrentCultureIgnoreCase))
            {
                MongoDbName = parts[1];
            }
            else if (checkPart.Equals(CustomerId_Equals, StringComparison.CurrentCultureIgnoreCase))
            {
                CustomerId = parts[1];
            }
            else if (checkPart.Equals(EmployeeCustomerId_Equals, StringComparison.CurrentCultureIgnoreCase))
            {
                EmployeeCustomerId = parts[1];
            }
        }
    }

    /// <summary>
    /// Builds the MongoDbManager from the setup-file connection string and database name plus
    /// credentials read from configuration. The ! operators rely on the setup file having supplied
    /// both values.
    /// </summary>
    private static MongoDbManager AddMongoService(IStringLocalizer<LocalizedMessages> localizer,
        ILoggerFactory loggerFactory)
    {
        ApiCredentials apiCredentials = ApiCredentials.FromConfig(configuration!);

        MongoDbManager mongoDbManager = new MongoDbManager(
            MongoDbConnectionString!,
            MongoDbName!,
            localizer,
            apiCredentials,
            true,
            loggerFactory);

        return mongoDbManager;
    }

    /// <summary>
    /// Registers as transient every concrete type in the interface's assembly that implements the
    /// queue- or timer-triggered interface. SetupQueueMessageHandlers can then resolve a fresh
    /// handler for each message by its Type.
    /// </summary>
    private static void RegisterFunctions(IServiceCollection services)
    {
        IEnumerable<Type> functionTypes = Assembly.GetAssembly(typeof(IWLQueueTriggeredAzureFunction))!.GetTypes()
            .Where(type => type.GetInterfaces()
                .Contains(typeof(IWLQueueTriggeredAzureFunction)));

        foreach (Type type in functionTypes)
        {
            if (!type.IsAbstract)
            {
                services.AddTransient(type);
            }
        }

        IEnumerable<Type> timerTypes = Assembly.GetAssembly(typeof(IWLTimerTriggeredAzureFunction))!.GetTypes()
            .Where(type => type.GetInterfaces()
                .Contains(typeof(IWLTimerTriggeredAzureFunction)));

        foreach (Type type in timerTypes)
        {
            if (!type.IsAbstract)
            {
                services.AddTransient(type);
            }
        }
    }
}
