using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb;

/// <summary>
/// Customers and staff accounts, and the payments and subscriptions kept inside each customer
/// document (PaymentsMade, PayPalSubscriptions, StripeSubscriptions).
/// </summary>
public partial class MongoDbManager
{
    /// <summary>
    /// One search condition is used, in this order of precedence: CustomerId, ParentCustomerId,
    /// StripeCustomerId, EmailAddress, TelephoneNumber, Name (text matches are case-insensitive
    /// "contains"); newest first. The continuation token carries the next page number.
    /// </summary>
    public async Task<List<Customer>> GetAllCustomers(GetCustomersRequest request)
    {
        var builder = Builders<Customer>.Filter;
        var filter = builder.Empty;
        if (!string.IsNullOrWhiteSpace(request.CustomerId))
            filter = builder.Eq(x => x.CustomerId, request.CustomerId);
        else if (!string.IsNullOrWhiteSpace(request.ParentCustomerId))
            filter = builder.Eq(x => x.ParentCustomerId, request.ParentCustomerId);
        else if (!string.IsNullOrWhiteSpace(request.StripeCustomerId))
            filter = builder.Eq(x => x.StripeCustomerId, request.StripeCustomerId);
        else if (!string.IsNullOrWhiteSpace(request.EmailAddress))
            filter = builder.Regex(x => x.EmailAddress, new BsonRegularExpression(Regex.Escape(request.EmailAddress), "i"));
        else if (!string.IsNullOrWhiteSpace(request.TelephoneNumber))
            filter = builder.Regex(x => x.TelephoneNumber, new BsonRegularExpression(Regex.Escape(request.TelephoneNumber), "i"));
        else if (!string.IsNullOrWhiteSpace(request.Name))
            filter = builder.Regex(x => x.FirstName, new BsonRegularExpression(Regex.Escape(request.Name), "i"))
                     | builder.Regex(x => x.LastName, new BsonRegularExpression(Regex.Escape(request.Name), "i"));
        if (request.DateCreatedFrom.HasValue)
            filter &= builder.Gte(x => x.DateCreated, request.DateCreatedFrom.Value);
        if (request.DateCreatedTo.HasValue)
            filter &= builder.Lte(x => x.DateCreated, request.DateCreatedTo.Value);

        var pageNumber = int.TryParse(request.ContinuationToken, out var page) && page > 0 ? page : 1;
        var paginationOption = new PaginationOption { MaxItemsToFetch = request.MaxItemsToFetch, PageNumber = pageNumber };
        var models = await SearchAsync(MongoCollectionNames.Customer, filter, Builders<Customer>.Sort.Descending(x => x.DateCreated), paginationOption).ConfigureAwait(false);
        request.ContinuationToken = request.MaxItemsToFetch > 0 && models.Count == request.MaxItemsToFetch ? (pageNumber + 1).ToString() : null;
        return models;
    }

