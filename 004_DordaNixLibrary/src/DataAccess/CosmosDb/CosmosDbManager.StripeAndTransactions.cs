/*
 * Reads and writes Cosmos DB documents for store categories, Stripe events, Stripe subscriptions
 * and sales transactions, all in the CustomerData collection. Most queries scope to one logical
 * partition built by MakePartitionKey from a customer id and a document type, then run through
 * ExecuteSQLAsync. Saves and deletes first pass the model through a SetStandardFields overload,
 * which stamps CustomerId, Type and a deterministic or generated id before SaveAsync or
 * DeleteAsync. Store category lists per eBay account are cached as JSON when a CachingService is
 * present, and saving or deleting a category evicts those cache entries so the next read reloads
 * from the database.
 */
using Microsoft.Azure.Cosmos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stripe;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection.Emit;
using System.Text.Json;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb;
public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
{
	#region StoreCategory

	/// <summary>
	/// Returns the categories that no other category names as its parent, across all eBay accounts
	/// of the customer. Keys join eBayUserId and CategoryId, so equal category ids under different
	/// accounts stay apart. Example: A(1), B(2, parent 1), C(3, parent 1) gives the parent list
	/// "u:1" twice; the first removal drops A, the second finds nothing, and B and C are left.
	/// </summary>
	public async Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId)
	{
		var categories = await GetAllAsync<StoreCategory>(customerId, DocumentTypeEnum.StoreCategory);

		// Create a dictionary for quick lookup
		var categoryDict = new Dictionary<string, StoreCategory>();
		var parentCategoryIds = new List<string>();

		foreach (var category in categories)
		{
			var key = $"{category.eBayUserId}:{category.CategoryId}";
			// Dictionary.Add throws on a repeated key, so each account and category pair must
			// appear only once in the loaded list.
			categoryDict.Add(key, category);

			// Add the parent category to the list if it exists
			if (category.ParentCategoryId.HasValue)
			{
				var parentKey = $"{category.eBayUserId}:{category.ParentCategoryId.Value}";
				parentCategoryIds.Add(parentKey);
			}
		}

		// Remove all parent categories from the main categories list
		foreach (var parentKey in parentCategoryIds)
		{
			// The indexer throws if a parent id is not among the loaded categories. List.Remove
			// takes the first equal element and returns false when none is left, so a repeated
			// parent key does no harm.
			categories.Remove(categoryDict[parentKey]);
		}

		// The remaining categories are the leaf categories
		return categories;
	}

	/// <summary>
	/// Picks leaves for a single eBay account the same way, and also rewrites each leaf's Name into
	/// its full path from the root, joined by " &gt; ". The renaming changes the returned objects
	/// only; nothing is saved.
	/// </summary>
	public async Task<List<StoreCategory>> GetAllLeafStoreCategoriesAsync(string customerId, string eBayUserId)
	{
		var categories = await GetAllStoreCategoriesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false);

		// Create a dictionary for quick lookup
		var categoryDict = new Dictionary<string, StoreCategory>();
		var parentCategoryIds = new List<string>();

		foreach (var category in categories)
		{
			var key = $"{category.eBayUserId}:{category.CategoryId}";
			categoryDict.Add(key, category);

			// Add the parent category to the list if it exists
			if (category.ParentCategoryId.HasValue)
			{
				var parentKey = $"{category.eBayUserId}:{category.ParentCategoryId.Value}";
				// Parent keys are kept distinct here, so later removal runs once per parent.
				if (!parentCategoryIds.Contains(parentKey))
				{
					parentCategoryIds.Add(parentKey);
				}
			}
		}

		foreach (var category in categories)
		{
			// Only leaves are renamed. Parents keep their short names, so each step prepends a
			// single segment and prefixes never double up. Example: Toys(1), Cars(2, parent 1),
			// Red(3, parent 2) makes Red first "Cars > Red", then "Toys > Cars > Red", and the
			// loop stops at Toys, which has no parent.
			if (!parentCategoryIds.Contains($"{category.eBayUserId}:{category.CategoryId}"))
			{
				// This is a child category so we need to update the name
				long? currentParentId = category.ParentCategoryId;
				while (currentParentId.HasValue)
				{
					var parentKeyForSearch = $"{category.eBayUserId}:{currentParentId.Value}";
					// Every ancestor must be in the same account's list, or this lookup throws.
					var parentCategory = categoryDict[parentKeyForSearch];
					category.Name = parentCategory.Name + " > " + category.Name;
					currentParentId = parentCategory.ParentCategoryId;
				}
			}
		}

		// Remove all parent categories from the main categories list
		foreach (var parentKey in parentCategoryIds)
		{
			// Removal runs after renaming because the parent objects are still needed to build the
			// leaf paths.
			categories.Remove(categoryDict[parentKey]);
		}

		// The remaining categories are the leaf categories
		return categories;
	}

	/// <summary>
	/// Read-through cache keyed by customer, eBay user and a fixed cache key. On a hit the JSON is
	/// deserialized into fresh objects and the query is skipped. On a miss the StoreCategory
	/// partition is queried and serialized into the cache before returning. Serializing happens
	/// before callers rename leaves, so the cache keeps the original short names.
	/// </summary>
	public async Task<List<StoreCategory>> GetAllStoreCategoriesForeBayUserId(string customerId, string eBayUserId)
	{
		if (CachingService != null)
		{
			var json = await CachingService.GetStringAsync(customerId, eBayUserId, allStoreCategoriesForeBayUserIdCacheKey).ConfigureAwait(false);
			if (json != null)
			{
				return System.Text.Json.JsonSerializer.Deserialize<List<StoreCategory>>(json);
			}
		}

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", MakePartitionKey(customerId, DocumentTypeEnum.StoreCategory) },
			{ "@eBayUserId", eBayUserId }
		};

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(StoreCategory.eBayUserId)} = @eBayUserId";

		var models = await ExecuteSQLAsync<StoreCategory>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, null).ConfigureAwait(false);

		if (CachingService != null)
		{
			await CachingService.SetStringAsync(customerId, eBayUserId, allStoreCategoriesForeBayUserIdCacheKey, System.Text.Json.JsonSerializer.Serialize(models)).ConfigureAwait(false);
		}
		return models;
	}

	public Task<bool> SaveStoreCategory(string customerId, StoreCategory model)
	{
		// Both the per-account list and the customer-wide list are evicted, so either kind of read
		// reloads the change.
		CachingService?.Remove(customerId, model.eBayUserId, allStoreCategoriesForeBayUserIdCacheKey);
		CachingService?.Remove(customerId, allStoreCategoriesForCustomerCacheKey);
		SetStandardFields(customerId, model);
		return SaveAsync<StoreCategory>(model);
	}

	public Task<bool> DeleteStoreCategory(string customerId, StoreCategory model)
	{
		CachingService?.Remove(customerId, model.eBayUserId, allStoreCategoriesForeBayUserIdCacheKey);
		CachingService?.Remove(customerId, allStoreCategoriesForCustomerCacheKey);
		SetStandardFields(customerId, model);
		return DeleteAsync<StoreCategory>(model);
	}

	/// <summary>
	/// The same account and category always give the same id, so a category maps to one document
	/// id.
	/// </summary>
	static void SetStandardFields(string customerId, StoreCategory model)
	{
		model.CustomerId = customerId;
		model.Type = DocumentTypeEnum.StoreCategory.ToString();
		model.id = $"{model.Type}_{model.eBayUserId}_{model.CategoryId}";
	}

	#endregion

	#region StripeEvents
	/// <summary>
	/// The partition segment comes from the event object's ClientReferenceId, or "0" when it is
	/// blank. The id is the next number from GetNextId for that segment and document type.
	/// </summary>
	public async Task<bool> SaveStripeEvent(Event e)
	{
		string partitionKeySegment = e.Data.RawObject.ClientReferenceId;
		if (string.IsNullOrWhiteSpace(partitionKeySegment))
		{
			partitionKeySegment = "0";
		}

		var model = new StripeEvent(partitionKeySegment)
		{
			Event = e,
			id = GetNextId(partitionKeySegment, DocumentTypeEnum.StripeEvents).ToString(),
		};

		return await SaveAsync(model).ConfigureAwait(false);
	}

	/// <summary>
	/// Only the "0" segment is read, so events saved under a ClientReferenceId segment are not
	/// returned here.
	/// </summary>
	public async Task<List<StripeEvent>> GetAllEventsOfType(string eventType)
	{
		var partitionKeySegment = "0";
		var partitionKey = $"{partitionKeySegment}_{DocumentTypeEnum.StripeEvents}";

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@eventType", eventType }
		};

		var sql = $"SELECT * FROM c where c.{partitionKeyFieldName} = @partitionKey and " +
			"c.Event.type = @eventType";

		return await ExecuteSQLAsync<StripeEvent>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, null).ConfigureAwait(false);
	}
	#endregion

	#region StripeSubscriptions

	/// <summary>
	/// Returns the customer's subscriptions whose IsDesktop flag matches the customer's. With
	/// onlyActive, only trialing, active and past_due statuses are kept. A blank Interval is filled
	/// in on the returned objects and not saved.
	/// </summary>
	public async Task<List<StripeSubscription>> GetAllStripeSubscriptionsForCustomerAsync(Models.Customer customer, bool onlyActive = false)
	{
		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = '{MakePartitionKey(customer.CustomerId, DocumentTypeEnum.StripeSubscription)}'";

		if (customer.IsDesktop)
		{
			sql += " AND c.IsDesktop = true";
		}
		else
		{
			sql += " AND c.IsDesktop = false";
		}

		if (onlyActive)
		{
			sql += $" AND c.{nameof(StripeSubscription.Status)} IN ('trialing', 'active', 'past_due')";
		}

		var list = await ExecuteSQLAsync<StripeSubscription>(sql, CollectionIds.CustomerData);

		foreach (var model in list)
		{
			if (string.IsNullOrWhiteSpace(model.Interval))
			{
				model.Interval = "month";
				// Plan names compare case-insensitively. Example: Plan "bronze" with no Interval
				// becomes month with Interval_Count 3, while any other plan gets 1.
				if (model.Plan.ToLower() == SubscriptionLevelEnum.Beginner.ToString().ToLower() ||
					model.Plan.ToLower() == SubscriptionLevelEnum.Bronze.ToString().ToLower())
				{
					model.Interval_Count = 3;
				}
				else
				{
					model.Interval_Count = 1;
				}
			}
		}

		return list;
	}

	/// <summary>
	/// Keeps only subscriptions created on or after a fixed UTC cutoff. The cutoff is written in
	/// the round-trip "O" format and compared as a string, so this relies on Created being stored
	/// in that same format.
	/// </summary>
	public async Task<List<StripeSubscription>> GetAllStripeSubscriptionsForCustomerOLDAsync(string customerId)
	{
		var date = new DateTime(2021, 9, 22);

		var utc = DateTime.SpecifyKind(date, DateTimeKind.Utc);
		var dateTimeUtcString = utc.ToString("O");

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = '{MakePartitionKey(customerId, DocumentTypeEnum.StripeSubscription)}' AND " +
			$"c.{nameof(StripeSubscription.Created)} >= '{dateTimeUtcString}'";

		return await ExecuteSQLAsync<StripeSubscription>(sql, CollectionIds.CustomerData);
	}

	/// <summary>
	/// SELECT VALUE COUNT(1) yields a single number. An empty or null result is reported as 0.
	/// </summary>
	public async Task<int> GetCountOfAllStripeSubscriptionsAsync(string customerId, bool isDesktop)
	{
		var sql = $"SELECT VALUE COUNT(1) FROM c " +
			$"WHERE c.{partitionKeyFieldName} = '{MakePartitionKey(customerId, DocumentTypeEnum.StripeSubscription)}'";

		if (isDesktop)
		{
			sql += " AND c.IsDesktop = true";
		}
		else
		{
			sql += " AND c.IsDesktop = false";
		}

		var list = await ExecuteSQLAsync<int>(sql, CollectionIds.CustomerData);

		if (list is not null && list.Count > 0)
		{
			return list[0];
		}

		return 0;
	}

	/// <summary>
	/// Looks in the "0" segment of the subscription partition and matches the Stripe customer id
	/// against the Customer field.
	/// </summary>
	public async Task<List<StripeSubscription>> GetAllStripeSubscriptionsForStripeCustomerAsync(string stripeCustomerId)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", MakePartitionKey("0", DocumentTypeEnum.StripeSubscription) },
			{ "@stripeCustomerId", stripeCustomerId }
		};

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			"c.Customer = @stripeCustomerId";

		return await ExecuteSQLAsync<StripeSubscription>(sql, parameters, CollectionIds.CustomerData, null, null);
	}

	/// <summary>
	/// No partition key filter is applied and null is passed as the partition key, so this matches
	/// Type and id across partitions. It returns the first match, or null when nothing is found.
	/// </summary>
	public async Task<StripeSubscription> GetStripeSubscriptionByIdAsync(string id)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "@id", id }
		};

		var sql = $"SELECT * FROM c " +
			$"WHERE c.{nameof(StripeSubscription.Type)} = '{DocumentTypeEnum.StripeSubscription}' AND " +
			$"c.{nameof(StripeSubscription.id)} = @id";

		var list = await ExecuteSQLAsync<StripeSubscription>(sql, parameters, CollectionIds.CustomerData, null, null);

		if (list == null || list.Count == 0)
		{
			return null;
		}

		return list[0];
	}

	public Task<bool> SaveStripeSubscription(string customerId, StripeSubscription model)
	{
		SetStandardFields(customerId, model);
		return SaveAsync<StripeSubscription>(model);
	}

	public Task<bool> DeleteStripeSubscription(string customerId, StripeSubscription model)
	{
		SetStandardFields(customerId, model);
		return DeleteAsync<StripeSubscription>(model);
	}

	/// <summary>
	/// An existing id is kept, so resaving updates the same document. A blank id gets the next
	/// number from GetNextId for this customer.
	/// </summary>
	void SetStandardFields(string customerId, StripeSubscription model)
	{
		model.CustomerId = customerId;
		model.Type = DocumentTypeEnum.StripeSubscription.ToString();
		if (string.IsNullOrWhiteSpace(model.id))
		{
			model.id = GetNextId(customerId, DocumentTypeEnum.StripeSubscription).ToString();
		}
	}

	#endregion

	#region Transactions

	/// <summary>
	/// Passing partitionKey to ExecuteSQLAsync keeps the query inside the customer's transaction
	/// partition.
	/// </summary>
	public Task<List<Transaction>> GetBatchOfTransactionsForUser(string customerId, string eBayUserId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@sellerUserId", eBayUserId }
		};

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.SellerUserId)} = @sellerUserId";

		return ExecuteSQLAsync<Transaction>(sql, parameters, CollectionIds.CustomerData, null, partitionKey);
	}


	public Task<List<string>> GetAllOrderLineItemIdsForUser(string customerId, string eBayUserId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@sellerUserId", eBayUserId }
		};

		var sql = $"SELECT VALUE c.{nameof(Transaction.OrderLineItemId)} FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.SellerUserId)} = @sellerUserId";

		return ExecuteSQLAsync<string>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
	}

	/// <summary>
	/// One order can hold several line items, each stored as its own transaction, so order ids
	/// repeat and are made distinct here. The result follows HashSet enumeration order, not query
	/// order.
	/// </summary>
	public async Task<List<string>> GetAllOrderIdsForUser(string customerId, string eBayUserId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@sellerUserId", eBayUserId }
		};

		var sql = $"SELECT VALUE c.{nameof(Transaction.OrderId)} FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.SellerUserId)} = @sellerUserId";

		var list = await ExecuteSQLAsync<string>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey).ConfigureAwait(false);

		var distinctOrderIds = new HashSet<string>();
		if (list is not null)
		{
			foreach (var orderId in list)
			{
				if (!distinctOrderIds.Contains(orderId))
				{
					distinctOrderIds.Add(orderId);
				}
			}
		}

		return [.. distinctOrderIds];
	}


	/// <summary>
	/// Transaction ids are the type joined with OrderLineItemId, so at most one document per line
	/// item exists in the partition. Returns the first match or null.
	/// </summary>
	public async Task<Transaction?> GetTransactionByOrderLineItemIdAsync(string customerId, string orderLineItemId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@orderLineItemId", orderLineItemId }
		};

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.OrderLineItemId)} = @orderLineItemId";

		var list = await ExecuteSQLAsync<Transaction>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);

		if (list is not null && list.Count > 0)
		{
			return list[0];
		}

		return null;
	}

	/// <summary>
	/// Side effect: transactions with a blank SellerUserId are removed from the result and deleted
	/// from the database, one awaited delete at a time.
	/// </summary>
	public async Task<List<Transaction>> GetAllTransactionsByOrderIdAsync(string customerId, string orderId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@orderId", orderId }
		};

		var sql = $"SELECT * FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.OrderId)} = @orderId";

		var list = await ExecuteSQLAsync<Transaction>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
		var delete = new List<Transaction>();
		// Matches are collected first and removed afterwards, because changing the list inside its
		// own foreach would throw.
		foreach (var item in list)
		{
			if (string.IsNullOrWhiteSpace(item.SellerUserId))
			{
				// This is an old transaction that was imported before we added SellerUserId
				delete.Add(item);
			}
		}

		foreach (var item in delete)
		{
			list.Remove(item);
			await DeleteTransaction(customerId, item).ConfigureAwait(false);
		}

		return list;
	}

	public async Task<bool> DoesOrderIdExistAsync(string customerId, string orderId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@orderId", orderId }
		};

		var sql = $"SELECT VALUE COUNT(1) FROM c WHERE " +
			$"c.{partitionKeyFieldName} = @partitionKey AND " +
			$"c.{nameof(Transaction.OrderId)} = @orderId";

		var result = await ExecuteSQLAsync<long>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
		// True only when the count row exists and is above zero.
		return result is not null && result.Count > 0 && result[0] > 0;
	}

	public Task<List<Transaction>> GetTransactionsByItemIdAsync(string customerId, string itemId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@itemId", itemId }
		};

		var sql = $"SELECT * FROM c " +
			$"WHERE c.{partitionKeyFieldName} = @partitionKey " +
			$"AND c.{nameof(Transaction.ItemId)} = @itemId";

		return ExecuteSQLAsync<Transaction>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
	}

	/// <summary>
	/// Runs one query per item id, one after another. An empty id list returns an empty list.
	/// </summary>
	public async Task<List<Transaction>> GetTransactionsByItemIdsAsync(string customerId, List<string> itemIds)
	{
		var models = new List<Transaction>();

		foreach (var itemId in itemIds)
		{
			var list = await GetTransactionsByItemIdAsync(customerId, itemId);
			if (list is not null)
			{
				models.AddRange(list);
			}
		}

		return models;
	}

	/// <summary>
	/// Returns line item ids for every eBay account of the customer, with no seller filter.
	/// </summary>
	public Task<List<string>> GetAllOrderLineItemIds(string customerId)
	{
		var        partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var sql = $"SELECT value(c.{nameof(Transaction.OrderLineItemId)}) FROM c WHERE " +
			$"c.{partitionKeyFieldName} = '{partitionKey}'";

		return ExecuteSQLAsync<string>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: partitionKey);
	}

	/// <summary>
	/// Both bounds are inclusive. Dates are made distinct by exact DateTime value, so two sales at
	/// different times on the same day are both kept.
	/// </summary>
	public async Task<List<DateTime>> GetAllUniqueTransactionDates(string customerId, DateTime startDate, DateTime endDate)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
        {
            { "@partitionKey", partitionKey },
            { "@startDate", startDate },
            { "@endDate", endDate }
        };

		var sql = $"SELECT value(c.CreatedDate) FROM c WHERE c.{partitionKeyFieldName} = @partitionKey AND c.CreatedDate >= @startDate AND c.CreatedDate <= @endDate";

		var list = await ExecuteSQLAsync<DateTime>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);

		var distinctDates = new HashSet<DateTime>();
		foreach (var date in list)
		{
			if (!distinctDates.Contains(date))
			{
				distinctDates.Add(date);
			}
		}

		return new List<DateTime>(distinctDates);
	}

	/// <summary>
	/// Each non-null argument adds one AND clause. Dates go in as "O" strings, and the other
	/// filters go in as parameters. Example: only eBayUserId and consignorId set gives partition
	/// AND SellerUserId AND ConsignorId. If onlyPaidConsignors is false, the query still filters,
	/// on IsConsignorPaid = false.
	/// </summary>
	public Task<List<Transaction>> GetAllTransactionsInDateRange(string customerId, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
	{
		var        partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey }
		};

		var sql = $"SELECT * FROM c WHERE c.{partitionKeyFieldName} = @partitionKey";

		if (startDate.HasValue)
		{
			sql += $" and c.{nameof(Transaction.CreatedDate)} >= '{startDate.Value.ToString("O")}'";
		}
		if (endDate.HasValue)
		{
			sql += $" and c.{nameof(Transaction.CreatedDate)} <= '{endDate.Value.ToString("O")}'";
		}
		if (!string.IsNullOrWhiteSpace(eBayUserId))
		{
			sql += " and c.SellerUserId = @sellerUserId";
			parameters.Add("@sellerUserId", eBayUserId);
		}
		if (consignorId.HasValue)
		{
			sql += " and c.ConsignorId = @consignorId";
			parameters.Add("@consignorId", consignorId);
		}
		if (onlyPaidConsignors.HasValue)
		{
			sql += " and c.IsConsignorPaid = @isConsignorPaid";
			parameters.Add("@isConsignorPaid", onlyPaidConsignors);
		}

		return ExecuteSQLAsync<Transaction>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
	}

	/// <summary>
	/// MIN over CreatedDate for one item. Returns the first row, or null when the result list is
	/// empty.
	/// </summary>
	public async Task<DateTime?> GetDateOfFirstSaleFromItem(string customerId, string itemId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
		{
			{ "@partitionKey", partitionKey },
			{ "@itemId", itemId }
		};

		var sql = $"SELECT VALUE(MIN(c.{nameof(Transaction.CreatedDate)})) FROM c where " +
			$"c.{partitionKeyFieldName} = @partitionKey and " +
			$"c.{nameof(Transaction.ItemId)} = @itemId";

		var list = await ExecuteSQLAsync<DateTime?>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);

		if (list is not null && list.Count > 0)
		{
			return list[0];
		}

		return null;
	}

	/// <summary>
	/// Uses the MAX CreatedDate in the partition, and falls back to the current UTC time when no
	/// row comes back.
	/// </summary>
	public async Task<DateTime> GetLastTransactionDate(string customerId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var parameters = new Dictionary<string, object>
        {
            { "@partitionKey", partitionKey }
        };

		var sql = $"SELECT VALUE(MAX(c.{ nameof(Transaction.CreatedDate) })) FROM c where c.{partitionKeyFieldName} = @partitionKey";

		var list = await ExecuteSQLAsync<DateTime?>(sql, parameters, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey);
		if (list is not null && list.Count > 0)
		{
			return list[0].Value;
		}

		return DateTime.UtcNow;
	}

	/// <summary>
	/// Selects items that are not archived, not paid and not shipped, with the minimum date
	/// inclusive and the maximum exclusive. Item ids are not deduplicated.
	/// </summary>
	public async Task<List<string>> GetAllItemIdsForUnpaidTransactionsBetweenDates(string customerId, DateTime minSaleDate, DateTime maxSaleDate)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var sql = $"SELECT VALUE c.{nameof(Transaction.ItemId)} FROM c WHERE " +
			$"c.{partitionKeyFieldName} = '{partitionKey}' AND " +
			$"c.{nameof(Transaction.IsArchived)} = false AND " +
			$"c.{nameof(Transaction.IsPaid)} = false AND " +
			$"c.{nameof(Transaction.IsShipped)} = false AND " +
			$"c.{nameof(Transaction.CreatedDate)} >= '{minSaleDate:O}' AND " +
			$"c.{nameof(Transaction.CreatedDate)} < '{maxSaleDate:O}'";

		return await ExecuteSQLAsync<string>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: partitionKey).ConfigureAwait(false);
	}

	/// <summary>
	/// Keeps paid, unshipped, unarchived transactions whose status is neither Cancelled nor
	/// CancelPending, then deduplicates the order ids.
	/// </summary>
	public async Task<List<string>> GetAllPaidNotShippedOrderIds(string customerId)
	{
		var partitionKey = MakePartitionKey(customerId, DocumentTypeEnum.Transaction);

		var filter =
			$"c.{nameof(Transaction.IsArchived)} = false AND " +
			$"c.{nameof(Transaction.IsPaid)} = true AND " +
			$"c.{nameof(Transaction.IsShipped)} = false AND " +
			$"(c.{nameof(Transaction.OrderStatus)} != '{OrderStatusCodeType.Cancelled}' AND c.{nameof(Transaction.OrderStatus)} != '{OrderStatusCodeType.CancelPending}')";



		var sql = $"SELECT VALUE (c.{nameof(Transaction.OrderId)}) FROM c where " +
			$"c.{partitionKeyFieldName} = '{partitionKey}' AND {filter}";

		var list = await ExecuteSQLAsync<string>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption, partitionKey: partitionKey).ConfigureAwait(false);

		var distinctOrderIds = new HashSet<string>();
		foreach (var item in list)
		{
			// HashSet.Add ignores values already present, so no Contains check is needed.
			distinctOrderIds.Add(item);
		}

		return new List<string>(distinctOrderIds);
	}

	public Task<bool> SaveTransaction(string customerId, Transaction model)
	{
		SetStandardFields(customerId, model);
		return SaveAsync<Transaction>(model);
	}

	public Task<bool> DeleteTransaction(string customerId, Transaction model)
	{
		SetStandardFields(customerId, model);
		return DeleteAsync<Transaction>(model);
	}

	/// <summary>
	/// Unlike the other overloads, this one also sets PartitionKey explicitly. The id comes from
	/// OrderLineItemId, so each line item maps to one document and a resave targets the same id.
	/// </summary>
	void SetStandardFields(string customerId, Transaction model)
	{
		model.CustomerId = customerId;
		model.Type = DocumentTypeEnum.Transaction.ToString();
		model.PartitionKey = MakePartitionKey(model.CustomerId, DocumentTypeEnum.Transaction);
		model.id = model.Type + "_" + model.OrderLineItemId;
	}
	#endregion
}
