using Bunit;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SharedUserInterface.Pages;
using Xunit;

namespace WLDesktop.Tests;

[Collection("Ui")]
public class UiListingPagesTests : UiTestContext
{
    [Fact]
    public async Task ListingsShowsTheStoredListingsAndQueuesVerificationOfTheTickedOnes()
    {
        await SignInAsync();
        await SaveListingsAsync(isTemplate: false);
        var popovers = Render<MudPopoverProvider>();

        var page = Render<Listings>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count), TimeSpan.FromSeconds(10));
        Assert.Contains("Red kettle", page.Find("tbody").TextContent);

        RunMenuActionOnTickedRows(page, popovers, "Verify");

        await AssertQueuedAsync($"{MessageTypeEnum.VerifyListing}");
    }

    [Fact]
    public async Task ListingTemplatesShowsTheStoredTemplatesAndQueuesDuplicationOfTheTickedOnes()
    {
        await SignInAsync();
        await SaveListingsAsync(isTemplate: true);
        var popovers = Render<MudPopoverProvider>();

        var page = Render<ListingTemplates>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count), TimeSpan.FromSeconds(10));
        Assert.Contains("Red kettle", page.Find("tbody").TextContent);

        RunMenuActionOnTickedRows(page, popovers, "Duplicate");

        await AssertQueuedAsync($"{MessageTypeEnum.DuplicateListing}");
    }

    [Fact]
    public async Task ListingsSendsTheTickedListingsToShopify()
    {
        await SignInAsync();
        await SaveListingsAsync(isTemplate: false);
        var popovers = Render<MudPopoverProvider>();
        var snackbars = Render<MudSnackbarProvider>();

        var page = Render<Listings>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count), TimeSpan.FromSeconds(10));
        RunMenuActionOnTickedRows(page, popovers, "Send to Shopify");

        snackbars.WaitForAssertion(() => Assert.Contains("Sent to Shopify", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task EditOfOneListingOpensTheSimpleEditorWhichSavesTheTypedTitle()
    {
        await SignInAsync();
        await SaveListingsAsync(isTemplate: false);
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();

        var page = Render<Listings>();
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("tbody tr.mud-table-row").Count), TimeSpan.FromSeconds(10));
        page.FindAll("tbody tr.mud-table-row input[type=checkbox]")[0].Change(true);
        page.FindAll(".mud-toolbar button")[1].Click();

        // A new customer's preferences let the title take up to 80 characters.
        dialogs.WaitForAssertion(() => Assert.Equal("80", dialogs.Find("input[maxlength]").GetAttribute("maxlength")), TimeSpan.FromSeconds(10));
        dialogs.Find("input[maxlength]").Input("Green teapot");
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save Changes").Click();

        dialogs.WaitForAssertion(() => Assert.DoesNotContain("Simple Editor", dialogs.Markup), TimeSpan.FromSeconds(10));
        // The first row (the newest listing) was edited in place.
        var (stored, _) = await Db.GetAllListings(CustomerId, false, DownloadListingStatusEnum.ActiveAndEnded, false, false, false);
        Assert.Equal(["Blue teapot", "Green teapot"], stored.Select(listing => (string)listing["Title"]!).Order());
    }

    [Fact]
    public async Task ListingsDrawsTheFirstPictureOfEachListingInALayoutWithThePicturesColumn()
    {
        await SignInAsync();
        await SaveListingsAsync(isTemplate: false);
        await Db.SaveListingAsync(CustomerId, new Listing { CustomerId = CustomerId, ListingId = 3, Title = "Green jug", ListingStatus = "Active",
            Pictures = [new Picture { Sno = 1, ThumbnailPath = "/pictures/jug_50x50.png" }, new Picture { Sno = 2, ThumbnailPath = "/pictures/jug2_50x50.png" }] });
        await Services.GetRequiredService<IWLSharedApiServices>().CreateViewAsync(CustomerId, new ViewRequest { ViewType = ViewTypeEnum.ListingView, ViewName = "With pictures",
            Columns = [new() { DocumentType = "Listing", PropertyName = "Title" }, new() { DocumentType = "Listing", PropertyName = "Pictures" }] });
        var popovers = Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();

        var page = Render<Listings>();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("tbody tr.mud-table-row").Count), TimeSpan.FromSeconds(10));
        page.FindAll(".mud-toolbar button")[6].Click();
        dialogs.WaitForAssertion(() => dialogs.Find(".mud-select .mud-input-control").Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "With pictures").Click());
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Select").Click();

        page.WaitForAssertion(() => Assert.Equal(["/pictures/jug_50x50.png"], page.FindAll("tbody img").Select(img => img.GetAttribute("src"))), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task RespondToQuestionsListsTheItemsQuestionAndQueuesTheAnswer()
    {
        await SignInAsync();
        await Db.SaveListingAsync(CustomerId, new Listing { CustomerId = CustomerId, ListingId = 3, Title = "Green jug", ListingStatus = "Active", eBayItemId = "110000000003" });
        await Db.SaveMemberMessage(CustomerId, new MemberMessage { CustomerId = CustomerId, eBayItemId = "110000000003", SenderUserId = "buyer1", RecipientUserId = "seller1", Subject = "Size", Body = "How tall is it?", MessageId = "9001", MessageStatus = "Unanswered", CreationDate = DateTime.UtcNow });
        var popovers = Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();

        var page = Render<Listings>();
        page.WaitForAssertion(() => Assert.Single(page.FindAll("tbody tr.mud-table-row")), TimeSpan.FromSeconds(10));
        page.Find("tbody tr.mud-table-row input[type=checkbox]").Change(true);
        page.Find(".mud-menu button").Click();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Respond to Questions").Click());

        dialogs.WaitForAssertion(() => Assert.Contains("How tall is it?", dialogs.Find("tbody").TextContent), TimeSpan.FromSeconds(10));
        dialogs.Find("tbody tr.mud-table-row td").Click();
        dialogs.Find(".mud-toolbar button").Click();
        dialogs.WaitForAssertion(() => dialogs.FindAll("textarea")[1].Change("About 20 cm."), TimeSpan.FromSeconds(10));
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "OK").Click();

        QueueMessage? answer = null;
        for (int i = 0; i < 100 && (answer = (await Db.GetQueuedMessagesForCustomer(CustomerId, 5, withLock: false)).SingleOrDefault()) == null; i++)
        {
            await Task.Delay(100);
        }
        Assert.Equal(($"{MessageTypeEnum.RespondToMemberMessageForItem}", "9001", "About 20 cm."), (answer!.MessageType, answer.MemberMessageId, answer.ReplyToMemberMessage));
    }

    [Fact]
    public async Task BestOffersOffersAPendingOfferToBeAccepted()
    {
        await SignInAsync();
        await Db.SaveListingAsync(CustomerId, new Listing { CustomerId = CustomerId, ListingId = 4, Title = "Green jug", ListingStatus = "Active", eBayItemId = "110000000004", BestOfferCount = 1,
            BestOffers = [new ListingBestOffer { BestOfferId = "9002", BuyerUserId = "buyer1", Price = 15, Quantity = 1, Status = "Pending" }] });

        var page = Render<BestOffers>(parameters => parameters.Add(p => p.ListingIds, [4L]));

        page.WaitForAssertion(() => Assert.Contains("Respond to this Best Offer", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Message to buyer", page.Markup);  // no choice yet is a counter offer
        page.FindAll(".mud-radio").Single(radio => radio.TextContent.Contains("Accept the offer")).QuerySelector("input")!.Click();
        page.WaitForAssertion(() => Assert.DoesNotContain("Message to buyer", page.Markup));
    }

    [Fact]
    public async Task ImportListingsWithinAStartDateRangeWithTheDatesClearedAsksForTheStartDate()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<ImportListings>();
        await page.InvokeAsync(() => page.FindComponent<SharedUserInterface.Shared.SelectAccount>().Instance.OnMultiChange.InvokeAsync(["seller-one"]));
        page.FindAll(".mud-radio").Single(radio => radio.TextContent.Contains("Listings within specified Start Date range")).QuerySelector("input")!.Click();
        var picker = page.WaitForComponent<MudDateRangePicker>();
        await page.InvokeAsync(() => picker.Instance.ClearAsync(true));  // the picker's Clear action

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Start Import").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Start date must be selected", snackbars.Markup), TimeSpan.FromSeconds(10));
    }

    private async Task SaveListingsAsync(bool isTemplate)
    {
        await Db.SaveListingAsync(CustomerId, new Listing { CustomerId = CustomerId, ListingId = 1, IsTemplate = isTemplate, Title = "Blue teapot", ListingStatus = "Active" });
        await Db.SaveListingAsync(CustomerId, new Listing { CustomerId = CustomerId, ListingId = 2, IsTemplate = isTemplate, Title = "Red kettle", ListingStatus = "Active" });
    }

    /// <summary>The page's action runs on after the click returns; waits up to 10 s for one queue message per row.</summary>
    private async Task AssertQueuedAsync(string messageType)
    {
        List<QueueMessage> messages = [];
        for (int i = 0; i < 100 && (messages = await Db.GetQueuedMessagesForCustomer(CustomerId, 5, withLock: false)).Count < 2; i++)
        {
            await Task.Delay(100);
        }
        Assert.All(messages, message => Assert.Equal(messageType, message.MessageType));
        Assert.Equal([1L, 2L], messages.Select(message => message.ListingId!.Value).Order());
    }

    /// <summary>Ticks each row's checkbox, then picks the action from "More actions".</summary>
    private static void RunMenuActionOnTickedRows<TPage>(IRenderedComponent<TPage> page, IRenderedComponent<MudPopoverProvider> popovers, string action) where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        for (int row = 0; row < 2; row++)
        {
            page.FindAll("tbody tr.mud-table-row input[type=checkbox]")[row].Change(true);
        }
        page.Find(".mud-menu button").Click();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == action).Click());
    }
}
