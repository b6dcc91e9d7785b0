/*
 * Reads, saves and deletes eBay data kept in MongoDB: site-wide reference data (details, item
 * specific names, listing durations, return policies, shipping services, site properties) and
 * per-customer records (seller accounts, shipping discount profiles, Facebook accounts). Most
 * queries build a field-to-value dictionary that SearchAsync turns into an equality filter; the
 * seller account and shipping service queries build a FilterDefinition directly so they can add
 * OR, sort or optional conditions. Every save and delete first runs a SetStandardFields overload
 * that stamps CustomerId: "0" for site-wide data, the caller's customer id for per-customer data.
 * Saves for details, shipping services and site properties look up an existing record first and
 * copy its id onto the model before SaveAsync runs. Single-record getters return the first match
 * or null.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using System.Linq.Expressions;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
	public partial class MongoDbManager : IDbManager
	{
		#region eBayDetails

		/// <summary>
		/// Returns every detail record whose SiteId equals siteId, of any DetailType; an empty list
		/// when the site has none.
		/// </summary>
		public async Task<List<eBayDetail>> GetAlleBayDetailsForSiteAsync(string siteId)
		{
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId }
			};

			return await SearchAsync<eBayDetail>(MongoCollectionNames.eBayDetail, searchParams).ConfigureAwait(false);
		}

		/// <summary>
		/// Narrows the site query to one DetailType, so both fields must match.
		/// </summary>
		public async Task<List<eBayDetail>> GetAlleBayDetailsByTypeAsync(string siteId, string detailType)
		{
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId },
				{ "DetailType", detailType }
			};
			return await SearchAsync<eBayDetail>(MongoCollectionNames.eBayDetail, searchParams).ConfigureAwait(false);
		}

        /// <summary>
        /// Looks a detail up by its natural key of site, type and detail id; if several records
        /// share that key, only the first one SearchAsync returns is used.
        /// </summary>
        public async Task<eBayDetail> GeteBayDetailByTypeAndIdAsync(string siteId, string detailType, string detailId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "DetailType", detailType },
                { "DetailId", detailId }
            };

            var results = await SearchAsync<eBayDetail>(MongoCollectionNames.eBayDetail, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }


        /// <summary>
        /// Saves a detail keyed by (SiteId, DetailType, DetailId) rather than by the caller's id.
        /// The lookup must come before SaveAsync so that a model read from eBay without a database
        /// id picks up the id of the record already stored under the same key.
        /// </summary>
        public async Task<bool> SaveeBayDetailAsync(eBayDetail model)
        {
            eBayDetail? id = await GeteBayDetailByTypeAndIdAsync(model.SiteId, model.DetailType, model.DetailId).ConfigureAwait(false);
            if (id != null)
            {
                // Overwrites whatever id the caller set; with no existing match the model's own id
                // is kept as it is.
                model.id = id.id;
            }
            SetStandardFields(model);
            return await SaveAsync(MongoCollectionNames.eBayDetail, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes by model.id only, so the model must carry the stored id; stamping CustomerId
        /// changes the caller's object but not which record is removed.
        /// </summary>
        public Task<bool> DeleteeBayDetailAsync(eBayDetail model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayDetail>(MongoCollectionNames.eBayDetail, model.id);
        }

        /// <summary>
        /// Site-wide reference data is not owned by a customer, so it is stored under the fixed
        /// customer id "0"; each reference-data overload below does the same.
        /// </summary>
        private static void SetStandardFields(eBayDetail model)
        {
            model.CustomerId = "0";
        }

        #endregion

        #region ItemSpecifics

		/// <summary>
		/// Returns all item specific names for a site across every category.
		/// </summary>
		public Task<List<eBayItemSpecificName>> GetAllItemSpecificNamesForSiteAsync(string siteId)
		{
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId }
			};

			return SearchAsync<eBayItemSpecificName>(MongoCollectionNames.eBayItemSpecificName, searchParams);
		}

        /// <summary>
        /// Filters by both SiteId and CategoryId; a category with no stored names gives an empty
        /// list.
        /// </summary>
        public Task<List<eBayItemSpecificName>> GetAllItemSpecificsForCategoryAsync(string siteId, string categoryId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "CategoryId", categoryId }
            };

            return SearchAsync<eBayItemSpecificName>(MongoCollectionNames.eBayItemSpecificName, searchParams);
        }


        /// <summary>
        /// Unlike SaveeBayDetailAsync, there is no lookup by natural key here, so the model's own
        /// id decides which record is written.
        /// </summary>
        public Task<bool> SaveeBayItemSpecificName(eBayItemSpecificName model)
        {
            SetStandardFields(model);
            return SaveAsync(MongoCollectionNames.eBayItemSpecificName, model);
        }

        public Task<bool> DeleteeBayItemSpecificName(eBayItemSpecificName model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayItemSpecificName>(MongoCollectionNames.eBayItemSpecificName, model.id);
        }

        private static void SetStandardFields(eBayItemSpecificName model)
        {
            model.CustomerId = "0";
        }


        #endregion

        #region ListingDurations

		/// <summary>
		/// Returns the durations in one duration set for a site; both fields must match.
		/// </summary>
		public Task<List<eBayListingDuration>> GetAlleBayListingDurationsByDurationSetIdAsync(string siteId, string durationSetId)
		{
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId },
				{ "DurationSetId", durationSetId }
			};

			return SearchAsync<eBayListingDuration>(MongoCollectionNames.eBayListingDuration, searchParams);
		}


        /// <summary>
        /// Writes by the model's own id with CustomerId set to "0"; no lookup of an existing record
        /// comes first.
        /// </summary>
        public Task<bool> SaveeBayListingDurationAsync(eBayListingDuration model)
        {
            SetStandardFields(model);
            return SaveAsync(MongoCollectionNames.eBayListingDuration, model);
        }

        public Task<bool> DeleteeBayListingDurationAsync(eBayListingDuration model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayListingDuration>(MongoCollectionNames.eBayListingDuration, model.id);
        }

        private static void SetStandardFields(eBayListingDuration model)
        {
            model.CustomerId = "0";
        }


        #endregion

       #region ReturnPolicies

        /// <summary>
        /// Expects one return policy per site and returns only the first match, or null when the
        /// site has none.
        /// </summary>
        public async Task<eBayReturnPolicy> GeteBayReturnPolicyForSiteAsync(string siteId)
        {
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId }
			};

            var results = await SearchAsync<eBayReturnPolicy>(MongoCollectionNames.eBayReturnPolicy, searchParams).ConfigureAwait(false);
			if (results.Count > 0)
			{
				return results[0];
			}

			return null;
		}

        /// <summary>
        /// Saves by the model's own id without checking for another policy on the same site, so
        /// repeated saves with new ids can leave several records for one site.
        /// </summary>
        public Task<bool> SaveeBayReturnPolicy(eBayReturnPolicy model)
        {
            SetStandardFields(model);
            return SaveAsync(MongoCollectionNames.eBayReturnPolicy, model);
        }

        public Task<bool> DeleteeBayReturnPolicy(eBayReturnPolicy model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBayReturnPolicy>(MongoCollectionNames.eBayReturnPolicy, model.id);
        }

        /// <summary>
        /// Deletes every return policy for a site one after another. An exception from any delete
        /// ends the loop, leaving the remaining records in place, and is discarded; the method
        /// returns true in every case, including when nothing matched.
        /// </summary>
        public async Task<bool> DeleteeBayReturnPolicy(string siteId)
        {
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId }
			};

            var results = await SearchAsync<eBayReturnPolicy>(MongoCollectionNames.eBayReturnPolicy, searchParams).ConfigureAwait(false);
            try
            {
                foreach (var result in results)
                {
                    await DeleteAsync<eBayReturnPolicy>(MongoCollectionNames.eBayReturnPolicy, result.id).ConfigureAwait(false);
                }
            }
            catch (Exception) { }
            return true;
        }

        private static void SetStandardFields(eBayReturnPolicy model)
        {
            model.CustomerId = "0";
        }
        #endregion

        #region eBaySellerAccounts

        /// <summary>
        /// Lists a customer's seller accounts, leaving out those whose IsIgnored is true, ordered
        /// by UserId ascending. A null, empty or whitespace customerId throws ArgumentNullException
        /// before any query runs.
        /// </summary>
        public Task<List<eBaySellerAccount>> GetAlleBaySellerAccounts(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            FilterDefinition<eBaySellerAccount>? filter = CreateFilterDefinition<eBaySellerAccount>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsIgnored", false }
            });
            SortDefinition<eBaySellerAccount>? sortDefinition = CreateSortDefinition<eBaySellerAccount>(new List<SortField>(1)
            {
                new SortField
                {
                    FieldName = "UserId",
                    IsAscending = true
                }
            });
            return SearchAsync(MongoCollectionNames.eBaySellerAccount, filter, sortDefinition);
        }


        /// <summary>
        /// Returns the same full account objects as GetAlleBaySellerAccounts, with the same
        /// argument check and filter.
        /// </summary>
        public Task<List<eBaySellerAccount>> GetAlleBaySellerAccountUserIds(string customerId)
        {
            return GetAlleBaySellerAccounts(customerId);
        }

        /// <summary>
        /// Matches case-insensitively by comparing the lowercased userId against the stored
        /// UserIdLower and NewUserIdLower fields. Unlike the list method, ignored accounts are not
        /// excluded, and customerId is not checked here.
        /// </summary>
        public async Task<eBaySellerAccount?> GeteBaySellerAccountAsync(string customerId, string userId)
        {
            FilterDefinition<eBaySellerAccount> filter = CreateFilterDefinition<eBaySellerAccount>(new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            });
            // The OR is grouped before it is joined with &=, so the filter reads CustomerId AND
            // (UserIdLower OR NewUserIdLower); for example, "SellerX" matches an account whose old
            // or new id lowercases to "sellerx". A null userId throws here.
            filter &= Builders<eBaySellerAccount>.Filter.Eq("UserIdLower", userId.ToLowerInvariant()) | Builders<eBaySellerAccount>.Filter.Eq("NewUserIdLower", userId.ToLowerInvariant());
            List<eBaySellerAccount>? results = await SearchAsync(MongoCollectionNames.eBaySellerAccount, filter).ConfigureAwait(false);
            if (results.Count <= 0)
            {
                return null;
            }
            return results[0];
        }

        /// <summary>
        /// Stamps the caller's customerId onto the model before saving, so the record belongs to
        /// whichever customer is passed, whatever the model held before.
        /// </summary>
        public Task<bool> SaveeBaySellerAccount(string customerId, eBaySellerAccount model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.eBaySellerAccount, model);
        }

        public Task<bool> DeleteeBaySellerAccount(string customerId, eBaySellerAccount model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<eBaySellerAccount>(MongoCollectionNames.eBaySellerAccount, model.id);
        }

        /// <summary>
        /// Per-customer records take their owner from the argument, unlike the reference-data
        /// overloads that use "0".
        /// </summary>
        private static void SetStandardFields(string customerId, eBaySellerAccount model)
        {
            model.CustomerId = customerId;
        }
        #endregion

        #region ShippingDiscountProfiles

        /// <summary>
        /// Uses the generic GetAllAsync, which takes the customerId, rather than a field
        /// dictionary.
        /// </summary>
        public Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfilesAsync(string customerId)
        {
            return GetAllAsync<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, customerId);
        }

        /// <summary>
        /// Narrows a customer's profiles to one eBay seller; the eBayUserId value must match
        /// exactly.
        /// </summary>
        public Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAsync(string customerId, string eBayUserId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId }
            };
            return SearchAsync<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, searchParams);
        }

        /// <summary>
        /// Adds SiteId to the customer and seller match, so all three fields must be equal.
        /// </summary>
        public Task<List<eBayShippingDiscountProfile>> GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(string customerId, string eBayUserId, string siteId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId },
                { "SiteId", siteId }
            };
            return SearchAsync<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, searchParams);
        }

        public async Task<eBayShippingDiscountProfile?> GeteBayShippingDiscountProfileByIdAsync(string customerId, string eBayUserId, string siteId, string discountProfileId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId },
                { "SiteId", siteId },
                { "DiscountProfileId", discountProfileId }
            };
            // Returns the first profile with this id for this customer, seller and site, or null
            // when none match.
            List<eBayShippingDiscountProfile>? results = await SearchAsync<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }

        /// <summary>
        /// Saves by the model's own id with no lookup, so the caller supplies the id of an existing
        /// profile to update it.
        /// </summary>
        public Task<bool> SaveeBayShippingDiscountProfile(string customerId, eBayShippingDiscountProfile model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.eBayShippingDiscountProfile, model);
        }

        public Task<bool> DeleteeBayShippingDiscountProfile(string customerId, eBayShippingDiscountProfile model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<eBayShippingDiscountProfile>(MongoCollectionNames.eBayShippingDiscountProfile, model.id);
        }

        private static void SetStandardFields(string customerId, eBayShippingDiscountProfile model)
        {
            model.CustomerId = customerId;
        }
        #endregion

        #region ShippingServices

        /// <summary>
        /// domesticOnly picks the scope: null returns every service, true only non-international
        /// ones (InternationalService false) and false only international ones. Only services with
        /// ValidForSellingFlow true are returned in every case.
        /// </summary>
        public Task<List<eBayShippingService>> GetAllShippingServicesForSiteAsync(string siteId, bool? domesticOnly)
		{
            FilterDefinition<eBayShippingService>? filter = CreateFilterDefinition<eBayShippingService>(new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "ValidForSellingFlow", true }
            });
            if (domesticOnly.HasValue)
            {
                // The flag is negated because the stored field marks international services, not
                // domestic ones.
                filter &= Builders<eBayShippingService>.Filter.Eq("InternationalService", !domesticOnly.Value);
            }
            return SearchAsync(MongoCollectionNames.eBayShippingService, filter);
        }


        /// <summary>
        /// Looks a service up by its ShippingService string; a service whose ValidForSellingFlow is
        /// false is not found and null is returned.
        /// </summary>
        public async Task<eBayShippingService> GetShippingServiceByShippingServiceAsync(string siteId, string shippingService)
		{
			var searchParams = new Dictionary<string, object>
			{
				{ "SiteId", siteId },
				{ "ValidForSellingFlow", true },
				{ "ShippingService", shippingService }
			};

			var results = await SearchAsync<eBayShippingService>(MongoCollectionNames.eBayShippingService, searchParams).ConfigureAwait(false);
			if (results.Count > 0)
			{
				return results[0];
			}

			return null;
		}

        /// <summary>
        /// Finds a service by its integer ShippingServiceId without the ValidForSellingFlow
        /// condition; SaveeBayShippingServiceAsync uses it to find the stored record to replace.
        /// </summary>
        private async Task<eBayShippingService?> GetShippingServiceByShippingServiceIdAsync(string siteId, int shippingServiceId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "ShippingServiceId", shippingServiceId }
            };

            List<eBayShippingService>? results = await SearchAsync<eBayShippingService>(MongoCollectionNames.eBayShippingService, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        /// <summary>
        /// Despite the parameter name, matches the given string against the ShippingService field,
        /// not the numeric ShippingServiceId, and ignores ValidForSellingFlow.
        /// </summary>
        public async Task<eBayShippingService> GetShippingServiceByIdAsync(string siteId, string shippingServiceId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "SiteId", siteId },
                { "ShippingService", shippingServiceId }
            };

            var results = await SearchAsync<eBayShippingService>(MongoCollectionNames.eBayShippingService, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        /// <summary>
        /// Keys the save on (SiteId, ShippingServiceId): a stored service with the same pair lends
        /// its id to the model, even when the caller set a different one.
        /// </summary>
        public async Task<bool> SaveeBayShippingServiceAsync(eBayShippingService model)
        {
            SetStandardFields(model);
            eBayShippingService? shippingService = await GetShippingServiceByShippingServiceIdAsync(model.SiteId, model.ShippingServiceId).ConfigureAwait(false);
            if (shippingService != null)
            {
                model.id = shippingService.id;
            }
            return await SaveAsync(MongoCollectionNames.eBayShippingService, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the site's services concurrently rather than one by one. Because
        /// GetAllShippingServicesForSiteAsync is called with null, all services with
        /// ValidForSellingFlow true are deleted, while services with it set to false stay in place.
        /// </summary>
        public async Task DeleteeBayShippingServicesForSiteAsync(string siteId)
        {
            var getShippingServicesTaskList = await GetAllShippingServicesForSiteAsync(siteId, null).ConfigureAwait(false);
            var tasks = new List<Task>();
            foreach (var shippingService in getShippingServicesTaskList)
            {
                tasks.Add(DeleteeBayShippingServiceAsync(shippingService));
            }
            // Awaits every delete; if any of them throws, the exception surfaces here after all of
            // them have finished. The bool results are not checked.
            await Task.WhenAll(tasks);
        }

        public Task<bool> DeleteeBayShippingServiceAsync(eBayShippingService model)
		{
            SetStandardFields(model);
            return DeleteAsync<eBayShippingService>(MongoCollectionNames.eBayShippingService, model.id);
		}

        private static void SetStandardFields(eBayShippingService model)
        {
            model.CustomerId = "0";
        }
        #endregion

        #region SiteProperties

        /// <summary>
        /// A site is expected to have one property record, so only the first match is returned, or
        /// null when none exists.
        /// </summary>
        public async Task<eBaySiteProperty?> GeteBaySitePropertyForSiteAsync(string siteId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "SiteId", siteId }
            };
            List<eBaySiteProperty>? results = await SearchAsync<eBaySiteProperty>(MongoCollectionNames.eBaySiteProperty, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }
            return null;
        }

        /// <summary>
        /// Keys the save on SiteId alone: an existing record for the site lends its id, so saving
        /// again replaces that record.
        /// </summary>
        public async Task<bool> SaveeBaySiteProperty(eBaySiteProperty model)
        {
            SetStandardFields(model);
            eBaySiteProperty? siteProperty = await GeteBaySitePropertyForSiteAsync(model.SiteId).ConfigureAwait(false);
            if (siteProperty != null)
            {
                model.id = siteProperty.id;
            }
            return await SaveAsync(MongoCollectionNames.eBaySiteProperty, model).ConfigureAwait(false);
        }

        public Task<bool> DeleteeBaySiteProperty(eBaySiteProperty model)
        {
            SetStandardFields(model);
            return DeleteAsync<eBaySiteProperty>(MongoCollectionNames.eBaySiteProperty, model.id);
        }

        private static void SetStandardFields(eBaySiteProperty model)
        {
            model.CustomerId = "0";
        }

        #endregion

        #region Facebook Accounts

        /// <summary>
        /// Returns every Facebook account stored for the customer, in whatever order SearchAsync
        /// gives.
        /// </summary>
        public Task<List<FacebookAccount>> GetAllFacebookAccountsAsync(string customerId)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            };
            return SearchAsync<FacebookAccount>(MongoCollectionNames.FacebookAccount, searchParams);
        }

        /// <summary>
        /// Matches the account name exactly; if several accounts share a name, the first one
        /// SearchAsync returns is used.
        /// </summary>
        public async Task<FacebookAccount?> GetFacebookAccountByNameAsync(string customerId, string accountName)
        {
            var searchParams = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "AccountName", accountName }
            };

            List<FacebookAccount>? results = await SearchAsync<FacebookAccount>(MongoCollectionNames.FacebookAccount, searchParams).ConfigureAwait(false);
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        /// <summary>
        /// Saves by the model's own id after stamping the caller's customerId; there is no lookup
        /// by AccountName first.
        /// </summary>
        public Task<bool> SaveFacebookAccount(string customerId, FacebookAccount model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.FacebookAccount, model);
        }

        /// <summary>
        /// Removes by model.id alone; the customerId only changes the model object and does not
        /// limit which record is removed.
        /// </summary>
        public Task<bool> DeleteFacebookAccount(string customerId, FacebookAccount model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<FacebookAccount>(MongoCollectionNames.FacebookAccount, model.id);
        }

        private static void SetStandardFields(string customerId, FacebookAccount model)
        {
            model.CustomerId = customerId;
        }
        #endregion
    }
}
