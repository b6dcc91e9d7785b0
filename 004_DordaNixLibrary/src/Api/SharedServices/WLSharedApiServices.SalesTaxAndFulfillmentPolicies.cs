using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using ClosedXML.Excel;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Localization;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Exceptions;
using DordaNix.Library.eBayApi;
using DordaNix.Library.eBayApi.AccountApi;
using DordaNix.Library.eBayApi.MetadataApi;
using DordaNix.Library.Types;
using Permission = DordaNix.Library.Types.Permission;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices: IWLSharedApiServices
    {
        /// <summary>
        /// Exports transactions to Excel and returns URL of generated file
        /// </summary>
        public async Task<string> ExportToExcelAsync(string customerId, ExportTransactionsRequest req)
        {
            var availableColumns = await sm.GetListOfAvailablePropertiesForTransactionViewAsync(customerId, false).ConfigureAwait(false);
            var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Transactions");
            int rowno = 1; // Excel starts with 1
            int colno = 1; // Excel starts with 1
            var type = typeof(Transaction);
            var properties = type.GetProperties();
            foreach (var cp in availableColumns)
            {
                if (!String.IsNullOrWhiteSpace(cp.ExcelColumnName))
                {
                    worksheet.Cell(rowno, colno).Value = cp.ColumnTitle;
                    colno++;
                }
            }

            var transactions = await db.GetAllTransactionsInDateRange(customerId, req.StartDate, req.EndDate, null, null, null);
            foreach (var t in transactions)
            {
                if (t != null)
                {
                    rowno++;
                    colno = 1; // reset to first column
                    foreach (var cp in availableColumns)
                    {
                        if (!String.IsNullOrWhiteSpace(cp.ExcelColumnName))
                        {
                            var pi = properties.FirstOrDefault(p => p.Name == cp.PropertyName);
                            object value = null;
                            if (pi != null)
                            {
                                value = pi.GetValue(t);
                            }
                            worksheet.Cell(rowno, colno).Value = value != null ? value.ToString() : Blank.Value;
                            colno++;
                        }
                    }
                }
            }

            string fileNameInWhichToSave = $"exportedTransactions@{DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")}.xlsx";
            string blobPath = $@"exportedData";

            // This method saves the file directly to azure storage account, in the customer's private container
            var serviceClient = new BlobServiceClient(storageConnectionStringForImagesFolder);
            BlobContainerClient blobContainerClient = serviceClient.GetBlobContainerClient($"{customerId}-private");
            await blobContainerClient.CreateIfNotExistsAsync().ConfigureAwait(false);

            BlobClient blobClient = blobContainerClient.GetBlobClient(blobPath + "/" + fileNameInWhichToSave);
            var headers = new BlobHttpHeaders
            {
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
            };

            using (var ms = new MemoryStream())
            {
                workbook.SaveAs(ms);
                ms.Position = 0;
                await blobClient.UploadAsync(ms, headers).ConfigureAwait(false);
            }
            // The link reads the file for 24 hours
            return blobClient.GenerateSasUri(BlobSasPermissions.Read, DateTimeOffset.UtcNow.AddHours(24)).AbsoluteUri;
        }

        /// <summary>
        /// Gets list of order line items
        /// </summary>
        /// <returns></returns>
        private async Task<List<string>> GetOrderLineItemIdsFromRequestAsync(string customerId, bool ProcessAllEligible, string encryptedQuery, List<string> orderLineItemIds)
        {
            if (ProcessAllEligible)
            {
                string query = UtilsType.DecryptString(encryptedQuery, customerId);
                if (!IsDesktop)
                {
                    orderLineItemIds = await db.ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption() { MaxItemsToFetch = int.MaxValue }, null, false).ConfigureAwait(false);
                }
                else
                {
                    var orderLineItemPropInfo = typeof(Transaction).GetProperty("OrderLineItemId");
                    orderLineItemIds = await db.GetAllIds<Transaction>($"{MongoCollectionNames.Transaction}", query, orderLineItemPropInfo);
                }
            }
            return (orderLineItemIds ?? new());
        }

        /// <summary>
        /// Gets list tuple of OrderId and SellerUserId
        /// </summary>
        /// <returns></returns>
        private async Task<Dictionary<string, string>> GetOrderIdsFromRequestAsync(string customerId, bool ProcessAllEligible, string encryptedQuery, List<string> orderIds)
        {
            Dictionary<string, string> uniqueOrderIds = new Dictionary<string, string>();
            if (ProcessAllEligible)
            {
                string query = UtilsType.DecryptString(encryptedQuery, customerId);
                List<string> orderLineItemIds;
                if (!IsDesktop)
                {
                    orderLineItemIds = await db.ExecuteSQLAsync<string>(query, CollectionIds.CustomerData, new PaginationOption() { MaxItemsToFetch = int.MaxValue }, null, false).ConfigureAwait(false);
                }
                else
                {
                    var orderLineItemPropInfo = typeof(Transaction).GetProperty("OrderLineItemId");
                    orderLineItemIds = await db.GetAllIds<Transaction>($"{MongoCollectionNames.Transaction}", query, orderLineItemPropInfo);
                }

                foreach (var id in orderLineItemIds)
                {
                    var t = await db.GetTransactionByOrderLineItemIdAsync(customerId, id).ConfigureAwait(false);
                    if (t != null && !uniqueOrderIds.ContainsKey(t.OrderId))
                    {
                        uniqueOrderIds.Add(t.OrderId, t.SellerUserId);
                    }
                }
            }
            else
            {
                // throw exception if orderIds is not set
                if (orderIds == null || orderIds.Count == 0)
                {
                    throw new InvalidInputDataException(localizer["At least one OrderId must be specified"]);
                }
                else
                {
                    // ensure there are no duplicates
                    foreach (var orderId in orderIds)
                    {
                        if (!uniqueOrderIds.ContainsKey(orderId))
                        {
                            var transactions = await db.GetAllTransactionsByOrderIdAsync(customerId, orderId).ConfigureAwait(false);
                            if (transactions.Count > 0 && !String.IsNullOrWhiteSpace(transactions[0].SellerUserId))
                            {
                                uniqueOrderIds.Add(orderId, transactions[0].SellerUserId);
                            }                           
                            else
                            {
                                uniqueOrderIds.Add(orderId, String.Empty);                           
                            }
                        }
                    }
                }

            }
            return uniqueOrderIds;
        }


        public async Task<ApiResponse> GetSalesTaxReportAsync(string customerId, DateTime? startDate, DateTime? endDate)
        {
            endDate = endDate.HasValue ? endDate.Value : DateTime.UtcNow;
            startDate = startDate.HasValue ? startDate.Value : new DateTime(endDate.Value.Year, endDate.Value.Month,1,0,0,0, DateTimeKind.Utc);
            startDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
            endDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);
            var salesReport = await db.GetSalesReportForCustomer(customerId, startDate.Value, endDate.Value, null, false, null, null).ConfigureAwait(false);
            var salesTaxReport = new SalesTaxReport();
            // key is currency, value is SaleTaxReportSummaryByCurrency
            Dictionary<string, SaleTaxReportSummaryByCurrency> summaryByCurrency = new();
            foreach(var li in salesReport)
            {
                if (li.CMP_SalesTaxAmount > 0)
                {
                    SalesTaxReportLineItem salesTaxReportLineItem = new()
                    {
                        Date = li.SaleDate,
                        ItemId = li.ItemId,
                        TransactionId = li.TransactionId,
                        Currency = li.Currency,
                        SaleAmount = li.OrderSubTotal,
                        SalesTaxAmount = li.CMP_SalesTaxAmount,
                        ItemTitle = li.ItemTitle
                    };
                    salesTaxReportLineItem.Date = DateTime.SpecifyKind(salesTaxReportLineItem.Date, DateTimeKind.Utc);
                    salesTaxReport.SalesTaxReportLineItems.Add(salesTaxReportLineItem);
                    if (!summaryByCurrency.ContainsKey(salesTaxReportLineItem.Currency))
                    {
                        summaryByCurrency.Add(salesTaxReportLineItem.Currency, new SaleTaxReportSummaryByCurrency());
                        summaryByCurrency[salesTaxReportLineItem.Currency].Currency = salesTaxReportLineItem.Currency;
                    }
                    summaryByCurrency[salesTaxReportLineItem.Currency].SaleAmount += salesTaxReportLineItem.SaleAmount;
                    summaryByCurrency[salesTaxReportLineItem.Currency].SalesTaxAmount += salesTaxReportLineItem.SalesTaxAmount;
                }
            }
            foreach(var summaryCurrency in  summaryByCurrency.Values)
            {
                salesTaxReport.SummaryByCurrency.Add(summaryCurrency);
            }

            return new ApiResponse
            {
                StatusCode = 200,
                Data = salesTaxReport,
                ColumnProperties = GetSalesTaxReportColumns()
            };
        }

        private static List<ColumnProperty> GetSalesTaxReportColumns()
        {
            List<ColumnProperty> cols = new();
            ColumnProperty col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "Date",
                ColumnTitle = "Date",
                DataType = DataTypeEnum.DateTime
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "ItemId",
                ColumnTitle = "Item Id",
                DataType = DataTypeEnum.String
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "TransactionId",
                ColumnTitle = "Transaction Id",
                DataType = DataTypeEnum.String
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "Currency",
                ColumnTitle = "Currency",
                DataType = DataTypeEnum.String
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "SaleAmount",
                ColumnTitle = "Sale Amount",
                DataType = DataTypeEnum.Amount
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "SalesTaxAmount",
                ColumnTitle = "Sales Tax Amount",
                DataType = DataTypeEnum.Amount
            };
            cols.Add(col);
            col = new()
            {
                DocumentType = DocumentTypeEnum.SalesReport,
                PropertyName = "ItemTitle",
                ColumnTitle = "Item Title",
                DataType = DataTypeEnum.String
            };
            cols.Add(col);
            return cols;
        }

        /// <summary>
        /// Gets list of available fulfillment policies
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="eBayUserId">Required: This is the seller eBay login id that is associated with a DordaNix account. For the same User there may be many eBay accounts, so this is the user specific eBay account to act upon</param>
        /// <param name="siteId">Required: This is the seller eBay site id on which to get fulfillment policies. This can be none, one or many for the same user eBay account. Thus this function call must be called for each siteId.</param>
        /// <param name="includeCounts">Optional: Whether to return also the number of active listings for each policy.</param>
        /// <returns></returns>
        public async Task<List<WLFulfillmentPolicy>> GetFulfillmentPoliciesForeBayUserIdAndSiteIdAsync(string customerId, string eBayUserId, string siteId, bool includeCounts)
        {
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }
            var models = await db.GetAllWLFulfillmentPoliciesForeBayUserIdAndSiteId(customerId, eBayUserId, siteId).ConfigureAwait(false);
            if (includeCounts)
            {
                foreach(var policy in models)
                {
                    var numberOfActiveListings = await db.GetCountOfActiveListingsForShippingProfileId(customerId, policy.PolicyId);
                    policy.CountofListings = numberOfActiveListings;
                }
            }

            return models;
        }

        /// <summary>
        /// Gets fulfillment policy based on Id
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="eBayUserId">Required: This is the seller eBay login id that is associated with a DordaNix account. For the same User there may be many eBay accounts, so this is the user specific eBay account to act upon</param>
        /// <param name="siteId">Required: This is the seller eBay site id on which to get fulfillment policies. This can be none, one or many for the same user eBay account. Thus this function call must be called for each siteId.</param>
        /// <param name="policyId">Required: Id of policy to be retrieved</param>
        /// <returns></returns>
        /// <exception cref="NotFoundException"></exception>
        public async Task<WLFulfillmentPolicy> GetFulfillmentPolicyByPolicyId(string customerId, string eBayUserId, string siteId, string policyId)
        {
            if (siteId == $"{SiteCodeType.eBayMotors}")
            {
                siteId = $"{SiteCodeType.US}";
            }
            return await db.GetWLFulfillmentPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false) ?? throw new NotFoundException(localizer["Fulfillment policy with id: " + policyId + " not found"]);
        }
        /// <summary>
        /// Deletes fulfillment policy
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="employeeCustomerId">Required: When employee created the record then this is the Helpdesk employee id that created it, otherwise it must be the same customerId as above</param>
        /// <param name="eBayUserId">Required: This is the seller eBay login id that is associated with a DordaNix account. For the same User there may be many eBay accounts, so this is the user specific eBay account to act upon</param>
        /// <param name="siteId">Required: This is the seller eBay site id on which to get fulfillment policies. This can be none, one or many for the same user eBay account. Thus this function call must be called for each siteId.</param>
        /// <param name="policyId">Required: Id of policy to be retrieved</param>
        /// <param name="runTimeEnvironment"></param>
        /// <returns></returns>
        /// <exception cref="InsufficientPermissionException"></exception>
        /// <exception cref="InvalidInputDataException"></exception>
        /// <exception cref="NullResposeFromeBay"></exception>
        public async Task<WLFulfillmentPolicy> DeleteFulfillmentPolicy(string customerId, string employeeCustomerId, string eBayUserId, string siteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            string errorResult = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(errorResult))
            {
                throw new InsufficientPermissionException(errorResult);
            }
            if (String.IsNullOrWhiteSpace(eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }
            if (String.IsNullOrWhiteSpace(siteId))
            {
                throw new InvalidInputDataException(localizer["eBay site must be specified"]);
            }
            if (!Enum.TryParse(siteId, out SiteCodeType siteCode))
            {
                throw new InvalidInputDataException(localizer["Specified eBay site is not a valid site"]);
            }
            if (String.IsNullOrWhiteSpace(policyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }
            var ebayAccount = await db.GeteBaySellerAccountAsync(customerId, eBayUserId).ConfigureAwait(false) ?? throw new InvalidInputDataException(localizer["Specified eBay account " + eBayUserId + " is invalid"]);
            var wlFulfillmentPolicy = await db.GetWLFulfillmentPolicyById(customerId, eBayUserId, siteId, policyId).ConfigureAwait(false) ?? throw new InvalidInputDataException(localizer["Specified policy does not exist"]);
            (List<String> errors, eBayRestResponse<object>  response) = await api.DeleteFulfillmentPolicy(customerId, eBayUserId, siteId, $"{runTimeEnvironment}", wlFulfillmentPolicy.PolicyId).ConfigureAwait(false);
            if (response == null)
            {
                throw new NullResposeFromeBay("There was no response from eBay");
            }
            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }
            await db.DeleteWLFulfillmentPolicy(customerId, wlFulfillmentPolicy).ConfigureAwait(false);
            return wlFulfillmentPolicy;
        }

        /// <summary>
        /// Gets list of available rate tables
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="employeeCustomerId">Required: When employee created the record then this is the Helpdesk employee id that created it, otherwise it must be the same customerId as above</param>
        /// <param name="eBayUserId">Required: This is the seller eBay login id that is associated with a DordaNix account. For the same User there may be many eBay accounts, so this is the user specific eBay account to act upon</param>
        /// <param name="runTimeEnvironment"></param>
        /// <returns></returns>
        /// <exception cref="InvalidInputDataException"></exception>
        public async Task<List<WLRateTable>> GetAllRateTables(string customerId, string employeeCustomerId, string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            if (String.IsNullOrWhiteSpace(eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }
            var ebayAccount = await db.GeteBaySellerAccountAsync(customerId, eBayUserId).ConfigureAwait(false) ?? throw new InvalidInputDataException(localizer["Specified eBay account " + eBayUserId + " is invalid"]);
            return await db.GetAllWLRateTablesForeBayUserId(customerId, eBayUserId).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates new fulfillment policy based on parameters provided
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="employeeCustomerId">Required: When employee created the record then this is the Helpdesk employee id that created it, otherwise it must be the same customerId as above</param>
        /// <param name="runTimeEnvironment"></param>
        /// <param name="request">WLFulfillmentPolicy which indicates the details of the policy to be created</param>
        /// <returns></returns>
        /// <exception cref="InsufficientPermissionException"></exception>
        /// <exception cref="InvalidInputDataException"></exception>
        /// <exception cref="NullResposeFromeBay"></exception>
        public async Task<WLFulfillmentPolicy> CreateFulfillmentPolicy(string customerId, string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy request, ActivityLog activityLog)
        {
            string errorResult = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(errorResult))
            {
                throw new InsufficientPermissionException(errorResult);
            }
            if (String.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (String.IsNullOrWhiteSpace(request.SiteId))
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
            if (String.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }
            request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();
            FulfillmentPolicyRequest setFulfillmentPolicyRequest = new FulfillmentPolicyRequest() { CategoryTypes = request.Policy.CategoryTypes, Description = request.Policy.Description, FreightShipping = request.Policy.FreightShipping, GlobalShipping = request.Policy.GlobalShipping, HandlingTime = request.Policy.HandlingTime, LocalPickup = request.Policy.LocalPickup, MarketplaceId = request.Policy.MarketplaceId, Name = request.Policy.Name, PickupDropOff = request.Policy.PickupDropOff, ShippingOptions = request.Policy.ShippingOptions, ShipToLocations = request.Policy.ShipToLocations };
            (List<String> errors1, eBayRestResponse<SetFulfillmentPolicyResponse> response) = await api.CreateFulfillmentPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}", setFulfillmentPolicyRequest);
            if (response == null || response.ResponseData == null)
            {
                throw new NullResposeFromeBay("There was no response from eBay");
            }
            AddApiCallUrl(activityLog, response.ApiUrl);

            if (errors1 != null && errors1.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors1));
            }
            var policyId = response.ResponseData.FulfillmentPolicyId;
            (List<String> errors2, string uRLofApiCall) = await api.ExecuteGetAllFulfillmentPoliciesApi(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            AddApiCallUrl(activityLog, uRLofApiCall);

            if (errors2 != null && errors2.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors2));
            }
            // set activitylog as Successful
       
            if (activityLog != null)
            {
                activityLog.IsSuccessful = true;
            }
            return await db.GetWLFulfillmentPolicyById(customerId, request.eBayUserId, request.SiteId, policyId).ConfigureAwait(false);
           
        }

        /// <summary>
        /// Updates eBay fulfillment policy by Id
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="employeeCustomerId">Required: When employee created the record then this is the Helpdesk employee id that created it, otherwise it must be the same customerId as above</param>
        /// <param name="runTimeEnvironment"></param>
        /// <param name="request">WLFulfillmentPolicy which indicates the details of the policy to be created</param>
        /// <param name="activityLog">ActivityLog which tracks the API calls</param>
        /// <returns></returns>
        /// <exception cref="InsufficientPermissionException"></exception>
        /// <exception cref="InvalidInputDataException"></exception>
        /// <exception cref="NullResposeFromeBay"></exception>
        public async Task<WLFulfillmentPolicy> UpdateFulfillmentPolicy(string customerId, string employeeCustomerId, RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy request, ActivityLog activityLog)
        {

            string errorResult = await CheckPermissionAsync(employeeCustomerId, Permission.ManageBusinessProfiles).ConfigureAwait(false);
            if (!String.IsNullOrWhiteSpace(errorResult))
            {
                throw new InsufficientPermissionException(errorResult);
            }
            if (String.IsNullOrWhiteSpace(request.eBayUserId))
            {
                throw new InvalidInputDataException(localizer["eBay account must be specified"]);
            }

            if (String.IsNullOrWhiteSpace(request.SiteId))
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
            if (String.IsNullOrWhiteSpace(request.PolicyId))
            {
                throw new InvalidInputDataException(localizer["Policy Id must be specified"]);
            }
            if (String.IsNullOrWhiteSpace(request.PolicyName))
            {
                throw new InvalidInputDataException(localizer["Policy name must be specified"]);
            }
            var wlPolicyCheck = await db.GetWLFulfillmentPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId).ConfigureAwait(false);
            if (wlPolicyCheck == null)
            {
                throw new InvalidInputDataException(localizer["Specified policy does not exist"]);
            }
            if (String.IsNullOrWhiteSpace(request.Policy.MarketplaceId))
            {
                request.Policy.MarketplaceId = eBayAPIManagerType.GetMarketplaceIdFromSiteCode(siteCode).ToString();
            }
            FulfillmentPolicyRequest setFulfillmentPolicyRequest = new FulfillmentPolicyRequest() { CategoryTypes = request.Policy.CategoryTypes, Description = request.Policy.Description, FreightShipping = request.Policy.FreightShipping, GlobalShipping = request.Policy.GlobalShipping, HandlingTime = request.Policy.HandlingTime, LocalPickup = request.Policy.LocalPickup, MarketplaceId = request.Policy.MarketplaceId, Name = request.Policy.Name, PickupDropOff = request.Policy.PickupDropOff, ShippingOptions = request.Policy.ShippingOptions, ShipToLocations = request.Policy.ShipToLocations };
            (List<String> errors, eBayRestResponse<SetFulfillmentPolicyResponse> response) = await api.UpdateFulfillmentPolicy(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}", request.PolicyId, setFulfillmentPolicyRequest).ConfigureAwait(false);
            if (response == null)
            {
                throw new NullResposeFromeBay("There was no response from eBay");
            }
            AddApiCallUrl(activityLog, response.ApiUrl);
            if (errors != null && errors.Count > 0)
            {
                throw new InvalidInputDataException(string.Join(",", errors));
            }
            await api.ExecuteGetAllFulfillmentPoliciesApi(customerId, request.eBayUserId, request.SiteId, $"{runTimeEnvironment}").ConfigureAwait(false);
            return await db.GetWLFulfillmentPolicyById(customerId, request.eBayUserId, request.SiteId, request.PolicyId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets list of available shipping services for specified site
        /// </summary>
        /// <param name="customerId">Required: Your application specific customerId for the DordaNix I.D. of the seller</param>
        /// <param name="siteId">Required: This is the eBay site id for which to get shipping services.</param>
        /// <param name="forDomestic">Optional: Whether to get only domestic shipping services</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public async Task<List<eBayShippingServiceResponse>> GetAllShippingServicesForSite(string customerId, string siteId, bool forDomestic)
        {
            if (String.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
            }
            if (String.IsNullOrWhiteSpace(siteId))
            {
                throw new ArgumentException(localizer["{0} must be specified", "siteId"]);
            }
            var shippingServices = await db.GetAllShippingServicesForSiteAsync(siteId, forDomestic).ConfigureAwait(false);
            return UtilsType.CreateTargetsFromSources<eBayShippingServiceResponse, eBayShippingService>(shippingServices);
        }
    }
}
