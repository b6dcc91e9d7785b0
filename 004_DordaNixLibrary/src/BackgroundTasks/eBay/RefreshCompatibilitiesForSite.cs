/*
 * Refreshes, for one eBay site, the stored vehicle compatibility search names and search values
 * from eBay's product metadata calls, driven by one queue message. RunAsync loads and checks the
 * message, picks the customer and eBay user, builds an auth token and the apiManager field, then
 * handles each compatible vehicle type from the database in turn. For each type it walks the
 * category tree to find leaf categories of that type, reads eBay's data versions with up to five
 * attempts, and compares them with the stored versions. It then refreshes names and values through
 * the private helpers, which read the apiManager and queueMessage fields, so they only work after
 * RunAsync has set both. Whatever happens, the finally block marks the message completed with any
 * user or coding error.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Refresh compatibility search names and values from eBay for a specific site
    /// </summary>
    public class RefreshCompatibilitiesForSite : BaseFunction
    {
        /// <summary>
        /// Created in RunAsync once the credentials exist, and used by every eBay call in the
        /// helper methods; it stays null until then.
        /// </summary>
        private eBayAPIManagerType? apiManager;

        /// <summary>
        /// Shared by all instances in the process and holds the last id handed out by
        /// NextSearchValueId.
        /// </summary>
        private static long lastSearchValueId;

        /// <summary>
        /// Hands out ids that strictly increase across threads: the current UTC tick count, or last
        /// + 1 when the clock has not moved past the last id. For example, with last = 1000, ticks
        /// = 1500 gives 1500, while ticks = 900 gives 1001.
        /// </summary>
        private static long NextSearchValueId()
        {
            long ticks = DateTime.UtcNow.Ticks;
            long last, next;
            do
            {
                // Interlocked.Read gives an atomic 64-bit read even on 32-bit runtimes; the
                // compare-exchange in the loop condition retries if another thread changed the
                // value after this read.
                last = Interlocked.Read(ref lastSearchValueId);
                next = Math.Max(ticks, last + 1);
            }
            while (Interlocked.CompareExchange(ref lastSearchValueId, next, last) != last);
            return next;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RefreshCompatibilitiesForSite(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : 
            base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            // Replaces the logger set by the base constructor with one named for this class.
            this._log = this.GetLogger<RefreshCompatibilitiesForSite>();
        }

        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Process a QueueMessage, if it is intended for it
        /// </summary>
        /// <remarks>This is invoked once for each message in queue.</remarks>
        /// -------------------------------------------------------------------------------------------
        public override async Task RunAsync(string mySbMsg)
        {
            this._log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            // The result is passed straight to the QueueMessage overload, where Init decides
            // whether there is work to do.
            QueueMessage queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg)!;
            await RunAsync(queueMessage).ConfigureAwait(false);
        }


        /// -------------------------------------------------------------------------------------------
        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="qm">QueueMessage to process</param> 
        /// -------------------------------------------------------------------------------------------
        public async Task RunAsync(QueueMessage qm)
        {
            // Every return and every exception below passes through the finally block, so the
            // message is always marked completed, with userError or codingError recording why it
            // stopped.
            try
            {
                // check if we need to do something
                await Init(qm).ConfigureAwait(false);
                // Init fills the inherited queueMessage field; when it leaves it null there is
                // nothing to do, and the finally block still runs.
                if (queueMessage == null)
                {
                    return;
                }

                // validate parameters in this function
                ValidateRequest();

                // The Site text must name a SiteCodeType member; the parsed code is what the eBay
                // calls need, while the raw text stays the key for the database calls.
                if (!Enum.TryParse(queueMessage.Site, out SiteCodeType siteCode))
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["Site is not a valid site"]);
                    return;
                }

                var customerId = queueMessage.CustomerId;
                var eBayUserId = queueMessage.eBayUserId;
                // The runtime environment is derived from the customer id and is passed later to
                // the API manager.
                var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);

                // When the customer maps to no known environment, another customer and eBay user
                // are chosen. They are written back into the message because the database lookups
                // and API helpers below read them from queueMessage, not from these locals.
                if (runTimeEnvironment == RunTimeEnvironmentEnum.Unknown)
                {
                    (customerId, eBayUserId) = await this.DetermineUserIdToUseForeBaySpecificApiCall(default).ConfigureAwait(false);
                    runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
                    queueMessage.CustomerId = customerId;
                    queueMessage.eBayUserId = eBayUserId;
                    queueMessage.RunTimeEnvironment = $"{runTimeEnvironment}";
                }

                // The seller account supplies the credentials used by the token step that follows.
                var eBaySellerAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false);
                if (eBaySellerAccount == null)
                {
                    userError = UtilsType.CreateUserError(queueMessage, localizer["System account is invalid"]);
                    return;
                }

                // Has to run before the API manager is built, since the manager takes
                // apiCredentials and the API calls below pass authToken.
                await this.CreateAuthTokenFromAccount(eBaySellerAccount).ConfigureAwait(false);

                apiManager = new(runTimeEnvironment, apiCredentials!);

                // Each vehicle type is handled on its own; an early return or exception for one
                // type also stops the types after it.
                List<string> compatibleVehicleTypes = await db.GetAllCompatibleVehicleTypesAsync(queueMessage.Site).ConfigureAwait(false);

                foreach (var compatibleVehicleType in compatibleVehicleTypes)
                {
                    _log?.LogInformation("Function RefreshCompatibilities processing compatibleVehicleType: {compatibleVehicleType}", compatibleVehicleType);

                    // Each parent category mapped to this vehicle type is expanded into its leaf
                    // categories by a breadth-first walk of the category table.
                    List<string> parentCategoryIds = await db.GetCategoryIdsForCompatibleVehicleTypeAsync(queueMessage.Site, compatibleVehicleType).ConfigureAwait(false);
                    List<string> tmpLeafCategories = new();
                    foreach (var tmpCategoryId in parentCategoryIds)
                    {
                        tmpLeafCategories.AddRange(await FindLeafCategoryAsync(queueMessage.Site, tmpCategoryId).ConfigureAwait(false));
                    }

                    List<string> leafCategories = new();
                    foreach (var tmpLeafCategoryId in tmpLeafCategories)
                    {
                        // A parent can hold leaves that belong to other vehicle types, so only
                        // leaves whose own stored type equals the current one are kept.
                        var compatibleVehicleValue = await db.GetCompatibleVehicleTypeAsync(queueMessage.Site, tmpLeafCategoryId).ConfigureAwait(false);
                        if (compatibleVehicleValue == compatibleVehicleType)
                        {
                            leafCategories.Add(tmpLeafCategoryId);
                        }
                    }

                    // This skips only this vehicle type; any vehicle types after it in the list
                    // are still processed.
                    if (leafCategories.Count == 0) // e.g. sites which don't support compatibility
                    {
                        continue;
                    }

                    eBayApisNetCoreSDK.ProductMetadataService.GetProductSearchDataVersionResponse? searchDataVersionResponse = null;
                    // Only the first matching leaf is used; it is the category for every eBay call
                    // made for this vehicle type.
                    string leafCategory = leafCategories[0];

                    // eBay can be very unreliable, so we retry multiple times
                    int maxIterations = 5;
                    int iteration = 0;
                    // With post-increment, iteration goes 0 to 4 before the test fails, so there
                    // are at most five calls. The loop stops early on the first successful
                    // response, otherwise it keeps the last one.
                    while (iteration++ < maxIterations)
                    {
                        // get the version of the data
                        searchDataVersionResponse = await this.GetCompatibilitySearchDataVersionAsync(siteCode, compatibleVehicleType, leafCategory).ConfigureAwait(false);
                        if (searchDataVersionResponse != null && eBayAPIManagerType.IsSuccessful(searchDataVersionResponse))
                        {
                            break;
                        }
                    }

                    // A null response after all attempts throws, and the catch block turns it into
                    // a coding error, ending the whole run.
                    if (searchDataVersionResponse == null)
                    {
                        throw new NullResposeFromeBay("There was no response from eBay");
                    }

                    // A response that came back but is not successful adds its messages to the
                    // message's errors and ends the run without touching any remaining vehicle
                    // types.
                    if (!eBayAPIManagerType.IsSuccessful(searchDataVersionResponse))
                    {
                        queueMessage.Errors.AddRange(eBayAPIManagerType.GetAllMessages(searchDataVersionResponse, true));
                        return;
                    }

                    string nameVersionPerAPI = searchDataVersionResponse.namesDetails.version;
                    string valueVersionPerAPI = searchDataVersionResponse.valueDetails.version;

                    // check if data was already loaded per the data returned in this API call
                    eBayCompatibilitySearchDataVersion? compatibilitySearchDataVersionInDb = await db.GeteBayCompatibilitySearchDataVersionByIdAsync(queueMessage.Site, compatibleVehicleType).ConfigureAwait(false);

                    // updateVersion records whether either version changed and so whether the
                    // stored version row is worth writing.
                    bool updateVersion = false;
                    string? nameVersionPerDb = null;
                    string? valueVersionPerDb = null;

                    // When a row exists, its versions are compared below. Otherwise the db
                    // versions stay null, so they differ from any API version and both refreshes
                    // run, while the new row starts with empty versions.
                    if (compatibilitySearchDataVersionInDb != null)
                    {
                        nameVersionPerDb = compatibilitySearchDataVersionInDb.NamesVersion;
                        valueVersionPerDb = compatibilitySearchDataVersionInDb.ValuesVersion;
                    }
                    else
                    {
                        compatibilitySearchDataVersionInDb = new eBayCompatibilitySearchDataVersion()
                        {
                            SiteId = queueMessage.Site,
                            CompatibleVehicleType = compatibleVehicleType,
                            NamesVersion = string.Empty,
                            ValuesVersion = string.Empty,
                        };
                    }

                    // Both flags start false and are set only inside the refresh loops, so a
                    // refresh that is skipped leaves its flag false.
                    bool isSuccessfulSearchNames = false;
                    bool isSuccessfulSearchValues = false;

                    // Names are refreshed when forced or when the stored names version differs,
                    // e.g. stored "12" against eBay "13".
                    if (queueMessage.UnconditionalRefresh || nameVersionPerDb != nameVersionPerAPI)
                    {
                        // eBay can be very unreliable, so we retry multiple times
                        iteration = 0;
                        while (iteration++ < maxIterations)
                        {
                            // isLastAttempt is passed as true on every attempt, so each failed
                            // attempt appends its errors to the message.
                            isSuccessfulSearchNames = await this.RefreshCompatibilitySearchNamesAsync(queueMessage, siteCode, authToken!, leafCategory, compatibleVehicleType, true).ConfigureAwait(false);
                            if (isSuccessfulSearchNames)
                            {
                                break;
                            }
                        }
                        // The version is set on the in-memory row whether or not the refresh
                        // succeeded; it only reaches the database through the save below.
                        compatibilitySearchDataVersionInDb.NamesVersion = nameVersionPerAPI;
                        updateVersion = true;
                    }

                    // Values come after names because the values helper reads the search names
                    // from the database to build its request and to map values to columns.
                    if (queueMessage.UnconditionalRefresh || valueVersionPerDb != valueVersionPerAPI)
                    {
                        // eBay can be very unreliable, so we retry multiple times
                        iteration = 0;
                        while (iteration++ < maxIterations)
                        {
                            isSuccessfulSearchValues = await this.RefreshCompatibilitySearchValuesAsync(queueMessage, siteCode, authToken!, leafCategory, compatibleVehicleType, true).ConfigureAwait(false);
                            if (isSuccessfulSearchValues)
                            {
                                break;
                            }
                        }

                        compatibilitySearchDataVersionInDb.ValuesVersion = valueVersionPerAPI;
                        updateVersion = true;
                    }

                    // update version in db --only if successful
                    if (isSuccessfulSearchNames && isSuccessfulSearchValues && updateVersion)
                    {
                        // The version row is saved only when both refreshes ran and succeeded in
                        // this pass. If only one version changed, the other flag stays false and
                        // nothing is saved, so the changed part is fetched again on the next run.
                        await db.SaveeBayCompatibilitySearchDataVersionAsync(compatibilitySearchDataVersionInDb).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // HandleException builds the coding error from the message and exception; the
                // finally block then stores it with the message status.
                CodingError ce = await HandleException(queueMessage!, ex).ConfigureAwait(false);
                this.codingError = ce;
                _log?.LogError("Exception: {ex}", ex);
                _log?.LogError("Stack trace: {stackTrace}", ex.StackTrace);
            }
            finally
            {
                // Runs after success, early return or exception, passing whichever of userError
                // and codingError were set.
                await this.db.SetMessageStatusToCompletedAsync(queueMessage!, this.userError, this.codingError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get the version of the compatibility data for a given site and compatible vehicle type
        /// </summary>
        private async Task<eBayApisNetCoreSDK.ProductMetadataService.GetProductSearchDataVersionResponse?> GetCompatibilitySearchDataVersionAsync(SiteCodeType siteCode, string compatibleVehicleType, string leafCategory)
        {
            eBayApisNetCoreSDK.ProductMetadataService.GetProductSearchDataVersionResponse? response = null;

            _log?.LogInformation("Function RefreshCompatibilities executing API GetCompatibilitySearchDataVersion for compatibleVehicleType: {compatibleVehicleType}, Category: {leafCategory}", compatibleVehicleType, leafCategory);

            // Uses the customer and eBay user from queueMessage, which RunAsync may have replaced
            // before this point.
            var apiResponse = await this.apiManager!.GetCompatibilitySearchDataVersionAsync(queueMessage!.CustomerId, queueMessage.eBayUserId, authToken!, siteCode!, leafCategory).ConfigureAwait(false);
            // Called after each eBay call in this class so the base class can persist the token
            // when it decides this is needed.
            await this.SaveTokenInDbIfRequired().ConfigureAwait(false);
            response = (eBayApisNetCoreSDK.ProductMetadataService.GetProductSearchDataVersionResponse?)apiResponse.Response;

            // Records the called URL on the message for later inspection.
            BaseFunction.AddApiCallUrl(queueMessage!, apiResponse);

            // Returns null when eBay sent nothing, and otherwise returns the response even when
            // unsuccessful, so the caller's retry loop can test success itself.
            if (response == null)
            {
                queueMessage!.Errors.Add("There was no response from eBay.");
                return null;
            }
            else if (!eBayAPIManagerType.IsSuccessful(response))
            {
                queueMessage!.Errors.AddRange(eBayAPIManagerType.GetAllMessages(response, true));
                return response;
            }

            return response;
        }

        /// <summary>
        /// Get the names of the search parameters for a given site and compatible vehicle type for a given leaf category
        /// </summary>
        private async Task<bool> RefreshCompatibilitySearchNamesAsync(QueueMessage queueMessage, SiteCodeType site, AuthToken authToken, string leafCategory, string compatibleVehicleType, bool isLastAttempt)
        {
            _log?.LogInformation("Function RefreshCompatibilities executing API GetCompatibilitySearchNamesAsync for compatibleVehicleType: {compatibleVehicleType}, Category: {leafCategory}", compatibleVehicleType, leafCategory);

            // Fetches the search property names eBay defines for the leaf category.
            var apiResponse = await this.apiManager!.GetCompatibilitySearchNamesAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, site!, leafCategory).ConfigureAwait(false);
            await this.SaveTokenInDbIfRequired().ConfigureAwait(false);
            var response = (eBayApisNetCoreSDK.ProductMetadataService.GetProductSearchNamesResponse?)apiResponse.Response;

            BaseFunction.AddApiCallUrl(queueMessage, apiResponse);

            if (response == null)
            {
                if (isLastAttempt)
                {
                    queueMessage.Errors.Add("There was no response from eBay.");
                }
                return false;
            }
            else if (!eBayAPIManagerType.IsSuccessful(response))
            {
                if (isLastAttempt)
                {
                    queueMessage.Errors.AddRange(eBayAPIManagerType.GetAllMessages(response, true));
                }
                return false;
            }

            // Existing names are keyed by display sequence. Dictionary.Add throws if two stored
            // rows share a sequence, and the exception reaches the catch in RunAsync.
            List<eBayCompatibilitySearchName> compatibilitySearchNamesInDbForSite = await this.db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(site.ToString(), compatibleVehicleType).ConfigureAwait(false);
            Dictionary<int, eBayCompatibilitySearchName> mapOfNamesInDbBySequence = new();
            foreach (eBayCompatibilitySearchName cName in compatibilitySearchNamesInDbForSite)
            {
                mapOfNamesInDbBySequence.Add(cName.DisplaySequence, cName);
            }

            foreach (eBayApisNetCoreSDK.ProductMetadataService.Properties property in response.properties)
            {
                foreach (eBayApisNetCoreSDK.ProductMetadataService.Property name in property.propertyName)
                {
                    string propertyName = name.propertyName;
                    string propertyDisplayName = name.propertyDisplayName;
                    int propertyDisplaySequence = name.propertyNameMetadata.displaySequence;

                    // Matching is by display sequence only. A stored row with the same sequence is
                    // kept unchanged even if its name or display name differ, and it is removed
                    // from the map so it is not deleted below. A sequence with no stored row is
                    // saved as a new name.
                    if (!mapOfNamesInDbBySequence.Remove(propertyDisplaySequence))
                    {
                        // new name which does not yet exist in the database
                        eBayCompatibilitySearchName cName = new()
                        {
                            SiteId = site.ToString(),
                            CompatibleVehicleType = compatibleVehicleType,
                            Name = propertyName,
                            DisplayName = propertyDisplayName,
                            DisplaySequence = propertyDisplaySequence,
                        };
                        await db.SaveeBayCompatibilitySearchNameAsync(cName).ConfigureAwait(false);
                    }
                }
            }

            // Whatever is left in the map had no sequence in the response, so those stored names
            // are deleted.
            if (mapOfNamesInDbBySequence.Count > 0)
            {
                // names which exist in the database but not in the API response
                foreach (eBayCompatibilitySearchName cName in mapOfNamesInDbBySequence.Values)
                {
                    await db.DeleteeBayCompatibilitySearchNameAsync(cName).ConfigureAwait(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Refresh the compatibility search values
        /// </summary>
        private async Task<bool> RefreshCompatibilitySearchValuesAsync(QueueMessage queueMessage, SiteCodeType site, AuthToken authToken, string leafCategory, string compatibleVehicleType, bool isLastAttempt)
        {
            // first get the filter names
            List<eBayCompatibilitySearchName> compatibilitySearchNames = await this.db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(site.ToString(), compatibleVehicleType).ConfigureAwait(false);
            // The name-to-sequence map later routes each returned value into PropertyValue1 to
            // PropertyValue10. Add throws if stored names repeat a name or a sequence.
            Dictionary<string, int> mapOfDisplaySequenceByPropertyName = new();
            Dictionary<int, string> mapOfDisplaySequenceToPropertyName = new();
            // The request asks for values of every stored name, in the order the database returned
            // them.
            string[] propertyNames = new string[compatibilitySearchNames.Count];
            for (int idx = 0; idx < compatibilitySearchNames.Count; idx++)
            {
                propertyNames[idx] = compatibilitySearchNames[idx].Name;
                mapOfDisplaySequenceByPropertyName.Add(compatibilitySearchNames[idx].Name, compatibilitySearchNames[idx].DisplaySequence);
                mapOfDisplaySequenceToPropertyName.Add(compatibilitySearchNames[idx].DisplaySequence, compatibilitySearchNames[idx].Name);
            }

            _log?.LogInformation("Function RefreshCompatibilities executing API GetCompatibilitySearchValuesBulk for compatibleVehicleType: {compatibleVehicleType}, Category: {leafCategory}", compatibleVehicleType, leafCategory);

            // The bulk call returns the values as a tree, one level per property name.
            var apiResponse = await this.apiManager!.GetCompatibilitySearchValuesBulkAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, site!, leafCategory, propertyNames, true).ConfigureAwait(false);
            await this.SaveTokenInDbIfRequired().ConfigureAwait(false);
            var response = (eBayApisNetCoreSDK.ProductMetadataService.GetCompatibilitySearchValuesBulkResponse?)apiResponse.Response;

            BaseFunction.AddApiCallUrl(queueMessage, apiResponse);

            if (response == null)
            {
                if (isLastAttempt)
                {
                    queueMessage.Errors.Add("There was no response from eBay.");
                }
                return false;
            }
            else if (!eBayAPIManagerType.IsSuccessful(response))
            {
                if (isLastAttempt)
                {
                    queueMessage.Errors.AddRange(eBayAPIManagerType.GetAllMessages(response, true));
                }
                return false;
            }

            // With no tree in the response, nothing is saved or deleted and the refresh still
            // counts as successful.
            if (response.propertyValuesTree != null && response.propertyValuesTree.childPropertyNameValue != null)
            {
                // Stored values are keyed by their concatenated PropertyValues text; rows whose
                // key repeats an earlier row are deleted straight away, so the map holds one row
                // per key.
                var compatibilitySearchValuesInDb = await this.db.GetAlleBayCompatibilitySearchValueByVehicleType(queueMessage!.Site, compatibleVehicleType).ConfigureAwait(false);
                _log?.LogInformation("Function RefreshCompatibilities found {count} documents in db for site: {site}, compatibleVehicleType: {compatibleVehicleType}", compatibilitySearchValuesInDb.Count, queueMessage.Site, compatibleVehicleType);
                Dictionary<string, eBayCompatibilitySearchValue> mapOfCompatibilitySearchValueByValues = new();
                foreach (var dbValue in compatibilitySearchValuesInDb)
                {
                    if (!mapOfCompatibilitySearchValueByValues.TryAdd(dbValue.PropertyValues, dbValue))
                    {
                        await this.db.DeleteeBayCompatibilitySearchValue(dbValue).ConfigureAwait(false);
                    }
                }

                // Flattens the tree into one "Name=Value||Name=Value||" text per root-to-leaf
                // path, using the last list entry as the working path that ProcessProperty
                // extends.
                List<string> listOfPropertyNamesAndValues = new();
                foreach (var pnv in response.propertyValuesTree.childPropertyNameValue)
                {
                    // Each top-level branch starts a fresh working entry that ProcessProperty
                    // extends in place; the leftover working entry of the previous branch is reused.
                    if (listOfPropertyNamesAndValues.Count > 0)
                    {
                        // Sets the working entry back to empty so a new top-level branch starts
                        // with no inherited pairs.
                        listOfPropertyNamesAndValues[^1] = $"";
                    }
                    else
                    {
                        listOfPropertyNamesAndValues.Add($"");
                    }
                    ProcessProperty(pnv, listOfPropertyNamesAndValues);
                }
                // After the walk the last entry is always an unfinished working path, not a
                // complete combination, so it is dropped.
                if (listOfPropertyNamesAndValues.Count > 0)
                {
                    listOfPropertyNamesAndValues.RemoveAt(listOfPropertyNamesAndValues.Count - 1);
                }

                int pIdx = 0;
                // nbrToSave counts new combinations queued for saving; nbrSaved counts completed
                // tasks, deletes included.
                int nbrToSave = 0;
                int nbrSaved = 0;
                List<Task> tasks = new();
                // to improve save performance we use a list of tasks to save in batches
                foreach (string propertyNamesAndValues in listOfPropertyNamesAndValues)
                {
                    pIdx++;
                    // The lookup key is the site, then the vehicle type, then each value in path
                    // order with no separator. For example, site "X", type "Cars" and values 2010,
                    // Ford, Focus give "XCars2010FordFocus", which must match PropertyValues on
                    // stored rows.
                    string propertyValues = $"{site}{compatibleVehicleType}";
                    // Splitting on "||" with empty entries removed yields "Name=Value" pairs;
                    // element 1 of each '=' split is the value.
                    var propertyNameAndValuesArray = propertyNamesAndValues.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string propertyNameAndValue in propertyNameAndValuesArray)
                    {
                        var nameAndValue = propertyNameAndValue.Split('=', StringSplitOptions.RemoveEmptyEntries);
                        propertyValues += nameAndValue[1];
                    }

                    // A key already in the database is taken out of the map, so that row survives
                    // the deletion pass; only keys not found are built and saved.
                    if (!mapOfCompatibilitySearchValueByValues.Remove(propertyValues))
                    {
                        // not a match in the database so save this combination
                        nbrToSave++;
                        // New rows get CustomerId "0" and an id from NextSearchValueId, which
                        // stays unique across parallel saves.
                        eBayCompatibilitySearchValue compatibilitySearchValue = new()
                        {
                            CustomerId = "0",
                            SiteId = queueMessage.Site,
                            CompatibleVehicleType = compatibleVehicleType,
                            CompatibilitySearchValueId = NextSearchValueId(),
                        };

                        foreach (string propertyNameAndValue in propertyNameAndValuesArray)
                        {
                            var nameAndValue = propertyNameAndValue.Split('=', StringSplitOptions.RemoveEmptyEntries);
                            string propertyName = nameAndValue[0];
                            string propertyValue = nameAndValue[1];
                            // Each name from the response must be among the stored search names,
                            // otherwise the indexer throws. Sequences 1 to 10 pick the column and
                            // any other sequence is not stored.
                            var displaySeq = mapOfDisplaySequenceByPropertyName[propertyName];
                            if (displaySeq == 1)
                            {
                                compatibilitySearchValue.PropertyValue1 = propertyValue;
                            }
                            else if (displaySeq == 2)
                            {
                                compatibilitySearchValue.PropertyValue2 = propertyValue;
                            }
                            else if (displaySeq == 3)
                            {
                                compatibilitySearchValue.PropertyValue3 = propertyValue;
                            }
                            else if (displaySeq == 4)
                            {
                                compatibilitySearchValue.PropertyValue4 = propertyValue;
                            }
                            else if (displaySeq == 5)
                            {
                                compatibilitySearchValue.PropertyValue5 = propertyValue;
                            }
                            else if (displaySeq == 6)
                            {
                                compatibilitySearchValue.PropertyValue6 = propertyValue;
                            }
                            else if (displaySeq == 7)
                            {
                                compatibilitySearchValue.PropertyValue7 = propertyValue;
                            }
                            else if (displaySeq == 8)
                            {
                                compatibilitySearchValue.PropertyValue8 = propertyValue;
                            }
                            else if (displaySeq == 9)
                            {
                                compatibilitySearchValue.PropertyValue9 = propertyValue;
                            }
                            else if (displaySeq == 10)
                            {
                                compatibilitySearchValue.PropertyValue10 = propertyValue;
                            }
                        }
                        // The row keeps the same key used for matching so the next refresh can
                        // find it.
                        compatibilitySearchValue.PropertyValues = propertyValues;

                        // save this combination
                        tasks.Add(db.SaveeBayCompatibilitySearchValueAsync(compatibilitySearchValue));
                        // Saves run concurrently but are awaited in groups of 1000, which limits
                        // how many database calls are pending at once.
                        if (tasks.Count == 1000)
                        {
                            await Task.WhenAll(tasks).ConfigureAwait(false);
                            nbrSaved += tasks.Count;
                            tasks.Clear();
                        }
                    }
                }

                // remove combinations which are not in the API response
                if (mapOfCompatibilitySearchValueByValues.Count > 0)
                {
                    // Stored combinations still in the map were not in eBay's tree, so they are
                    // deleted.
                    _log?.LogInformation("Function RefreshCompatibilities processing API response GetCompatibilitySearchValuesBulk for compatibleVehicleType: {compatibleVehicleType}, To delete: {count}", compatibleVehicleType, mapOfCompatibilitySearchValueByValues.Count);
                    foreach (var value in mapOfCompatibilitySearchValueByValues.Values)
                    {
                        // Deletes share the same task list and batch size, so one batch can mix
                        // saves and deletes.
                        tasks.Add(db.DeleteeBayCompatibilitySearchValue(value));
                        if (tasks.Count == 1000)
                        {
                            await Task.WhenAll(tasks).ConfigureAwait(false);
                            nbrSaved += tasks.Count;
                            tasks.Clear();
                        }
                    }
                }

                // Logged before the final await, so nbrSaved here does not yet include the last
                // partial batch.
                _log?.LogInformation("Function RefreshCompatibilities saving in db, for CompatibleVehicleType:{compatibleVehicleType}, # saved: {nbrSaved}, # to save: {nbrToSave}", compatibleVehicleType, nbrSaved, nbrToSave);
                // Awaits the last partial batch, fewer than 1000 tasks, which may hold both saves
                // and deletes.
                await Task.WhenAll(tasks).ConfigureAwait(false);
                nbrSaved += tasks.Count;
                _log?.LogInformation("Function RefreshCompatibilities completed saving in db, for CompatibleVehicleType:{compatibleVehicleType}, # of documents saved: {nbrSaved}", compatibleVehicleType, nbrSaved);
            }

            return true;
        }

        /// <summary>
        /// Helper method to parse the response for eBay GetCompatibilitySearchValuesBulk recursion needed because it is a tree structure
        /// </summary>
        private static void ProcessProperty(eBayApisNetCoreSDK.ProductMetadataService.PropertyNameValue pnv, List<string> listOfPropertyNamesAndValues)
        {
            // Each node adds one "Name=Value||" pair; the node's value is read as a string value.
            string lastEntry = pnv.propertyName + "=" + ((eBayApisNetCoreSDK.ProductMetadataService.StringValue)pnv.value.Item).value + "||";
            string latestProperty = listOfPropertyNamesAndValues[^1];
            // If this property name is already in the working path, this node is a sibling or
            // cousin at that level. The path is cut back to just before that pair, which drops it
            // and every deeper pair. For example, "Year=2010||Make=Ford||" becomes "Year=2010||"
            // before adding "Make=Toyota||".
            int pos = latestProperty.IndexOf(pnv.propertyName + "=");
            if (pos >= 0)
            {
                latestProperty = latestProperty[..pos];
            }
            latestProperty += lastEntry;
            // The extended path is written back as the working entry so deeper calls build on it.
            listOfPropertyNamesAndValues[^1] = latestProperty;

            // At a leaf the working entry becomes a finished combination, and a new working entry
            // holding the path without this leaf's pair is appended. For example, after
            // "Year=2010||Make=Ford||Model=Focus||" the new entry is "Year=2010||Make=Ford||",
            // which the next Model sibling extends.
            if (pnv.childPropertyNameValue == null || pnv.childPropertyNameValue.Length == 0)
            {
                pos = latestProperty.IndexOf(pnv.propertyName);
                listOfPropertyNamesAndValues.Add(latestProperty[..pos]);
                return;
            }

            // Children are walked depth first, in response order, so every root-to-leaf path is
            // finished before the next branch starts.
            foreach (var p in pnv.childPropertyNameValue)
            {
                ProcessProperty(p, listOfPropertyNamesAndValues);
            }
        }

        /// <summary>
        /// Find the leaf categories for a given parent category
        /// </summary>
        /// <param name="site">Site code</param>
        /// <param name="parentCategoryId">Parent category id to start search on</param>
        /// <returns></returns>
        private async Task<List<string>> FindLeafCategoryAsync(string site, string parentCategoryId)
        {
            // Overwritten by the first call below, which returns the start category itself when it
            // has no children.
            List<string> leafCategories = new();

            List<string> parentsToProcess = new();

            // parentsToProcess acts as a growing queue: each call appends the non-leaf children it
            // finds, and the index walks the list until no unvisited parents are left, giving a
            // breadth-first walk.
            leafCategories = await this.ProcessParentCategoryAsync(site, parentCategoryId, parentsToProcess).ConfigureAwait(false);
            int pIdx = 0;
            while (pIdx < parentsToProcess.Count)
            {
                string parent = parentsToProcess[pIdx++];
                leafCategories.AddRange(await this.ProcessParentCategoryAsync(site, parent, parentsToProcess).ConfigureAwait(false));
            }

            return leafCategories;
        }

        /// <summary>
        /// Helper method to process a parent category
        /// Will add to lead categories list if it is a leaf category
        /// or add to parents to process list if it is a parent category
        /// </summary>
        private async Task<List<string>> ProcessParentCategoryAsync(string site, string parentCategoryId, List<string> parentsToProcess)
        {
            // Returns the leaf children found here and appends the non-leaf children to the
            // caller's list, which is shared across the whole walk.
            List<string> leafCategories = new();
            // get all the children categories for the parent category from the site
            var childrenCategoryIds = await this.db.GetAllChildrenCategoryIdsForSiteAsync(site, parentCategoryId).ConfigureAwait(false);
            // A category with no children in the table is treated as a leaf itself, even if its
            // own LeafCategory flag was false.
            if (childrenCategoryIds == null || childrenCategoryIds.Count == 0)
            {
                leafCategories.Add(parentCategoryId);
                return leafCategories;
            }

            // loop through the children categories to determine if they are leaf categories or not
            // if not, add it to the parentsToProcess list to be processed further
            foreach (var childCategoryId in childrenCategoryIds)
            {
                // Each child's LeafCategory flag decides whether it is returned now or queued to
                // be expanded later.
                eBayCategory? category = await this.db.GeteBayCategoryByIdAsync(site, childCategoryId).ConfigureAwait(false);
                if (category!.LeafCategory)
                {
                    leafCategories.Add(category.CategoryId);
                }
                else
                {
                    parentsToProcess.Add(category.CategoryId);
                }
            }

            return leafCategories;
        }

        /// <summary>
        /// Validate the request for this function
        /// </summary>
        private void ValidateRequest()
        {
            // Reads the inherited queueMessage field, which RunAsync has already checked is not
            // null.
            if (string.IsNullOrWhiteSpace(queueMessage.Site))
            {
                userError = UtilsType.CreateUserError(
                    queueMessage,
                    localizer["Site is not specified"]
                );
            }

            // If both fields are missing, this second error replaces the first, so only the
            // eBayUserId error is kept.
            if (string.IsNullOrWhiteSpace(queueMessage.eBayUserId))
            {
                userError = UtilsType.CreateUserError(
                    queueMessage,
                    localizer["eBayUserId is not specified"]
                );
            }

            // Throwing after setting userError sends control to the catch in RunAsync, so a failed
            // validation is stored with both a user error and a coding error.
            if (userError != null)
            {
                throw new Exception(localizer["Validation failed"]!);
            }
        }
    }
}
