using DordaNix.Library;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.DataAccess;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.Api.Requests;
using Ebay.Api.Shipping;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>
/// The jobs that talk to eBay, dispatched as 002 dispatches them, against the eBay stand-in (stubs/ebay; see
/// EbayStandIn for where these tests run). Each test links its own new eBay user.
/// </summary>
public class EbayJobsTests
{
    private static string NewUserId() => "seller-" + Guid.NewGuid().ToString("N")[..10];

    private static async Task<QueueMessage> RunAsync(JobsHost host, MessageTypeEnum type, string eBayUserId, Action<QueueMessage>? set = null)
    {
        var message = host.Message(type);
        message.eBayUserId = eBayUserId;
        message.Site = $"{SiteCodeType.US}";
        set?.Invoke(message);
        // A job that switches to the system seller account saves the message under that account's customer.
        var stored = await host.RunThroughService(message) ?? await host.Db.GetMessageById("72139704", message.id);
        Assert.True(stored.Status == $"{ProcessingStatusEnum.CompletedSuccessfully}", $"{type}: {stored.Status} {string.Join("; ", stored.Errors)}");
        return stored;
    }

    private static async Task LinkWithServiceAsync(WLSharedApiServices api, string customerId, string userId)
    {
        EbayStandIn.UseStandInKeys();
        var loginUrl = await api.GetEbayOAuthLoginUrl(customerId, string.Empty, false, true);
        var (state, code) = await EbayStandIn.ConsentAsync(loginUrl, userId);
        Assert.Equal(userId, await api.OAuthAcceptedCallbackUrl(state, code, null!));
    }

    [Fact]
    public async Task LinkingAnAccountFromTheScreensListsItUnderTheUserIdOfGetUser()
    {
        var api = ApiServicesHost.Create(out var db);
        const string customerId = "24681357";
        var userId = NewUserId();

        await LinkWithServiceAsync(api, customerId, userId);

        var account = Assert.Single(await api.GeteBaySellerAccountsAsync(customerId));
        Assert.Equal((userId, "US", true), (account.UserId, account.Site, account.IsOAuth2Token));
        Assert.Contains(await db.GetQueuedMessagesForCustomer(customerId, 10, withLock: false), m => m.MessageType == $"{MessageTypeEnum.RefreshUserPreferencesForCustomer}" && m.eBayUserId == userId);
    }

