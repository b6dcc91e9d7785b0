using System.Reflection;
using DordaNix.Library.BackgroundTasks.DordaNix;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using WLDesktopBackgroundServices;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>Timer-triggered (AutoRun*) jobs, run with the desktop context as 002 runs them.</summary>
public class JobsTimerTests
{
    [Fact]
    public async Task AutoRunDeleteQueueMessagesFiredByTheWorkerDeletesFinishedAndWeekOldMessagesAndRecordsTheRun()
    {
        var host = new JobsHost();
        var finished = host.Message(MessageTypeEnum.ComputeFolderCountsForCustomer);
        finished.Status = $"{ProcessingStatusEnum.CompletedSuccessfully}";
        var weekOld = host.Message(MessageTypeEnum.ComputeFolderCountsForCustomer);
        weekOld.CreatedAt = DateTime.UtcNow.AddDays(-8);
        var waiting = host.Message(MessageTypeEnum.ComputeFolderCountsForCustomer);
        foreach (var message in new[] { finished, weekOld, waiting })
        {
            await host.Db.SaveAndSendMessage(message);
        }

        // 002's timer handler: records the run as a BackgroundTask, runs the job, records it again with its history.
        var impl = new WLBackgroundServiceImpl(host.Services, host.Db);
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(WLBackgroundServiceImpl).GetField("desktopContext", flags)!.SetValue(impl, host.Context);
        typeof(WLBackgroundServiceImpl).GetField("instance", flags)!.SetValue(impl, host.Job<AutoRunDeleteQueueMessages>());
        var frequencies = (Dictionary<string, double>)typeof(WLBackgroundServiceImpl).GetField("frequencyInMinutesByTaskName", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null)!;
        lock (frequencies) { frequencies.TryAdd(nameof(AutoRunDeleteQueueMessages), 1440 * 3); }
        WLBackgroundServiceImpl.CustomerId = host.CustomerId;
        typeof(WLBackgroundServiceImpl).GetMethod("Timer_Elapsed", flags)!.Invoke(impl, new object?[] { new System.Timers.Timer(), null });

        BackgroundTask? record = null;
        for (var i = 0; i < 100 && record?.History?.Count is not > 0; i++)
        {
            await Task.Delay(100);
            record = await host.Db.GetBackgroundTaskLastRunByName(host.CustomerId, nameof(AutoRunDeleteQueueMessages));
        }
        Assert.NotNull(record);
        Assert.Null(Assert.Single(record.History).ErrorMessage);
        var left = await host.Db.GetAllMessagesForCustomer(host.CustomerId, null, null, null, null, null, null, null, false, PaginationOption.MaxPaginationOption);
        Assert.Equal(waiting.id, Assert.Single(left).id);
    }

    [Fact]
    public async Task AutoRunDeleteActivityLogsDeletesOnlyLogsOlderThanAWeek()
    {
        var host = new JobsHost();
        var old = new ActivityLog { CustomerId = host.CustomerId, ProcessingStartTime = DateTime.UtcNow.AddDays(-8) };
        var recent = new ActivityLog { CustomerId = host.CustomerId };
        await host.Db.SaveActivityLog(old);
        await host.Db.SaveActivityLog(recent);

        await host.Job<AutoRunDeleteActivityLogs>().RunAsync(host.Context);

        Assert.Null(await host.Db.GetActivityLogById(host.CustomerId, old.id));
        Assert.NotNull(await host.Db.GetActivityLogById(host.CustomerId, recent.id));
    }

    /// <summary>The database as the job sees it, with the activity-log fetch failing for one customer.</summary>
    public class ActivityLogFetchFailsFor : DispatchProxy
    {
        public IDbManager Inner = null!;
        public string FailingCustomerId = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            if (targetMethod!.Name == nameof(IDbManager.GetAllActivityLogsThatCanBeDeletedForCustomer) && (string?)args![0] == FailingCustomerId)
            {
                return Task.FromException<List<ActivityLog>>(new TimeoutException("The database did not answer in time"));
            }
            return targetMethod.Invoke(Inner, args);
        }
    }

    [Fact]
    public async Task AutoRunDeleteActivityLogsScheduledRunStillDeletesForTheNextCustomerWhenOneCustomerFails()
    {
        var host = new JobsHost();
        var failingCustomerId = Random.Shared.Next(10_000_000, 99_999_999).ToString();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = failingCustomerId });
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var old = new ActivityLog { CustomerId = host.CustomerId, ProcessingStartTime = DateTime.UtcNow.AddDays(-8) };
        await host.Db.SaveActivityLog(old);
        var db = DispatchProxy.Create<IDbManager, ActivityLogFetchFailsFor>();
        ((ActivityLogFetchFailsFor)(object)db).Inner = host.Db;
        ((ActivityLogFetchFailsFor)(object)db).FailingCustomerId = failingCustomerId;

        await ActivatorUtilities.CreateInstance<AutoRunDeleteActivityLogs>(host.Services, db).RunAsync();

        Assert.Null(await host.Db.GetActivityLogById(host.CustomerId, old.id));
    }

    [Fact]
    public async Task AutoRunUpdateListingQuantityTakesTheSoldQuantityOffTheListingAndMarksTheRecordProcessed()
    {
        var host = new JobsHost();
        var listing = new Listing { QuantityAvailable = 5, Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var sold = new QuantitySoldForListing { ListingId = listing.ListingId, QtySold = 2, CreatedAt = DateTime.UtcNow.AddDays(-3) };
        var tooRecent = new QuantitySoldForListing { ListingId = listing.ListingId, QtySold = 1 };
        await host.Db.SaveQuantitySoldForListing(host.CustomerId, sold);
        await host.Db.SaveQuantitySoldForListing(host.CustomerId, tooRecent);
        Assert.Equal(sold.id, Assert.Single(await host.Db.GetAllEligibleListingsThatNeedsQuantityUpdates(), q => q.CustomerId == host.CustomerId).id);

        await host.Job<AutoRunUpdateListingQuantity>().RunAsync(host.Context);

        var stored = await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null);
        Assert.Equal(3, stored.QuantityAvailable);
        Assert.DoesNotContain(await host.Db.GetAllEligibleListingsThatNeedsQuantityUpdates(), q => q.CustomerId == host.CustomerId);
    }
}
