/*
 * Stores and looks up customer accounts, subscription status, feature flags, inbox messages,
 * custom fields and groups, data deletion requests and description templates in the CustomerData
 * Cosmos DB container, as part of the CosmosDbManager partial class. Reads build SQL filtered by
 * partition key, with caller-supplied strings passed through EscapeQueryValue, and run it through
 * ExecuteSQLAsync or GetByIdAsync. Most save and delete paths first run a SetStandardFields
 * overload that stamps CustomerId, Type and a derived or generated id, so a document is found
 * again by the same fields it was written with. Customers exist as two document kinds, online and
 * desktop: reads set IsDesktop to the kind found, and SetStandardFieldsAsync rebuilds type,
 * partition key and id from that flag. When CachingService is set, custom fields by type and
 * description templates are cached per customer; list reads fill the cache and saves or deletes
 * drop the entry.
 */
using Microsoft.Azure.Cosmos;
using System.Text.Json;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager
        : BaseCosmosDbManager, IDbManager
    {
        #region Customer
        /// <summary>
        /// Finds the desktop customer whose email matches regardless of case, and deletes extra
        /// desktop rows with the same email as a side effect. The stored EmailAddress is lowercased
        /// by LOWER in the SQL and the argument by ToLowerInvariant, so mixed-case inputs still
        /// match.
        /// </summary>
        public async Task<Customer?> GetDesktopCustomerByEmailAddressAsync(string emailAddress)
        {
            // Desktop customers share one partition built from customerIdForCollection, so this
            // search spans every desktop customer rather than a single account.
            var partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.DesktopCustomer);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"LOWER(c.{nameof(Customer.EmailAddress)}) = '{EscapeQueryValue(emailAddress.ToLowerInvariant())}'";

            var customers = await ExecuteSQLAsync<Customer>(searchSql,
                                                            CollectionIds.CustomerData,
                                                            null,
                                                            partitionKey).ConfigureAwait(false);

            if (customers != null && customers.Count > 0)
            {
                // to avoid data duplicity which may be caused if there are multiple desktop rows  for the same user
                if (customers.Count > 1)
                {
                    // Every row after the first is deleted; the query has no ORDER BY, so the row
                    // kept is whichever the query returns first. IsDesktop is set before deleting
                    // because DeleteCustomer rebuilds Type, PartitionKey and id from that flag,
                    // and false would point it at an online customer id instead.
                    for (int i = 1; i < customers.Count; i++)
                    {
                        customers[i].IsDesktop = true;
                        await DeleteCustomer(customers[i]).ConfigureAwait(false);
                    }
                }

                // The kept row is flagged desktop as well, so a later SaveCustomerAsync writes it
                // back as a DesktopCustomer document.
                customers[0].IsDesktop = true;
                return customers[0];
            }
            return null;
        }
        /// <summary>
        /// Tries the online document first and falls back to the desktop one, so an id present in
        /// both kinds resolves to the online customer; a miss costs two point reads and returns
        /// null.
        /// </summary>
        public async Task<Customer?> GetOnlineOrDesktopCustomerById(string customerId)
        {
            Customer? customer = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
            if (customer != null)
            {
                return customer;
            }

            return await GetDesktopCustomerById(customerId).ConfigureAwait(false);
        }
        /// <summary>
        /// Point read of the online customer document; IsDesktop is set to false because
        /// SetStandardFieldsAsync uses that flag to decide where a later save or delete goes.
        /// </summary>
        public async Task<Customer?> GetOnlineCustomerById(string customerId)
        {
            var customer = await GetByIdAsync<Customer>(
                                                 customerId: customerIdForCollection,
                                                 docType: DocumentTypeEnum.Customer,
                                                 id: customerId
                                                 ).ConfigureAwait(false);
            if (customer != null)
            {
                customer.IsDesktop = false;
            }
            return customer;
        }
        /// <summary>
        /// Point read of the desktop customer document; IsDesktop is set to true so a later save or
        /// delete through SetStandardFieldsAsync targets the desktop document.
        /// </summary>
        public async Task<Customer?> GetDesktopCustomerById(string customerId)
        {
            var customer = await GetByIdAsync<Customer>(
                                                 customerId: customerIdForCollection,
                                                 docType: DocumentTypeEnum.DesktopCustomer,
                                                 id: customerId
                                                 ).ConfigureAwait(false);
            if (customer != null)
            {
                customer.IsDesktop = true;
            }
            return customer;
        }
        /// <summary>
        /// Searches desktop customers first and online ones second, the reverse of
        /// GetOnlineOrDesktopCustomerById, so a Stripe id stored on both kinds resolves to the
        /// desktop customer. Only the first match is returned and, unlike the email lookup, extra
        /// matches are left in place.
        /// </summary>
        public async Task<Customer?> GetCustomerByStripeCustomerIdAsync(string stripeCustomerId)
        {
            // desktop
            Customer? customer = await GetDesktopCustomerByStripeCustomerIdAsync(stripeCustomerId).ConfigureAwait(false);
            if (customer != null)
            {
                return customer;
            }

            // online
            var partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.Customer);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(Customer.StripeCustomerId)} = '{EscapeQueryValue(stripeCustomerId)}'";

            var customers = await ExecuteSQLAsync<Customer>(searchSql,
                                                            CollectionIds.CustomerData,
                                                            null,
                                                            partitionKey).ConfigureAwait(false);
            if (customers != null && customers.Count > 0)
            {
                customers[0].IsDesktop = false;
                return customers[0];
            }

            return null;
        }
        /// <summary>
        /// Same query shape as the online branch of GetCustomerByStripeCustomerIdAsync, but scoped
        /// to the desktop partition and flagging the result IsDesktop.
        /// </summary>
        private async Task<Customer?> GetDesktopCustomerByStripeCustomerIdAsync(string stripeCustomerId)
        {
            var partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.DesktopCustomer);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(Customer.StripeCustomerId)} = '{EscapeQueryValue(stripeCustomerId)}'";

            var customers = await ExecuteSQLAsync<Customer>(searchSql,
                                                            CollectionIds.CustomerData,
                                                            null,
                                                            partitionKey).ConfigureAwait(false);


            if (customers != null && customers.Count > 0)
            {
                customers[0].IsDesktop = true;
                return customers[0];
            }

            return null;
        }
        /// <summary>
        /// Lists accounts whose ParentCustomerId equals customerId, that is, accounts linked to
        /// that owner; isDesktop selects which customer partition is searched, so one call never
        /// returns both kinds. The task is returned unawaited with MaxPaginationOption, and the
        /// caller awaits the complete list.
        /// </summary>
        public Task<List<Customer>?> GetAllStaffAccountsAsync(string customerId, bool isDesktop)
        {
            string partitionKey;
            if (isDesktop)
            {
                partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.DesktopCustomer);
            }
            else
            {
                partitionKey = MakePartitionKey(customerIdForCollection, DocumentTypeEnum.Customer);
            }

            string searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(Customer.ParentCustomerId)} = '{EscapeQueryValue(customerId)}'";

            return ExecuteSQLAsync<Customer>(searchSql,
                                             CollectionIds.CustomerData,
                                             PaginationOption.MaxPaginationOption,
                                             partitionKey);
        }
        /// <summary>
        /// Checks whether the Customer has an Active Subscription
        /// </summary>
        /// <returns>True if the customer has an active subscription. False otherwise</returns>
        /// <param name="customerId"></param>
        /// <param name="sinceLaunchOfOnlineProgram">If true, check if Customer has a subscription since the launch of the Software. Version 3.0 onwards</param>
        public async Task<bool> HasAnActiveSubscriptionAsync(string customerId, bool sinceLaunchOfOnlineProgram)
        {
            // The result starts false and each later source is consulted only while it is still
            // false: the PayPal count, then the Stripe count, then the customer's own flags.
            bool hasActiveSubscription = false;

            DateTime minStartDateTime = new DateTime(2021, 9, 22); //Date of launch of the Online Software Version
            minStartDateTime = DateTime.SpecifyKind(minStartDateTime, DateTimeKind.Utc);

            // "O" produces the round-trip ISO 8601 text; the SQL compares it as a string against
            // stored dates, so the cut-off acts as a date comparison only when stored values use
            // the same format.
            string minStartDate = minStartDateTime.ToString("O");

            // paypal
            string partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.PaypalSubscription);

            // A PayPal subscription counts as active when its Status is null; SELECT VALUE
            // COUNT(1) yields a one-element list holding the count.
            string searchSql = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"IS_NULL(c.{nameof(PaypalSubscription.Status)})";

            if (sinceLaunchOfOnlineProgram)
            {
                // When requested, only PayPal subscriptions dated after the cut-off are counted.
                searchSql += $" AND c.{nameof(PaypalSubscription.DateOfSubscription)} > '{minStartDate}'";
            }

            var counts = await ExecuteSQLAsync<long>(searchSql, CollectionIds.CustomerData, null, partitionKey);
            if (counts != null && counts.Count > 0)
            {
                hasActiveSubscription = counts[0] > 0;
            }

            // stripe
            if (!hasActiveSubscription)
            {
                partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.StripeSubscription);

                // Stripe subscriptions count when Status is 'active' or 'trialing'. Example: a
                // PayPal count of 0 and a Stripe count of 2 make the result true, and the
                // free-subscription check below is skipped.
                searchSql = $"SELECT VALUE COUNT(1) FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"(c.{nameof(Stripe.Subscription.Status)} = 'active' OR " +
                $"c.{nameof(Stripe.Subscription.Status)} = 'trialing')";


                if (sinceLaunchOfOnlineProgram)
                {
                    searchSql += $" AND c.{nameof(Stripe.Subscription.Created)} >= '{minStartDate}'";
                }

                counts = await ExecuteSQLAsync<long>(searchSql, CollectionIds.CustomerData, null, partitionKey);
                if (counts != null && counts.Count > 0)
                {
                    hasActiveSubscription = counts[0] > 0;
                }
            }

            // granted free subs
            if (!hasActiveSubscription)
            {
                // Only the online customer document is read here, so flags on a desktop-only
                // customer are not consulted.
                var customer = await GetOnlineCustomerById(customerId).ConfigureAwait(false);
                if (customer != null)
                {
                    // A lifetime grant counts as active whatever the payment records say.
                    if (customer.IsGrantedFreeSubsForLife)
                    {
                        hasActiveSubscription = true;
                    }
                    else if (!string.IsNullOrWhiteSpace(customer.ParentCustomerId))
                    {
                        // An account with no subscription or grant of its own takes the answer for
                        // its ParentCustomerId, re-running all three checks for the parent with
                        // the same sinceLaunchOfOnlineProgram.
                        return await HasAnActiveSubscriptionAsync(customer.ParentCustomerId, sinceLaunchOfOnlineProgram).ConfigureAwait(false);
                    }
                }
            }

            return hasActiveSubscription;
        }
        public async Task<bool> IsInTrial(string customerId)
        {
            var customer = await GetOnlineOrDesktopCustomerById(customerId).ConfigureAwait(false);
            // An id that matches neither customer kind throws InvalidInputDataException instead of
            // returning false. A lifetime grant overrides the trial flag, so InTrialPeriod true
            // with IsGrantedFreeSubsForLife true gives false.
            return customer != null ? (customer.InTrialPeriod && !customer.IsGrantedFreeSubsForLife) : throw new InvalidInputDataException($"Customer Id {customerId} is invalid");
        }
        /// <summary>
        /// Please make sure the Owner and Staff Accounts are saved separately using the methods - SaveCustomerAsync and SaveStaffAccountAsync respectively
        /// If Id not present for a new Customer/Staff Account, it will generate a new Customer/Staff Account Id and save it
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<bool> SaveCustomerAsync(Customer model)
        {
            // Stamps the standard fields, generating a CustomerId if it is blank, before saving;
            // IsDesktop on the model decides whether it is written as an online or a desktop
            // customer.
            await SetStandardFieldsAsync(model).ConfigureAwait(false);
            return await SaveAsync(model).ConfigureAwait(false);
        }
        /// <summary>
        /// Please make sure the Owner and Staff Accounts are saved separately using the methods - SaveCustomerAsync and SaveStaffAccountAsync respectively
        /// If Id not present for a new Customer/Staff Account, it will generate a new Customer/Staff Account Id and save it
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<bool> SaveStaffAccountAsync(Customer model)
        {
            // Runs the same steps as SaveCustomerAsync; nothing here marks the model as staff,
            // which comes from fields the caller sets, such as ParentCustomerId.
            await SetStandardFieldsAsync(model).ConfigureAwait(false);
            return await SaveAsync(model).ConfigureAwait(false);
        }
        public async Task<bool> DeleteCustomer(Customer model)
        {
            // The document to delete is located by the Type, PartitionKey and id that
            // SetStandardFieldsAsync rebuilds, so IsDesktop and CustomerId must match the stored
            // customer; a blank CustomerId would be replaced by a freshly generated one.
            await SetStandardFieldsAsync(model).ConfigureAwait(false);
            return await DeleteAsync(model).ConfigureAwait(false);
        }
        /// <summary>
        /// Draws random ids until one matches neither an online nor a desktop customer.
        /// customerIdLocker lets only one generation run at a time on this instance, and the
        /// finally block releases it even if a read throws.
        /// </summary>
        public async Task<long> GenerateCustomerIdAsync()
        {
            int tryCustomerId;
            await customerIdLocker.WaitAsync().ConfigureAwait(false);
            try
            {
                Random rand = new();

                while (true)
                {
                    // Random.Next excludes its upper bound, so candidates range from 100000 to
                    // 99999998, that is, six to eight digits.
                    tryCustomerId = rand.Next(100000, 99999999);
                    Customer? onlineCustomer = await GetOnlineCustomerById(tryCustomerId.ToString()).ConfigureAwait(false);
                    if (onlineCustomer == null)
                    {
                        Customer? desktopCustomer = await GetDesktopCustomerById(tryCustomerId.ToString()).ConfigureAwait(false);
                        if (desktopCustomer == null)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                customerIdLocker.Release();
            }
            return tryCustomerId;
        }
        /// <summary>
        /// Example: IsDesktop true and CustomerId "123456" give Type "DesktopCustomer",
        /// PartitionKey "0_DesktopCustomer" and id "DesktopCustomer_123456". Flipping IsDesktop
        /// changes all three, so the same customer then maps to a different document.
        /// </summary>
        private async Task SetStandardFieldsAsync(Customer model)
        {
            if (string.IsNullOrWhiteSpace(model.CustomerId))
            {
                var lCustomerId = await GenerateCustomerIdAsync().ConfigureAwait(false);
                model.CustomerId = lCustomerId.ToString();
            }

            model.Type = model.IsDesktop ? DocumentTypeEnum.DesktopCustomer.ToString() : DocumentTypeEnum.Customer.ToString();
            // The partition key uses a fixed "0_" prefix instead of the model's CustomerId, so all
            // customers of one kind share a partition.
            model.PartitionKey = "0_" + model.Type;
            model.id = model.Type + "_" + model.CustomerId;
        }
        #endregion Customer

        #region Feature
        /// <summary>
        /// Returns false when the id matches no customer; otherwise it tests whether
        /// AvailableFeaures contains the feature's enum member name as text.
        /// </summary>
        public async Task<bool> IsFeatureAvailableToCustomer(string customerId, Feature feature)
        {
            bool isFeatureAvailable = false;
            var customer = await GetOnlineOrDesktopCustomerById(customerId).ConfigureAwait(false);
            if (customer != null)
            {
                isFeatureAvailable = customer.AvailableFeaures.Contains($"{feature}");
            }
            return isFeatureAvailable;
        }
        #endregion Feature

        #region Inbox
        public Task<List<InboxMessage>> GetAllInboxMessagesAsync(string customerId)
        {
            return GetAllAsync<InboxMessage>(customerId, DocumentTypeEnum.InboxMessage);
        }
        /// <summary>
        /// Reads the ids one at a time and skips any with no document, so the result keeps the
        /// input order, may be shorter than ids, and repeats an id that is listed twice. It never
        /// returns null.
        /// </summary>
        public async Task<List<InboxMessage>?> GetAllInboxMessagesByIdsAsync(string customerId, List<string> ids)
        {
            List<InboxMessage> inboxMessages = new();

            foreach (var id in ids)
            {
                var item = await GetByIdAsync<InboxMessage>(customerId, DocumentTypeEnum.InboxMessage, id).ConfigureAwait(false);
                if (item != null)
                {
                    inboxMessages.Add(item);
                }
            }

            return inboxMessages;
        }
        public async Task DeliverInboxMessageToAllActiveCustomers(string senderCustomerId, InboxMessage model)
        {
            // Set before cloning, so every per-customer copy carries the sender.
            model.SenderCustomerId = senderCustomerId;

            var customerIds = await GetAllUniqueCustomerIds();

            List<Task> tasks = new();
            foreach (var customerId in customerIds)
            {
                // Each customer gets its own JSON round-trip copy because SaveInboxMessage
                // overwrites CustomerId, Type and possibly id, and concurrent saves of one shared
                // instance would overwrite each other's values. A preset id is kept on every copy;
                // a blank id is filled separately for each customer.
                var customerModel = JsonSerializer.Deserialize<InboxMessage>(JsonSerializer.Serialize(model))!;
                tasks.Add(SaveInboxMessage(customerId, customerModel));
            }

            // The saves run concurrently; WhenAll faults if any save throws, even though other
            // saves may already have completed.
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        public Task<bool> SaveInboxMessage(string customerId, InboxMessage model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }
        public async Task DeleteAllInboxMessages(string customerId)
        {
            // Loaded messages already carry their stored fields, so they are deleted as read
            // without SetStandardFields, with all deletions running concurrently.
            var inboxMessages = await GetAllInboxMessagesAsync(customerId).ConfigureAwait(false);
            List<Task> tasks = new();
            foreach (var inboxMessage in inboxMessages)
            {
                tasks.Add(DeleteAsync(inboxMessage));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }
        public Task<bool> DeleteInboxMessage(string customerId, InboxMessage model)
        {
            // An id is generated when the model's id is blank, so a delete reaches an existing
            // message only when the caller passes its stored id.
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }
        private void SetStandardFields(string customerId, InboxMessage model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.InboxMessage.ToString();

            // The id is filled only when blank, from GetNextId for this customer and the inbox
            // message type, so existing messages keep their ids.
            if (string.IsNullOrWhiteSpace(model.id))
            {
                model.id = GetNextId(customerId, DocumentTypeEnum.InboxMessage).ToString();
            }
        }
        #endregion Inbox

        #region Custom Field
        /// <summary>
        /// Returns all custom field documents for the customer and bypasses the cache, unlike the
        /// lookup by type.
        /// </summary>
        public async Task<List<CustomField>?> GetAllCustomFieldsAsync(string customerId)
        {
            return await GetAllAsync<CustomField>(customerId, DocumentTypeEnum.CustomField);
        }
        public async Task<List<CustomField>?> GetAllCustomFieldsByTypeAsync(string customerId, CustomFieldTypeEnum cfType)
        {
            // The cache holds one entry per customer and field type; on a hit the cached JSON is
            // returned with no query. On a miss the query result is serialized into that entry,
            // empty results included, so later calls skip the database until a save or delete of
            // that type removes it.
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, cfType.ToString(), availableCustomFieldsByTypeCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    return JsonSerializer.Deserialize<List<CustomField>>(cachedString);
                }
            }

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.CustomField))}' AND " +
                $"c.{nameof(CustomField.CFType)} = '{cfType}'";

            // No partition key argument is passed here, unlike the customer queries; the partition
            // filter appears only in the SQL.
            var models = await ExecuteSQLAsync<CustomField>(searchSql, CollectionIds.CustomerData);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, cfType.ToString(), availableCustomFieldsByTypeCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }
        /// <summary>
        /// Reads the same cache entry as the typed lookup, so a hit occurs only when cfType is
        /// exactly the name of a CustomFieldTypeEnum member, and the CFName match on the cached
        /// list is exact and case-sensitive. A miss queries the database but does not fill the
        /// cache.
        /// </summary>
        public async Task<CustomField?> GetCustomFieldByTypeAndNameAsync(string customerId, string cfType, string cfName)
        {
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, cfType.ToString(), availableCustomFieldsByTypeCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    return JsonSerializer.Deserialize<List<CustomField>>(cachedString)?.FirstOrDefault(x => x.CFName == cfName);
                }
            }

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.CustomField))}' AND " +
                $"c.{nameof(CustomField.CFType)} = '{EscapeQueryValue(cfType)}' AND " +
                $"c.{nameof(CustomField.CFName)} = '{EscapeQueryValue(cfName)}'";

            var customFields = await ExecuteSQLAsync<CustomField>(searchSql, CollectionIds.CustomerData);
            if (customFields != null && customFields.Count > 0)
            {
                return customFields[0];
            }

            return null;
        }
        public Task<bool> SaveCustomFieldAsync(string customerId, CustomField model)
        {
            // The cache entry for this field's type is dropped before saving, so the next by-type
            // read reloads from the database.
            CachingService?.Remove(customerId, model.CFType.ToString(), availableCustomFieldsByTypeCacheKey);

            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }
        public Task<bool> DeleteCustomFieldAsync(string customerId, CustomField model)
        {
            CachingService?.Remove(customerId, model.CFType.ToString(), availableCustomFieldsByTypeCacheKey);

            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }
        private static void SetStandardFields(string customerId, CustomField model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CustomField.ToString();

            // The id is built from type and name, for example "CustomField_T_Size" for a field
            // named Size of type T. Two fields with the same type and name share one id, and
            // renaming a field produces a new id, so a delete needs the stored name.
            model.id = $"{model.Type}_{model.CFType}_{model.CFName}";
        }
        #endregion Custom Field

        #region Custom Field Group
        public async Task<List<CustomFieldGroup>?> GetAllCustomFieldGroupsAsync(string customerId)
        {
            return await GetAllAsync<CustomFieldGroup>(customerId, DocumentTypeEnum.CustomFieldGroup);
        }
        /// <summary>
        /// Returns the first group whose name matches exactly; groups are never cached.
        /// </summary>
        public async Task<CustomFieldGroup?> GetCustomFieldGroupByGroupNameAsync(string customerId, string cfGroupName)
        {
            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(MakePartitionKey(customerId, DocumentTypeEnum.CustomFieldGroup))}' AND " +
                $"c.{nameof(CustomFieldGroup.CFGroupName)} = '{EscapeQueryValue(cfGroupName)}'";

            var customFieldGroups = await ExecuteSQLAsync<CustomFieldGroup>(searchSql, CollectionIds.CustomerData);
            if (customFieldGroups != null && customFieldGroups.Count > 0)
            {
                return customFieldGroups[0];
            }

            return null;
        }
        public Task<bool> SaveCustomFieldGroupAsync(string customerId, CustomFieldGroup model)
        {
            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }
        public Task<bool> DeleteCustomFieldGroupAsync(string customerId, CustomFieldGroup model)
        {
            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }
        private static void SetStandardFields(string customerId, CustomFieldGroup model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.CustomFieldGroup.ToString();
            // The id is the type name, an underscore and the group name, so a group name maps to
            // exactly one document id.
            model.id = model.Type + "_" + model.CFGroupName;
        }
        #endregion Custom Field Group

        #region Data Deletion Request
        public Task<bool> SaveDataDeletionRequest(DataDeletionRequest model)
        {
            SetStandardFields(model);

            return SaveAsync(model);
        }
        private static void SetStandardFields(DataDeletionRequest model)
        {
            // Requests are stored under the fixed CustomerId "0" instead of a customer's id and
            // keyed by eBayUserId, so repeated requests for one user id map to the same document.
            model.CustomerId = "0";
            model.Type = DocumentTypeEnum.DataDeletionRequest.ToString();

            model.id = model.Type + "_" + model.eBayUserId;
        }
        #endregion Data Deletion Request

        #region Description Template
        /// <summary>
        /// The whole title-sorted template list is cached per customer under
        /// availableDescriptionTemplatesCacheKey; the lookups by id and by title and the tag check
        /// all read that entry, but only this method fills it.
        /// </summary>
        public async Task<List<DescriptionTemplate>?> GetAllDescriptionTemplates(string customerId)
        {
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, availableDescriptionTemplatesCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    return JsonSerializer.Deserialize<List<DescriptionTemplate>>(cachedString);
                }
            }

            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.DescriptionTemplate);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' ORDER BY " +
                $"c.{nameof(DescriptionTemplate.Title)}";

            var models = await ExecuteSQLAsync<DescriptionTemplate>(searchSql,
                                                                    CollectionIds.CustomerData,
                                                                    PaginationOption.MaxPaginationOption,
                                                                    partitionKey).ConfigureAwait(false);

            if (CachingService != null)
            {
                await CachingService.SetStringAsync(customerId, availableDescriptionTemplatesCacheKey, JsonSerializer.Serialize(models)).ConfigureAwait(false);
            }

            return models;
        }
        public async Task<DescriptionTemplate?> GetDescriptionTemplateByIdAsync(string customerId, long templateId)
        {
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, availableDescriptionTemplatesCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    // On a cache hit the template is picked from the cached list; on a miss the
                    // query below runs and the cache is left unfilled.
                    return JsonSerializer.Deserialize<List<DescriptionTemplate>>(cachedString)?.FirstOrDefault(x => x.TemplateId == templateId);
                }
            }

            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.DescriptionTemplate);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(DescriptionTemplate.TemplateId)} = {templateId}";

            var descriptionTemplates = await ExecuteSQLAsync<DescriptionTemplate>(searchSql,
                                                                            CollectionIds.CustomerData,
                                                                            null,
                                                                            partitionKey).ConfigureAwait(false);


            if (descriptionTemplates == null || descriptionTemplates.Count == 0)
            {
                return null;
            }
            else
            {
                return descriptionTemplates[0];
            }
        }
        /// <summary>
        /// Title matching is exact and case-sensitive in both the cached and the queried path;
        /// several templates can share a title, which is why a list is returned.
        /// </summary>
        public async Task<List<DescriptionTemplate>?> GetDescriptionTemplateByTitle(string customerId, string title)
        {
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, availableDescriptionTemplatesCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    return JsonSerializer.Deserialize<List<DescriptionTemplate>>(cachedString)!.FindAll(x => x.Title == title);
                }
            }

            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.DescriptionTemplate);

            var searchSql = $"SELECT * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(DescriptionTemplate.Title)} = '{EscapeQueryValue(title)}'";

            return await ExecuteSQLAsync<DescriptionTemplate>(searchSql,
                                                              CollectionIds.CustomerData,
                                                              PaginationOption.MaxPaginationOption,
                                                              partitionKey).ConfigureAwait(false);
        }
        /// <summary>
        /// Searches HTMLContent for the literal text "[[tagName]]", so tagName "Price" looks for
        /// "[[Price]]". TOP 1 stops the query at the first template using the tag, while a cache
        /// hit is scanned in memory instead.
        /// </summary>
        public async Task<bool> IsDescriptionTemplateTagInUseByAnyDescriptionTemplate(string customerId, string tagName)
        {
            if (CachingService != null)
            {
                var cachedString = await CachingService.GetStringAsync(customerId, availableDescriptionTemplatesCacheKey).ConfigureAwait(false);
                if (cachedString != null)
                {
                    var dts = JsonSerializer.Deserialize<List<DescriptionTemplate>>(cachedString);
                    var dt = dts!.FirstOrDefault(x => x.HTMLContent != null && x.HTMLContent.Contains("[[" + tagName + "]]"));
                    return dt != null;
                }
            }

            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.DescriptionTemplate);

            var searchSql = $"SELECT TOP 1 * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"CONTAINS(c.{nameof(DescriptionTemplate.HTMLContent)}, '[[{EscapeQueryValue(tagName)}]]')";

            var descriptionTemplates = await ExecuteSQLAsync<DescriptionTemplate>(searchSql,
                                                                                  CollectionIds.CustomerData,
                                                                                  null,
                                                                                  partitionKey).ConfigureAwait(false);
            if (descriptionTemplates != null && descriptionTemplates.Count > 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// A template counts as in use when any of the customer's listings refers to it through
        /// AdTemplateId and has a ListingStatus that is null or 'Active'; listings with any other
        /// status are ignored. No cache is involved.
        /// </summary>
        public async Task<bool> IsDescriptionTemplateInUse(string customerId, long templateId)
        {
            var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Listing);

            var searchSql = $"SELECT TOP 1 * FROM c WHERE " +
                $"c.{PARTITION_KEY_NAME} = '{EscapeQueryValue(partitionKey)}' AND " +
                $"c.{nameof(Listing.AdTemplateId)} = {templateId} AND " +
                $"(IS_NULL(c.{nameof(Listing.ListingStatus)}) OR " +
                $"c.{nameof(Listing.ListingStatus)} = 'Active')";

            var listings = await ExecuteSQLAsync<Listing>(searchSql,
                                                          CollectionIds.CustomerData,
                                                          null,
                                                          partitionKey);
            if (listings != null && listings.Count > 0)
            {
                return true;
            }

            return false;
        }
        public Task<bool> SaveDescriptionTemplate(string customerId, DescriptionTemplate model)
        {
            // The customer's cached template list is dropped before saving so the next read
            // reloads it with this change.
            CachingService?.Remove(customerId, availableDescriptionTemplatesCacheKey);

            SetStandardFields(customerId, model);

            return SaveAsync(model);
        }
        public Task<bool> DeleteDescriptionTemplate(string customerId, DescriptionTemplate model)
        {
            // The cached list is dropped first. A TemplateId of 0 would be replaced by a new id in
            // SetStandardFields, so a delete needs the stored TemplateId.
            CachingService?.Remove(customerId, availableDescriptionTemplatesCacheKey);

            SetStandardFields(customerId, model);

            return DeleteAsync(model);
        }
        private void SetStandardFields(string customerId, DescriptionTemplate model)
        {
            model.CustomerId = customerId;
            model.Type = DocumentTypeEnum.DescriptionTemplate.ToString();
            // TemplateId 0 marks a new template and is replaced by GetNextId for this customer;
            // the document id then follows from it, so TemplateId 7 gives "DescriptionTemplate_7".
            if (model.TemplateId == 0)
            {
                model.TemplateId = GetNextId(customerId, DocumentTypeEnum.DescriptionTemplate);
            }

            model.id = $"{model.Type}_{model.TemplateId}";
        }
        #endregion Description Template
    }
}
