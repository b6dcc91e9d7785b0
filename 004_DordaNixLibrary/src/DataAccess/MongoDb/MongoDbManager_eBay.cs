/*
 * Extends MongoDbManager with the eBay-side collections: it repairs duplicate listing and
 * store-category documents, queries the eBay category tree, reads category features, and stores
 * category mappings and compatibility search data versions. Feature queries share one pattern:
 * they start at the given category and climb through CategoryParentId until a feature record
 * supplies the wanted value. The climb stops at a missing record, or at a root, which is marked by
 * a parent id equal to its own id and is followed by one last lookup under id "0". Save methods
 * first look up the stored document by its natural key and copy its id onto the model. Save and
 * delete both stamp CustomerId "0" through a SetStandardFields overload.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager
    {
		/// <summary>
		/// Runs FindDuplicateValues on three listing keys in turn (eBayItemId, ApplicationData,
		/// UUID) and, for each returned listing, calls GetListingByIdAsync with that one key and
		/// its final flag set to true; this method itself changes no document, so any repair
		/// happens inside that lookup.
		/// </summary>
		public async Task FixDuplicatesInListings(string customerId)
        {
			var listing1 = await FindDuplicateValues<Listing>(MongoCollectionNames.Listing, nameof(Listing.eBayItemId)).ConfigureAwait(false);			

			foreach (var item in listing1)
            {
				// Blank values are skipped so no lookup runs with an empty key.
				if (string.IsNullOrWhiteSpace(item.eBayItemId)) continue;

				// Only the eBay item id is passed; the ApplicationData and UUID arguments stay
				// null, so the lookup is driven by this one key.
				await GetListingByIdAsync(customerId, 0, false, item.eBayItemId, null, null, true).ConfigureAwait(false);
			}


			var listing2 = await FindDuplicateValues<Listing>(MongoCollectionNames.Listing, nameof(Listing.ApplicationData)).ConfigureAwait(false);

			foreach (var item in listing2)
			{
				if (string.IsNullOrWhiteSpace(item.ApplicationData)) continue;

				await GetListingByIdAsync(customerId, 0, false, null, item.ApplicationData, null, true).ConfigureAwait(false);
			}


			var listing3 = await FindDuplicateValues<Listing>(MongoCollectionNames.Listing, nameof(Listing.UUID)).ConfigureAwait(false);

			foreach (var item in listing3)
			{
				if (string.IsNullOrWhiteSpace(item.UUID)) continue;

				await GetListingByIdAsync(customerId, 0, false, null, null, item.UUID, true).ConfigureAwait(false);
			}

		}

		/// <summary>
		/// Applies the same duplicate handling to store categories keyed by CategoryId, passing
		/// each item's eBayUserId with it; ids of zero or below are skipped.
		/// </summary>
		public async Task FixDuplicatesInStoreCategory(string customerId)
		{
			var listing1 = await FindDuplicateValues<StoreCategory>(MongoCollectionNames.StoreCategory, nameof(StoreCategory.CategoryId)).ConfigureAwait(false);

			foreach (var item in listing1)
			{
				if (item.CategoryId <= 0) continue;

				await GetStoreCategoryById(customerId, item.eBayUserId, item.CategoryId).ConfigureAwait(false);
			}
		}


		public Task<List<eBayCategory>> GetAllRooteBayCategoriesForSite(string siteId)
		{
			// A dictionary filter matches on equality of every entry, so this selects only level-1
			// categories of the given site.
			var filter = new Dictionary<string, object> { { nameof(eBayCategory.SiteId), siteId }, { nameof(eBayCategory.CategoryLevel), 1 } };

			List<SortField> sortFields = new List<SortField>() {
				new SortField{ FieldName = nameof(eBayCategory.CategoryName), IsAscending = true }
			};

			var sortDefinition = CreateSortDefinition<eBayCategory>(sortFields);

			return SearchAsync<eBayCategory>(MongoCollectionNames.eBayCategory, filter, sortDefinition);

		}


		public Task<List<eBayCategory>> GetAllChildreneBayCategoriesForSiteAsync(string siteId, string parentCategoryId)
		{
			var filter = CreateFilterDefinition<eBayCategory>(new Dictionary<string, object> { { nameof(eBayCategory.SiteId), siteId }, { nameof(eBayCategory.CategoryParentId), parentCategoryId } });
			// A root category lists itself as its own parent, so without this exclusion asking for
			// the children of a root would also return the root.
			filter &= Builders<eBayCategory>.Filter.Ne(nameof(eBayCategory.CategoryId), parentCategoryId );

			List<SortField> sortFields = new List<SortField>() {
				new SortField{ FieldName = nameof(eBayCategory.CategoryName), IsAscending = true }
			};

			var sortDefinition = CreateSortDefinition<eBayCategory>(sortFields);

			return SearchAsync<eBayCategory>(MongoCollectionNames.eBayCategory, filter, sortDefinition);

		}


		/// <summary>
		/// Returns only the ids of the children, in the same name order as
		/// GetAllChildreneBayCategoriesForSiteAsync.
		/// </summary>
		public async Task<List<string>> GetAllChildrenCategoryIdsForSiteAsync(string siteId, string parentCategoryId)
		{
			List<string> ids = null;


			var categories = await GetAllChildreneBayCategoriesForSiteAsync(siteId, parentCategoryId).ConfigureAwait(false);


			ids = new List<string>();

			foreach (var category in categories)
			{
				ids.Add(category.CategoryId);
			}


			return ids;
		}


		public async Task<eBayCategory> GeteBayCategoryByIdAsync(string siteId, string categoryId)
		{
			var filter = new Dictionary<string, object> { { nameof(eBayCategory.SiteId), siteId }, { nameof(eBayCategory.CategoryId), categoryId } };

			var retVal = await SearchAsync<eBayCategory>(MongoCollectionNames.eBayCategory, filter).ConfigureAwait(false);

			// If several documents share a site and category id, only the first one returned by
			// the search is used.
			if (retVal.Count > 0) return retVal[0];

			return null;
		}


		public Task<List<eBayCategory>> GeteBayCategoriesByIds(string siteId, List<string> categoryIds)
		{
			var filter = Builders<eBayCategory>.Filter.Eq(nameof(eBayCategory.SiteId), siteId);
			// With an empty categoryIds list, the MongoDB $in filter matches nothing, so the
			// result is empty.
			filter &= Builders<eBayCategory>.Filter.In(nameof(eBayCategory.CategoryId), categoryIds);

			return SearchAsync<eBayCategory>(MongoCollectionNames.eBayCategory, filter);
		}

		public async Task<List<string>> GetAlleBayCategoryIds(string siteId)
		{
			List<string> ids = null;


			var filter = Builders<eBayCategory>.Filter.Eq(nameof(eBayCategory.SiteId), siteId);


			var categories = await SearchAsync<eBayCategory>(MongoCollectionNames.eBayCategory, filter).ConfigureAwait(false);


			ids = new List<string>();

			foreach(var category in categories)
            {
				ids.Add(category.CategoryId);
            }


			return ids;
		}

		public async Task<eBayCategory> GetParenteBayCategoryAsync(string siteId, string categoryId)
		{
			var currentCategory = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

			if (currentCategory == null) return null;
			// A category whose parent id is its own id is treated as a root, and null is returned
			// rather than the category itself.
			if (currentCategory.CategoryParentId == categoryId) return null; //This is the root, it doesnt have a parent

			return await GeteBayCategoryByIdAsync(siteId, currentCategory.CategoryParentId).ConfigureAwait(false);			
		}


		public async Task<bool> SaveeBayCategory(eBayCategory model)
		{
			// Looks up by SiteId and CategoryId. When a match exists, the model takes the stored
			// document's id, so the save is tied to the existing record rather than carrying a
			// fresh id.
			var currentModel = await GeteBayCategoryByIdAsync(model.SiteId, model.CategoryId).ConfigureAwait(false);

			if (currentModel != null)
			{
				model.id = currentModel.id;
			}

			SetStandardFields(model);

			return await SaveAsync(MongoCollectionNames.eBayCategory, model).ConfigureAwait(false);
		}


		public Task<bool> DeleteeBayCategory(eBayCategory model)
		{
			SetStandardFields(model);

			// The delete is keyed only by the model's id, so the model must already hold the
			// stored id, for example from an earlier lookup.
			return DeleteAsync<eBayCategory>(MongoCollectionNames.eBayCategory, model.id);
		}

        /// <summary>
        /// Category records are kept under customer id "0" rather than under any one customer.
        /// </summary>
        private static void SetStandardFields(eBayCategory model)
        {
			model.CustomerId = "0";
		}



		public Task<List<eBayCategoryFeature>> GetAlleBayCategoryFeatures(string siteId)
        {
			var filter = new Dictionary<string, object> { { nameof(eBayCategoryFeature.SiteId), siteId } };

			return SearchAsync<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, filter);
		}



		public async Task<eBayCategoryFeature> GeteBayCategoryFeatureByIdAsync(string siteId, string categoryId)
        {
			var filter = new Dictionary<string, object> { { nameof(eBayCategoryFeature.SiteId), siteId }, { nameof(eBayCategoryFeature.CategoryId), categoryId } };

			// Returns the first feature record for the site and category, or null when there is
			// none.
			var retVal = await SearchAsync<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, filter).ConfigureAwait(false);

			if (retVal.Count > 0) return retVal[0];

			return null;
		}


		/// <summary>
		/// Climbs from the category to its ancestors until a feature record has VariationsEnabled
		/// set. For example, if category 100 leaves it unset and its parent 50 has true, the result
		/// is true. Unlike the condition and best-offer methods, a missing feature record ends the
		/// climb at once and the result is false.
		/// </summary>
		public async Task<bool> DoesCategorySupportsVariations(string siteId, string categoryId)
        {
			var areVariationsEnabled = false;

			while (true)
            {
				var categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);

				if (categoryFeature == null) break;

				if (categoryFeature.VariationsEnabled.HasValue)
				{
					areVariationsEnabled = categoryFeature.VariationsEnabled.Value;
					break;
				}

				// After a root is reached, categoryId becomes "0", so the loop makes one more
				// feature lookup under "0" and then stops here.
				if (categoryId == "0") break;
				
				var category = await GeteBayCategoryByIdAsync(siteId, categoryId);

				if (category == null) break;

				// A parent id equal to the current id marks a root; switching to "0" then prevents
				// an endless loop on the same category.
				if(categoryId != category.CategoryParentId)
                {
					categoryId = category.CategoryParentId;
                }
                else
                {
					categoryId = "0";
                }				
			}			


			return areVariationsEnabled;
		}


		//Returns the vehicle type supported by this category for part compatibility
		public async Task<string> GetCompatibleVehicleTypeAsync(string siteId, string categoryId)
		{
			// Empty string is returned when no category up the chain qualifies.
			var compatibleVehicleType = string.Empty;

			while (true)
			{
				var categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId);

				if (categoryFeature == null) break;

				// Only the exact value "ByApplication" counts. Any other non-blank value is passed
				// over and the climb continues to the parent.
				if (!string.IsNullOrWhiteSpace(categoryFeature.ItemCompatibilityEnabled) && categoryFeature.ItemCompatibilityEnabled == "ByApplication")
				{
					compatibleVehicleType = categoryFeature.CompatibleVehicleType;
					break;
				}

				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{
					categoryId = "0";
				}				
			}


			return compatibleVehicleType;
		}


		/// <summary>
		/// Finds the nearest ListingDuration text up the category chain and turns it into a map
		/// from listing type to the durations of the matching duration set. When no text is found,
		/// the map is empty.
		/// </summary>
		public async Task<Dictionary<string, List<string>>> GetDurationValuesAsync(string siteId, string categoryId)
		{

			string listingDuration = string.Empty;

			var mapOfDurationsByListingType = new Dictionary<string, List<string>>();

			while (true)
			{
				var categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (categoryFeature == null) break;

				if (!string.IsNullOrWhiteSpace(categoryFeature.ListingDuration))
				{
					listingDuration = categoryFeature.ListingDuration;
					break;
				}

				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{
					categoryId = "0";
				}
			}


			if (!string.IsNullOrWhiteSpace(listingDuration))
			{
				// Splitting on the characters of "||" splits on each '|'; RemoveEmptyEntries then
				// drops the empty piece between the pair. For example, "A=X,B=3||A=Y,B=4" gives
				// "A=X,B=3" and "A=Y,B=4".
				var strs1 = listingDuration.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

				foreach (var strs1_1 in strs1)
				{
					var strs2 = strs1_1.Split(',', StringSplitOptions.RemoveEmptyEntries);

					// Each entry needs at least two comma-separated parts, or indexing throws. The
					// first part holds the listing type and the second the duration set id; any
					// further parts are ignored.
					var strs3 = strs2[0];
					var strs4 = strs2[1]; //Duration Set Id
					
						var strs3AKeyValue = strs3.Split('=', StringSplitOptions.RemoveEmptyEntries);
						// The value after '=' is taken, so "A=X" yields "X". An entry without a
						// value after '=' throws here.
						var listingType = strs3AKeyValue[1];

						var strs4AKeyValue = strs4.Split('=', StringSplitOptions.RemoveEmptyEntries);
						var durationSetId = strs4AKeyValue[1];

						// This makes one database query per entry.
						var allDurations = await GetAlleBayListingDurationsByDurationSetIdAsync(siteId, durationSetId).ConfigureAwait(false);


						var listOfDuration = new List<string>();


						foreach (var availableDuration in allDurations)
						{
							listOfDuration.Add(availableDuration.Duration);
						}


						// Dictionary.Add throws if the same listing type appears twice in the
						// text.
						mapOfDurationsByListingType.Add(listingType, listOfDuration);
			}
			}


			return mapOfDurationsByListingType;
		}

		
		/// <summary>
		/// Finds the nearest non-blank ConditionValues up the category chain and parses it into id
		/// and name pairs. Unlike the variations method, a missing feature record does not stop the
		/// climb.
		/// </summary>
		public async Task<List<NameAndValue>> GetConditionValuesAsync(string siteId, string categoryId)
		{

			var conditionValues = new List<NameAndValue>();

			var conditionValuesAsStr = string.Empty;

			while (true)
			{
				var categoryFeature = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (categoryFeature != null)
				{
					if (!string.IsNullOrWhiteSpace(categoryFeature.ConditionValues))
					{
						conditionValuesAsStr = categoryFeature.ConditionValues;
						break;
					}
				}

				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{					
					categoryId = "0";
				}
			}

			// Only the text after the first occurrence of this marker is parsed. When the marker
			// is absent, the result stays an empty list.
			var IDandNAMESeparator = "IDsAndNames=";

			if (!string.IsNullOrWhiteSpace(conditionValuesAsStr))
			{
				int indexOfIDandNames = conditionValuesAsStr.IndexOf(IDandNAMESeparator);

				if (indexOfIDandNames != -1)
				{
					//Strip the string


					conditionValuesAsStr = conditionValuesAsStr.Substring(indexOfIDandNames + IDandNAMESeparator.Length, conditionValuesAsStr.Length - (indexOfIDandNames + IDandNAMESeparator.Length));


					
					// This overload splits on the whole ";|;" sequence. For example,
					// "1000,New;|;3000,Used" gives "1000,New" and "3000,Used".
					var idAndNamePairs = conditionValuesAsStr.Split(";|;", StringSplitOptions.RemoveEmptyEntries);

					foreach (var idAndNamePair in idAndNamePairs)
					{
						var keyAndValues = idAndNamePair.Split(',', StringSplitOptions.RemoveEmptyEntries);

						// The id comes first and the name second, so "1000,New" becomes Name
						// "New", Value "1000". A pair without a comma throws on the index.
						var nameAndValue = new NameAndValue { Name = keyAndValues[1], Value = keyAndValues[0] };

						conditionValues.Add(nameAndValue);
					}
				}

			}


			return conditionValues;
		}



		public async Task<List<string>> GetAllCompatibleVehicleTypesAsync(string siteId)
		{
			// Selects every feature record of the site whose compatibility mode is
			// "ByApplication".
			var filter = CreateFilterDefinition<eBayCategoryFeature>(new Dictionary<string, object> { { nameof(eBayCategoryFeature.SiteId), siteId }, { nameof(eBayCategoryFeature.ItemCompatibilityEnabled), "ByApplication" } });


			var items = await SearchAsync<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, filter).ConfigureAwait(false);


			var vehicleTypes = new HashSet<string>();


			foreach(var item in items)
            {
				// Blank values and the value "-1" are left out; the HashSet keeps each vehicle
				// type once, and the order of the returned list is not defined.
				if(!string.IsNullOrWhiteSpace(item.CompatibleVehicleType) && !string.Equals("-1", item.CompatibleVehicleType) && !vehicleTypes.Contains(item.CompatibleVehicleType))
                {
					vehicleTypes.Add(item.CompatibleVehicleType);
                }
            }

			return vehicleTypes.ToList();

		}


		public async Task<List<string>> GetCategoryIdsForCompatibleVehicleTypeAsync(string siteId, string compatibleVehicleType)
		{
			// Matches site, vehicle type and "ByApplication" together. The HashSet below reduces
			// repeated category ids to one each.
			var filter = CreateFilterDefinition<eBayCategoryFeature>(new Dictionary<string, object> { { nameof(eBayCategoryFeature.SiteId), siteId }, { nameof(eBayCategoryFeature.CompatibleVehicleType), compatibleVehicleType }, { nameof(eBayCategoryFeature.ItemCompatibilityEnabled), "ByApplication" } });


			var items = await SearchAsync<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, filter).ConfigureAwait(false);


			var categoryIds = new HashSet<string>();


			foreach (var item in items)
			{
				if (!categoryIds.Contains(item.CategoryId))
				{
					categoryIds.Add(item.CategoryId);
				}
			}

			return categoryIds.ToList();

		}



		/// <summary>
		/// Climbs the category chain until a feature record sets BestOfferEnabled. A missing record
		/// moves on to the parent, and the result is false if nothing is set up to the "0" lookup.
		/// </summary>
		public async Task<bool> DoesCategorySupportsBestOffer(string siteId, string categoryId)
		{
			var isEnabled = false;

			while (true)
			{
				var model = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (model != null)
				{
					if (model.BestOfferEnabled.HasValue)
					{
						isEnabled = model.BestOfferEnabled.Value;
						break;
					}
				}

				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{
					categoryId = "0";
				}
			}


			return isEnabled;
		}



		/// <summary>
		/// Same climb as DoesCategorySupportsBestOffer, reading BestOfferAutoAcceptEnabled.
		/// </summary>
		public async Task<bool> DoesCategorySupportsBestOfferAutoAccept(string siteId, string categoryId)
		{
			var isEnabled = false;


			while (true)
			{
				var model = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (model != null)
				{
					if (model.BestOfferAutoAcceptEnabled.HasValue)
					{
						isEnabled = model.BestOfferAutoAcceptEnabled.Value;
						break;
					}
				}


				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{
					categoryId = "0";
				}
			}


			return isEnabled;
		}


		/// <summary>
		/// Same climb as DoesCategorySupportsBestOffer, reading BestOfferAutoDeclineEnabled.
		/// </summary>
		public async Task<bool> DoesCategorySupportsBestOfferAutoDecline(string siteId, string categoryId)
		{
			var isEnabled = false;


			while (true)
			{
				var model = await GeteBayCategoryFeatureByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (model != null)
				{
					if (model.BestOfferAutoDeclineEnabled.HasValue)
					{
						isEnabled = model.BestOfferAutoDeclineEnabled.Value;
						break;
					}
				}



				if (categoryId == "0") break;

				var category = await GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);

				if (category == null) break;

				if (categoryId != category.CategoryParentId)
				{
					categoryId = category.CategoryParentId;
				}
				else
				{
					categoryId = "0";
				}
			}


			return isEnabled;
		}



		public async Task<bool> SaveeBayCategoryFeature(eBayCategoryFeature model)
		{
			// Features are keyed by SiteId and CategoryId; an existing record's id is copied onto
			// the model before saving.
			var currentModel = await GeteBayCategoryFeatureByIdAsync(model.SiteId, model.CategoryId).ConfigureAwait(false);

			if (currentModel != null)
			{
				model.id = currentModel.id;
			}

			SetStandardFields(model);

			return await SaveAsync(MongoCollectionNames.eBayCategoryFeature, model).ConfigureAwait(false);
		}


		public Task<bool> DeleteeBayCategoryFeature(eBayCategoryFeature model)
		{
			SetStandardFields(model);

			// The delete goes by id alone, as for categories.
			return DeleteAsync<eBayCategoryFeature>(MongoCollectionNames.eBayCategoryFeature, model.id);
		}

		private static void SetStandardFields(eBayCategoryFeature model)
		{
			model.CustomerId = "0";
		}


		public Task<List<eBayCategoryMapping>> GetAlleBayCategoryMappings(string siteId)
		{
			// nameof yields the field name "SiteId", which is what the mapping filter matches on.
			var filter = new Dictionary<string, object> { { nameof(eBayCategoryFeature.SiteId), siteId } };

			return SearchAsync<eBayCategoryMapping>(MongoCollectionNames.eBayCategoryMapping, filter);
		}

		/// <summary>
		/// Mappings are found by the category id they map from; the first match or null is
		/// returned.
		/// </summary>
		public async Task<eBayCategoryMapping> GeteBayCategoryMappingByIdAsync(string siteId, string oldCategoryId	)
		{
			var filter = new Dictionary<string, object> { { nameof(eBayCategoryMapping.SiteId), siteId }, { nameof(eBayCategoryMapping.OldCategoryId), oldCategoryId } };

			var retVal = await SearchAsync<eBayCategoryMapping>(MongoCollectionNames.eBayCategoryMapping, filter).ConfigureAwait(false);

			if (retVal.Count > 0) return retVal[0];

			return null;
		}


		public async Task<bool> SaveeBayCategoryMapping(eBayCategoryMapping model)
		{
			// An existing mapping for the same site and old category id passes its id on to the
			// model, so a repeated save targets that stored record.
			var currentModel = await GeteBayCategoryMappingByIdAsync(model.SiteId, model.OldCategoryId).ConfigureAwait(false);

			if (currentModel != null)
			{
				model.id = currentModel.id;
			}

			SetStandardFields(model);

			return await SaveAsync(MongoCollectionNames.eBayCategoryMapping, model).ConfigureAwait(false);
		}


		public Task<bool> DeleteeBayCategoryMapping(eBayCategoryMapping model)
		{
			SetStandardFields(model);

			return DeleteAsync<eBayCategoryMapping>(MongoCollectionNames.eBayCategoryMapping, model.id);
		}

		private static void SetStandardFields(eBayCategoryMapping model)
		{
			model.CustomerId = "0";
		}

		/// <summary>
		/// Returns the first stored version record for the site and vehicle type, or null when none
		/// exists.
		/// </summary>
		public async Task<eBayCompatibilitySearchDataVersion> GeteBayCompatibilitySearchDataVersionByIdAsync(string siteId, string compatibleVehicleType)
		{
			var filter = new Dictionary<string, object> { { nameof(eBayCompatibilitySearchDataVersion.SiteId), siteId }, { nameof(eBayCompatibilitySearchDataVersion.CompatibleVehicleType), compatibleVehicleType } };

			var retVal = await SearchAsync<eBayCompatibilitySearchDataVersion>(MongoCollectionNames.eBayCompatibilitySearchDataVersion, filter).ConfigureAwait(false);

			if (retVal.Count > 0) return retVal[0];

			return null;
		}
	}
}
