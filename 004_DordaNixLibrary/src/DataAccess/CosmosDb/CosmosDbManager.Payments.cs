using System.Reflection;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
    {
        /// <summary>
        /// Query over every customer's partition for documents of one type.
        /// </summary>
        private Task<List<T>> QueryAllPartitionsAsync<T>(DocumentTypeEnum docType, string conditions, Dictionary<string, object> parameters)
        {
            parameters["@docType"] = docType.ToString();
            return ExecuteSQLAsync<T>($"SELECT * FROM c WHERE c.{nameof(BaseModel.Type)} = @docType{conditions}", parameters,
                CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        #region PaymentReceived

        public Task<List<PaymentReceived>> GetAllPaymentsReceivedForCustomerAsync(Customer customer)
        {
            return QueryPartitionAsync<PaymentReceived>(customer.CustomerId, DocumentTypeEnum.PaymentReceived, "");
        }

        /// <summary>
        /// Stripe payments not yet matched to a customer are stored under customer "0".
        /// </summary>
        public Task<List<PaymentReceived>> GetAllPaymentsReceivedForStripeCustomerAsync(string stripeCustomerId)
        {
            return QueryPartitionAsync<PaymentReceived>("0", DocumentTypeEnum.PaymentReceived, " AND c.StripeCustomerId = @stripeCustomerId",
                new Dictionary<string, object> { { "@stripeCustomerId", stripeCustomerId } });
        }

        public async Task<bool> HasCustomerMadeAnyPaymentsSoFarAsync(Customer customer)
        {
            return await CountPartitionAsync(customer.CustomerId, DocumentTypeEnum.PaymentReceived, "").ConfigureAwait(false) > 0;
        }

        private async Task<PaymentReceived?> GetPaymentReceivedByFieldAsync(string fieldName, string value)
        {
            var models = await QueryAllPartitionsAsync<PaymentReceived>(DocumentTypeEnum.PaymentReceived, $" AND c.{fieldName} = @value",
                new Dictionary<string, object> { { "@value", value } }).ConfigureAwait(false);
            return models.FirstOrDefault();
        }

        public Task<PaymentReceived?> GetPaymentReceivedByStripeEventId(string stripeEventId) => GetPaymentReceivedByFieldAsync("StripeEventId", stripeEventId);

        public Task<PaymentReceived?> GetPaymentReceivedByStripeInvoiceId(string id) => GetPaymentReceivedByFieldAsync("StripeInvoiceId", id);

        public Task<PaymentReceived?> GetPaymentReceivedByStripeChargeId(string id) => GetPaymentReceivedByFieldAsync("StripeChargeId", id);

        public Task<List<PaymentReceived>> GetPaymentReceivedByTxnIdAndStatus(string txn_id, string payment_status)
        {
            return QueryAllPartitionsAsync<PaymentReceived>(DocumentTypeEnum.PaymentReceived,
                $" AND c.{nameof(PaymentReceived.Txn_id)} = @txnId AND c.{nameof(PaymentReceived.Payment_status)} = @paymentStatus",
                new Dictionary<string, object> { { "@txnId", txn_id }, { "@paymentStatus", payment_status } });
        }

        public Task<bool> SavePaymentReceived(string customerId, PaymentReceived paymentReceived)
        {
            SetStandardFields(customerId, paymentReceived);
            return SaveAsync(paymentReceived);
        }

        public Task<bool> DeletePaymentReceived(string customerId, PaymentReceived model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync(model);
        }

        private void SetStandardFields(string customerId, PaymentReceived model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.PaymentReceived.ToString();
            if (model.PaymentId == 0)
            {
                model.PaymentId = GetNextId(customerId, DocumentTypeEnum.PaymentReceived);
            }
            model.id = $"{model.Type}_{model.PaymentId}";
        }

        #endregion PaymentReceived

        #region PaypalSubscription

        /// <summary>
        /// Active subscriptions are those without a status; suspending or cancelling sets one
        /// (see UpdatePayPalSubscriptionStatus).
        /// </summary>
        public Task<List<PaypalSubscription>> GetAllPaypalSubscriptionsForCustomerAsync(string customerId, bool onlyActive = false)
        {
            return QueryPartitionAsync<PaypalSubscription>(customerId, DocumentTypeEnum.PaypalSubscription,
                onlyActive ? $" AND (IS_NULL(c.{nameof(PaypalSubscription.Status)}) OR c.{nameof(PaypalSubscription.Status)} = '')" : "");
        }

        public async Task<int> GetCountOfAllPaypalSubscriptionsAsync(string customerId)
        {
            return (int)await CountPartitionAsync(customerId, DocumentTypeEnum.PaypalSubscription, "").ConfigureAwait(false);
        }

        public async Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string customerId, string subscr_id)
        {
            return (await QueryPartitionAsync<PaypalSubscription>(customerId, DocumentTypeEnum.PaypalSubscription, " AND c.Subscr_Id = @subscrId",
                new Dictionary<string, object> { { "@subscrId", subscr_id } }).ConfigureAwait(false)).FirstOrDefault();
        }

        public async Task<PaypalSubscription?> GetPaypalSubscriptionBySubscrIdAsync(string subscr_id)
        {
            return (await QueryAllPartitionsAsync<PaypalSubscription>(DocumentTypeEnum.PaypalSubscription, " AND c.Subscr_Id = @subscrId",
                new Dictionary<string, object> { { "@subscrId", subscr_id } }).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task<bool> SavePaypalSubscription(string customerId, PaypalSubscription subscription)
        {
            SetStandardFields(customerId, subscription);
            return SaveAsync(subscription);
        }

        public Task<bool> DeletePaypalSubscription(string customerId, PaypalSubscription subscription)
        {
            SetStandardFields(customerId, subscription);
            return DeleteAsync(subscription);
        }

        /// <summary>
        /// No id is set here: a loaded subscription keeps its stored id, a new one its default id.
        /// </summary>
        private static void SetStandardFields(string customerId, PaypalSubscription model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.PaypalSubscription.ToString();
        }

        #endregion PaypalSubscription

        #region MemberMessage and Message

        public async Task<MemberMessage?> GetMemberMessagesById(string customerId, string memberMessageId)
        {
            return (await QueryPartitionAsync<MemberMessage>(customerId, DocumentTypeEnum.MemberMessage, $" AND c.{nameof(MemberMessage.MessageId)} = @messageId",
                new Dictionary<string, object> { { "@messageId", memberMessageId } }).ConfigureAwait(false)).FirstOrDefault();
        }

        public Task<List<MemberMessage>> GetAllMemberMessagesForItem(string customerId, string eBayItemId)
        {
            return QueryPartitionAsync<MemberMessage>(customerId, DocumentTypeEnum.MemberMessage, $" AND c.{nameof(MemberMessage.eBayItemId)} = @eBayItemId",
                new Dictionary<string, object> { { "@eBayItemId", eBayItemId } });
        }

        public Task<bool> SaveMemberMessage(string customerId, MemberMessage memberMessage)
        {
            SetStandardFields(customerId, memberMessage);
            return SaveAsync(memberMessage);
        }

        public Task<bool> DeleteMemberMessage(string customerId, MemberMessage memberMessage)
        {
            SetStandardFields(customerId, memberMessage);
            return DeleteAsync(memberMessage);
        }

        private static void SetStandardFields(string customerId, MemberMessage model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.MemberMessage.ToString();
            model.id = $"{model.Type}_{model.MessageId}";
        }

        public Task<bool> SaveMessage(string customerId, MessageModel model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.Message.ToString();
            return SaveAsync(model);
        }

        #endregion MemberMessage and Message

        #region eBayShippingService and eBaySiteProperty

        public Task<List<eBayShippingService>> GetAllShippingServicesForSiteAsync(string siteCode, bool? domesticOnly)
        {
            // Only services valid for the selling flow; domesticOnly true keeps domestic services,
            // false keeps international ones, null keeps both.
            var parameters = new Dictionary<string, object> { { "@pk", MakePartitionKey("0", DocumentTypeEnum.eBayShippingService, siteCode) } };
            var sql = $"SELECT * FROM c WHERE c.{PARTITION_KEY_NAME} = @pk AND c.{nameof(eBayShippingService.ValidForSellingFlow)} = true";
            if (domesticOnly.HasValue)
            {
                sql += $" AND c.{nameof(eBayShippingService.InternationalService)} = @international";
                parameters.Add("@international", !domesticOnly.Value);
            }
            return ExecuteSQLAsync<eBayShippingService>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption);
        }

        public async Task<eBayShippingService?> GetShippingServiceByIdAsync(string listingSiteId, string shippingServiceSelected)
        {
            var parameters = new Dictionary<string, object>
            {
                { "@pk", MakePartitionKey("0", DocumentTypeEnum.eBayShippingService, listingSiteId) },
                { "@id", int.TryParse(shippingServiceSelected, out var id) ? id : shippingServiceSelected }
            };
            var results = await ExecuteSQLAsync<eBayShippingService>($"SELECT * FROM c WHERE c.{PARTITION_KEY_NAME} = @pk AND c.{nameof(eBayShippingService.ShippingServiceId)} = @id",
                parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            return results.FirstOrDefault();
        }

        public Task<bool> SaveeBayShippingServiceAsync(eBayShippingService shippingServiceToSave)
        {
            // The id is type plus ShippingServiceId, so saving the same service again overwrites it.
            SetStandardFields(shippingServiceToSave);
            return SaveAsync(shippingServiceToSave);
        }

        public Task<bool> DeleteeBayShippingServiceAsync(eBayShippingService extraShippingServiceInDb)
        {
            SetStandardFields(extraShippingServiceInDb);
            return DeleteAsync(extraShippingServiceInDb);
        }

        public async Task DeleteeBayShippingServicesForSiteAsync(string siteId)
        {
            var shippingServices = await GetAllShippingServicesForSiteAsync(siteId, null).ConfigureAwait(false);
            await Task.WhenAll(shippingServices.Select(DeleteeBayShippingServiceAsync)).ConfigureAwait(false);
        }

        private void SetStandardFields(eBayShippingService model)
        {
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.eBayShippingService.ToString();
            model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.eBayShippingService, model.SiteId);
            model.id = $"{model.Type}_{model.ShippingServiceId}";
        }

        public async Task<eBaySiteProperty?> GeteBaySitePropertyForSiteAsync(string site)
        {
            var parameters = new Dictionary<string, object> { { "@pk", MakePartitionKey("0", DocumentTypeEnum.eBaySiteProperty, site) } };
            var results = await ExecuteSQLAsync<eBaySiteProperty>($"SELECT * FROM c WHERE c.{PARTITION_KEY_NAME} = @pk", parameters,
                CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            return results.FirstOrDefault();
        }

        public Task<bool> SaveeBaySiteProperty(eBaySiteProperty siteProperties)
        {
            // Keyed by site alone, so each site keeps one site property document.
            siteProperties.CustomerId = "0";
            siteProperties.Type = DocumentTypeEnum.eBaySiteProperty.ToString();
            siteProperties.PartitionKey = MakePartitionKey(siteProperties.CustomerId, DocumentTypeEnum.eBaySiteProperty, siteProperties.SiteId);
            siteProperties.id = $"{siteProperties.Type}_{siteProperties.SiteId}";
            return SaveAsync(siteProperties);
        }

        #endregion eBayShippingService and eBaySiteProperty

        #region BackgroundTask

        public Task<bool> SaveBackgroundTask(string customerId, BackgroundTask model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.BackgroundTask.ToString();
            // One document per task name.
            model.id = $"{model.Type}_{model.TaskName}";
            return SaveAsync(model);
        }

        public async Task<BackgroundTask?> GetBackgroundTaskLastRunByName(string customerId, string taskName)
        {
            var tasks = await QueryPartitionAsync<BackgroundTask>(customerId, DocumentTypeEnum.BackgroundTask,
                $" AND c.{nameof(BackgroundTask.TaskName)} = @taskName ORDER BY c.{nameof(BackgroundTask.LastInvocationTime)} DESC",
                new Dictionary<string, object> { { "@taskName", taskName } }).ConfigureAwait(false);
            return tasks.FirstOrDefault();
        }

        #endregion BackgroundTask

        #region Activity logs and ids from a query

        public long TotalItems { get; private set; }
        public string? ContinuationOrLastWatermark { get; private set; }

        private const string NewestActivityLogsFirst = $" ORDER BY c.{nameof(ActivityLog.CreatedAt)} DESC";

        public Task<List<ActivityLog>> GetAllActivityLogs(string customerId, CustomerDataQueryBuilder? queryBuilder)
        {
            return QueryPartitionAsync<ActivityLog>(customerId, DocumentTypeEnum.ActivityLog, NewestActivityLogsFirst);
        }

        /// <summary>
        /// The watermark is the continuation token of the page to read next.
        /// </summary>
        public async Task<List<ActivityLog>> GetAllActivityLogs(string customerId, PaginationOption paginationOption, CustomerDataQueryBuilder? queryBuilder)
        {
            paginationOption.ContinuationToken = paginationOption.ContinuationOrLastWatermark;
            TotalItems = await CountPartitionAsync(customerId, DocumentTypeEnum.ActivityLog, "").ConfigureAwait(false);
            var activityLogs = await QueryPartitionAsync<ActivityLog>(customerId, DocumentTypeEnum.ActivityLog, NewestActivityLogsFirst, null, paginationOption).ConfigureAwait(false);
            ContinuationOrLastWatermark = paginationOption.ContinuationToken;
            return activityLogs;
        }

        public async Task<(int totalRecords, string? activityJson)> GetCountOfAllActivityLogsForCustomer(string customerId, bool? onlyCompleted, DateTime? from, DateTime? to, string? activityType)
        {
            // "to" moves to the next midnight UTC so the whole last day is included; without a
            // start date the range begins seven days earlier. Only user-initiated logs are counted.
            var toValue = (to ?? DateTime.UtcNow).AddDays(1);
            toValue = new DateTime(toValue.Year, toValue.Month, toValue.Day, 0, 0, 0, DateTimeKind.Utc);
            var parameters = new Dictionary<string, object> { { "@from", from ?? toValue.AddDays(-7) }, { "@to", toValue } };
            var conditions = $" AND c.{nameof(ActivityLog.ProcessingStartTime)} > @from AND c.{nameof(ActivityLog.ProcessingStartTime)} < @to" +
                             $" AND c.{nameof(ActivityLog.IsUserInitiated)} = true";
            if (onlyCompleted != null)
            {
                conditions += onlyCompleted.Value
                    ? $" AND (c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.CompletedSuccessfully}' OR c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.CompletedWithErrors}')"
                    : $" AND (c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.InProgress}' OR c.{nameof(ActivityLog.Status)} = '{ProcessingStatusEnum.Queued}')";
            }
            if (!string.IsNullOrWhiteSpace(activityType))
            {
                conditions += $" AND c.{nameof(ActivityLog.ActivityType)} = @activityType";
                parameters.Add("@activityType", activityType);
            }
            return ((int)await CountPartitionAsync(customerId, DocumentTypeEnum.ActivityLog, conditions, parameters).ConfigureAwait(false), null);
        }

        /// <summary>
        /// The query text is the Cosmos SQL built by the online client (SELECT VALUE c.id ...).
        /// </summary>
        public Task<List<string>> GetAllActivityLogIdsForCustomer(string customerId, string findFluent)
        {
            return ExecuteSQLAsync<string>(findFluent, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, MakePartitionKey(customerId, DocumentTypeEnum.ActivityLog));
        }

        public async Task<List<string>> GetAllIdsForCustomer<T>(string customerId, string collectionName, string findFluent) where T : BaseModel
        {
            var models = await ExecuteSQLAsync<T>(findFluent, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            return models.Where(m => m.CustomerId == customerId).Select(m => m.id).ToList();
        }

        public async Task<List<string>> GetAllIds<T>(string collectionName, string findFluent, PropertyInfo pi) where T : BaseModel
        {
            var models = await ExecuteSQLAsync<T>(findFluent, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            return models.Select(m => Convert.ChangeType(pi.GetValue(m), typeof(string)) as string).Where(id => id != null).Select(id => id!).ToList();
        }

        #endregion Activity logs and ids from a query
    }
}
