using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

public class ApiFoldersViewsSettingsTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task ListingsAddedToUserFolderAreCountedAfterTheQueuedRecount()
    {
        var api = ApiServicesHost.Create(out var db);
        var listings = new[] { new Listing { ListingStatus = "Active" }, new Listing { ListingStatus = "Active" } };
        foreach (var listing in listings) await db.SaveListingAsync(CustomerId, listing);
        var folder = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Winter", ViewType = ViewTypeEnum.ListingView });

        Assert.Equal(2, await api.AddListingsToFolderAsync(CustomerId, new AddListingsToFolderRequest { FolderId = folder.FolderId, ListingIds = listings.Select(l => l.ListingId).ToList() }));
        await api.ComputeFolderCountsAsync(CustomerId, new ComputeFolderCountsRequest { FolderType = FolderTypeEnum.Listings }, "");
        var queued = Assert.Single(await db.GetQueuedMessagesForCustomer(CustomerId, 5, withLock: true));
        Assert.Equal(($"{MessageTypeEnum.ComputeFolderCountsForCustomer}", FolderTypeEnum.Listings), (queued.MessageType, queued.ComputeCountsForFolderType));

        await db.SaveAllFolderCounts(CustomerId, queued.ComputeCountsForFolderType);
        var counts = await api.GetFolderCountsAsync(CustomerId, new GetFolderCountsRequest { FolderType = FolderTypeEnum.Listings });
        Assert.Equal(2, counts.UserFolderCountsByFolderId[folder.FolderId]);
        // A customer without eBay accounts has only the "All"/"All" counts: All Listings (1) holds both.
        Assert.Equal(2, counts.SystemFolderCountsByFolderId[1]);
    }

    [Fact]
    public async Task SavedViewIsReadBack()
    {
        var api = ApiServicesHost.Create(out _);
        var request = new ViewRequest { ViewName = "Prices", ViewType = ViewTypeEnum.ListingView, Columns = [new ViewColumnRequest { DocumentType = "Listing", PropertyName = "Title" }] };
        await api.CreateViewAsync(CustomerId, request);
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.CreateViewAsync(CustomerId, request));

        var view = await api.GetViewDetailsAsync(CustomerId, ViewTypeEnum.ListingView, "Prices", false);
        Assert.Equal("Prices", view.ViewName);
        Assert.Equal("Title", Assert.Single(view.Columns).PropertyName);
    }

    [Fact]
    public async Task ViewIsRenamedAndARenameTheDatabaseRefusesKeepsTheView()
    {
        var api = ApiServicesHost.Create(out _);
        var request = new ViewRequest { ViewName = "Prices", ViewType = ViewTypeEnum.ListingView, Columns = [new ViewColumnRequest { DocumentType = "Listing", PropertyName = "Title" }] };
        await api.CreateViewAsync(CustomerId, request);

        // "overview" passes the name check but is refused by the save, as the generated Overview's name.
        request.ViewName = "overview";
        await Assert.ThrowsAsync<SaveToDbException>(() => api.UpdateViewAsync(CustomerId, ViewTypeEnum.ListingView, "Prices", request));
        Assert.Equal("Prices", (await api.GetViewDetailsAsync(CustomerId, ViewTypeEnum.ListingView, "Prices", false)).ViewName);

        request.ViewName = "Costs";
        Assert.Equal("Costs", (await api.UpdateViewAsync(CustomerId, ViewTypeEnum.ListingView, "Prices", request)).ViewName);
        Assert.Equal("Costs", (await api.GetViewDetailsAsync(CustomerId, ViewTypeEnum.ListingView, "Costs", false)).ViewName);
        await Assert.ThrowsAsync<NotFoundException>(() => api.GetViewDetailsAsync(CustomerId, ViewTypeEnum.ListingView, "Prices", false));
    }

    [Fact]
    public async Task LeafFoldersOfTheSameTitleUnderDifferentParentsAreAllListed()
    {
        var api = ApiServicesHost.Create(out _);
        var winter = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Winter", ViewType = ViewTypeEnum.ListingView });
        var summer = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Summer", ViewType = ViewTypeEnum.ListingView });
        await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Shoes", ViewType = ViewTypeEnum.ListingView, ParentFolderId = winter.FolderId });
        await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Shoes", ViewType = ViewTypeEnum.ListingView, ParentFolderId = summer.FolderId });

        var leaves = await api.GetAllLeafLevelUserManagedFoldersForViewAsync(CustomerId, ViewTypeEnum.ListingView);
        Assert.Equal(["Shoes", "Shoes"], leaves.UserManagedFolders.Select(f => f.Title));
    }

    [Fact]
    public async Task UpdatedPreferencesAreReadBackAndOutOfRangeLimitsRefused()
    {
        var api = ApiServicesHost.Create(out _);
        var request = new PreferencesRequest { Editor = new EditorCustomization { MaxCharsForTitle = 70, MaxCharsForSubTitle = 55, MaxCharsForSku = 40, HideSku = true }, ThumbnailHeight = 90,
            Duplication = new DuplicatePreferences(), FolderBehavior = new FolderBehavior(), Database = new DatabaseBackup() };
        await api.UpdatePreferencesAsync(CustomerId, null, request);

        var preferences = await api.GetPreferencesAsync(CustomerId);
        Assert.Equal((70, 40, true, 90), (preferences.Editor.MaxCharsForTitle, preferences.Editor.MaxCharsForSku, preferences.Editor.HideSku, preferences.ThumbnailHeight));
        request.Editor.MaxCharsForTitle = 81;
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.UpdatePreferencesAsync(CustomerId, null, request));
        Assert.Equal(70, (await api.GetPreferencesAsync(CustomerId)).Editor.MaxCharsForTitle);
    }

    [Fact]
    public async Task StorageLocationIsCreatedRenamedAndDeletedAndNamesStayUnique()
    {
        var api = ApiServicesHost.Create(out _);
        var location = await api.CreateStorageLocationAsync(CustomerId, new StorageLocationRequest { LocationName = "Shelf A", Country = "US", Location = "Garage" });
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.CreateStorageLocationAsync(CustomerId, new StorageLocationRequest { LocationName = "Shelf A", Country = "US", Location = "Attic" }));

        // As the StorageLocations screen does: the request is copied from the stored model.
        var request = location.CreateTargetFromSource<StorageLocationRequest, StorageLocation>();
        request.LocationName = "Shelf B";
        await api.UpdateStorageLocationAsync(CustomerId, request);
        Assert.Equal("Shelf B", Assert.Single(await api.GetAllStorageLocationsAsync(CustomerId)).LocationName);
        await api.DeleteStorageLocationAsync(CustomerId, location.LocationId);
        Assert.Empty(await api.GetAllStorageLocationsAsync(CustomerId));
    }

    [Fact]
    public async Task AnEmptySalesFolderShowsNoSales()
    {
        var api = ApiServicesHost.Create(out var db);
        var folder = await api.CreateFolderAsync(CustomerId, "", new AddFolderRequest { Title = "Gifts", ViewType = ViewTypeEnum.TransactionView });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", Title = "Brass Lamp" });

        Assert.Empty(await db.GetAllAsync(CustomerId, new ShowSalesRequest { ViewName = "Overview", FolderId = folder.FolderId, IsSystemFolder = false }));
    }

    [Fact]
    public async Task TheShippingDiscountProfileAskedForByIdIsReturned()
    {
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveeBayShippingDiscountProfile(CustomerId, new eBayShippingDiscountProfile { eBayUserId = "seller1", SiteId = "US", DiscountProfileId = "11", DiscountProfileName = "Flat" });
        await db.SaveeBayShippingDiscountProfile(CustomerId, new eBayShippingDiscountProfile { eBayUserId = "seller1", SiteId = "US", DiscountProfileId = "22", DiscountProfileName = "Combined" });

        Assert.Equal("Combined", (await db.GeteBayShippingDiscountProfileByIdAsync(CustomerId, "seller1", "US", "22"))?.DiscountProfileName);
        Assert.Equal("Flat", (await db.GeteBayShippingDiscountProfileByIdAsync(CustomerId, "seller1", "US", "11"))?.DiscountProfileName);
    }
}
