/*
 * Applies one queued bulk-edit request to a single listing or template, then saves the result and
 * marks the queue message completed. RunAsync loads the listing and its available column
 * properties, and applies the fields handled outside the marketplace right away with their own
 * save. It then sends every other field to the item-specifics, common-field, text-field or picture
 * handlers, each of which reports whether the listing changed. A change of compatibility set
 * copies that set's compatibilities onto the listing. Per-listing errors gather in a dictionary
 * and are merged into the message's Errors in the finally block, so they are recorded on every
 * exit path.
 */
using System.Text.Json;
using Azure.Messaging.ServiceBus;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Localization;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using WLWebApp.Resources;
using Microsoft.Azure.Functions.Worker.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DordaNix.Library.BackgroundTasks.DordaNix;

/// <summary>
/// Queue-triggered worker for bulk listing edits; shared state such as queueMessage, db, lm,
/// localizer, activityLog, userError and codingError comes from BaseFunction and is filled in for
/// each message.
/// </summary>
public class BulkChangeListing: BaseFunction
{
    public BulkChangeListing(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        // The logger is typed to this class so its log entries carry this category.
        _log = GetLogger<BulkChangeListing>();
    }

    /// <summary>
    /// Entry point for the raw Service Bus text: it logs the message body, deserializes it with
    /// Newtonsoft.Json into a QueueMessage and passes it on to the typed overload.
    /// </summary>
    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
        await RunAsync(qm).ConfigureAwait(false);
    }

    /// <summary>
    /// Processes one message from start to finish; any early return or exception still goes through
    /// the finally block, which merges collected errors and marks the message completed.
    /// </summary>
    public async Task RunAsync(QueueMessage qm)
    {
        // Declared outside the try so the finally block can still merge the errors collected
        // before an exception or an early return.
        var errorsById = new Dictionary<long, List<string>>();
        try
        {
            // Init must run first: the rest of the method reads the base-class queueMessage, not
            // the qm parameter.
            await Init(qm).ConfigureAwait(false);
            // Throws when ListingId is missing, which sends control to the catch block before any
            // listing is loaded.
            ValidateRequest();

            // The activity log is created only after validation passes; SaveChangesMadeToListing
            // sets it to successful later.
            activityLog = new ActivityLog(ActivityTypeEnum.BulkChangeListings, queueMessage.CustomerId!)
                          {
                              EmployeeCustomerId = queueMessage.EmployeeCustomerId
                          };
            activityLog.InputData.Add("request", queueMessage);

            // Loads the column properties this customer may bulk-edit; their BulkEditGroup and
            // DataType decide how each field is parsed and applied further down.
            var propertiesToChangeForAllItems = await lm.GetListOfAvailablePropertiesAsync(queueMessage.CustomerId!, true, queueMessage.IsTemplate, isDesktop:IsDesktop).ConfigureAwait(false);

            // Lookup by PropertyName for the dispatch loop; Dictionary.Add throws on a duplicate
            // name, and the outer catch then handles that exception.
            var mapOfColumnPropertyByItsName = new Dictionary<string, ColumnProperty>();
            foreach (var cp in propertiesToChangeForAllItems)
            {
                mapOfColumnPropertyByItsName.Add(cp.PropertyName, cp);
            }

            // A listing id that does not resolve ends processing with a user-facing error; the
            // finally block still completes the message.
            var listing = await db.GetListingByIdAsync(queueMessage.CustomerId!, queueMessage.ListingId!.Value, queueMessage.IsTemplate, null, null, null, true).ConfigureAwait(false);
            if (listing == null)
            {
                queueMessage.Errors.Add(localizer["Listing Id is invalid"]);
                return;
            }

            // Fields kept only in the local database are applied first and saved directly,
            // separately from the save in SaveChangesMadeToListing; the loop below skips them.
            if (ProcessNoneBayFields(listing))
            {
                await db.SaveListingAsync(queueMessage.CustomerId!, listing).ConfigureAwait(false);
            }

            // A listing counts as ended when its status string is either Ended or Completed;
            // IsArchived in ProcessNoneBayFields uses the same test.
            bool isListingEnded = listing.ListingStatus == $"{ListingStatusCodeType.Ended}" || listing.ListingStatus == $"{ListingStatusCodeType.Completed}";
            var isListingChanged = false;
            if (isListingEnded)
            {
                // Ended listings are edited only when the request opts in; otherwise the message
                // records a skip and stops, after the direct save above has already been made.
                if (!queueMessage.ProcessEndedListings)
                {
                    queueMessage.Errors.Add(localizer["Skipped as Listing has ended"]);
                    return;
                }

                // When the request opts in, an ended listing first goes through the listing
                // manager's duplication update and is then edited like any other.
                await lm.UpdateListingForDuplicationAsync(queueMessage.CustomerId!, listing).ConfigureAwait(false);
            }

            // -1 means no CSId field with a non-blank value was seen; a failed parse of a
            // non-blank value leaves it at 0 instead.
            var newCsId = -1L;
            var existingCsId = listing.CSId;
            foreach (var bulkEditField in queueMessage.BulkEditFields)
            {
                // These names were already applied by ProcessNoneBayFields; skipping them here
                // keeps them from being applied twice and from reaching the property-map lookup.
                if (bulkEditField.PropertyName == "IsArchived" ||
                    bulkEditField.PropertyName == "RuleId" ||
                    bulkEditField.PropertyName == "ConsignorId" ||
                    bulkEditField.PropertyName == "ConsignorPolicyId" ||
                    bulkEditField.PropertyName == "ForceEndListingBeforeAutoRenewal" ||
                    bulkEditField.PropertyName == "AverageUnitCost" ||
                    bulkEditField.PropertyName == "StorageLocationBin" ||
                    bulkEditField.PropertyName == "CFGroupName" ||
                    bulkEditField.PropertyName == "IsLocallyEdited"
                   )
                {
                    continue;
                }

                // Names such as "IS:Color" address an item specific by the text after the prefix
                // and need no column property entry.
                if (bulkEditField.PropertyName.StartsWith("IS:"))
                {
                    isListingChanged = UpdateItemSpecifics(listing, bulkEditField) || isListingChanged;
                    continue;
                }

                // The indexer throws KeyNotFoundException for a name missing from the available
                // properties, which aborts the whole message through the outer catch.
                var cp = mapOfColumnPropertyByItsName[bulkEditField.PropertyName];

                if (bulkEditField.PropertyName == "CSId" && !string.IsNullOrWhiteSpace(bulkEditField.NewValue))
                {
                    long.TryParse(bulkEditField.NewValue, out newCsId);
                }

                // The call sits on the left of || so it runs for every field, even after an
                // earlier field has already set the flag.
                isListingChanged = await ApplyBulkChangeToListingAsync(queueMessage.CustomerId!, listing, bulkEditField, cp, errorsById) || isListingChanged;
            }


            // Compatibilities are copied only when a new, different set id was given; listing.CSId
            // by then holds the value the common-field handler assigned.
            if (newCsId != existingCsId && newCsId != -1)
            {
                await UpdateListingCompatibilitiesFromSetIdAsync(queueMessage.CustomerId!,  listing.ListingId, queueMessage.IsTemplate, listing.CSId).ConfigureAwait(false);
            }
            // Runs even when nothing changed, because it also marks the activity log successful
            // and copies the marketplace ids onto the message.
            await SaveChangesMadeToListing(queueMessage, listing, isListingChanged).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // HandleException returns the coding error that the finally block passes on when it
            // completes the message.
            codingError = await HandleException(queueMessage, ex).ConfigureAwait(false);
        }
        finally
        {
            // Errors are flattened in listing-id order of the dictionary; all of them end up in
            // the single message's Errors list.
            foreach (var listingId in errorsById.Keys)
            {
                queueMessage.Errors.AddRange(errorsById[listingId]);
            }
            
            // Every path ends here, so the message is always completed, carrying whichever of
            // userError or codingError was set.
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Finishes a successful run: it records success, copies the marketplace ids onto the message,
    /// and saves through the listing manager only when some handler reported a change.
    /// </summary>
    private async Task SaveChangesMadeToListing(QueueMessage queueMessage, Listing listing, bool isListingChanged)
    {

        if (activityLog != null)
        {
            // Success is recorded even when no field changed, since reaching this point means no
            // exception occurred.
            activityLog.IsSuccessful = true;
        }

        queueMessage.eBayItemId = listing.eBayItemId;
        queueMessage.eBayUserId = listing.eBayUserId;

        if (isListingChanged)
        {
            // Currency repair needs a site; without a site the listing is saved with its currency
            // untouched.
            if (!string.IsNullOrWhiteSpace(listing.Site))
            {
                Dictionary<string, List<string>>  currenciesBySite = SharedNonUIConstants.GetCurrenciesBySite();
                var allowedCurrenciesForSite = new List<string>();
                        
                // An unknown site leaves the allowed list empty, and an empty list never triggers
                // a currency change below.
                if (currenciesBySite.TryGetValue(listing.Site, out var value))
                {
                    allowedCurrenciesForSite = value;
                }

                // A blank or disallowed currency is replaced only when the site allows exactly one
                // currency; a site with two allowed currencies keeps the current value because
                // there is no single choice.
                if (string.IsNullOrWhiteSpace(listing.Currency) || !allowedCurrenciesForSite.Contains(listing.Currency))
                {
                    if (allowedCurrenciesForSite.Count == 1)
                    {
                        listing.Currency = allowedCurrenciesForSite[0];
                    }
                }
            }

            // A null RunTimeEnvironment is passed as an empty string.
            await lm.SaveListingInDb(queueMessage.CustomerId!, listing, queueMessage.RunTimeEnvironment ?? "", queueMessage).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Applies the fields stored only locally (archive flag, rule, consignor, cost, bin, group and
    /// local-edit flag) to the loaded listing and returns whether any of them was set.
    /// </summary>
    private bool ProcessNoneBayFields(Listing listing)
    {
        var isListingChanged = false;
        foreach (var field in queueMessage.BulkEditFields)
        {
            if (field.PropertyName == "IsArchived")
            {
                // Templates can always be archived or unarchived; listings only once they are
                // Ended or Completed, and other listings skip the field silently.
                if (listing.IsTemplate)
                {
                    // A null value means false; a value that is not "true" or "false" makes
                    // bool.Parse throw, which aborts the message through the outer catch.
                    listing.IsArchived = field.NewValue != null && bool.Parse(field.NewValue);
                    isListingChanged = true;
                }
                else
                {
                    if (listing.ListingStatus != $"{ListingStatusCodeType.Ended}" && listing.ListingStatus != $"{ListingStatusCodeType.Completed}")
                    {
                        continue;
                    }

                    listing.IsArchived = field.NewValue != null && bool.Parse(field.NewValue);
                    isListingChanged = true;
                }
            }
            else if (field.PropertyName == "RuleId")
            {
                // Null clears the rule; a non-numeric value makes long.Parse throw. ConsignorId
                // and ConsignorPolicyId below follow the same rule.
                listing.RuleId = field.NewValue == null ? null : long.Parse(field.NewValue!);
                isListingChanged = true;
            }
            else if (field.PropertyName == "ConsignorId")
            {
                listing.ConsignorId = field.NewValue == null ? null : long.Parse(field.NewValue!);
                isListingChanged = true;
            }
            else if (field.PropertyName == "ConsignorPolicyId")
            {
                listing.ConsignorPolicyId = field.NewValue == null ? null : long.Parse(field.NewValue!);
                isListingChanged = true;
            }
            else if (field.PropertyName == "ForceEndListingBeforeAutoRenewal")
            {
                listing.ForceEndListingBeforeAutoRenewal = field.NewValue != null && bool.Parse(field.NewValue);
                isListingChanged = true;
            }
            else if (field.PropertyName == "AverageUnitCost")
            {
                // Null resets the cost to 0 rather than leaving it unchanged.
                listing.AverageUnitCost = field.NewValue != null ? decimal.Parse(field.NewValue) : 0;
                isListingChanged = true;
            }
            else if (field.PropertyName == "StorageLocationBin")
            {
                listing.StorageLocationBin = field.NewValue;
                isListingChanged = true;
            }
            else if (field.PropertyName == "CFGroupName")
            {
                listing.CFGroupName = field.NewValue;
                isListingChanged = true;
            }
            else if (field.PropertyName == "IsLocallyEdited")
            {
                // Unlike the other fields, this one counts as a change only when the flag actually
                // differs from the stored value.
                var v = field.NewValue != null && bool.Parse(field.NewValue);
                if (listing.IsLocallyEdited != v)
                {
                    listing.IsLocallyEdited = v;
                    isListingChanged = true;
                }
            }
        }
        return isListingChanged;
    }

    /// <summary>
    /// Copies the compatibilities of the compatibility set csId onto the listing, replacing all of
    /// the listing's existing ones, but only when the set's vehicle type matches the one for the
    /// listing's site and primary category.
    /// </summary>
    private async Task UpdateListingCompatibilitiesFromSetIdAsync(string customerId, long listingId, bool isTemplate, long csId)
    {
        // Reads the stored row, not the in-memory listing that RunAsync is still editing, so its
        // Site and PrimaryCategoryId are the values saved before this run's edits.
        var listing = await db.GetListingByIdAsync(customerId, listingId, isTemplate, null, null, null, true).ConfigureAwait(false);
        
        // A vehicle type can only be looked up with both a site and a primary category, so either
        // being blank ends the copy.
        if (listing == null || string.IsNullOrWhiteSpace(listing.Site) || string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
        {
            return;
        }

        var compatibleVehicleType = await db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
        var csData = await db.GetCompatibilitySetById(customerId, csId).ConfigureAwait(false);
        
        // A missing set, or a set built for another vehicle type, leaves the listing's
        // compatibilities as they are.
        if (csData == null || !csData.CompatibleVehicleType.Equals(compatibleVehicleType))
        {
            return;
        }
        
        var compatibilityRequests = new List<CompatibilityRequest>();
        // Reads the compatibilities of the listing or template the set was built from, not those
        // of the set id itself.
        var oldCompats = await db.GetListingCompatibilitiesByIdAsync(customerId, csData.ListingOrTemplateId, csData.IsTemplate).ConfigureAwait(false);
        foreach (var lc in oldCompats)
        {
            // CompatibilityID 0 makes SaveCompatibilitiesAsync insert each entry as new; existing
            // entries on the target then go unmatched and are deleted. For example, 3 existing and
            // 2 in the set give 2 inserts and 3 deletes.
            var cr = new CompatibilityRequest()
                     {
                         IsTemplate = isTemplate,
                         CompatibilityID = 0,
                         CompatibilityValues = lc.CompatibilityValues,
                         CompatibilityNotes = lc.CompatibilityNotes
                     };
            compatibilityRequests.Add(cr);
        }

        await SaveCompatibilitiesAsync(customerId, listing.ListingId, isTemplate, compatibilityRequests).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends one field to its handler by the column property's BulkEditGroup and returns whether
    /// the listing changed; groups other than the three handled here return false with no error.
    /// </summary>
    private async Task<bool> ApplyBulkChangeToListingAsync(string customerId, Listing listing, BulkEditField bulkEditField, ColumnProperty cp, Dictionary<long, List<string>> errorsByListingId)
    {
        var isListingChanged = false;
        if (cp.BulkEditGroup == BulkEditGroupEnum.CommonFields)
        {
            isListingChanged = await ApplyBulkChangeToCommonFieldAsync(customerId, listing, bulkEditField, cp, errorsByListingId);
        }
        else if (cp.BulkEditGroup == BulkEditGroupEnum.TextFields)
        {
            isListingChanged = ApplyBulkChangeToTextField(customerId, listing, bulkEditField, cp, errorsByListingId);
        }
        else if (cp.BulkEditGroup == BulkEditGroupEnum.Pictures)
        {
            // With no NewValues the pictures stay as they are and no change is reported.
            if (bulkEditField.NewValues != null)
            {
                // Replace discards all current pictures first; any other option appends after
                // them.
                if (bulkEditField.ChangeOption == TextFieldChangeOption.Replace)
                {
                    listing.Pictures.Clear();
                }

                foreach (var newValue in bulkEditField.NewValues)
                {
                    // Splitting on the characters of "||" splits on every single '|' and drops
                    // empty pieces, so "a||b||c" gives three paths: uploaded, medium and thumbnail
                    // in that order, with missing ones left null.
                    var vals = newValue.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    var picture = new Picture()
                                  {
                                      Sno = 0,
                                      UploadedPath = vals?.Length > 0 ? vals[0] : null,
                                      MediumPath = vals?.Length > 1 ? vals[1] : null,
                                      ThumbnailPath = vals?.Length > 2 ? vals[2] : null
                                  };
                    listing.Pictures.Add(picture);
                }

                // Renumbers every picture from 1 in list order, so two existing plus one appended
                // picture end up numbered 1, 2 and 3.
                var sno = 0;
                foreach (var picture in listing.Pictures)
                {
                    sno++;
                    picture.Sno = sno;
                }

                isListingChanged = true;
            }
        }

        return isListingChanged;
    }

    /// <summary>
    /// Works in two steps: it first parses NewValue according to cp.DataType into the matching
    /// local, reporting blank or bad input as a listing error, and then assigns by PropertyName. It
    /// returns true for every handled name, even when the value is unchanged.
    /// </summary>
    private async Task<bool> ApplyBulkChangeToCommonFieldAsync(string customerId, Listing listing, BulkEditField bulkEditField, ColumnProperty cp, Dictionary<long, List<string>> errorsByListingId)
    {
        // Grams per kilogram, used to split a metric weight into major and minor units.
        const int oneThousand = 1000;
        // Ounces per pound, used to split an imperial weight into major and minor units.
        const int sixteen = 16;
            
        decimal decNewValue = default;
        bool boolNewValue = false;
        // For Date and DateTime fields this is overwritten by the parse below; blank or unparsable
        // dates return before it is used.
        var dateNewValue = DateTime.UtcNow;
        decimal decimalNewValue = default;
        long newNumber = 0;
        decimal percentageVal = default;
        int intVal = 0;
        
        if (cp.DataType == DataTypeEnum.Amount)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!decimal.TryParse(bulkEditField.NewValue, out decNewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Boolean)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!bool.TryParse(bulkEditField.NewValue, out boolNewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Date || cp.DataType == DataTypeEnum.DateTime)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!DateTime.TryParse(bulkEditField.NewValue, out dateNewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Decimal)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!decimal.TryParse(bulkEditField.NewValue, out decimalNewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Number)
        {
            // Number is the only type where a blank value is allowed when the property is not
            // mandatory; newNumber then stays 0, which AdTemplateId and RuleId turn into null and
            // other number fields store as 0.
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                if (cp.IsMandatory)
                {
                    AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                    return false;
                }
            }
            else if (!long.TryParse(bulkEditField.NewValue, out newNumber))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Percentage)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!decimal.TryParse(bulkEditField.NewValue, out percentageVal))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }
        else if (cp.DataType == DataTypeEnum.Quantity)
        {
            if (string.IsNullOrWhiteSpace(bulkEditField.NewValue))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Value not specified for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
            
            if (!int.TryParse(bulkEditField.NewValue, out intVal))
            {
                AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Invalid value {0} for bulk change field {1}", bulkEditField.NewValue, bulkEditField.PropertyName]);
                return false;
            }
        }

        // Price and quantity edits go to each variation instead of the listing when any variation
        // exists.
        var isListingWithVariations = listing.Variations != null && listing.Variations.Count > 0;

        if (bulkEditField.PropertyName == "ListingType")
        {
            listing.ListingType = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "eBayUserId")
        {
            listing.eBayUserId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "StartPrice")
        {
            if (!isListingWithVariations)
            {
                // PriceChangeMode!.Value throws when the mode is missing, which aborts the whole
                // message; without variations the result is not clamped, so a negative price can
                // be stored.
                listing.StartPrice = GetNewPrice(listing.StartPrice ?? default, bulkEditField.PriceChangeMode!.Value, decNewValue);
            }
            else
            {
                foreach (var lv in listing.Variations!)
                {
                    // A variation at 10 with an amount change of -15 gives -5, which the clamp
                    // below raises to 0.
                    var newStartPrice = GetNewPrice(lv.StartPrice ?? default, bulkEditField.PriceChangeMode!.Value, decNewValue);
                    if (newStartPrice < 0m)
                    {
                        newStartPrice = 0m;
                    }

                    lv.StartPrice = newStartPrice;
                }
            }
        }
        else if (bulkEditField.PropertyName == "BuyItNowPrice")
        {
            listing.BuyItNowPrice = GetNewPrice(listing.BuyItNowPrice ?? default, bulkEditField.PriceChangeMode!.Value, decNewValue);
        }
        else if (bulkEditField.PropertyName == "ReservePrice")
        {
            listing.ReservePrice = GetNewPrice(listing.ReservePrice ?? default, bulkEditField.PriceChangeMode!.Value, decNewValue);
        }
        else if (bulkEditField.PropertyName == "OriginalRetailPrice")
        {
            listing.OriginalRetailPrice = GetNewPrice(listing.OriginalRetailPrice ?? default, bulkEditField.PriceChangeMode!.Value, decNewValue);
        }
        else if (bulkEditField.PropertyName == "AverageUnitCost")
        {
            listing.AverageUnitCost = GetNewPrice(listing.AverageUnitCost, bulkEditField.PriceChangeMode!.Value, decNewValue);
        }
        else if (bulkEditField.PropertyName == "VATDetails_VATPercent")
        {
            listing.VATDetails_VATPercent = percentageVal;
        }
        else if (bulkEditField.PropertyName == "ListingDuration")
        {
            listing.ListingDuration = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "QuantityAvailable")
        {
            if (!isListingWithVariations)
            {
                // A missing current quantity counts as 0; for example 3 with a change of -5 gives
                // -2, which becomes 1 below, because a listing without variations never keeps less
                // than 1.
                var newQty = GetNewQuantity(listing.QuantityAvailable ?? default, bulkEditField.QuantityChangeMode!.Value, intVal);
                listing.QuantityAvailable = newQty;
                if (listing.QuantityAvailable == null || listing.QuantityAvailable <= 0)
                {
                    listing.QuantityAvailable = 1;
                }

                // For Auction Listings only zero or 1 qty is used
                if (listing.ListingType == ListingTypeCodeType.Auction.ToString() ||
                    listing.ListingType == ListingTypeCodeType.Chinese.ToString())
                {
                    if (listing.QuantityAvailable > 1)
                    {
                        listing.QuantityAvailable = 1;
                    }
                }
            }
            else
            {
                foreach (var lv in listing.Variations!)
                {
                    // Variation quantities can reach 0, unlike the listing-level quantity.
                    var newQty = GetNewQuantity(lv.Quantity, bulkEditField.QuantityChangeMode!.Value, intVal);
                    if (newQty < 0)
                    {
                        newQty = 0;
                    }

                    lv.Quantity = newQty;
                }
            }
        }
        else if (bulkEditField.PropertyName == "PrimaryCategoryId")
        {
            listing.PrimaryCategoryId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "SecondaryCategory_CategoryId")
        {
            listing.SecondaryCategory_CategoryId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "Storefront_StoreCategoryId")
        {
            listing.Storefront_StoreCategoryId = newNumber;
        }
        else if (bulkEditField.PropertyName == "Storefront_StoreCategory2Id")
        {
            listing.Storefront_StoreCategory2Id = newNumber;
        }
        else if (bulkEditField.PropertyName == "AdTemplateId")
        {
            // 0 or a negative id clears the template link, which also covers a blank non-mandatory
            // value.
            listing.AdTemplateId = newNumber <= 0 ? null : newNumber;
        }
        else if (bulkEditField.PropertyName == "MeasurementSystem")
        {
            listing.MeasurementSystem = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "WeightMajor")
        {
            listing.WeightMajor = decimalNewValue;
        }
        else if (bulkEditField.PropertyName == "WeightMinor")
        {
            listing.WeightMinor = decimalNewValue;
        }
        else if (bulkEditField.PropertyName == "WeightInGrams" || bulkEditField.PropertyName == "WeightInOunces")
        {
            // Both weight fields get the same number first; the branch below keeps only the one
            // matching the measurement system, and when no system is set both keep it.
            listing.WeightInOunces = decimalNewValue;
            listing.WeightInGrams = decimalNewValue;

            // Calculate WeightMajor and WeightMinor
            if (listing.MeasurementSystem != null)
            {
                if (listing.MeasurementSystem == MeasurementSystemCodeType.Metric.ToString())
                {
                    if (listing.WeightInGrams.HasValue)
                    {
                        listing.WeightInOunces = null;
                        // Metric example: 2500 g gives major 2 and minor 500; 800 g gives major 0
                        // and minor 800.
                        listing.WeightMajor = listing.WeightInGrams >= oneThousand ? (int)(listing.WeightInGrams / oneThousand) : 0;
                        listing.WeightMinor = listing.WeightInGrams - (listing.WeightMajor * oneThousand);
                    }
                }
                else
                {
                    if (listing.WeightInOunces.HasValue)
                    {
                        listing.WeightInGrams = null;
                        // Imperial example: 40 oz gives major 2 and minor 8, which is 40 - 2 * 16.
                        listing.WeightMajor = listing.WeightInOunces >= sixteen ? (int)(listing.WeightInOunces / sixteen) : 0;
                        listing.WeightMinor = listing.WeightInOunces - (listing.WeightMajor * sixteen);
                    }
                }
            }
        }
        else if (bulkEditField.PropertyName == "PackageLength")
        {
            listing.PackageLength = decimalNewValue;
        }
        else if (bulkEditField.PropertyName == "PackageWidth")
        {
            listing.PackageWidth = decimalNewValue;
        }
        else if (bulkEditField.PropertyName == "PackageHeight")
        {
            listing.PackageHeight = decimalNewValue;
        }
        else if (bulkEditField.PropertyName == "Site")
        {
            listing.Site = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "Currency")
        {
            listing.Currency = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "PrivateListing")
        {
            listing.PrivateListing = boolNewValue;
        }
        else if (bulkEditField.PropertyName == "eBayPlus")
        {
            listing.eBayPlus = boolNewValue;
        }
        else if (bulkEditField.PropertyName == "UPC")
        {
            listing.UPC = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "EAN")
        {
            listing.EAN = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "Brand")
        {
            listing.Brand = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "MPN")
        {
            listing.MPN = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "PaymentProfileId")
        {
            listing.PaymentProfileId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "ShippingProfileId")
        {
            listing.ShippingProfileId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "ReturnProfileId")
        {
            listing.ReturnProfileId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "UseTaxTable")
        {
            listing.UseTaxTable = boolNewValue;
        }
        else if (bulkEditField.PropertyName == "BestOfferEnabled")
        {
            listing.BestOfferEnabled = boolNewValue;
        }
        else if (bulkEditField.PropertyName == "BestOfferAutoAcceptPrice")
        {
            // This field is adjusted by a percentage of its current value rather than set: 50 with
            // 10 becomes 55, and 50 with -20 becomes 40.
            listing.BestOfferAutoAcceptPrice = listing.BestOfferAutoAcceptPrice + (listing.BestOfferAutoAcceptPrice * percentageVal / 100);
        }
        else if (bulkEditField.PropertyName == "MinimumBestOfferPrice")
        {
            listing.MinimumBestOfferPrice = listing.MinimumBestOfferPrice + (listing.MinimumBestOfferPrice * percentageVal / 100);
        }
        else if (bulkEditField.PropertyName == "StorageLocationId")
        {
            listing.StorageLocationId = newNumber;
        }
        else if (bulkEditField.PropertyName == "ConsignorId")
        {
            listing.ConsignorId = newNumber;
        }
        else if (bulkEditField.PropertyName == "ConsignorPolicyId")
        {
            listing.ConsignorPolicyId = newNumber;
        }
        else if (bulkEditField.PropertyName == "ScheduleTime")
        {
            listing.ScheduleTime = dateNewValue;
        }
        else if (bulkEditField.PropertyName == "ConditionId")
        {
            listing.ConditionId = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "ShippingPackage")
        {
            listing.ShippingPackage = bulkEditField.NewValue;
        }
        else if (bulkEditField.PropertyName == "ShippingIrregular")
        {
            listing.ShippingIrregular = boolNewValue;
        }
        else if (bulkEditField.PropertyName == "CSId")
        {
            listing.CSId = newNumber;
        }
        else if (bulkEditField.PropertyName == "LotSize")
        {
            listing.LotSize = (int)newNumber;
        }
        else if (bulkEditField.PropertyName == "RuleId")
        {
            listing.RuleId = newNumber <= 0 ? null : newNumber;
        }
        else if (bulkEditField.PropertyName == "PromotionalSaleId")
        {
            // The id is applied only if a matching promotion exists for the same seller account as
            // the listing; if none matches, the id stays unchanged and the field still counts as
            // handled.
            if (newNumber > 0)
            {
                // Make sure set Id is valid
                var pList = await db.GetAllPromotionsAsync(customerId, true, false).ConfigureAwait(false);
                foreach (var promotion in pList)
                {
                    if (promotion.PromotionalSaleId == newNumber)
                    {
                        if (promotion.eBayUserId == listing.eBayUserId)
                        {
                            listing.PromotionalSaleId = newNumber;
                            break;
                        }
                    }
                }
            }
            else
            {
                listing.PromotionalSaleId = null;
            }
        }
        else
        {
            // A name that falls into CommonFields but has no branch here is reported as a listing
            // error and leaves the listing untouched.
            AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Unhandled bulk change field {0}", bulkEditField.PropertyName]);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Applies a text edit through ProcessTextField to the property named by the field and reports
    /// a change only when the resulting value differs from the current one.
    /// </summary>
    private bool ApplyBulkChangeToTextField(string customerId, Listing listing, BulkEditField bulkEditField, ColumnProperty cp, Dictionary<long, List<string>> errorsByListingId)
    {
        string newValue;
        var isListingChanged = false;
        var isListingWithVariations = listing.Variations != null && listing.Variations.Count > 0;

        if (bulkEditField.PropertyName == "Title")
        {
            newValue = ProcessTextField(listing.Title, bulkEditField);
            if (listing.Title != newValue)
            {
                // Title is never stored as null; a null result is saved as an empty string.
                listing.Title = newValue ?? "";
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "SubTitle")
        {
            newValue = ProcessTextField(listing.SubTitle, bulkEditField);
            if (listing.SubTitle != newValue)
            {
                listing.SubTitle = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "Description")
        {
            newValue = ProcessTextField(listing.Description, bulkEditField);
            if (listing.Description != newValue)
            {
                listing.Description = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "ConditionDescription")
        {
            newValue = ProcessTextField(listing.ConditionDescription, bulkEditField);
            if (listing.ConditionDescription != newValue)
            {
                listing.ConditionDescription = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "Notes")
        {
            newValue = ProcessTextField(listing.Notes, bulkEditField);
            if (listing.Notes != newValue)
            {
                listing.Notes = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "Sku")
        {
            newValue = ProcessTextField(listing.Sku, bulkEditField);
            if (listing.Sku != newValue)
            {
                listing.Sku = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "UPC")
        {
            newValue = ProcessTextField(listing.UPC, bulkEditField);
            if (listing.UPC != newValue)
            {
                listing.UPC = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "ISBN")
        {
            newValue = ProcessTextField(listing.ISBN, bulkEditField);
            if (listing.ISBN != newValue)
            {
                listing.ISBN = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "EAN")
        {
            newValue = ProcessTextField(listing.EAN, bulkEditField);
            if (listing.EAN != newValue)
            {
                listing.EAN = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "Brand")
        {
            newValue = ProcessTextField(listing.Brand, bulkEditField);
            if (listing.Brand != newValue)
            {
                listing.Brand = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "MPN")
        {
            newValue = ProcessTextField(listing.MPN, bulkEditField);
            if (listing.MPN != newValue)
            {
                listing.MPN = newValue;
                isListingChanged = true;
            }
        }
        else if (bulkEditField.PropertyName == "VariationSku")
        {
            // Variation fields apply the same edit to every variation; a listing without
            // variations reports no change and no error.
            if (listing.Variations != null)
            {
                foreach (var variation in listing.Variations)
                {
                    newValue = ProcessTextField(variation.SKU, bulkEditField);
                    if (variation.SKU != newValue)
                    {
                        variation.SKU = newValue;
                        isListingChanged = true;
                    }
                }
            }
                
        }
        else if (bulkEditField.PropertyName == "VariationUpc")
        {
            if (listing.Variations != null)
            {
                foreach (var variation in listing.Variations)
                {
                    newValue = ProcessTextField(variation.UPC, bulkEditField);
                    if (variation.UPC != newValue)
                    {
                        variation.UPC = newValue;
                        isListingChanged = true;
                    }
                }
            }
        }
        else if (bulkEditField.PropertyName == "VariationIsbn")
        {
            if (listing.Variations != null)
            {
                foreach (var variation in listing.Variations)
                {
                    newValue = ProcessTextField(variation.ISBN, bulkEditField);
                    if (variation.ISBN != newValue)
                    {
                        variation.ISBN = newValue;
                        isListingChanged = true;
                    }
                }
            }
        }
        else if (bulkEditField.PropertyName == "VariationEan")
        {
            if (listing.Variations != null)
            {
                foreach (var variation in listing.Variations)
                {
                    newValue = ProcessTextField(variation.EAN, bulkEditField);
                    if (variation.EAN != newValue)
                    {
                        variation.EAN = newValue;
                        isListingChanged = true;
                    }
                }
            }
        }
        else if (bulkEditField.PropertyName == "VariationMpn")
        {
            if (listing.Variations != null)
            {
                foreach (var variation in listing.Variations)
                {
                    newValue = ProcessTextField(variation.MPN, bulkEditField);
                    if (variation.MPN != newValue)
                    {
                        variation.MPN = newValue;
                        isListingChanged = true;
                    }
                }
            }
        }
        else if (bulkEditField.PropertyName == "StorageLocationBin")
        {
            newValue = ProcessTextField(listing.StorageLocationBin, bulkEditField);
            if (listing.StorageLocationBin != newValue)
            {
                listing.StorageLocationBin = newValue;
                isListingChanged = true;
            }
        }
        else if (cp.IsCustomField)
        {
            // Custom fields are matched by name, and the loop stops after the first one whose
            // value really changes; a field name with no match adds nothing and reports no change.
            foreach (var cf in listing.CustomFields)
            {
                if (cf.Name == bulkEditField.PropertyName)
                {
                    newValue = ProcessTextField(cf.Value, bulkEditField);
                    if (cf.Value != newValue)
                    {
                        cf.Value = newValue;
                        isListingChanged = true;
                        break;
                    }
                }
            }
        }
        else
        {
            // A TextFields property that is neither named here nor a custom field is reported as a
            // listing error.
            AddErrorForListing(errorsByListingId, listing.ListingId, localizer["Unhandled bulk change field {0}", bulkEditField.PropertyName]);
            return false;
        }

        return isListingChanged;
    }

    /// <summary>
    /// Computes the new text for one value from ChangeOption, TextToSearch, TextToReplace,
    /// MatchCase and ReplacementMode. An option or replacement mode not handled below returns the
    /// current value unchanged.
    /// </summary>
    private static string ProcessTextField(string? currentValue, BulkEditField bulkEditField)
    {
        var newValue = currentValue;

        if (bulkEditField.ChangeOption == TextFieldChangeOption.Append)
        {
            // String concatenation treats a null current value as empty, so appending "X" to null
            // gives "X".
            newValue = currentValue + bulkEditField.TextToReplace;
        }
        else if (bulkEditField.ChangeOption == TextFieldChangeOption.Prepand)
        {
            newValue = bulkEditField.TextToReplace + currentValue;
        }
        else if (bulkEditField.ChangeOption == TextFieldChangeOption.Replace)
        {
            newValue = bulkEditField.TextToReplace;
        }
        else if (bulkEditField.ChangeOption == TextFieldChangeOption.SearchStartingWith)
        {
            // Matching ignores case unless MatchCase is true, and a null MatchCase also ignores
            // case; passing a null culture makes the comparison use the current culture. Null or
            // whitespace-only values never match.
            if (!string.IsNullOrWhiteSpace(currentValue) && currentValue.StartsWith(bulkEditField.TextToSearch, !bulkEditField.MatchCase.GetValueOrDefault(), null))
            {
                if (bulkEditField.ReplacementMode == ReplacementModeEnum.EntireValue)
                {
                    newValue = bulkEditField.TextToReplace;
                }
                else if (bulkEditField.ReplacementMode == ReplacementModeEnum.OnlyWhatMatches)
                {
                    // OnlyWhatMatches swaps the matched prefix: "Blue Shirt" with search "blue"
                    // and replacement "Red" becomes "Red Shirt".
                    var part2 = currentValue[bulkEditField.TextToSearch.Length..];
                    newValue = bulkEditField.TextToReplace + part2;
                }
            }
        }
        else if (bulkEditField.ChangeOption == TextFieldChangeOption.SearchEndingWith)
        {
            if (!string.IsNullOrWhiteSpace(currentValue) && currentValue.EndsWith(bulkEditField.TextToSearch, !bulkEditField.MatchCase.GetValueOrDefault(), null))
            {
                if (bulkEditField.ReplacementMode == ReplacementModeEnum.EntireValue)
                {
                    newValue = bulkEditField.TextToReplace;
                }
                else if (bulkEditField.ReplacementMode == ReplacementModeEnum.OnlyWhatMatches)
                {
                    // Swaps the matched suffix: "Shirt XL" with search "XL" and replacement "L"
                    // becomes "Shirt L".
                    newValue = currentValue[..(currentValue.Length-bulkEditField.TextToSearch.Length)] + bulkEditField.TextToReplace;
                }
            }
        }
        else if (bulkEditField.ChangeOption == TextFieldChangeOption.SearchContaining)
        {
            // Case-insensitive by default, as in the two options above; only an explicit MatchCase
            // of true makes the search case-sensitive.
            var stringComparison = StringComparison.CurrentCultureIgnoreCase;
            if (bulkEditField.MatchCase != null)
            {
                if (bulkEditField.MatchCase.Value)
                {
                    stringComparison = StringComparison.CurrentCulture;
                }
            }

            if (!string.IsNullOrWhiteSpace(currentValue))
            {
                // Only the first occurrence is found and replaced: "a-b-c" with search "-" and
                // replacement "+" becomes "a+b-c".
                var idx = currentValue.IndexOf(bulkEditField.TextToSearch, stringComparison);
                if (idx != -1)
                {
                    if (bulkEditField.ReplacementMode == ReplacementModeEnum.EntireValue)
                    {
                        newValue = bulkEditField.TextToReplace;
                    }
                    else if (bulkEditField.ReplacementMode == ReplacementModeEnum.OnlyWhatMatches)
                    {
                        var part1 = currentValue[..idx];
                        var part2 = currentValue[(idx+ bulkEditField.TextToSearch.Length)..];
                        newValue = part1 + bulkEditField.TextToReplace + part2;
                    }
                }
            }
        }

        return newValue;
    }

    /// <summary>
    /// Appends an error to the list for the listing id, creating the list on the first error, so
    /// several field errors on one listing are kept together in order.
    /// </summary>
    private static void AddErrorForListing(Dictionary<long, List<string>> errorsByListingId, long listingId, string errorMessage)
    {
        if (errorsByListingId.ContainsKey(listingId))
        {
            errorsByListingId[listingId].Add(errorMessage);
        }
        else
        {
            errorsByListingId.Add(listingId, new List<string>() {errorMessage});
        }
    }

    /// <summary>
    /// Applies a price change: amount mode adds changedAmount, which may be negative; percentage
    /// mode adds that percent of the current price (20 with -25 gives 15); set mode replaces the
    /// price. Any other mode returns the price unchanged.
    /// </summary>
    private static decimal GetNewPrice(decimal currentPrice, PriceChangeModeEnum priceChangeMode, decimal changedAmount)
    {
        if (priceChangeMode == PriceChangeModeEnum.PlusMinusBySpecifiedAmount)
        {
            currentPrice += changedAmount;
        }
        else if (priceChangeMode == PriceChangeModeEnum.PlusMinusBySpecifiedPercentage)
        {
            currentPrice += currentPrice * changedAmount / 100;
        }
        else if (priceChangeMode == PriceChangeModeEnum.SetToSpecifiedValue)
        {
            currentPrice = changedAmount;
        }
            
        return currentPrice;
    }

    /// <summary>
    /// Applies a quantity change: add mode adds changedQty, so 5 with -2 gives 3; set mode replaces
    /// the quantity, and any other mode returns it unchanged. Callers clamp the result.
    /// </summary>
    private static int GetNewQuantity(int currentQty, QuantityChangeModeEnum qtyChangeMode, int changedQty)
    {
        if (qtyChangeMode == QuantityChangeModeEnum.PlusMinusSpecifiedValue)
        {
            currentQty += changedQty;
        }
        else if (qtyChangeMode == QuantityChangeModeEnum.SetToSpecifiedValue)
        {
            currentQty = changedQty;
        }
            
        return currentQty;
    }

    /// <summary>
    /// Makes the values of one item specific equal to NewValues: values present in both are kept,
    /// other existing values are removed and missing ones are added. For example Color = Red, Blue
    /// with NewValues Blue, Green removes Red, keeps Blue and adds Green.
    /// </summary>
    private static bool UpdateItemSpecifics(Listing listing, BulkEditField bulkEditField)
    {
        var isListingChanged = false;
        // The item-specific name is whatever follows the "IS:" prefix, compared exactly and
        // case-sensitively.
        var isName = bulkEditField.PropertyName["IS:".Length..];
        var listToDelete = new List<ListingItemSpecific>();
        var listSkipped = new List<string>();
        foreach (var lis in listing.ItemSpecifics)
        {
            if (lis.Name == isName)
            {
                // Null NewValues mean every existing value of this name is removed and nothing is
                // added.
                if (bulkEditField.NewValues != null && bulkEditField.NewValues.Contains(lis.Value))
                {
                    listSkipped.Add(lis.Value);
                }
                else
                {
                    listToDelete.Add(lis);
                }
            }
        }

        if (listToDelete.Count > 0)
        {
            isListingChanged = true;
        }

        // Removal happens after the scan because removing inside the loop would change the
        // collection being enumerated.
        foreach (var isp in listToDelete)
        {
            listing.ItemSpecifics.Remove(isp);
        }

        if (bulkEditField.NewValues != null)
        {
            foreach (var v in bulkEditField.NewValues!)
            {
                // Values not already present are added as non-variation specifics; a value listed
                // twice in NewValues is added twice.
                if (!listSkipped.Contains(v))
                {
                    var isp = new ListingItemSpecific() {Name = isName, Value = v, IsUsedByVariations = false};
                    listing.ItemSpecifics.Add(isp);
                    isListingChanged = true;
                }
            }
        }

        return isListingChanged;
    }

    /// <summary>
    /// Makes the stored compatibilities match the request list: a request with a positive id that
    /// matches an existing row updates its notes when they differ, any other request inserts a new
    /// row, and existing rows that no request claims are deleted.
    /// </summary>
    private async Task SaveCompatibilitiesAsync(string customerId, long listingId, bool isTemplate, List<CompatibilityRequest>? compatibilityRequests)
    {
        var tasks = new List<Task>();

        var oldCompatibilities = await db.GetListingCompatibilitiesByIdAsync(customerId, listingId, isTemplate).ConfigureAwait(false);
        var tempMap = new Dictionary<long, ListingCompatibility>();
        foreach (var c in oldCompatibilities)
        {
            // Dictionary.Add throws if two stored compatibilities share an id.
            tempMap.Add(c.CompatibilityId, c);
        }

        if (compatibilityRequests?.Count > 0)
        {
            foreach (var cr in compatibilityRequests)
            {
                // The request's IsTemplate is overwritten so inserts and updates use the target's
                // flag, not the one the request came with.
                cr.IsTemplate = isTemplate;
                if (cr.CompatibilityID > 0 && tempMap.ContainsKey(cr.CompatibilityID))
                {
                    var c = tempMap[cr.CompatibilityID];
                    // Removing the matched row from the map keeps it out of the delete pass below,
                    // even when its notes are unchanged.
                    tempMap.Remove(cr.CompatibilityID);
                    if (c.CompatibilityNotes != cr.CompatibilityNotes)
                    {
                        c.CompatibilityNotes = cr.CompatibilityNotes;
                        tasks.Add(db.SaveListingCompatibilityAsync(customerId, c));
                    }
                }
                else
                {
                    var c = new ListingCompatibility()
                            {
                                IsTemplate = isTemplate,
                                ListingId = listingId,
                                CompatibilityId = 0,
                                CompatibilityValues = cr.CompatibilityValues,
                                CompatibilityNotes = cr.CompatibilityNotes
                            };
                    tasks.Add(db.SaveListingCompatibilityAsync(customerId, c));
                }
            }
        }

        // Whatever is left in the map was not claimed by any request and is deleted.
        foreach (var c in tempMap.Values)
        {
            tasks.Add(db.DeleteListingCompatibilitiesAsync(customerId, c));
        }

        // Saves and deletes run concurrently and are awaited together; a failure in any of them
        // surfaces here as an exception.
        await Task.WhenAll(tasks).ConfigureAwait(false);
    }
            
    /// <summary>
    /// Records a user error when ListingId is missing and throws so RunAsync stops. It also throws
    /// if userError was already set before this call.
    /// </summary>
    private void ValidateRequest()
    {
        if (queueMessage.ListingId == null)
        {
            userError = UtilsType.CreateUserError(queueMessage, localizer["Listing Id must be specified"]);
        }

        if (userError != null)
        {
            throw new Exception(localizer["Validation failed"]);
        }
    }   
}
