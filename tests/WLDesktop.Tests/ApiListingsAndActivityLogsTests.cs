using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models.Shared;
using MongoDB.Driver;
using Xunit;

namespace WLDesktop.Tests;

public class ApiListingsAndActivityLogsTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task AListingSavedInAFolderIsEditedAndSavedAgainInItsFolder()
    {
        var api = ApiServicesHost.Create(out var db);
        var folder = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Winter", ViewType = ViewTypeEnum.ListingView });
        var saved = await api.SaveListingAsync(CustomerId, null, new ListingRequest { Title = "Blue teapot", FolderId = folder.FolderId }, null);

        // As the listing editor does: the request is copied from the listing it shows.
        var request = UtilsType.CreateTargetFromSource<ListingRequest, ListingResponse>(saved);
        request.Title = "Red teapot";
        var again = await api.SaveListingAsync(CustomerId, null, request, null);

        Assert.Equal((saved.ListingId, "Red teapot"), (again.ListingId, again.Title));
        Assert.Equal(folder.FolderId, Assert.Single(await db.GetFoldersForContentIdAsync(CustomerId, ContentTypeEnum.LI, $"{saved.ListingId}")).FolderId);
    }

    [Fact]
    public async Task ListingsWhoseIdsAreOneApartAreEachFoundByTheirOwnId()
    {
        // Ids are UTC ticks (about 6.4e17), past where doubles are 1 apart: listings imported together get such ids.
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 639328163856872925, Title = "G1 Batch 1" });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 639328163856872926, Title = "G1 Batch 2" });

        Assert.Equal("G1 Batch 1", (await db.GetListingByIdAsync(CustomerId, 639328163856872925, false, "", "", "")).Title);
        Assert.Equal("G1 Batch 2", (await db.GetListingByIdAsync(CustomerId, 639328163856872926, false, "", "", "")).Title);
        Assert.Null(await db.GetListingByIdAsync(CustomerId, 639328163856872927, false, "", "", ""));
    }

    [Fact]
    public async Task ActivityLogsAreFilteredByTypeAndShowTheirErrors()
    {
        var api = ApiServicesHost.Create(out var db);
        var failed = new ActivityLog(ActivityTypeEnum.SendToShopify, CustomerId) { Errors = ["No store"] };
        await db.SaveActivityLog(failed);
        await db.SaveActivityLog(new ActivityLog(ActivityTypeEnum.BulkChangeListings, CustomerId) { IsSuccessful = true });

        var (logs, total, _) = await api.GetAllActivityLogsAsync(CustomerId, new GetActivityLogsRequest { ActivityType = $"{ActivityTypeEnum.SendToShopify}" });

        var log = Assert.Single(logs);
        Assert.Equal((1, $"{ActivityTypeEnum.SendToShopify}", true), (total, log.ActivityType, log.HasErrors));

        // Listing a log completes it; it stays listed the next time (the page's Show), as no "only completed" was asked.
        Assert.Single((await api.GetAllActivityLogsAsync(CustomerId, new GetActivityLogsRequest { ActivityType = $"{ActivityTypeEnum.SendToShopify}" })).Item1);
    }

    [Fact]
    public async Task TheSecondPageOfActivityLogsHoldsTheRest()
    {
        var api = ApiServicesHost.Create(out var db);
        for (var i = 0; i < 3; i++)
        {
            await db.SaveActivityLog(new ActivityLog(ActivityTypeEnum.BulkChangeListings, CustomerId));
        }
        var request = new GetActivityLogsRequest { MaxItemsToFetch = 2 };
        Assert.Equal(2, (await api.GetAllActivityLogsAsync(CustomerId, request)).Item1.Count);

        // The page sends the token back as ApiHelperDesktop.GetActivityLogs handed it out.
        request.ContinuationToken = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(request.ContinuationToken);
        Assert.Single((await api.GetAllActivityLogsAsync(CustomerId, request)).Item1);
    }

    [Fact]
    public async Task SearchForATitleCountsAndListsOnlyTheCustomersListingsOfThatTitle()
    {
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 1, Title = "Teapot" });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 2, Title = "Teapot stand" });
        await db.SaveListingAsync("5678", new Listing { ListingId = 3, Title = "Teapot" });
        ShowListingsRequest Search() => new() { ViewName = "Overview", SearchParams = new SearchModel { MustSatisfyAllConditions = true,
            SearchConditions = [new RuleCondition { FieldName = "Title", DataType = DataTypeEnum.String, Operator = OperationEnum.EqualTo, StartingFieldValue = "teapot" }] } };

        Assert.Equal(1, (await db.GetCountOfListingsAsync(CustomerId, Search())).count);
        Assert.Equal(1, Assert.Single(await db.GetAllAsync(CustomerId, Search())).ListingId);
    }

    [Fact]
    public async Task TheSecondPageOfASortedSearchHoldsTheNextListingsWithOnlyTheNamedFields()
    {
        var db = MongoStandIn.CreateManager(out _);
        foreach (var id in new long[] { 4, 1, 5, 3, 2 })
        {
            await db.SaveListingAsync(CustomerId, new Listing { ListingId = id, Title = $"Teapot {id}", Sku = $"TP-{id}" });
        }

        var page = await db.SearchAsync(MongoCollectionNames.Listing, new PaginationOption { PageNumber = 2, MaxItemsToFetch = 2 },
            Builders<Listing>.Filter.Eq(l => l.CustomerId, CustomerId), Builders<Listing>.Sort.Ascending(l => l.ListingId), ["ListingId", "Title"]);

        Assert.Equal([(3L, "Teapot 3"), (4L, "Teapot 4")], page.Select(l => (l.ListingId, l.Title)));
        Assert.All(page, l => Assert.Null(l.Sku));
    }

    [Fact]
    public async Task ASortedSearchWithNoFieldListReturnsWholeListings()
    {
        var db = MongoStandIn.CreateManager(out _);
        foreach (var id in new long[] { 2, 1 })
        {
            await db.SaveListingAsync(CustomerId, new Listing { ListingId = id, Title = $"Teapot {id}", Sku = $"TP-{id}" });
        }

        var found = await db.SearchAsync(MongoCollectionNames.Listing, new PaginationOption { PageNumber = 1, MaxItemsToFetch = 10 },
            Builders<Listing>.Filter.Eq(l => l.CustomerId, CustomerId), Builders<Listing>.Sort.Ascending(l => l.ListingId), null);

        Assert.Equal([(1L, "Teapot 1", "TP-1"), (2L, "Teapot 2", "TP-2")], found.Select(l => (l.ListingId, l.Title, l.Sku)));
    }

    [Fact]
    public async Task AnActivityLogListedAfterItsTaskFinishedKeepsTheTimeTheTaskEnded()
    {
        var api = ApiServicesHost.Create(out var db);
        var log = new ActivityLog(ActivityTypeEnum.BulkChangeListings, CustomerId) { ProcessingStartTime = DateTime.UtcNow.AddHours(-2) };
        await db.SaveActivityLog(log);
        var ended = DateTime.UtcNow.AddHours(-1);
        await db.SaveMessage(new QueueMessage(CustomerId, $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.ComputeFolderCountsForCustomer)
        {
            IsSavedInDb = true, ActivityLogId = log.id, Status = $"{ProcessingStatusEnum.CompletedSuccessfully}",
            ProcessingStartTime = DateTime.UtcNow.AddHours(-2), ProcessingEndTime = ended
        });

        var listed = Assert.Single((await api.GetAllActivityLogsAsync(CustomerId, new GetActivityLogsRequest())).Item1);

        Assert.True(listed.IsCompleted);
        Assert.Equal(ended, listed.ProcessingEndTime!.Value, TimeSpan.FromSeconds(1));
        Assert.Equal(ended, (await db.GetActivityLogById(CustomerId, log.id)).ProcessingEndTime!.Value, TimeSpan.FromSeconds(1));
    }

    [Fact]
    public async Task AListingFoundByItsEbayItemIdCarriesItsFolder()
    {
        var api = ApiServicesHost.Create(out var db);
        var listing = new Listing { Title = "Blue teapot", eBayItemId = "110001" };
        await db.SaveListingAsync(CustomerId, listing);
        var folder = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Winter", ViewType = ViewTypeEnum.ListingView });
        await api.AddListingsToFolderAsync(CustomerId, new AddListingsToFolderRequest { FolderId = folder.FolderId, ListingIds = [listing.ListingId] });

        Assert.Equal(folder.FolderId, (await db.GetListingByIdAsync(CustomerId, 0, false, "110001", "", "")).FolderId);
    }
}
