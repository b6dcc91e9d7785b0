using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>Queue-triggered jobs, dispatched the way 002's worker dispatches a queued message.</summary>
public class JobsQueueTests
{
    [Fact]
    public async Task ComputeFolderCountsForCustomerCompletesAndSavesFolderCounts()
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.ComputeFolderCountsForCustomer);
        message.ComputeCountsForFolderType = FolderTypeEnum.Listings;

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Empty(stored.Errors);
        Assert.NotEmpty(await host.Db.GetAllFolderCountsForCustomerAsync(host.CustomerId, FolderTypeEnum.Listings));
    }
}
