/*
 * Applies a spreadsheet of edits (CSV or Excel, downloaded from the URL in a queue message) to a
 * customer's existing listings. RunAsync reads the first sheet with its header row and can
 * translate headers through a saved column map. It checks the headers and the row counts, then
 * walks the rows in order. A main row (type M or blank) loads a listing by id or by a unique
 * active SKU and applies its cells; the V and C rows after it add or update variations and
 * compatibilities of that same listing. The listing being built is held in the listing field,
 * together with per-listing lists of variation and compatibility names, and FinalizeListingAsync
 * saves it only when the next main row arrives or the file ends; a failed row sets listing to
 * null, which drops its pending edits. Rejected rows get a reason in an added ErrorMessage column,
 * each such row is copied into the message's error list, and a finally block marks the message
 * completed and sends a summary email.
 */
using ExcelDataReader;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using WLWebApp.Resources;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Keeps all per-run state in fields, so one instance works on one queue message at a time. The
    /// maps filled in RunAsync are read by every row-processing method below. The readonly maps are
    /// only ever added to and never cleared, so their contents from a run stay in place for the
    /// life of the instance.
    /// </summary>
    public class UpdateListingsFromCsv : BaseFunction
    {
        /// <summary>
        /// Descriptor ids that ProcessRowTypeMain puts in a ConditionDescriptorType's Name when a
        /// CD: column's name is professional grader, grade or certification number.
        /// EncodeConditionDescriptorDataOfListing later matches that Name against the descriptor
        /// ids of a category's condition policy.
        /// </summary>
        private const string IdOfProfessionalGrader = "27501";
        private const string IdOfGrade = "27502";
        private const string IdOfCertificationNumber = "27503";
        private const string IdOfCardCondition = "40001"; // ID for "Card Condition" in Vintage trading card condition policy
        /// <summary>
        /// A cell holding this value, compared ignoring case, asks for a field to be cleared rather
        /// than set. A blank cell means leave the field unchanged, because blank cells are skipped
        /// before any assignment is made.
        /// </summary>
        private const string __Delete__ = "__delete__";
        /// <summary>
        /// Name of the column that RunAsync appends to the data table. Row handlers write the
        /// rejection reason into it either by this name or through dcErrorMessage, which refer to
        /// the same column.
        /// </summary>
        private const string ERROR_MESSAGE = "ErrorMessage";

        /// <summary>
        /// Property metadata for the customer, loaded once per run. It supplies the Excel header
        /// aliases of each Listing property and, through AvailableValues, the name-to-id lists that
        /// resolve description templates, storage locations, consignors, consignor policies and
        /// business profiles.
        /// </summary>
        private List<ColumnProperty> columnProperties;

        /// <summary>
        /// Set when the message names a CSV map that exists; from then on every header lookup
        /// passes through the map dictionaries below.
        /// </summary>
        private bool isMappingInUse = false;
        /// <summary>
        /// Public properties of Listing, read once by reflection so ProcessRowTypeMain can assign a
        /// cell to the property named by mapOfPropertyNameByExcelColumnName.
        /// </summary>
        private PropertyInfo[] properties;
        /// <summary>
        /// Lower-cased headers of the sheet, including the appended ErrorMessage column. Every row
        /// handler iterates this same set, so the order in which V:Name values are read in a V row
        /// matches the order in which the names were read from the main row.
        /// </summary>
        private HashSet<string> columnNamesInExcelLower;
        /// <summary>
        /// Maps a lower-cased header to the header as written in the file; it is needed because
        /// DataRow cells are read by the real column name.
        /// </summary>
        private Dictionary<string, string> mpaOfRealColumnNameInExcelByItsLowerCaseName;
        /// <summary>
        /// Maps each lower-cased alias taken from ColumnProperty.ExcelColumnName to a Listing
        /// property name.
        /// </summary>
        private readonly Dictionary<string, string> mapOfPropertyNameByExcelColumnName = new Dictionary<string, string>();
        /// <summary>
        /// Filled from the named map: internal name, lower-cased, to file header, lower-cased. It
        /// is used to find which file column holds a known column such as the listing id, a
        /// mandatory column or a shipping cost.
        /// </summary>
        private readonly Dictionary<string, string> mapOfExcelColumnNameLowerByInternalNameLower = new Dictionary<string, string>();
        /// <summary>
        /// File header, lower-cased, to internal name, lower-cased; used while walking the file's
        /// columns to learn what each column means.
        /// </summary>
        private readonly Dictionary<string, string> mapOfInternalNameLowerByExcelColumnNameLower = new Dictionary<string, string>();
        /// <summary>
        /// File header, lower-cased, to the internal name in its stored case; only the IS: branch
        /// reads it, so item specific names keep their stored case.
        /// </summary>
        private readonly Dictionary<string, string> mapOfInternalNameByExcelColumnNameLower = new Dictionary<string, string>();
        /// <summary>
        /// The appended error column; it is created before any row is read, so every row handler
        /// can write to it.
        /// </summary>
        private System.Data.DataColumn dcErrorMessage;
        /// <summary>
        /// Columns that each main row must fill. They are checked once against the headers and
        /// again for each main row by ConfirmAllMandatoryColumnValuesAreSpecified.
        /// </summary>
        private List<string> mandatoryColumns;
        /// <summary>
        /// The listing being edited. A main row sets it, the V and C rows that follow extend it,
        /// and FinalizeListingAsync saves it. It goes back to null after the save or when any of
        /// its rows fails, and while it is null the loop skips V and C rows until the next main
        /// row.
        /// </summary>
        private Listing listing = null;
        /// <summary>
        /// Variation names from the current main row's V:Name columns. They are cleared at each
        /// main row, and a V row's values are paired with them by position.
        /// </summary>
        private List<string> VariationNames = null;
        /// <summary>
        /// Values from the current V row's V:Name columns, cleared before each V row is read.
        /// </summary>
        private List<string> VariationValues = null;
        /// <summary>
        /// Maps a CP:Name column (internal name, lower-cased) to the compatibility search name
        /// given in the main row. ProcessRowTypeCompatibilityAsync rewrites each value to the
        /// search name in its stored form.
        /// </summary>
        private Dictionary<string, string> mapOfSearchNameByInternalColumnNameLower = null;
        /// <summary>
        /// Search name to value for the C row being read; it is rebuilt for every C row.
        /// </summary>
        private Dictionary<string, string> mapOfCompatibilityValueBySearchName = null;
        /// <summary>
        /// Compatibilities gathered from all C rows of the current listing. When the list is not
        /// empty, FinalizeListingAsync replaces the listing's stored compatibilities with it.
        /// </summary>
        private List<ListingCompatibility> ListingCompatibilities = null;
        /// <summary>
        /// Scratch map that FinalizeListingAsync uses to collect the distinct values of each
        /// variation name.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> variationValuesByName = new Dictionary<string, HashSet<string>>();
        private readonly List<long> activeListingsModified = new List<long>();

        /// <summary>
        /// The customer's user-managed folders for the listing or template view, loaded once per
        /// run; FolderName cells are matched against their titles.
        /// </summary>
        private List<Folder> folders;
        /// <summary>
        /// Folder named in the current main row. It is null when the cell is blank or holds the
        /// delete marker, and FinalizeListingAsync files the listing in this folder.
        /// </summary>
        private string folderName;
        /// <summary>
        /// Condition policies cached under category tree id plus category id, so a category that
        /// has a policy is fetched at most once per run. A category without a policy is not cached
        /// and is queried again for each listing.
        /// </summary>
        private Dictionary<string, WLItemConditionPolicy> mapOfWLItemConditionPolicyByCategoryId = new Dictionary<string, WLItemConditionPolicy>();

        public UpdateListingsFromCsv(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = this.GetLogger<UpdateListingsFromCsv>();
        }

        /// <summary>
        /// Entry point for the raw queue text: logs it, parses the JSON into a QueueMessage and
        /// hands it to the typed overload.
        /// </summary>
        public override async Task RunAsync(string mySbMsg)
        {
            _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

            var qm = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
            await RunAsync(qm).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the whole import for one message. Each early return sets userError to a localized
        /// message, and every one of them happens before any listing is saved. Any exception,
        /// including the one ValidateRequest throws, becomes codingError. The finally block marks
        /// the message completed and emails the counts in every case.
        /// </summary>
        public async Task RunAsync(QueueMessage qm)
        {
            // nbrInFile counts main rows, nbrToSave copies it once the limits pass, and nbrSaved
            // counts calls to FinalizeListingAsync. All three stay 0 when the run stops before the
            // row loop.
            int nbrSaved = 0, nbrToSave = 0, nbrInFile = 0;
            try
            {
                // LoadIt
                await Init(qm).ConfigureAwait(false);
                // When queueMessage is still null after Init, the run stops here.
                if (queueMessage is null) return;
                // Throws when FileURL is blank, so the run goes straight to the catch block.
                ValidateRequest();

                // Column properties must be loaded before the alias map is built from them, and
                // later for the name-to-id lookups and the single-choice defaults.
                columnProperties = await lm.GetListOfAvailablePropertiesAsync(queueMessage.CustomerId, true, true, IsDesktop).ConfigureAwait(false);
                BuildMapOfPropertyNameByExcelColumnName();

                if (!string.IsNullOrWhiteSpace(queueMessage.MapName))
                {
                    // A map name that doesn't resolve ends the run with a user error instead of
                    // falling back to plain headers.
                    var map = await db.GetCSVMapByNameAsync(queueMessage.CustomerId, queueMessage.MapName).ConfigureAwait(false);
                    if (map is null)
                    {
                        var errorMessage = localizer["Specified map name: '{0}' is invalid.", queueMessage.MapName];
                        userError = UtilsType.CreateUserError(queueMessage, errorMessage);
                        return;
                    }
                    isMappingInUse = true;

                    // Each mapped column is stored three ways with lower-cased keys, so header
                    // lookups ignore case. For example, a map entry with internal name 'Title' and
                    // external name 'Item Name' adds title→item name, item name→title and item
                    // name→Title.
                    foreach (var mappedColumn in map.MappedColumns)
                    {
                        mapOfExcelColumnNameLowerByInternalNameLower.Add(mappedColumn.InternalColumnName.ToLowerInvariant(), mappedColumn.ExternalColumnName.ToLowerInvariant());
                        mapOfInternalNameLowerByExcelColumnNameLower.Add(mappedColumn.ExternalColumnName.ToLowerInvariant(), mappedColumn.InternalColumnName.ToLowerInvariant());
                        mapOfInternalNameByExcelColumnNameLower.Add(mappedColumn.ExternalColumnName.ToLowerInvariant(), mappedColumn.InternalColumnName);
                    }
                }

                // ExcelDataReader needs the code-page encodings registered on .NET Core to read
                // older Excel files and CSV text in legacy encodings; the registration runs for
                // every message.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // The whole file is downloaded into memory before it is parsed.
                var ba = await ReadFileFromBlobStorageAsync(queueMessage.FileURL).ConfigureAwait(false);
                // UseHeaderRow makes the first row of each sheet supply the column names, so the
                // rows in the table start at the second row of the file.
                var cfg = new ExcelDataSetConfiguration()
                {
                    ConfigureDataTable = tableReader => new ExcelDataTableConfiguration()
                    {
                        UseHeaderRow = true
                    }
                };

                System.Data.DataSet ds;
                using (var stream = new MemoryStream(ba))
                {
                    // The URL's extension picks the reader: .csv uses the CSV reader and anything
                    // else goes to CreateReader, which detects the Excel format from the stream.
                    if (queueMessage.FileURL.ToLowerInvariant().EndsWith(".csv"))
                    {
                        using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
                        {
                            ds = reader.AsDataSet(cfg);
                        }
                    }
                    else
                    {
                        using (var reader = ExcelReaderFactory.CreateReader(stream))
                        {
                            ds = reader.AsDataSet(cfg);
                        }
                    }
                }

                // A workbook with no sheets yields no tables and ends the run as a user error.
                if (ds is null || ds.Tables is null || ds.Tables.Count == 0)
                {
                    var errorMessage = localizer[$"The uploaded excel file has no data to process"];
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage ?? "");
                    return;
                }
                // Only the first sheet is processed; any other sheets are ignored.
                var dataTable = ds.Tables[0];

                mandatoryColumns = BuildListOfMandatoryColumns();
                var missingColumns = ConfirmAllMandatoryColumnsAreIncluded(mandatoryColumns, dataTable);
                if (missingColumns is not null && missingColumns.Count > 0)
                {
                    var errorMessage = localizer[$"Missing required columns: "] + string.Join(",", missingColumns);
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage ?? "");
                    return;
                }

                // The error column is appended to the file's own table, so each row carries its
                // own rejection reason until the report at the end.
                dcErrorMessage = new System.Data.DataColumn(ERROR_MESSAGE, typeof(string));
                dataTable.Columns.Add(dcErrorMessage);

                var duplicateColumns = new List<string>();
                columnNamesInExcelLower = new HashSet<string>();
                mpaOfRealColumnNameInExcelByItsLowerCaseName = new Dictionary<string, string>();
                // Collects the headers ignoring case. Two headers that differ only in case, for
                // example 'Title' and 'TITLE', count as duplicates, because every later lookup is
                // keyed by the lower-cased name.
                foreach (System.Data.DataColumn c in dataTable.Columns)
                {
                    if (!columnNamesInExcelLower.Contains(c.ColumnName.ToLowerInvariant()))
                    {
                        columnNamesInExcelLower.Add(c.ColumnName.ToLowerInvariant());
                        mpaOfRealColumnNameInExcelByItsLowerCaseName.Add(c.ColumnName.ToLowerInvariant(), c.ColumnName);
                    }
                    else
                    {
                        duplicateColumns.Add(c.ColumnName);
                    }
                }
                // Duplicates end the run before any row is read, since the maps above can hold
                // only one real column per lower-cased name.
                if (duplicateColumns is not null && duplicateColumns.Count > 0)
                {
                    var errorMessage = localizer[$"Duplicate columns found in Excel: "] + string.Join(",", duplicateColumns);
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage ?? "");
                    return;
                }

                // Finds which file columns carry the listing id and the SKU. This check looks only
                // at the headers; each main row must still fill one of the two cells.
                string listingIdColumnName = GetListingIdColumnName();
                string skuColumnName = GetSkuColumnName();
                if (string.IsNullOrWhiteSpace(listingIdColumnName) && string.IsNullOrWhiteSpace(skuColumnName))
                {
                    var errorMessage = localizer[$"Either "] + ExcelColumnNames.ValidListingIdColumnNames[0] + localizer[$" or "] + ExcelColumnNames.ValidSkuColumnNames[0] + localizer[$" must be specified"];
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage ?? "");
                    return;
                }

                var listingType = typeof(Listing);
                properties = listingType.GetProperties();

                VariationNames = new List<string>();
                VariationValues = new List<string>();
                mapOfSearchNameByInternalColumnNameLower = new Dictionary<string, string>();
                mapOfCompatibilityValueBySearchName = new Dictionary<string, string>();
                ListingCompatibilities = new List<ListingCompatibility>();

                // Folders are loaded once for the run, not once per listing.
                folders = await db.GetAllUserManagedFoldersAsync(queueMessage.CustomerId, queueMessage.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView).ConfigureAwait(false);

                // Check App Restrictions
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    // A row with an empty or missing row type counts as a main row, so a file
                    // without a row-type column treats every row as a separate listing.
                    if (IsRowTypeMain(dr))
                    {
                        nbrInFile++;
                    }
                }

                // Trial customers are limited to 10 main rows and every customer to 2000. Either
                // limit rejects the whole file before any listing is changed; for example, a trial
                // file with 11 main rows is rejected whatever number of V or C rows it has.
                if (nbrInFile > 10 && queueMessage.IsCustomerInTrialPeriod)
                {
                    string errorMessage = GetTrialPeriodLimitExceededMessage();
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage);
                    return;
                }

                if (nbrInFile > 2000)
                {
                    var errorMessage = localizer["The uploaded excel file has {0} listings. Max allowed is 2000 listings per file.", nbrInFile];
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage);
                    return;
                }

                nbrToSave = nbrInFile;

                // Second pass. Each main row first saves the listing built from the previous main
                // row and its V and C rows, then loads its own listing. The last listing is saved
                // after the loop.
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    if (IsRowTypeMain(dr))
                    {
                        if (listing != null)
                        {
                            // Saving here is safe because all V and C rows of the previous listing
                            // have been read by now.
                            await FinalizeListingAsync().ConfigureAwait(false);
                            nbrSaved++;
                            Console.WriteLine($"Function:  {nameof(UpdateListingsFromCsv)}, # saved: {nbrSaved}/{nbrToSave} for CustomerId: {queueMessage.CustomerId}");
                            listing = null;
                        }

                        // With a map in use, the id column name is looked up as a map key and,
                        // when found, replaced by the mapped file header.
                        if (isMappingInUse && !string.IsNullOrWhiteSpace(listingIdColumnName) && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(listingIdColumnName.ToLowerInvariant()))
                        {
                            listingIdColumnName = mapOfExcelColumnNameLowerByInternalNameLower[listingIdColumnName.ToLowerInvariant()];
                        }

                        string listingIdStr = null, sku = null;
                        // The listing id takes priority: the SKU is read only when the id cell is
                        // blank or the file has no id column.
                        if (!string.IsNullOrWhiteSpace(listingIdColumnName) && dataTable.Columns.Contains(listingIdColumnName))
                        {
                            listingIdStr = Convert.ToString(dr[listingIdColumnName]);
                        }
                        if (string.IsNullOrWhiteSpace(listingIdStr) && !string.IsNullOrWhiteSpace(skuColumnName) && dataTable.Columns.Contains(skuColumnName))
                        {
                            sku = Convert.ToString(dr[skuColumnName]);
                        }
                        if (string.IsNullOrWhiteSpace(listingIdStr) && string.IsNullOrWhiteSpace(sku))
                        {
                            dr[dcErrorMessage] = localizer[$"Value for at least one of {listingIdColumnName} or {skuColumnName} must be specified"];
                            continue;
                        }

                        long listingId = 0;
                        // The SKU lookup considers only active listings, and the SKU must match
                        // exactly one of them; zero or several matches reject the row.
                        if (string.IsNullOrWhiteSpace(listingIdStr))
                        {
                            // must be an active listing
                            var listings = await db.GetListingsBySku(queueMessage.CustomerId, ListingStatusCodeType.Active.ToString(), sku).ConfigureAwait(false);
                            if (listings is null || listings.Count == 0)
                            {
                                dr[dcErrorMessage] = localizer[$"No active listing exist for the specified Sku"];
                                continue;
                            }
                            else if (listings.Count > 1)
                            {
                                dr[dcErrorMessage] = localizer[$"{listings.Count} active listings exist for the specified Sku"];
                                continue;
                            }
                            listing = listings[0];
                            listingId = listing.ListingId;
                        }
                        else
                        {
                            // A non-numeric id rejects the row. For example, '12A' fails, while
                            // '123' is loaded by id, and as a template when the message is for
                            // templates.
                            if (!long.TryParse(listingIdStr, out listingId))
                            {
                                dr[ERROR_MESSAGE] = localizer[$"Listing Id value must be numeric"];
                                continue;
                            }

                            listing = await db.GetListingByIdAsync(queueMessage.CustomerId, listingId, queueMessage.IsTemplate, null, null, null, true).ConfigureAwait(false);
                        }

                        // Covers an id that doesn't exist for this customer.
                        if (listing is null)
                        {
                            dr[dcErrorMessage] = localizer[$"No such Listing"];
                            continue;
                        }

                        // The per-listing name lists are reset before the main row is read, so the
                        // V and C rows that follow see only this listing's names.
                        VariationNames.Clear();
                        mapOfSearchNameByInternalColumnNameLower.Clear();
                        mapOfCompatibilityValueBySearchName.Clear();
                        ListingCompatibilities.Clear();

                        // A false return means the row already holds its reason. The loaded
                        // listing is dropped unsaved, and the V and C rows after it are skipped
                        // because listing is null.
                        if (!ProcessRowTypeMain(dr))
                        {
                            // an error has occurred..
                            listing = null;
                            continue;
                        }
                    }

                    // V and C rows apply only while a listing is pending; after a failed or
                    // missing main row they are ignored and get no error of their own. A row of
                    // any type other than M, blank, V or C matches no branch and is ignored as
                    // well.
                    if (listing != null)
                    {
                        if (IsRowTypeVariation(dr))
                        {
                            VariationValues.Clear();

                            // A failed V row drops the whole pending listing, including the main
                            // row's edits, so none of that listing is saved.
                            if (!ProcessRowTypeVariation(dr))
                            {
                                // an error has occurred..
                                listing = null;
                            }
                        }
                        else if (IsRowTypeCompatibility(dr))
                        {
                            // One C row can expand into many compatibilities; they accumulate in
                            // ListingCompatibilities until the listing is saved.
                            var ret = await ProcessRowTypeCompatibilityAsync(dr, listing).ConfigureAwait(false);
                            bool processed = ret.Item1;
                            List<ListingCompatibility> listingCompatibilities = ret.Item2;
                            // A failed C row drops the pending listing in the same way as a failed
                            // V row.
                            if (!processed || listingCompatibilities is null)
                            {
                                // an error has occurred..
                                listing = null;
                            }
                            else
                            {
                                ListingCompatibilities.AddRange(listingCompatibilities);
                            }
                        }
                    }

                }

                // Saves the last pending listing; FinalizeListingAsync returns at once when that
                // listing was dropped.
                await FinalizeListingAsync().ConfigureAwait(false);
                nbrSaved++;

                // Clears earlier errors in the message so that the list holds only this file's row
                // errors.
                queueMessage.Errors.Clear();
                // Rows rejected above hold the reason in the ErrorMessage column. Each is reported
                // (rows numbered from 1, the header not counted), so the run ends with errors.
                int rowNbr = 0;
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    rowNbr++;
                    if (!string.IsNullOrWhiteSpace(dr[dcErrorMessage] as string))
                    {
                        queueMessage.Errors.Add($"Row #: {rowNbr}, error: {dr[dcErrorMessage]}");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from parsing, a lookup or a save, stops the remaining
                // rows; listings saved before it stay saved.
                codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
            }
            finally
            {
                // Runs after success, after a user error and after an exception alike, including
                // all the early returns above.
                await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);
                await UtilsType.SendCreateOrUpdateListingsFromCSVProcessedEmailToSupport(queueMessage, nbrSaved, nbrToSave, nbrToSave).ConfigureAwait(false);
            }
            return;

        }

        /// <summary>
        /// Fills the derived fields of the pending listing, saves it with its compatibilities and
        /// folder, and queues a submit message when the listing is active. It reads the listing
        /// field and the per-listing lists, so it must run before the next main row resets them.
        /// </summary>
        private async Task FinalizeListingAsync()
        {
            // Weight is split into a major unit and a remainder: 1000 grams to the kilogram for
            // metric, and 16 ounces to the pound otherwise.
            int decToWholeConversionFactorMetric = 1000;
            int decToWholeConversionFactorImperial = 16;

            if (listing is null) return;

            // NumVariations follows the current variation list. NumCompatibilities changes only
            // when C rows supplied compatibilities; without them the stored count is kept.
            listing.NumVariations = listing.Variations is null ? 0 : listing.Variations.Count;
            listing.NumCompatibilities = ListingCompatibilities is null || ListingCompatibilities.Count == 0 ? listing.NumCompatibilities : ListingCompatibilities.Count;

            // Any measurement system other than Metric, including none at all, uses ounces.
            if (listing.MeasurementSystem == MeasurementSystemCodeType.Metric.ToString())
            {
                if (listing.WeightInGrams is not null)
                {
                    // For example, 2500 g gives WeightMajor 2 and WeightMinor 500, and 800 g gives
                    // 0 and 800.
                    listing.WeightMajor = (listing.WeightInGrams >= decToWholeConversionFactorMetric) ? (int)(listing.WeightInGrams / decToWholeConversionFactorMetric) : 0;
                    listing.WeightMinor = listing.WeightInGrams - (listing.WeightMajor * decToWholeConversionFactorMetric);
                }
            }
            else
            {
                if (listing.WeightInOunces is not null)
                {
                    // For example, 40 oz gives WeightMajor 2 and WeightMinor 8, and 12 oz gives 0
                    // and 12.
                    listing.WeightMajor = (listing.WeightInOunces >= decToWholeConversionFactorImperial) ? (int)(listing.WeightInOunces / decToWholeConversionFactorImperial) : 0;
                    listing.WeightMinor = listing.WeightInOunces - (listing.WeightMajor * decToWholeConversionFactorImperial);
                }
            }

            // The condition policy is looked up only when the site parses as a SiteCodeType and a
            // primary category is set. The cache key joins the category tree of the site's
            // marketplace to the category id, so tree T and category 123 give 'T_123'.
            if (!string.IsNullOrWhiteSpace(listing.Site) && !string.IsNullOrWhiteSpace(listing.PrimaryCategoryId) && Enum.TryParse<SiteCodeType>(listing.Site, out var site))
            {
                WLItemConditionPolicy wlItemConditionPolicy = null;
                string ebayCategoryTreeId = eBayAPIManagerType.GetDefaultCategoryTreeIdForMarketplaceId(eBayAPIManagerType.GetMarketplaceIdFromSiteCode(site));
                var keyForConditionPolicy = ebayCategoryTreeId + "_" + listing.PrimaryCategoryId;
                if (!mapOfWLItemConditionPolicyByCategoryId.TryGetValue(keyForConditionPolicy, out wlItemConditionPolicy))
                {
                    // Only a policy that was found is cached.
                    wlItemConditionPolicy = await db.GetWLItemConditionPolicyForCategoryAsync(ebayCategoryTreeId, listing.PrimaryCategoryId).ConfigureAwait(false);
                    if (wlItemConditionPolicy != null)
                    {
                        mapOfWLItemConditionPolicyByCategoryId.Add(keyForConditionPolicy, wlItemConditionPolicy);
                    }
                }

                if (wlItemConditionPolicy != null)
                {
                    // Translates the listing's condition descriptor values from the file's text
                    // into the value ids that the policy uses.
                    EncodeConditionDescriptorDataOfListing(listing, wlItemConditionPolicy);
                }
            }


            // When the 'M' row declared variation names, rebuilds the name-to-distinct-values sets
            // from every variation of the listing: the stored ones and those its 'V' rows added or
            // changed. Each rebuilt name replaces the listing's stored entry for that name.
            variationValuesByName.Clear();
            foreach (var variationNameAndValue in VariationNames.Count == 0 ? Enumerable.Empty<NameAndValue>() : listing.Variations.SelectMany(v => v.NamesAndValues))
            {
                var variationName = variationNameAndValue.Name;
                var variationValue = variationNameAndValue.Value;
                // Collects each value once per name. For example, variations Red/M, Red/L and
                // Blue/M give Color → {Red, Blue} and Size → {M, L}.
                if (variationValuesByName.ContainsKey(variationName))
                {
                    if (!variationValuesByName[variationName].Contains(variationValue))
                    {
                        variationValuesByName[variationName].Add(variationValue);
                    }
                }
                else
                {
                    variationValuesByName.Add(variationName, new HashSet<string>() { variationValue });
                }
            }

            foreach (var variationName in variationValuesByName.Keys)
            {
                var namesAndValuesForSelectedVariations = new NameAndValues()
                {
                    Name = variationName,
                    Values = new List<string>(variationValuesByName[variationName])
                };

                // Removing before adding keeps one entry per name; any name not rebuilt here keeps
                // its stored values.
                listing.ValuesSelectedForEachVariationName.RemoveAll(n => n.Name == variationName);
                listing.ValuesSelectedForEachVariationName.Add(namesAndValuesForSelectedVariations);
            }

            // Variations added by V rows have VariationId 0, and here they get ids after the
            // largest existing positive id, in list order. For example, with stored ids 3 and 7,
            // two new variations get 8 and 9; with no stored ids the new ones start at 1.
            if (listing.Variations != null)
            {
                long maxVariationId = 0;
                foreach (var v in listing.Variations)
                {
                    if (v.VariationId > 0 && maxVariationId < v.VariationId)
                    {
                        maxVariationId = v.VariationId;
                    }
                }
                maxVariationId = maxVariationId + 1;
                foreach (var v in listing.Variations)
                {
                    if (v.VariationId == 0)
                    {
                        v.VariationId = maxVariationId++;
                    }
                }
            }

            // The folder entry is saved before the listing itself. A folder title that matches
            // none of the loaded folders is ignored.
            if (!string.IsNullOrWhiteSpace(folderName))
            {
                await ProcessFolderName(folderName, listing).ConfigureAwait(false);
            }

            if (listing.ListingStatus == ListingStatusCodeType.Active.ToString())
            {
                listing.IsLocallyEdited = true; // needed when updating XML for ReviseFixedPriceItem
            }

            // ListingCompatibilities is created once per run and only cleared, so it is never null
            // at this point. When this listing had 'C' rows, this branch replaces the stored
            // compatibilities with the ones gathered from them. Without 'C' rows the stored list
            // is kept.
            if (ListingCompatibilities != null && ListingCompatibilities.Count > 0)
            {
                // The listing is saved first and its stored compatibilities are read afterwards.
                // The deletion of each stored one and the save of each new one are then started
                // together and awaited as one group.
                await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);

                var saveCompatibilitiesTasks = new List<Task>();

                var compList = await db.GetListingCompatibilitiesByIdAsync(queueMessage.CustomerId, listing.ListingId, listing.IsTemplate).ConfigureAwait(false);
                foreach (var l in compList)
                {
                    saveCompatibilitiesTasks.Add(db.DeleteListingCompatibilitiesAsync(queueMessage.CustomerId, l));
                }
                foreach (var l in ListingCompatibilities)
                {
                    // Each new compatibility takes the listing's id before it is saved.
                    l.ListingId = listing.ListingId;
                    saveCompatibilitiesTasks.Add(db.SaveListingCompatibilityAsync(queueMessage.CustomerId, l));
                }

                await Task.WhenAll(saveCompatibilitiesTasks).ConfigureAwait(false);
            }
            else
            {
                await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
            }

            // Only active listings are queued for submission, and only after they are saved. The
            // child message points back to this message and is marked as not started by the user.
            if (listing.ListingStatus == ListingStatusCodeType.Active.ToString())
            {
                try
                {
                    QueueMessage submitQueueMessage = new QueueMessage(queueMessage.CustomerId, queueMessage.RunTimeEnvironment, MessageTypeEnum.SubmitListing)
                    {
                        ParentMessageId = queueMessage.id,
                        ListingId = listing.ListingId,
                        IsTemplate = queueMessage.IsTemplate,
                        IsUserInitiated = false
                    };
                    await db.SaveAndSendMessage(submitQueueMessage).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    // A failed submit is recorded as codingError but does not stop the import; the
                    // listings after it are still processed.
                    codingError = await HandleException(queueMessage, e).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Rewrites the text the file gave for each condition descriptor into the value id the
        /// policy uses, in place on listing.ConditionDescriptors. It first finds the policy
        /// condition whose id or description equals listing.ConditionId, and sets ConditionId to
        /// that condition's id. A listing with no descriptors, or with no matching condition, is
        /// left unchanged.
        /// </summary>
        private static void EncodeConditionDescriptorDataOfListing(Listing listing, WLItemConditionPolicy wlItemConditionPolicy)
        {
            if (listing.ConditionDescriptors is null || listing.ConditionDescriptors.Length == 0) return;

            foreach (var ic in wlItemConditionPolicy.ItemConditions)
            {
                // The file may give the condition either as its id or as its description; both
                // select the same policy entry.
                if (ic.ConditionId == listing.ConditionId || ic.ConditionDescription == listing.ConditionId)
                {
                    listing.ConditionId = ic.ConditionId; // for cases where the value in file may be the ConditionDescription rather than ConditionId
                    foreach (var conditionDescriptor in listing.ConditionDescriptors)
                    {
                        // Descriptors without a value are skipped, such as certification number,
                        // which carries its text in AdditionalInfo.
                        if (conditionDescriptor.Value is null || conditionDescriptor.Value.Length == 0) continue;
                        foreach (var wlInventoryConditionDescriptor in ic.ConditionDescriptors)
                        {
                            // Only the first value of each descriptor is translated.
                            if (conditionDescriptor.Name == wlInventoryConditionDescriptor.ConditionDescriptorId)
                            {
                                // eBay has changed Condition Descriptor Values Ids to UUIds
                                bool matchFound = false;
                                // An exact match on the value name is tried first.
                                foreach (var cdv in wlInventoryConditionDescriptor.ConditionDescriptorValues)
                                {
                                    if (conditionDescriptor.Value[0] == cdv.ConditionDescriptorValueName) // standard case
                                    {
                                        matchFound = true;
                                        conditionDescriptor.Value[0] = cdv.ConditionDescriptorValueId;
                                        break;
                                    }
                                }
                                if (matchFound) break;

                                // Failing that, the first value name that starts with the supplied
                                // text, or ends with that text in parentheses, is used. For
                                // example, '10' matches '10 (GEM MT)' by its start, and 'GEM MT'
                                // matches it by its '(GEM MT)' ending. Policy order decides ties,
                                // so a short input such as '1' takes the first name beginning with
                                // 1. When nothing matches, the text stays as it is.
                                var descriptorValueSupplied = conditionDescriptor.Value[0];
                                var bareCode = $"({conditionDescriptor.Value[0]})";
                                foreach (var cdv in wlInventoryConditionDescriptor.ConditionDescriptorValues)
                                {
                                    if (cdv.ConditionDescriptorValueName.StartsWith(descriptorValueSupplied) ||
                                        cdv.ConditionDescriptorValueName.EndsWith(bareCode)) // eBay default grade is '10 (GEM MT)' and user could just input '10'
                                    {
                                        conditionDescriptor.Value[0] = cdv.ConditionDescriptorValueId;
                                        break;
                                    }
                                }
                                break; // from loop ConditionDescriptors of this item condition
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the header, in its real case, of the first listing-id column candidate from
        /// ExcelColumnNames that the file has, translating each candidate through the map when one
        /// is in use; returns null when no candidate is present. A candidate found as 'LISTING ID'
        /// in the file comes back as 'LISTING ID', not in the candidate's own case.
        /// </summary>
        private string GetListingIdColumnName()
        {
            string columnName = null;
            foreach (var externalColumnName in ExcelColumnNames.ValidListingIdColumnNames)
            {
                var internalColumnNameLower = externalColumnName.ToLowerInvariant();
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(internalColumnNameLower))
                {
                    internalColumnNameLower = mapOfExcelColumnNameLowerByInternalNameLower[internalColumnNameLower];
                }
                if (columnNamesInExcelLower.Contains(internalColumnNameLower))
                {
                    columnName = internalColumnNameLower;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(columnName)) return null;

            return mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
        }

        /// <summary>
        /// Same search as GetListingIdColumnName, over the SKU column candidates.
        /// </summary>
        private string GetSkuColumnName()
        {
            string columnName = null;
            foreach (var externalColumnName in ExcelColumnNames.ValidSkuColumnNames)
            {
                var internalColumnNameLower = externalColumnName.ToLowerInvariant();
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(internalColumnNameLower))
                {
                    internalColumnNameLower = mapOfExcelColumnNameLowerByInternalNameLower[internalColumnNameLower];
                }
                if (columnNamesInExcelLower.Contains(internalColumnNameLower))
                {
                    columnName = internalColumnNameLower;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(columnName)) return null;

            return mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
        }

        /// <summary>
        /// Reads the row type from the first row-type column the file has; a blank value or 'M' in
        /// any case makes a main row. The V and C checks below use the same lookup, so a row with
        /// any other type matches none of the three.
        /// </summary>
        private bool IsRowTypeMain(System.Data.DataRow dr)
        {
            string rowType = null;
            foreach (var c in ExcelColumnNames.ColumnNameRowTypes)
            {
                if (columnNamesInExcelLower.Contains(c.ToLowerInvariant()))
                {
                    // A cell that is not a string reads as null through 'as string', so it counts
                    // as blank and the row is treated as a main row.
                    rowType = dr[c] as string;
                    break;
                }
            }
            if (string.IsNullOrWhiteSpace(rowType) || rowType.Equals("m", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private bool IsRowTypeVariation(System.Data.DataRow dr)
        {
            string rowType = null;
            foreach (var c in ExcelColumnNames.ColumnNameRowTypes)
            {
                if (columnNamesInExcelLower.Contains(c.ToLowerInvariant()))
                {
                    rowType = dr[c] as string;
                    break;
                }
            }
            if (!string.IsNullOrWhiteSpace(rowType) && rowType.Equals("v", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private bool IsRowTypeCompatibility(System.Data.DataRow dr)
        {
            string rowType = null;
            foreach (var c in ExcelColumnNames.ColumnNameRowTypes)
            {
                if (columnNamesInExcelLower.Contains(c.ToLowerInvariant()))
                {
                    rowType = dr[c] as string;
                    break;
                }
            }
            if (!string.IsNullOrWhiteSpace(rowType) && rowType.Equals("c", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies one main row's cells to the pending listing and collects this listing's
        /// variation names, compatibility names, folder and template title. Each file column is
        /// resolved to its internal name through the map, then handled by the first rule that fits:
        /// Listing property alias, PictureN, IS:, CD:, V:Name, CP:Name, V:PictureVariationName,
        /// folder, template. It returns false, with a reason on the row, on a bad picture URL or a
        /// missing mandatory value. Other problems leave a reason but still return true, so the
        /// listing is saved.
        /// </summary>
        private bool ProcessRowTypeMain(System.Data.DataRow dr)
        {
            // Reset for each main row so that a previous listing's folder is not reused.
            folderName = null;
            string descriptionTemplateTitle = null;
            Dictionary<string, string[]> conditionDescriptorMap = new Dictionary<string, string[]>();
            // Picture URLs keyed by 1-based sequence, in the order the picture columns are met.
            var pictureMap = new SortedDictionary<int, string>();
            foreach (var internalColumnNameLower in columnNamesInExcelLower)
            {
                var lcInternalColumnNameLower = internalColumnNameLower.ToLowerInvariant();
                // internalColumnNameLower is the file's header in lower case.
                // lcInternalColumnNameLower becomes the mapped internal name, also in lower case,
                // when a map covers the header, and otherwise stays equal to the header.
                if (isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.ContainsKey(internalColumnNameLower.ToLowerInvariant()))
                {
                    lcInternalColumnNameLower = mapOfInternalNameLowerByExcelColumnNameLower[internalColumnNameLower.ToLowerInvariant()];
                }

                // Identity and status columns are never written to the listing.
                if (ExcelColumnNames.IseBayItemIdColumnName(internalColumnNameLower) || ExcelColumnNames.IsListingIdColumnName(internalColumnNameLower) ||
                    ExcelColumnNames.IsListingStatusColumnName(internalColumnNameLower) || ListOfInternalNamesLowerToIgnore().Contains(lcInternalColumnNameLower))
                {
                    continue;
                }

                var realColumnName = mpaOfRealColumnNameInExcelByItsLowerCaseName[internalColumnNameLower];
                string cellValue = null;
                if (dr[realColumnName] != DBNull.Value)
                {
                    cellValue = Convert.ToString(dr[realColumnName]);
                }
                // Blank cells never change the listing.
                if (string.IsNullOrWhiteSpace(cellValue)) continue;

                if (cellValue.StartsWith('`')) // to handle = at start in Excel
                {
                    cellValue = cellValue.TrimStart('`');
                }

                var listingPropertyName = string.Empty;
                // Columns that alias a Listing property are handled here and never reach the
                // prefix rules below.
                if (mapOfPropertyNameByExcelColumnName.ContainsKey(lcInternalColumnNameLower.ToLowerInvariant()))
                {
                    listingPropertyName = mapOfPropertyNameByExcelColumnName[lcInternalColumnNameLower.ToLowerInvariant()];

                    var pInfo = properties.FirstOrDefault(p => p.Name == listingPropertyName);
                    if (pInfo != null)
                    {
                        try
                        {
                            var t = pInfo.PropertyType;
                            // Nullable property types are converted to their underlying type; for
                            // example, the text '5' becomes the int 5 for an int? property.
                            var t3 = IsNullableType(t) ? Nullable.GetUnderlyingType(t) : t;
                            Type tt = t3 ?? t;
                            var v2 = Convert.ChangeType(cellValue, tt);
                            // The delete marker is checked after conversion, so it can clear only
                            // properties whose type accepts the text. For any other type
                            // ChangeType throws, and the row gets the exception message.
                            if (Convert.ToString(cellValue)?.ToLowerInvariant() == __Delete__)
                            {
                                v2 = null;
                            }

                            // Setting the available quantity also recomputes Quantity as available
                            // plus sold; for example, 5 available with 3 sold gives Quantity 8. A
                            // cleared value counts as 0.
                            if (listingPropertyName == "QuantityAvailable")
                            {
                                var qtySold = listing.QuantitySold.GetValueOrDefault();
                                listing.QuantityAvailable = ((int?)v2).GetValueOrDefault();
                                listing.Quantity = listing.QuantityAvailable + qtySold;
                            }
                            else
                            {
                                pInfo.SetValue(listing, v2);
                            }
                        }
                        catch (Exception e)
                        {
                            // A conversion error is recorded on the row, but processing goes on
                            // with the next column, so the row is still applied and saved. A later
                            // error on the same row overwrites this message.
                            dr[dcErrorMessage] = e.Message;
                        }
                    }
                    continue;
                }

                // Each non-blank PictureN cell must be an http or https URL; otherwise the row
                // fails and the listing is dropped.
                if (lcInternalColumnNameLower.StartsWith("Picture", StringComparison.InvariantCultureIgnoreCase))  // must be Picture1, Picture2...
                {
                    var pictureURL = cellValue;
                    if (string.IsNullOrWhiteSpace(pictureURL)) continue; // skip

                    if (!pictureURL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !pictureURL.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        dr[ERROR_MESSAGE] = localizer["Pictures must be http or https URL"];
                        return false;
                    }

                    // Sequence numbers come from the count of pictures met so far, not from the
                    // digit in the header.
                    int picSeqNo = pictureMap.Count + 1;
                    pictureMap.Add(picSeqNo, pictureURL);
                    continue;
                }

                if (lcInternalColumnNameLower.StartsWith("IS:", StringComparison.InvariantCultureIgnoreCase))  // must be IS:...
                {
                    // Uses the real case of the header, or of the internal name a map gives it, for
                    // the name, because item specific names are case-sensitive on eBay.
                    var rcn = mapOfInternalNameByExcelColumnNameLower.ContainsKey(internalColumnNameLower) ? mapOfInternalNameByExcelColumnNameLower[internalColumnNameLower] : realColumnName;
                    // The IS: prefix is cut from the real-case name and the rest is trimmed; for
                    // example, 'IS:Color ' gives 'Color'.
                    var name = rcn.Substring("IS:".Length, rcn.Length - "IS:".Length).Trim(); // not lower cased as eBay is case-sensitive
                    var values = cellValue ?? "";

                    // Every stored specific with this name, compared ignoring case, is removed
                    // first, so the cell replaces all values for the name. The delete marker stops
                    // right after the removal.
                    var itemSpecificsToRemove = new HashSet<ListingItemSpecific>();
                    foreach (var item in listing.ItemSpecifics)
                    {
                        if (item.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) itemSpecificsToRemove.Add(item);
                    }
                    foreach (var item in itemSpecificsToRemove)
                    {
                        listing.ItemSpecifics.Remove(item);
                    }
                    if (values.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase)) continue;

                    // Several values are separated by '|'; each is trimmed and empty pieces are
                    // dropped. For example, 'Red| Blue||' adds Color=Red and Color=Blue.
                    var arr = values.Split('|', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var v in arr)
                    {
                        ListingItemSpecific l = new ListingItemSpecific()
                        {
                            Name = name,
                            Value = v.Trim()
                        };
                        listing.ItemSpecifics.Add(l);
                    }
                    continue;
                }

                // The CD: name is taken from the lower-cased internal name and matched to a
                // descriptor id after the loop; the cell may hold several values separated by '|'.
                if (lcInternalColumnNameLower.StartsWith("CD:", StringComparison.InvariantCultureIgnoreCase))  // must be CD:...
                {
                    var rcn = lcInternalColumnNameLower;
                    var name = rcn.Substring("CD:".Length, rcn.Length - "CD:".Length);
                    var values = cellValue ?? "";
                    var arr = values.Split('|', StringSplitOptions.RemoveEmptyEntries);
                    conditionDescriptorMap.Add(name, arr);
                    continue;
                }

                // In a main row the V:Name columns hold the variation names. Blank cells are
                // skipped, so the number of names equals the number of non-blank V:Name cells.
                if (lcInternalColumnNameLower.StartsWith("V:Name", StringComparison.InvariantCultureIgnoreCase)) // must be V:Name, V:Name1...
                {
                    var nm = cellValue;
                    if (!string.IsNullOrWhiteSpace(nm))
                    {
                        VariationNames.Add(nm);
                    }
                    continue;
                }

                // CP:Name columns hold compatibility search names, keyed by the internal column
                // name so that C rows read their values from the same columns.
                if (lcInternalColumnNameLower.StartsWith("CP:Name", StringComparison.InvariantCultureIgnoreCase))  // must be CP:Name...
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        mapOfSearchNameByInternalColumnNameLower.Add(lcInternalColumnNameLower, cellValue);
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.StartsWith("V:PictureVariationName", StringComparison.InvariantCultureIgnoreCase))
                {
                    listing.PictureVariationSpecificName = cellValue;
                    continue;
                }

                // The folder is only noted here; FinalizeListingAsync files the listing once the
                // row's V and C rows have been read.
                if (IsFolderName(lcInternalColumnNameLower))
                {
                    folderName = cellValue;
                    if (folderName.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                    {
                        folderName = null; //since the Update process only processes null as not to be updated.
                    }
                    continue;
                }

                // The title is resolved to an AdTemplateId after the loop, and only when the
                // listing has no AdTemplateId.
                if (IsDescriptionTemplateTitle(lcInternalColumnNameLower))
                {
                    descriptionTemplateTitle = cellValue;
                    if (descriptionTemplateTitle.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                    {
                        descriptionTemplateTitle = null; //since the Update process only processes null as not to be updated.
                    }
                    continue;
                }

            }
            // Pictures
            foreach (int key in pictureMap.Keys)
            {
                // Picture N replaces the URL of the listing's Nth picture when there is one;
                // otherwise a new picture numbered after the last is appended. For example, a
                // listing with 2 pictures and 3 picture cells gets pictures 1 and 2 replaced and a
                // third added.
                var pictureURL = pictureMap[key];
                if (key > listing.Pictures.Count)
                {
                    Picture picture = new Picture()
                    {
                        Sno = listing.Pictures.Count + 1,
                        UploadedPath = pictureURL
                    };
                    listing.Pictures.Add(picture);
                }
                else
                {
                    listing.Pictures[key - 1].UploadedPath = pictureURL;
                }
            }
            // The whole picture list, stored pictures included, is then checked: entries whose
            // path is the delete marker are removed, and any other path that is not an http or
            // https URL fails the row.
            var picturesToRemove = new HashSet<Picture>();
            foreach (var p in listing.Pictures)
            {
                if (!string.IsNullOrWhiteSpace(p.UploadedPath))
                {
                    if (p.UploadedPath.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                    {
                        picturesToRemove.Add(p);
                    }
                    else
                    {
                        var pictureURL = p.UploadedPath;
                        if (!pictureURL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !pictureURL.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            dr[ERROR_MESSAGE] = localizer["Pictures must be http or https URL"];
                            return false;
                        }
                    }
                }
            }
            foreach (var p in picturesToRemove)
            {
                listing.Pictures.Remove(p);
            }

            // When no seller account is set and the customer has exactly one to choose from, that
            // one is used; the same rule applies to the site below. Both run before the profile
            // lookups, whose keys include site and seller.
            if (string.IsNullOrWhiteSpace(listing.eBayUserId))
            {
                var columnProperty = columnProperties.FirstOrDefault(cp => cp.PropertyName == "eBayUserId");
                if (columnProperty != null && columnProperty.AvailableValues != null && columnProperty.AvailableValues.Count == 1)
                {
                    listing.eBayUserId = columnProperty.AvailableValues[0].Value;
                }
            }

            if (string.IsNullOrWhiteSpace(listing.Site))
            {
                var columnProperty = columnProperties.FirstOrDefault(cp => cp.PropertyName == "Site");
                if (columnProperty != null && columnProperty.AvailableValues != null && columnProperty.AvailableValues.Count == 1)
                {
                    listing.Site = columnProperty.AvailableValues[0].Value;
                }
            }

            // CD: names are matched, ignoring case, to the four known descriptor ids; any other
            // name is dropped.
            List<ConditionDescriptorType> conditionDescriptors = new List<ConditionDescriptorType>();
            if (conditionDescriptorMap.Count > 0)
            {
                foreach (var key in conditionDescriptorMap.Keys)
                {
                    string nameInSpecs = string.Empty;
                    if (key.Equals("professional grader", StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameInSpecs = IdOfProfessionalGrader;
                    }
                    else if (key.Equals("grade", StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameInSpecs = IdOfGrade;
                    }
                    else if (key.Equals("certification number", StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameInSpecs = IdOfCertificationNumber;
                    }
                    else if (key.Equals("card condition", StringComparison.InvariantCultureIgnoreCase))
                    {
                        nameInSpecs = IdOfCardCondition;
                    }
                    else
                    {
                        nameInSpecs = string.Empty;
                    }

                    if (!string.IsNullOrWhiteSpace(nameInSpecs))
                    {
                        var cd = new ConditionDescriptorType()
                        {
                            Name = nameInSpecs,
                            Value = conditionDescriptorMap[key]
                        };
                        // Certification number is free text, so its first piece goes into
                        // AdditionalInfo and Value is left null.
                        if (nameInSpecs == IdOfCertificationNumber)
                        {
                            cd.Value = null;
                            cd.AdditionalInfo = conditionDescriptorMap[key][0];
                        }
                        conditionDescriptors.Add(cd);
                    }
                }
            }
            // With no recognized CD: column, the listing's descriptors are set to null, so a main
            // row without such columns clears the stored descriptors.
            if (conditionDescriptors.Count > 0)
            {
                listing.ConditionDescriptors = conditionDescriptors.ToArray();
            }
            else
            {
                listing.ConditionDescriptors = null;
            }

            // Mandatory values are checked after the cells are applied; a failure drops the
            // listing without saving it.
            if (!ConfirmAllMandatoryColumnValuesAreSpecified(mandatoryColumns, dr)) return false;

            // A name is resolved to an id only while the id is not set. The template title column
            // is tried before the DescriptionTemplateName property, and a name that matches
            // nothing leaves the id null.
            if (listing.AdTemplateId == null && !string.IsNullOrWhiteSpace(descriptionTemplateTitle))
            {
                ProcessDescriptionTemplateTitle(descriptionTemplateTitle, listing);
            }
            if (listing.AdTemplateId == null && !string.IsNullOrWhiteSpace(listing.DescriptionTemplateName))
            {
                ProcessDescriptionTemplateTitle(listing.DescriptionTemplateName, listing);
            }
            if (listing.StorageLocationId == null && !string.IsNullOrWhiteSpace(listing.StorageLocationName))
            {
                ProcessStorageLocationName(listing.StorageLocationName, listing);
            }
            if (listing.ConsignorId == null && !string.IsNullOrWhiteSpace(listing.ConsignorName))
            {
                ProcessConsignorName(listing.ConsignorName, listing);
            }
            if (listing.ConsignorPolicyId == null && !string.IsNullOrWhiteSpace(listing.ConsignorPolicyName))
            {
                ProcessConsignorPolicyName(listing.ConsignorPolicyName, listing);
            }
            // Profile names resolve through a key built from name, site and seller, so site and
            // seller must already have their final values here.
            if (string.IsNullOrWhiteSpace(listing.PaymentProfileId) && !string.IsNullOrWhiteSpace(listing.PaymentProfileName))
            {
                ProcessPaymentProfile(listing.PaymentProfileName, listing);
            }
            if (string.IsNullOrWhiteSpace(listing.ShippingProfileId) && !string.IsNullOrWhiteSpace(listing.ShippingProfileName))
            {
                ProcessShippingProfile(listing.ShippingProfileName, listing);
            }
            if (string.IsNullOrWhiteSpace(listing.ReturnProfileId) && !string.IsNullOrWhiteSpace(listing.ReturnProfileName))
            {
                ProcessReturnProfile(listing.ReturnProfileName, listing);
            }
            // Shipping cost overrides are applied last; their errors mark the row but do not stop
            // the save.
            ProcessShippingCostOverrides(columnNamesInExcelLower, dr, listing);

            return true;
        }

        /// <summary>
        /// Applies one V row to the pending listing. It reads the row's variation values and V:
        /// fields, reuses the variation with the same names and values or adds a new one, and
        /// updates that variation's fields and pictures. It returns false with a reason on the row
        /// when the main row declared no names, the picture variation name is not among them, a
        /// price or quantity doesn't parse, or the count of values differs from the count of names.
        /// </summary>
        private bool ProcessRowTypeVariation(System.Data.DataRow dr)
        {
            // A V row needs the names declared by its main row.
            if (VariationNames is null || VariationNames.Count == 0)
            {
                dr[ERROR_MESSAGE] = localizer["No Variation Names found in Row Type 'M'"];
                return false;
            }
            // The picture variation name defaults to the first variation name; a name set
            // explicitly must be one of the variation names.
            if (string.IsNullOrWhiteSpace(listing.PictureVariationSpecificName))
            {
                listing.PictureVariationSpecificName = VariationNames[0];
            }
            else if (!VariationNames.Contains(listing.PictureVariationSpecificName))
            {
                dr[ERROR_MESSAGE] = localizer["Picture Variation Name must be one of Variation Names in Row Type 'M'"];
                return false;
            }

            string sku = null, upc = null, isbn = null, ean = null, mpn = null;
            // -1 means 'not given': only a value of 0 or more replaces the stored one, so a
            // negative number in the file also leaves the stored value in place.
            decimal unitPrice = -1, originalRetailPrice = -1;
            int quantity = -1;
            List<Picture> pictures = new List<Picture>();
            foreach (var internalColumnNameLower in columnNamesInExcelLower)
            {
                var lcInternalColumnNameLower = internalColumnNameLower.ToLowerInvariant();
                if (isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.ContainsKey(internalColumnNameLower))
                {
                    lcInternalColumnNameLower = mapOfInternalNameLowerByExcelColumnNameLower[internalColumnNameLower];
                }

                var realColumnName = mpaOfRealColumnNameInExcelByItsLowerCaseName[internalColumnNameLower];
                object valueObject = null;
                string cellValue = null;
                if (dr[realColumnName] != DBNull.Value)
                {
                    valueObject = dr[realColumnName];
                    if (valueObject != null)
                    {
                        cellValue = valueObject.ToString();
                    }
                }

                // In a V row the V:Name columns hold values. The main row and this row both walk
                // columnNamesInExcelLower, so the Nth value read here pairs with the Nth name read
                // there.
                if (lcInternalColumnNameLower.StartsWith("V:Name", StringComparison.InvariantCultureIgnoreCase)) // must be V:Name, V:Name1...
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        VariationValues.Add(cellValue);
                    }
                    continue;
                }

                // Identifier cells are kept only when they are not blank; the delete marker passes
                // through as text and is handled when the fields are set.
                if (lcInternalColumnNameLower.Equals("V:SKU", StringComparison.InvariantCultureIgnoreCase)) // must be V:SKU
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        sku = cellValue;
                    }
                    continue;
                }

                // Prices and quantity are parsed with the current culture's rules, and a value
                // that doesn't parse fails the row.
                if (lcInternalColumnNameLower.Equals("V:Price", StringComparison.InvariantCultureIgnoreCase)) // must be V:Price
                {
                    if (string.IsNullOrWhiteSpace(cellValue)) // no value, not present or empty, then doesn't matter
                    {
                        continue;
                    }
                    if (!decimal.TryParse(cellValue, out unitPrice))
                    {
                        dr[ERROR_MESSAGE] = localizer["Variation Price is invalid in Row Type 'V'"];
                        return false;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:Quantity", StringComparison.InvariantCultureIgnoreCase)) // must be V:Quantity
                {
                    if (string.IsNullOrWhiteSpace(cellValue)) // no value, not present or empty, then doesn't matter
                    {
                        continue;
                    }
                    if (!int.TryParse(cellValue, out quantity))
                    {
                        dr[ERROR_MESSAGE] = localizer["Variation Quantity is invalid in Row Type 'V'"];
                        return false;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:UPC", StringComparison.InvariantCultureIgnoreCase)) // must be V:UPC
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        upc = cellValue;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:ISBN", StringComparison.InvariantCultureIgnoreCase)) // must be V:ISBN
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        isbn = cellValue;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:EAN", StringComparison.InvariantCultureIgnoreCase)) // must be V:EAN
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        ean = cellValue;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:OriginalRetailPrice", StringComparison.InvariantCultureIgnoreCase)) // must be V:OriginalRetailPrice
                {
                    if (string.IsNullOrWhiteSpace(cellValue)) // no value, not present or empty, then doesn't matter
                    {
                        continue;
                    }
                    if (!decimal.TryParse(cellValue, out originalRetailPrice))
                    {
                        return false;
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("V:MPN", StringComparison.InvariantCultureIgnoreCase)) // must be V:MPN
                {
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        mpn = cellValue;
                    }
                    continue;
                }

                // This check comes before the general V:Picture rule because the name also starts
                // with V:Picture.
                if (lcInternalColumnNameLower.StartsWith("V:PictureVariationName", StringComparison.InvariantCultureIgnoreCase))
                {
                    //handled outside
                    continue;
                }

                // Any other V:Picture column adds a picture, numbered in the order the columns are
                // met; each value must be an http or https URL.
                if (lcInternalColumnNameLower.StartsWith("V:Picture", StringComparison.InvariantCultureIgnoreCase))
                {
                    var pictureURL = cellValue;
                    if (!string.IsNullOrWhiteSpace(pictureURL))
                    {
                        if (!pictureURL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !pictureURL.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            dr[ERROR_MESSAGE] = localizer["Variation Pictures must be http or https URL"];
                            return false;
                        }
                        if (!string.IsNullOrWhiteSpace(pictureURL))
                        {
                            Picture lp = new Picture()
                            {
                                Sno = pictures.Count + 1,
                                UploadedPath = pictureURL
                            };
                            pictures.Add(lp);
                        }
                    }
                    continue;
                }
            }

            // For example, names Color and Size need exactly two non-blank value cells.
            if (VariationValues.Count != VariationNames.Count)
            {
                dr[ERROR_MESSAGE] = localizer["Count of Variation Values in Row Type 'V' must be exactly equal to count of Variation Names in Row Type 'M'"];
                return false;
            }

            // Builds the variation's name/value pairs and takes the value of the picture variation
            // name, for example Red when pictures vary by Color and the row has Color=Red.
            var namesAndValues = new List<NameAndValue>();
            var variationSpecificValue = string.Empty;
            for (int i = 0; i < VariationNames.Count; i++)
            {
                NameAndValue lnv = new NameAndValue()
                {
                    Name = VariationNames[i],
                    Value = VariationValues[i]
                };
                namesAndValues.Add(lnv);

                if (VariationNames[i] == listing.PictureVariationSpecificName)
                {
                    variationSpecificValue = VariationValues[i];
                }
            }

            // An existing variation is reused only when its names and values match exactly and in
            // the same order. Otherwise the row adds a new variation with id 0, which gets its id
            // in FinalizeListingAsync.
            var listingVariation = FindMatchingVariation(namesAndValues);
            if (listingVariation is null)
            {
                listingVariation = new ListingVariation();
                listing.Variations.Add(listingVariation);
            }

            // For each identifier, a blank cell keeps the stored value, the delete marker clears
            // it, and any other text replaces it.
            if (!string.IsNullOrWhiteSpace(sku))
            {
                if (sku.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                {
                    listingVariation.SKU = null;
                }
                else
                {
                    listingVariation.SKU = sku;
                }
            }

            if (!string.IsNullOrWhiteSpace(upc))
            {
                if (upc.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                {
                    listingVariation.UPC = null;
                }
                else
                {
                    listingVariation.UPC = upc;
                }
            }

            if (!string.IsNullOrWhiteSpace(isbn))
            {
                if (isbn.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                {
                    listingVariation.ISBN = null;
                }
                else
                {
                    listingVariation.ISBN = isbn;
                }
            }

            if (!string.IsNullOrWhiteSpace(ean))
            {
                if (ean.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                {
                    listingVariation.EAN = null;
                }
                else
                {
                    listingVariation.EAN = ean;
                }
            }

            if (!string.IsNullOrWhiteSpace(mpn))
            {
                if (mpn.Equals(__Delete__, StringComparison.InvariantCultureIgnoreCase))
                {
                    listingVariation.MPN = null;
                }
                else
                {
                    listingVariation.MPN = mpn;
                }
            }
            // Price, quantity and original retail price change only when the row gives them; the
            // names and values are always set.
            listingVariation.StartPrice = unitPrice >= 0 ? unitPrice : listingVariation.StartPrice;
            listingVariation.Quantity = quantity >= 0 ? quantity : listingVariation.Quantity;
            listingVariation.NamesAndValues = namesAndValues;
            listingVariation.OriginalRetailPrice = originalRetailPrice >= 0 ? originalRetailPrice : listingVariation.OriginalRetailPrice;
            // Pictures given in the row replace the listing's pictures for this variation value,
            // for example the Red pictures. With no picture cells, the stored pictures stay.
            if (pictures.Count > 0)
            {
                var lvp = new ListingVariationPicture()
                {
                    VariationSpecificValue = variationSpecificValue,
                    Pictures = pictures
                };

                ListingVariationPicture toRemoveLvp = null;

                // At most one picture set is kept per variation value; the old one is removed
                // before the new one is added.
                foreach (var lvp1 in listing.VariationPictures)
                {
                    if (lvp1.VariationSpecificValue == variationSpecificValue)
                    {
                        toRemoveLvp = lvp1;
                        break;
                    }
                }
                if (toRemoveLvp != null)
                {
                    listing.VariationPictures.Remove(toRemoveLvp);
                }
                listing.VariationPictures.Add(lvp);
            }

            return true;
        }

        /// <summary>
        /// Turns one C row into compatibilities for the pending listing. It checks that the main
        /// row named compatibility columns and that site and primary category are set, finds the
        /// category's vehicle type and its search names, and rewrites the main row's names to their
        /// stored form. It then reads the row's values, checks how many there are, and fetches
        /// every matching compatibility from the database. When no value's name is among the search
        /// names, it keeps the entered values as one compatibility instead. On any failure it
        /// returns false and null with a reason on the row.
        /// </summary>
        private async Task<(bool, List<ListingCompatibility>)> ProcessRowTypeCompatibilityAsync(System.Data.DataRow dr, Listing listing)
        {
            if (mapOfSearchNameByInternalColumnNameLower is null || mapOfSearchNameByInternalColumnNameLower.Count == 0)
            {
                dr[ERROR_MESSAGE] = localizer["No Compatibility Names found in Row Type 'M'"];
                return (false, null);
            }
            // Site and category come from the main row or the stored listing, so a C row needs
            // them set in one of the two.
            if (string.IsNullOrWhiteSpace(listing.Site))
            {
                dr[ERROR_MESSAGE] = localizer["Site must be specified in Row Type 'M'"];
                return (false, null);
            }
            if (string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
            {
                dr[ERROR_MESSAGE] = localizer["Primary category must be specified in Row Type 'M'"];
                return (false, null);
            }

            // A category with no vehicle type cannot hold compatibilities.
            var compatibleVehicleType = await db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(compatibleVehicleType))
            {
                dr[ERROR_MESSAGE] = localizer["Specified Primary category does not support compatibilities"];
                return (false, null);
            }

            var SearchNames = await db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(listing.Site, compatibleVehicleType).ConfigureAwait(false);
            if (SearchNames == null || SearchNames.Count == 0)
            {
                dr[ERROR_MESSAGE] = localizer["No Compatibility search names found for compatible vehicle type"];
                return (false, null);
            }

            // Rewrites each CP:Name to its stored search name: 'ktype' in any case becomes
            // 'KType', and any other name must equal a search name or display name, ignoring case,
            // and is replaced by that search name. The changes stay in the map, so later C rows of
            // the same listing see the stored names.
            foreach (var internalColumnNameLower in mapOfSearchNameByInternalColumnNameLower.Keys)
            {
                string nameInFile = mapOfSearchNameByInternalColumnNameLower[internalColumnNameLower];
                if (string.IsNullOrWhiteSpace(nameInFile)) continue;
                if (nameInFile.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                {
                    mapOfSearchNameByInternalColumnNameLower[internalColumnNameLower] = "KType";
                }
                else
                {
                    var ciInDb = SearchNames.Where(n => n.Name.Equals(nameInFile, StringComparison.InvariantCultureIgnoreCase) ||
                                                       n.DisplayName.Equals(nameInFile, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Name;
                    if (ciInDb is null)
                    {
                        dr[ERROR_MESSAGE] = localizer["Invalid compatibility name for specified category"];
                        return (false, null);
                    }
                    else
                    {
                        if (nameInFile != ciInDb)
                        {
                            mapOfSearchNameByInternalColumnNameLower[internalColumnNameLower] = ciInDb;
                        }
                    }
                }
            }

            string compatibilityNotes = null;
            bool matchingKType = false;
            bool searchNameIsKType = false;
            mapOfCompatibilityValueBySearchName.Clear();
            // Reads this row's values from the same CP:Name columns, keyed by the rewritten search
            // name. CP:Notes gives the notes shared by every compatibility produced from this row.
            foreach (var internalColumnNameLower in columnNamesInExcelLower)
            {
                var lcInternalColumnNameLower = internalColumnNameLower.ToLowerInvariant();
                if (isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.ContainsKey(internalColumnNameLower))
                {
                    lcInternalColumnNameLower = mapOfInternalNameLowerByExcelColumnNameLower[internalColumnNameLower];
                }

                var realColumnName = mpaOfRealColumnNameInExcelByItsLowerCaseName[internalColumnNameLower];
                object valueObject = null;
                string cellValue = null;
                if (dr[realColumnName] != DBNull.Value)
                {
                    valueObject = dr[realColumnName];
                    if (valueObject != null)
                    {
                        cellValue = valueObject.ToString();
                    }
                }

                if (lcInternalColumnNameLower.StartsWith("CP:Name", StringComparison.InvariantCultureIgnoreCase)) // must be CP:Name
                {
                    // searchNameForValue must be present in mapOfSearchNameByInternalColumnNameLower
                    if (mapOfSearchNameByInternalColumnNameLower.ContainsKey(lcInternalColumnNameLower))
                    {
                        var searchName = mapOfSearchNameByInternalColumnNameLower[lcInternalColumnNameLower];
                        // matchingKType records that a KType column exists; searchNameIsKType
                        // records that it has a value in this row.
                        if (searchName.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                        {
                            matchingKType = true;
                        }
                        if (!string.IsNullOrWhiteSpace(cellValue))
                        {
                            if (searchName.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                            {
                                searchNameIsKType = true;
                            }
                            mapOfCompatibilityValueBySearchName.Add(searchName, cellValue);
                        }
                    }
                    continue;
                }

                if (lcInternalColumnNameLower.Equals("CP:Notes", StringComparison.InvariantCultureIgnoreCase)) // must be CP:Notes
                {
                    compatibilityNotes = cellValue;
                    continue;
                }
            }

            // Count rules: a KType value must be the only value in the row. A KType column left
            // blank excuses one name, so every other name needs a value. Without KType, every name
            // needs a value. For example, names Make, Model, Year and KType with KType blank need
            // exactly 3 values.
            if (searchNameIsKType)
            {
                if (mapOfCompatibilityValueBySearchName.Count != 1)
                {
                    dr[ERROR_MESSAGE] = localizer["When entering KType, specify value ONLY for KType in Row Type 'C'"];
                    return (false, null);
                }
            }
            else if (matchingKType)
            {
                if (mapOfCompatibilityValueBySearchName.Count != mapOfSearchNameByInternalColumnNameLower.Count - 1)
                {
                    dr[ERROR_MESSAGE] = localizer["Count of Compatibility Values in Row Type 'C' must be exactly equal to count of Compatibility Names (ignoring name 'KType') in Row Type 'M'"];
                    return (false, null);
                }
            }
            else
            {
                if (mapOfCompatibilityValueBySearchName.Count != mapOfSearchNameByInternalColumnNameLower.Count)
                {
                    dr[ERROR_MESSAGE] = localizer["Count of Compatibility Values in Row Type 'C' must be exactly equal to count of Compatibility Names in Row Type 'M'"];
                    return (false, null);
                }
            }

            // convert map to a list of NameAndValue
            var reqCompatibility = new List<NameAndValue>();
            // Lists the values in the order of the main row's names, leaving out names without a
            // value.
            foreach (var internalColumnNameLower in mapOfSearchNameByInternalColumnNameLower.Keys)
            {
                var searchName = mapOfSearchNameByInternalColumnNameLower[internalColumnNameLower];
                if (mapOfCompatibilityValueBySearchName.ContainsKey(searchName))
                {
                    NameAndValue nv = new NameAndValue()
                    {
                        Name = searchName,
                        Value = mapOfCompatibilityValueBySearchName[searchName]
                    };
                    reqCompatibility.Add(nv);
                }
            }

            // The request carries site and vehicle type; the value slots are filled below.
            var compatibilityRequest = new eBayCompatibilityRequest()
            {
                SiteId = listing.Site,
                CompatibleVehicleType = compatibleVehicleType
            };

            // Each value whose name equals a search name or display name goes into the request
            // slot that the name's display sequence maps to for this vehicle type; slots no name
            // maps to stay unset.
            bool atLeastOnePropertyValueFound = false;
            foreach (var nav in reqCompatibility)
            {
                foreach (var searchName in SearchNames)
                {
                    if (nav.Name == searchName.Name || nav.Name == searchName.DisplayName)
                    {
                        atLeastOnePropertyValueFound = true;
                        int propertyValueIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(searchName.DisplaySequence, compatibleVehicleType);
                        if (propertyValueIndex == 1) compatibilityRequest.PropertyValues1 = new string[] { nav.Value };
                        else if (propertyValueIndex == 2) compatibilityRequest.PropertyValues2 = new string[] { nav.Value };
                        else if (propertyValueIndex == 3) compatibilityRequest.PropertyValues3 = new string[] { nav.Value };
                        else if (propertyValueIndex == 4) compatibilityRequest.PropertyValues4 = new string[] { nav.Value };
                        else if (propertyValueIndex == 5) compatibilityRequest.PropertyValues5 = new string[] { nav.Value };
                        else if (propertyValueIndex == 6) compatibilityRequest.PropertyValues6 = new string[] { nav.Value };
                        else if (propertyValueIndex == 7) compatibilityRequest.PropertyValues7 = new string[] { nav.Value };
                        else if (propertyValueIndex == 8) compatibilityRequest.PropertyValues8 = new string[] { nav.Value };
                        else if (propertyValueIndex == 9) compatibilityRequest.PropertyValues9 = new string[] { nav.Value };
                        else if (propertyValueIndex == 10) compatibilityRequest.PropertyValues10 = new string[] { nav.Value };
                    }
                }
            }

            List<ListingCompatibility> listingCompatibilities = new List<ListingCompatibility>();
            // When at least one value hit a search name, each compatibility the database returns
            // for the filled slots becomes one ListingCompatibility. Its names are rebuilt by
            // mapping each slot index back to a display sequence and then to a search name.
            if (atLeastOnePropertyValueFound)
            {
                var compatibilityValues = await db.GetAllCompatibilitiesForVehicleType(compatibilityRequest.SiteId, compatibilityRequest.CompatibleVehicleType,
                                                                                 compatibilityRequest.PropertyValues1, compatibilityRequest.PropertyValues2, compatibilityRequest.PropertyValues3, compatibilityRequest.PropertyValues4,
                                                                                 compatibilityRequest.PropertyValues5, compatibilityRequest.PropertyValues6, compatibilityRequest.PropertyValues7, compatibilityRequest.PropertyValues8,
                                                                                 compatibilityRequest.PropertyValues9, compatibilityRequest.PropertyValues10).ConfigureAwait(false);

                foreach (var cv in compatibilityValues)
                {
                    var compatibilityValuesForThisItem = new List<NameAndValue>();
                    int displaySequence = 0;
                    string propertyValue = string.Empty;
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue1))
                    {
                        propertyValue = cv.PropertyValue1;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(1, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue2))
                    {
                        propertyValue = cv.PropertyValue2;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(2, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue3))
                    {
                        propertyValue = cv.PropertyValue3;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(3, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue4))
                    {
                        propertyValue = cv.PropertyValue4;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(4, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue5))
                    {
                        propertyValue = cv.PropertyValue5;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(5, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue6))
                    {
                        propertyValue = cv.PropertyValue6;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(6, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue7))
                    {
                        propertyValue = cv.PropertyValue7;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(7, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue8))
                    {
                        propertyValue = cv.PropertyValue8;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(8, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue9))
                    {
                        propertyValue = cv.PropertyValue9;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(9, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }
                    if (!string.IsNullOrWhiteSpace(cv.PropertyValue10))
                    {
                        propertyValue = cv.PropertyValue10;
                        displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(10, compatibleVehicleType);
                        compatibilityValuesForThisItem.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = propertyValue });
                    }

                    // CompatibilityId 0 marks a new record, and the row's notes are copied into
                    // every result.
                    ListingCompatibility lc = new ListingCompatibility()
                    {
                        IsTemplate = listing.IsTemplate,
                        CompatibilityId = 0,
                        ListingId = listing.ListingId,
                        CompatibilityValues = compatibilityValuesForThisItem,
                        CompatibilityNotes = compatibilityNotes
                    };
                    listingCompatibilities.Add(lc);
                }
            }
            else
            {
                // set whatever was entered
                ListingCompatibility lc = new ListingCompatibility()
                {
                    IsTemplate = listing.IsTemplate,
                    CompatibilityId = 0,
                    ListingId = listing.ListingId,
                    CompatibilityValues = reqCompatibility,
                    CompatibilityNotes = compatibilityNotes
                };
                listingCompatibilities.Add(lc);
            }

            return (true, listingCompatibilities);
        }

        /// <summary>
        /// Finds the listing's variation whose names and values, joined in order into one string,
        /// equal those given; for example, Color=Red and Size=M give 'ColorRedSizeM'. The
        /// comparison is case-sensitive and depends on order. It returns null when nothing matches
        /// or the listing has no variations.
        /// </summary>
        private ListingVariation FindMatchingVariation(List<NameAndValue> namesAndValues)
        {
            ListingVariation matchingvariation = null;
            string namesAndValuesAsString = "";
            foreach (var nv in namesAndValues)
            {
                namesAndValuesAsString += nv.Name + nv.Value;
            }

            if (listing.Variations != null)
            {
                foreach (var v in listing.Variations)
                {
                    string namesAndValuesAsString1 = "";
                    foreach (var nv in v.NamesAndValues)
                    {
                        namesAndValuesAsString1 += nv.Name + nv.Value;
                    }
                    if (namesAndValuesAsString == namesAndValuesAsString1)
                    {
                        matchingvariation = v;
                        break;
                    }
                }
            }
            return matchingvariation;
        }

        /// <summary>
        /// These header tests accept each spelling with and without spaces, compared ignoring case.
        /// </summary>
        private static bool IsFolderName(string internalName)
        {
            return internalName.Equals("FolderName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Folder Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsDescriptionTemplateTitle(string internalName)
        {
            return internalName.Equals("DescriptionTemplateName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Description Template Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsStorageLocationName(string internalName)
        {
            return internalName.Equals("StorageLocationName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Storage Location Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsConsignorName(string internalName)
        {
            return internalName.Equals("ConsignorName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Consignor Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsConsignorPolicyName(string internalName)
        {
            return internalName.Equals("ConsignorPolicyName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Consignor Policy Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsPaymentProfileName(string internalName)
        {
            return internalName.Equals("PaymentProfileName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Payment Profile Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsShippingProfileName(string internalName)
        {
            return internalName.Equals("ShippingProfileName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Shipping Profile Name", StringComparison.InvariantCultureIgnoreCase);
        }

        private static bool IsReturnProfileName(string internalName)
        {
            return internalName.Equals("ReturnProfileName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Return Profile Name", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("ReturnPolicyProfileName", StringComparison.InvariantCultureIgnoreCase) ||
                   internalName.Equals("Return Policy Profile Name", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True only for Nullable&lt;T&gt;; for example true for int? and false for string.
        /// </summary>
        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>));
        }

        private static List<string> BuildListOfMandatoryColumns()
        {
            List<string> mandatoryColumns = new List<string>();
            return mandatoryColumns;
        }

        /// <summary>
        /// Returns the mandatory columns, translated through the map, that the table lacks. The
        /// loop stops at the first missing one, so the list has at most one entry.
        /// </summary>
        private List<string> ConfirmAllMandatoryColumnsAreIncluded(List<string> mandatoryColumns, System.Data.DataTable dataTable)
        {
            var missingColumns = new List<string>();
            foreach (var externalColumnName in mandatoryColumns)
            {
                var column = externalColumnName;
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(externalColumnName.ToLowerInvariant()))
                {
                    column = mapOfExcelColumnNameLowerByInternalNameLower[externalColumnName.ToLowerInvariant()];
                }
                if (!dataTable.Columns.Contains(column))
                {
                    missingColumns.Add(column);
                    break;
                }
            }
            return missingColumns;
        }

        /// <summary>
        /// Checks the row's cell for each mandatory column, translated through the map. A DBNull
        /// cell counts as missing and an empty string does not. All missing names go into one
        /// reason on the row.
        /// </summary>
        private bool ConfirmAllMandatoryColumnValuesAreSpecified(List<string> mandatoryColumns, System.Data.DataRow dr)
        {
            var missingColumns = new List<string>();
            foreach (var externalColumnName in mandatoryColumns)
            {
                var internalColumnNameLower = externalColumnName.ToLowerInvariant();
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(internalColumnNameLower))
                {
                    internalColumnNameLower = mapOfExcelColumnNameLowerByInternalNameLower[internalColumnNameLower];
                }
                var realColumnName = mpaOfRealColumnNameInExcelByItsLowerCaseName[internalColumnNameLower];
                if (dr[realColumnName] == DBNull.Value)
                {
                    missingColumns.Add(internalColumnNameLower);
                }
            }
            if (missingColumns.Count > 0)
            {
                dr[ERROR_MESSAGE] = localizer["No value specified for column(s):"] + string.Join(",", missingColumns);
            }
            return missingColumns.Count == 0;
        }

        /// <summary>
        /// Each ColumnProperty can list several comma-separated header aliases; each is trimmed and
        /// lower-cased into a key for the property name. For example, 'Title, Item Title' gives the
        /// keys 'title' and 'item title'. An alias used by two properties makes Add throw.
        /// </summary>
        private void BuildMapOfPropertyNameByExcelColumnName()
        {
            foreach (var cp in columnProperties)
            {
                if (!string.IsNullOrWhiteSpace(cp.ExcelColumnName))
                {
                    var excelNames = cp.ExcelColumnName.Split(",", StringSplitOptions.RemoveEmptyEntries);
                    foreach (var name in excelNames)
                    {
                        mapOfPropertyNameByExcelColumnName.Add(name.Trim().ToLowerInvariant(), cp.PropertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Sets userError for a blank FileURL and then throws, so the problem shows both in
        /// userError and in the catch block of RunAsync.
        /// </summary>
        private void ValidateRequest()
        {
            if (string.IsNullOrWhiteSpace(queueMessage.FileURL))
            {
                userError = UtilsType.CreateUserError(queueMessage, localizer["FileURL is not specified"]);
            }
            if (userError is not null)
            {
                throw new Exception(localizer["Validation failed"]);
            }
        }

        /// <summary>
        /// Downloads the file's bytes with the shared httpClient; a failed request throws into the
        /// catch block of RunAsync.
        /// </summary>
        private async Task<byte[]> ReadFileFromBlobStorageAsync(string fileUploadURL)
        {
            return await httpClient.GetByteArrayAsync(fileUploadURL).ConfigureAwait(false);
        }

        /// <summary>
        /// Files the listing in the loaded folder whose title equals the given name, ignoring case,
        /// as a listing or a template item according to the message's template flag. An unknown
        /// name does nothing.
        /// </summary>
        private async Task ProcessFolderName(string folderName, Listing listing)
        {
            var folder = folders.Where(f => f.Title.Equals(folderName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            if (folder != null)
            {
                FolderContent folderContent = new FolderContent()
                {
                    FolderId = folder.FolderId,
                    ContentId = listing.ListingId.ToString(),
                    ContentType = queueMessage.IsTemplate ? ContentTypeEnum.LT.ToString() : ContentTypeEnum.LI.ToString()
                };
                await db.SaveFolderContent(queueMessage.CustomerId, folderContent).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each Process* helper finds the ColumnProperty for the id property and sets the id from
        /// the available value whose name matches. A missing property or a name with no match sets
        /// the id to null.
        /// </summary>
        private void ProcessDescriptionTemplateTitle(string descriptionTemplateTitle, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "AdTemplateId");
            listing.AdTemplateId = ExtractDescriptionTemplateId(dcp, descriptionTemplateTitle);
        }

        private void ProcessStorageLocationName(string storageLocationName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "StorageLocationId");
            listing.StorageLocationId = ExtractStorageLocationId(dcp, storageLocationName);
        }

        private void ProcessConsignorName(string consignorName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "ConsignorId");
            listing.ConsignorId = ExtractConsignorId(dcp, consignorName, listing);
        }

        private void ProcessConsignorPolicyName(string consignorPolicyName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "ConsignorPolicyId");
            listing.ConsignorPolicyId = ExtractConsignorPolicyId(dcp, consignorPolicyName, listing);
        }

        private void ProcessPaymentProfile(string profileName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "PaymentProfileId");
            listing.PaymentProfileId = ExtractProfileId(dcp, profileName, listing);
        }

        private void ProcessShippingProfile(string profileName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "ShippingProfileId");
            listing.ShippingProfileId = ExtractProfileId(dcp, profileName, listing);
        }

        private void ProcessReturnProfile(string profileName, Listing listing)
        {
            var dcp = columnProperties.FirstOrDefault(cp => cp.PropertyName == "ReturnProfileId");
            listing.ReturnProfileId = ExtractProfileId(dcp, profileName, listing);
        }

        /// <summary>
        /// Looks up the exact, case-sensitive name among the property's available values and parses
        /// that entry's value as a long; long.Parse throws when the value is not numeric.
        /// </summary>
        private static long? ExtractDescriptionTemplateId(ColumnProperty columnProperty, string descriptionTemplateTitle)
        {
            if (columnProperty == null || columnProperty.AvailableValues == null)
            {
                return null;
            }

            var key = descriptionTemplateTitle ?? "";
            var av = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == key);
            if (av is null || av.Value is null)
            {
                return null;
            }

            return long.Parse(av.Value);
        }

        /// <summary>
        /// Same lookup as ExtractDescriptionTemplateId, here for storage locations; the consignor
        /// and consignor policy versions below follow the same steps.
        /// </summary>
        private static long? ExtractStorageLocationId(ColumnProperty columnProperty, string storageLocationName)
        {
            if (columnProperty == null || columnProperty.AvailableValues == null)
            {
                return null;
            }

            var key = storageLocationName ?? "";
            var av = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == key);
            if (av is null || av.Value is null)
            {
                return null;
            }

            return long.Parse(av.Value);
        }

        private static long? ExtractConsignorId(ColumnProperty columnProperty, string consginorName, Listing listing)
        {
            if (columnProperty == null || columnProperty.AvailableValues == null)
            {
                return null;
            }

            var key = consginorName ?? "";
            var av = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == key);
            if (av is null || av.Value is null)
            {
                return null;
            }

            return long.Parse(av.Value);
        }

        private static long? ExtractConsignorPolicyId(ColumnProperty columnProperty, string consginorPolicyName, Listing listing)
        {
            if (columnProperty == null || columnProperty.AvailableValues == null)
            {
                return null;
            }

            var key = consginorPolicyName ?? "";
            var av = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == key);
            if (av is null || av.Value is null)
            {
                return null;
            }

            return long.Parse(av.Value);
        }

        /// <summary>
        /// Profile entries are named 'name[site][seller]'. For example, profile 'Std' on site US
        /// for seller S is found under 'Std[US][S]'. The match is exact, and the value is returned
        /// as text.
        /// </summary>
        private static string ExtractProfileId(ColumnProperty columnProperty, string profileName, Listing listing)
        {
            if (columnProperty == null || columnProperty.AvailableValues == null)
            {
                return null;
            }

            var key = $"{profileName}[{listing.Site}][{listing.eBayUserId}]";
            var av = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == key);
            if (av is null)
            {
                return null;
            }

            return av.Value;
        }

        /// <summary>
        /// Reads up to four domestic and five international shipping cost override slots from
        /// headers named by slot, for example 'domestic shipping service3 cost' for domestic slot
        /// 3, each translated through the map. A slot with at least one valid value and no invalid
        /// one replaces the override of the same type and priority, or is added. The new override
        /// holds only this row's values, so fields of the stored one not given here are dropped. An
        /// invalid number marks the row and skips the slot without failing the row.
        /// </summary>
        private void ProcessShippingCostOverrides(HashSet<string> columnNamesInExcel, System.Data.DataRow dr, Listing listing)
        {
            for (int i = 1; i <= 4; i++)
            {
                var lso = new ListingShippingCostOverride()
                {
                    ShippingServiceType = ShippingServiceType.Domestic.ToString(),
                    ShippingServicePriority = i
                };

                bool atLeastOneValuedSuppliedForCurrentShippingOption = false;
                bool errorInSuppliedValue = false;
                // Replacing '1' turns the slot-1 header into slot i's header; the template
                // contains no other '1'.
                var columnName = "Domestic Shipping Service1 Cost".ToLowerInvariant();
                columnName = columnName.Replace("1", $"{i}");
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(columnName))
                {
                    columnName = mapOfExcelColumnNameLowerByInternalNameLower[columnName];
                }
                // A header absent from the file leaves that field of the slot unset.
                if (columnNamesInExcel.Contains(columnName))
                {
                    var rcn = mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
                    var costText = Convert.ToString(dr[rcn]);
                    if (string.IsNullOrWhiteSpace(costText))
                    {
                        // blank cell: no value for the override, so a slot left all blank keeps its override
                    }
                    else if (!decimal.TryParse(costText, out decimal cost))
                    {
                        dr[ERROR_MESSAGE] = localizer["Domestic Shipping cost specified is invalid"];
                        errorInSuppliedValue = true;
                    }
                    else
                    {
                        lso.ShippingServiceCost = cost;
                        atLeastOneValuedSuppliedForCurrentShippingOption = true;
                    }
                }

                columnName = "Domestic Shipping Service1 Additional Cost".ToLowerInvariant();
                columnName = columnName.Replace("1", $"{i}");
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(columnName.ToLowerInvariant()))
                {
                    columnName = mapOfExcelColumnNameLowerByInternalNameLower[columnName.ToLowerInvariant()];
                }
                if (columnNamesInExcel.Contains(columnName))
                {
                    var rcn = mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
                    var costText = Convert.ToString(dr[rcn]);
                    if (string.IsNullOrWhiteSpace(costText))
                    {
                        // blank cell: no value for the override, so a slot left all blank keeps its override
                    }
                    else if (!decimal.TryParse(costText, out decimal cost))
                    {
                        dr[ERROR_MESSAGE] = localizer["Domestic Additional Shipping cost specified is invalid"];
                        errorInSuppliedValue = true;
                    }
                    else
                    {
                        lso.ShippingServiceAdditionalCost = cost;
                        atLeastOneValuedSuppliedForCurrentShippingOption = true;
                    }
                }

                columnName = "Domestic Shipping Service1 Surcharge".ToLowerInvariant();
                columnName = columnName.Replace("1", $"{i}");
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(columnName.ToLowerInvariant()))
                {
                    columnName = mapOfExcelColumnNameLowerByInternalNameLower[columnName.ToLowerInvariant()];
                }
                if (columnNamesInExcel.Contains(columnName))
                {
                    var rcn = mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
                    var costText = Convert.ToString(dr[rcn]);
                    if (string.IsNullOrWhiteSpace(costText))
                    {
                        // blank cell: no value for the override, so a slot left all blank keeps its override
                    }
                    else if (!decimal.TryParse(costText, out decimal cost))
                    {
                        dr[ERROR_MESSAGE] = localizer["Domestic Surcharge specified is invalid"];
                        errorInSuppliedValue = true;
                    }
                    else
                    {
                        lso.ShippingSurcharge = cost;
                        atLeastOneValuedSuppliedForCurrentShippingOption = true;
                    }
                }

                // The override is replaced in place, so it keeps its position in the list.
                if (!errorInSuppliedValue && atLeastOneValuedSuppliedForCurrentShippingOption)
                {
                    ListingShippingCostOverride toRemoveShippingCostOverride = null;
                    if (listing.ShippingCostOverride != null)
                    {
                        foreach (var x in listing.ShippingCostOverride)
                        {
                            if (x.ShippingServicePriority == i && x.ShippingServiceType == ShippingServiceType.Domestic.ToString())
                            {
                                toRemoveShippingCostOverride = x;
                                break;
                            }
                        }
                    }

                    if (listing.ShippingCostOverride is null)
                    {
                        listing.ShippingCostOverride = new List<ListingShippingCostOverride>();
                    }

                    if (toRemoveShippingCostOverride == null)
                    {
                        listing.ShippingCostOverride.Add(lso);
                    }
                    else
                    {
                        var ndx = listing.ShippingCostOverride.IndexOf(toRemoveShippingCostOverride);
                        listing.ShippingCostOverride[ndx] = lso;
                    }
                }
            }

            // International slots have a cost and an additional cost but no surcharge.
            for (int i = 1; i <= 5; i++)
            {
                var lso = new ListingShippingCostOverride()
                {
                    ShippingServiceType = ShippingServiceType.International.ToString(),
                    ShippingServicePriority = i
                };

                bool atLeastOneValuedSuppliedForCurrentShippingOption = false;
                bool errorInSuppliedValue = false;
                var columnName = "International Shipping Service1 Cost".ToLowerInvariant();
                columnName = columnName.Replace("1", $"{i}");
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(columnName))
                {
                    columnName = mapOfExcelColumnNameLowerByInternalNameLower[columnName];
                }
                if (columnNamesInExcel.Contains(columnName))
                {
                    var rcn = mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
                    var costText = Convert.ToString(dr[rcn]);
                    if (string.IsNullOrWhiteSpace(costText))
                    {
                        // blank cell: no value for the override, so a slot left all blank keeps its override
                    }
                    else if (!decimal.TryParse(costText, out decimal cost))
                    {
                        dr[ERROR_MESSAGE] = localizer["International Shipping cost({0}) specified is invalid", i];
                        errorInSuppliedValue = true;
                    }
                    else
                    {
                        lso.ShippingServiceCost = cost;
                        atLeastOneValuedSuppliedForCurrentShippingOption = true;
                    }
                }

                columnName = "International Shipping Service1 Additional Cost".ToLowerInvariant();
                columnName = columnName.Replace("1", $"{i}");
                if (isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(columnName.ToLowerInvariant()))
                {
                    columnName = mapOfExcelColumnNameLowerByInternalNameLower[columnName.ToLowerInvariant()];
                }
                if (columnNamesInExcel.Contains(columnName))
                {
                    var rcn = mpaOfRealColumnNameInExcelByItsLowerCaseName[columnName];
                    var costText = Convert.ToString(dr[rcn]);
                    if (string.IsNullOrWhiteSpace(costText))
                    {
                        // blank cell: no value for the override, so a slot left all blank keeps its override
                    }
                    else if (!decimal.TryParse(costText, out decimal cost))
                    {
                        dr[ERROR_MESSAGE] = localizer["International Additional Shipping cost({0}) specified is invalid", i];
                        errorInSuppliedValue = true;
                    }
                    else
                    {
                        lso.ShippingServiceAdditionalCost = cost;
                        atLeastOneValuedSuppliedForCurrentShippingOption = true;
                    }
                }

                if (!errorInSuppliedValue && atLeastOneValuedSuppliedForCurrentShippingOption)
                {
                    ListingShippingCostOverride toRemoveShippingCostOverride = null;
                    if (listing.ShippingCostOverride != null)
                    {
                        foreach (var x in listing.ShippingCostOverride)
                        {
                            if (x.ShippingServicePriority == i && x.ShippingServiceType == ShippingServiceType.International.ToString())
                            {
                                toRemoveShippingCostOverride = x;
                                break;
                            }
                        }
                    }

                    if (listing.ShippingCostOverride is null)
                    {
                        listing.ShippingCostOverride = new List<ListingShippingCostOverride>();
                    }

                    if (toRemoveShippingCostOverride == null)
                    {
                        listing.ShippingCostOverride.Add(lso);
                    }
                    else
                    {
                        var ndx = listing.ShippingCostOverride.IndexOf(toRemoveShippingCostOverride);
                        listing.ShippingCostOverride[ndx] = lso;
                    }
                }
            }
        }

        /// <summary>
        /// Internal names of the identity columns, which ProcessRowTypeMain never writes to the
        /// listing.
        /// </summary>
        private List<string> ListOfInternalNamesLowerToIgnore()
        {
            List<string> names = new List<string>
            {
                "ListingId".ToLowerInvariant(),
                "eBayItemId".ToLowerInvariant(),
                "ListingStatus".ToLowerInvariant(),
            };

            return names;
        }
    }
}
