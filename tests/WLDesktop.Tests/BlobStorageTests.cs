using System.Text;
using ClosedXML.Excel;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.BackgroundTasks.eBay;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>The jobs that keep their files in blob storage, against Azurite.</summary>
public class BlobStorageTests
{
    private readonly string CustomerId = Random.Shared.Next(10_000_000, 99_999_999).ToString();

    [Fact]
    public async Task PicturesUploadedThroughTheContainersSasUrlAreSavedOnTheListing()
    {
        var api = ApiServicesHost.Create(out var db);
        var listing = new Listing { Title = "Brass Lamp" };
        await db.SaveListingAsync(CustomerId, listing);
        string sasUrl = (await api.GenerateBlobContainerSasUrlAsync(CustomerId))!;
        var request = new UpdateListingPicturesRequest { ListingId = listing.ListingId };
        foreach (string name in new[] { "front.png", "back.png" })
        {
            string url = await BlobStorageService.SavePictureInBlobStorage(CustomerId, sasUrl, new MemoryStream(Encoding.ASCII.GetBytes(name)), name);
            request.UploadedPathsLocal.Add(url);
            request.Thumbnails.Add(url);
            request.Mediums.Add(url);
        }

        await api.UpdatePictures(CustomerId, request, null!);

        var pictures = (await db.GetListingByIdAsync(CustomerId, listing.ListingId, false, null, null, null))!.Pictures;
        Assert.Equal(request.UploadedPathsLocal, pictures.Select(p => p.UploadedPathLocal));
        Assert.Equal("back.png", Encoding.ASCII.GetString(await Azurite.GetAsync(pictures[1].UploadedPathLocal)));
    }

    [Fact]
    public async Task AShopifyProductPictureSentGZippedIsStoredAsItsOwnBytes()
    {
        var api = ApiServicesHost.Create(out _);
        byte[] picture = Encoding.ASCII.GetBytes("not really a png");

        var response = await api.UploadImage(CustomerId, new UploadFileRequest { FileName = "lamp.png", FileContent = await UtilsType.CompressAsync(picture), IsGZipped = true });

        Assert.Equal(picture, await Azurite.GetAsync(response.FullURL));
    }

    [Fact]
    public async Task ACsvFileUploadedAsTheScreenDoesIsReadBackByCreateListingsFromCsv()
    {
        var host = new JobsHost();
        var api = ApiServicesHost.Create(out _);
        var upload = await api.UploadFilesToBlobStorage(host.CustomerId,
            new UploadFileRequest { FileName = "lamps.csv", FileContent = await UtilsType.CompressAsync(Encoding.UTF8.GetBytes("Title\nLamp 1\nLamp 2\n")), IsGZipped = true });
        var message = host.Message(MessageTypeEnum.CreateListingsFromCsv);
        message.FileURL = upload.URL;

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Equal(2, (await host.Db.GetAllFileRowNumbersForCSVFileNameAsync(host.CustomerId, "lamps.csv", false)).Count);
    }

    [Fact]
    public async Task SalesReportExportIsAWorkbookWithOneRowPerSale()
    {
        var api = ApiServicesHost.Create(out var db);
        var sold = DateTime.UtcNow.AddHours(-1);
        await db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ItemTitle = "Brass Lamp", ItemId = "111", Quantity = 1, OrderSubTotal = 40, SaleDate = sold }],
            ["2-1"] = [new() { OrderLineItemId = "2-1", ItemTitle = "Store Mug", ItemId = "222", Quantity = 1, OrderSubTotal = 9, SaleDate = sold }],
        }, null, null, null);

        string url = await api.ExportSalesReportAsync(CustomerId, null!, DateTime.UtcNow.AddDays(-2), DateTime.UtcNow, null, null, null);

        using var workbook = new XLWorkbook(new MemoryStream(await Azurite.GetAsync(url)));
        var sheet = workbook.Worksheet("Sales Report");
        Assert.Equal(3, sheet.LastRowUsed()!.RowNumber());
        string cells = string.Join("|", sheet.CellsUsed().Select(c => c.GetString()));
        Assert.Contains("Brass Lamp", cells);
        Assert.Contains("Store Mug", cells);
    }

    [Fact]
    public async Task InvoicesNameTheShippingServiceTheBuyerChoseByItsCode()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.InsertAllSystemInvoiceTemplates();
        await db.SaveeBayShippingServiceAsync(new eBayShippingService { SiteId = "0", ShippingServiceId = 7, ShippingService = "USPSPriority", Description = "USPS Priority Mail" });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", ItemId = "111", ListingSiteId = "0", ShippingServiceSelected = "USPSPriority", QuantityPurchased = 1, TransactionPrice = 40 });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "2-1", OrderId = "O-2", ItemId = "222", ListingSiteId = "0", ShippingServiceSelected = "USPSPriority", QuantityPurchased = 2, TransactionPrice = 9 });

        var urls = await api.GenerateInvoicesAsync(CustomerId, new GenerateInvoicesRequest { OrderIds = ["O-1", "O-2"] }, false);

        Assert.Equal(["O-1", "O-2"], urls.Keys.Order());
        foreach (string url in urls.Values)
        {
            Assert.Contains("USPS Priority Mail", Encoding.UTF8.GetString(await Azurite.GetAsync(url)));
        }
    }

    [Fact]
    public async Task AnInvoiceIsReadOnlyThroughTheLinkHandedOutAlsoWhenShownAgain()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.InsertAllSystemInvoiceTemplates();
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", ItemId = "111", ListingSiteId = "0", BuyerUserId = "buyer-one", QuantityPurchased = 1, TransactionPrice = 40 });

        string url = (await api.GenerateInvoicesAsync(CustomerId, new GenerateInvoicesRequest { OrderIds = ["O-1"] }, false))["O-1"];
        string shownAgain = (await api.GenerateInvoicesAsync(CustomerId, new GenerateInvoicesRequest { OrderIds = ["O-1"] }, false))["O-1"];

        Assert.NotEmpty(await Azurite.GetAsync(shownAgain));
        await Assert.ThrowsAsync<HttpRequestException>(() => Azurite.GetAsync(new Uri(url).GetLeftPart(UriPartial.Path)));
    }

    [Fact]
    public async Task ThePickListReportListsThePaidUnshippedOrders()
    {
        var host = new JobsHost();
        await host.Db.SaveListingAsync(host.CustomerId, new Listing { Title = "Brass Lamp", eBayItemId = "111" });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", ItemId = "111", IsPaid = true, QuantityPurchased = 1 });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderLineItemId = "2-1", OrderId = "O-2", ItemId = "222", IsPaid = true, QuantityPurchased = 2 });
        await host.Db.SaveTransaction(host.CustomerId, new Transaction { OrderLineItemId = "3-1", OrderId = "O-3", ItemId = "333", IsPaid = true, IsShipped = true, QuantityPurchased = 1 });

        var stored = await host.RunThroughService(host.Message(MessageTypeEnum.GeneratePickListReport));

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        string html = Encoding.UTF8.GetString(await Azurite.GetAsync(Assert.Single(stored.InfoMessages)["Download Url: ".Length..]));
        Assert.Contains("Brass Lamp", html);
        Assert.Contains("eBay Item Id: 222", html);
        Assert.DoesNotContain("333", html);
    }
}
