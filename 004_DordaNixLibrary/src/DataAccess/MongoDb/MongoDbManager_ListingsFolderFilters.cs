/*
 * Builds MongoDB filter definitions that pick which Listing documents a folder view shows. Two
 * static selectors map a numeric system folder id to a fixed set of field conditions, one for
 * listings and one for listing templates. A third builds the filter from the ids stored in a
 * user-managed folder. Each starts from an empty filter, which matches every document, and ANDs
 * conditions onto it; an id with no matching case returns that empty filter unchanged. Time tests
 * compare against DateTime.UtcNow read when the filter is built, not when the query runs.
 */
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using MongoDB.Bson;
using DordaNix.Library.Api.Requests;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Returns the filter for one listing system folder; the numbered cases combine IsArchived,
        /// ListingStatus, scheduling and error fields, and the result is only a definition for a
        /// caller to run.
        /// </summary>
        private static async Task<FilterDefinition<Listing>> GetListingsWhereClauseForSystemFolderAsync(string customerId, long systemFolderId)
        {
            // Starting from Filter.Empty lets every case use &= uniformly, and it is what a case
            // that adds nothing leaves behind.
            var filter = Builders<Listing>.Filter.Empty;
            switch (systemFolderId)
            {
                // With no condition added, this folder matches every listing, archived ones
                // included.
                case 1: //All listings

                    break;
                case 2: //Processing
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    break;
                case 4: //Error Updating Lising??
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("WaitingToUpload", false);
                    // An Eq against BsonNull matches a missing ScheduleTime as well as an explicit
                    // null, so unscheduled listings and those whose time has passed both qualify.
                    filter &= Builders<Listing>.Filter.Eq("ScheduleTime", BsonNull.Value) | Builders<Listing>.Filter.Lt("ScheduleTime", DateTime.UtcNow);
                    // The OR is bracketed as one unit by &=, so it is ANDed whole with the earlier
                    // conditions rather than splitting them.
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", string.Empty) | Builders<Listing>.Filter.Eq("ListingStatus", (string)null);
                    break;
                case 47: //Failed Add To eBay
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("WaitingToUpload", true);
                    break;
                case 43: //Incomplete Listings
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    // Only an empty string matches here; unlike the Processing-style cases that
                    // also accept null, a listing with a null or missing ListingStatus is not
                    // counted as incomplete.
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", string.Empty);
                    filter &= Builders<Listing>.Filter.Eq("NumPictures", 0);
                    break;
                case 5: //Errors
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    // In with a null entry matches missing or null statuses, so listings never
                    // given a status and listings that are Active both qualify.
                    filter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { string.Empty, null, ListingStatusCodeType.Active.ToString() });
                    // Nin with empty string and null requires SubmissionError to exist and hold
                    // some non-empty text.
                    filter &= Builders<Listing>.Filter.Nin("SubmissionError", new string[] { string.Empty, null });
                    break;
                case 6: //Scheduled OR Failed Scheduled
                    // Scheduled branch: future ScheduleTime, not yet processed, with a
                    // SubmitSequenceNumber present.
                    var scheduledFilter = Builders<Listing>.Filter.Eq("IsArchived", false);
                    scheduledFilter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { string.Empty, null, ListingStatusCodeType.Completed.ToString(), ListingStatusCodeType.Ended.ToString() });
                    scheduledFilter &= Builders<Listing>.Filter.Gt("ScheduleTime", DateTime.UtcNow);
                    scheduledFilter &= Builders<Listing>.Filter.Ne("SubmitSequenceNumber", BsonNull.Value);
                    scheduledFilter &= Builders<Listing>.Filter.Eq("WLScheduleProcessedOn", BsonNull.Value);

                    // Failed-scheduled branch: the same tests except that SubmitSequenceNumber
                    // must be null or missing.
                    var failedScheduledFilter = Builders<Listing>.Filter.Eq("IsArchived", false);
                    failedScheduledFilter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { string.Empty, null, ListingStatusCodeType.Completed.ToString(), ListingStatusCodeType.Ended.ToString() });
                    failedScheduledFilter &= Builders<Listing>.Filter.Gt("ScheduleTime", DateTime.UtcNow);
                    failedScheduledFilter &= Builders<Listing>.Filter.Eq("SubmitSequenceNumber", BsonNull.Value);
                    failedScheduledFilter &= Builders<Listing>.Filter.Eq("WLScheduleProcessedOn", BsonNull.Value);

                    // The two branches differ only in the SubmitSequenceNumber test, so their OR
                    // matches future, unprocessed listings whatever SubmitSequenceNumber holds.
                    filter &= scheduledFilter | failedScheduledFilter;
                    break;
                case 15: //Scheduled
                    // Assigning with = instead of &= gives the same result here, because filter is
                    // still the empty filter at this point.
                    filter = Builders<Listing>.Filter.Eq("IsArchived", false) &
                                        Builders<Listing>.Filter.In("ListingStatus", new string[] { string.Empty, null, ListingStatusCodeType.Completed.ToString(), ListingStatusCodeType.Ended.ToString() }) &
                                        Builders<Listing>.Filter.Gt("ScheduleTime", DateTime.UtcNow) &
                                        Builders<Listing>.Filter.Ne("SubmitSequenceNumber", BsonNull.Value) &
                                        Builders<Listing>.Filter.Eq("WLScheduleProcessedOn", BsonNull.Value);
                    break;
                case 16://Failed Scheduled
                    // Identical to case 15 except that SubmitSequenceNumber must be null or
                    // missing, so each listing meeting the shared tests lands in exactly one of
                    // the two folders.
                    filter = Builders<Listing>.Filter.Eq("IsArchived", false) &
                                        Builders<Listing>.Filter.In("ListingStatus", new string[] { string.Empty, null, ListingStatusCodeType.Completed.ToString(), ListingStatusCodeType.Ended.ToString() }) &
                                        Builders<Listing>.Filter.Gt("ScheduleTime", DateTime.UtcNow) &
                                        Builders<Listing>.Filter.Eq("SubmitSequenceNumber", BsonNull.Value) &
                                        Builders<Listing>.Filter.Eq("WLScheduleProcessedOn", BsonNull.Value);
                    break;
                case 7: //Active
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    break;
                case 33: //Active Questions
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    filter &= Builders<Listing>.Filter.Eq("HasUnansweredQuestions", true);
                    break;
                case 17://Fixed Price Active
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    filter &= Builders<Listing>.Filter.Eq("ListingType", ListingTypeCodeType.FixedPriceItem.ToString());
                    break;
                case 18://Auction Active
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    filter &= Builders<Listing>.Filter.Eq("ListingType", ListingTypeCodeType.Auction.ToString());
                    break;
                case 21://Active past end time
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    // Catches listings whose stored status still says Active although their
                    // EndTime lies before the moment the filter was built.
                    filter &= Builders<Listing>.Filter.Lt("EndTime", DateTime.UtcNow);
                    break;
                case 19://Stock Issues
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    // Either condition suffices; dot notation into Variations matches when the
                    // Quantity field under Variations is 0, and on an array that means any one
                    // element.
                    filter &= Builders<Listing>.Filter.Eq("ReasonHideFromSearch", ReasonHideFromSearchCodeType.OutOfStock.ToString()) | Builders<Listing>.Filter.Eq("Variations.Quantity", 0);
                    break;
                case 20://Gallery Errors
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("ListingStatus", ListingStatusCodeType.Active.ToString());
                    // Nin keeps only listings whose PictureDetails_GalleryErrorInfo exists and is
                    // non-empty.
                    filter &= Builders<Listing>.Filter.Nin("PictureDetails_GalleryErrorInfo", new string[] { string.Empty, null });
                    break;
                case 8: //Closed

                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    // Ended and Completed are both treated as closed; cases 9, 10 and 32 narrow
                    // this same base.
                    filter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Completed.ToString() });
                    break;
                case 9: //Selling
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Completed.ToString() });
                    // Gt 0 here and Eq 0 in case 10 split closed listings by sales; a listing with
                    // no QuantitySold field falls in neither.
                    filter &= Builders<Listing>.Filter.Gt("QuantitySold", 0);
                    break;
                case 10: //Ended Unsold
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Completed.ToString() });
                    filter &= Builders<Listing>.Filter.Eq("QuantitySold", 0);
                    break;
                // No condition is added, so this id returns the empty filter and matches all
                // listings.
                case 46:
                    break;
                case 32: //Ended Unsold not relisted
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.In("ListingStatus", new string[] { ListingStatusCodeType.Ended.ToString(), ListingStatusCodeType.Completed.ToString() });
                    filter &= Builders<Listing>.Filter.Eq("QuantitySold", 0);
                    // In with empty string and null keeps listings whose RelistedItemId is empty,
                    // null or absent.
                    filter &= Builders<Listing>.Filter.In("RelistedItemId", new string[] { string.Empty, null });
                    break;
                case 3: //Discarded
                    // This is the only listing case that selects archived documents; every other
                    // non-empty case requires IsArchived false.
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", true);
                    break;
            }

            // The filter is already built synchronously; Task.FromResult only wraps it to fit the
            // Task-returning signature.
            return await Task.FromResult(filter);
        }

        /// <summary>
        /// Same pattern as the listing selector, with its own numbering of template folders; ids
        /// shared with that method mean different folders here.
        /// </summary>
        private static async Task<FilterDefinition<Listing>> GetListingTemplatesWhereClauseForSystemFolderAsync(string customerId, long systemFolderId)
        {
            var filter = Builders<Listing>.Filter.Empty;
            switch (systemFolderId)
            {
                case 1: //All listings
                    break;
                case 2: //Active
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    break;
                case 8: //Unscheduled
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("WaitingToUpload", false);
                    // Unscheduled means no listing has been created from the template yet and no
                    // ScheduleTime is set, each tested as null or missing.
                    filter &= Builders<Listing>.Filter.Eq("DateLastListingCreated", MongoDB.Bson.BsonNull.Value);
                    filter &= Builders<Listing>.Filter.Eq("ScheduleTime", MongoDB.Bson.BsonNull.Value);
                    break;
                case 6: //Currently Scheduling
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("WaitingToUpload", true);
                    break;
                case 10: //With No pictures
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Eq("NumPictures", 0);
                    break;
                case 11: //Average Until Scheduled
                    // In on SubmissionError with empty string and null keeps only templates
                    // without a recorded submission error, the opposite of case 3.
                    filter = Builders<Listing>.Filter.Eq("IsArchived", false) &
                             Builders<Listing>.Filter.Gt("ScheduleTime", DateTime.UtcNow) &
                             Builders<Listing>.Filter.Eq("WLScheduleProcessedOn", MongoDB.Bson.BsonNull.Value) &
                             Builders<Listing>.Filter.In("SubmissionError", new string[] { string.Empty, null });
                    break;
                case 7: //Last Run UpComing
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    filter &= Builders<Listing>.Filter.Ne("DateLastListingCreated", MongoDB.Bson.BsonNull.Value);
                    break;
                case 3: //Error Scheduling
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", false);
                    // Two Ne tests together require SubmissionError to be neither empty nor null;
                    // a missing field also satisfies Ne against null in MongoDB.
                    filter &= Builders<Listing>.Filter.Ne("SubmissionError", string.Empty) & Builders<Listing>.Filter.Ne("SubmissionError", (string)null);
                    break;
                case 4:
                    // Selects archived templates only, mirroring the listing method's case 3.
                    filter &= Builders<Listing>.Filter.Eq("IsArchived", true);
                    break;
            }

            return await Task.FromResult(filter);
        }

        /// <summary>
        /// Builds a filter from the content ids stored in a user-managed folder, reading templates
        /// or listings depending on request.IsTemplate.
        /// </summary>
        private async Task<FilterDefinition<Listing>> GetWhereClauseForUserManagedFolderAsync(string customerId, ShowListingsRequest request)
        {
            var filter = Builders<Listing>.Filter.Empty;

            // FolderId must carry a value; the content type passed (LT or LI) decides which kind
            // of folder entry is read.
            var folderContents = await GetAllFolderContentsInFolderAsync(customerId, request.FolderId.Value, request.IsTemplate ? ContentTypeEnum.LT : ContentTypeEnum.LI).ConfigureAwait(false);
            var listingIds = new List<long>();
            foreach (var folderContent in folderContents)
            {
                // Each ContentId must parse as a long; a non-numeric or out-of-range value makes
                // long.Parse throw and the whole call fail.
                listingIds.Add(long.Parse(folderContent.ContentId));
            }

            // Falling back to Empty for an empty folder would return every listing, so that case
            // gets its own clause.
            if (listingIds.Count > 0)
            {
                // In on ListingId matches any document whose id appears in the folder, e.g. ids 12
                // and 40 give a ListingId in [12, 40] test.
                filter &= Builders<Listing>.Filter.In("ListingId", listingIds);
            }
            else
            {
                // A ListingId of -1 stands in for an empty folder, so the query matches nothing
                // unless a listing actually carries that id.
                filter &= Builders<Listing>.Filter.Eq("ListingId", -1);
            }
            // Only folder membership is filtered here; archive state and status are not tested for
            // user-managed folders.
            return filter;
        }


    }
}
