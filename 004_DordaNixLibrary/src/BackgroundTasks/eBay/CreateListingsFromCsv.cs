/*
 * Imports listings from a spreadsheet or CSV file named by a queue message and saves the listings
 * it builds to the database. RunAsync first checks the message and skips it when another
 * in-progress message is importing the same original file. It then loads the customer's settable
 * properties, the optional column map and the custom fields, reads the file into a DataTable whose
 * first row gives the column names, and checks the headers before it walks the rows. A row-type
 * column decides what each row is: a main row starts a listing, and the variation and
 * compatibility rows after it add to that listing through shared instance fields. The listing is
 * closed by FinalizeListingAsync when the next main row arrives or the file ends. Per-row problems
 * go into an added ErrorMessage column and are copied into the message's errors at the end, while
 * the finally block removes duplicate imports, marks the message complete and sends a summary
 * email.
 */
using Azure.Storage.Sas;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using ExcelDataReader;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
namespace DordaNix.Library.BackgroundTasks.eBay;


/// <summary>
/// The file-wide state and the listing under construction live in instance fields that the helper
/// methods read and write directly instead of receiving them as arguments, so the helpers depend on
/// RunAsync having filled those fields first.
/// </summary>
public class CreateListingsFromCsv : BaseFunction
{
    /// <summary>
    /// The name of the column that RunAsync adds to the DataTable. Every per-row error is written
    /// into this cell, and a later write to the same row replaces an earlier one, so only the last
    /// error of a row is reported by CollectAllErrorMessages.
    /// </summary>
    private const string ERROR_MESSAGE = "ErrorMessage";
    /// <summary>
    /// Keys are the comma-separated ExcelColumnName aliases of each ColumnProperty, trimmed and
    /// lowercased. Values are Listing property names. ProcessRowTypeMain looks keys up with the
    /// internal column name, so when a map is used, the map's internal names have to match these
    /// aliases.
    /// </summary>
    private readonly Dictionary<string, string> mapOfPropertyNameByExcelColumnNameLower = new Dictionary<string, string>();
    /// <summary>
    /// Filled from the CSV map as internal name to external header, both lowercased. It is used
    /// where the code starts from a known internal name and needs the header actually present in
    /// the file, as in the mandatory-column checks and the shipping cost headers.
    /// </summary>
    private readonly Dictionary<string, string> mapOfExcelColumnNameLowerByInternalNameLower = new Dictionary<string, string>();
    /// <summary>
    /// The reverse of the map above: the external header is mapped to the internal name, both
    /// lowercased. Each file header is passed through it before any lookup, and a later map entry
    /// for the same header replaces an earlier one.
    /// </summary>
    private readonly Dictionary<string, string> mapOfInternalNameLowerByExcelColumnNameLower = new Dictionary<string, string>();
    /// <summary>
    /// Same keys as the map above, but the internal name keeps the casing stored in the map. It is
    /// only read when building item-specific names, so those names keep the map's capitalization
    /// instead of the lowercase form.
    /// </summary>
    private readonly Dictionary<string, string> mapOfInternalNameByExcelColumnNameLower = new Dictionary<string, string>();
    /// <summary>
    /// Distinct values per variation name for the listing being finalized. FinalizeListingAsync
    /// rebuilds it from the listing's accepted variations to fill
    /// ValuesSelectedForEachVariationName.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> variationValuesByName = new Dictionary<string, HashSet<string>>();
    /// <summary>
    /// Compatibility saves are started in FinalizeListingAsync without being awaited there. They
    /// pile up here for the whole file, and RunAsync awaits them all after the last listing, so
    /// these saves overlap the processing of later rows.
    /// </summary>
    private readonly List<Task> saveCompatibilityTasks = new List<Task>();
    /// <summary>
    /// Set only after MapName resolves to a stored map. Every map lookup in the row methods is
    /// guarded by this flag, so without a map, headers are used as internal names directly.
    /// </summary>
    private bool isMappingInUse = false;
    /// <summary>
    /// The customer's settable properties from ListingManager. They supply the header aliases, the
    /// available values used to turn names into ids, and the single-value defaults for eBayUserId
    /// and Site.
    /// </summary>
    private List<ColumnProperty> columnProperties = new List<ColumnProperty>();
    /// <summary>
    /// Public properties of Listing, fetched once per run and searched by name for every cell that
    /// maps to a property.
    /// </summary>
    private PropertyInfo[] properties = Array.Empty<PropertyInfo>();
    /// <summary>
    /// The listing built from the current main row. It is null when that row was skipped or failed
    /// validation, and then every following variation and compatibility row is ignored until the
    /// next main row.
    /// </summary>
    private Listing listing;
    /// <summary>
    /// Lowercased header names of the file, including the added ErrorMessage column. All row
    /// methods loop over this same set, which is never changed during the row walk, so each loop
    /// sees the columns in the same order.
    /// </summary>
    private HashSet<string> columnNamesInExcelLower = new HashSet<string>();
    /// <summary>
    /// Maps each lowercased header back to the header as written. DataRow cells are read with the
    /// written form.
    /// </summary>
    private Dictionary<string, string> mpaOfRealColumnNameInExcelByItsLowerCaseName = new Dictionary<string, string>();
    private DataColumn dcErrorMessage = new DataColumn();
    private List<string> mandatoryProperties = new List<string>();
    /// <summary>
    /// The folder title from the current main row. It is set back to null at the start of every
    /// main row and read by FinalizeListingAsync after the listing is saved.
    /// </summary>
    private string folderName;
    /// <summary>
    /// The SAS URL for the picture container and, below, its local expiry time. Both are reused for
    /// every local picture uploaded during one run.
    /// </summary>
    private string sasUrl;
    private DateTime? sasUrlExpiresAt;
    /// <summary>
    /// Values of the V:Name columns of the current main row. VariationValues holds the same columns
    /// of one variation row, and the two lists are paired by position.
    /// </summary>
    private List<string> VariationNames = new List<string>();
    private List<string> VariationValues = new List<string>();
    /// <summary>
    /// Keyed by the internal CP:Name column name, with the compatibility search name typed in the
    /// main row as the value. ProcessRowTypeCompatibilityAsync later replaces these values with the
    /// canonical names of the category.
    /// </summary>
    private Dictionary<string, string> mapOfSearchNameByInternalColumnNameLower = new Dictionary<string, string>();
    /// <summary>
    /// Values of the compatibility row being processed, keyed by search name. It is cleared at the
    /// start of each compatibility row.
    /// </summary>
    private Dictionary<string, string> mapOfCompatibilityValueBySearchName = new Dictionary<string, string>();
    /// <summary>
    /// Compatibilities collected from all compatibility rows of the current listing.
    /// FinalizeListingAsync gives them the saved ListingId.
    /// </summary>
    private List<ListingCompatibility> ListingCompatibilities = new List<ListingCompatibility>();
    /// <summary>
    /// The customer's folders for either the listing view or the template view, loaded once per
    /// run. ProcessFolderName matches their titles against the folder name in each main row.
    /// </summary>
    private List<Folder> folders = new List<Folder>();
    /// <summary>
    /// Original file name taken from the upload URL. Together with a listing's FileRowNumber, it
    /// identifies a row that has already been imported, both here and in later runs.
    /// </summary>
    private string fileNameBeingUploaded = string.Empty;
    /// <summary>
    /// Names of the customer's custom fields. Every CF: header in the file must name one of them.
    /// </summary>
    private List<string> availableCustomFieldNames = new List<string>();
    /// <summary>
    /// Cache of condition policies. The key is the category tree id derived from the site, then
    /// '_', then the primary category id. Only non-null results are stored, so a category without a
    /// policy is queried again for every listing that uses it.
    /// </summary>
    private Dictionary<string, WLItemConditionPolicy> mapOfWLItemConditionPolicyByCategoryId = new Dictionary<string, WLItemConditionPolicy>();

