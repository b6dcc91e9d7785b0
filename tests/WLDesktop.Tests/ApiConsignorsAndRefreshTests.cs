using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

public class ApiConsignorsAndRefreshTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task ConsignorAndPolicyAreCreatedUpdatedAndListed()
    {
        var api = ApiServicesHost.Create(out var db);
        // The customer saved at sign-in carries the features of its plan.
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId, AvailableFeaures = [$"{Feature.Consignor}"] });

        var consignor = await api.CreateConsignorAsync(CustomerId, new ConsignorRequest { ConsignorName = "Ann", City = "Leeds" });
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.CreateConsignorAsync(CustomerId, new ConsignorRequest { ConsignorName = "Ann" }));
        await api.UpdateConsignorAsync(CustomerId, consignor.ConsignorId, new ConsignorRequest { ConsignorName = "Ann", City = "York" });
        Assert.Equal("York", Assert.Single(await api.GetAllConsignorsAsync(CustomerId)).City);

        var rates = new List<ConsignorPolicyRateRequest>
        {
            new() { PolicyType = PolicyTypeEnum.FixedPercentage, PercentOrAmount = 40, EndingSaleAmount = 100 },
            new() { PolicyType = PolicyTypeEnum.FixedPercentage, PercentOrAmount = 30 },
        };
        var policy = await api.CreateConsignorPolicyAsync(CustomerId, new ConsignorPolicyRequest { PolicyName = "Standard", ConsignorPolicyRates = rates });
        Assert.Equal(2, (await api.GetConsignorPolicyByIdAsync(CustomerId, policy.ConsignorPolicyId)).ConsignorPolicyRates.Count);
        rates[1].EndingSaleAmount = 50;  // only the last slab may, and must, have no ending amount
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.UpdateConsignorPolicyAsync(CustomerId, policy.ConsignorPolicyId, new ConsignorPolicyRequest { PolicyName = "Standard", ConsignorPolicyRates = rates }));
    }

    [Fact]
    public async Task ConsignorNeedsThePlanFeature()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveCustomerAsync(new Customer { CustomerId = CustomerId });
        await Assert.ThrowsAsync<FeatureNotAvailableForSubscription>(() => api.CreateConsignorAsync(CustomerId, new ConsignorRequest { ConsignorName = "Ann" }));
    }

    [Fact]
    public async Task RefreshThemesAndDesignsQueuesMessageForTheParentsFirsteBayAccount()
    {
        var api = ApiServicesHost.Create(out var db);
        api.Customer = new Customer { CustomerId = "5678", ParentCustomerId = CustomerId };
        await db.SaveeBaySellerAccount(CustomerId, new eBaySellerAccount { UserId = "seller-one" });

        var message = await api.RefresheBayThemesAndDesigns("3", "log-1");

        var queued = Assert.Single(await db.GetQueuedMessagesForCustomer(CustomerId, 5, withLock: true));
        Assert.Equal(message.id, queued.id);
        Assert.Equal(($"{MessageTypeEnum.RefreshThemesAndDesignsForSite}", "3", "seller-one", "log-1"), (queued.MessageType, queued.Site, queued.eBayUserId, queued.ActivityLogId));
    }

    [Fact]
    public async Task DeletingAnAccountWithoutListingsDeletesItsPoliciesToo()
    {
        var api = ApiServicesHost.Create(out var db);
        await db.SaveeBaySellerAccount(CustomerId, new eBaySellerAccount { UserId = "seller-one" });
        await db.SaveWLPaymentPolicy(CustomerId, new WLPaymentPolicy { eBayUserId = "seller-one", SiteId = "US" });

        await api.DeleteeBaySellerAccount(CustomerId, null!, "seller-one");

        Assert.Empty(await db.GetAllWLPaymentPolicies(CustomerId));
    }
}
