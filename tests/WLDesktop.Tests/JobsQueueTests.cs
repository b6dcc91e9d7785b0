using DordaNix.Library;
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

    [Fact]
    public async Task DeleteListingDeletesTheListing()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.DeleteListing);
        message.ListingId = listing.ListingId;

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Null(await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null));
    }

    [Fact]
    public async Task AFailedJobRecordsItsErrorOnTheMessage()
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.DeleteListing);
        message.ListingId = 0;

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
        Assert.Contains("ListingId must be a postive number", stored.Errors);
    }

    [Theory]
    [InlineData("", "RunTimeEnvironment is not specified")]
    [InlineData("Staging", "RunTimeEnvironment specified is not a valid value")]
    public async Task AMessageFailingValidationIsRefusedWithTheCodesError(string runTimeEnvironment, string error)
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.ComputeFolderCountsForCustomer);
        message.RunTimeEnvironment = runTimeEnvironment;

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
        Assert.Contains(error, stored.Errors);
        Assert.Empty(await host.Db.GetAllFolderCountsForCustomerAsync(host.CustomerId, null));
    }

    [Theory]
    [InlineData(MessageTypeEnum.DeleteListings)]
    [InlineData(MessageTypeEnum.DeleteActivityLogs)]
    public async Task AMessageWithNoJobClassIsMarkedFailedByTheWorker(MessageTypeEnum type)
    {
        var host = new JobsHost();

        var stored = await host.RunThroughService(host.Message(type));

        Assert.Equal($"{ProcessingStatusEnum.Failed}", stored.Status);
        Assert.Contains($"No queue triggered function of type: {type} exists.", stored.Errors);
    }

    [Fact]
    public async Task RefreshListingRecordsEbaysRefusalAndKeepsTheListing()
    {
        var host = new JobsHost();
        await host.Db.SaveeBaySellerAccount(host.CustomerId, new eBaySellerAccount
        {
            UserId = "seller1", Site = "US", eBayAuthToken = "token", AccessTokenExpiresAt = DateTime.UtcNow.AddHours(1),
            RefreshToken = "refresh", RefreshTokenExpiresAt = DateTime.UtcNow.AddYears(1)
        });
        var listing = new Listing { Title = "Lamp", eBayItemId = "110000000001", eBayUserId = "seller1", Site = "US", ListingStatus = "Active" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.RefreshListing);
        message.ListingId = listing.ListingId;

        var stored = await host.RunThroughService(message).WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
        // The eBay stand-in knows no such access token.
        Assert.Contains("Invalid IAF token.", stored.Errors);
        Assert.Equal("Lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).Title);
    }

    private static Task SaveSellerAccountAsync(JobsHost host) =>
        host.Db.SaveeBaySellerAccount(host.CustomerId, new eBaySellerAccount
        {
            UserId = "seller1", Site = "US", eBayAuthToken = "token", AccessTokenExpiresAt = DateTime.UtcNow.AddHours(1),
            RefreshToken = "refresh", RefreshTokenExpiresAt = DateTime.UtcNow.AddYears(1)
        });

    [Fact]
    public async Task AFailingJobIsRetriedUpToItsLimitAndThenEndsWithItsError()
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.RefreshCategoriesForSite);
        message.Site = "US";

        var stored = await host.RunThroughService(message).WaitAsync(TimeSpan.FromSeconds(120));

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
        Assert.Equal(5, stored.RetryCount);
        Assert.Equal(6, stored.DebugMessages.Count(m => m.StartsWith("RetryCount: ")));
        Assert.Equal(["eBayUserId is not specified"], stored.Errors);
    }

    [Fact]
    public async Task AddingASiteQueuesSixSiteJobsForTheCustomersEbayUserThatEachReachTheirEbayCall()
    {
        var host = new JobsHost();
        await SaveSellerAccountAsync(host);
        await UtilsType.InsertMessage_RefresheBayDetailsForSite(host.Db, host.CustomerId, true, "US", true);
        await UtilsType.InsertMessage_RefreshCategoriesForSite(host.Db, host.CustomerId, true, "US", true);
        await UtilsType.InsertMessage_RefreshCategoryMappingsForSite(host.Db, host.CustomerId, true, "US", true);
        await UtilsType.InsertMessage_RefreshCategoryFeaturesForSiteAsync(host.Db, host.CustomerId, true, "US", true);
        await UtilsType.InsertMessage_RefreshThemesAndDesignsForSite(host.Db, host.CustomerId, true, "US", true);
        await UtilsType.InsertMessage_RefreshItemCondtionPolicyForSite(host.Db, host.CustomerId, true, "US", true);

        var queued = await host.Db.GetQueuedMessagesForCustomer(host.CustomerId, -1);
        Assert.Equal(6, queued.Count);
        Assert.All(queued, m => Assert.Equal("seller1", m.eBayUserId));

        foreach (var message in queued)
        {
            var stored = await host.RunThroughService(message).WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
            Assert.DoesNotContain("eBayUserId is not specified", stored.Errors);
        }
    }

    [Fact]
    public async Task DuplicateListingOfTwoListingsMakesTwoNewListings()
    {
        var host = new JobsHost();
        var listings = new[] { new Listing { Title = "Lamp" }, new Listing { Title = "Vase" } };
        foreach (var listing in listings)
        {
            Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
            var message = host.Message(MessageTypeEnum.DuplicateListing);
            message.ListingId = listing.ListingId;
            Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);
        }

        var (stored, _) = await host.Db.GetAllListings(host.CustomerId, false, DownloadListingStatusEnum.ActiveAndEnded, false, false, false);
        Assert.Equal(["Lamp", "Lamp", "Vase", "Vase"], stored.Select(listing => (string)listing["Title"]!).Order());
    }

    [Fact]
    public async Task BulkChangeListingSetsTheLotSize()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp", ListingStatus = "Active" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.BulkChangeListing);
        message.ListingId = listing.ListingId;
        message.BulkEditFields = [new BulkEditField("LotSize") { NewValue = "3" }];

        var stored = await host.RunThroughService(message);

        Assert.Empty(stored.Errors);
        Assert.Equal(3, (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).LotSize);
    }
}
