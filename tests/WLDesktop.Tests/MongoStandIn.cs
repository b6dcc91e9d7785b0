using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using WLWebApp.Resources;

namespace WLDesktop.Tests;

/// <summary>
/// Connects the program's MongoDbManager to the MongoDB stand-in that .ci/run starts
/// (stubs/mongodb, port from WL_TEST_MONGO_PORT, default 27017), one fresh database per test.
/// </summary>
public static class MongoStandIn
{
    public static string ConnectionString => $"mongodb://127.0.0.1:{Environment.GetEnvironmentVariable("WL_TEST_MONGO_PORT") ?? "27017"}/";

    public static IStringLocalizer<LocalizedMessages> Localizer { get; } =
        new StringLocalizer<LocalizedMessages>(new ResourceManagerStringLocalizerFactory(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance));

    public static MongoDbManager CreateManager(out string databaseName)
    {
        databaseName = "test_" + Guid.NewGuid().ToString("N");
        return new MongoDbManager(ConnectionString, databaseName, Localizer, new ApiCredentials(), true, NullLoggerFactory.Instance);
    }
}
