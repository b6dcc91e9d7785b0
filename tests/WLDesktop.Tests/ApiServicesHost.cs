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
/// IDbManager a desktop MongoDbManager on a fresh database of the MongoDB stand-in, configuration IsDesktop = true.
/// </summary>
public static class ApiServicesHost
{
    public static WLSharedApiServices Create(out MongoDbManager db, string? storageConnectionString = Azurite.ConnectionString)
    {
        var mongo = MongoStandIn.CreateManager(out _);
        db = mongo;
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["IsDesktop"] = "true", ["StorageConnectionString"] = storageConnectionString }).Build());
        services.AddSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
        services.AddSingleton<IStringLocalizer<LocalizedMessages>>(MongoStandIn.Localizer);
        services.AddSingleton<IDbManager>(mongo);
        services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
        services.AddSingleton<ListingManager>();
        services.AddSingleton<Api>();
        return (WLSharedApiServices)services.BuildServiceProvider().GetRequiredService<IWLSharedApiServices>();
    }
}
