using System.Diagnostics;
using ClosedXML.Excel;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.ShopifyApi;
using ShopifySharp;
using Xunit;

namespace WLDesktop.Tests;

public class ApiDocumentsTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task ConsignorStatementIsAPdfWithEachConsignorsSales()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, EmailAddress = "owner@shop.example" });
        await db.SaveConsignor(CustomerId, new Consignor { ConsignorId = 7, ConsignorName = "Ann Lee" });
        var sold = DateTime.UtcNow.AddHours(-1);
        await db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ConsignorId = 7, ItemTitle = "Brass Lamp", ItemId = "111", Quantity = 1, OrderSubTotal = 40, SaleDate = sold }],
            ["2-1"] = [new() { OrderLineItemId = "2-1", ItemTitle = "Store Mug", ItemId = "222", Quantity = 1, OrderSubTotal = 9, SaleDate = sold }],
        }, null, null, null);

        string url = await api.GenerateConsignorStatement(CustomerId, null, new SalesReportRequest { StartDate = DateTime.Today.AddDays(-2), EndDate = DateTime.Today });

        byte[] pdf = await Azurite.GetAsync(url);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        string? text = PdfText(pdf);
        if (text != null)
        {
            Assert.Contains("Ann Lee", text);
            Assert.Contains("Brass Lamp(111)", text);
            Assert.DoesNotContain("Store Mug", text);  // a sale with no consignor is on no statement
        }
    }

    [Fact]
    public async Task ConsignorStatementOfAPeriodWithNoSalesIsAnEmptyPdf()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, EmailAddress = "owner@shop.example" });

        string url = await api.GenerateConsignorStatement(CustomerId, null, new SalesReportRequest { StartDate = DateTime.Today.AddYears(-1), EndDate = DateTime.Today.AddYears(-1) });

        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(await Azurite.GetAsync(url), 0, 4));
    }

    [Fact]
    public async Task ConsignorExportOfAChosenConsignorHoldsOnlyTheirSales()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, AvailableFeaures = [$"{DordaNix.Library.Types.Feature.Consignor}"] });
        var dora = await api.CreateConsignorAsync(CustomerId, new ConsignorRequest { ConsignorName = "Dora" });
        await db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ConsignorId = 7, ItemTitle = "Mantel clock", ItemId = "111", Quantity = 1, OrderSubTotal = 25, SaleDate = DateTime.UtcNow.AddHours(-1) }],
            ["2-1"] = [new() { OrderLineItemId = "2-1", ConsignorId = dora.ConsignorId, ItemTitle = "Oak desk", ItemId = "222", Quantity = 1, OrderSubTotal = 90, SaleDate = DateTime.UtcNow.AddHours(-1) }],
        }, null, null, null);

        string url = await api.ExportConsignorReportToExcelAsync(CustomerId, null!, DateTime.UtcNow.AddDays(-2), DateTime.UtcNow.AddDays(1), null!, dora.ConsignorId, null);

        using var workbook = new XLWorkbook(new MemoryStream(await Azurite.GetAsync(url)));
        Assert.Equal(2, workbook.Worksheet(1).LastRowUsed()!.RowNumber());
        Assert.Contains(workbook.Worksheet(1).CellsUsed(), cell => cell.GetString() == "Oak desk");
    }

    [Fact]
    public async Task SalesExportIsAWorkbookWithAHeaderAndOneRowPerTransaction()
    {
        var api = ApiServicesHost.Create(out var db);
        var now = DateTime.UtcNow;
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", BuyerUserId = "buyer-one", Title = "Brass Lamp", CreatedDate = now.AddDays(-1) });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "2-1", OrderId = "O-2", BuyerUserId = "buyer-two", Title = "Store Mug", CreatedDate = now.AddDays(-2) });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "3-1", OrderId = "O-3", BuyerUserId = "buyer-old", Title = "Old Chair", CreatedDate = now.AddDays(-40) });

        string url = await api.ExportToExcelAsync(CustomerId, new ExportTransactionsRequest { StartDate = now.AddDays(-7), EndDate = now });

        using var workbook = new XLWorkbook(new MemoryStream(await Azurite.GetAsync(url)));
        var sheet = workbook.Worksheet("Transactions");
        Assert.Equal(3, sheet.LastRowUsed()!.RowNumber());
        string cells = string.Join("|", sheet.CellsUsed().Select(c => c.GetString()));
        Assert.Contains("Order Id", cells);
        Assert.Contains("buyer-one", cells);
        Assert.Contains("buyer-two", cells);
    }

    [Fact]
    public async Task SalesExportIsReadOnlyThroughTheLinkHandedOut()
    {
        var api = ApiServicesHost.Create(out var db);
        var now = DateTime.UtcNow;
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", BuyerUserId = "buyer-one", Title = "Brass Lamp", CreatedDate = now.AddDays(-1) });

        string url = await api.ExportToExcelAsync(CustomerId, new ExportTransactionsRequest { StartDate = now.AddDays(-7), EndDate = now });

        Assert.NotEmpty(await Azurite.GetAsync(url));
        await Assert.ThrowsAsync<HttpRequestException>(() => Azurite.GetAsync(new Uri(url).GetLeftPart(UriPartial.Path)));
    }

    [Fact]
    public async Task DesktopListingsExportIsAWorkbookFileWithAHeaderAndTheChosenListings()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, AvailableFeaures = [$"{DordaNix.Library.Types.Feature.CSVExport}"] });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 11, Title = "Brass Lamp" });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 12, Title = "Store Mug" });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 13, Title = "Old Chair" });

        string file = Assert.Single(await api.ExportToExcelAsync(CustomerId, new ExportListingsRequest { ListingIds = [11, 12], IsDesktop = true }));
        try
        {
            using var workbook = new XLWorkbook(file);
            var sheet = workbook.Worksheet("Listings");
            Assert.Equal(3, sheet.LastRowUsed()!.RowNumber());
            Assert.Equal(["M", "M"], sheet.Column(1).CellsUsed().Skip(1).Select(c => c.GetString()));
            string cells = string.Join("|", sheet.CellsUsed().Select(c => c.GetString()));
            Assert.Contains("Brass Lamp", cells);
            Assert.Contains("Store Mug", cells);
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public async Task ListingsExportKeptInBlobStorageIsReadOnlyThroughTheLinkHandedOut()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, AvailableFeaures = [$"{DordaNix.Library.Types.Feature.CSVExport}"] });
        await db.SaveListingAsync(CustomerId, new Listing { ListingId = 11, Title = "Brass Lamp" });

        string url = Assert.Single(await api.ExportToExcelAsync(CustomerId, new ExportListingsRequest { ListingIds = [11] }));

        using var workbook = new XLWorkbook(new MemoryStream(await Azurite.GetAsync(url)));
        Assert.Contains(workbook.Worksheet("Listings").CellsUsed(), cell => cell.GetString() == "Brass Lamp");
        await Assert.ThrowsAsync<HttpRequestException>(() => Azurite.GetAsync(new Uri(url).GetLeftPart(UriPartial.Path)));
    }

    [Fact]
    public async Task PublishingAShopifyProductPublishesItInTheStoreAndSavesIt()
    {
        Environment.SetEnvironmentVariable("SHOPIFY_STUB_DIR", Directory.CreateTempSubdirectory().FullName);
        var api = ApiServicesHost.Create(out var db);
        const string shop = "test-shop.myshopify.com";
        var store = new ProductService(shop, "token");
        var product = await store.CreateAsync(new Product { Title = "Brass Lamp" }, new ProductCreateOptions { Published = false });
        await db.SaveShopifyStore(CustomerId, new ShopifyStore { ShopifyStoreName = shop, AccessToken = "token" });

        var published = await api.PublishShopifyProduct(CustomerId, new PublishShopifyProductsRequest { ShopifyProductIds = [$"{product.Id}"], ToPublish = true });

        Assert.Equal("Brass Lamp", Assert.Single(published).Title);
        Assert.NotNull((await store.GetAsync(product.Id!.Value)).PublishedAt);
        Assert.Equal("Brass Lamp", (await db.GetShopifyProductById(CustomerId, $"{product.Id}"))?.Title);
    }

    [Fact]
    public async Task AllProductsOfAShopifyStoreAreReadPastItsFirstPage()
    {
        Environment.SetEnvironmentVariable("SHOPIFY_STUB_DIR", Directory.CreateTempSubdirectory().FullName);
        var store = new ProductService("paged-shop.myshopify.com", "token");
        for (int i = 0; i < 51; i++)
            await store.CreateAsync(new Product { Title = $"Mug {i}" });

        Assert.Equal(51, (await ShopifyManager.GetAllProducts("paged-shop.myshopify.com", "token")).Count());
    }

    /// <summary>The PDF's text through poppler's pdftotext, or null where the tool is not installed.</summary>
    private static string? PdfText(byte[] pdf)
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, pdf);
        try
        {
            using var process = Process.Start(new ProcessStartInfo("pdftotext", [file, "-"]) { RedirectStandardOutput = true });
            string text = process!.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }
        catch (System.ComponentModel.Win32Exception) { return null; }
        finally { File.Delete(file); }
    }
}
