/*
 * Duplicates stored listings, alone or several at once, and reverts local edits on a listing. A
 * batch call starts one single-copy task per requested copy and waits for all of them. Each copy
 * loads the source listing and resets its state and identifiers through
 * UpdateListingForDuplicationAsync. It then optionally applies the customer's duplication
 * preferences, saves the copy and copies the source's compatibility rows to it. Undoing changes
 * clears the local-edit flag, saves, and then queues a refresh message for the listing.
 */
#region using

using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WLWebApp.Resources;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

#endregion

namespace DordaNix.Library.Core
{
    public partial class ListingManager
    {
        #region properties

        private const string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
        private const string TWITTER_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
        private readonly DataAccess.Helpers _helpers;
        private readonly DataAccess.IDbManager db;
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        private readonly eBayApi.ApiCredentials apiCredentials;
        private readonly string storageConnectionStringForImagesFolder;
        private readonly bool isDesktop;

        /// <summary>
        /// Static, so each construction replaces the logger that all instances share.
        /// </summary>
        private static ILogger<ListingManager> _log;
        private const string DoesNotApply = "Does not apply";

        #endregion

        #region constructor

        public ListingManager(DataAccess.IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            this.db = db;
            this.localizer = localizer;
            this.apiCredentials = eBayApi.ApiCredentials.FromConfig(configuration);
            // Null when the setting is absent.
            storageConnectionStringForImagesFolder = configuration.GetValue<string>("StorageConnectionString");
            // Read as a nullable flag so that a missing setting counts as false.
            isDesktop = configuration.GetValue<bool?>("IsDesktop") == true;
            // Built after apiCredentials is set, since those credentials are passed to it.
            _helpers = new DataAccess.Helpers(db, localizer, apiCredentials);

            _log = loggerFactory.CreateLogger<ListingManager>();
        }

        #endregion

        #region Duplication

        /// <summary>
        /// Starts duplicationCount single-copy duplications at once and returns their results in
        /// start order; a count of zero or less gives an empty list. Each copy reloads the source
        /// listing itself, so copies never share a Listing object.
        /// </summary>
        public async Task<List<DuplicationResult>> DuplicateAsync(
                string customerId,
                long listingId,
                bool isTemplate,
                int duplicationCount,
                bool toggleTemplate,
                bool isUserInitiated)
        {
            List<DuplicationResult> results = new List<DuplicationResult>();

            List<Task<DuplicationResult>> tasks = new List<Task<DuplicationResult>>();
            for (int i = 0; i < duplicationCount; i++)
                tasks.Add(this.DuplicateAsync(customerId, listingId, isTemplate, toggleTemplate, isUserInitiated));

            // Awaiting all tasks first means reading Result below does not block; if any copy
            // throws, this await throws instead of returning partial results.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            foreach (Task<DuplicationResult> result in tasks)
                results.Add(result.Result);

            return results;

        }

        /// <summary>
        /// Creates one copy of a listing or template. If the source is not found it returns early
        /// with only OriginalListingId, IsTemplate and ErrorMessage set. If the save fails it sets
        /// ErrorMessage and still continues to the compatibility step.
        /// </summary>
        public async Task<DuplicationResult> DuplicateAsync(
                string customerId,
                long listingId,
                bool isTemplate,
                bool toggleTemplate,
                bool isUserInitiated)
        {
            DuplicationResult result = new DuplicationResult();
            // Kept because the listing object is changed below, while the compatibility lookup
            // needs the source's id and template flag.
            long originalListingId = listingId;
            bool originalIsTemplate = isTemplate;
            result.OriginalListingId = listingId;
            // The copy's template state, flipped when toggling: isTemplate true with
            // toggleTemplate true gives false.
            result.IsTemplate = toggleTemplate ? !isTemplate : isTemplate;
            Listing listing = await db.GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null, true).ConfigureAwait(false);
            if (listing == null)
            {
                result.ErrorMessage = localizer["Listing can not be duplicated as it does not exist"];
                return result;
            }

            // Resets the loaded object in place; that same object is saved as the copy.
            await UpdateListingForDuplicationAsync(customerId, listing).ConfigureAwait(false);

