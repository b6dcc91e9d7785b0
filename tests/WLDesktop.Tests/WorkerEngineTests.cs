using System.Reflection;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.Types;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using WLDesktopBackgroundServices;
using WLWebApp.Resources;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>
/// Runs one queue pass of 002's engine (WLBackgroundServiceImpl.ProcessQueueMessages, what its polling timer calls)
/// on services built as 002's Program builds them, without the Service Bus step.
/// </summary>
public class WorkerEngineTests
{
    private static async Task<MongoDbManager> RunOneQueuePass(string customerId, params QueueMessage[] messages)
    {
        var db = MongoStandIn.CreateManager(out _);
        foreach (var message in messages)
        {
            Assert.True(await db.SaveAndSendMessage(message));
        }

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddLocalization();
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
        services.AddSingleton<ListingManager>();
        services.AddSingleton<Api>();
        typeof(Program).GetMethod("RegisterFunctions", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { services });
        services.AddSingleton<IStringLocalizer<LocalizedMessages>, StringLocalizer<LocalizedMessages>>();
        services.AddSingleton(db);
        services.AddSingleton<IDbManager>(sp => sp.GetRequiredService<MongoDbManager>());
        var provider = services.BuildServiceProvider();

        WLBackgroundServiceImpl.CustomerId = customerId;
        WLBackgroundServiceImpl.IsDatabaseOnLocalComputer = true;
        var engine = new WLBackgroundServiceImpl(provider, provider.GetRequiredService<IDbManager>());
        // The pass rearms the polling timer when it ends; give it one that is never started.
        typeof(WLBackgroundServiceImpl).GetField("processQueueMessagesTimer", BindingFlags.NonPublic | BindingFlags.Static)!
            .SetValue(null, new System.Timers.Timer(1000) { AutoReset = false });
        await (Task)typeof(WLBackgroundServiceImpl).GetMethod("ProcessQueueMessages", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(engine, null)!;
        return db;
    }

    private static QueueMessage Queued(string customerId, MessageTypeEnum type) =>
        new(customerId, $"{RunTimeEnvironmentEnum.Production}", type) { IsSavedInDb = true };

    [Fact]
    public async Task QueuedComputeFolderCountsMessageIsRunToCompletion()
    {
        var message = Queued("20021", MessageTypeEnum.ComputeFolderCountsForCustomer);

        var db = await RunOneQueuePass("20021", message);

        var stored = await db.GetMessageById("20021", message.id);
        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Empty(stored.Errors);
        Assert.NotNull(await db.GetSettingByNameAsync("20021", SettingNameEnum.ListingTemplateFolderCountsLastUpdatedOn));
    }

    [Fact]
    public async Task QueuedSendBulkEmailsSavesItsActivityLog()
    {
        var message = Queued("20023", MessageTypeEnum.SendBulkEmails);
        message.CustomerIds = [];

        var db = await RunOneQueuePass("20023", message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await db.GetMessageById("20023", message.id)).Status);
        Assert.Equal(nameof(ActivityTypeEnum.SendBulkEmails), Assert.Single(await db.GetAllActivityLogs("20023", null)).ActivityType);
    }

    [Fact]
    public async Task PassMarksMessagesWithoutHandlerFailedRunsTheRestAndLeavesScheduledOnesQueued()
    {
        // RefreshCharities has no job class; three of them fill the first fetch of the pass.
        var unhandled = Enumerable.Range(0, 3).Select(_ => Queued("20022", MessageTypeEnum.RefreshCharities)).ToArray();
        var scheduled = Queued("20022", MessageTypeEnum.ComputeFolderCountsForCustomer);
        scheduled.IsScheduled = true;
        var runnable = Queued("20022", MessageTypeEnum.ComputeFolderCountsForCustomer);

        var db = await RunOneQueuePass("20022", unhandled.Append(scheduled).Append(runnable).ToArray());

        foreach (var message in unhandled)
        {
            var stored = await db.GetMessageById("20022", message.id);
            Assert.Equal($"{ProcessingStatusEnum.Failed}", stored.Status);
            Assert.Contains("No queue triggered function of type: RefreshCharities exists.", stored.Errors);
        }
        Assert.Equal($"{ProcessingStatusEnum.Queued}", (await db.GetMessageById("20022", scheduled.id)).Status);
        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await db.GetMessageById("20022", runnable.id)).Status);
    }
}
