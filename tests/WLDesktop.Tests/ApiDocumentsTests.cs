using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ClosedXML.Excel;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using ShopifySharp;
using Xunit;

namespace WLDesktop.Tests;

public class ApiDocumentsTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task ConsignorStatementIsAPdfWithEachConsignorsSales()
    {
        using var blobs = new LocalBlobEndpoint();
        var api = ApiServicesHost.Create(out var db, blobs.ConnectionString);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, EmailAddress = "owner@shop.example" });
        await db.SaveConsignor(CustomerId, new Consignor { ConsignorId = 7, ConsignorName = "Ann Lee" });
        var sold = DateTime.UtcNow.AddHours(-1);
        await db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ConsignorId = 7, ItemTitle = "Brass Lamp", ItemId = "111", Quantity = 1, OrderSubTotal = 40, SaleDate = sold }],
            ["2-1"] = [new() { OrderLineItemId = "2-1", ItemTitle = "Store Mug", ItemId = "222", Quantity = 1, OrderSubTotal = 9, SaleDate = sold }],
        }, null, null, null);

        string url = await api.GenerateConsignorStatement(CustomerId, null, new SalesReportRequest { StartDate = DateTime.Today.AddDays(-2), EndDate = DateTime.Today });

        byte[] pdf = blobs.Get(url);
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
    public async Task SalesExportIsAWorkbookWithAHeaderAndOneRowPerTransaction()
    {
        using var blobs = new LocalBlobEndpoint();
        var api = ApiServicesHost.Create(out var db, blobs.ConnectionString);
        var now = DateTime.UtcNow;
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "1-1", OrderId = "O-1", BuyerUserId = "buyer-one", Title = "Brass Lamp", CreatedDate = now.AddDays(-1) });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "2-1", OrderId = "O-2", BuyerUserId = "buyer-two", Title = "Store Mug", CreatedDate = now.AddDays(-2) });
        await db.SaveTransaction(CustomerId, new Transaction { OrderLineItemId = "3-1", OrderId = "O-3", BuyerUserId = "buyer-old", Title = "Old Chair", CreatedDate = now.AddDays(-40) });

        string url = await api.ExportToExcelAsync(CustomerId, new ExportTransactionsRequest { StartDate = now.AddDays(-7), EndDate = now });

        using var workbook = new XLWorkbook(new MemoryStream(blobs.Get(url)));
        var sheet = workbook.Worksheet("Transactions");
        Assert.Equal(3, sheet.LastRowUsed()!.RowNumber());
        string cells = string.Join("|", sheet.CellsUsed().Select(c => c.GetString()));
        Assert.Contains("Order Id", cells);
        Assert.Contains("buyer-one", cells);
        Assert.Contains("buyer-two", cells);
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

/// <summary>
/// A local endpoint in place of Azure Blob Storage for the storage connection string: every request is
/// answered 201 Created, and the body of each blob upload is kept by its path.
/// </summary>
internal sealed class LocalBlobEndpoint : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly ConcurrentDictionary<string, byte[]> blobs = new();

    public string ConnectionString { get; }

    public LocalBlobEndpoint()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        ConnectionString = $"DefaultEndpointsProtocol=http;AccountName=local;AccountKey={Convert.ToBase64String(new byte[32])};BlobEndpoint=http://127.0.0.1:{port}/local;";
        _ = Task.Run(ServeAsync);
    }

    public byte[] Get(string url) => blobs[Uri.UnescapeDataString(new Uri(url).AbsolutePath)];

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
            using var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            if (context.Request.HttpMethod == "PUT" && string.IsNullOrEmpty(context.Request.Url!.Query))
            {
                blobs[Uri.UnescapeDataString(context.Request.Url.AbsolutePath)] = body.ToArray();
            }
            context.Response.StatusCode = 201;
            context.Response.Headers["ETag"] = "\"1\"";
            context.Response.Headers["Last-Modified"] = DateTime.UtcNow.ToString("R");
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