            if (toggleTemplate)
                listing.IsTemplate = !isTemplate;

            // Preferences are applied only for copies a user asked for.
            if (isUserInitiated)
                await ApplyUserPreferences(customerId, listing).ConfigureAwait(false);

            listing.id = string.Empty;
            listing.ListingId = 0;
            bool success = await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            if (!success)
                result.ErrorMessage = localizer["Error saving duplicated listing"];
            else result.NewListingId = listing.ListingId;

            List<Task> saveCompatibilityTasks = new List<Task>();
            // Rows are fetched with the source's id and flag, then rewritten to point at the copy.
            List<ListingCompatibility> compatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, originalListingId, originalIsTemplate).ConfigureAwait(false);
            foreach (ListingCompatibility compatibility in compatibilities)
            {
                compatibility.IsTemplate = result.IsTemplate;
                compatibility.ListingId = result.NewListingId;
                // Zeroed, like ListingId on the listing, before being saved for the copy.
                compatibility.CompatibilityId = 0;
                saveCompatibilityTasks.Add(db.SaveListingCompatibilityAsync(customerId, compatibility));
            }

            // All compatibility saves run at once and are awaited before returning.
            await Task.WhenAll(saveCompatibilityTasks).ConfigureAwait(false);

            return result;
        }
        /// <summary>
        /// Changes the loaded copy according to the customer's duplication preferences. Example:
        /// AppendRandomString on and DoNotCopyTitle off turns the title "Lamp" into "Lamp" followed
        /// by eight random characters, such as "LampaB3xQ9zK".
        /// </summary>
        private async Task ApplyUserPreferences(string customerId, Listing listing)
        {
            Preferences preferences = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);

            // Generated once per call, even when no preference uses it.
            string randomString = GenerateRandomString(8);
            if (preferences.Duplication.AppendRandomString)
            {
                if (preferences.Duplication.DoNotCopyTitle)
                {
                    listing.Title = randomString;
                }
                else
                {
                    listing.Title += randomString;
                }
            }
            else if (preferences.Duplication.DoNotCopyTitle)
            {
                listing.Title = randomString;
            }

            if (preferences.Duplication.DoNotCopyPictures)
            {
                // Empties the existing list in place rather than replacing it.
                listing.Pictures.Clear();
            }

            // Runs after the random-string steps, so with DoNotCopyTitle set the title ends empty
            // whatever was assigned above.
            if (preferences.Duplication.DoNotCopyTitle)
            {
                listing.Title = string.Empty;
            }

            if (preferences.Duplication.DoNotCopyDescription)
            {
                listing.Description = null;
            }

            if (preferences.Duplication.DoNotCopyConditionDescription)
            {
                listing.ConditionDescription = null;
            }

            if (preferences.Duplication.DoNotCopySku)
            {
                listing.Sku = null;
            }
        }

        /// <summary>
        /// Builds a string of nbrOfChars characters drawn from letters and digits, where the same
        /// index is never drawn twice in a row; a count of zero or less gives an empty string.
        /// </summary>
        private static string GenerateRandomString(int nbrOfChars = 8)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ01234567890";
            StringBuilder stringBuilder = new StringBuilder();
            int lastCharIndex = -1;
            for (int i = 0; i < nbrOfChars; i++)
            {
                // Every character is taken from a shared random source, so calls made within the
                // same tick still get different indexes. The only guard is against repeating the
                // index just used: it then moves to index 1 if the repeat was 0, otherwise to
                // index 0.
                int charIndex = Random.Shared.Next(chars.Length);
                if (charIndex == lastCharIndex)
                {
                    if (charIndex == 0)
                    {
                        ++charIndex;
                    }
                    else
                    {
                        charIndex = 0;
                    }
                }

                lastCharIndex = charIndex;
                stringBuilder.Append(chars[charIndex]);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Clears the source's status, counts, dates, flags, links and execution details so the
        /// object can be saved as a fresh listing, and gives it new identifiers from the database.
        /// </summary>
        public async Task UpdateListingForDuplicationAsync(string customerId, Listing listing)
        {
            listing.id = string.Empty;
            // Recorded before ListingId is zeroed below, since the source id would otherwise be
            // lost.
            listing.DuplicatedFrom = listing.ListingId;
            listing.CreationMode = ListingCreationMode.CreatedOrEditedInWL;
            listing.CSVFileName = string.Empty;
            listing.Posted = new List<ListingPosted>();
            listing.Tweeted = new List<ListingTweeted>();
            listing.IsMissingOneBay = false;
            listing.ExecutionStatus = null;
            listing.ExecutionTime = null;
            listing.ListingId = 0;
            // A fresh eBay item id and UUID come from the database for this customer, so the copy
            // does not carry the source's values.
            listing.eBayItemId = await db.GetUnusedWLeBayIdAsync(customerId).ConfigureAwait(false);
            listing.UUID = await db.GetUnusedUUIDAsync(customerId).ConfigureAwait(false); ;
            listing.ListingStatus = null;
            listing.QuantitySold = 0;
            // Ensures at least one unit: 0 or a negative count becomes 1, while 5 stays 5.
            // Quantity is then set to match.
            listing.QuantityAvailable = listing.QuantityAvailable > 0 ? listing.QuantityAvailable : 1;
            listing.Quantity = listing.QuantityAvailable;

            listing.MaxBid = null;
            listing.BestOfferCount = null;
            listing.BestOfferStatus = null;
            listing.TotalQuestionCount = null;
            listing.WatchCount = null;
            listing.ScheduleTime = null;
            listing.StartTime = null;
            listing.EndTime = null;
            listing.AdminEnded = false;
            listing.HasPublicMessages = false;
            listing.HasUnansweredQuestions = false;
            listing.ReserveMet = false;
            listing.ApplicationData = null;
            listing.HitCount = null;
            listing.ItemPolicyViolation_PolicyId = null;
            listing.ItemPolicyViolation_PolicyText = null;
            listing.Storefront_StoreURL = null;
            listing.PictureDetails_GalleryErrorInfo = null;
            listing.PictureDetails_GalleryStatus = null;
            listing.RelistedItemId = null;
            listing.ViewItemURL = null;
            listing.BidCount = null;
            listing.LeadCount = null;
            listing.SubmissionError = null;
            listing.WLScheduleProcessedOn = null;
            listing.SecondChanceOriginalItemId = null;
            listing.HideFromSearch = false;
            listing.ReasonHideFromSearch = null;
            listing.IsArchived = false;
            listing.FolderId = null;
            listing.SentToTwitter = false;
            listing.SentToFacebook = false;
            listing.RelistFromeBayItemId = null;
            listing.IsFlagged = false;
            listing.IsInventoryTrackingMethodSKU = false;
            listing.DateLastModifiedByWL = null;
            listing.DateLastRefreshed = null;
            // The copy's creation time is the current time, in UTC.
            listing.DateCreated = DateTime.UtcNow;

            // Price history starts over, with no original price and a recorded maximum of 0.
            listing.OriginalPrice = null;
            listing.MaxRecordedPrice = 0;
            listing.IsLocallyEdited = false;
        }

        #endregion

        #region UndoChanges

        /// <summary>
        /// Clears the local-edit flag on a non-template listing and queues a refresh for it.
        /// Returns null on success, or a localized message when the listing is missing or cannot be
        /// saved; in those two cases no message is queued.
        /// </summary>
        public async Task<string> UndoChangesAsync(string customerId, long listingId, string runTimeEnvironment)
        {
            Listing listing = await db.GetListingByIdAsync(customerId, listingId, false, null, null, null, true).ConfigureAwait(false);
            if (listing == null)
            {
                return localizer["Listing Id: {0} Cannot undo changes as listing does not exist", listingId];
            }
            listing.IsLocallyEdited = false;
            bool success = await db.SaveListingAsync(customerId, listing).ConfigureAwait(false);
            if (!success)
                return localizer["Error saving listing Id: {0}", listing.ListingId];

            // Sent only after the save succeeded. The message carries the requested id and the
            // given runtime environment.
            QueueMessage queueMessage = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshListing) { ListingId = listingId };
            await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
            return null;

        }

        #endregion
    }
}
