/*
 * Stores a customer's Cloudinary credentials as one delimited setting value and reads that value
 * back when deleting it. It also handles create, read, update and delete for compatibility sets
 * and consignor policies, and builds consignor sales reports. The entity methods share one
 * pattern: check customerId and a positive id, load through db, copy request fields with the
 * private UpdateModelFromRequest overloads, run a FluentValidation validator built from
 * customerId, localizer and db, then save and throw localized exceptions on failure. Consignor
 * policies also pass their slab rates through ValidateRates. The report methods check the
 * employee's permission first, default the date range to the end date's month, and either return
 * line items or upload them as an Excel file to blob storage.
 */
using System.Reflection;
using System.Security.Cryptography;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using ClosedXML.Excel;
using FluentValidation;
using FluentValidation.Results;
using iText.Layout.Element;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices : IWLSharedApiServices
{
    /// <summary>
    /// Loads any existing CLOUDINARY_ACCOUNT setting and overwrites its fields, or creates a new
    /// Setting when none exists. All three credentials go into one SettingValue string that
    /// DeleteCloudinaryAccount later splits on ',' and '|', so it only reads back cleanly when the
    /// values contain neither character.
    /// </summary>
    public async Task<CloudinaryAccountResponse> SaveCloudinaryAccountAsync(string customerId, CloudinaryAccountRequest request)
    {
        // The fields are checked in order and the first blank one throws, so nothing is saved
        // unless all three are present.
        if (string.IsNullOrWhiteSpace(request.CloudName))
        {
            throw new InvalidInputDataException(localizer["CloudName must be specified"]);
        }
        if (string.IsNullOrWhiteSpace(request.APIKey))
        {
            throw new InvalidInputDataException(localizer["APIKey must be specified"]);
        }
        if (string.IsNullOrWhiteSpace(request.APISecret))
        {
            throw new InvalidInputDataException(localizer["APISecret must be specified"]);
        }
        CloudinaryAccountResponse response = new CloudinaryAccountResponse();

        Setting setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.CLOUDINARY_ACCOUNT).ConfigureAwait(false);
        if (setting == null)
        {
            setting = new Setting();
        }
        // Each part is a fixed prefix and the value joined by "||". For example, CloudName "demo",
        // key "k1" and secret "s1" are stored as
        // "Cloudinary_CloudName||demo,Cloudinary_APIKey||k1,Cloudinary_APISecret||s1".
        var cName = "Cloudinary_CloudName" + "||" + request.CloudName;
        var apiKey = "Cloudinary_APIKey" + "||" + request.APIKey;
        var apiSecret = "Cloudinary_APISecret" + "||" + request.APISecret;
        setting.SettingName = $"{SettingNameEnum.CLOUDINARY_ACCOUNT}";
        setting.SettingValue = $"{cName},{apiKey},{apiSecret}";
        await db.SaveSettingAsync(customerId, setting).ConfigureAwait(false);
        // The response repeats the request values and does not re-read the stored setting.
        response.CloudName = request.CloudName;
        response.APIKey = request.APIKey;
        response.APISecret = request.APISecret;
        return response;
    }
    /// <summary>
    /// Rebuilds the stored account from the setting string and deletes the whole setting only when
    /// its cloud name equals cloudName, compared with case-sensitive string equality. It returns
    /// the credentials that were deleted. A missing setting and a name mismatch both throw the same
    /// NotFoundException.
    /// </summary>
    public async Task<CloudinaryAccountResponse> DeleteCloudinaryAccount(string customerId, string cloudName)
    {
        Setting setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.CLOUDINARY_ACCOUNT).ConfigureAwait(false);
        if (setting != null)
        {
            var account = new CloudinaryAccountResponse();
            string value = setting.SettingValue;
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Splitting on ',' with RemoveEmptyEntries gives one "prefix||value" entry for
                // each credential.
                string[] settings = value.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (settings != null && settings.Length > 0)
                {
                    foreach (var s in settings)
                    {
                        // "||".ToCharArray() yields two '|' separators. With RemoveEmptyEntries,
                        // "Cloudinary_APIKey||k1" splits into ["Cloudinary_APIKey", "k1"]. Entries
                        // with an unknown prefix are ignored.
                        var t = s.Split("||".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        if (t[0].Equals("Cloudinary_CloudName"))
                        {
                            account.CloudName = t[1];
                        }
                        else if (t[0].Equals("Cloudinary_APIKey"))
                        {
                            account.APIKey = t[1];
                        }
                        else if (t[0].Equals("Cloudinary_APISecret"))
                        {
                            account.APISecret = t[1];
                        }
                    }
                }
            }
            // When the stored value is blank, account.CloudName stays null, so only a null
            // cloudName would match.
            if (account.CloudName == cloudName)
            {
                await db.DeleteSettingAsync(customerId, setting).ConfigureAwait(false);
                return account;
            }
            else
            {
                throw new NotFoundException(localizer["No account with specified cloud name: {0}", cloudName]);
            }
        }
        else
        {
            throw new NotFoundException(localizer["No account with specified cloud name: {0}", cloudName]);
        }
    }

    #region CompatibilitySet

    /// <summary>
    /// Returns the db list as it comes; unlike consignor policies, the result is not sorted here.
    /// </summary>
    public async Task<List<CompatibilitySet>> GetAllCompatibilitySetsAsync(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        return await db.GetAllCompatibilitySetsAsync(customerId).ConfigureAwait(false);
    }

    public async Task<CompatibilitySet> GetCompatibilitySetByIdAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        // Ids are checked before any db call, so zero or negative ids never reach the query.
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        var model = await db.GetCompatibilitySetById(customerId, id).ConfigureAwait(false);
        // A missing row becomes a NotFoundException built from the "NotFound" resource with the
        // entity name and id.
        return model ?? throw new NotFoundException(localizer["NotFound", "Compatibility set", id].Value);
    }

    public async Task<CompatibilitySet> CreateCompatibilitySetAsync(string customerId, CompatibilitySetRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        // The helper sets DateCreated and the request fields but not CustomerId, so CustomerId is
        // assigned before the validator sees the model.
        var model = this.CreateModelFromRequest(request);
        model.CustomerId = customerId;
        // validate model
        var validator = new AddCompatibilitySetValidator(customerId, this.localizer, this.db);
        // The validator receives db and can therefore query stored data.
        // ValidationResult.ToString() joins all error messages into the exception text.
        var validationResult = await validator.ValidateAsync(model);
        if (!validationResult.IsValid)
        {
            throw new InvalidInputDataException(validationResult.ToString());
        }
        // The save reports failure by returning false rather than throwing. On success, the same
        // model instance is returned to the caller.
        var ok = await this.db.SaveCompatibilitySet(customerId, model);
        if (!ok)
        {
            throw new SaveToDbException(localizer["ErrorCreating", "compatibility set"].Value);
        }
        return model;
    }
    public async Task<CompatibilitySet> UpdateCompatibilitySetAsync(string customerId, long id, CompatibilitySetRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        // Updating starts from the stored row, so fields the request does not carry, such as CSId
        // and DateCreated, keep their stored values.
        var searchModel = await this.db.GetCompatibilitySetById(customerId, id).ConfigureAwait(false);
        var model = searchModel ?? throw new NotFoundException(localizer["NotFound", "Compatibility set", id].Value);
        UpdateModelFromRequest(model, request);
        model.CustomerId = customerId;

        // validate model
        var validator = new UpdateCompatibilitySetValidator(customerId, this.localizer, this.db);
        var validationResult = await validator.ValidateAsync(model);
        if (!validationResult.IsValid)
        {
            throw new InvalidInputDataException(validationResult.ToString());
        }
        var ok = await this.db.SaveCompatibilitySet(customerId, model);
        if (!ok)
        {
            throw new SaveToDbException(localizer["ErrorUpdating", "compatibility set", model.CSId].Value);
        }
        return model;
    }
    public async Task<CompatibilitySet> DeleteCompatibilitySetAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        var searchModel = await this.db.GetCompatibilitySetById(customerId, id).ConfigureAwait(false);
        var model = searchModel ?? throw new NotFoundException(localizer["NotFound", "Compatibility set", id].Value);

        // validate model
        var validator = new DeleteCompatibilitySetValidator(customerId, this.localizer, this.db);
        var result = await validator.ValidateAsync(model);
        if (!result.IsValid)
        {
            throw new InvalidInputDataException(result.ToString());
        }
        var dbOk = await this.db.DeleteCompatibilitySet(customerId, model).ConfigureAwait(false);
        if (!dbOk)
        {
            throw new SaveToDbException(localizer["ErrorDeleting", "compatibility set", model.CSId].Value);
        }
        return model;
    }
    /// <summary>
    /// DateCreated is set only here, and UpdateModelFromRequest never touches it, so an update
    /// keeps the original creation time.
    /// </summary>
    private CompatibilitySet CreateModelFromRequest(CompatibilitySetRequest request)
    {
        var model = new CompatibilitySet
        {
            DateCreated = DateTime.UtcNow,
        };
        UpdateModelFromRequest(model, request);
        return model;
    }
    /// <summary>
    /// Copies exactly four request fields. It does not set the customer, id or any date.
    /// </summary>
    private static void UpdateModelFromRequest(CompatibilitySet model, CompatibilitySetRequest request)
    {
        model.Name = request.Name;
        model.IsTemplate = request.IsTemplate;
        model.ListingOrTemplateId = request.ListingOrTemplateId;
        model.CompatibleVehicleType = request.CompatibleVehicleType;
    }
    #endregion

    #region ConsignorPolicy
    /// <summary>
    /// Sorts the list in place by PolicyName using string.CompareTo, which is a culture-sensitive
    /// comparison.
    /// </summary>
    public async Task<List<ConsignorPolicy>> GetAllConsignorPoliciesAsync(string customerId)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        var lt = await db.GetAllConsignorPolicies(customerId).ConfigureAwait(false);
        lt.Sort((a, b) => { return a.PolicyName.CompareTo(b.PolicyName); });
        return lt;
    }
    public async Task<ConsignorPolicy> GetConsignorPolicyByIdAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        var model = await db.GetConsignorPolicyById(customerId, id).ConfigureAwait(false);
        return model ?? throw new NotFoundException(localizer["NotFound", "Consignor policy", id].Value);
    }
    public async Task<ConsignorPolicy> CreateConsignorPolicyAsync(string customerId, ConsignorPolicyRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        // customerId reaches the validator and SaveConsignorPolicy only as an argument, not
        // through a property on the model.
        var model = CreateModelFromRequest(request);
        var validator = new AddConsignorPolicyValidator(customerId, this.localizer, this.db);
        var validationResult = await validator.ValidateAsync(model);
        if (!validationResult.IsValid)
        {
            throw new InvalidInputDataException(validationResult.ToString());
        }
        // Slab rules are checked only after the validator passes. ValidateRates returns null when
        // the rates are acceptable, or the first failure message otherwise.
        var modelOrError = ValidateRates(model.ConsignorPolicyRates);
        if (!string.IsNullOrWhiteSpace(modelOrError))
        {
            throw new InvalidInputDataException(modelOrError);
        }
        var ok = await this.db.SaveConsignorPolicy(customerId, model);
        if (!ok)
        {
            throw new SaveToDbException(localizer["ErrorCreating", "consignor policy"].Value);
        }
        return model;
    }

    public async Task<ConsignorPolicy> UpdateConsignorPolicyAsync(string customerId, long id, ConsignorPolicyRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        var foundPolicy = await db.GetConsignorPolicyById(customerId, id).ConfigureAwait(false);
        var policy = foundPolicy ?? throw new NotFoundException(localizer["NotFound", "Consignor policy", id].Value);
        // Replaces the policy's whole rate list with newly numbered lines and refreshes
        // DateLastUpdated before validation.
        UpdateModelFromRequest(policy, request);
        var validator = new UpdateConsignorPolicyValidator(customerId, this.localizer, this.db);
        var validationResult = await validator.ValidateAsync(policy);
        if (!validationResult.IsValid)
        {
            throw new InvalidInputDataException(validationResult.ToString());
        }
        var modelOrError = ValidateRates(policy.ConsignorPolicyRates);
        if (!string.IsNullOrWhiteSpace(modelOrError))
        {
            throw new InvalidInputDataException(modelOrError);
        }
        var ok = await this.db.SaveConsignorPolicy(customerId, policy);
        if (!ok)
        {
            throw new SaveToDbException(localizer["ErrorUpdating", "consignor policy", policy.ConsignorPolicyId].Value);
        }
        return policy;
    }
    public async Task<ConsignorPolicy> DeleteConsignorPolicyAsync(string customerId, long id)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
        }
        if (id <= 0)
        {
            throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
        }
        var foundPolicy = await db.GetConsignorPolicyById(customerId, id).ConfigureAwait(false);
        var policy = foundPolicy ?? throw new NotFoundException(localizer["NotFound", "Consignor policy", id].Value);
        // Deletion goes straight to db with no validator, unlike compatibility sets.
        var result = await this.db.DeleteConsignorPolicy(customerId, policy).ConfigureAwait(false);
        if (!result)
        {
            throw new SaveToDbException(localizer["ErrorDeleting", "consignor policy", policy.ConsignorPolicyId].Value);
        }
        return policy;
    }
    /// <summary>
    /// Enforces the slab layout. There must be at least one slab, and every slab except the last
    /// needs an EndingSaleAmount strictly greater than the one before it. The last slab must have
    /// no EndingSaleAmount. Checking stops at the first violation. For example, endings [100, 500,
    /// none] pass, [100, 100, none] fail at the second slab, and [100, 500, 800] fail at the last.
    /// </summary>
    private string? ValidateRates(List<ConsignorPolicyRate> rates)
    {
        if (rates == null || rates.Count == 0)
        {
            return localizer["At least one slab rate must be specified"];
        }
        int index = 0;
        decimal previous = default(decimal);
        string? res = null;
        foreach (var rate in rates)
        {
            // index is 1-based, so index < rates.Count means the current slab is not the last one.
            // A single slab goes straight to the last-slab branch and must have no ending amount.
            index++;
            if (index < rates.Count)
            {
                // must have ending sale amount
                if (!rate.EndingSaleAmount.HasValue)
                {
                    res = localizer["Ending sale amount must be specified for each slab except the last"];
                    break;
                }
                // The first slab only sets the baseline and is never compared. This means a first
                // ending of zero or a negative amount is not rejected here.
                if (index == 1)
                {
                    previous = rate.EndingSaleAmount.Value;
                }
                else
                {
                    // The HasValue check above guarantees the lifted comparison sees a real value.
                    // An equal amount counts as not higher.
                    if (rate.EndingSaleAmount <= previous)
                    {
                        res = localizer["Every ending sale amount must be higher than previous slab"];
                        break;
                    }
                    previous = rate.EndingSaleAmount.Value;
                }
            }
            else
            {
                // must not have ending sale amount
                if (rate.EndingSaleAmount.HasValue)
                {
                    // The 1-based index of the last slab is passed as a format argument to the
                    // localized message.
                    res = localizer["For last slab, ending sale amount must be zero", index];
                    break;
                }
            }
        }
        return res;
    }
    private static ConsignorPolicy CreateModelFromRequest(ConsignorPolicyRequest request)
    {
        var model = new ConsignorPolicy()
        {
            DateCreated = DateTime.UtcNow,
        };
        UpdateModelFromRequest(model, request);
        return model;
    }
    /// <summary>
    /// Used for both create and update, so DateLastUpdated is stamped on every save path. Each
    /// request rate becomes a new ConsignorPolicyRate, and any existing rates are discarded.
    /// </summary>
    private static void UpdateModelFromRequest(ConsignorPolicy model, ConsignorPolicyRequest request)
    {
        model.PolicyName = request.PolicyName;
        model.DateLastUpdated = DateTime.UtcNow;
        model.AmountToChargeForEachListing = request.AmountToChargeForEachListing;

        var rates = new List<ConsignorPolicyRate>();
        long lineId = 0;
        foreach (var r in request.ConsignorPolicyRates)
        {
            // LineId is renumbered from 1 in request order on every call. For example, three
            // request rates get LineIds 1, 2 and 3, whatever ids they had before.
            var rate = new ConsignorPolicyRate()
            {
                LineId = ++lineId,
                PolicyType = r.PolicyType,
                PercentOrAmount = r.PercentOrAmount,
                EndingSaleAmount = r.EndingSaleAmount,
                SaleAmountIncludesBuyerPaidShipping = r.SaleAmountIncludesBuyerPaidShipping,
                ExcludeShippingIncurredFromExpenses = r.ExcludeShippingIncurredFromExpenses,
                AdditionalAmountToChargeForPercentBasedSlabRate = r.AdditionalAmountToChargeForPercentBasedSlabRate
            };
            rates.Add(rate);
        }
        model.ConsignorPolicyRates = rates;
    }
    #endregion

    #region ConsignorReport
    /// <summary>
    /// Permission is checked against employeeCustomerId, while the report data comes from
    /// customerId. A non-blank message from CheckPermissionAsync means access is denied.
    /// </summary>
    public async Task<SalesReport> GetConsignorReportAsync(string customerId, string employeeCustomerId, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
    {
        // check permission
        var permissionMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ViewConsignorReport).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(permissionMessage))
        {
            throw new InsufficientPermissionException(permissionMessage);
        }
        // With no end date, the range ends at the current UTC time.
        if (!endDate.HasValue)
        {
            endDate = DateTime.UtcNow;
        }
        // For example, an end date in mid-March gives a start of March 1 at 00:00 UTC.
        if (!startDate.HasValue)
        {
            // first date of month of end date
            startDate = new DateTime(endDate.Value.Year, endDate.Value.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        }
        // SpecifyKind only relabels the values as UTC and keeps the clock time. The Excel export
        // uses ToUniversalTime instead, which converts local or unspecified values.
        startDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
        endDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);

        var lineItems = await db.GetSalesReportForCustomer(customerId, startDate.Value, endDate.Value, eBayUserId, true, consignorId, onlyPaidConsignors).ConfigureAwait(false);
        var salesReport = new SalesReport { SalesReportLineItems = lineItems };
        // ToUniversalTime leaves Utc-kind dates unchanged and treats Unspecified dates as local
        // time before converting them.
        foreach (var r in salesReport.SalesReportLineItems!)
        {
            r.SaleDate = r.SaleDate.ToUniversalTime();
        }
        CreateSummary(salesReport);
        return salesReport;
    }
    /// <summary>
    /// Builds a workbook with a header row and one row per non-null line item, then uploads it to
    /// blob storage. It returns the blob's URI rather than the file contents.
    /// </summary>
    public async Task<string> ExportConsignorReportToExcelAsync(string customerId, string employeeCustomerId, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
    {
        // check permission
        var permissionMessage = await CheckPermissionAsync(employeeCustomerId, Permission.ViewConsignorReport).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(permissionMessage))
        {
            throw new InsufficientPermissionException(permissionMessage);
        }
        if (!endDate.HasValue)
        {
            endDate = DateTime.UtcNow;
        }
        if (!startDate.HasValue)
        {
            startDate = new DateTime(endDate.Value.Year, endDate.Value.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        }
        // Local and Unspecified inputs are converted to UTC here, so their clock time can shift,
        // unlike in GetConsignorReportAsync.
        startDate = startDate.Value.ToUniversalTime();
        endDate = endDate.Value.ToUniversalTime();
        var preferences = await db.GetPreferencesAsync(customerId).ConfigureAwait(false);
        // The column set depends on the customer's HideCommissionInConsignorReport preference. Row
        // 1 gets one title per column, in the same order used for the data cells.
        var availableColumns = UtilsType.CreateSalesReportColumns(preferences.HideCommissionInConsignorReport);
        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("ConsignorReport");
        int rowno = 1;
        int columnno = 1;
        var myType = typeof(SalesReportLineItem);
        // Properties are read once by reflection, and each column is mapped to a property by
        // matching PropertyName to the property name.
        var availableProperties = myType.GetProperties();
        foreach (var col in availableColumns)
        {
            worksheet.Cell(rowno, columnno).Value = col.ColumnTitle;
            columnno++;
        }
        var lineItems = await db.GetSalesReportForCustomer(customerId, startDate.Value, endDate.Value, eBayUserId, true, consignorId, onlyPaidConsignors).ConfigureAwait(false);
        foreach (var p in lineItems)
        {
            // Null items are skipped before rowno advances, so data rows stay contiguous under the
            // header.
            if (p != null)
            {
                rowno++;
                columnno = 1;
                foreach (var cp in availableColumns)
                {
                    // A column whose PropertyName matches no property, or whose value is null,
                    // gets a blank cell. Other values are written as ToString() text, so numbers
                    // and dates appear as text in the sheet.
                    var availableProp = availableProperties.FirstOrDefault(p => p.Name == cp.PropertyName);
                    object? val = null;
                    if (availableProp != null)
                    {
                        val = availableProp.GetValue(p);
                    }
                    worksheet.Cell(rowno, columnno).Value = val != null ? val.ToString() : Blank.Value;
                    columnno++;
                }
            }
        }
        // The name combines a UTC timestamp with 32 random lowercase hex characters from
        // RandomNumberGenerator, so two exports in the same second still get distinct blob names.
        string fileNameInWhichToSave = $"ConsignorReport@{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}-{RandomNumberGenerator.GetHexString(32, true)}.xlsx";
        string blobPath = "exportedData";

        // Save to blob storage
        var blobServiceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
        // Each customer gets a container named by customerId. PublicAccessType.Blob lets anyone
        // read the blobs by URL but does not allow the container to be listed anonymously.
        var blobContainerClient = blobServiceClient.GetBlobContainerClient(customerId ?? "");
        await blobContainerClient.CreateIfNotExistsAsync(Azure.Storage.Blobs.Models.PublicAccessType.Blob).ConfigureAwait(false);
        // Create the blob client for the specific file
        var blobClient = blobContainerClient.GetBlobClient($"{blobPath}/{fileNameInWhichToSave}");
        // Set the content type in the BlobHttpHeaders
        var headers = new BlobHttpHeaders { ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" };
        using (var ms = new MemoryStream())
        {
            // Saving leaves the stream positioned at its end, so resetting Position to 0 is
            // required; without it the upload would read nothing.
            workbook.SaveAs(ms);
            ms.Position = 0;
            await blobClient.UploadAsync(ms, headers).ConfigureAwait(false);
        }
        // The returned value is the blob's full URI, which callers can use directly as a download
        // link.
        return $"{blobClient.Uri}";
    }
    #endregion
}
