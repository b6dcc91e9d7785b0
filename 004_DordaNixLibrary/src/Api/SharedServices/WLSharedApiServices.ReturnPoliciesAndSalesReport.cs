/*
 * Looks up eBay catalog products, manages a seller's return business policies on eBay, and builds
 * sales reports for a customer. Each return policy write follows the same path. It checks the
 * employee's permission and the input, confirms the seller account exists in the database, and
 * sends the policy to eBay through api. It then calls ExecuteGetAllReturnPoliciesApi so the stored
 * policies match eBay before anything is read back from db. The two sales report methods default
 * their dates the same way and share one column list. One returns the rows with a summary, and the
 * other writes them to an Excel sheet uploaded to Azure Blob Storage, returning its URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using eBayApisNetCoreSDK.ShoppingApi;
using Microsoft.Extensions.Localization;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Core;
using ClosedXML.Excel;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Finds products on eBay for one seller account and returns eBay's response, logging the
        /// called URL when there is one.
        /// </summary>
        public async Task<FindProductsResponseType> FindProducts(string customerId, FindProductsRequest req, ActivityLog activityLog)
        {
            // Enum.Parse throws when RunTimeEnvironment is not a member name or numeric value of
            // RunTimeEnvironmentEnum, so a bad value fails before any database or eBay call.
            var runTimeEnvironment = Enum.Parse<RunTimeEnvironmentEnum>(req.RunTimeEnvironment);
            var seller = await db.GeteBaySellerAccountAsync(customerId, req.eBayUserId).ConfigureAwait(false);
            if (seller == null)
            {
                throw new InvalidInputDataException(localizer["Invalid eBay User Id: {0}", req.eBayUserId]);
            }
            // The token is picked for the parsed environment, so the environment has to be parsed
            // before this step.
            var authToken = Helpers.GetAuthToken(seller, runTimeEnvironment);

            var eBayAPIManager = new eBayAPIManagerType(apiCredentials!, runTimeEnvironment);

            // The site id is parsed inline the same way, so an invalid eBaySiteId throws only
            // after the seller lookup has succeeded.
            var responseOfShopping = await eBayAPIManager.FindProducts(customerId, req.eBayUserId, authToken, Enum.Parse<SiteCodeType>(req.eBaySiteId), req.productIDType, req.queryKeywords, req.pageNumber).ConfigureAwait(false);
            if (responseOfShopping == null) throw new NullResposeFromeBay("There was no response from eBay");

            // ResponseUri can be absent, and then nothing is added to the activity log.
            if (responseOfShopping.ResponseUri != null)
            {
                AddApiCallUrl(activityLog, responseOfShopping.ResponseUri.AbsoluteUri);
            }

            // The null-forgiving operator only silences the compiler; the Response value is
            // returned exactly as the manager produced it.
            return responseOfShopping.Response!;
        }

        /// <summary>
        /// Copies every preference setting from the request onto the existing model in place. The
        /// nested Duplication, Editor, FolderBehavior and Database objects must be non-null on both
        /// sides, or a NullReferenceException is thrown. A setting that has no line here keeps its
        /// old value on the model.
        /// </summary>
        static void UpdateModelFromRequest(Preferences model, PreferencesRequest request)
        {
            model.AutoArchiveListingsPolicy = request.AutoArchiveListingsPolicy;
            model.ThumbnailHeight = request.ThumbnailHeight;
            model.DoNotUpdatePriceOneBay = request.DoNotUpdatePriceOneBay;

            // Duplication flags control which parts of a listing are left out when it is copied.
            model.Duplication.AppendRandomString = request.Duplication.AppendRandomString;
            model.Duplication.DoNotCopyConditionDescription = request.Duplication.DoNotCopyConditionDescription;
            model.Duplication.DoNotCopyDescription = request.Duplication.DoNotCopyDescription;
            model.Duplication.DoNotCopyPictures = request.Duplication.DoNotCopyPictures;
            model.Duplication.DoNotCopySku = request.Duplication.DoNotCopySku;
            model.Duplication.DoNotCopyTitle = request.Duplication.DoNotCopyTitle;

            // Editor settings: the Hide flags, the MaxChars limits and the picture count are
            // copied as given, with no range checks.
            model.Editor.HideAvgUnitCost = request.Editor.HideAvgUnitCost;
            model.Editor.HideBestOffer = request.Editor.HideBestOffer;
            model.Editor.HideConditionDescription = request.Editor.HideConditionDescription;
            model.Editor.HideConsignor = request.Editor.HideConsignor;
            model.Editor.HideCustomFields = request.Editor.HideCustomFields;
            model.Editor.HideDescriptionTemplate = request.Editor.HideDescriptionTemplate;
            model.Editor.HideDimensions = request.Editor.HideDimensions;
            model.Editor.HideLotSize = request.Editor.HideLotSize;
            model.Editor.HideNotes = request.Editor.HideNotes;
            model.Editor.HidePictures = request.Editor.HidePictures;
            model.Editor.HideSecondCategory = request.Editor.HideSecondCategory;
            model.Editor.HideSku = request.Editor.HideSku;
            model.Editor.HideStorageLocationBin = request.Editor.HideStorageLocationBin;
            model.Editor.HideSubTitle = request.Editor.HideSubTitle;
            model.Editor.HideTheme = request.Editor.HideTheme;
            model.Editor.HideUniqueIDs = request.Editor.HideUniqueIDs;
            model.Editor.HideVariations = request.Editor.HideVariations;
            model.Editor.HideCompatibilities = request.Editor.HideCompatibilities;
            model.Editor.HideVatPercent = request.Editor.HideVatPercent;
            model.Editor.HideVisitorCounter = request.Editor.HideVisitorCounter;
            model.Editor.HideWeight = request.Editor.HideWeight;
            model.Editor.MaxCharsForSku = request.Editor.MaxCharsForSku;
            model.Editor.MaxCharsForSubTitle = request.Editor.MaxCharsForSubTitle;
            model.Editor.MaxCharsForTitle = request.Editor.MaxCharsForTitle;
            model.Editor.NbrOfPicturesPerListing = request.Editor.NbrOfPicturesPerListing;
            model.Editor.DisableSimpleEditor = request.Editor.DisableSimpleEditor;
            model.Editor.ShowListingEditorInTabs = request.Editor.ShowListingEditorInTabs;

            // Folder settings and the top-level preference flags follow.
            model.FolderBehavior.AllowFolderSeparation = request.FolderBehavior.AllowFolderSeparation;
            model.FolderBehavior.EnforceOneItemOneFolderPolicy = request.FolderBehavior.EnforceOneItemOneFolderPolicy;
            model.FolderBehavior.ShowListingsFolder = request.FolderBehavior.ShowListingsFolder;
            model.FolderBehavior.ShowListingTemplatesFolder = request.FolderBehavior.ShowListingTemplatesFolder;
            model.FolderBehavior.ShowSalesFolder = request.FolderBehavior.ShowSalesFolder;
            model.HideCommissionInConsignorReport = request.HideCommissionInConsignorReport;
            model.HideSalesOptions = request.HideSalesOptions;
            model.HideSchedulingOptions = request.HideSchedulingOptions;
            model.SelectedPictureUploadOption = request.SelectedPictureUploadOption;
            model.SyncEndListingsWithSameSku = request.SyncEndListingsWithSameSku;

            // Backup frequency and directory are taken from the request unchanged.
            model.Database.BackupFrequencyInDays = request.Database.BackupFrequencyInDays;
            model.Database.BackupDirectory = request.Database.BackupDirectory;

        }

        /// <summary>
        /// Reads the stored return policies for one account and site. When includeCounts is true it
        /// makes one extra database query per policy, so five policies cost six queries.
        /// </summary>
        public async Task<List<WLReturnPolicy>?> GetReturnPoliciesForSiteIdAndeBayUserIdAsync(string customerId, string eBayUserId, string siteId, bool includeCounts)
        {
            // eBay Motors policies are looked up under the US site, so a siteId of "eBayMotors"
            // becomes "US" before the query.
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }

            var models = await db.GetAllWLReturnPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId).ConfigureAwait(false);

            if (includeCounts)
            {
                foreach (var model in models)
                {
                    // Overwrites CountofListings on each returned model with the number of active
                    // listings that use this policy id.
                    model.CountofListings = await db.GetCountOfActiveListingsForReturnProfileId(customerId, model.PolicyId);
                }
            }

            return models;
        }
        /// <summary>
        /// Reads one stored policy, with the same eBay Motors to US mapping as the list query.
        /// </summary>
        public async Task<WLReturnPolicy> GetReturnPolicyByPolicyId(string customerId, string eBayUserId, string siteId, string policyId)
        {
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }

            var model = await db.GetWLReturnPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false);
            if (model == null)
            {
                // A missing policy surfaces as NotFoundException rather than as a null result.
                throw new NotFoundException(localizer["Return policy with Id: " + policyId + " not found"]);
            }

            return model;
        }
        
        /// <summary>
        /// Creates a return policy on eBay and returns the stored copy after a refresh. The checks
        /// run from cheapest to costliest (permission, required fields, site parse, account
        /// lookup), so invalid input never reaches eBay.
        /// </summary>
        public async Task<WLReturnPolicy> CreateReturnPolicy(string customerId, string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy request, ActivityLog activityLog)
        {
            // CheckPermissionAsync signals denial by returning a non-empty message; an empty or
            // whitespace result means the employee may continue.
            var error = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new InsufficientPermissionException(error);
            }

            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.SiteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }

            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "US"
            // parses but "us" does not.
            if (!Enum.TryParse(request.SiteId, out SiteCodeType siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }

            if (request.Policy == null)
            {
                throw new InvalidInputDataException(localizer["Policy data must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }

            var accountExists = await db.GeteBaySellerAccountAsync(customerId, request.eBayUserId).ConfigureAwait(false);
            if (accountExists == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + request.eBayUserId + " is invalid"]);
            }

            // The marketplace is always derived from the site, which overwrites any MarketplaceId
            // the caller sent and changes request.Policy itself.
            request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();

            // A separate request object is built so that AdditionalProperties is a new dictionary;
            // a null AdditionalProperties makes this constructor throw ArgumentNullException.
            var revisedPolicy = new ReturnPolicyRequest
            {
                CategoryTypes = request.Policy.CategoryTypes,
                Description = request.Policy.Description,
                InternationalOverride = request.Policy.InternationalOverride,
                MarketplaceId = request.Policy.MarketplaceId,
                Name = request.Policy.Name,
                ReturnMethod = request.Policy.ReturnMethod,
                ReturnPeriod = request.Policy.ReturnPeriod,
                ReturnsAccepted = request.Policy.ReturnsAccepted,
                ReturnShippingCostPayer = request.Policy.ReturnShippingCostPayer,
                AdditionalProperties = new Dictionary<string, object>(request.Policy.AdditionalProperties)
            };

            var (errors, responseData) = await api.CreateReturnPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}", revisedPolicy).ConfigureAwait(false);
            // A missing response is reported before the errors list is examined, so errors are
            // only seen when eBay answered.
            if (responseData == null) throw new NullResposeFromeBay("There was no response from eBay");

            // The URL is logged before the error check, so failed calls are still recorded in the
            // activity log.
            AddApiCallUrl(activityLog, responseData.ApiUrl);

            // Multiple eBay errors are joined without spaces, so ["A","B"] becomes the message
            // "A,B".
            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }

            // The policies are fetched and stored again, and the new policy is read back from the
            // database using the id that eBay returned.
            var returnPolicyId = responseData.ResponseData!.ReturnPolicyId;
            // Without this refresh, the lookup below would search only the policies stored before
            // the creation and could miss the new id.
            await api.ExecuteGetAllReturnPoliciesApi(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);

            var model = await db.GetWLReturnPolicyById(customerId, request.eBayUserId, request.SiteId, returnPolicyId).ConfigureAwait(false);

            return model;

        }

        /// <summary>
        /// Updates an existing return policy on eBay. The flow matches CreateReturnPolicy, except
        /// that the policy must already be stored locally and a denied permission throws
        /// UnauthorizedAccessException.
        /// </summary>
        public async Task<WLReturnPolicy> UpdateReturnPolicy(string customerId, string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy request, ActivityLog activityLog)
        {
            var error = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new UnauthorizedAccessException(error);
            }

            if (string.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.SiteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }

            if (!Enum.TryParse(request.SiteId, out SiteCodeType siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }

            if (request.Policy == null)
            {
                throw new InvalidInputDataException(localizer["Policy data must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.PolicyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }

            var account = await db.GeteBaySellerAccountAsync(customerId, request.eBayUserId).ConfigureAwait(false);
            if (account == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + request.eBayUserId + " is invalid"]);
            }

            // The policy must already be in the database under the same customer, account and
            // site, or the update is rejected before eBay is called.
            var policy = await db.GetWLReturnPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId).ConfigureAwait(false);
            if (policy == null)
            {
                throw new InvalidInputDataException(localizer["Specified policy does not exist"]);
            }

            // Unlike creation, a MarketplaceId supplied by the caller is kept, and the
            // site-derived value is used only when it is blank.
            if (string.IsNullOrWhiteSpace(request.Policy.MarketplaceId))
            {
                request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();
            }

            var updatedPolicy = new ReturnPolicyRequest
            {
                CategoryTypes = request.Policy.CategoryTypes,
                Description = request.Policy.Description,
                InternationalOverride = request.Policy.InternationalOverride,
                MarketplaceId = request.Policy.MarketplaceId,
                Name = request.Policy.Name,
                ReturnMethod = request.Policy.ReturnMethod,
                ReturnPeriod = request.Policy.ReturnPeriod,
                ReturnsAccepted = request.Policy.ReturnsAccepted,
                ReturnShippingCostPayer = request.Policy.ReturnShippingCostPayer,
                AdditionalProperties = new Dictionary<string, object>(request.Policy.AdditionalProperties)
            };

            // The policy id is passed separately from the body; eBay identifies the policy to
            // change by this id.
            var (errors, responseData) = await api.UpdateReturnPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}", request.PolicyId, updatedPolicy).ConfigureAwait(false);
            if (responseData == null) throw new NullResposeFromeBay("There was no response from eBay");

            AddApiCallUrl(activityLog, responseData.ApiUrl);

            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }

            // The stored policies are refreshed first, so the read-back returns eBay's updated
            // values rather than the previously stored row.
            await api.ExecuteGetAllReturnPoliciesApi(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            var model = await db.GetWLReturnPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId).ConfigureAwait(false);

            return model;
        }
        /// <summary>
        /// Deletes a return policy on eBay after the same permission and input checks, then
        /// refreshes the stored policies.
        /// </summary>
        public async Task<WLReturnPolicy> DeleteReturnPolicy(string customerId, string employeeCustomerId, string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            var error = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new UnauthorizedAccessException(error);
            }

            if (string.IsNullOrWhiteSpace(eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(siteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }

            if (!Enum.TryParse(siteId, out SiteCodeType siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }

            if (string.IsNullOrWhiteSpace(policyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }

            var account = await db.GeteBaySellerAccountAsync(customerId, eBayUserId).ConfigureAwait(false);
            if (account == null)
            {
                throw new InvalidInputDataException(localizer["Specified eBay account " + eBayUserId + " is invalid"]);
            }

            var existing = await db.GetWLReturnPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false);
            // A policy not found in the database is rejected before any eBay call is made.
            var policy = existing ?? throw new InvalidInputDataException(localizer["Specified policy does not exist"]);

            // The response data is discarded, and this method takes no activity log, so no call
            // URL is recorded for a delete.
            var (errors, _) = await api.DeleteReturnPolicy(customerId, eBayUserId, siteId, $"{runTimeEnvironment}", policy.PolicyId).ConfigureAwait(false);

            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }
            // The refresh brings the stored policy list in line with eBay after the deletion.
            await api.ExecuteGetAllReturnPoliciesApi(customerId, eBayUserId, siteId, $"{runTimeEnvironment}").ConfigureAwait(false);

            // Returns the copy read before deletion, which holds the policy's last stored values.
            return policy;
        }

        /// <summary>
        /// Returns the sales report rows for a date range, filtered by optional account and
        /// consignor, along with a summary and the column definitions a client needs to display
        /// them.
        /// </summary>
        public async Task<ApiResponse> GetSalesReportAsync(string customerId, string employeeCustomerId, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
        {
            var error = await CheckPermissionAsync(employeeCustomerId, Permission.ManageSales).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new InsufficientPermissionException(error);
            }

            // Without dates, the range runs from the start of the current UTC month up to now.
            endDate ??= DateTime.UtcNow;
            // The start defaults from endDate, so an endDate of the 17th at 10:00 gives a start of
            // the 1st of that month at 00:00 UTC.
            startDate ??= new DateTime(endDate.Value.Year, endDate.Value.Month, 1, 0, 0, 0, DateTimeKind.Utc);

            // SpecifyKind only relabels the kind; a caller's local or unspecified time keeps its
            // clock value and is treated as UTC.
            startDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
            endDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);

            var salesReportLineItems = await db.GetSalesReportForCustomer(customerId, startDate.Value, endDate.Value, eBayUserId, false, consignorId, onlyPaidConsignors).ConfigureAwait(false);

            var salesReport = new SalesReport
            {
                SalesReportLineItems = salesReportLineItems
            };

            // Convert to UTC time for responsde only (assuming the time we have is UTC)
            foreach (var item in salesReport.SalesReportLineItems)
            {
                // Relabels the kind without shifting the value, so the date is serialized as UTC.
                item.SaleDate = DateTime.SpecifyKind(item.SaleDate, DateTimeKind.Utc);
            }

            // The summary is built after the relabeling, from the same line items that are
            // returned.
            CreateSummary(salesReport);

            // The same column list drives the export, so the JSON view and the Excel file show the
            // same columns.
            var columns = GetSalesReportColumns();
            return new ApiResponse { StatusCode = 200, Data = salesReport, ColumnProperties = columns };
        }

        /// <summary>
        /// Builds the same sales report as an Excel file, uploads it to the customer's blob
        /// container and returns the blob URL. The rows are written as they come from the database,
        /// with no summary and no SaleDate relabeling.
        /// </summary>
        public async Task<string> ExportSalesReportAsync(string customerId, string employeeCustomerId, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors)
        {
            var error = await CheckPermissionAsync(employeeCustomerId, Permission.ManageSales).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(error))
            {
                throw new InsufficientPermissionException(error);
            }

            endDate ??= DateTime.UtcNow;
            startDate ??= new DateTime(endDate.Value.Year, endDate.Value.Month, 1, 0, 0, 0, DateTimeKind.Utc);

            startDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
            endDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);

            var reports = await db.GetSalesReportForCustomer(customerId, startDate.Value, endDate.Value, eBayUserId, false, consignorId, onlyPaidConsignors).ConfigureAwait(false);

            var columns = GetSalesReportColumns();

            var workbook = new XLWorkbook();

            var worksheet = workbook.Worksheets.Add("Sales Report");
            // ClosedXML cells are 1-based; row 1 holds the headers and data starts on row 2.
            int currentRow = 1, currentColumn = 1;

            // The properties are read by reflection once and then matched to columns by
            // PropertyName for every cell.
            var properties = typeof(SalesReportLineItem).GetProperties();

            // Headers are written in the order of the column list, and the data cells follow that
            // same order.
            foreach (var header in columns)
            {
                worksheet.Cell(currentRow, currentColumn).Value = header.ColumnTitle;
                currentColumn++;
            }

            foreach (var report in reports)
            {
                // Null rows are skipped without using up a sheet row, so the data has no gaps.
                if (report == null)
                {
                    continue;
                }
                currentRow++;
                currentColumn = 1;

                foreach (var cp in columns)
                {
                    // A column whose PropertyName matches no property gets an empty cell instead
                    // of failing.
                    var property = properties.FirstOrDefault(p => p.Name == cp.PropertyName);
                    object? value = null;
                    if (property != null)
                    {
                        value = property.GetValue(report, null);
                    }
                    // Each value is written as its ToString() text, so numbers and dates land as
                    // text formatted by the current culture, and null values become empty cells.
                    worksheet.Cell(currentRow, currentColumn).Value = (value != null) ? value.ToString() : Blank.Value;
                    currentColumn++;
                }
            }

            // Sixteen random bytes give 32 hex characters, which keeps file names unique even when
            // two exports run in the same second.
            var fileToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            // The name looks like SalesReport@yyyy-MM-dd HH:mm:ss_<32 hex>.xlsx, with the
            // timestamp in UTC.
            var fileNameInWhichToSave = $"SalesReport@{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}_{fileToken}.xlsx";
            var blobPath = @"exportedData";

            var blobServiceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
            // Each customer has its own container, named by customerId, and a null id becomes an
            // empty name.
            var blobContainerClient = blobServiceClient.GetBlobContainerClient(customerId ?? "");
            // PublicAccessType.Blob allows anonymous reads of each blob by URL but does not allow
            // listing the container.
            await blobContainerClient.CreateIfNotExistsAsync(PublicAccessType.Blob);

            var blobClient = blobContainerClient.GetBlobClient(blobPath + "/" + fileNameInWhichToSave);

            using var ms = new MemoryStream();
            workbook.SaveAs(ms);
            // The stream is rewound after SaveAs; otherwise the upload would start at the end and
            // send no bytes.
            ms.Position = 0;
            // UploadAsync without an overwrite flag fails if the blob already exists; the random
            // token in the name avoids such clashes.
            await blobClient.UploadAsync(ms);

            var blobHttpHeaders = new BlobHttpHeaders
            {
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
            };
            // The content type is set after the upload, with a synchronous call, so the file is
            // served as an Excel workbook.
            blobClient.SetHttpHeaders(blobHttpHeaders);

            // The returned URI is the blob's full address, which can be opened directly because of
            // the container's access level.
            return $"{blobClient.Uri}";
        }

    }
}
