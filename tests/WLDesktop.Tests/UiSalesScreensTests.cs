using System.Net;
using System.Net.Sockets;
using Bunit;
using ClosedXML.Excel;
using DordaNix.Library.DataAccess.Models;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Pages;
using SharedUserInterface.Shared;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>The Sales, report, Shopify and account screens as a signed-in owner opens them.</summary>
[Collection("Ui")]
public class UiSalesScreensTests : UiTestContext
{
    [Fact]
    public async Task OrderDetailsOpensFromTheSalesGridWithTheOrdersTransactions()
    {
        await SignInAsync();
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-7", OrderLineItemId = "L-7", Title = "Green jug", Name = "Ann Buyer", IsPaid = true });
        var dialogs = Render<MudDialogProvider>();
        Render<MudPopoverProvider>();
        var page = Render<Sales>();
        page.WaitForAssertion(() => Assert.Contains("Green jug", page.Markup), TimeSpan.FromSeconds(10));

        page.Find("tbody input[type=checkbox]").Change(true);
        page.FindAll(".mud-toolbar button")[0].Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Ann Buyer", dialogs.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task OrderDetailsOfAnUnknownOrderShowsTheMessage()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();

        Render<OrderDetails>(parameters => parameters.Add(page => page.OrderId, "NO-SUCH-ORDER"));

        snackbars.WaitForAssertion(() => Assert.Contains("Order Id NO-SUCH-ORDER is invalid", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task OrderDetailsLoadsTheNextOrderWhenItsIdChanges()
    {
        await SignInAsync();
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-1", OrderLineItemId = "L-1", Name = "Ann Buyer" });
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-2", OrderLineItemId = "L-2", Name = "Bob Buyer" });
        var page = Render<OrderDetails>(parameters => parameters.Add(details => details.OrderId, "O-1"));
        page.WaitForAssertion(() => Assert.Contains("Ann Buyer", page.Markup), TimeSpan.FromSeconds(10));

        page.Render(parameters => parameters.Add(details => details.OrderId, "O-2"));

        page.WaitForAssertion(() => Assert.Contains("Bob Buyer", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SalesTaxReportViewReportShowsTheTaxedSales()
    {
        await SignInAsync();
        await Db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ItemTitle = "Brass Lamp", ItemId = "111", Quantity = 1, OrderSubTotal = 40, CMP_SalesTaxAmount = 3.2m, Currency = "USD", SaleDate = DateTime.UtcNow.AddHours(-1) }],
        }, null, null, null);
        var dialogs = Render<MudDialogProvider>();
        var page = Render<SharedUserInterface.Pages.SalesTaxReport>();

        page.FindAll("button").Single(button => button.TextContent.Trim() == "View Report").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Brass Lamp", dialogs.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SalesTaxReportViewWithTheDatesClearedShowsThisMonthsSales()
    {
        await SignInAsync();
        await Db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ItemTitle = "Brass Lamp", ItemId = "111", Quantity = 1, OrderSubTotal = 40, CMP_SalesTaxAmount = 3.2m, Currency = "USD", SaleDate = DateTime.UtcNow.AddSeconds(-5) }],
        }, null, null, null);
        var dialogs = Render<MudDialogProvider>();
        var page = Render<SharedUserInterface.Pages.SalesTaxReport>();
        var picker = page.FindComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.ClearAsync());  // the picker's Clear action

        page.FindAll("button").Single(button => button.TextContent.Trim() == "View Report").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Brass Lamp", dialogs.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public Task SalesTaxReportGenerateSendsTheSignedInTokenAndShowsItQueued() => GenerateSendsTheSignedInTokenAndShowsItQueued<SharedUserInterface.Pages.SalesTaxReport>();

    [Fact]
    public Task ConsignorReportGenerateSendsTheSignedInTokenAndShowsItQueued() => GenerateSendsTheSignedInTokenAndShowsItQueued<ConsignorReport>();

    [Fact]
    public async Task ConsignorReportGenerateSendsThePickedRange()
    {
        await SignInAsync();
        var webApi = WebApi.Value;
        var page = Render<ConsignorReport>();
        var picker = page.FindComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.DateRangeChanged.InvokeAsync(new DateRange(new DateTime(2024, 3, 1), new DateTime(2024, 3, 15))));

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Generate Report").Click();

        var call = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        call.Response.Close("{\"StatusCode\":200,\"Data\":\"Sales report queued\"}"u8.ToArray(), false);
        Assert.Equal(new DateTime(2024, 3, 1).ToUniversalTime(), DateTime.Parse(call.Request.QueryString["startDate"]!, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal));
    }

    /// <summary>The web API the Generate tests answer as; WLWebApiClient's base URL can be set only once a process.</summary>
    private static readonly Lazy<HttpListener> WebApi = new(() =>
    {
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var webApi = new HttpListener { Prefixes = { $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/" } };
        port.Stop();
        webApi.Start();
        WLWebApiClient.SetBaseUrl(webApi.Prefixes.Single().TrimEnd('/'));
        return webApi;
    });

    private async Task GenerateSendsTheSignedInTokenAndShowsItQueued<TPage>() where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        await SignInAsync();
        JSInterop.Setup<string?>("localStorage.getItem", $"{CachedDataItemKey.ApiToken}").SetResult("tax-report-token");
        var webApi = WebApi.Value;
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<TPage>();

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Generate Report").Click();

        var call = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Bearer tax-report-token", call.Request.Headers["Authorization"]);
        call.Response.Close(System.Text.Encoding.UTF8.GetBytes("{\"StatusCode\":200,\"Data\":\"Sales report queued\"}"), false);
        snackbars.WaitForAssertion(() => Assert.Contains("Sales report queued", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SalesReportGenerateQueuesTheOnlyPaidConsignorsFilter()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<SharedUserInterface.Pages.SalesReport>();

        page.Find("input[type=checkbox]").Change(true);
        page.FindAll("button").Single(button => button.TextContent.Trim() == "Generate Report").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Sales Report generation queued", snackbars.Markup), TimeSpan.FromSeconds(10));
        var queued = await Db.GetAllMessagesForCustomer(CustomerId, null, null, null, null, $"{DordaNix.Library.Types.MessageTypeEnum.GenerateSalesReport}", null, null, true, null);
        Assert.True(Assert.Single(queued).OnlyPaidConsignors);
    }

    [Fact]
    public async Task EditProfileSaveSendsTheSignedInToken()
    {
        await SignInAsync();
        var webApi = WebApi.Value;
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<EditProfile>();
        var load = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        load.Response.Close("{\"StatusCode\":200,\"Data\":{\"EmailAddress\":\"owner@example.com\",\"FirstName\":\"Sam\",\"LastName\":\"Lee\",\"TelephoneNumber\":\"555\"}}"u8.ToArray(), false);
        page.WaitForAssertion(() => Assert.Contains(page.FindAll("input"), input => input.GetAttribute("value") == "Sam"), TimeSpan.FromSeconds(10));

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        var save = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.StartsWith("Bearer ", save.Request.Headers["Authorization"]);
        save.Response.Close("{\"StatusCode\":200}"u8.ToArray(), false);
        snackbars.WaitForAssertion(() => Assert.Contains("Your profile is successfully updated", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ResetPasswordSendsTheMailedCodeForTheWebApiToCheck()
    {
        var webApi = WebApi.Value;
        var page = Render<ResetPassword>();
        page.FindComponents<MudTextField<string>>().Single(field => field.Instance.Label == "E-mail").Find("input").Change("sam@example.com");
        page.FindAll("button").Single(button => button.TextContent.Trim() == "Send Email with OTP").Click();
        var send = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        send.Response.Close("{\"StatusCode\":200,\"Data\":{\"CustomerId\":\"1\"}}"u8.ToArray(), false);
        page.WaitForAssertion(() => page.FindComponents<MudTextField<string>>().Single(field => field.Instance.Label == "Enter OTP from E-mail").Find("input").Change("123456"), TimeSpan.FromSeconds(10));

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Reset my Password").Click();

        var reset = await webApi.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var body = await new StreamReader(reset.Request.InputStream).ReadToEndAsync();
        reset.Response.Close("{\"StatusCode\":200}"u8.ToArray(), false);
        Assert.Contains("\"Otp\":\"123456\"", body);
    }

    [Fact]
    public async Task ConsignorReportViewShowsOnlyTheChosenConsignorsSales()
    {
        await SignInAsync();
        await Db.SaveConsignor(CustomerId, new Consignor { ConsignorId = 1, ConsignorName = "Carl" });
        await Db.SaveConsignor(CustomerId, new Consignor { ConsignorId = 2, ConsignorName = "Dora" });
        await Db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["1-1"] = [new() { OrderLineItemId = "1-1", ConsignorId = 1, ItemTitle = "Carls clock", ItemId = "111", Quantity = 1, OrderSubTotal = 40, Currency = "USD", SaleDate = DateTime.UtcNow.Date }],
            ["2-1"] = [new() { OrderLineItemId = "2-1", ConsignorId = 2, ItemTitle = "Doras desk", ItemId = "222", Quantity = 1, OrderSubTotal = 90, Currency = "USD", SaleDate = DateTime.UtcNow.Date }],
        }, null, null, null);
        var dialogs = Render<MudDialogProvider>();
        var popovers = Render<MudPopoverProvider>();
        var page = Render<ConsignorReport>();
        page.WaitForAssertion(() => page.FindComponent<SelectConsignor>().Find(".mud-select .mud-input-control").Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Dora").Click());

        page.FindAll("button").Single(button => button.TextContent.Trim() == "View Report").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Doras desk", dialogs.Markup), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("Carls clock", dialogs.Markup);
    }

    [Fact]
    public async Task ConsignorReportViewWithTheDatesClearedShowsThisMonthsSales()
    {
        await SignInAsync();
        await Db.SaveConsignor(CustomerId, new Consignor { ConsignorId = 2, ConsignorName = "Dora" });
        await Db.SaveSalesReport(CustomerId, new Dictionary<string, List<SalesReportLineItem>>
        {
            ["2-1"] = [new() { OrderLineItemId = "2-1", ConsignorId = 2, ItemTitle = "Doras desk", ItemId = "222", Quantity = 1, OrderSubTotal = 90, Currency = "USD", SaleDate = DateTime.UtcNow.AddSeconds(-5) }],
        }, null, null, null);
        var dialogs = Render<MudDialogProvider>();
        var page = Render<ConsignorReport>();
        var picker = page.FindComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.ClearAsync());  // the picker's Clear action

        page.FindAll("button").Single(button => button.TextContent.Trim() == "View Report").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Doras desk", dialogs.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SalesExportOfTodayHoldsTodaysSales()
    {
        await SignInAsync();
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-8", OrderLineItemId = "L-8", Title = "Blue bowl", IsPaid = true, CreatedDate = DateTime.Now });
        var dialogs = Render<MudDialogProvider>();
        var popovers = Render<MudPopoverProvider>();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<Sales>();
        page.WaitForAssertion(() => Assert.Contains("Blue bowl", page.Markup), TimeSpan.FromSeconds(10));
        page.Find(".mud-menu button").Click();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Export to Excel").Click());

        dialogs.WaitForAssertion(() => Assert.NotEmpty(dialogs.Find("input").GetAttribute("value")!), TimeSpan.FromSeconds(10));  // Today-Today
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Ok").Click();

        string url = "";
        snackbars.WaitForAssertion(() => url = snackbars.FindAll(".mud-snackbar").Single(bar => bar.TextContent.Contains("Exported to: ")).TextContent.Split("Exported to: ")[1].Trim(), TimeSpan.FromSeconds(10));
        using var workbook = new XLWorkbook(new MemoryStream(await Azurite.GetAsync(url)));
        Assert.Equal(2, workbook.Worksheet(1).LastRowUsed()!.RowNumber());
    }

    [Fact]
    public async Task TheMarketplaceSwitchShowsTheShopifyMenu()
    {
        await SignInAsync();
        var popovers = Render<MudPopoverProvider>();
        var bar = Render<TopAppbar>();
        bar.WaitForAssertion(() => Assert.Contains("eBay Sync", bar.Markup));

        bar.Find(".header-feature-icons .mud-menu button").Click();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Shopify").Click());

        bar.WaitForAssertion(() => Assert.Contains("Manage Products", bar.Markup));
        Assert.DoesNotContain("eBay Sync", bar.Markup);
    }

    [Fact]
    public async Task ManageShopifyProductsShowsTheLayoutsColumns()
    {
        await SignInAsync();
        await Db.SaveShopifyProduct(CustomerId, new ShopifyProduct { Title = "Glass vase", ProductType = "Decor" });
        Render<MudPopoverProvider>();

        var page = Render<SharedUserInterface.Pages.Shopify.ManageShopifyProducts>();

        page.WaitForAssertion(() => Assert.Contains("Glass vase", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Decor", page.Markup);
    }

    [Fact]
    public async Task AccountsChangePasswordLinkOpensTheDialog()
    {
        await SignInAsync();
        var dialogs = Render<MudDialogProvider>();
        var page = Render<Account>();

        page.FindAll(".mud-nav-link").Single(link => link.TextContent.Trim() == "Change Password").Click();

        dialogs.WaitForAssertion(() => Assert.Contains("Verify new password", dialogs.Markup));
    }

    [Fact]
    public async Task ContactUsShowsNoPlaceholderText()
    {
        await SignInAsync();
        Render<MudPopoverProvider>();

        var page = Render<Contactus>();

        page.WaitForAssertion(() => Assert.Contains("Send E-Mail", page.Markup));
        Assert.DoesNotContain("MessageText", page.Markup);
    }

    [Fact]
    public async Task RefresheBayFeesWithTheDatesClearedAsksForTheStartDate()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<RefresheBayFees>();
        await page.InvokeAsync(() => page.FindComponent<SelectAccount>().Instance.OnMultiChange.InvokeAsync(["seller-one"]));
        var picker = page.FindComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.ClearAsync());  // the picker's Clear action

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Start Refresh").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Start date must be specified", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ImportOrdersWithinADateRangeWithTheDatesClearedAsksForTheStartDate()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<ImportOrders>();
        await page.InvokeAsync(() => page.FindComponent<SelectAccount>().Instance.OnMultiChange.InvokeAsync(["seller-one"]));
        page.FindAll(".mud-radio").Single(radio => radio.TextContent.Contains("Orders within specified Date range")).QuerySelector("input")!.Click();
        var picker = page.WaitForComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.ClearAsync(true));  // the picker's Clear action

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Start Import").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Start date must be selected", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task UnlinkingAnEbayAccountUpdatesTheLinkedCount()
    {
        await SignInAsync();
        await Db.SaveeBaySellerAccount(CustomerId, new eBaySellerAccount { UserId = "seller-one" });
        var dialogs = Render<MudDialogProvider>();
        Render<MudPopoverProvider>();
        var page = Render<ManageeBayAccounts>();
        page.WaitForAssertion(() => Assert.Contains("Linked 1 /", page.Markup), TimeSpan.FromSeconds(10));

        page.Find("tbody tr").Click();
        page.FindAll(".mud-toolbar button")[2].Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(button => button.TextContent.StartsWith("Yes")).Click());

        page.WaitForAssertion(() => Assert.Contains("Linked 0 /", page.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task AccountsSetWorkHoursPageKeepsTheHoursAsTheCustomersSetting()
    {
        await SignInAsync();
        await Db.SaveSettingAsync(CustomerId, new Setting { SettingName = "OfficeHours", SettingValue = "8:30:00-16:00:00" });
        Render<MudPopoverProvider>();
        var page = Render<OfficeHours>();
        page.WaitForAssertion(() => Assert.Contains("08:30", page.Markup));

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        string? saved = null;
        for (int i = 0; i < 50 && saved != "08:30-16:00"; i++, await Task.Delay(100))
        {
            saved = (await Db.GetSettingByNameAsync(CustomerId, "OfficeHours"))?.SettingValue;
        }
        Assert.Equal("08:30-16:00", saved);
    }
}
