/*
 * Stores and reads customer-scoped Preferences, PromotedListing and Promotion documents in their
 * own MongoDB collections, using the SearchAsync, SaveAsync and DeleteAsync helpers of the partial
 * class. Every save and delete first stamps the caller's customerId onto the model through an
 * overload of SetStandardFields. Reads start from an equality dictionary keyed on CustomerId and
 * add optional keys such as eBayUserId or Status. GetAllPromotedListingsAsync calls
 * GetAllPromotionsAsync to limit listings to the sale ids of the customer's Active promotions.
 */
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
        #region Preferences

        public async Task<Preferences> GetPreferencesAsync(string customerId)
        {
            var searchCriteria = new Dictionary<string, object>(1)
            {
                { "CustomerId", customerId }
            };

            var result = await SearchAsync<Preferences>(MongoCollectionNames.Preferences, searchCriteria).ConfigureAwait(false);
            // When no document matches, a new empty Preferences is returned instead of null, so
            // callers get an object either way. If several match, only the first in SearchAsync
            // order is used.
            return result.FirstOrDefault() ?? new Preferences();
        }

        public Task<bool> SavePreferencesAsync(string customerId, Preferences model)
        {
            // The model is saved with whatever customerId is passed here, overwriting any
            // CustomerId it already carried.
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.Preferences, model);
        }

        public Task<bool> DeletePreferencesAsync(string customerId, Preferences model)
        {
            SetStandardFields(customerId, model);
            // The delete matches on model.id alone, so the CustomerId stamped just above does not
            // narrow which document is removed.
            return DeleteAsync<Preferences>(MongoCollectionNames.Preferences, model.id);
        }

        private static void SetStandardFields(string customerId, Preferences model)
        {
            model.CustomerId = customerId;
        }

        #endregion Preferences

        #region PromotedListing

        /// <summary>
        /// An empty or whitespace eBayUserId adds no user filter, so listings for every eBay user
        /// of the customer come back.
        /// </summary>
        public async Task<List<PromotedListing>> GetAllPromotedListingsAsync(string customerId, string eBayUserId, bool fetchOnlyForActivePromotions)
        {
            var searchCriteria = new Dictionary<string, object>(2)
            {
                { "CustomerId", customerId }
            };

            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                searchCriteria.Add("eBayUserId", eBayUserId);
            }

            var filter = CreateFilterDefinition<PromotedListing>(searchCriteria);
            if (fetchOnlyForActivePromotions)
            {
                // The active promotions are read for the whole customer, not only for eBayUserId,
                // and only their PromotionalSaleId values are used.
                var promotions = await GetAllPromotionsAsync(customerId, true, true)
                                        .ConfigureAwait(false);
                var promotionalSaleIds = new List<long>();
                foreach (var promotion in promotions)
                {
                    promotionalSaleIds.Add(promotion.PromotionalSaleId);
                }

                // With no active promotions, no listing is returned.
                if (promotionalSaleIds.Count > 0)
                {
                    // &= keeps the customer and user equality filters and adds an $in on
                    // PromotionalSaleId. For example, active sale ids 11 and 12 keep only listings
                    // whose PromotionalSaleId is 11 or 12.
                    filter &= Builders<PromotedListing>.Filter.In("PromotionalSaleId", promotionalSaleIds);
                }
                else
                {
                    // Returning early skips the database round trip, since an $in over an empty
                    // list could match nothing anyway.
                    return new List<PromotedListing>();
                }
            }

            var items = await SearchAsync<PromotedListing>(MongoCollectionNames.PromotedListing, filter)
                .ConfigureAwait(false);

            return items;
        }

        public Task<bool> SavePromotedListingAsync(string customerId, PromotedListing model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.PromotedListing, model);
        }

        public Task<bool> DeletePromotedListingAsync(string customerId, PromotedListing model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<PromotedListing>(MongoCollectionNames.PromotedListing, model.id);
        }

        private static void SetStandardFields(string customerId, PromotedListing model)
        {
            model.CustomerId = customerId;
        }

        #endregion PromotedListing

        #region Promotion

        /// <summary>
        /// Status is compared to the literal string "Active", so promotions stored with any other
        /// spelling or casing are left out when fetchOnlyActivePromotions is true.
        /// </summary>
        public Task<List<Promotion>> GetAllPromotionsAsync(string customerId, bool fetchOnlyActivePromotions, bool fetchOnlySaleId)
        {
            var searchCriteria = new Dictionary<string, object>(1)
            {
                { "CustomerId", customerId }
            };

            if (fetchOnlyActivePromotions)
            {
                searchCriteria.Add("Status", "Active");
            }

            return SearchAsync<Promotion>(MongoCollectionNames.Promotion, searchCriteria);
        }

        /// <summary>
        /// Unlike GetAllPromotedListingsAsync, eBayUserId is always added. A null value becomes an
        /// equality test against BSON null in CreateFilterDefinition, which matches documents with
        /// a null or missing eBayUserId.
        /// </summary>
        public Task<List<Promotion>> GetAllPromotionsForUserIdAsync(string customerId, string eBayUserId, bool fetchOnlyActivePromotions)
        {
            var searchCriteria = new Dictionary<string, object>(2)
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId }
            };

            if (fetchOnlyActivePromotions)
            {
                searchCriteria.Add("Status", "Active");
            }

            return SearchAsync<Promotion>(MongoCollectionNames.Promotion, searchCriteria);
        }

        public async Task<Promotion> GetPromotionByIdAsync(string customerId, string eBayUserId, long promotionalSaleId)
        {
            var searchCriteria = new Dictionary<string, object>(3)
            {
                { "CustomerId", customerId },
                { "eBayUserId", eBayUserId },
                { "PromotionalSaleId", promotionalSaleId }
            };

            var items = await SearchAsync<Promotion>(MongoCollectionNames.Promotion, searchCriteria)
                .ConfigureAwait(false);
            // Returns null when no promotion matches the three keys, unlike GetPreferencesAsync,
            // which returns an empty model.
            return items.FirstOrDefault();
        }

        public Task<bool> SavePromotionAsync(string customerId, Promotion model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.Promotion, model);
        }

        public Task<bool> DeletePromotionAsync(string customerId, Promotion model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<Promotion>(MongoCollectionNames.Promotion, model.id);
        }

        private static void SetStandardFields(string customerId, Promotion model)
        {
            model.CustomerId = customerId;
        }

        #endregion Promotion
    }
}
