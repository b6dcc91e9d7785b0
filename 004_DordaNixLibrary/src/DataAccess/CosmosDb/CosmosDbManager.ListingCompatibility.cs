/*
 * Counts, loads and repairs the compatibility documents of one listing or listing template. Each
 * listing has its own partition, keyed by customer, document type and listing id, and a flag
 * filter separates the template copies. The load path first counts and returns early on zero. It
 * then de-duplicates by compatibility values and makes the listing's NumCompatibilities match the
 * de-duplicated count. If SaveCorrectedCompatibilities deletes duplicates or rewrites documents
 * whose ids do not match, the load path reads the data again. The repair step itself calls the
 * load method again after removing duplicates.
 */
using System;
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models;
using Microsoft.Azure.Cosmos;
using System.Linq.Expressions;
using System.Linq;
using DordaNix.Library.DataAccess.Models.Shared;
using System.Threading.Tasks;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager: BaseCosmosDbManager, IDbManager
    {

        /// <summary>
        /// Returns the number of documents in the listing's compatibility partition that have the
        /// requested IsTemplate value. The two branches differ only in the true or false literal.
        /// </summary>
        public Task<long> GetCountOfListingCompatibilitiesByIdAsync(
    string customerId,
    long listingId,
    bool isTemplate
)
        {
            if (customerId == null)
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            if (listingId < 0)
            {
                throw new ArgumentNullException(paramName: "Listing Id must be a positive number");
            }
            string sql;
            if (isTemplate)
            {
                sql =
                    $"SELECT VALUE COUNT(1) FROM c WHERE "
                    + $"c.{nameof(ListingCompatibility.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.ListingCompatibility, listingId.ToString())}' and "
                    + $"c.{nameof(ListingCompatibility.IsTemplate)} = true";
            }
            else
            {
                sql =
                    $"SELECT VALUE COUNT(1) FROM c WHERE "
                    + $"c.{nameof(ListingCompatibility.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.ListingCompatibility, listingId.ToString())}' and "
                    + $"c.{nameof(ListingCompatibility.IsTemplate)} = false";
            }

            return ExecuteCountSQLAsync(sql, CollectionIds.CustomerData);
        }

        public async Task<List<ListingCompatibility>> GetListingCompatibilitiesByIdAsync(
    string customerId,
    long listingId,
    bool isTemplate
)
        {
            if (customerId == null)
            {
                throw new ArgumentNullException(nameof(customerId));
            }
            if (listingId < 0)
            {
                throw new ArgumentNullException(paramName: "Listing Id must be a positive number");
            }
            // Listing id 0 returns an empty list without any query. Negative ids were already
            // rejected above.
            if (listingId == 0)
            {
                return new List<ListingCompatibility>();
            }

            // A cheap count query comes first, so a listing with no compatibilities never loads
            // documents or touches the listing record.
            long count = await GetCountOfListingCompatibilitiesByIdAsync(customerId, listingId, isTemplate).ConfigureAwait(false);
            if (count == 0)
            {
                return new List<ListingCompatibility>();
            }

            string sql;
            if (isTemplate)
            {
                sql =
                    $"SELECT * FROM c WHERE "
                    + $"c.{nameof(ListingCompatibility.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.ListingCompatibility, listingId.ToString())}' and "
                    + $"c.{nameof(ListingCompatibility.IsTemplate)} = true";
            }
            else
            {
                sql =
                    $"SELECT * FROM c WHERE "
                    + $"c.{nameof(ListingCompatibility.PartitionKey)} = '{MakePartitionKey(customerId, DocumentTypeEnum.ListingCompatibility, listingId.ToString())}' and "
                    + $"c.{nameof(ListingCompatibility.IsTemplate)} = false";
            }

            // query and make sure we remove duplicates
            List<ListingCompatibility> compatibilities = await ExecuteSQLAsync<ListingCompatibility>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);

            // Get the distinct compatibilities - a mixture of values list, notes and priority
            // NOTE THIS IS NOT FULLY IDEAL - We may lose some compatibilities values (the Name:value bit of our structure)
            List<ListingCompatibility> compatibilitiesToRetain = RemoveDuplicateValues(compatibilities);

            // Just making sure the count of compatibilities is not emssing on the listing.
            Listing listing = await GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null).ConfigureAwait(false);
            // The listing is only re-saved when its stored count differs from the de-duplicated
            // count, not from the raw count.
            if (listing != null && listing.NumCompatibilities != compatibilitiesToRetain.Count)
            {
                listing.NumCompatibilities = compatibilitiesToRetain.Count;
                await SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }

            // If some duplicates were fround then we need to repair the database
            if (await SaveCorrectedCompatibilities(compatibilities, compatibilitiesToRetain).ConfigureAwait(false))
            {
                // since the compatibiltity data was wrong and has been replace retrieve it again
                compatibilities = await ExecuteSQLAsync<ListingCompatibility>(sql, CollectionIds.CustomerData, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            }

            // This is the raw query result, duplicates included, unless a repair ran and the data
            // was read again.
            return compatibilities;

        }

        /// <summary>
        /// Remove any duplicates compatibilites. To be safe we keep the notes around, if all other things are involved
        /// </summary>
        public static List<ListingCompatibility> RemoveDuplicateValues(List<ListingCompatibility> compatibilities)
        {
            // Maps each value key to the document currently kept for it. Example: A (no notes) and
            // then B (notes) share a key. B replaces A, and A is marked for deletion. A later C
            // with the same key is marked for deletion, because B has notes. The result is [B].
            Dictionary<string, ListingCompatibility> dictionary = new Dictionary<string, ListingCompatibility>();

            //First collect up the once to delete, we will use the one collected in the future
            List<ListingCompatibility> compatibilitiesDoDELETE = new List<ListingCompatibility>();
            List<ListingCompatibility> result = new List<ListingCompatibility>();

            foreach (ListingCompatibility compatibility in compatibilities)
            {
                // The key joins each Name:Value pair with no separator, so {Make,Ford},{Model,X}
                // gives "Make:FordModel:X". Every document with no values shares the empty key.
                string key = "";
                foreach (NameAndValue nameAndValue in compatibility.CompatibilityValues)
                {
                    key += nameAndValue.Name + ":" + nameAndValue.Value;
                }
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, compatibility);
                }
                else
                {
                    //hang on to noes in case we will need it
                    ListingCompatibility compatibilityFromDictionary = dictionary[key];
                    // A kept document that already has notes is never replaced. The newer
                    // duplicate is dropped instead.
                    if (!string.IsNullOrWhiteSpace(compatibilityFromDictionary.CompatibilityNotes))
                    {
                        compatibilitiesDoDELETE.Add(compatibility);
                        continue;
                    }
                    //this one will be deleted
                    dictionary[key] = compatibility;
                    compatibilitiesDoDELETE.Add(compatibilityFromDictionary);
                }
            }

            // Keeps the original query order and leaves out every document collected for deletion.
            foreach (ListingCompatibility fromCosmosDB in compatibilities)
            {
                if (compatibilitiesDoDELETE.Contains(fromCosmosDB))
                {
                    continue;
                }
                result.Add(fromCosmosDB);
            }

            return result;

        }

        private async Task<bool> SaveCorrectedCompatibilities(List<ListingCompatibility> compatibilities, List<ListingCompatibility> compatibilitiesToRetain)
        {
            bool correctionsMade = false;

            // An empty or null input means there is nothing to repair. The listing's customer, id
            // and template flag are then taken from the first element.
            if (compatibilities == null || compatibilities.Count == 0)
            {
                return false;
            }
            string customerId = compatibilities[0].CustomerId;
            long listingId = compatibilities[0].ListingId;
            bool isTemplate = compatibilities[0].IsTemplate;

            int numBeforeFix = compatibilities.Count;
            int numAfterFix = compatibilitiesToRetain.Count;

            // if we have duplicate values try to fix the database here
            if (numBeforeFix > numAfterFix)
            {
                correctionsMade = true;

                // Only the duplicate rows are deleted before the kept rows are written back.
                List<Task> DELETEs = new List<Task>();
                foreach (ListingCompatibility compatibility in compatibilities)
                {
                    if (compatibilitiesToRetain.Contains(compatibility))
                    {
                        continue;
                    }
                    DELETEs.Add(DeleteListingCompatibilitiesAsync(customerId, compatibility));
                }
                // Every delete finishes before any save starts, so the rewrite of the kept
                // documents never overlaps the removal of the duplicates.
                await Task.WhenAll(DELETEs).ConfigureAwait(false);

                List<Task> SAVEs = new List<Task>();
                foreach (ListingCompatibility compatibility in compatibilitiesToRetain)
                {
                    SAVEs.Add(SaveListingCompatibilityAsync(customerId, compatibility));
                }
                await Task.WhenAll(SAVEs).ConfigureAwait(false);

                // The data is read again through the public load method, which runs this repair
                // again on the fresh data. The id check below then works on what is now stored.
                compatibilities = await GetListingCompatibilitiesByIdAsync(customerId, listingId, isTemplate).ConfigureAwait(false);
            }

            //if still not fixed then make sure the id matches what it should
            List<Task> TASKS = new List<Task>();
            foreach (ListingCompatibility compatibility in compatibilities)
            {
                // Expected id is "{Type}_{IsTemplate}_{CompatibilityId}". For example, IsTemplate
                // false and CompatibilityId 42 give "{Type}_False_42", because bool prints as True
                // or False.
                string shouldBeId = $"{compatibility.Type}_{compatibility.IsTemplate}_{compatibility.CompatibilityId}";
                if (compatibility.id != shouldBeId)
                {
                    // The delete is started first, so it captures the document's current id before
                    // the save's SetStandardFields changes it on the same object.
                    TASKS.Add(DeleteListingCompatibilitiesAsync(customerId, compatibility));
                    TASKS.Add(SaveListingCompatibilityAsync(customerId, compatibility));
                    correctionsMade = true;
                }
            }
            await Task.WhenAll(TASKS).ConfigureAwait(false);

            // This is true if duplicates were removed or any id was rewritten. The caller then
            // reads the data again.
            return correctionsMade;
        }

        public Task<bool> SaveListingCompatibilityAsync(string customerId, ListingCompatibility model)
        {
            SetStandardFields(customerId, model);
            return base.SaveAsync(model);
        }

        /// <summary>
        /// SetStandardFields would replace the id, so the stored id is captured and restored. The
        /// delete then targets the document as it exists, not the id it would have now.
        /// </summary>
        public Task<bool> DeleteListingCompatibilitiesAsync(string customerId, ListingCompatibility model)
        {
            //Save the ID since standard fields overrride the id.
            string id = model.id;
            SetStandardFields(customerId, model);
            model.id = id;
            return base.DeleteAsync(model);
        }

    }
}