    public CreateListingsFromCsv(
        IDbManager db,
        IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
        IConfiguration configuration,
        ILoggerFactory loggerFactory,
        ListingManager listingManager,
        global::DordaNix.Library.Core.Api api)
        : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        // Logger categorized by this class. Every use below goes through a null-conditional call,
        // so logging is skipped when it is null.
        _log = GetLogger<CreateListingsFromCsv>();
    }


    public override async Task RunAsync(string mySbMsg)
    {
        _log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);
        // The string overload only turns the JSON body into a QueueMessage and hands it to the
        // typed overload.
        var queueMessage = JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
        await RunAsync(queueMessage).ConfigureAwait(false);
    }

    /// <summary>
    /// Performs the whole import for one message. Each early return inside the try block still
    /// passes through the finally block, so the message is always marked complete and the summary
    /// email is sent.
    /// </summary>
    public async Task RunAsync(QueueMessage qm)
    {
        // nbrInFile counts main rows in the file. nbrToSave starts equal to nbrInFile and is
        // lowered for rows that were already imported. nbrSaved counts calls to
        // FinalizeListingAsync. All three appear in the info message and in the support email.
        int nbrSaved = 0;
        int nbrToSave = 0;
        int nbrInFile = 0;

        // Any exception below is turned into a CodingError by HandleException and stored in
        // codingError, which the finally block passes to the status update.
        try
        {
            // After Init, the method reads the queueMessage member rather than its parameter. A
            // null member ends the run here.
            await Init(qm).ConfigureAwait(false);

            if (queueMessage == null)
            {
                return;
            }

            // A blank FileURL records a user error and throws. The catch below then also records a
            // coding error for the same run.
            ValidateRequest();

            fileNameBeingUploaded = GetOriginalFilenameFromCSVFileUrl(queueMessage.FileURL);
            //see if  another queuemessage in progress with same file name. if so skip the processing of this one
            bool isFound = false;
            // Fetches all of the customer's in-progress messages of this type, with the maximum
            // page size.
            List<QueueMessage> queueMessages = await db.GetAllMessagesForCustomer(queueMessage.CustomerId, null, null, null, null, MessageTypeEnum.CreateListingsFromCsv.ToString(), ProcessingStatusEnum.InProgress.ToString(), null, true, PaginationOption.MaxPaginationOption);
            foreach (QueueMessage qmFromDb in queueMessages)
            {
                //ignore the current message. check the other in-progress messages if they have the same file being processed.
                if (queueMessage.id != qmFromDb.id) 
                {
                    if (GetOriginalFilenameFromCSVFileUrl(qmFromDb.FileURL) == fileNameBeingUploaded)
                    {
                        isFound = true;
                        break;
                    }
                }
            }

            // The skip is recorded only as a debug message, with no user error. The finally block
            // still runs duplicate cleanup and marks this message complete.
            if (isFound)
            {
                queueMessage.DebugMessages.Add("Not Processed as there is already another in-progress entry with the same file Url");
                return;
            }

            //get all column properties that are settable. passing true for returnTasksOnly
            //because in this context we only need properties whose values should be set by user, and not event system.
            this.columnProperties = await this.lm.GetListOfAvailablePropertiesAsync(
                queueMessage.CustomerId,
                true,
                this.queueMessage.IsTemplate,
                this.IsDesktop).ConfigureAwait(false);

            //build a runtime map maintaining keys of excel column names instead of property names, for performance.
            this.BuildMapOfPropertyNameByExcelColumnName();

            //check if mapping is being used
            if (!string.IsNullOrWhiteSpace(queueMessage.MapName))
            {
                // The map is looked up by its name for this customer. An unknown name ends the run
                // with a user error.
                CSVMap csvMap = await db.GetCSVMapByNameAsync(queueMessage.CustomerId, queueMessage.MapName).ConfigureAwait(false);
                if (csvMap == null)
                {
                    string errorMessage = this.localizer["Specified map name: '{0}' is invalid.", queueMessage.MapName];
                    userError = UtilsType.CreateUserError(queueMessage, errorMessage);
                    return;
                }
                isMappingInUse = true;

                // Each mapped column fills the three map dictionaries. All keys are lowercased so
                // that they match the lowercased header names.
                foreach (CSVMappedColumn mappedColumn in csvMap.MappedColumns)
                {
                    //there can be a (running) chance that two internal names map to the same external name. we ignore this problem at this time.
                    //when this happens, later entries will get overwritten - which would be bad.
                    this.mapOfExcelColumnNameLowerByInternalNameLower[mappedColumn.InternalColumnName.ToLowerInvariant()] = mappedColumn.ExternalColumnName.ToLowerInvariant();

                    //There is strong chance du external column-name mapping to multiple internal column-names.
                    this.mapOfInternalNameLowerByExcelColumnNameLower[mappedColumn.ExternalColumnName.ToLowerInvariant()] = mappedColumn.InternalColumnName.ToLowerInvariant();
                    this.mapOfInternalNameByExcelColumnNameLower[mappedColumn.ExternalColumnName.ToLowerInvariant()] = mappedColumn.InternalColumnName;
                }
            }

            //fetch custom-fields
            this.availableCustomFieldNames = new List<string>();
            // Only the names of the custom fields are kept. AreAllCustomFieldNamesValid checks the
            // CF: headers against them.
            List<CustomField> cfs = await db.GetAllCustomFieldsAsync(queueMessage.CustomerId).ConfigureAwait(false);
            foreach (CustomField cf in cfs)
            {
                this.availableCustomFieldNames.Add(cf.CFName);
            }

            // ExcelDataReader relies on the code-page encodings that .NET exposes only through
            // this provider, so the provider must be registered before a reader is created below.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            //get file row-numbers inserted earlier for this CSV. It will therefore exclude any in-progress changes to database
            //(which needs to happen anyways for processing). This is done purely for performance so as to minimize the number
            //of database calls.
            fileNameBeingUploaded = GetOriginalFilenameFromCSVFileUrl(queueMessage.FileURL);
            // Row numbers already imported from this file are loaded once. A row missing from this
            // list is still checked alone against the database in the row loop, which also catches
            // rows saved by another run after this load.
            List<int> fileRowNumbers = await db.GetAllFileRowNumbersForCSVFileNameAsync(queueMessage.CustomerId, this.fileNameBeingUploaded, this.queueMessage.IsTemplate).ConfigureAwait(false);

            //fetch data from file
            var fileBytes = await this.ReadFileFromBlobStorageAsync(queueMessage.FileURL).ConfigureAwait(false);

            // With UseHeaderRow, the first line of the sheet becomes the column names, and data
            // rows start at the next line.
            ExcelDataSetConfiguration excelDataSetConfiguration = new ExcelDataSetConfiguration()
            {
                // ConfigureDataTable parameter is of type Func<IExcelDataReader, ExcelDataTableConfiguration>
                ConfigureDataTable = _ => new ExcelDataTableConfiguration()
                {
                    // Set this to true to use the first row as headers
                    UseHeaderRow = true // optional
                }
            };

            DataSet result;
            // The downloaded bytes are wrapped in a MemoryStream. Each reader is disposed right
            // after it has built the DataSet.
            using (var stream = new MemoryStream(fileBytes))
            {
                // The reader is chosen by the URL's ending, ignoring case. Any URL that does not
                // end in ".csv" goes to CreateReader, which works out the workbook format from the
                // file contents.
                if (queueMessage.FileURL.ToLowerInvariant().EndsWith(".csv"))
                {
                    using (var reader = ExcelReaderFactory.CreateCsvReader(stream))
                    {
                        result = reader.AsDataSet(excelDataSetConfiguration);
                    }
                }
                else
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        result = reader.AsDataSet(excelDataSetConfiguration);
                    }
                }
            }

            //get the first table in excel, which represents the listings table
            if (result == null
                || result.Tables == null
                || result.Tables.Count == 0)
            {
                string errorMessage1 = this.localizer["The uploaded excel file has no data to process"];
                userError = UtilsType.CreateUserError(queueMessage, errorMessage1);
                return;
            }
            // Only the first sheet is processed, and any other sheets are ignored.
            var dataTable = result.Tables[0];

            //build list of mandatory properties
            mandatoryProperties = BuildListOfMandatoryProperties();

            //confirm that all mandatory columns are present
            List<string> missingMandatoryColumns = this.ConfirmAllMandatoryPropertiesAreIncluded(mandatoryProperties, dataTable);
            // Missing columns are reported by property name, for example "Title".
            if (missingMandatoryColumns != null && missingMandatoryColumns.Count > 0)
            {
                string errorMessage2 = this.localizer["Missing required columns: "] + string.Join(",", missingMandatoryColumns);
                userError = UtilsType.CreateUserError(queueMessage, errorMessage2 ?? "");
                return;
            }

            //confirm that all custom field names specified as column names are valid
            List<string> invalidCFNames = this.AreAllCustomFieldNamesValid(dataTable);
            // The error lists names exactly as they follow "CF:" in the headers.
            if (invalidCFNames != null && invalidCFNames.Count > 0)
            {
                string errorMessage3 = this.localizer["Invalid custom field name(s): "] + string.Join(",", invalidCFNames);
                userError = UtilsType.CreateUserError(queueMessage, errorMessage3 ?? "");
                return;
            }

            //add additional column to write error message
            dcErrorMessage = new DataColumn(ERROR_MESSAGE, typeof(string));
            // The error column is added after the header checks above, so those checks never see
            // it. It is added before the lowercased header set is built, so the row loops walk it
            // as well; its cell is empty unless an error was written.
            dataTable.Columns.Add(dcErrorMessage);

            //confirm that there are no duplicate columns (same name in different cases)
            List<string> duplicateColumnNames = new List<string>();
            //reset
            this.columnNamesInExcelLower = new HashSet<string>();
            mpaOfRealColumnNameInExcelByItsLowerCaseName = new Dictionary<string, string>();
            // Blank headers are left out. A header that equals an earlier one when lowercased,
            // such as "Title" and "TITLE", is recorded as a duplicate, and the run stops below
            // because cells could not be told apart by lowercase name.
            foreach (DataColumn column in dataTable.Columns)
            {
                if (!string.IsNullOrWhiteSpace(column.ColumnName))
                {
                    if (!this.columnNamesInExcelLower.Contains(column.ColumnName.ToLowerInvariant()))
                    {
                        string lowerColumnName = column.ColumnName.ToLowerInvariant();
                        this.columnNamesInExcelLower.Add(lowerColumnName);
                        mpaOfRealColumnNameInExcelByItsLowerCaseName.Add(lowerColumnName, column.ColumnName);
                    }
                    else
                    {
                        //duplicates found
                        duplicateColumnNames.Add(column.ColumnName);
                    }
                }
            }
            if (duplicateColumnNames != null && duplicateColumnNames.Count > 0)
            {
                string errorMessage4 = this.localizer["Duplicate columns found in Excel: "] + string.Join(",", duplicateColumnNames);
                userError = UtilsType.CreateUserError(queueMessage, errorMessage4 ?? "");
                return;
            }

            //process one row at a time
            Type type = typeof(Listing);
            //cache properties so that we don't need to fetch this repetitively from reflection in loop below
            this.properties = type.GetProperties();
            // Per-file collections are recreated here. Per-listing ones are also cleared at each
            // main row.
            this.VariationNames = new List<string>();
            this.VariationValues = new List<string>();
            //reset listing for each new file upload
            this.mapOfSearchNameByInternalColumnNameLower = new Dictionary<string, string>();
            this.mapOfCompatibilityValueBySearchName = new Dictionary<string, string>();
            this.ListingCompatibilities = new List<ListingCompatibility>();
            // Folders are loaded once for the whole file, for the template view or the listing
            // view depending on IsTemplate.
            this.folders = await db.GetAllUserManagedFoldersAsync(queueMessage.CustomerId, queueMessage.IsTemplate ? ViewTypeEnum.ListingTemplateView : ViewTypeEnum.ListingView).ConfigureAwait(false);

            // An eBaySiteResponse is created only to read its currency table per site, which is
            // used later to fill in a blank currency.
            eBaySiteResponse marketplaceResponse = new eBaySiteResponse();
            Dictionary<string, List<string>> AvailableCurrenciesBySite = marketplaceResponse.AvailableCurrenciesBySite;

            //get of number of listings that will created or updated. nbrInFile = nbrListingsToCreate
            foreach (System.Data.DataRow dr in dataTable.Rows)
            {
                if (this.IsRowTypeMain(dr))
                {
                    nbrInFile++;
                }
            }

            // During a trial, up to 10 main rows are allowed. With 11, the run stops with the
            // trial-limit message.
            if (nbrInFile > 10 && queueMessage.IsCustomerInTrialPeriod)
            {
                string trialPeriodLimitExceededMessage = this.GetTrialPeriodLimitExceededMessage();
                userError = UtilsType.CreateUserError(queueMessage, trialPeriodLimitExceededMessage);
                return;
            }

            // Up to 2000 main rows are allowed per file. With 2001, the run stops with a user
            // error that shows the count.
            if (nbrInFile > 2000)
            {
                string errorMessage5 = this.localizer["The uploaded excel file has {0} listings. Max allowed is 2000 listings per file.", nbrInFile];
                userError = UtilsType.CreateUserError(queueMessage, errorMessage5);
                return;
            }

            // fileRowNumber is the position of the row among main rows only, not its DataTable
            // index. For rows M, V, V, M, the second listing gets fileRowNumber 2 although it is
            // the fourth data row.
            int fileRowNumber = 0;
            nbrToSave = nbrInFile;

            // A single pass over the rows works as a small state machine. A main row closes the
            // open listing and opens a new one, while variation and compatibility rows add to the
            // open listing.
            foreach (System.Data.DataRow dr in dataTable.Rows)
            {
                if (this.IsRowTypeMain(dr))
                {
                    // The previous listing is finalized only when a new main row arrives, because
                    // its variation and compatibility rows come before this row. The info message
                    // is replaced each time with the current progress.
                    if (this.listing != null)
                    {
                        //finalize the previous listing, and reset to allow new listing
                        await this.FinalizeListingAsync().ConfigureAwait(false);
                        nbrSaved++;
                        Console.WriteLine($"Function:  {nameof(CreateListingsFromCsv)}, # saved: {nbrSaved}/{nbrToSave} for CustomerId: {queueMessage.CustomerId}");
                        queueMessage.InfoMessages.Clear();
                        queueMessage.InfoMessages.Add($"# Saved: {nbrSaved}/{nbrToSave}, # of rows in file: {nbrInFile}, RetryCount: {queueMessage.RetryCount}");
                    }
                    
                    // The counter also moves forward for skipped rows, so each number stays tied
                    // to the row's position in the file across retries.
                    fileRowNumber++;
                    bool isFileRowAlreadyImported = false;
                    if (fileRowNumbers.Contains(fileRowNumber))
                    {
                        isFileRowAlreadyImported = true;
                    }
                    else
                    {
                        // this is a main row. confirm that another listing with the same file, file-row-number has not been saved.
                        isFileRowAlreadyImported = await db.DoesFileRowNumberForCSVFileNameExistAsync(queueMessage.CustomerId, this.fileNameBeingUploaded, this.queueMessage.IsTemplate, fileRowNumber).ConfigureAwait(false);
                    }

                    // A row that was already imported gets a note in its error cell and does not
                    // count toward nbrToSave. Its listing is set to null, so the variation and
                    // compatibility rows under it are ignored.
                    if (isFileRowAlreadyImported)
                    {
                        dr[ERROR_MESSAGE] = "Skipped as this listing was previously imported";
                        this.listing = null;
                        nbrToSave--;
                    }
                    else
                    {
                        // The new listing carries the file name and row number, which are the key
                        // used by the import checks and by DeleteDuplicateListings.
                        this.listing = new Listing
                        {
                            IsTemplate = queueMessage.IsTemplate,
                            CreationMode = ListingCreationMode.CreatedUsingCSV,
                            CSVFileName = fileNameBeingUploaded,
                            FileRowNumber = fileRowNumber
                        };

                        // Per-listing collections are reset before the main row is read.
                        // VariationValues is reset for each variation row instead.
                        this.VariationNames.Clear();
                        this.variationValuesByName.Clear();
                        this.mapOfSearchNameByInternalColumnNameLower.Clear();
                        this.mapOfCompatibilityValueBySearchName.Clear();
                        this.ListingCompatibilities.Clear();
                        
                        //setting the listing to null if error occurs
                        if (!await this.ProcessRowTypeMain(dr, this.listing).ConfigureAwait(false))
                        {
                            this.listing = null;
                        }
                        else
                        {
                            //set the currency since its not required in the csv
                            if (string.IsNullOrWhiteSpace(this.listing.Currency))
                            {
                                if (!string.IsNullOrWhiteSpace(this.listing.Site)
                                    && AvailableCurrenciesBySite.TryGetValue(this.listing.Site, out List<string> availableCurrencies)
                                    && availableCurrencies.Count == 1)
                                {
                                    this.listing.Currency = availableCurrencies[0];
                                }
                            }
                        }
                    }
                }
                else if(this.listing != null)
                {
                    if (this.IsRowTypeVariation(dr))
                    {
                        this.VariationValues.Clear();
                        // One bad variation row drops the whole listing, including variations that
                        // were already accepted from earlier rows.
                        if (!this.ProcessRowTypeVariation(dr, this.listing))
                        {
                            //setting the listing to null if error occurs
                            this.listing = null;
                        }
                    }
                    else if (this.IsRowTypeCompatibility(dr))
                    {
                        // A failed compatibility row drops the whole listing. A successful one
                        // appends its compatibilities, which FinalizeListingAsync saves after the
                        // listing.
                        var (success, compatibilities) = await this.ProcessRowTypeCompatibilityAsync(dr, this.listing).ConfigureAwait(false);
                        if (!success || compatibilities == null)
                        { 
                            this.listing = null; 
                        }
                        else
                        {
                            this.ListingCompatibilities.AddRange(compatibilities);
                        }
                    }
                }
            }

            // The last listing has no following main row to close it, so it is finalized here.
            if (this.listing != null)
            {
                await this.FinalizeListingAsync().ConfigureAwait(false);
                nbrSaved++;
            }
            queueMessage.InfoMessages.Clear();
            queueMessage.InfoMessages.Add($"# Saved: {nbrSaved}/{nbrToSave}, # of rows in file: {nbrInFile}, RetryCount: {queueMessage.RetryCount}");
            Console.WriteLine($"Function:  {nameof(CreateListingsFromCsv)}, # saved: {nbrSaved}/{nbrToSave}, # of rows in file: {nbrInFile}, RetryCount: {queueMessage.RetryCount} for CustomerId: {queueMessage.CustomerId}");

            // The queued compatibility saves are awaited before errors are collected. An exception
            // from any of them reaches the catch below.
            await Task.WhenAll(this.saveCompatibilityTasks).ConfigureAwait(false);

            //process all errors from data table
            ProcessErrors(queueMessage, dataTable);
        }
        catch (Exception ex)
        {
            // The exception is converted and stored, and the finally block then records it with
            // the message status.
            CodingError ce = await HandleException(queueMessage, ex).ConfigureAwait(false);
            codingError = ce;
        }
        finally
        {
            //see if there are any duplicate rows saved from csv file. if so, remove the latter entries.
            //this can happen if there are two requests for creating listings from csv file being processed at the same time.
            //we do not prevent this as we dont want to unnecessarily lock the database.
            await this.DeleteDuplicateListings().ConfigureAwait(false);

            //save state
            await db.SetMessageStatusToCompletedAsync(queueMessage, userError, codingError).ConfigureAwait(false);

            // The email receives the three counters as they stood when the run ended, including
            // runs that stopped early.
            await UtilsType.SendCreateOrUpdateListingsFromCSVProcessedEmailToSupport(queueMessage, nbrSaved, nbrToSave, nbrInFile, true).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Replaces the message's errors with one entry for each row that has an error, for example
    /// "Row #: 3, error: ...". Each entry is also logged together with the file name from
    /// DecodeFileUrl.
    /// </summary>
    private void ProcessErrors(QueueMessage queueMessage, DataTable dataTable)
    {
        //empty error messages in queue message
        queueMessage.Errors.Clear();

        Dictionary<int, String> mapOfErrorsByRowNumber = CollectAllErrorMessages(dataTable);
        string fileName = DecodeFileUrl(queueMessage.FileURL);

        foreach (int rowNumber in mapOfErrorsByRowNumber.Keys)
        {
            string errorMessage = mapOfErrorsByRowNumber[rowNumber];
            queueMessage.Errors.Add($"Row #: {rowNumber}, error: {errorMessage}");
            _log?.LogError("Error(s) in CSV File: {url}, Row #: {rowNbr}, error: {errorMessage}", fileName, rowNumber, errorMessage);
        }
    }

    private static string DecodeFileUrl(string fileURL)
    {
        //first url decode
        string decodedUrl = HttpUtility.UrlDecode(fileURL);

        //then again
        decodedUrl = HttpUtility.UrlDecode(decodedUrl);

        //split at just before @ if any as it contains the csv file name, and then split at last '/'
        int iPos = decodedUrl.IndexOf('@');
        if (iPos != -1)
        {
            decodedUrl = decodedUrl.Substring(0, iPos);
        }

        iPos = decodedUrl.LastIndexOf('/');
        if (iPos != -1)
        {
            decodedUrl = decodedUrl.Substring(iPos + 1, decodedUrl.Length - (iPos + 1));
        }
        return decodedUrl;
    }

    /// <summary>
    /// Removes duplicate imports of the same file row, which two runs for the same file can create
    /// at the same time. For each row number found more than once, the listing with the lowest
    /// ListingId is kept, so with ids 120 and 135 for row 7, listing 135 is deleted.
    /// </summary>
    private async Task DeleteDuplicateListings()
    {
        if (queueMessage == null)
        {
            return;
        }

        //this can happen if there are two requests for creating listings from csv file being processed at the same time.
        //we do not prevent this as we dont want to unnecessarily lock the database.
        try
        {
            // Exceptions in this cleanup are caught and ignored, so the status update and email in
            // RunAsync's finally block still run.
            List<int> allFileRowNumbers = await this.db.GetAllFileRowNumbersForCSVFileNameAsync(queueMessage.CustomerId, this.fileNameBeingUploaded, this.queueMessage.IsTemplate).ConfigureAwait(false);
            HashSet<int> rowNumbersFound = new HashSet<int>();
            List<int> rowNumbersToDelete = new List<int>();
            foreach (int rowNumber in allFileRowNumbers)
            {
                // HashSet.Add returns false for a number that was already seen, which marks it as
                // a duplicate.
                if (!rowNumbersFound.Add(rowNumber))// found again
                {
                    rowNumbersToDelete.Add(rowNumber);
                }
            }
            List<Task> deleteTasks = new List<Task>();
            foreach (int rowNumber in rowNumbersToDelete)
            {
                // The listings are fetched again by file name and row number, so their ListingIds
                // can be compared.
                List<Listing> listingsToDelete = await db.GetListingByFileRowNumberForCSVFileNameAsync(queueMessage.CustomerId, this.fileNameBeingUploaded, this.queueMessage.IsTemplate, rowNumber).ConfigureAwait(false);
                //sort by listing-id
                listingsToDelete.Sort((l1, l2) => l1.ListingId.CompareTo(l2.ListingId));
                //leave first one to remain, delete the remaining
                for (int index = 1; index < listingsToDelete.Count; index++)
                {
                    var listingToDelete = listingsToDelete[index];
                    deleteTasks.Add(db.DeleteListingAsync(listingToDelete.CustomerId, listingToDelete));
                }
            }
            // All deletes run at the same time and are awaited together.
            await Task.WhenAll(deleteTasks).ConfigureAwait(false);
            Console.WriteLine($"# of duplicates deleted: {deleteTasks.Count}");
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Completes the current listing and saves it once. It sets derived counts and weight parts,
    /// turns condition descriptor names into ids, builds the variation value sets, numbers the
    /// variations, then saves the listing, its folder link and its compatibilities.
    /// </summary>
    private async Task FinalizeListingAsync()
    {
        // A kilogram has 1000 grams and a pound has 16 ounces. These values split a single weight
        // into the major and minor parts the UI shows.
        int conversionFactorKgToGrams = 1000;
        int conversionFactorPoundsToOunces = 16;
        if (this.listing == null)
        {
            return;
        }

        // Cleared so that a listing created from a file is not linked to an existing eBay item.
        this.listing.eBayItemId = string.Empty;

        //calculate count of variations
        this.listing.NumVariations = this.listing.Variations != null ? this.listing.Variations.Count : 0;

        //calculate count of compatibilities
        this.listing.NumCompatibilities = this.ListingCompatibilities != null ? this.ListingCompatibilities.Count : 0;

        //set additional weight-units since UI expects it
        if (listing.MeasurementSystem == MeasurementSystemCodeType.Metric.ToString())
        {
            // Metric example: 2500 grams gives WeightMajor 2 and WeightMinor 500, while 800 grams
            // gives 0 and 800.
            if (this.listing.WeightInGrams.HasValue)
            {
                this.listing.WeightMajor = this.listing.WeightInGrams >= conversionFactorKgToGrams ? (int)(this.listing.WeightInGrams / conversionFactorKgToGrams ) : 0;
                this.listing.WeightMinor = this.listing.WeightInGrams - (this.listing.WeightMajor * conversionFactorKgToGrams);
            }
        }
        else
        {
            // Any measurement system other than Metric, including a blank one, uses ounces. For
            // example, 40 ounces gives WeightMajor 2 and WeightMinor 8.
            if (this.listing.WeightInOunces.HasValue)
            {
                this.listing.WeightMajor = this.listing.WeightInOunces >= conversionFactorPoundsToOunces ? (int)(this.listing.WeightInOunces / conversionFactorPoundsToOunces ) : 0;
                this.listing.WeightMinor = this.listing.WeightInOunces - (this.listing.WeightMajor * conversionFactorPoundsToOunces);
            }
        }

        //set Condition Descriptors Data in Listing for Condition Descriptors to display correctly in UI
        if (!string.IsNullOrWhiteSpace(this.listing.Site)
            && !string.IsNullOrWhiteSpace(this.listing.PrimaryCategoryId)
            && Enum.TryParse(this.listing.Site, out SiteCodeType siteCode))
        {
            // A condition policy is looked up only when the site parses as a SiteCodeType and a
            // primary category is set.
            WLItemConditionPolicy wlItemConditionPolicy = null;
            string marketPlaceId = eBayAPIManagerType.GetDefaultCategoryTreeIdForMarketplaceId(eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode));
            string key = marketPlaceId + "_" + this.listing.PrimaryCategoryId;
            // The cache is checked first, and the database is queried on a miss.
            if (!this.mapOfWLItemConditionPolicyByCategoryId.TryGetValue(key, out wlItemConditionPolicy))
            {
                wlItemConditionPolicy = await db.GetWLItemConditionPolicyForCategoryAsync(marketPlaceId, this.listing.PrimaryCategoryId).ConfigureAwait(false);
                if(wlItemConditionPolicy != null)
                {
                    this.mapOfWLItemConditionPolicyByCategoryId.Add(key, wlItemConditionPolicy);
                }
            }
            // Without a policy, the condition and descriptor values stay exactly as written in the
            // CSV.
            if (wlItemConditionPolicy != null)
            {
                EncodeConditionDescriptorDataOfListing(this.listing, wlItemConditionPolicy);
            }
        }

        this.variationValuesByName.Clear();
        // Names and values are taken from every accepted V row. A repeated name keeps each of its
        // values only once.
        foreach (NameAndValue variationNameAndValue in this.listing.Variations.SelectMany(v => v.NamesAndValues))
        {
            string variationName = variationNameAndValue.Name;
            string variationValue = variationNameAndValue.Value;
            // Example: variation rows (Color=Red, Size=M) and (Color=Red, Size=L) give Color→{Red}
            // and Size→{M, L}.
            if (variationValuesByName.ContainsKey(variationName))
            {
                if (!variationValuesByName[variationName].Contains(variationValue))
                {
                    variationValuesByName[variationName].Add(variationValue);
                }
            }
            else
            {
                variationValuesByName.Add(variationName, new HashSet<string>{variationValue});
            }
        }

        // One NameAndValues entry is added per distinct variation name, listing its distinct
        // values.
        foreach (string variationName in variationValuesByName.Keys)
        {
            NameAndValues nav = new NameAndValues
            {
                Name = variationName,
                Values = new List<string>(this.variationValuesByName[variationName])
            };
            this.listing.ValuesSelectedForEachVariationName.Add(nav);
        }

        // Variations are numbered from 1 in the order their rows appeared under the main row.
        int variationId = 1;
        foreach (ListingVariation lv in this.listing.Variations)
        {
            lv.VariationId = variationId++;
        }

        //write main part of listing in db
        if (!string.IsNullOrWhiteSpace(this.folderName) || ListingCompatibilities != null && ListingCompatibilities.Count > 0)
        {
            //when querying listing, only its Id is returned in savelisting Response.
            //have to reassign it to listing object for the comp. later.
            if (await db.SaveListingAsync(queueMessage.CustomerId, this.listing).ConfigureAwait(false))
            {
                if (!string.IsNullOrWhiteSpace(this.folderName))
                {
                    await this.ProcessFolderName(this.folderName, this.listing).ConfigureAwait(false);
                }
            }
        }

        // Each compatibility gets the ListingId set by the save above, and its save is queued in
        // saveCompatibilityTasks rather than awaited.
        if (ListingCompatibilities != null && ListingCompatibilities.Count > 0)
        {
            foreach(ListingCompatibility c in ListingCompatibilities)
            {
                c.ListingId = listing.ListingId;
                this.saveCompatibilityTasks.Add(this.db.SaveListingCompatibilityAsync(queueMessage.CustomerId, c));
            }
        }
        else if (string.IsNullOrWhiteSpace(this.folderName))// no compatibilities and also no folderName
        {
            // This save runs only when there is neither a folder nor a compatibility. The three
            // branches together save each listing once.
            await db.SaveListingAsync(queueMessage.CustomerId, this.listing).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Rewrites the listing's condition and condition descriptors from display text to ids by using
    /// the category's policy. Only the first policy condition that matches is used.
    /// </summary>
    private static void EncodeConditionDescriptorDataOfListing(Listing listing, WLItemConditionPolicy wlItemConditionPolicy)
    {
        // A listing without descriptors is left completely unchanged, including its ConditionId.
        if (listing.ConditionDescriptors == null || listing.ConditionDescriptors.Length == 0)
        {
            return;
        }

        foreach (WLItemCondition itemCondition in wlItemConditionPolicy.ItemConditions)
        {
            // The condition matches by id or by description. A description written in the CSV is
            // replaced by the id of the matching condition.
            if (itemCondition.ConditionId == listing.ConditionId
                || itemCondition.ConditionDescription == listing.ConditionId)
            {
                listing.ConditionId = itemCondition.ConditionId;
                foreach (ConditionDescriptorType cdt in listing.ConditionDescriptors)
                {
                    // Only descriptors with values are translated. The descriptor built with Value
                    // set to null in ProcessRowTypeMain is skipped here and keeps its
                    // AdditionalInfo as written.
                    if (cdt.Value != null && cdt.Value.Length > 0)
                    {
                        foreach (WLItemConditionDescriptor wlItemConditionDescriptor in itemCondition.ConditionDescriptors)
                        {
                            // cdt.Name holds the fixed descriptor id chosen in ProcessRowTypeMain,
                            // and it is compared with the policy's descriptor ids.
                            if (cdt.Name == wlItemConditionDescriptor.ConditionDescriptorId)
                            {
                                bool isFound = false;
                                foreach (WLItemConditionDescriptorValue wlItemConditionDescriptorValue in wlItemConditionDescriptor.ConditionDescriptorValues)
                                {
                                    // An exact value name is replaced by its id. Only the first
                                    // value of a descriptor is ever translated.
                                    if (cdt.Value[0] == wlItemConditionDescriptorValue.ConditionDescriptorValueName)
                                    {
                                        isFound = true;
                                        cdt.Value[0] = wlItemConditionDescriptorValue.ConditionDescriptorValueId;
                                        break;
                                    }
                                }
                                // Fallback matching: the CSV text may be the start of a value
                                // name, or the part in parentheses at its end. For example, for
                                // the value name "Excellent (X1)", both "Excellent" and "X1"
                                // match.
                                if (!isFound)
                                {
                                    string currentValue = cdt.Value[0];
                                    string idInParen = "(" + cdt.Value[0] + ")";
                                    foreach (WLItemConditionDescriptorValue wlItemConditionDescriptorValue in wlItemConditionDescriptor.ConditionDescriptorValues)
                                    {
                                        if (wlItemConditionDescriptorValue.ConditionDescriptorValueName.StartsWith(currentValue)
                                            || wlItemConditionDescriptorValue.ConditionDescriptorValueName.EndsWith(idInParen))
                                        {
                                            cdt.Value[0] = wlItemConditionDescriptorValue.ConditionDescriptorValueId;
                                            break;
                                        }
                                    }
                                }
                                // The search stops at the first policy descriptor with the same
                                // id.
                                break;
                            }
                        }
                    }
                }
                return;
            }
        }
    }

    /// <summary>
    /// The first configured row-type column that exists in the file decides the type. A blank cell
    /// or "M" in any case means a main row. If the file has no row-type column, or the cell is not
    /// text, every row counts as a main row.
    /// </summary>
    private bool IsRowTypeMain(DataRow dr)
    {
        string rowType = null;
        foreach (string rowTypeColumnName in ExcelColumnNames.ColumnNameRowTypes)
        {
            if (this.columnNamesInExcelLower.Contains(rowTypeColumnName.ToLowerInvariant()))
            {
                rowType = dr[rowTypeColumnName] as string;
                break;
            }
        }
        if (string.IsNullOrWhiteSpace(rowType) || rowType.Equals("m", StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same column lookup as IsRowTypeMain, but only "V" in any case counts; a blank cell never
    /// does.
    /// </summary>
    private bool IsRowTypeVariation(DataRow dr)
    {
        string rowType = null;
        foreach (string rowTypeColumnName in ExcelColumnNames.ColumnNameRowTypes)
        {
            if (this.columnNamesInExcelLower.Contains(rowTypeColumnName.ToLowerInvariant()))
            {
                rowType = dr[rowTypeColumnName] as string;
                break;
            }
        }
        if (!string.IsNullOrWhiteSpace(rowType) && rowType.Equals("v", StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same column lookup again, and only "C" in any case counts.
    /// </summary>
    private bool IsRowTypeCompatibility(DataRow dr)
    {
        string rowType = null;
        foreach (string rowTypeColumnName in ExcelColumnNames.ColumnNameRowTypes)
        {
            if (this.columnNamesInExcelLower.Contains(rowTypeColumnName.ToLowerInvariant()))
            {
                rowType = dr[rowTypeColumnName] as string;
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
    /// Fills the listing from one main row. It copies each non-blank cell into a Listing property
    /// or a prefix-based collection, then adds defaults, resolves names to ids, and checks the
    /// mandatory values. It returns false when the row must be dropped. Conversion problems that
    /// are only written to the error cell do not stop the row.
    /// </summary>
    private async Task<bool> ProcessRowTypeMain(DataRow dr, Listing listing)
    {
        // Cleared so that a folder from the previous main row cannot carry over to this listing.
        folderName = null;
        string descriptionTemplateTitle = null;
        // Condition descriptor values and custom field values are collected during the column loop
        // and turned into listing data after it.
        Dictionary<string, string[]> mapOfConditionDescriptorValuesByName = new Dictionary<string, string[]>();
        Dictionary<string, string> customFieldValueByName = new Dictionary<string, string>();

        foreach (string columnNameInExcel in this.columnNamesInExcelLower)
        {
            string listingPropertyName = null;

            //determine the internal column name if mapping is being used. The internal column name will be used
            //to determine the listing property which is used to write to listing object.
            string internalColumnName = columnNameInExcel;
            // With a map, the header's internal name is used for all matching below. Without one,
            // the lowercased header itself acts as the internal name.
            if (this.isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.TryGetValue(columnNameInExcel, out string internalName))
            {
                internalColumnName = internalName;
            }

            //the actual column header which appears in Excel. may be different in character case
            string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[columnNameInExcel];

            //ignore the columns which must be skipped
            if (ExcelColumnNames.IseBayItemIdColumnName(actualColumnNameInExcel) 
                || ExcelColumnNames.IsListingIdColumnName(actualColumnNameInExcel)
                || ExcelColumnNames.IsListingStatusColumnName(actualColumnNameInExcel)
                || this.ListOfInternalNamesLowerToIgnore().Contains(internalColumnName))
            {
                // Identifier and status columns are never copied into a new listing, whether they
                // are recognized by header or by internal name.
                continue;
            }

            string value = null;
            // A DBNull cell stays null, and a blank cell is skipped below. A blank cell therefore
            // never clears a value.
            if (dr[actualColumnNameInExcel] != DBNull.Value)
            {
                value = Convert.ToString(dr[actualColumnNameInExcel]);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }

            //allow for '`' to be specified in csv as first char to avoid getting value converted to number by Excel
            if (value.StartsWith('`'))
            {
                // Example: "`00123" becomes "00123". TrimStart removes every leading backtick, not
                // only the first.
                value = value.TrimStart('`');
            }

            //check CF property
            if (internalColumnName.StartsWith("CF:", StringComparison.InvariantCultureIgnoreCase))
            {
                // The custom field name is taken from the header as written, after "CF:" and
                // trimmed. For example, "CF: Color " gives "Color". It is not taken from the
                // mapped name.
                string cfName = actualColumnNameInExcel.Substring("CF:".Length, actualColumnNameInExcel.Length - "CF:".Length).Trim();
                if (!string.IsNullOrWhiteSpace(cfName) && !string.IsNullOrWhiteSpace(value))
                {
                    customFieldValueByName.Add(cfName, value);
                }
                continue;
            }

            //check general property
            if (this.mapOfPropertyNameByExcelColumnNameLower.TryGetValue(internalColumnName, out listingPropertyName))
            {
                //find the property and set it
                PropertyInfo pInfo = this.properties.FirstOrDefault(p => p.Name == listingPropertyName);
                if (pInfo != null)
                {
                    // A conversion failure writes the exception message into the row's error cell,
                    // but the row is not rejected, and the listing is saved without that value.
                    try
                    {
                        // ListingDuration accepts a plain day count: "7" is stored as "Days_7",
                        // while text such as "Days_30" is stored unchanged.
                        if (listingPropertyName == "ListingDuration")
                        {
                            try
                            {
                                if (value != null)
                                {
                                    //Values for Days are specified in File in Int so we have to handle this case of converting it to String
                                    // Days_7 ...
                                    if (Int32.TryParse(value.ToString(), out int amt))
                                    {
                                        listing.ListingDuration = $"Days_{amt}";
                                    }
                                    else
                                    {
                                        listing.ListingDuration = value.ToString();
                                    }
                                }
                                continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                        // Convert.ChangeType cannot target Nullable<T> directly, so the underlying
                        // type is used. For example, "12.5" for a decimal? property is converted
                        // to 12.5. The conversion follows the current culture.
                        Type t = pInfo.PropertyType;
                        Type u = IsNullableType(t) ? Nullable.GetUnderlyingType(t) : t;
                        object safeValue = Convert.ChangeType(value, u);
                        pInfo.SetValue(listing, safeValue);
                    }
                    catch (Exception ex)
                    {
                        //writing error to DataRow for now. may need to implement better mechanism as in other parts of the  app.
                        dr[this.dcErrorMessage] = ex.Message;
                    }
                }
                // A column that maps to a Listing property never reaches the prefix checks below.
                continue;
            }

            // Picture columns are recognized by the "Picture" prefix. A value that is not an http
            // or https URL is treated as a local file only in desktop mode.
            if (internalColumnName.StartsWith("Picture", StringComparison.InvariantCultureIgnoreCase))
            {
                //in desktop application, the picture might be a local path. in this case, upload to blob storage.
                string urlOrFilePath = value.ToString();

                if (!urlOrFilePath.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                        && !urlOrFilePath.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    //move picture to blob storage for later  upload to eBay
                    if (this.IsDesktop)
                    {
                        // The file must exist on the machine running the import. Otherwise, an
                        // error is written and this picture is skipped.
                        if (File.Exists(urlOrFilePath))
                        {
                            string uploadError = null;
                            string pictureUrl = null;
                            (uploadError, pictureUrl) = await this.UploadLocalPictureAsync(urlOrFilePath).ConfigureAwait(false);
                            // Upload errors are written to the row and only this picture is
                            // skipped, so the rest of the row is still read.
                            if (!string.IsNullOrWhiteSpace(uploadError))
                            {
                                dr[this.dcErrorMessage] = uploadError;
                                continue;
                            }
                            else if (string.IsNullOrWhiteSpace(pictureUrl))
                            {
                                uploadError = $"Could not upload picture '{urlOrFilePath}' to server.";
                                dr[this.dcErrorMessage] = uploadError;
                                continue;
                            }
                            // From here on, the uploaded URL stands in for the local path.
                            urlOrFilePath = pictureUrl;
                        }
                        else
                        {
                            string uploadError = $"Picture '{urlOrFilePath}' does not exist.";
                            dr[this.dcErrorMessage] = uploadError;
                            continue;
                        }
                    }
                }

                // A value that is still not a URL after the upload step gets an error note, but
                // the row stays valid without that picture.
                if (!urlOrFilePath.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                        && !urlOrFilePath.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                {
                    dr[ERROR_MESSAGE] = this.localizer["Pictures must be http or https URL"];
                }
                else
                {
                    // Sno is the picture's 1-based position among the pictures this row has added
                    // so far.
                    Picture picture = new Picture
                    {
                        Sno = listing.Pictures.Count + 1,
                        UploadedPath = urlOrFilePath
                    };
                    listing.Pictures.Add(picture);
                }
                continue;
            }

            //check IS (Item Specific) column name
            if (internalColumnName.StartsWith("IS:", StringComparison.InvariantCultureIgnoreCase))
            {
                // '|' separates several values for one item specific, e.g. "Red|Blue" adds two
                // entries named after the header, or after the internal name a map gives it.
                // Empty parts are dropped.
                string[] isvalues = (value ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
                // The item-specific name comes from the map's internal name in its stored casing,
                // or else from the header as written, with "IS:" removed. For example, "IS:Brand"
                // with "Acme|Zenith" adds Brand=Acme and Brand=Zenith.
                string isColumnName = this.isMappingInUse && mapOfInternalNameByExcelColumnNameLower.ContainsKey(columnNameInExcel) ? mapOfInternalNameByExcelColumnNameLower[columnNameInExcel] : actualColumnNameInExcel;
                foreach (string isValue in isvalues)
                {
                    ListingItemSpecific lis = new ListingItemSpecific
                    {
                        Name = isColumnName.Substring("IS:".Length, isColumnName.Length - "IS:".Length).Trim(),
                        Value = isValue.Trim()
                    };
                    listing.ItemSpecifics.Add(lis);
                }
                continue;
            }

            //check CD SpecifiC column names
            if (internalColumnName.StartsWith("CD:", StringComparison.InvariantCultureIgnoreCase))
            {
                // The descriptor name is the lowercased internal name after "CD:", for example
                // "grade" from "cd:grade". It is matched to an id after the loop.
                string internalValue = internalColumnName.Substring("CD:".Length, internalColumnName.Length - "CD:".Length);
                // Several descriptor values are separated by '|', and empty parts are dropped.
                string[] values = (value ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries);
                mapOfConditionDescriptorValuesByName.Add(internalValue, values);
                continue;
            }

            //check Variation name
            if (internalColumnName.StartsWith("V:Name", StringComparison.InvariantCultureIgnoreCase))
            {
                // Variation names are collected in column order. Variation rows supply values in
                // the same order.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.VariationNames.Add(value);
                }
                continue;
            }

            //check Compatibility name
            if (internalColumnName.StartsWith("CP:Name", StringComparison.InvariantCultureIgnoreCase))
            {
                // Compatibility names are keyed by their internal column name, for example
                // "cp:name1"→"Make", so that compatibility rows can find the value in the same
                // column.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this.mapOfSearchNameByInternalColumnNameLower.Add(internalColumnName, value);
                }
                continue;
            }

            //check picture variation name
            if (internalColumnName.StartsWith("V:PictureVariationName", StringComparison.InvariantCultureIgnoreCase))
            {
                // The picture variation name is checked against the variation names once the loop
                // has finished.
                listing.PictureVariationSpecificName = value;
                continue;
            }

            //check for folder name
            if (IsFolderName(internalColumnName))
            {
                // The folder name is only taken here when the column did not already map to a
                // Listing property. FinalizeListingAsync uses it.
                folderName = value; continue;
            }

            //check for description template name
            if (IsDescriptionTemplateTitle(internalColumnName))
            {
                // The description template title from this column is resolved to an id after the
                // loop, before the DescriptionTemplateName property is tried.
                descriptionTemplateTitle = value; continue;
            }
        }

            //EbayUser and Site can be derived at Server when user has exactly 1 of either eBayUser or Site.
        if (string.IsNullOrWhiteSpace(listing.eBayUserId))
        {
            ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "eBayUserId");
            if (property != null && property.AvailableValues != null && property.AvailableValues.Count == 1)
            {
                this.listing.eBayUserId = property.AvailableValues[0].Value;
            }
        }
        // A blank site is filled in the same way, only when exactly one site is available.
        if (string.IsNullOrWhiteSpace(listing.Site))
        {
            ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "Site");
            if (property != null && property.AvailableValues != null && property.AvailableValues.Count == 1)
            {
                this.listing.Site = property.AvailableValues[0].Value;
            }
        }

        // A picture variation name must be one of this row's V:Name values. Otherwise the listing
        // is dropped.
        if (!string.IsNullOrWhiteSpace(listing.PictureVariationSpecificName))
        {
            if (this.VariationNames == null || !this.VariationNames.Contains(listing.PictureVariationSpecificName))
            {
                dr[ERROR_MESSAGE] = this.localizer["Picture Variation Name must be one of Variation Names in Row Type 'M'"];
                return false;
            }
        }

        // Only four descriptor names are recognized, each mapped to a fixed id. Descriptors with
        // any other name are dropped without an error.
        List<ConditionDescriptorType> cdts = new List<ConditionDescriptorType>();
        if (mapOfConditionDescriptorValuesByName.Count > 0)
        {
            foreach (string internalName in mapOfConditionDescriptorValuesByName.Keys)
            {
                string name = string.Empty;
                if (internalName.Equals("professional grader", StringComparison.InvariantCultureIgnoreCase))
                {
                    name = "27501";
                }
                else if (internalName.Equals("grade", StringComparison.InvariantCultureIgnoreCase))
                {
                    name = "27502";
                }
                else if (internalName.Equals("certification number", StringComparison.InvariantCultureIgnoreCase))
                {
                    name = "27503";
                }
                else if (internalName.Equals("card condition", StringComparison.InvariantCultureIgnoreCase))
                {
                    name = "40001";
                }
                else
                {
                    name = string.Empty;
                }
                if (!string.IsNullOrWhiteSpace(name))
                {
                    ConditionDescriptorType cdt = new ConditionDescriptorType { Name = name, Value = mapOfConditionDescriptorValuesByName[internalName] };
                    //handle CONDITION_DESCRIPTOR_NAME_27503 differently as its description provided in CSV instead of ID like other descriptor types
                    if (name == "27503")
                    {
                        cdt.Value = null;
                        // Only the first '|' part is kept as AdditionalInfo.
                        cdt.AdditionalInfo = mapOfConditionDescriptorValuesByName[internalName][0];
                    }
                    cdts.Add(cdt);
                }
            }
        }
        // With no recognized descriptors, the array is null, and
        // EncodeConditionDescriptorDataOfListing then leaves the listing alone.
        if (cdts.Count > 0)
        {
            this.listing.ConditionDescriptors = cdts.ToArray();
        }
        else
        {
            this.listing.ConditionDescriptors = null;
        }

        //confirm that all mandatory columns where value is required have a value.
        if (!this.ConfirmAllMandatoryColumnValuesAreSpecified(this.mandatoryProperties, dr))
        {
            // A missing mandatory value drops the listing.
            // ConfirmAllMandatoryColumnValuesAreSpecified has already written the error.
            return false;
        }

        // The template id is resolved first from the title column, then from the
        // DescriptionTemplateName property, and each step runs only while no id is set. An unknown
        // title leaves the id null.
        if (this.listing.AdTemplateId == null && !string.IsNullOrWhiteSpace(descriptionTemplateTitle))
        {
            this.ProcessDescriptionTemplateTitle(descriptionTemplateTitle, this.listing);
        }
        if (this.listing.AdTemplateId == null && !string.IsNullOrWhiteSpace(this.listing.DescriptionTemplateName))
        {
            this.ProcessDescriptionTemplateTitle(this.listing.DescriptionTemplateName, this.listing);
        }

        // Storage location, consignor and consignor policy names are turned into ids in the same
        // way, only when the id is empty. Names that are not found leave the id null.
        if (this.listing.StorageLocationId == null && !string.IsNullOrWhiteSpace(this.listing.StorageLocationName))
        {
            this.ProcessStorageLocationName(this.listing.StorageLocationName, this.listing);
        }

        if (this.listing.ConsignorId == null && !string.IsNullOrWhiteSpace(this.listing.ConsignorName))
        {
            this.ProcessConsignorName(this.listing.ConsignorName, this.listing);
        }

        if (this.listing.ConsignorPolicyId == null && !string.IsNullOrWhiteSpace(this.listing.ConsignorPolicyName))
        {
            this.ProcessConsignorPolicyName(this.listing.ConsignorPolicyName, this.listing);
        }

        //process payment profile if it is set to non-numeric value
        if (string.IsNullOrWhiteSpace(listing.PaymentProfileId) && !string.IsNullOrWhiteSpace(listing.PaymentProfileName))
        {
            // Profile name columns are used only when the matching profile id is blank.
            this.ProcessPaymentProfile(listing.PaymentProfileName, listing);
        }
        if (string.IsNullOrWhiteSpace(listing.ShippingProfileId) && !string.IsNullOrWhiteSpace(listing.ShippingProfileName))
        {
            this.ProcessShippingProfile(listing.ShippingProfileName, listing);
        }
        if (string.IsNullOrWhiteSpace(listing.ReturnProfileId) && !string.IsNullOrWhiteSpace(listing.ReturnProfileName))
        {
            this.ProcessReturnProfile(listing.ReturnProfileName, listing);
        }
        
        // Any profile id that is not a whole number is then treated as a profile name. For
        // example, ShippingProfileId "Standard" is looked up, and if it is not found the id
        // becomes null. A blank id also ends as null.
        if (!long.TryParse(this.listing.PaymentProfileId, out long paymentProfileID))
        {
            this.ProcessPaymentProfile(this.listing.PaymentProfileId, this.listing);
        }
        if (!long.TryParse(this.listing.ShippingProfileId, out long shippingProfileID))
        {
            this.ProcessShippingProfile(this.listing.ShippingProfileId, this.listing);
        }
        if (!long.TryParse(this.listing.ReturnProfileId, out long returnProfileID))
        {
            this.ProcessReturnProfile(this.listing.ReturnProfileId, this.listing);
        }

        //process shipping cost overrides
        this.ProcessShippingCostOverrides(this.columnNamesInExcelLower, dr, this.listing);

        // Custom fields are set only when the row has at least one, and they replace the listing's
        // list.
        if (customFieldValueByName.Count > 0)
        {
            //fetch all custom fields defined for user
            this.listing.CustomFields = new List<NameAndValue>();
            foreach (string cfName in customFieldValueByName.Keys)
            {
                this.listing.CustomFields.Add(new NameAndValue { Name = cfName, Value = customFieldValueByName[cfName] });
            }
        }

        // True means the row is usable, even if some cells wrote errors that the run will report.
        return true;
    }

    /// <summary>
    /// Uploads a local picture for the current customer and returns an error text or the new URL.
    /// </summary>
    private async Task<(string error, string pictureUrl)> UploadLocalPictureAsync(string fileToUpload)
    {
        return await this.SavePictureInBlobStorage(queueMessage.CustomerId, fileToUpload).ConfigureAwait(false);
    }

    /// <summary>
    /// Lowercase internal names of columns that are never copied into a new listing. The list is
    /// rebuilt on every call.
    /// </summary>
    private List<string> ListOfInternalNamesLowerToIgnore()
    {
        return new List<string>() { 
            "ListingId".ToLowerInvariant() ?? "",
            "eBayItemId".ToLowerInvariant() ?? "",
            "ListingStatus".ToLowerInvariant() ?? ""
        };
    }

    /// <summary>
    /// Each of these helpers accepts the joined and the spaced form of a name, ignoring case, so
    /// they also match the lowercased internal names used in the row loops.
    /// </summary>
    private static bool IsFolderName(string internalName)
    {
        return internalName.Equals("FolderName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Folder Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsDescriptionTemplateTitle(string internalName)
    {
        return internalName.Equals("DescriptionTemplateName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Description Template Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsStorageLocationName(string internalName)
    {
        return internalName.Equals("StorageLocationName", StringComparison.InvariantCultureIgnoreCase)
           || internalName.Equals("Storage Location Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsConsignorName(string internalName)
    {
        return internalName.Equals("ConsignorName", StringComparison.InvariantCultureIgnoreCase)
          || internalName.Equals("Consignor Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsConsignorPolicyName(string internalName)
    {
        return internalName.Equals("ConsignorPolicyName", StringComparison.InvariantCultureIgnoreCase)
              || internalName.Equals("Consignor Policy Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsPaymentProfileName(string internalName)
    {
        return internalName.Equals("PaymentProfileName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Payment Profile Name", StringComparison.InvariantCultureIgnoreCase);
    }
    private static bool IsShippingProfileName(string internalName)
    {
        return internalName.Equals("ShippingProfileName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Shipping Profile Name", StringComparison.InvariantCultureIgnoreCase);
    }
    /// <summary>
    /// Return profile names accept four spellings, with and without "Policy".
    /// </summary>
    private static bool IsReturnProfileName(string internalName)
    {
        return internalName.Equals("ReturnProfileName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Return Profile Name", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("ReturnPolicyProfileName", StringComparison.InvariantCultureIgnoreCase)
            || internalName.Equals("Return Policy Profile Name", StringComparison.InvariantCultureIgnoreCase);
    }
    /// <summary>
    /// Builds one variation of the open listing from a variation row. It returns false when the row
    /// must drop the whole listing, which happens when there are no variation names, the picture
    /// variation name is wrong, a number cannot be read, a picture URL is bad, or the value count
    /// does not match.
    /// </summary>
    private bool ProcessRowTypeVariation(System.Data.DataRow dr, Listing listing)
    {
        if (this.VariationNames == null || this.VariationNames.Count == 0)
        {
            dr[ERROR_MESSAGE] = this.localizer["No Variation Names found in Row Type 'M'"];
            return false;
        }
        //set the variation name to the first one found if user has not entered this value
        if (string.IsNullOrWhiteSpace(this.listing.PictureVariationSpecificName))
        {
            // When the main row named no picture variation, the first variation name is used.
            this.listing.PictureVariationSpecificName = this.VariationNames[0];
        }
        else if (!this.VariationNames.Contains(this.listing.PictureVariationSpecificName))
        {
            dr[ERROR_MESSAGE] = this.localizer["Picture Variation Name must be one of Variation Names in Row Type 'M'"];
            return false;
        }

        // A blank price, quantity or original retail price stays 0 in the variation.
        string sku = null;
        decimal startPrice = 0;
        int quantity = 0;
        string upc = null;
        string isbn = null;
        string ean = null;
        decimal originalRetailPrice = 0;
        string mpn = null;

        List<Picture> pictures = new List<Picture>();

        // This loop walks the same header set as ProcessRowTypeMain, so each value lines up with
        // the V:Name column its name came from.
        foreach (string columnNameInExcel in this.columnNamesInExcelLower)
        {
            //determine the internal column name if mapping is being used. The internal column name will be used
            //to determine the listing property which is used to write to listing object.
            string internalColumnName = columnNameInExcel;
            if (this.isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.ContainsKey(columnNameInExcel))
            {
                internalColumnName = mapOfInternalNameLowerByExcelColumnNameLower[columnNameInExcel];
            }
            //the actual column header which appears in Excel. may be different in character case
            string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[columnNameInExcel];

            //read the cell value using the correct letter value per map
            object value = null;
            string valueAsString = null;
            if (dr[actualColumnNameInExcel] != DBNull.Value)
            {
                value = dr[actualColumnNameInExcel];
                if (value != null)
                {
                    valueAsString = value.ToString();
                }
            }

            //check variation name
            if (internalColumnName.StartsWith("V:Name", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    // Blank V:Name cells are not added, so they do not count toward the match with
                    // the names.
                    VariationValues.Add(valueAsString);
                }
                continue;
            }

            //check for sku
            if (internalColumnName.Equals("V:SKU", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    sku = valueAsString;
                }
                continue;
            }

            //check for price
            if (internalColumnName.Equals("V:Price", StringComparison.InvariantCultureIgnoreCase))
            {
                // Price is read with decimal.TryParse in the current culture. Text that cannot be
                // read drops the listing with an error.
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    if (!decimal.TryParse(valueAsString, out startPrice))
                    {
                        dr[ERROR_MESSAGE] = this.localizer["Variation Price is invalid in Row Type 'V'"];
                        return false;
                    }
                }
                    
                continue;
            }

            //check for quantity
            if (internalColumnName.Equals("V:Quantity", StringComparison.InvariantCultureIgnoreCase))
            {
                // Quantity must be a whole number. A value like "2.5" drops the listing.
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    if (!Int32.TryParse(valueAsString, out quantity))
                    {
                        dr[ERROR_MESSAGE] = this.localizer["Variation Quantity is invalid in Row Type 'V'"];
                        return false;
                    }
                }
                continue;
            }

            //check for upc
            if (internalColumnName.Equals("V:UPC", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    upc = valueAsString;
                }
                continue;
            }

            //check for isbn
            if (internalColumnName.Equals("V:ISBN", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    isbn = valueAsString;
                }
                continue;
            }

            //check for ean
            if (internalColumnName.Equals("V:EAN", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    ean = valueAsString;
                }
                continue;
            }

            //check for OriginalRetailPrice
            if (internalColumnName.Equals("V:OriginalRetailPrice", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    // An unreadable original retail price also drops the listing.
                    if (!decimal.TryParse(valueAsString, out originalRetailPrice))
                    {
                        return false;
                    }
                }
                continue;
            }

            //check for mpn
            if (internalColumnName.Equals("V:MPN", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    mpn = valueAsString;
                }
                continue;
            }

            //check for pictures
            if (internalColumnName.StartsWith("V:Picture", StringComparison.InvariantCultureIgnoreCase))
            {
                // Variation pictures must already be http or https URLs. No local upload is done
                // for them, and any other value drops the listing.
                if (!string.IsNullOrWhiteSpace(valueAsString))
                {
                    if (!string.IsNullOrWhiteSpace(valueAsString)
                        && !valueAsString.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                        && !valueAsString.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        dr[ERROR_MESSAGE] = this.localizer["Variation Pictures must be http or https URL"];
                        return false;
                    }
                    else
                    {
                        Picture picture = new Picture
                        {
                            Sno = pictures.Count + 1,
                            UploadedPath = valueAsString
                        };
                        pictures.Add(picture);
                    }
                }
                continue;
            }
        }

        // Example: with the names Color and Size, a row that fills only Color has 1 value against
        // 2 names and is rejected.
        if (this.VariationValues.Count != this.VariationNames.Count)
        {
            dr[ERROR_MESSAGE] = this.localizer["Count of Variation Values in Row Type 'V' must be exactly equal to count of Variation Names in Row Type 'M'"];
            return false;
        }

        List<NameAndValue> namesAndValues = new List<NameAndValue>();
        string variationSpecificValueIfAny = null;
        // Names and values are paired by position. The value that belongs to the picture variation
        // name is also kept for the variation pictures.
        for (int indexVariation = 0; indexVariation < VariationNames.Count; indexVariation++)
        {
            NameAndValue nav = new NameAndValue
            {
                Name = this.VariationNames[indexVariation],
                Value = this.VariationValues[indexVariation]
            };
            namesAndValues.Add(nav);

            //this value (If it exists) will be applied to variation pictures (if any are associated with this variation row)
            if(this.VariationNames[indexVariation] == listing.PictureVariationSpecificName)
            {
                variationSpecificValueIfAny = this.VariationValues[indexVariation];
            }
        }

        // The variation is added even when none of its SKU or product codes are filled in.
        ListingVariation lv = new ListingVariation
        {
            SKU = sku,
            StartPrice = startPrice,
            Quantity = quantity,
            NamesAndValues = namesAndValues,
            UPC = upc,
            ISBN = isbn,
            EAN = ean,
            OriginalRetailPrice = originalRetailPrice,
            MPN = mpn
        };
        listing.Variations.Add(lv);

        // Pictures are attached under the value of the picture variation name, for example
        // Color=Red, so they group by that value.
        if (pictures.Count > 0)
        {
            ListingVariationPicture lvp = new ListingVariationPicture
            {
                VariationSpecificValue = variationSpecificValueIfAny,
                Pictures = pictures
            };
            listing.VariationPictures.Add(lvp);
        }


        return true;
    }

    /// <summary>
    /// Turns one compatibility row into compatibilities. It checks the listing's site and category,
    /// normalizes the search names from the main row, and validates the value count. It then
    /// queries the compatibility repository using the values, or uses the row's own name and value
    /// pairs when no value matches a known search name.
    /// </summary>
    private async Task<(bool success, List<ListingCompatibility> Compatibilities)> ProcessRowTypeCompatibilityAsync(DataRow dr, Listing listing)
    {
        // Values cannot be matched to names unless the main row named at least one compatibility
        // column.
        if (this.mapOfSearchNameByInternalColumnNameLower == null || this.mapOfSearchNameByInternalColumnNameLower.Count == 0)
        {
            dr[ERROR_MESSAGE] = this.localizer["No Compatibility Names found in Row Type 'M'"];
            return (false, null);
        }

        if (string.IsNullOrWhiteSpace(listing.Site))
        {
            dr[ERROR_MESSAGE] = this.localizer["Site must be specified in Row Type 'M'"];
            return (false, null);
        }

        if (string.IsNullOrWhiteSpace(listing.PrimaryCategoryId))
        {
            dr[ERROR_MESSAGE] = this.localizer["Primary category must be specified in Row Type 'M'"];
            return (false, null);
        }

        // The vehicle type comes from the site and primary category. No vehicle type means the
        // category does not take compatibilities.
        string compatibleVehicleType = await this.db.GetCompatibleVehicleTypeAsync(listing.Site, listing.PrimaryCategoryId).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(compatibleVehicleType))
        {
            dr[ERROR_MESSAGE] = this.localizer["Specified Primary category does not support compatibilities"];
            return (false, null);
        }
        List<eBayCompatibilitySearchName> SearchNames = await this.db.GeteBayCompatibilitySearchNamesByVehicleTypeAsync(listing.Site, compatibleVehicleType).ConfigureAwait(false);
        if (SearchNames == null || SearchNames.Count == 0)
        {
            dr[ERROR_MESSAGE] = this.localizer["No Compatibility search names found for compatible vehicle type"];
            return (false, null);
        }
        //resetting names to be as per current site, category in case user has not maintained the correct casing for case sensitive names like KTYPE
        foreach (string columnNameInExcel in this.mapOfSearchNameByInternalColumnNameLower.Keys)
        {
            // Each typed name is replaced by the canonical search name. "ktype" in any case
            // becomes "KType", and any other name must equal a search name's Name or DisplayName,
            // ignoring case. For example, "model" becomes the matching Name.
            string nameInFile = this.mapOfSearchNameByInternalColumnNameLower[columnNameInExcel];
            if (!string.IsNullOrWhiteSpace(nameInFile))
            {
                if (nameInFile.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.mapOfSearchNameByInternalColumnNameLower[columnNameInExcel] = "KType";
                }
                else
                {
                    string name = (SearchNames.Where(n => n.Name.Equals(nameInFile, StringComparison.InvariantCultureIgnoreCase) || n.DisplayName.Equals(nameInFile, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault())?.Name;
                    if (name == null)
                    {
                        // A name the category does not know drops the listing.
                        dr[ERROR_MESSAGE] = this.localizer["Invalid compatibility name for specified category"];
                        return (false, null);
                    }
                    else if (nameInFile != name)
                    {
                        this.mapOfSearchNameByInternalColumnNameLower[columnNameInExcel] = name;
                    }
                }
            }
        }

        string compatibilityNotes = null;
        bool isKTypeIncludedInNames = false;
        bool isKTypeIncludedInValues = false;
        // Values from the previous compatibility row are cleared.
        this.mapOfCompatibilityValueBySearchName.Clear();

        foreach (string columnNameInExcel in this.columnNamesInExcelLower)
        {
            //determine the internal column name if mapping is being used. The internal column name will be used
            //to determine the listing property which is used to write to listing object.
            string internalColumnName = columnNameInExcel;
            if (this.isMappingInUse && mapOfInternalNameLowerByExcelColumnNameLower.ContainsKey(columnNameInExcel))
            {
                internalColumnName = mapOfInternalNameLowerByExcelColumnNameLower[columnNameInExcel];
            }
            //the actual column header which appears in Excel. may be different in character case
            string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[columnNameInExcel];

            //read the cell value using the correct letter value per map
            object value = null;
            string valueAsString = null;
            if (dr[actualColumnNameInExcel] != DBNull.Value)
            {
                value = dr[actualColumnNameInExcel];
                if (value != null)
                {
                    valueAsString = value.ToString();
                }
            }

            // Values are keyed by the normalized search name. A blank cell adds nothing but still
            // counts toward KType detection when its name is KType.
            if (internalColumnName.StartsWith("CP:Name", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only columns whose compatibility name was filled in the main row take part.
                if (this.mapOfSearchNameByInternalColumnNameLower.ContainsKey(internalColumnName))
                {
                    string searchName = this.mapOfSearchNameByInternalColumnNameLower[internalColumnName];
                    if (searchName.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                    {
                        isKTypeIncludedInNames = true;
                    }
                    if (!string.IsNullOrWhiteSpace(valueAsString))
                    {
                        if (searchName.Equals("ktype", StringComparison.InvariantCultureIgnoreCase))
                        {
                            isKTypeIncludedInValues = true;
                        }
                        this.mapOfCompatibilityValueBySearchName.Add(searchName, valueAsString);
                    }
                }
                continue;
            }

            //check notes
            if (internalColumnName.Equals("CP:Notes", StringComparison.InvariantCultureIgnoreCase))
            {
                // Notes are copied into every compatibility this row produces.
                compatibilityNotes = valueAsString; continue;
            }

        }

        // Example with the names Make, Model, Year and KType: a row with only a KType value is
        // valid, and a row with Make, Model and Year but no KType is valid because 3 = 4 - 1.
        // Mixing KType with other values, or leaving out a non-KType value, drops the listing.
        if (isKTypeIncludedInValues)
        {
            if (this.mapOfCompatibilityValueBySearchName.Count != 1)
            {
                dr[ERROR_MESSAGE] = this.localizer["When entering KType, specify value ONLY for KType in Row Type 'C'"];
                return (false, null);
            }
        }
        else if (isKTypeIncludedInNames)
        {
            if (this.mapOfCompatibilityValueBySearchName.Count != this.mapOfSearchNameByInternalColumnNameLower.Count - 1)
            {
                dr[ERROR_MESSAGE] = this.localizer["Count of Compatibility Values in Row Type 'C' must be exactly equal to count of Compatibility Names (ignoring name 'KType') in Row Type 'M'"];
                return (false, null);
            }
        }
        else if (this.mapOfCompatibilityValueBySearchName.Count != this.mapOfSearchNameByInternalColumnNameLower.Count)
        {
            dr[ERROR_MESSAGE] = this.localizer["Count of Compatibility Values in Row Type 'C' must be exactly equal to count of Compatibility Names in Row Type 'M'"];
            return (false, null);
        }

        //build name-value pairs while preserving the order as maintained in Excel header
        List<NameAndValue> namesAndValues = new List<NameAndValue>();
        // Pairs follow the order of the name map. Names without a value in this row are left out.
        foreach (string columnNameInExcel in this.mapOfSearchNameByInternalColumnNameLower.Keys)
        {
            string searchName = this.mapOfSearchNameByInternalColumnNameLower[columnNameInExcel];
            if (this.mapOfCompatibilityValueBySearchName.ContainsKey(searchName))
            {
                NameAndValue nav = new NameAndValue
                {
                    Name = searchName,
                    Value = this.mapOfCompatibilityValueBySearchName[searchName]
                };
                namesAndValues.Add(nav);
            }
        }

        // The request carries the site and the vehicle type, and up to ten property values are
        // filled below.
        eBayCompatibilityRequest request = new eBayCompatibilityRequest()
        {
            SiteId = listing.Site,
            CompatibleVehicleType = compatibleVehicleType
        };

        bool isRequestPrepared = false;
        // Each pair goes into the PropertyValues slot given by its search name's display sequence.
        // For example, if Make's sequence converts to index 2, its value goes into
        // PropertyValues2. Indexes outside 1 to 10 are ignored.
        foreach (NameAndValue nav in namesAndValues)
        {
            foreach (eBayCompatibilitySearchName searchName in SearchNames)
            {
                if (nav.Name == searchName.Name || nav.Name == searchName.DisplayName)
                {
                    isRequestPrepared = true;
                    int uiPropertyValueIndex = UtilsType.GetPropertyValueIndexFromUIDisplaySequence(searchName.DisplaySequence, compatibleVehicleType);
                    if (uiPropertyValueIndex == 1)
                    {
                        request.PropertyValues1 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 2)
                    {
                        request.PropertyValues2 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 3)
                    {
                        request.PropertyValues3 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 4)
                    {
                        request.PropertyValues4 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 5)
                    {
                        request.PropertyValues5 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 6)
                    {
                        request.PropertyValues6 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 7)
                    {
                        request.PropertyValues7 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 8)
                    {
                        request.PropertyValues8 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 9)
                    {
                        request.PropertyValues9 = new string[] { nav.Value };
                    }
                    else if (uiPropertyValueIndex == 10)
                    {
                        request.PropertyValues10 = new string[] { nav.Value };
                    }
                }
            }
        }

        List<ListingCompatibility> listingCompatibilities = new List<ListingCompatibility>();
        // The repository is queried only when at least one pair matched a search name.
        if (isRequestPrepared)
        {
            //query the repository
            var compatibilities = await this.db.GetAllCompatibilitiesForVehicleType(request.SiteId, request.CompatibleVehicleType, request.PropertyValues1,
                                request.PropertyValues2, request.PropertyValues3, request.PropertyValues4, request.PropertyValues5,
                                request.PropertyValues6, request.PropertyValues7, request.PropertyValues8, request.PropertyValues9,
                                request.PropertyValues10).ConfigureAwait(false);
            // Each returned row becomes one compatibility. Its names come from the search name
            // whose display sequence matches each filled property index.
            foreach (eBayCompatibilitySearchValue sv in compatibilities)
            {
                List<NameAndValue> cvs = new List<NameAndValue>();
                int displaySequence = 0;
                string searchValue = string.Empty;
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue1))
                {
                    searchValue = sv.PropertyValue1;
                    // First() throws when no search name has the converted display sequence, and
                    // the exception ends the whole run through RunAsync's catch.
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(1, compatibleVehicleType);
                    //this method is geared specifically for the case in which the propertyvalues array will only be of size 1
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue2))
                {
                    searchValue = sv.PropertyValue2;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(2, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue3))
                {
                    searchValue = sv.PropertyValue3;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(3, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue4))
                {
                    searchValue = sv.PropertyValue4;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(4, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue5))
                {
                    searchValue = sv.PropertyValue5;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(5, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue6))
                {
                    searchValue = sv.PropertyValue6;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(6, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue7))
                {
                    searchValue = sv.PropertyValue7;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(7, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue8))
                {
                    searchValue = sv.PropertyValue8;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(8, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue9))
                {
                    searchValue = sv.PropertyValue9;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(9, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }
                if (!string.IsNullOrWhiteSpace(sv.PropertyValue10))
                {
                    searchValue = sv.PropertyValue10;
                    displaySequence = UtilsType.GetUIDisplaySequenceFromPropertyValueIndex(10, compatibleVehicleType);
                    cvs.Add(new NameAndValue() { Name = SearchNames.Where(n => n.DisplaySequence == displaySequence).First().Name, Value = searchValue });
                }

                // The ListingId copied here is replaced in FinalizeListingAsync once the listing
                // has been saved.
                ListingCompatibility lc = new ListingCompatibility
                {
                    IsTemplate = listing.IsTemplate,
                    CompatibilityId = 0,
                    ListingId = listing.ListingId,
                    CompatibilityValues = cvs,
                    CompatibilityNotes = compatibilityNotes
                };
                listingCompatibilities.Add(lc);
            }
        }
        else
        {
            //case when no search name matched, use data from csv
            ListingCompatibility lc = new ListingCompatibility
            {
                IsTemplate = listing.IsTemplate,
                CompatibilityId = 0,
                ListingId = listing.ListingId,
                CompatibilityValues = namesAndValues,
                CompatibilityNotes = compatibilityNotes
            };
            // When no pair matched any search name, for example a KType value whose name is not
            // among them, the row's own pairs are saved as one compatibility.
            listingCompatibilities.Add(lc);
        }
        
        return (true, listingCompatibilities);
    }

    /// <summary>
    /// True only for Nullable&lt;T&gt;, whose underlying type is needed by Convert.ChangeType.
    /// </summary>
    private static Boolean IsNullableType(Type type)
    {
        return type.IsGenericType && type.GetGenericTypeDefinition().Equals
        (typeof(Nullable<>));
    }

    /// <summary>
    /// Title is the only property whose column must exist and whose value must be filled in each
    /// main row.
    /// </summary>
    private static List<String> BuildListOfMandatoryProperties()
    {
        return new List<String>
            {
                //currency, ebayuser id, site are not mandatory since they can be auto-derived when user has only one of them
                "Title"
            };
    }

    /// <summary>
    /// Returns list of missing property names
    /// </summary>
    private List<String> ConfirmAllMandatoryPropertiesAreIncluded(List<string> mandatoryProperties, System.Data.DataTable dataTable)
    {
        // A property counts as present when any alias that maps to it, or with a map its external
        // header, appears among the table's columns.
        List<String> missingMandatoryProperties = new List<string>();
        foreach (string mandatoryProperty in mandatoryProperties)
        {
            bool isMissing = true;

            //find the excel column name given the property name
            foreach (string excelColumnNameLower in this.mapOfPropertyNameByExcelColumnNameLower.Keys)
            {
                // With a map, the external header of the property's lowercased name is checked
                // instead of the alias. For example, internal "title" mapped to "product name"
                // requires a "product name" column.
                if (this.mapOfPropertyNameByExcelColumnNameLower[excelColumnNameLower] == mandatoryProperty)
                {
                    //find the final column name in excel - which is equal to the external column name if mapping was used
                    string columnNameInExcel = excelColumnNameLower;
                    if (this.isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(mandatoryProperty.ToLowerInvariant()))
                    {
                        columnNameInExcel = mapOfExcelColumnNameLowerByInternalNameLower[mandatoryProperty.ToLowerInvariant()];
                    }

                    //found the excel column. confirm that it exists in data table
                    if (dataTable.Columns.Contains(columnNameInExcel))
                    {
                        //found! continue with other mandatory columns
                        isMissing = false;
                        break;
                    }
                }
            }

            if (isMissing)
            {
                missingMandatoryProperties.Add(mandatoryProperty);
            }
        }

        return missingMandatoryProperties;
    }

    /// <summary>
    /// Returns CF: header names that are not custom fields. The name after "CF:" is compared
    /// exactly, without trimming or ignoring case, so "CF: Size" is checked as " Size".
    /// </summary>
    private List<string> AreAllCustomFieldNamesValid(System.Data.DataTable dataTable)
    {
        List<string> invalidCustomFieldNames = new List<string>();
        foreach (System.Data.DataColumn column in dataTable.Columns)
        {
            if (column.ColumnName.StartsWith("CF:", StringComparison.InvariantCultureIgnoreCase))
            {
                string cfName = column.ColumnName.Substring("CF:".Length, column.ColumnName.Length - "CF:".Length);
                if (!this.availableCustomFieldNames.Contains(cfName))
                {
                    invalidCustomFieldNames.Add(cfName);
                }
            }
        }
        return invalidCustomFieldNames;
    }

    /// <summary>
    /// Checks that each mandatory column has a non-blank value in this row. Missing ones are
    /// written to the row's error cell, listed by lowercased header, and the method returns false.
    /// </summary>
    private bool ConfirmAllMandatoryColumnValuesAreSpecified(List<string> mandatoryColumns, System.Data.DataRow dr)
    {
        List<string> mpColumnsWithoutValues = new List<string>();
        foreach (string mandatoryProperty in mandatoryColumns)
        {
            //find the excel column name given the property name
            string columnNameInExcel = mandatoryProperty.ToLowerInvariant();

            //determine the internal column name if mapping is being used. The internal column name will be used
            //to determine the listing property which is used to write to listing object.
            if (this.isMappingInUse && mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(mandatoryProperty.ToLowerInvariant()))
            {
                // With a map, the external header replaces the lowercased property name.
                columnNameInExcel = mapOfExcelColumnNameLowerByInternalNameLower[mandatoryProperty.ToLowerInvariant()];
            }

            //the actual column header which appears in Excel. may be different in character case
            string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[columnNameInExcel];

            //read the cell value using the correct letter value per map
            object value = null;
            // A DBNull cell counts as empty, in the same way as a blank string.
            if (dr[actualColumnNameInExcel] != DBNull.Value)
            {
                value = dr[actualColumnNameInExcel];
            }
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
            {
                mpColumnsWithoutValues.Add(columnNameInExcel);
            }

        }
        if (mpColumnsWithoutValues.Count > 0)
        {
            dr[ERROR_MESSAGE] = this.localizer["No value specified for required column(s): "] + string.Join(",", mpColumnsWithoutValues);
        }
        return mpColumnsWithoutValues.Count == 0;
    }

    /// <summary>
    /// Builds the alias map from the customer's properties. An ExcelColumnName like "Title, Name"
    /// adds both "title" and "name". Add throws if two properties share an alias, and that ends the
    /// run through RunAsync's catch.
    /// </summary>
    private void BuildMapOfPropertyNameByExcelColumnName()
    {
        foreach (ColumnProperty ei in this.columnProperties)
        {
            //on some occasions we will not have an corresponding excel column name
            //example Auction End Time. This is because in a blank template, user cannot see this field
            if (!string.IsNullOrWhiteSpace(ei.ExcelColumnName))
            {
                string[] excelColumnNames = ei.ExcelColumnName.Split(",", StringSplitOptions.RemoveEmptyEntries);
                foreach (string excelColumnName in excelColumnNames)
                {
                    //names are lower cased here and saved as lower case
                    //since in excel, we want column-names to be treated as case insensitive
                    this.mapOfPropertyNameByExcelColumnNameLower.Add(excelColumnName.Trim().ToLowerInvariant(), ei.PropertyName);
                }
            }
        }
    }

    /// <summary>
    /// A blank FileURL sets a user error and then throws, so processing stops before any download.
    /// </summary>
    private void ValidateRequest()
    {
        if (string.IsNullOrWhiteSpace(queueMessage.FileURL))
        {
            userError = UtilsType.CreateUserError(queueMessage, this.localizer["FileURL is not specified"]);
        }

        if (userError != null)
        {
            throw new Exception(string.Join(",", userError.Errors));
        }
    }

    /// <summary>
    /// Downloads the whole file with an HTTP GET into memory.
    /// </summary>
    private async Task<byte[]> ReadFileFromBlobStorageAsync(string fileUploadURL)
    {
        return await this.httpClient.GetByteArrayAsync(fileUploadURL);
    }

    /// <summary>
    /// Links the saved listing to the first folder whose title matches, ignoring case. An unknown
    /// folder name is ignored without an error. The content type is LT for templates and LI for
    /// listings.
    /// </summary>
    private async Task ProcessFolderName(string folderName, Listing listing)
    {
        Folder folder = this.folders.Where(f => f.Title.Equals(folderName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        if (folder != null)
        {
            FolderContent fc = new FolderContent
            {
                FolderId = folder.FolderId,
                ContentId = listing.ListingId.ToString(),
                ContentType = queueMessage.IsTemplate ? ContentTypeEnum.LT.ToString() : ContentTypeEnum.LI.ToString()
            };

            //save content
            await this.db.SaveFolderContent(queueMessage.CustomerId, fc).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Each Process helper finds the ColumnProperty that carries the available values for its id
    /// and writes the resolved id, or null, into the listing.
    /// </summary>
    private void ProcessDescriptionTemplateTitle(string descriptionTemplateTitle, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "AdTemplateId");
        listing.AdTemplateId = ExtractDescriptionTemplateId(property, descriptionTemplateTitle);
    }
    private void ProcessStorageLocationName(string storageLocationName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "StorageLocationId");
        listing.StorageLocationId = ExtractStorageLocationId(property, storageLocationName);
    }
    private void ProcessConsignorName(string consignorName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "ConsignorId");
        listing.ConsignorId = ExtractConsignorId(property, consignorName);
    }
    private void ProcessConsignorPolicyName(string consignorPolicyName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "ConsignorPolicyId");
        listing.ConsignorPolicyId = ExtractConsignorPolicyId(property, consignorPolicyName);
    }
    private void ProcessPaymentProfile(string profileName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "PaymentProfileId");
        listing.PaymentProfileId = ExtractProfileId(property, profileName, listing);
    }

    private void ProcessShippingProfile(string profileName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "ShippingProfileId");
        listing.ShippingProfileId = ExtractProfileId(property, profileName, listing);
    }

    private void ProcessReturnProfile(string profileName, Listing listing)
    {
        ColumnProperty property = this.columnProperties.FirstOrDefault(cp => cp.PropertyName == "ReturnProfileId");
        listing.ReturnProfileId = ExtractProfileId(property, profileName, listing);
    }

    /// <summary>
    /// Finds the available value whose Name equals the text exactly, including case. Its Value is
    /// parsed with long.Parse, so it must hold a whole number. A missing property, list or match
    /// gives null.
    /// </summary>
    private static long? ExtractDescriptionTemplateId(ColumnProperty columnProperty, string descriptionTemplateTitle)
    {
        if (columnProperty == null || columnProperty.AvailableValues == null)
        {
            return null;
        }
        string internalDescriptionTemplateTitle = descriptionTemplateTitle ?? "";
        NameAndValue nav = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == internalDescriptionTemplateTitle);
        if (nav == null || nav.Value == null)
        {
            return null;
        }
        return long.Parse(nav.Value);
    }

    private static long? ExtractStorageLocationId(ColumnProperty columnProperty, string storageLocationName)
    {
        if (columnProperty == null || columnProperty.AvailableValues == null)
        {
            return null;
        }
        string internalStorageLocationName = storageLocationName ?? "";
        NameAndValue nav = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == internalStorageLocationName);
        if (nav == null || nav.Value == null)
        {
            return null;
        }
        return long.Parse(nav.Value);
    }
    private static long? ExtractConsignorId(ColumnProperty columnProperty, string consginorName)
    {
        if (columnProperty == null || columnProperty.AvailableValues == null)
        {
            return null;
        }
        string internalConsignorName = consginorName ?? "";
        NameAndValue nav = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == internalConsignorName);
        if (nav == null || nav.Value == null)
        {
            return null;
        }
        return long.Parse(nav.Value);
    }
    private static long? ExtractConsignorPolicyId(ColumnProperty columnProperty, string consginorPolicyName)
    {
        if (columnProperty == null || columnProperty.AvailableValues == null)
        {
            return null;
        }
        string internalConsignorPolicyName = consginorPolicyName ?? "";
        NameAndValue nav = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == internalConsignorPolicyName);
        if (nav == null || nav.Value == null)
        {
            return null;
        }
        return long.Parse(nav.Value);
    }
    /// <summary>
    /// Profiles are looked up by a key built from name, site and eBay user. A blank name gives
    /// null.
    /// </summary>
    private static string ExtractProfileId(ColumnProperty columnProperty, string profileName, Listing listing)
    {
        if (columnProperty == null || columnProperty.AvailableValues == null || string.IsNullOrWhiteSpace(profileName))
        {
            return null;
        }
        // Example key: "Standard[site][user]", built from the listing's Site and eBayUserId. Both
        // therefore have to be set before the lookup can match.
        string profileNameMap = $"{profileName}[{listing.Site}][{listing.eBayUserId}]";
        NameAndValue nav = columnProperty.AvailableValues.FirstOrDefault(v => v.Name == profileNameMap);
        if (nav == null || nav.Value == null)
        {
            return null;
        }

        return nav.Value;
    }

    /// <summary>
    /// Reads per-service shipping cost overrides: domestic priorities 1 to 4 with cost, additional
    /// cost and surcharge, and international priorities 1 to 5 with cost and additional cost.
    /// </summary>
    private void ProcessShippingCostOverrides(HashSet<string> columnNamesInExcel, DataRow dr, Listing listing)
    {
        for (int priorityCtr = 1; priorityCtr <= 4; priorityCtr++)
        {
            ListingShippingCostOverride lscoDomestic = new ListingShippingCostOverride
            {
                ShippingServiceType = ShippingServiceType.Domestic.ToString(),
                ShippingServicePriority = priorityCtr
            };
            bool isCostValid = false;
            bool isCostInvalid = false;

            // The header for each priority is made by replacing the '1' in the template. For
            // example, priority 3 gives "domestic shipping service3 cost".
            string domesticCostColName = "Domestic Shipping Service1 Cost".ToLowerInvariant();
            domesticCostColName = domesticCostColName.Replace("1", priorityCtr.ToString());
            // With a map, the internal header is swapped for the external one found in the file.
            if (this.isMappingInUse && this.mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(domesticCostColName))
            {
                domesticCostColName = mapOfExcelColumnNameLowerByInternalNameLower[domesticCostColName];
            }
            // Columns absent from the file are skipped. Convert.ToString of a DBNull cell gives an
            // empty string, which takes the blank branch.
            if (columnNamesInExcel.Contains(domesticCostColName))
            {
                string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[domesticCostColName];
                string costText = Convert.ToString(dr[actualColumnNameInExcel]);
                if (string.IsNullOrWhiteSpace(costText))
                {
                    // blank cell: no override for this value
                }
                else if (!decimal.TryParse(costText, out decimal domesticCost))
                {
                    // An unreadable amount writes an error and marks this priority invalid, but
                    // the row itself is not rejected.
                    dr[ERROR_MESSAGE] = this.localizer[$"Domestic Shipping cost specified is invalid"];
                    isCostInvalid = true;
                }
                else
                {
                    lscoDomestic.ShippingServiceCost = domesticCost;
                    isCostValid = true;
                }
            }
            //process additional shipping costs

            domesticCostColName = "Domestic Shipping Service1 Additional Cost".ToLowerInvariant();
            domesticCostColName = domesticCostColName.Replace("1", priorityCtr.ToString());

            if (this.isMappingInUse && this.mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(domesticCostColName))
            {
                domesticCostColName = mapOfExcelColumnNameLowerByInternalNameLower[domesticCostColName];
            }
            if (columnNamesInExcel.Contains(domesticCostColName))
            {
                string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[domesticCostColName];
                string costText = Convert.ToString(dr[actualColumnNameInExcel]);
                if (string.IsNullOrWhiteSpace(costText))
                {
                    // blank cell: no override for this value
                }
                else if (!decimal.TryParse(costText, out decimal domesticCost))
                {
                    dr[ERROR_MESSAGE] = this.localizer[$"Domestic Additional Shipping cost specified is invalid"];
                    isCostInvalid = true;
                }
                else
                {
                    lscoDomestic.ShippingServiceAdditionalCost = domesticCost;
                    isCostValid = true;
                }
            }
            //process surcharge
            domesticCostColName = "Domestic Shipping Service1 Surcharge".ToLowerInvariant();
            domesticCostColName = domesticCostColName.Replace("1", priorityCtr.ToString());

            if (this.isMappingInUse && this.mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(domesticCostColName))
            {
                domesticCostColName = mapOfExcelColumnNameLowerByInternalNameLower[domesticCostColName];
            }
            if (columnNamesInExcel.Contains(domesticCostColName))
            {
                string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[domesticCostColName];
                string costText = Convert.ToString(dr[actualColumnNameInExcel]);
                if (string.IsNullOrWhiteSpace(costText))
                {
                    // blank cell: no override for this value
                }
                else if (!decimal.TryParse(costText, out decimal domesticCost))
                {
                    dr[ERROR_MESSAGE] = this.localizer[$"Domestic Surcharge specified is invalid"];
                    isCostInvalid = true;
                }
                else
                {
                    lscoDomestic.ShippingSurcharge = domesticCost;
                    isCostValid = true;
                }
            }

            // An override is added only when at least one amount was read and none failed. For
            // example, cost "5.00" with surcharge "abc" adds nothing for that priority.
            if (!isCostInvalid && isCostValid)
            {
                listing.ShippingCostOverride.Add(lscoDomestic);
            }
        }

        // International overrides have five priorities and read only cost and additional cost.
        for (int priorityCtr = 1; priorityCtr <= 5; priorityCtr++)
        {
            ListingShippingCostOverride lscoIntl = new ListingShippingCostOverride
            {
                ShippingServiceType = ShippingServiceType.International.ToString(),
                ShippingServicePriority = priorityCtr
            };
            bool isCostValid = false;
            bool isCostInvalid = false;

            string domesticCostColName = "International Shipping Service1 Cost".ToLowerInvariant();
            domesticCostColName = domesticCostColName.Replace("1", priorityCtr.ToString());
            if (this.isMappingInUse && this.mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(domesticCostColName))
            {
                domesticCostColName = mapOfExcelColumnNameLowerByInternalNameLower[domesticCostColName];
            }
            if (columnNamesInExcel.Contains(domesticCostColName))
            {
                string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[domesticCostColName];
                string costText = Convert.ToString(dr[actualColumnNameInExcel]);
                if (string.IsNullOrWhiteSpace(costText))
                {
                    // blank cell: no override for this value
                }
                else if (!decimal.TryParse(costText, out decimal domesticCost))
                {
                    dr[ERROR_MESSAGE] = this.localizer[$"International Shipping cost specified is invalid"];
                    isCostInvalid = true;
                }
                else
                {
                    lscoIntl.ShippingServiceCost = domesticCost;
                    isCostValid = true;
                }
            }
            //process additional shipping costs

            domesticCostColName = "International Shipping Service1 Additional Cost".ToLowerInvariant();
            domesticCostColName = domesticCostColName.Replace("1", priorityCtr.ToString());

            if (this.isMappingInUse && this.mapOfExcelColumnNameLowerByInternalNameLower.ContainsKey(domesticCostColName))
            {
                domesticCostColName = mapOfExcelColumnNameLowerByInternalNameLower[domesticCostColName];
            }
            if (columnNamesInExcel.Contains(domesticCostColName))
            {
                string actualColumnNameInExcel = this.mpaOfRealColumnNameInExcelByItsLowerCaseName[domesticCostColName];
                string costText = Convert.ToString(dr[actualColumnNameInExcel]);
                if (string.IsNullOrWhiteSpace(costText))
                {
                    // blank cell: no override for this value
                }
                else if (!decimal.TryParse(costText, out decimal domesticCost))
                {
                    dr[ERROR_MESSAGE] = this.localizer[$"International Additional Shipping cost[0] specified is invalid", priorityCtr];
                    isCostInvalid = true;
                }
                else
                {
                    lscoIntl.ShippingServiceAdditionalCost = domesticCost;
                    isCostValid = true;
                }
            }

            // The same rule as the domestic loop applies: at least one valid amount and no invalid
            // one.
            if (!isCostInvalid && isCostValid)
            {
                listing.ShippingCostOverride.Add(lscoIntl);
            }
        }
    }
    /// <summary>
    /// Rebuilds the original file name from the upload URL. It decodes twice, keeps the text after
    /// the last '/', takes the extension after the last '.' and the name before the last '@'. For
    /// example, "a/b/Shoes%2540x1.csv" becomes "Shoes.csv".
    /// </summary>
    private static string GetOriginalFilenameFromCSVFileUrl(string fileUrl)
    {
        if (string.IsNullOrWhiteSpace(fileUrl))
        {
            return string.Empty;
        }
        string name = string.Empty;
        string extension = string.Empty;

        string originalFileName = HttpUtility.UrlDecode(fileUrl);
        originalFileName = HttpUtility.UrlDecode(originalFileName);

        //split at last '/'
        int i = originalFileName.LastIndexOf('/');
        if (i != -1)
        {
            originalFileName = originalFileName.Substring(i + 1, originalFileName.Length - (i + 1));
        }

        //next split at last '.' to get extension
        i = originalFileName.LastIndexOf('.');
        if (i != -1)
        {
            extension = originalFileName.Substring(i + 1, originalFileName.Length - (i + 1)).Trim();
        }

        //next split at last '@' to get name (shown as "until before '@' char" in the url)
        i = originalFileName.LastIndexOf('@');
        if (i != -1)
        {
            name = originalFileName.Substring(0, i).Trim();
        }

        // With no '@', the name part stays empty, so "a/b/Shoes.csv" gives ".csv". A blank URL
        // returns an empty string earlier.
        name = name + "." + extension;
        return name;
    }

    /// <summary>
    /// Uploads a local picture to blob storage and returns either an error text or the uploaded
    /// URL, never both.
    /// </summary>
    private async Task<(string error, string pictureUrl)> SavePictureInBlobStorage(string customerId, string fileToUpload)
    {
        string uploadedUrl = null;
        // The SAS refresh runs outside the try block, so an exception from
        // GenerateBlobContainerSasUrlAsync leaves this method and ends the run through RunAsync's
        // catch.
        await this.GetPictureStorageSasUrl(customerId).ConfigureAwait(false);
        string error = null;
        if (string.IsNullOrWhiteSpace(this.sasUrl))
        {
            error = "Could not generate Sas Url";
            this._log?.LogError(error);
            return (error, uploadedUrl);
        }

        try
        {
            //build the file name from the original name, keeping its extension
            string justFilename = Path.GetFileName(fileToUpload);
            string extension = Path.GetExtension(justFilename).ToLowerInvariant();
            // The stored name keeps the base name and adds "_original" with a lowercased
            // extension. For example, "C:\pics\Shoe.JPG" becomes "Shoe_original.jpg".
            string fileName = Path.GetFileNameWithoutExtension(justFilename) + "_original" + extension;
            using (var fileStream = File.OpenRead(fileToUpload))
            {
                uploadedUrl = await Core.BlobStorageService.SavePictureInBlobStorage(customerId, this.sasUrl, fileStream, fileName).ConfigureAwait(false);
            }
            error = null;
        }
        catch (Exception ex)
        {
            // Any failure while reading or uploading returns its message, which ProcessRowTypeMain
            // writes to the row's error cell.
            error = ex.Message;
            this._log?.LogError(ex.Message, ex);
            uploadedUrl = null;
        }
        return (error, uploadedUrl);
    }

    /// <summary>
    /// We only need to get the container sas url once during this class's lifetime since it stays valid for 24 hours. 
    /// This method adds it to a private variable
    /// </summary>
    protected async Task GetPictureStorageSasUrl(string customerId)
    {
        // A new SAS URL is generated when none is cached or the cached one has passed its local
        // expiry. The expiry is set 23 hours ahead. On the first call the expiry is null, so the
        // empty check triggers the generation.
        if (string.IsNullOrWhiteSpace(this.sasUrl) || this.sasUrlExpiresAt < DateTime.UtcNow)
        {
            string sasUrl = await this.GenerateBlobContainerSasUrlAsync(customerId).ConfigureAwait(false);
            this.sasUrl = sasUrl;
            sasUrlExpiresAt = DateTime.UtcNow.AddHours(23);
        }
    }

    /// <summary>
    /// Builds the container SAS URL for the customer from the images storage connection string and
    /// throws InvalidInputDataException when none is produced.
    /// </summary>
    public async Task<string> GenerateBlobContainerSasUrlAsync(string customerId)
    {
        string sasUrl = await UtilsType.GenerateBlobContainerSasUrlAsync(this.storageConnectionStringForImagesFolder, customerId).ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(sasUrl))
        {
            throw new InvalidInputDataException("Container does not support generation of SAS Url");
        }
        return sasUrl;
    }

    /// <summary>
    /// Maps a 1-based data-row number to that row's error text. Every row counts, including
    /// variation and compatibility rows, and the header is not counted, so row 1 is the first line
    /// after the header.
    /// </summary>
    private Dictionary<int, string> CollectAllErrorMessages(System.Data.DataTable dataTable)
    {
        Dictionary<int, string> mapOfErrorsByRowNumber = new Dictionary<int, string>();
        int rowNbr = 0;

        foreach (System.Data.DataRow dr in dataTable.Rows)
        {
            rowNbr++;
            string errorMessage = dr.Field<string>(ERROR_MESSAGE);
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                mapOfErrorsByRowNumber.Add(rowNbr, errorMessage);
            }
        }

        return mapOfErrorsByRowNumber;
    }
}