    /// <summary>
    /// Staff accounts are customers whose ParentCustomerId is the owner's id; isDesktop keeps desktop
    /// and online staff apart.
    /// </summary>
    public Task<List<Customer>> GetAllStaffAccountsAsync(string customerId, bool isDesktop)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "ParentCustomerId", customerId },
            { "IsDesktop", isDesktop }
        };
        return SearchAsync<Customer>(MongoCollectionNames.Customer, searchFilters);
    }

    public Task<bool> DeleteCustomer(Customer model)
    {
        return DeleteAsync<Customer>(MongoCollectionNames.Customer, model.id);
    }

    public Task<List<PaymentReceived>> GetAllPaymentsReceivedForCustomerAsync(Customer customer)
    {
        return Task.FromResult(customer.PaymentsMade ?? []);
    }

    public async Task<List<PaymentReceived>> GetAllPaymentsReceivedForStripeCustomerAsync(string stripeCustomerId)
    {
        var cust = await GetCustomerByStripeCustomerIdAsync(stripeCustomerId).ConfigureAwait(false);
        return cust?.PaymentsMade ?? [];
    }

    public Task<bool> HasCustomerMadeAnyPaymentsSoFarAsync(Customer customer)
    {
        return Task.FromResult(customer.PaymentsMade != null && customer.PaymentsMade.Count > 0);
    }

    public async Task<List<PaymentReceived>> GetPaymentReceivedByTxnIdAndStatus(string txn_id, string payment_status)
    {
        var filter = Builders<Customer>.Filter.ElemMatch(x => x.PaymentsMade,
            p => p.Txn_id == txn_id && p.Payment_status == payment_status);
        var customers = await SearchAsync(MongoCollectionNames.Customer, filter).ConfigureAwait(false);
        return customers.SelectMany(c => c.PaymentsMade)
            .Where(p => p.Txn_id == txn_id && p.Payment_status == payment_status).ToList();
    }

    public Task<bool> SavePaymentReceived(string customerId, PaymentReceived paymentReceived)
    {
        return SaveInCustomerAsync(customerId, paymentReceived, c => c.PaymentsMade ??= []);
    }

    public Task<bool> DeletePaymentReceived(string customerId, PaymentReceived model)
    {
        return DeleteFromCustomerAsync(customerId, model, c => c.PaymentsMade ??= []);
    }

    /// <summary>
    /// Finds the customer holding the subscription and returns that subscription, or null.
    /// </summary>
    public async Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string customerId, string subscr_id)
    {
        var filter = Builders<Customer>.Filter.Eq("PayPalSubscriptions.Subscr_Id", subscr_id);
        if (customerId != null)
            filter &= Builders<Customer>.Filter.Eq(x => x.CustomerId, customerId);
        // The $elemMatch projection keeps only the matching subscription in the returned document.
        var projection = Builders<Customer>.Projection.ElemMatch<BsonDocument>("PayPalSubscriptions", new BsonDocument("Subscr_Id", subscr_id));
        var customer = await GetCollection<Customer>(MongoCollectionNames.Customer).Find(filter)
            .Project<Customer>(projection).FirstOrDefaultAsync().ConfigureAwait(false);
        return customer?.PayPalSubscriptions?.FirstOrDefault();
    }

    public Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string subscr_id)
    {
        return GetPaypalSubscriptionBySubscrIdAsync(null, subscr_id);
    }

    public Task<bool> SavePaypalSubscription(string customerId, PaypalSubscription subscription)
    {
        return SaveInCustomerAsync(customerId, subscription, c => c.PayPalSubscriptions ??= []);
    }

    public Task<bool> DeletePaypalSubscription(string customerId, PaypalSubscription subscription)
    {
        return DeleteFromCustomerAsync(customerId, subscription, c => c.PayPalSubscriptions ??= []);
    }

    public async Task UpdatePayPalSubscriptionStatus(string subscr_id, string updatedStatus)
    {
        var paypalSubscription = await GetPaypalSubscriptionBySubscrIdAsync(subscr_id).ConfigureAwait(false);
        if (paypalSubscription == null)
        {
            return;
        }
        if (!string.IsNullOrWhiteSpace(updatedStatus))
        {
            paypalSubscription.Status = updatedStatus;
            paypalSubscription.DateCancelled = DateTime.UtcNow;
        }
        else
        {
            paypalSubscription.Status = null;
            paypalSubscription.DateCancelled = default;
        }
        await SavePaypalSubscription(paypalSubscription.CustomerId, paypalSubscription).ConfigureAwait(false);
    }

    public async Task<StripeSubscription?> GetStripeSubscriptionByIdAsync(string id)
    {
        var filter = Builders<Customer>.Filter.ElemMatch(x => x.StripeSubscriptions, s => s.id == id);
        var customers = await SearchAsync(MongoCollectionNames.Customer, filter).ConfigureAwait(false);
        return customers.SelectMany(c => c.StripeSubscriptions).FirstOrDefault(s => s.id == id);
    }

    public Task<bool> SaveStripeSubscription(string customerId, StripeSubscription stripeSubscription)
    {
        return SaveInCustomerAsync(customerId, stripeSubscription, c => c.StripeSubscriptions ??= []);
    }

    public Task<bool> DeleteStripeSubscription(string customerId, StripeSubscription stripeSubscription)
    {
        return DeleteFromCustomerAsync(customerId, stripeSubscription, c => c.StripeSubscriptions ??= []);
    }

    /// <summary>
    /// Events without a client reference id are kept under customer "0", the only ones
    /// GetAllEventsOfType reads.
    /// </summary>
    public async Task<bool> SaveStripeEvent(Stripe.Event e)
    {
        string partitionKeySegment = e.Data.RawObject.ClientReferenceId;
        if (string.IsNullOrWhiteSpace(partitionKeySegment))
        {
            partitionKeySegment = "0";
        }

        var model = new StripeEvent(partitionKeySegment)
        {
            Event = e,
            id = (await GetNextId().ConfigureAwait(false)).ToString(),
        };

        return await SaveAsync(MongoCollectionNames.StripeEvents, model).ConfigureAwait(false);
    }

    public Task<List<StripeEvent>> GetAllEventsOfType(string eventType)
    {
        var searchFilters = new Dictionary<string, object>
        {
            { "CustomerId", "0" },
            { $"{nameof(StripeEvent.Event)}.{nameof(Stripe.Event.Type)}", eventType }
        };
        return SearchAsync<StripeEvent>(MongoCollectionNames.StripeEvents, searchFilters);
    }

    /// <summary>
    /// Adds the item to the customer's list, or replaces the one with the same id, and saves the
    /// customer. False when the customer does not exist.
    /// </summary>
    private async Task<bool> SaveInCustomerAsync<T>(string customerId, T model, Func<Customer, List<T>> listOf) where T : BaseModel
    {
        var customer = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
        if (customer == null)
        {
            return false;
        }

        model.CustomerId = customerId;
        var list = listOf(customer);
        list.RemoveAll(x => x.id == model.id);
        list.Add(model);
        return await SaveAsync(MongoCollectionNames.Customer, customer).ConfigureAwait(false);
    }

    private async Task<bool> DeleteFromCustomerAsync<T>(string customerId, T model, Func<Customer, List<T>> listOf) where T : BaseModel
    {
        var customer = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
        if (customer == null || listOf(customer).RemoveAll(x => x.id == model.id) == 0)
        {
            return false;
        }

        return await SaveAsync(MongoCollectionNames.Customer, customer).ConfigureAwait(false);
    }
}