    [Fact]
    public async Task SiteDataJobsStoreTheSiteData()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());

        foreach (var type in new[] { MessageTypeEnum.RefreshCategoriesForSite, MessageTypeEnum.RefreshCategoryFeaturesForSite, MessageTypeEnum.RefreshCategoryMappingsForSite,
                     MessageTypeEnum.RefresheBayDetailsForSite, MessageTypeEnum.RefreshThemesAndDesignsForSite, MessageTypeEnum.RefreshItemConditionPolicies, MessageTypeEnum.RefreshCompatibilitiesForSite })
        {
            await RunAsync(host, type, account.UserId);
        }

        Assert.NotEmpty(await host.Db.GetAllCompatibleVehicleTypesAsync($"{SiteCodeType.US}"));
    }

    [Fact]
    public async Task AccountJobsStorePreferencesStoreAndFees()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());

        foreach (var type in new[] { MessageTypeEnum.RefreshUserPreferencesForCustomer, MessageTypeEnum.RefreshStoreForCustomer, MessageTypeEnum.RefreshAccountForUser })
        {
            await RunAsync(host, type, account.UserId);
        }
    }

    [Fact]
    public async Task BusinessPoliciesAreCreatedEditedAndDeletedOnEbayAndInTheDatabase()
    {
        var api = ApiServicesHost.Create(out var db);
        const string customerId = "35792468", us = "US";
        var userId = NewUserId();
        await LinkWithServiceAsync(api, customerId, userId);
        var production = RunTimeEnvironmentEnum.Production;
        await api.OptInToBusinessPolicies(customerId, userId, production);

        var payment = await api.CreatePaymentPolicy(customerId, null, production, new WLPaymentPolicy { eBayUserId = userId, SiteId = us, Policy = new PaymentPolicy { Name = "Pay now", ImmediatePay = true } }, null);
        var shipping = await api.CreateFulfillmentPolicy(customerId, null!, production, new WLFulfillmentPolicy { eBayUserId = userId, SiteId = us, Policy = new FulfillmentPolicy { Name = "Ship fast", HandlingTime = new TimeDuration { Unit = "DAY", Value = 1 } } }, null!);
        var returns = await api.CreateReturnPolicy(customerId, null!, production, new WLReturnPolicy { eBayUserId = userId, SiteId = us, Policy = new ReturnPolicy { Name = "30 days", ReturnsAccepted = true } }, null!);
        Assert.NotEmpty(payment.PolicyId);

        payment.Policy.Name = "Pay on pickup";
        shipping.Policy.Name = "Ship slow";
        returns.Policy.Name = "No returns";
        await api.UpdatePaymentPolicy(customerId, null, production, payment, null);
        await api.UpdateFulfillmentPolicy(customerId, null!, production, shipping, null!);
        await api.UpdateReturnPolicy(customerId, null!, production, returns, null!);
        Assert.Equal("Pay on pickup", (await db.GetWLPaymentPolicyById(customerId, userId, us, payment.PolicyId)).PolicyName);
        Assert.Equal("Ship slow", Assert.Single(await db.GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(customerId, userId, us)).PolicyName);
        Assert.Equal("No returns", Assert.Single(await db.GetAllWLReturnPoliciesForeBayUserIdAndSiteId(customerId, userId, us)).PolicyName);

        await api.DeletePaymentPolicy(customerId, null, userId, us, payment.PolicyId, production);
        await api.DeleteFulfillmentPolicy(customerId, null!, userId, us, shipping.PolicyId, production);
        await api.DeleteReturnPolicy(customerId, null!, userId, us, returns.PolicyId, production);
        Assert.Empty(await db.GetAllWLPaymentPoliciesForeBayUserIdAndSiteId(customerId, userId, us));
        Assert.Empty(await db.GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(customerId, userId, us));
        Assert.Empty(await db.GetAllWLReturnPoliciesForeBayUserIdAndSiteId(customerId, userId, us));
    }

    private static Listing NewListing(string userId, string title) => new()
    {
        Title = title, eBayUserId = userId, Site = $"{SiteCodeType.US}", PrimaryCategoryId = "253", ListingType = "FixedPriceItem", ListingDuration = "GTC",
        Quantity = 3, QuantityAvailable = 3, StartPrice = 12.5m, Currency = "USD", Country = "US", Location = "San Jose", PostalCode = "95125", ConditionId = "3000", DispatchTimeMax = 1,
    };

    private static Task<Listing> ListingAsync(JobsHost host, long listingId) => host.Db.GetListingByIdAsync(host.CustomerId, listingId, false, null, null, null);

    [Fact]
    public async Task ListingsAreSubmittedVerifiedRevisedEndedAndRelisted()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var listing = NewListing(account.UserId, "Silver quarter 1964");
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        Action<QueueMessage> ofListing = m => m.ListingId = listing.ListingId;

        await RunAsync(host, MessageTypeEnum.VerifyListing, account.UserId, ofListing);
        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, ofListing);
        var added = await ListingAsync(host, listing.ListingId);
        Assert.True(added.SubmissionError == null, added.SubmissionError);
        Assert.Equal("Active", added.ListingStatus);

        added.Title = "Silver quarter 1964 D";
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, added));
        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, ofListing);
        await RunAsync(host, MessageTypeEnum.ImportListing, account.UserId, m => m.eBayItemId = added.eBayItemId);
        var revised = await ListingAsync(host, listing.ListingId);
        Assert.Equal(("Silver quarter 1964 D", added.eBayItemId), (revised.Title, revised.eBayItemId));

        await RunAsync(host, MessageTypeEnum.EndListing, account.UserId, m => { m.ListingId = listing.ListingId; m.EndReasonCode = "NotAvailable"; });
        await RunAsync(host, MessageTypeEnum.ImportListing, account.UserId, m => m.eBayItemId = added.eBayItemId);
        Assert.NotEqual("Active", (await ListingAsync(host, listing.ListingId)).ListingStatus);

        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, ofListing);
        var relisted = await ListingAsync(host, (await ListingAsync(host, listing.ListingId)).RelistedAsListingId!.Value);
        Assert.True(relisted.SubmissionError == null, relisted.SubmissionError);
        Assert.Equal("Active", relisted.ListingStatus);
        Assert.NotEqual(added.eBayItemId, relisted.eBayItemId);

        // The ended item, read again from eBay, names its relist (the Not Relisted folder reads RelistedItemId).
        await RunAsync(host, MessageTypeEnum.RefreshListing, account.UserId, ofListing);
        Assert.Equal(relisted.eBayItemId, (await ListingAsync(host, listing.ListingId)).RelistedItemId);
    }

    [Fact]
    public async Task AListingWhosePolicyHasAnInternationalOptionWithoutServicesIsVerifiedAndSubmitted()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var api = Services(host);
        await api.OptInToBusinessPolicies(host.CustomerId, account.UserId, RunTimeEnvironmentEnum.Production);
        // As the Shipping Policy editor saves a new policy with International left at Flat.
        var policy = new WLFulfillmentPolicy { eBayUserId = account.UserId, SiteId = $"{SiteCodeType.US}", Policy = new FulfillmentPolicy { Name = "Flat both", ShippingOptions = [
            new() { OptionType = $"{ShippingOptionTypeEnum.DOMESTIC}", CostType = $"{ShippingCostTypeEnum.FLAT_RATE}", ShippingServices = [new() { ShippingServiceCode = "USPSPriority", SortOrder = 1, ShippingCost = new Amount { Currency = "USD", Value = "5.00" } }] },
            new() { OptionType = $"{ShippingOptionTypeEnum.INTERNATIONAL}", CostType = $"{ShippingCostTypeEnum.FLAT_RATE}" }] } };
        var listing = NewListing(account.UserId, "Walking liberty half 1943");
        listing.ShippingProfileId = (await api.CreateFulfillmentPolicy(host.CustomerId, null!, RunTimeEnvironmentEnum.Production, policy, null!)).PolicyId;
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));

        await RunAsync(host, MessageTypeEnum.VerifyListing, account.UserId, m => m.ListingId = listing.ListingId);
        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, m => m.ListingId = listing.ListingId);
        var added = await ListingAsync(host, listing.ListingId);
        Assert.True(added.SubmissionError == null, added.SubmissionError);
        Assert.Equal("Active", added.ListingStatus);
    }

    [Fact]
    public async Task AnEbayErrorAnswerIsStoredOnTheListing()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var listing = NewListing(account.UserId, "Brake pads");
        listing.PrimaryCategoryId = "6028";  // not a leaf category
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));

        var message = host.Message(MessageTypeEnum.SubmitListing);
        message.ListingId = listing.ListingId;
        message.eBayUserId = account.UserId;
        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
        var failed = await ListingAsync(host, listing.ListingId);
        Assert.Contains("not a leaf category", failed.SubmissionError);
        Assert.True(string.IsNullOrEmpty(failed.ListingStatus));
    }

    [Fact]
    public async Task AListingWithALowerCaseCurrencyAndARetailPriceIsSubmitted()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var listing = NewListing(account.UserId, "Morgan dollar 1921");
        listing.Currency = "usd";
        listing.OriginalRetailPrice = 30m;
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));

        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, m => m.ListingId = listing.ListingId);
        var added = await ListingAsync(host, listing.ListingId);
        Assert.True(added.SubmissionError == null, added.SubmissionError);
        Assert.Equal("Active", added.ListingStatus);
    }

    [Fact]
    public async Task ATemplateThatCannotBeMadeIntoAnItemLeavesNoListingBehind()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var template = NewListing(account.UserId, "Buffalo nickel 1937");
        template.IsTemplate = true;
        template.Currency = null;
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, template));

        await RunAsync(host, MessageTypeEnum.SubmitListing, account.UserId, m => { m.ListingId = template.ListingId; m.IsTemplate = true; });
        Assert.NotNull(Assert.Single(await host.Db.GetAllListingsForCustomer(host.CustomerId, true)).SubmissionError);
        Assert.Empty(await host.Db.GetAllListingsForCustomer(host.CustomerId, false));
    }

    private static async Task RunQueuedAsync(JobsHost host, MessageTypeEnum type)
    {
        foreach (var message in (await host.Db.GetQueuedMessagesForCustomer(host.CustomerId, 100, withLock: false)).Where(m => m.MessageType == $"{type}"))
        {
            var stored = await host.RunThroughService(message);
            Assert.True(stored.Status == $"{ProcessingStatusEnum.CompletedSuccessfully}", $"{type}: {stored.Status} {string.Join("; ", stored.Errors)}");
        }
    }

    /// <summary>Adds an item on eBay as another program would, with the account's token.</summary>
    private static async Task<string> AddItemElsewhereAsync(eBaySellerAccount account, string title)
    {
        var manager = new eBayAPIManagerType(RunTimeEnvironmentEnum.Production, EbayStandIn.UseStandInKeys());
        var response = (AddItemResponseType)(await manager.AddItemAsync("elsewhere", account.UserId, Helpers.GetAuthToken(account, RunTimeEnvironmentEnum.Production), SiteCodeType.US, new ItemType
        {
            Title = title, Description = $"<p>{title}</p>", PrimaryCategory = new DordaNix.Library.CategoryType { CategoryID = "253" }, StartPrice = new AmountType { currencyID = CurrencyCodeType.USD, Value = 20 },
            Quantity = 2, QuantitySpecified = true, Currency = CurrencyCodeType.USD, CurrencySpecified = true, ListingType = ListingTypeCodeType.FixedPriceItem, ListingTypeSpecified = true,
            ListingDuration = "GTC", Country = CountryCodeType.US, CountrySpecified = true, Site = SiteCodeType.US, SiteSpecified = true,
        })).Response!;
        Assert.True(eBayAPIManagerType.IsSuccessful(response), string.Join("; ", eBayAPIManagerType.GetAllMessages(response, true)));
        return response.ItemID;
    }

    [Fact]
    public async Task ListingsAddedElsewhereAreImportedAndRefreshed()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });  // saved at sign-in
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var first = await AddItemElsewhereAsync(account, "Paper dollar 1957");
        var second = await AddItemElsewhereAsync(account, "Paper dollar 1963");

        await RunAsync(host, MessageTypeEnum.ImportListingsForUser, account.UserId, m => { m.StartDateFrom = DateTime.UtcNow.AddDays(-1); m.StartDateTo = DateTime.UtcNow.AddMinutes(1); });
        await RunQueuedAsync(host, MessageTypeEnum.ImportListing);
        var imported = await host.Db.GetListingByIdAsync(host.CustomerId, 0, false, first, null, null);
        Assert.Equal(("Paper dollar 1957", "Active"), (imported.Title, imported.ListingStatus));
        Assert.True(await host.Db.DoesListingExist(host.CustomerId, second));

        var manager = new eBayAPIManagerType(RunTimeEnvironmentEnum.Production, EbayStandIn.UseStandInKeys());
        await manager.EndItemAsync("elsewhere", account.UserId, Helpers.GetAuthToken(account, RunTimeEnvironmentEnum.Production), SiteCodeType.US, first, EndReasonCodeType.NotAvailable);
        await RunAsync(host, MessageTypeEnum.RefreshListingsForCustomer, account.UserId);
        foreach (var type in new[] { MessageTypeEnum.RefreshListing, MessageTypeEnum.ImportListing }) await RunQueuedAsync(host, type);
        Assert.NotEqual("Active", (await host.Db.GetListingByIdAsync(host.CustomerId, 0, false, first, null, null)).ListingStatus);
    }

    private static WLSharedApiServices Services(JobsHost host) => ActivatorUtilities.CreateInstance<WLSharedApiServices>(host.Services,
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["IsDesktop"] = "true" }).Build());

    [Fact]
    public async Task OrdersAreImportedMarkedPaidAndShippedAndGetFeedback()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var itemId = await AddItemElsewhereAsync(account, "Paper dollar 1935");
        var buyer = NewUserId().Replace("seller", "buyer");
        var orderId = (await EbayStandIn.BuyerAsync("purchase", new { buyer, itemId, quantity = 2 })).GetProperty("OrderID").GetString()!;

        await RunAsync(host, MessageTypeEnum.ImportOrdersForUser, account.UserId, m => { m.StartDate = DateTime.UtcNow.AddDays(-1); m.EndDate = DateTime.UtcNow.AddMinutes(1); });
        var sale = Assert.Single(await host.Db.GetAllTransactionsByOrderIdAsync(host.CustomerId, orderId));
        Assert.Equal((buyer, itemId, true), (sale.BuyerUserId, sale.ItemId, sale.IsPaid));

        var api = Services(host);
        await api.MarkOrderAsPaid(host.CustomerId, RunTimeEnvironmentEnum.Production, orderId, 40m, "CreditCard", "log-1");
        await api.MarkOrderAsShipped(host.CustomerId, RunTimeEnvironmentEnum.Production, orderId, DateTime.UtcNow, "log-2");
        await api.UpdateTrackingInfo(host.CustomerId, sale.OrderLineItemId, new TrackingInfoRequest { RunTimeEnvironment = RunTimeEnvironmentEnum.Production, ShippingCarriers = ["USPS"], TrackingNumbers = ["9400100000000000000000"] }, "log-3");
        await RunQueuedAsync(host, MessageTypeEnum.RefreshOrder);
        Assert.NotNull(Assert.Single(await host.Db.GetAllTransactionsByOrderIdAsync(host.CustomerId, orderId)).ShippedTime);

        await api.LeaveFeedback(host.CustomerId, new LeaveFeedbackRequest { CommentText = "Prompt payment", CommentType = "Positive", OrderLineItemId = sale.OrderLineItemId, ItemId = itemId, TransactionId = sale.TransactionId, TargetUser = buyer }, null!);
        await EbayStandIn.BuyerAsync("feedback", new { buyer, orderId, commentType = "Positive", commentText = "Fast shipping" });
        await RunAsync(host, MessageTypeEnum.RefreshFeedbackLeftByUser, account.UserId);
        await RunAsync(host, MessageTypeEnum.RefreshFeedbackReceivedByUser, account.UserId);
    }

    [Fact]
    public async Task AnImportedOrderHoldsTheOrdersAmountPaidThatOrderDetailsShows()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var itemId = await AddItemElsewhereAsync(account, "Silver dime 1942");
        var orderId = (await EbayStandIn.BuyerAsync("purchase", new { buyer = NewUserId().Replace("seller", "buyer"), itemId, quantity = 1 })).GetProperty("OrderID").GetString()!;

        await RunAsync(host, MessageTypeEnum.ImportOrdersForUser, account.UserId, m => { m.StartDate = DateTime.UtcNow.AddDays(-1); m.EndDate = DateTime.UtcNow.AddMinutes(1); });

        Assert.Equal(20m, Assert.Single(await host.Db.GetAllTransactionsByOrderIdAsync(host.CustomerId, orderId)).O_AmountPaid);
    }

    [Fact]
    public async Task ImportingAllOrdersFromTheScreenSendsNoDatesAndFindsTheRecentOrders()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var itemId = await AddItemElsewhereAsync(account, "Half dollar 1964");
        var orderId = (await EbayStandIn.BuyerAsync("purchase", new { buyer = NewUserId().Replace("seller", "buyer"), itemId, quantity = 1 })).GetProperty("OrderID").GetString()!;

        // The Import Orders screen's "Import all there is to import" sets neither From nor To.
        await Services(host).ImportOrdersAsync(host.CustomerId, new ImportOrdersRequest { eBayUserID = account.UserId, RunTimeEnvironment = RunTimeEnvironmentEnum.Production }, "log-1");
        await RunQueuedAsync(host, MessageTypeEnum.ImportOrdersForUser);

        Assert.Single(await host.Db.GetAllTransactionsByOrderIdAsync(host.CustomerId, orderId));
    }

    [Fact]
    public async Task BestOffersAndQuestionsAreImportedAndAnswered()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var itemId = await AddItemElsewhereAsync(account, "Paper dollar 1899");
        await RunAsync(host, MessageTypeEnum.ImportListing, account.UserId, m => m.eBayItemId = itemId);
        var buyer = NewUserId().Replace("seller", "buyer");
        var offerId = (await EbayStandIn.BuyerAsync("best_offer", new { buyer, itemId, price = 15, quantity = 1, message = "Would you take 15?" })).GetProperty("BestOfferID").GetString()!;
        await EbayStandIn.BuyerAsync("question", new { buyer, itemId, body = "Is it uncirculated?" });

        await RunAsync(host, MessageTypeEnum.ImportBestOffersForItem, account.UserId, m => m.eBayItemId = itemId);
        await RunAsync(host, MessageTypeEnum.ImportMemberMessagesForItem, account.UserId, m => m.eBayItemId = itemId);
        var question = Assert.Single(await host.Db.GetAllMemberMessagesForItem(host.CustomerId, itemId));

        await Services(host).RespondToBestOffer(host.CustomerId, string.Empty, new BestOfferResponseRequest { bestOfferId = offerId, eBayItemId = itemId, ToAccept = true });
        await RunAsync(host, MessageTypeEnum.RespondToMemberMessageForItem, account.UserId, m => { m.eBayItemId = itemId; m.MemberMessageId = question.MessageId; m.ReplyToMemberMessage = "Yes, it is."; });
    }

    [Fact]
    public async Task RefreshingAListingImportsTheQuestionAskedSinceItsLastImport()
    {
        var host = new JobsHost();
        await host.Db.SaveCustomerAsync(new Customer { CustomerId = host.CustomerId });
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var itemId = await AddItemElsewhereAsync(account, "Paper dollar 1928");
        await RunAsync(host, MessageTypeEnum.ImportListing, account.UserId, m => m.eBayItemId = itemId);
        await EbayStandIn.BuyerAsync("question", new { buyer = NewUserId().Replace("seller", "buyer"), itemId, body = "Any tears?" });

        await RunAsync(host, MessageTypeEnum.RefreshListing, account.UserId, m => m.eBayItemId = itemId);
        await RunQueuedAsync(host, MessageTypeEnum.ImportMemberMessagesForItem);

        Assert.Equal("Any tears?", Assert.Single(await host.Db.GetAllMemberMessagesForItem(host.CustomerId, itemId)).Body);
    }

    [Fact]
    public async Task AnAccessTokenNearItsExpiryIsRefreshedBeforeTheJobCallsEbay()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());
        var oldToken = account.eBayAuthToken;
        account.AccessTokenExpiresAt = DateTime.UtcNow.AddMinutes(5);
        await host.Db.SaveeBaySellerAccount(host.CustomerId, account);

        await RunAsync(host, MessageTypeEnum.RefreshUserPreferencesForCustomer, account.UserId);

        var refreshed = await host.Db.GeteBaySellerAccountAsync(host.CustomerId, account.UserId);
        Assert.NotEqual(oldToken, refreshed.eBayAuthToken);
        Assert.True(refreshed.AccessTokenExpiresAt > DateTime.UtcNow.AddHours(1));
        Assert.Equal(account.RefreshToken, refreshed.RefreshToken);
    }

    [Fact]
    public async Task TheListingEditorFindsCatalogueProductsAndItemSpecifics()
    {
        var host = new JobsHost();
        var account = await EbayStandIn.LinkAsync(host, NewUserId());

        var found = await Services(host).FindProducts(host.CustomerId, new FindProductsRequest
        {
            eBaySiteId = "US", eBayUserId = account.UserId, pageNumber = 1, queryKeywords = "ceramic brake", RunTimeEnvironment = "Production",
        }, null!);
        Assert.Equal("Stand-in Brakes Front Ceramic Brake Pads", Assert.Single(found.Product).Title);

        Assert.Null(await host.Services.GetRequiredService<DordaNix.Library.Core.Api>().ExecuteRefreshItemSpecificsApi(host.CustomerId, account.UserId, "US", "33559"));
        Assert.Contains(await host.Db.GetAllItemSpecificsForCategoryAsync("US", "33559"), i => i.Name == "Brand" && i.MinValues == 1);
    }
}
