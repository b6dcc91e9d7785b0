/*
 * Stores and looks up invoice template tags, IPN messages, listing compatibilities and listings.
 * Most methods build a field-to-value dictionary and pass it to this partial class's SearchAsync,
 * Count, SaveAsync or DeleteAsync helpers. Save paths run a SetStandardFields overload first,
 * which stamps the customer id and, for IPN messages and compatibilities, takes a numeric id from
 * GetNextId while it is still zero. Reads of compatibilities and listings also repair data.
 * Duplicate compatibilities are deleted and the list is fetched again, and duplicate listings are
 * deleted or given fresh identifiers before one is returned. The remaining methods are filtered
 * searches and counts over listings, mostly limited to the status "Active".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using MongoDB.Driver;
using System.Linq;
using Newtonsoft.Json.Linq;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Seeds the system tag collection by tag name. The existing system tags are read first,
        /// and only names not already present are saved, so a second run adds nothing. Matching is
        /// on TagName alone, so a stored tag whose other fields differ from the list below is left
        /// unchanged.
        /// </summary>
        public async Task InsertAllSystemInvoiceTemplateTags()
        {
            List<InvoiceTemplateTag> systemTags = new List<InvoiceTemplateTag>
            {
                new InvoiceTemplateTag("BuyerName", "Buyer name", string.Empty, true),
                new InvoiceTemplateTag("BuyerStreet", "Buyer street", string.Empty, true),
                new InvoiceTemplateTag("BuyerStreet1", "Buyer street1", string.Empty, true),
                new InvoiceTemplateTag("BuyerStreet2", "Buyer street2", string.Empty, true),
                new InvoiceTemplateTag("BuyerCity", "Buyer city", string.Empty, true),
                new InvoiceTemplateTag("BuyerStateOrProvince", "Buyer state/province", string.Empty, true),
                new InvoiceTemplateTag("BuyerPostalCode", "Buyer zip/postal code", string.Empty, true),
                new InvoiceTemplateTag("BuyerCountryName", "Buyer country name", string.Empty, true),
                new InvoiceTemplateTag("BuyerPhone", "Buyer phone", string.Empty, true),
                new InvoiceTemplateTag("SellerName", "Seller name", string.Empty, true),
                new InvoiceTemplateTag("SellerStreet", "Seller street", string.Empty, true),
                new InvoiceTemplateTag("SellerStreet1", "Seller street1", string.Empty, true),
                new InvoiceTemplateTag("SellerStreet2", "Seller street2", string.Empty, true),
                new InvoiceTemplateTag("SellerCity", "Seller city", string.Empty, true),
                new InvoiceTemplateTag("SellerStateOrProvince", "Seller state/province", string.Empty, true),
                new InvoiceTemplateTag("SellerPostalCode", "Seller zip/postal code", string.Empty, true),
                new InvoiceTemplateTag("SellerCountryName", "Seller country name", string.Empty, true),
                new InvoiceTemplateTag("SaleDate", "Date of sale", string.Empty, true),
                new InvoiceTemplateTag("ItemID", "eBay Item ID", string.Empty, true),
                new InvoiceTemplateTag("ItemTitle", "Item title", string.Empty, true),
                new InvoiceTemplateTag("Quantity", "Quantity sold", string.Empty, true),
                new InvoiceTemplateTag("UnitPrice", "Unit price", string.Empty, true),
                new InvoiceTemplateTag("SubTotal", "SubTotal = Quantity times Unit price", string.Empty, true),
                new InvoiceTemplateTag("ShippingServiceDescription", "Shipping service used for shipping", string.Empty, true),
                new InvoiceTemplateTag("ShippingCharged", "Shipping amount charged for the order", string.Empty, true),
                new InvoiceTemplateTag("SalesTaxAmount", "Sales tax amount charged for the order", string.Empty, true),
                new InvoiceTemplateTag("AdjustmentAmount", "Adjustment amount for the order", string.Empty, true),
                new InvoiceTemplateTag("TotalQuantity", "Total Quantity", string.Empty, true),
                new InvoiceTemplateTag("OrderTotal", "Order Total", string.Empty, true),
                new InvoiceTemplateTag("Currency", "Currency for the order", string.Empty, true),
                new InvoiceTemplateTag("Picture1", "First Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture2", "Second Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture3", "Third Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture4", "Fourth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture5", "Fifth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture6", "Sixth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture7", "Seventh Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture8", "Eighth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture9", "Ninth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture10", "Tenth Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture11", "Eleventh Picture of the listing", string.Empty, true),
                new InvoiceTemplateTag("Picture12", "Twelveth Picture of the listing", string.Empty, true),
            };
            // Holds the names of the system tags already stored, so each candidate below is
            // checked in constant time.
            HashSet<string> tagNames = new HashSet<string>();

            List<InvoiceTemplateTag> existingTags = await GetAllSystemInvoiceTemplateTagsAsync().ConfigureAwait(false);
            foreach (InvoiceTemplateTag tag in existingTags)
            {
                tagNames.Add(tag.TagName);
            }

            List<Task> tasks = new List<Task>();
            foreach (InvoiceTemplateTag tag in systemTags)
            {
                if (!tagNames.Contains(tag.TagName))
                {
                    // New system tags are saved under customer id "0". The saves start together
                    // and are awaited as a group below, so the Boolean result of each
                    // SaveInvoiceTemplateTagAsync call is not inspected.
                    tasks.Add(SaveInvoiceTemplateTagAsync("0", tag));
                }
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// Stamps the customer id, then writes to the system or the user tag collection depending
        /// on IsSystem. The same method therefore serves both the seeding path above and
        /// per-customer tags.
        /// </summary>
        public Task<bool> SaveInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(model.IsSystem ? MongoCollectionNames.SystemInvoiceTemplateTag : MongoCollectionNames.UserInvoiceTemplateTag, model);
        }

        /// <summary>
        /// Always targets the user tag collection and deletes by the model's id field. The customer
        /// id is stamped first, but the delete itself is keyed only on id.
        /// </summary>
        public Task<bool> DeleteUserInvoiceTemplateTagAsync(string customerId, InvoiceTemplateTag model)
        {
            SetStandardFields(customerId, model);
            return DeleteAsync<InvoiceTemplateTag>(MongoCollectionNames.UserInvoiceTemplateTag, model.id);
        }

        /// <summary>
        /// Unlike the IPN and compatibility overloads, this one assigns no generated numeric id.
        /// </summary>
        private static void SetStandardFields(string customerId, InvoiceTemplateTag model)
        {
            model.CustomerId = customerId;
        }

        /// <summary>
        /// Stamps the message before the save, so a new message has its numeric id before SaveAsync
        /// writes it.
        /// </summary>
        public async Task<bool> SaveIpnMessage(IpnMessage model)
        {
            await SetStandardFields(model).ConfigureAwait(false);
            return await SaveAsync(MongoCollectionNames.IpnMessage, model).ConfigureAwait(false);
        }

        /// <summary>
        /// IPN messages are always stored under customer id "0". An IpnMessageId of 0 is replaced
        /// by the next value from GetNextId. A non-zero id is kept, so saving again does not
        /// renumber the message.
        /// </summary>
        private async Task SetStandardFields(IpnMessage model)
        {
            model.CustomerId = "0";
            if (model.IpnMessageId == 0)
            {
                model.IpnMessageId = await GetNextId().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses the same three-field filter that GetListingCompatibilitiesByIdAsync searches with,
        /// but without its duplicate clean-up. The count can therefore include duplicates that a
        /// later fetch would delete.
        /// </summary>
        public Task<long> GetCountOfListingCompatibilitiesByIdAsync(string customerId, long listingId, bool isTemplate)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(ListingCompatibility.CustomerId), customerId },
                { nameof(ListingCompatibility.ListingId), listingId },
                { nameof(ListingCompatibility.IsTemplate), isTemplate }
            };
            return Count<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, values);
        }

        public async Task<List<ListingCompatibility>> GetListingCompatibilitiesByIdAsync(string customerId, long listingId, bool isTemplate)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(ListingCompatibility.CustomerId), customerId },
                { nameof(ListingCompatibility.ListingId), listingId },
                { nameof(ListingCompatibility.IsTemplate), isTemplate }
            };

            List<ListingCompatibility> compatibilities = await SearchAsync<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, values, null, null).ConfigureAwait(false);
            // Item2 of RemoveDuplicateValues holds the entries that lost to another entry with the
            // same value key. These are deleted here, and the surviving entry for each key stays
            // stored.
            List<ListingCompatibility> compatibilitiesToDelete = RemoveDuplicateValues(compatibilities).Item2;

            // When anything was deleted, the whole lookup runs again so the returned list reflects
            // the store after deletion. The recursion stops once a pass has nothing to delete,
            // because DeleteCompatibilities then returns false.
            if (await DeleteCompatibilities(compatibilitiesToDelete).ConfigureAwait(false))
            {
                // recurse
                compatibilities = await GetListingCompatibilitiesByIdAsync(customerId, listingId, isTemplate).ConfigureAwait(false);
            }
            return compatibilities;
        }

        /// <summary>
        /// Returns the first match for the customer and CompatibilityId, or null when the search
        /// finds none. With several matches, the one returned depends on the order SearchAsync
        /// gives.
        /// </summary>
        public async Task<ListingCompatibility> GetCompatibilityByIdAsync(string customerId, long compatibilityId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(ListingCompatibility.CustomerId), customerId },
                { nameof(ListingCompatibility.CompatibilityId), compatibilityId }
            };

            List<ListingCompatibility> compatibilities = await SearchAsync<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, values, null, null).ConfigureAwait(false);
            if (compatibilities.Any())
            {
                return compatibilities.First();
            }
            return null;
        }

        
        /// <summary>
        /// Groups compatibilities by a key built from their CompatibilityValues and picks one
        /// survivor per key. The first tuple item holds every entry that did not lose a clash, and
        /// the second holds the losers. Example: A without notes, B with notes and C without notes
        /// share a key. A is stored first. B replaces A because A has no notes, and A goes to the
        /// second list. C then loses to B because B has notes. The result is ([B], [A, C]).
        /// </summary>
        public static (List<ListingCompatibility>, List<ListingCompatibility>) RemoveDuplicateValues( List<ListingCompatibility> compatibilities)
        {
            Dictionary<string, ListingCompatibility> uniquenessDictionary = new Dictionary<string, ListingCompatibility>();
            List<ListingCompatibility> retainedDuplicates = new List<ListingCompatibility>();
            List<ListingCompatibility> compatibilitiesToDelete = new List<ListingCompatibility>();

            // only consider the compatibility values and not the notes
            foreach (ListingCompatibility value in compatibilities)
            {
                // The key joins each Name:Value pair in list order with no separator between
                // pairs. The same pairs in a different order give a different key, and entries
                // with no values all share one key.
                string key = string.Empty;
                foreach (NameAndValue item in value.CompatibilityValues)
                {
                    key = key + item.Name + ":" + item.Value;
                }

                if (!uniquenessDictionary.ContainsKey(key))
                {
                    uniquenessDictionary.Add(key, value);
                }
                else
                {
                    // On a clash, a stored entry with non-blank notes keeps its place and the
                    // newcomer loses. A stored entry without notes is displaced by the newcomer,
                    // whether or not the newcomer has notes.
                    ListingCompatibility currentValue = uniquenessDictionary[key];
                    // delete the ones that don't have notes
                    if (!string.IsNullOrWhiteSpace(currentValue.CompatibilityNotes))
                    {
                        retainedDuplicates.Add(value);
                    }
                    else
                    {
                        uniquenessDictionary[key] = value;
                        retainedDuplicates.Add(currentValue);
                    }
                }
            }

            // The first list is every input entry not found in the losers list by List.Contains,
            // in input order.
            foreach (ListingCompatibility value in compatibilities)
            {
                if (!retainedDuplicates.Contains(value))
                {
                    compatibilitiesToDelete.Add(value);
                }
            }
            return (compatibilitiesToDelete, retainedDuplicates);
        }

        /// <summary>
        /// Returns false for null or empty input, which ends the recursion in
        /// GetListingCompatibilitiesByIdAsync. Otherwise all deletes run concurrently and true is
        /// returned once they finish, without checking each delete's Boolean result.
        /// </summary>
        private async Task<bool> DeleteCompatibilities(List<ListingCompatibility> compatibilitiesToDelete)
        {
            if (compatibilitiesToDelete == null || compatibilitiesToDelete.Count == 0)
            {
                return false;
            }
            List<Task> tasks = new List<Task>();
            foreach (ListingCompatibility compatibility in compatibilitiesToDelete)
            {
                // Each delete uses the customer id stored on the compatibility itself.
                tasks.Add(DeleteListingCompatibilitiesAsync(compatibility.CustomerId, compatibility));
            }
            await Task.WhenAll(tasks).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// When a compatibility with the same CompatibilityId already exists for the customer, its
        /// id is copied onto the model, so SaveAsync receives the stored document's id instead of a
        /// new one.
        /// </summary>
        public async Task<bool> SaveListingCompatibilityAsync(string customerId, ListingCompatibility model)
        {
            ListingCompatibility existingModel = await GetCompatibilityByIdAsync(customerId, model.CompatibilityId).ConfigureAwait(false);
            //ensure duplicates do not get saved
            if (existingModel != null)
            {
                model.id = existingModel.id;
            }
            
            // The lookup above runs before this call. A new model with CompatibilityId 0 is
            // therefore looked up by 0, and only then receives a generated id.
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            return await SaveAsync(MongoCollectionNames.ListingCompatibility, model).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes by the model's id field. Stamping first can assign a CompatibilityId to a model
        /// that had none.
        /// </summary>
        public async Task<bool> DeleteListingCompatibilitiesAsync(string customerId, ListingCompatibility model)
        {
            await SetStandardFields(customerId, model).ConfigureAwait(false);
            return await DeleteAsync<ListingCompatibility>(MongoCollectionNames.ListingCompatibility, model.id).ConfigureAwait(false);
        }

        /// <summary>
        /// A CompatibilityId of 0 is replaced by the next value from GetNextId, and a non-zero id
        /// is kept.
        /// </summary>
        private async Task SetStandardFields(string customerId, ListingCompatibility model)
        {
            model.CustomerId = customerId;
            if (model.CompatibilityId == 0)
            {
                model.CompatibilityId = await GetNextId().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Finds one listing for a customer by whichever identifier is given, repairing duplicates
        /// along the way. customerId must not be null. Unless validateIdRequired is false, at least
        /// one of these must be given: listingId above zero, eBayItemId, applicationData or uuid.
        /// </summary>
        public async Task<Listing> GetListingByIdAsync(string customerId, long listingId, bool isTemplate, string eBayItemId, string applicationData, string uuid, bool validateIdRequired = true)
        {
            if (customerId == null)
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            if (validateIdRequired && string.IsNullOrWhiteSpace(eBayItemId) && listingId <= 0 &&
                  string.IsNullOrWhiteSpace(applicationData) && string.IsNullOrWhiteSpace(uuid))
            {
                throw new ArgumentNullException("At least one id parameter must be specified");
            }

            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.IsTemplate), isTemplate }

            };
            // Only one identifier is filtered on, in this order of precedence: listingId,
            // eBayItemId, uuid, applicationData. With none of them, which is possible only when
            // validateIdRequired is false, the filter uses ListingId -1.
            if (listingId > 0)
            {
                values.Add(nameof(Listing.ListingId), listingId);
            }
            else if (!string.IsNullOrWhiteSpace(eBayItemId))
            {
                values.Add(nameof(Listing.eBayItemId), eBayItemId);
            }
            else if (!string.IsNullOrWhiteSpace(uuid))
            {
                values.Add(nameof(Listing.UUID), uuid);
            }
            else if (!string.IsNullOrWhiteSpace(applicationData))
            {
                values.Add(nameof(Listing.ApplicationData), applicationData);
            }
            else
            {
                values.Add(nameof(Listing.ListingId), -1);
            }


            List<Listing> listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null).ConfigureAwait(false);
            if (listings.Count > 1)
            {
                // Sorting by ascending ListingId makes the choice below deterministic. The
                // branches test which string arguments are non-blank, not which field was filtered
                // on. A call with both listingId and eBayItemId still takes the eBayItemId branch.
                listings.Sort(delegate (Listing l1, Listing l2)
                {
                    return l1.ListingId.CompareTo(l2.ListingId);
                });
                // For an eBay item id, the listing with the highest ListingId is kept and every
                // older one is deleted. Example: matches 5, 9 and 12 lead to deleting 5 and 9, and
                // 12 is returned.
                if (!string.IsNullOrWhiteSpace(eBayItemId))
                {
                    //delete all but the last one
                    while (listings.Count > 1)
                    {
                        await DeleteListingAsync(customerId, listings[0]).ConfigureAwait(false);
                        listings.RemoveAt(0);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(uuid))
                {
                    //assign unique ids to all but the first one
                    for (int i = 1; i < listings.Count; i++)
                    {
                        // Each later listing gets a fresh UUID from GetUnusedUUIDAsync and is
                        // saved. The listing with the lowest ListingId keeps the shared UUID and
                        // is returned. Example: with matches 5, 9 and 12, listings 9 and 12 get
                        // new UUIDs and 5 is returned.
                        listings[i].UUID = await GetUnusedUUIDAsync(customerId).ConfigureAwait(false);
                        await SaveListingAsync(customerId, listings[i]).ConfigureAwait(false);
                    }
                    while (listings.Count > 1)
                    {
                        listings.RemoveAt(listings.Count - 1);
                    }
                }
                else if (!string.IsNullOrWhiteSpace(applicationData))
                {
                    for (int i = 1; i < listings.Count; i++)
                    {
                        // Same repair for applicationData: later listings get a new value from
                        // GetUnusedWLeBayIdAsync and are saved, and the lowest ListingId is
                        // returned.
                        listings[i].ApplicationData = await GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
                        await SaveListingAsync(customerId, listings[i]).ConfigureAwait(false);
                    }
                    while (listings.Count > 1)
                    {
                        listings.RemoveAt(listings.Count - 1);
                    }
                }                
            }
            // If no repair branch ran, several matches remain and FirstOrDefault picks the lowest
            // ListingId. With no match at all, the method returns null.
            Listing listing = listings.FirstOrDefault();
            //assign folder id to basic listings
            if (listing != null)
            {
                // A missing FolderId is filled from the folder contents recorded for this listing,
                // looked up by the ListingId as text. The content type is LT for templates and LI
                // otherwise, and the first folder found wins. The value is set only on the
                // returned object and is not saved here.
                if (listing.FolderId == null)
                {
                    //find the folder id
                    List<FolderContent> folderContents = await  GetFoldersForContentIdAsync(customerId, isTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI, $"{listing.ListingId}").ConfigureAwait(false);
                    if (folderContents != null && folderContents.Count > 0)
                    {
                        listing.FolderId = folderContents[0].FolderId;
                    }
                }
            }
            return listing;
        }

        /// <summary>
        /// Brings the listing's quantity totals in line with its variations and reports whether
        /// anything changed. It mutates the listing without saving it, so the caller decides
        /// whether to persist when true is returned. The listing itself must not be null.
        /// </summary>
        public bool UpdateListingQuantityFieldsFromVariationsAsync(Listing listing)
        {
            bool didUpdate = false;
            // If we have variations, make sure the quantity fields are up to date
            if (listing.Variations != null && listing.Variations.Count > 0)
            {
                // Add up the quantity and quantity sold fields of all variations
                int newTotaleBayQuantity = 0;
                int newTotalQuantitySold = 0;
                // Example: one variation with Quantity 3 and QuantitySold 1 and another with
                // Quantity 2 and QuantitySold null give 5 available and 1 sold. A null
                // QuantitySold counts as 0.
                foreach (ListingVariation v in listing.Variations)
                {
                    newTotaleBayQuantity += v.Quantity;
                    newTotalQuantitySold += v.QuantitySold ?? 0;
                }
                // If the quantity fields don't match what we calculated above, update them and set the flag
                if (listing.QuantityAvailable != newTotaleBayQuantity || listing.QuantitySold != newTotalQuantitySold)
                {
                    // Totals are rewritten only on a mismatch. Quantity is then recomputed as
                    // available plus sold, which is 6 in the example above. A stale Quantity alone
                    // does not trigger an update.
                    didUpdate = true;
                    listing.QuantityAvailable = newTotaleBayQuantity;
                    listing.QuantitySold = newTotalQuantitySold;
                    listing.Quantity = newTotaleBayQuantity + newTotalQuantitySold;
                }
            }
            // If we have no variations, make sure the quantity fields have a value, so we won't crash later
            else
            {
                // Without variations, only null fields are filled. Each missing count becomes 0
                // and Quantity is recomputed from the two counts, while values already present are
                // left alone.
                if (listing.QuantityAvailable == null || listing.QuantitySold == null)
                {
                    didUpdate = true;
                    listing.QuantityAvailable = listing.QuantityAvailable ?? 0;
                    listing.QuantitySold = listing.QuantitySold ?? 0;
                    listing.Quantity = listing.QuantityAvailable + listing.QuantitySold;
                }
            }

            return didUpdate;
        }

        /// <summary>
        /// Converts each listing with JObject.FromObject using the default serializer, keeping
        /// input order. An empty input yields an empty list.
        /// </summary>
        private static List<JObject> ConvertToJObjects(List<Listing> models)
        {
            List<JObject> responseModels = new List<JObject>();
            foreach (Listing model in models)
            {
                responseModels.Add(JObject.FromObject(model));
            }
            return responseModels;
        }

        /// <summary>
        /// Filters on customer, listing status and SKU together, so a listing with the same SKU in
        /// another status is not returned.
        /// </summary>
        public Task<List<Listing>> GetListingsBySku(string customerId, string listingStatus, string sku)
        {
            Dictionary<string, object> values = new Dictionary<string, object>

            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ListingStatus), listingStatus },
                { nameof(Listing.Sku), sku },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }

        /// <summary>
        /// Filters on customer and title. Like the other finders below, this method returns
        /// SearchAsync's task directly instead of awaiting it.
        /// </summary>
        public Task<List<Listing>> GetListingsByTitle(string customerId, string title)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.Title), title },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }

        /// <summary>
        /// Looks up by eBay item id with validation off, so a blank eBayItemId falls through to the
        /// ListingId -1 filter instead of throwing. Because GetListingByIdAsync repairs duplicates,
        /// this existence check can delete older listings that share the eBay item id.
        /// </summary>
        public async Task<bool> DoesListingExist(string customerId, string eBayItemId)
        {
            return (await GetListingByIdAsync(customerId, 0, false, eBayItemId, null, null, false).ConfigureAwait(false)) != null;
        }

        /// <summary>
        /// Status is matched against the literal "Active", as in the profile-based finders and
        /// counts below.
        /// </summary>
        public Task<List<Listing>> GetAllActiveListingsHavingUnansweredQuestions(string customerId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.HasUnansweredQuestions), true },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }

        /// <summary>
        /// Each profile type below has a list method and a count method with identical filter
        /// dictionaries. A change to one filter should be mirrored in its pair so counts keep
        /// matching lists.
        /// </summary>
        public Task<List<Listing>> GetAllActiveListingsForPaymentProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.PaymentProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }

        /// <summary>
        /// Counterpart of GetAllActiveListingsForPaymentProfileId, returning the count rather than
        /// the listings.
        /// </summary>
        public Task<long> GetCountOfActiveListingsForPaymentProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.PaymentProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return Count<Listing>(MongoCollectionNames.Listing, values);
        }

        /// <summary>
        /// Same pattern as the payment profile finder, keyed on ShippingProfileId.
        /// </summary>
        public Task<List<Listing>> GetAllActiveListingsForShippingProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ShippingProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }
        /// <summary>
        /// Counterpart of GetAllActiveListingsForShippingProfileId.
        /// </summary>
        public Task<long> GetCountOfActiveListingsForShippingProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ShippingProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return Count<Listing>(MongoCollectionNames.Listing, values);
        }

        /// <summary>
        /// Same pattern, keyed on ReturnProfileId.
        /// </summary>
        public Task<List<Listing>> GetAllActiveListingsForReturnProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ReturnProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return SearchAsync<Listing>(MongoCollectionNames.Listing, values, null, null);
        }

        /// <summary>
        /// Counterpart of GetAllActiveListingsForReturnProfileId.
        /// </summary>
        public Task<long> GetCountOfActiveListingsForReturnProfileId(string customerId, string profileId)
        {
            Dictionary<string, object> values = new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ReturnProfileId), profileId },
                { nameof(Listing.ListingStatus), "Active" },
            };
            return Count<Listing>(MongoCollectionNames.Listing, values);
        }

        /// <summary>
        /// Counts the customer's listings still marked "Active" whose EndTime is at or before the
        /// current UTC time. The equality dictionary is first turned into a FilterDefinition so the
        /// Lte condition can be joined with &amp;=. DateTime.UtcNow is read once, when the filter
        /// is built.
        /// </summary>
        public Task<long> GetCountOfListingIdsActivePastEndTime(string customerId)
        {
            FilterDefinition<Listing> filter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { nameof(Listing.CustomerId), customerId },
                { nameof(Listing.ListingStatus), "Active" },
            });
            filter &= Builders<Listing>.Filter.Lte(model => model.EndTime, DateTime.UtcNow);
            return Count(MongoCollectionNames.Listing, filter);
        }
    }
}
