using System.Reflection;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using WLDesktopBackgroundServices;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>
/// Scheduled messages through Service Bus: WLSharedApiServices schedules them with the library's
/// MessageService, and 002's own SetupQueueMessageHandlers (topic, subscriptions, processors) runs
/// them. Needs the Azure stand-ins (stubs/azure/start.sh: Service Bus administration and AMQP, and
/// the hosts the code names).
/// </summary>
public class MessagingTests
{
    private readonly JobsHost host = new();
    private readonly WLSharedApiServices api;

    public MessagingTests()
    {
        api = ActivatorUtilities.CreateInstance<WLSharedApiServices>(host.Services);
    }

    /// <summary>What 002's WLBackgroundServiceImpl.Configure does for its customer.</summary>
    private async Task Start002Processors()
    {
        var endpoint = "Endpoint=sb://sample-bus.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<shared-access-key>";
        endpoint += ";EntityPath=" + host.CustomerId;
        var setup = Activator.CreateInstance(typeof(WLBackgroundServiceImpl).Assembly.GetType("WLDesktopBackgroundServices.SetupQueueMessageHandlers")!,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { host.CustomerId, host.Services, endpoint }, null)!;
        await (Task)setup.GetType().GetMethod("CreateTopicAndSubscriptions", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(setup, null)!;
    }

    private async Task<QueueMessage> WaitUntilCompleted(string messageId, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            var stored = await host.Db.GetMessageById(host.CustomerId, messageId);
            if (stored.ProcessingEndTime != null || DateTime.UtcNow > until)
            {
                return stored;
            }
            await Task.Delay(1000);
        }
    }

    [Fact]
    public async Task ARescheduledSubmissionRunsOnceIn002AtItsNewTime()
    {
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, AvailableFeaures = [$"{Feature.WLScheduling}"] });
        await host.Db.SaveeBaySellerAccount(host.CustomerId, new eBaySellerAccount
        {
            UserId = "seller1", Site = "US", eBayAuthToken = "token", AccessTokenExpiresAt = DateTime.UtcNow.AddHours(1),
            RefreshToken = "refresh", RefreshTokenExpiresAt = DateTime.UtcNow.AddYears(1)
        });
        var listing = new Listing { Title = "Lamp", eBayUserId = "seller1", Site = "US", Currency = "USD", ListingType = "FixedPriceItem", ListingDuration = "GTC", QuantityAvailable = 1 };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        await Start002Processors();
        var first = DateTime.UtcNow.AddMinutes(2).AddSeconds(3);
        var second = first.AddSeconds(5);

        var firstIds = await api.SubmitListingsAsync(host.CustomerId, null, new SubmitListingsRequest { ListingIds = [listing.ListingId], ScheduleOnWL = true, ScheduleDateTimeUTC = first }, "");
        var secondIds = await api.SubmitListingsAsync(host.CustomerId, null, new SubmitListingsRequest { ListingIds = [listing.ListingId], ScheduleOnWL = true, ScheduleDateTimeUTC = second }, "");

        var ran = await WaitUntilCompleted(secondIds.Value.Single(), TimeSpan.FromMinutes(4));
        Assert.True(ran.ProcessingStartTime >= second, $"ran at {ran.ProcessingStartTime:O}, scheduled for {second:O}");
        var submitted = await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null);
        Assert.EndsWith("->Add", Assert.Single(submitted.SubmissionHistory));
        Assert.True(submitted.WLScheduleProcessedOn >= second);
        Assert.Null((await host.Db.GetMessageById(host.CustomerId, firstIds.Value.Single())).ProcessingStartTime);
    }

    [Fact]
    public async Task EnablingAnAutoListRuleRunsItIn002AtItsStartTime()
    {
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId, AvailableFeaures = [$"{Feature.Automation}"] });
        await Start002Processors();
        var start = DateTime.UtcNow.AddSeconds(10);

        var rule = await api.CreateAutoListRuleAsync(host.CustomerId, null, new AutoListRuleRequest { RuleName = "Daily", StartTime = start, ExecutionIntervalInDays = 1 });

        var until = DateTime.UtcNow.AddSeconds(60);
        var stored = await host.Db.GetAutoListRuleById(host.CustomerId, rule.RuleId);
        while (stored.SequenceNumber == rule.SequenceNumber && DateTime.UtcNow < until)
        {
            await Task.Delay(1000);
            stored = await host.Db.GetAutoListRuleById(host.CustomerId, rule.RuleId);
        }
        Assert.True(DateTime.UtcNow >= start);
        Assert.NotEqual(rule.SequenceNumber, stored.SequenceNumber);
        Assert.Equal(start.AddDays(1), stored.NextExecutionTime, TimeSpan.FromSeconds(1));
    }

    [Fact]
    public async Task AnUnpaidCustomerIsRefusedSchedulingAndAutomation()
    {
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var listing = new Listing { Title = "Lamp", eBayUserId = "seller1", Site = "US" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));

        await Assert.ThrowsAsync<FeatureNotAvailableForSubscription>(() => api.SubmitListingsAsync(host.CustomerId, null,
            new SubmitListingsRequest { ListingIds = [listing.ListingId], ScheduleOnWL = true, ScheduleDateTimeUTC = DateTime.UtcNow.AddMinutes(5) }, ""));
        await Assert.ThrowsAsync<FeatureNotAvailableForSubscription>(() => api.CreateAutoListRuleAsync(host.CustomerId, null,
            new AutoListRuleRequest { RuleName = "Daily", StartTime = DateTime.UtcNow.AddMinutes(5), ExecutionIntervalInDays = 1 }));
        Assert.Null((await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).SubmitSequenceNumber);
        Assert.Empty(await host.Db.GetAutoListRulesByName(host.CustomerId, "Daily"));
    }
}
