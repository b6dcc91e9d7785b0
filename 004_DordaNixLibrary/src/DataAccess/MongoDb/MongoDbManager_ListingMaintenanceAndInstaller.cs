/*
 * Stores and maintains marketplace listings and related records in MongoDB for one customer at a
 * time, and on Windows desktops downloads and silently installs the MongoDB server and tools.
 * Listing queries build equality filters from a key/value dictionary via CreateFilterDefinition,
 * optionally narrow them further, and run them through SearchAsync or the driver's Distinct.
 * Maintenance jobs walk all of a customer's listings in pages of 500 and save changed ones one by
 * one. ProcessForceEndFlag keeps a scheduled force-end queue message in step with a listing's end
 * time, reusing a lazily created messageService field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using MailKit.Security;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess.Models;
using MongoDB.Driver;
using DordaNix.Library.DataAccess.Models.Shared;
using System.Linq;
using DordaNix.Library.Types;
using System.Net.Http;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        #region Listing

        /// <summary>
        /// Always filters on CustomerId and IsTemplate; user and site are added only when
        /// non-blank. Site filtering is what DeleteAllListingsHavingUnconfiguredSite relies on to
        /// fetch one site's listings.
        /// </summary>
        public async Task<List<Listing>> GetAllListingsForCustomer(string customerId, bool isTemplate, DateTime? fromDate = null, string? eBayUserId = null, string? eBaySiteId = null, PaginationOption? paginationOption = null)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate }
            };
            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                kvpDictionary.Add("eBayUserId", eBayUserId);
            }

            if (!string.IsNullOrWhiteSpace(eBaySiteId))
            {
                kvpDictionary.Add("Site", eBaySiteId);
            }

            var filter = CreateFilterDefinition<Listing>(kvpDictionary);
            // A listing matches if any one of the three dates is strictly later than fromDate. For
            // example, with fromDate 1 March, a listing created in January but refreshed on 2
            // March is returned. A date equal to fromDate does not match.
            if (fromDate != null)
            {
                // Use the fromDate filter as a union condition on DateCreated, DateModified and DateRefreshed
                filter &= Builders<Listing>.Filter.Gt("DateCreated", fromDate.Value) |
                   Builders<Listing>.Filter.Gt("DateLastModifiedByWL", fromDate.Value) |
                   Builders<Listing>.Filter.Gt("DateLastRefreshed", fromDate.Value);
            }

            return await SearchAsync<Listing>(MongoCollectionNames.Listing, filter, null, paginationOption).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the number of listings whose deletion was started and awaited. If any delete
        /// throws, Task.WhenAll rethrows and no count is returned.
        /// </summary>
        public async Task<int> DeleteAllListingsHavingUnconfiguredSite(string customerId)
        {
            var sitesInUseByListings = await GetSitesUsedInListings(customerId, false);
            // When no configured sites come back, the empty array makes every non-blank site in
            // use count as unconfigured, so all of those listings are deleted.
            var eBaySitesConfiguredInWLCustomerAccount = await GetAlleBaySitesConfiguredAsArrayAsync(customerId).ConfigureAwait(false) ?? [];
            var unConfiguredSitesWithListings = new List<string>();

            foreach (var siteInUseByListing in sitesInUseByListings)
            {
                if (string.IsNullOrWhiteSpace(siteInUseByListing))
                {
                    continue;
                }

                if (!eBaySitesConfiguredInWLCustomerAccount.Contains(siteInUseByListing))
                {
                    unConfiguredSitesWithListings.Add(siteInUseByListing);
                }
            }

            var nbrDeleted = 0;
            List<Task> tasks = [];

            // Each site's listings are deleted concurrently, and the batch is awaited before the
            // next site is fetched. This keeps at most one site's deletes in flight at once.
            foreach (var site in unConfiguredSitesWithListings)
            {
                var listingsToDelete = await GetAllListingsForCustomer(customerId, false, null, null, site, PaginationOption.MaxPaginationOption).ConfigureAwait(false);
                _logger?.LogInformation("Deleting {numListingsToDelete} listings for unconfigured site: {site}", listingsToDelete.Count, site);

                foreach (var listing in listingsToDelete)
                {
                    tasks.Add(DeleteListingAsync(customerId, listing));
                    nbrDeleted++;
                }

                await Task.WhenAll(tasks).ConfigureAwait(false);
                // Clearing the list stops the next site's Task.WhenAll from waiting on tasks that
                // have already finished.
                tasks.Clear();
            }

            return nbrDeleted;
        }

        /// <summary>
        /// Uses a server-side Distinct on Site rather than loading whole listings. Blank or null
        /// sites are dropped, and the result is sorted with the default string comparer, so it
        /// contains no duplicates.
        /// </summary>
        public async Task<List<string>> GetSitesUsedInListings(string customerId, bool isTemplate, string? eBayUserId = null)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate }
            };

            if (!string.IsNullOrWhiteSpace(eBayUserId))
            {
                kvpDictionary.Add("eBayUserId", eBayUserId);
            }

            var filter = CreateFilterDefinition<Listing>(kvpDictionary);

            var sitesUsed = new List<string>();

            var cursor = await GetCollection<Listing>(MongoCollectionNames.Listing).DistinctAsync(l => l.Site, filter).ConfigureAwait(false);
            if (cursor != null)
            {
                foreach (var site in cursor.ToEnumerable())
                {
                    if (!string.IsNullOrWhiteSpace(site))
                    {
                        sitesUsed.Add(site);
                    }
                }
            }
            sitesUsed.Sort();
            return sitesUsed;
        }

        /// <summary>
        /// Collects row numbers of every listing imported from the named CSV file. Listings without
        /// a row number are skipped, and duplicates are kept as they come back.
        /// </summary>
        public async Task<List<int>> GetAllFileRowNumbersForCSVFileNameAsync(string customerId, string csvFileName, bool isTemplate)
        {
            // Whitespace-only values also raise ArgumentNullException here, not only null.
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentNullException(nameof(customerId));
            }

            if (string.IsNullOrWhiteSpace(csvFileName))
            {
                throw new ArgumentNullException(nameof(csvFileName));
            }

            var fileRowNumbers = new List<int>();

            var filter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate },
                { "CSVFileName", csvFileName }
            });

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);
            foreach (var listing in listings)
            {
                if (listing.FileRowNumber != null)
                {
                    fileRowNumbers.Add(listing.FileRowNumber.Value);
                }
            }

            return fileRowNumbers;
        }

        /// <summary>
        /// Only customerId is null-checked; csvFileName is used as given. The method loads all
        /// matching listings and only tests whether the count is above zero.
        /// </summary>
        public async Task<bool> DoesFileRowNumberForCSVFileNameExistAsync(string customerId, string csvFileName, bool isTemplate, int fileRowNumber)
        {
            ArgumentNullException.ThrowIfNull(customerId, nameof(customerId));

            var filter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate },
                { "CSVFileName", csvFileName },
                { "FileRowNumber", fileRowNumber }
            });

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);

            return listings.Count > 0;
        }

        /// <summary>
        /// Returns a list, because nothing here prevents several listings from sharing the same
        /// file, row and template flag.
        /// </summary>
        public async Task<List<Listing>> GetListingByFileRowNumberForCSVFileNameAsync(string customerId, string csvFileName, bool isTemplate, int fileRowNumber)
        {
            ArgumentNullException.ThrowIfNull(customerId, nameof(customerId));

            var filter = CreateFilterDefinition<Listing>(new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", isTemplate },
                { "CSVFileName", csvFileName },
                { "FileRowNumber", fileRowNumber }
            });

            return await SearchAsync<Listing>(MongoCollectionNames.Listing, filter).ConfigureAwait(false);
        }

        /// <summary>
        /// Templates are never touched. Changes are made only to the passed listing object, apart
        /// from the queue message; nothing in this method saves the listing itself.
        /// </summary>
        private async Task ProcessForceEndFlag(Listing listing)
        {
            if (!listing.IsTemplate)
            {
                if (listing.ForceEndListingBeforeAutoRenewal && listing.EndTime != null)
                {
                    // SpecifyKind only relabels the stored value as UTC without shifting it, so
                    // the stored end time is assumed to already be UTC.
                    listing.EndTime = DateTime.SpecifyKind(listing.EndTime.Value, DateTimeKind.Utc);
                    if (listing.EndTime.Value < DateTime.UtcNow.AddMinutes(5))
                    {
                        // Nearly ended. Do nothing
                        return;
                    }

                    // The force-end is scheduled one hour before the listing's own end. For
                    // example, with EndTime 12:00 and now 09:00, it is deemed 11:00. With now
                    // 11:30, 11:00 is already past, so it is moved to 11:31.
                    var deemedEndDateUtc = listing.EndTime.Value.AddHours(-1);
                    deemedEndDateUtc = DateTime.SpecifyKind(deemedEndDateUtc, DateTimeKind.Utc);
                    if (deemedEndDateUtc < DateTime.UtcNow.AddMinutes(1))
                    {
                        deemedEndDateUtc = DateTime.UtcNow.AddMinutes(1);
                    }

                    // A message is already scheduled for exactly this time, so cancelling and
                    // rescheduling it would change nothing.
                    if (listing.ForceEndSequenceNumber != null && listing.ForceEndTime == deemedEndDateUtc)
                    {
                        // Nothing changes
                        return;
                    }

                    // The shared messageService is created on first use only. On desktop it is
                    // bound to the listing's customer; otherwise it is created with null.
                    if (IsDesktop)
                    {
                        messageService ??= new MessageService(listing.CustomerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }

                    // The earlier scheduled message is cancelled before a new one is scheduled.
                    // Without this, a listing could be force-ended at both the old and the new
                    // time.
                    if (listing.ForceEndSequenceNumber != null)
                    {
                        await messageService.CancelMessageAsync(listing.ForceEndSequenceNumber.Value).ConfigureAwait(false);
                    }

                    listing.ForceEndTime = deemedEndDateUtc;
                    var qm = new QueueMessage(listing.CustomerId, MessageTypeEnum.ForceEndListing)
                    {
                        ListingId = listing.ListingId,
                        EndReasonCode = EndReasonCodeType.NotAvailable.ToString(),
                        CheckForValidSubscription = false,
                        IsScheduled = true,
                        IsUserInitiated = false
                    };
                    // The message is saved before it is scheduled. The sequence number returned by
                    // scheduling is stored on the listing so a later call can cancel it.
                    await SaveMessage(qm).ConfigureAwait(false);
                    listing.ForceEndSequenceNumber = await messageService.ScheduleMessageAsync(qm, deemedEndDateUtc).ConfigureAwait(false);
                }
                else if (listing.ForceEndSequenceNumber != null)
                {
                    // Reached when the flag was turned off or the end time is gone, but a message
                    // is still scheduled. That message is cancelled and both tracking fields are
                    // cleared.
                    if (IsDesktop)
                    {
                        messageService ??= new MessageService(listing.CustomerId);
                    }
                    else
                    {
                        messageService ??= new MessageService(null);
                    }

                    await messageService.CancelMessageAsync(listing.ForceEndSequenceNumber.Value).ConfigureAwait(false);
                    listing.ForceEndTime = null;
                    listing.ForceEndSequenceNumber = null;
                }
            }
        }
        /// <summary>
        /// Selects only active, non-template listings flagged as locally edited, and returns just
        /// their IDs.
        /// </summary>
        public async Task<List<long>> GetAllLocallyEditedListingIds(string customerId)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "IsTemplate", false },
                { "ListingStatus", ListingStatusCodeType.Active.ToString() },
                { "IsLocallyEdited",  true }
            };

            var listings = await SearchAsync<Listing>(MongoCollectionNames.Listing, kvpDictionary, null, null).ConfigureAwait(false);
            return ExtractListingIds(listings);
        }

        /// <summary>
        /// Sorting by ListingId descending gives the pages a fixed order, so the page-by-page loops
        /// below step through the collection consistently.
        /// </summary>
        private Task<List<Listing>> GetAllListings(string customerId, PaginationOption? paginationOption = null)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId }
            };

            return SearchAsync<Listing>(MongoCollectionNames.Listing, kvpDictionary, CreateSortDefinition<Listing>(new List<SortField> { new SortField() { FieldName = "ListingId", IsAscending = false } }), paginationOption);
        }

        /// <summary>
        /// Pages through every listing of the customer, 500 at a time from page 1, and stops at the
        /// first empty page. Only listings with a blank status and no item specifics are repaired.
        /// nbrRead counts every listing read, not only those considered.
        /// </summary>
        public async Task RecoverItemSpecifics(string customerId)
        {
            var paginationOption = new PaginationOption() { PageNumber = 1, MaxItemsToFetch = 500 };
            var nbrUpdated = 0;
            var nbrRead = 0;
            while (true)
            {
                var listings = await GetAllListings(customerId, paginationOption).ConfigureAwait(false);
                if (listings.Count == 0)
                {
                    break;
                }
                nbrRead += listings.Count;
                foreach (var listing in listings)
                {
                    if (string.IsNullOrWhiteSpace(listing.ListingStatus))
                    {
                        if (listing.ItemSpecifics == null || listing.ItemSpecifics.Count == 0)
                        {
                            if (await RecoverItemSpecificsForListing(customerId, listing).ConfigureAwait(false))
                            {
                                nbrUpdated++;
                            }
                        }
                    }
                }
                _logger?.LogInformation("Executing RecoverItemSpecifics --> Page #: {pageNumber}, # of active listings read: {nbrRead}, updated: {nbrUpdated}",
                    paginationOption.PageNumber, nbrRead, nbrUpdated);

                paginationOption.PageNumber++;
            }

            _logger?.LogInformation("Completed Executing RecoverItemSpecifics --> Last Page #: {pageNumber}, # of active listings read: {nbrRead}, updated: {nbrUpdated}",
                    paginationOption.PageNumber, nbrRead, nbrUpdated);
        }

        /// <summary>
        /// Borrows item specifics from the first listing with the same title that has any. The
        /// listing itself can appear in that result but is skipped because its specifics are empty.
        /// It is saved only when something was borrowed, and the result reports whether that
        /// happened.
        /// </summary>
        private async Task<bool> RecoverItemSpecificsForListing(string customerId, Listing listing)
        {
            var allListingsWithSameTitle = await GetListingsByTitle(customerId, listing.Title).ConfigureAwait(false);
            var isUpdated = false;

            foreach (var listingWithSameTitle in allListingsWithSameTitle)
            {
                if (listingWithSameTitle.ItemSpecifics != null && listingWithSameTitle.ItemSpecifics.Count > 0)
                {
                    listing.ItemSpecifics = listingWithSameTitle.ItemSpecifics;
                    isUpdated = true;
                    break;
                }
            }
            if (isUpdated)
            {
                await SaveListingAsync(customerId, listing).ConfigureAwait(false);
            }
            return isUpdated;
        }

        /// <summary>
        /// Uses the same paging as RecoverItemSpecifics. Ended and Completed listings are left
        /// alone. Any other listing with a non-empty shipping cost override has it replaced by an
        /// empty list and is saved immediately.
        /// </summary>
        public async Task RemoveShippingCostOverride(string customerId)
        {
            var paginationOption = new PaginationOption() { PageNumber = 1, MaxItemsToFetch = 500 };
            var nbrUpdated = 0;
            var nbrRead = 0;
            while (true)
            {
                var listings = await GetAllListings(customerId, paginationOption).ConfigureAwait(false);
                if (listings.Count == 0)
                {
                    break;
                }
                nbrRead += listings.Count;
                foreach (var listing in listings)
                {
                    if (listing.ListingStatus == ListingStatusCodeType.Ended.ToString())
                    {
                        continue;
                    }
                    if (listing.ListingStatus == ListingStatusCodeType.Completed.ToString())
                    {
                        continue;
                    }
                    if (listing.ShippingCostOverride != null && listing.ShippingCostOverride.Count > 0)
                    {
                        listing.ShippingCostOverride = [];
                        await SaveListingAsync(customerId, listing).ConfigureAwait(false);
                        nbrUpdated++;
                    }
                }
                _logger?.LogInformation("Executing RemoveShippingCostOverride --> Page #: {pageNumber}, # of listings read: {nbrRead}, updated: {nbrUpdated}",
                    paginationOption.PageNumber, nbrRead, nbrUpdated);

                paginationOption.PageNumber++;
            }

            _logger?.LogInformation("Completed Executing RemoveShippingCostOverride --> Last Page #: {pageNumber}, # of listings read: {nbrRead}, updated: {nbrUpdated}",
                    paginationOption.PageNumber, nbrRead, nbrUpdated);
        }

        // End Listing
        #endregion

        #region ListingEndedLog

        public async Task<bool> SaveListingEndedLog(string customerId, ListingEndedLog model)
        {
            // Standard fields are set first so the log has its customer and an ID before SaveAsync
            // writes it.
            await SetStandardFields(customerId, model, true).ConfigureAwait(false);
            return await SaveAsync(MongoCollectionNames.ListingEndedLog, model).ConfigureAwait(false);
        }

        /// <summary>
        /// A new ID is drawn only when requested and LogId is still 0. A log that already has an ID
        /// keeps it, so saving it again does not give it a new one.
        /// </summary>
        private async Task SetStandardFields(string customerId, ListingEndedLog model, bool genNextId = false)
        {
            model.CustomerId = customerId;
            if (genNextId && model.LogId == 0)
            {
                model.LogId = await GetNextId().ConfigureAwait(false);
            }
        }
        // End ListingEndedLog
        #endregion

        #region MemberMessage
        public Task<List<MemberMessage>> GetAllMemberMessages(string customerId)
        {
            // Returns every member message of the customer without further filtering.
            return GetAllAsync<MemberMessage>(MongoCollectionNames.MemberMessage, customerId);
        }

        public async Task<MemberMessage?> GetMemberMessagesById(string customerId, string messageId)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "MessageId", messageId }
            };

            // Only the first match is returned; if none matches, FirstOrDefault yields null.
            var list = await SearchAsync<MemberMessage>(MongoCollectionNames.MemberMessage, kvpDictionary).ConfigureAwait(false);
            return list.FirstOrDefault();
        }

        /// <summary>
        /// itemId is matched against the eBayItemId field.
        /// </summary>
        public Task<List<MemberMessage>> GetAllMemberMessagesForItem(string customerId, string itemId)
        {
            var kvpDictionary = new Dictionary<string, object>
            {
                { "CustomerId", customerId },
                { "eBayItemId", itemId }
            };

            return SearchAsync<MemberMessage>(MongoCollectionNames.MemberMessage, kvpDictionary);
        }

        public Task<bool> SaveMemberMessage(string customerId, MemberMessage model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.MemberMessage, model);
        }

        public Task<bool> DeleteMemberMessage(string customerId, MemberMessage model)
        {
            // Deletion is by the document's id alone. Setting CustomerId first only changes the
            // in-memory model.
            SetStandardFields(customerId, model);
            return DeleteAsync<MemberMessage>(MongoCollectionNames.MemberMessage, model.id);
        }

        private static void SetStandardFields(string customerId, MemberMessage model)
        {
            model.CustomerId = customerId;
        }

        // End MemberMessage
        #endregion

        #region GetMemorySnapshot

        public Task<bool> SaveMemorySnapshot(string customerId, MemorySnapshot model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.MemorySnapshot, model);
        }
        
        private void SetStandardFields(string customerId, MemorySnapshot model)
        {
            model.CustomerId = customerId;
        }

        // End MemorySnapshot 
        #endregion

        #region Message

        public Task<bool> SaveMessage(string customerId, MessageModel model)
        {
            SetStandardFields(customerId, model);
            return SaveAsync(MongoCollectionNames.Message, model);
        }
        private static void SetStandardFields(string customerId, MessageModel model)
        {
            model.CustomerId = customerId;
        }

        #endregion

        #region Installer -only for desktop
        /// <summary>
        /// Returns -98 when the Windows version is neither 10 nor 11 and -1 when msiexec could not
        /// be started. Otherwise it returns msiexec's exit code.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static async Task<int> InstallMongo()
        {
            var isW1011 = UtilsType.GetWindowsVersion10Or11();
            if (isW1011 == null)
            {
                return -98;
            }

            // The saved file is named after the text following the last slash of the URL. For
            // example, ".../x/setup.msi" is saved as "setup.msi" in the user's profile folder.
            var url = isW1011 == 10 ? downloadUrlWin10 : downloadUrlWin11;
            var lastSlashIndex = url.LastIndexOf('/');
            var saveAsFileName = url[(lastSlashIndex + 1)..];
            
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var saveAsFileNameWithPath = Path.Combine(filePath, saveAsFileName);

            using var httpClient = new HttpClient();

            // The 30-minute timeout covers the whole download, because the response is awaited as
            // a full request before its stream is copied to disk.
            httpClient.Timeout = TimeSpan.FromMinutes(30);
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                var response = await httpClient.SendAsync(request);
                response.EnsureSuccessStatusCode();
                using var contentStream = await response.Content.ReadAsStreamAsync();
                // FileMode.Create overwrites any earlier download with the same name. The file is
                // closed when this block ends, before msiexec opens it.
                using var stream = new FileStream(saveAsFileNameWithPath, FileMode.Create, FileAccess.Write, FileShare.None, 10000, true);
                await contentStream.CopyToAsync(stream);
            }

            // msiexec runs with no UI (/qn) and writes a verbose log (/l*v). Because
            // WorkingDirectory is the profile folder, both the relative installer name and the log
            // file resolve there. ADDLOCAL installs the ServerService feature.
            var startInfo = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/l*v mdbinstall.log /qn /i \"{saveAsFileName}\" ADDLOCAL=\"ServerService\" INSTALLLOCATION=\"{defaultMongoDbInstallationDir}\"",
                WorkingDirectory = filePath,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var process = Process.Start(startInfo);
            if (process == null)
            {
                return -1;
            }
            await process.WaitForExitAsync().ConfigureAwait(false);
            var exitCode = process.ExitCode; // 0 for success

            if (exitCode == 0)
            {
                // The config file's IP address is changed only after a successful install, because
                // a failed install may leave nothing to edit.
                UpdateMongoCfgIpAddress();
            }

            return exitCode; // 0 for success
        }

        /// <summary>
        /// Follows the same download and silent-install steps as InstallMongo, but without a
        /// Windows version check or a config update. It installs into the same directory and
        /// returns -1 if msiexec could not be started, otherwise its exit code.
        /// </summary>
        public static async Task<int> InstallMongoTools()
        {
            var lastSlashIndex = toolsDownloadUrl.LastIndexOf('/');
            var saveAsFileName = toolsDownloadUrl[(lastSlashIndex + 1)..];
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var saveAsFileNameWithPath = Path.Combine(filePath, saveAsFileName);

            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromMinutes(30);
                using (var request = new HttpRequestMessage(HttpMethod.Get, toolsDownloadUrl))
                {
                    var response = await httpClient.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    using var contentStream = await response.Content.ReadAsStreamAsync();
                    using var stream = new FileStream(saveAsFileNameWithPath, FileMode.Create, FileAccess.Write, FileShare.None, 10000, true);
                    await contentStream.CopyToAsync(stream);
                }
            }

            // File must exist before starting install
            var startInfo = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = $"/l*v mdbtoolsInstall.log /qn /i \"{saveAsFileName}\" INSTALLLOCATION=\"{defaultMongoDbInstallationDir}\"",
                WorkingDirectory = filePath,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var process = Process.Start(startInfo);
            if (process == null)
            {
                return -1;
            }
            await process.WaitForExitAsync().ConfigureAwait(false);
            return process.ExitCode; // 0 for success
        }

        /// <summary>
        /// Despite its name, this edits the current user's PATH, not the machine-wide one.
        /// Processes that are already running, including this one, keep the PATH they started with.
        /// </summary>
        public static void AddMongoBinPathToSystemPath()
        {
            var mongoBinPath = @"C:\MongoDb\bin";
            var variable = "PATH";

            var target = EnvironmentVariableTarget.User;
            var currentValue = Environment.GetEnvironmentVariable(variable, target);
            if (string.IsNullOrWhiteSpace(currentValue))
            {
                Environment.SetEnvironmentVariable(variable, mongoBinPath, target);
            }
            else
            {
                // The test is a plain substring check, so the folder is appended only when that
                // text appears nowhere in PATH. Running this again therefore adds nothing.
                if (!currentValue.Contains(mongoBinPath))
                {
                    // Entries are joined with a semicolon, the Windows PATH separator. For
                    // example, "C:\Tools" becomes "C:\Tools;C:\MongoDb\bin".
                    var variableValue = currentValue + ";" + mongoBinPath;
                    Environment.SetEnvironmentVariable(variable, variableValue, target);
                }
            }
        }

        #endregion
    }
}
