using DordaNix.Library.Api;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.MongoDb;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using WLWebApp.Resources;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>
/// WLSharedApiServices built as 003's App (and examples/UiHost) builds it: constructor dependencies from DI,
/// IDbManager a desktop MongoDbManager on a fresh database of the MongoDB stand-in (or the one given), configuration
/// IsDesktop = true, MySqlConnectionString the MariaDB that stubs/mariadb/start.sh starts (WL_TEST_MYSQL overrides it)
/// and TokenSigningKey, the key that signs the sign-in tokens, as the web API's settings give it.
/// </summary>
public static class ApiServicesHost
{
    public const string TokenSigningKey = "a test key that signs the sign-in tokens";

    public static string MySqlConnectionString =>
        Environment.GetEnvironmentVariable("WL_TEST_MYSQL") ?? "Server=127.0.0.1;Port=3306;Database=wldesktop;Uid=wldesktop";

    public static WLSharedApiServices Create(out MongoDbManager db, string? storageConnectionString = Azurite.ConnectionString, MongoDbManager? onDatabase = null)
    {
        var mongo = onDatabase ?? MongoStandIn.CreateManager(out _);
        db = mongo;
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["IsDesktop"] = "true", ["StorageConnectionString"] = storageConnectionString,
                ["MySqlConnectionString"] = MySqlConnectionString, ["TokenSigningKey"] = TokenSigningKey }).Build());
        services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
        services.AddSingleton<IStringLocalizer<LocalizedMessages>>(MongoStandIn.Localizer);
        services.AddSingleton<IDbManager>(mongo);
        services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
        services.AddSingleton<ListingManager>();
        services.AddSingleton<Api>();
        return (WLSharedApiServices)services.BuildServiceProvider().GetRequiredService<IWLSharedApiServices>();
    }
}
