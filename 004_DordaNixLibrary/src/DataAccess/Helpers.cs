using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Microsoft.Extensions.Localization;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.DataAccess
{
    /// <summary>
    /// Helpers shared by the data managers and the services: the choice lists of the column
    /// definitions, the parsing of the flat name/value strings kept on the models, the search
    /// where-clauses (Cosmos SQL, alias c) and the token copy between account and AuthToken.
    /// </summary>
    public class Helpers
    {
        public enum FileType { CSV }

        private readonly IDbManager db;
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        private readonly ApiCredentials apiCredentials;

        public Helpers(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, ApiCredentials apiCredentials)
        {
            this.db = db;
            this.localizer = localizer;
            this.apiCredentials = apiCredentials;
        }

        #region Choice lists

        public static List<NameAndValue> ConvertSortedListToListOfNameAndValue(SortedList<string, object> sortedList)
        {
            var list = new List<NameAndValue>();
            foreach (var kv in sortedList)
            {
                list.Add(new NameAndValue { Name = kv.Key, Value = $"{kv.Value}" });
            }
            return list;
        }

        private static SortedList<string, object> SortedListOf(IEnumerable<string> names)
        {
            var list = new SortedList<string, object>();
            foreach (var name in names)
            {
                if (!list.ContainsKey(name))
                {
                    list.Add(name, name);
                }
            }
            return list;
        }

        public static SortedList<string, object> PopulateAvailableListingTypes()
            => SortedListOf([$"{ListingTypeCodeType.Auction}", $"{ListingTypeCodeType.FixedPriceItem}"]);

        public static SortedList<string, object> PopulateAvailableDurations()
            => SortedListOf(["Days_1", "Days_3", "Days_5", "Days_7", "Days_10", "Days_30", "GTC"]);

        public static SortedList<string, object> PopulateAvailableCurrencies()
            => SortedListOf(Enum.GetNames<CurrencyCodeType>().Where(n => n != $"{CurrencyCodeType.CustomCode}"));

        public static SortedList<string, object> PopulateAvailableShippingPackageTypes()
            => SortedListOf(Enum.GetNames<ShippingPackageCodeType>().Where(n => n != $"{ShippingPackageCodeType.CustomCode}"));

        public async Task<SortedList<string, object>> PopulateAvailableSellerAccountsAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var account in await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false))
            {
                availableValues.Add(account.UserId, account.UserId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateConsignorsAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var consignor in await db.GetAllConsignors(customerId).ConfigureAwait(false))
            {
                availableValues.Add(consignor.ConsignorName, consignor.ConsignorId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateConsignorPoliciesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var policy in await db.GetAllConsignorPolicies(customerId).ConfigureAwait(false))
            {
                availableValues.Add(policy.PolicyName, policy.ConsignorPolicyId);
            }
            return availableValues;
        }

        /// <summary>
        /// The sites the customer selected (setting SelectedSites, comma separated).
        /// </summary>
        public async Task<SortedList<string, object>> PopulateSitesAsync(string customerId)
        {
            var selectedSites = await db.GetSettingByNameAsync(customerId, SettingNameEnum.SelectedSites).ConfigureAwait(false);
            return SortedListOf((selectedSites?.SettingValue ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries));
        }

        public async Task<SortedList<string, object>> PopulateAvailableCustomFieldGroupNamesAsync(string customerId)
        {
            var groups = await db.GetAllCustomFieldGroupsAsync(customerId).ConfigureAwait(false);
            return SortedListOf(groups.Select(g => g.CFGroupName ?? string.Empty));
        }

        public async Task<SortedList<string, object>> PopulateCompatibilitySetsAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var set in await db.GetAllCompatibilitySetsAsync(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(set.Name ?? $"{set.CSId}", set.CSId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateDescriptionTemplatesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var template in await db.GetAllDescriptionTemplates(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(template.Title ?? $"{template.TemplateId}", template.TemplateId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulatePaymentProfilesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var policy in await db.GetAllWLPaymentPolicies(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(policy.PolicyName, policy.PolicyId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateShippingProfilesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var policy in await db.GetAllWLFulfillmentPolicies(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(policy.PolicyName, policy.PolicyId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateReturnPolicyProfilesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var policy in await db.GetAllWLReturnPolicies(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(policy.PolicyName, policy.PolicyId);
            }
            return availableValues;
        }

        /// <summary>
        /// The store categories of every seller account of the customer.
        /// </summary>
        public async Task<SortedList<string, object>> PopulateStoreCategoriesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var account in await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false))
            {
                foreach (var category in await db.GetAllStoreCategoriesForeBayUserId(customerId, account.UserId).ConfigureAwait(false))
                {
                    availableValues.TryAdd(category.Name, category.CategoryId);
                }
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateStorageLocationsAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var location in await db.GetAllStorageLocationsAsync(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(location.LocationName ?? location.Location, location.LocationId!);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateAvailableAutoListRulesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var rule in await db.GetAllAutoListRules(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(rule.RuleName, rule.RuleId);
            }
            return availableValues;
        }

        public async Task<SortedList<string, object>> PopulateAvailableAutoRelistRulesAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var rule in await db.GetAllAutoRelistRules(customerId).ConfigureAwait(false))
            {
                availableValues.TryAdd(rule.RuleName, rule.RuleId);
            }
            return availableValues;
        }

        /// <summary>
        /// The active sale promotions by name, valued by their sale id.
        /// </summary>
        public async Task<SortedList<string, object>> PopulateAvailableSalePromotionsAsync(string customerId)
        {
            var availableValues = new SortedList<string, object>();
            foreach (var promotion in await db.GetAllPromotionsAsync(customerId, true, false).ConfigureAwait(false))
            {
                availableValues.TryAdd(promotion.PromotionalSaleName ?? $"{promotion.PromotionalSaleId}", promotion.PromotionalSaleId);
            }
            return availableValues;
        }

        #endregion

        #region Flat name/value strings

        /// <summary>
        /// Parses "Name=Value||Name=Value" (the form the variation specifics are written in).
        /// </summary>
        private static List<NameAndValue> ParseNamesAndValues(string? value)
        {
            var list = new List<NameAndValue>();
            if (string.IsNullOrWhiteSpace(value))
            {
                return list;
            }
            foreach (var pair in value.Split(SharedNonUIConstants.NAME_VALUE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = pair.IndexOf(SharedNonUIConstants.EQUALSIGN);
                list.Add(index < 0
                    ? new NameAndValue { Name = pair, Value = string.Empty }
                    : new NameAndValue { Name = pair[..index], Value = pair[(index + 1)..] });
            }
            return list;
        }

        public static List<NameAndValue> ExtracteBayDetail(string? value) => ParseNamesAndValues(value);
        public static List<NameAndValue> CreateListOfCustomFields(string? value) => ParseNamesAndValues(value);
        public static List<NameAndValue> CreateListOfCompatibilityValues(string? value) => ParseNamesAndValues(value);
        public static List<NameAndValue> CreateListOfVariationSpecifics(string? value) => ParseNamesAndValues(value);

        /// <summary>
        /// Parses "Name=Value1,Value2||Name=Value1".
        /// </summary>
        public static List<NameAndValues> CreateListOfSelectedValuesForEachVariationName(string? value)
        {
            return ParseNamesAndValues(value)
                .Select(nv => new NameAndValues
                {
                    Name = nv.Name,
                    Values = nv.Value.Split(SharedNonUIConstants.VALUE_SEPARATOR, StringSplitOptions.RemoveEmptyEntries).ToList()
                })
                .ToList();
        }

        /// <summary>
        /// Maps the JSON name of each serialized property to the property's name.
        /// </summary>
        public static ConcurrentDictionary<string, string> CreateMapOfFieldNameByJsonName(PropertyInfo[] properties)
        {
            var map = new ConcurrentDictionary<string, string>();
            foreach (var property in properties)
            {
                if (property.GetCustomAttribute<Newtonsoft.Json.JsonIgnoreAttribute>() != null
                    || property.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() != null)
                {
                    continue;
                }
                var jsonName = property.GetCustomAttribute<System.Text.Json.Serialization.JsonPropertyNameAttribute>()?.Name
                               ?? property.GetCustomAttribute<Newtonsoft.Json.JsonPropertyAttribute>()?.PropertyName
                               ?? property.Name;
                map.TryAdd(jsonName, property.Name);
            }
            return map;
        }

        /// <summary>
        /// Qualifies each field with the query alias c, in place.
        /// </summary>
        public static void AddPrefixToEachProperty(List<string> properties)
        {
            for (var i = 0; i < properties.Count; i++)
            {
                properties[i] = $"c.{properties[i]}";
            }
        }

        #endregion

        #region Search where-clauses

        /// <summary>
        /// The conditions joined with AND (MustSatisfyAllConditions) or OR; archived documents
        /// are left out unless includeArchived is true.
        /// </summary>
        public string BuildWhereClauseForSearch(SearchModel searchModel, bool? includeArchived)
        {
            var conditions = new List<string>();
            foreach (var condition in searchModel?.SearchConditions ?? [])
            {
                var clause = BuildWhereClauseForSingleSearchParam(
                    $"{condition.FieldName}|{condition.DataType}|{condition.Operator}|{condition.StartingFieldValue}|{condition.EndingFieldValue}|{condition.CaseSensitiveSearch}");
                if (clause != null)
                {
                    conditions.Add(clause.ToString());
                }
            }

            var whereClause = conditions.Count == 0
                ? string.Empty
                : "(" + string.Join(searchModel!.MustSatisfyAllConditions ? " AND " : " OR ", conditions) + ")";
            if (includeArchived != true)
            {
                whereClause += (whereClause.Length > 0 ? " AND " : string.Empty) + "c.IsArchived = false";
            }
            return whereClause;
        }

        private static string QuoteLiteral(string value) => $"'{value.Replace("\\", "\\\\").Replace("'", "\\'")}'";

        /// <summary>
        /// One condition given as "FieldName|DataType|Operator|StartingValue|EndingValue|CaseSensitive"
        /// as Cosmos SQL; null when the condition cannot be read or needs a value it lacks. Custom
        /// fields ("CF:Name") use the join alias cf, variation fields (VariationSku …) the alias v.
        /// </summary>
        public static StringBuilder? BuildWhereClauseForSingleSearchParam(string searchParam)
        {
            var parts = searchParam.Split('|');
            if (parts.Length < 6 || string.IsNullOrWhiteSpace(parts[0])
                || !Enum.TryParse<DataTypeEnum>(parts[1], out var dataType)
                || !Enum.TryParse<OperationEnum>(parts[2], out var operation))
            {
                return null;
            }
            var fieldName = parts[0];
            var startingValue = parts[3];
            var endingValue = parts[4];
            bool.TryParse(parts[5], out var caseSensitive);

            if (operation != OperationEnum.IsNull && operation != OperationEnum.IsNotNull && string.IsNullOrWhiteSpace(startingValue))
            {
                return null;
            }

            var isText = dataType is DataTypeEnum.String or DataTypeEnum.Memo or DataTypeEnum.DirPath or DataTypeEnum.Url or DataTypeEnum.PictureUrl;
            string field;
            string? cfName = null;
            if (fieldName.StartsWith("CF:"))
            {
                cfName = fieldName["CF:".Length..];
                field = "cf.Value";
            }
            else if (fieldName.StartsWith("Variation", StringComparison.OrdinalIgnoreCase)
                     && fieldName.Length > "Variation".Length
                     && new[] { "Sku", "Upc", "Isbn", "Ean", "Mpn" }.Contains(fieldName["Variation".Length..], StringComparer.OrdinalIgnoreCase))
            {
                field = $"v.{fieldName["Variation".Length..].ToUpperInvariant()}";
            }
            else
            {
                field = $"c.{fieldName}";
            }

            string Literal(string value)
            {
                if (isText)
                {
                    return QuoteLiteral(value);
                }
                if (dataType == DataTypeEnum.Boolean)
                {
                    return bool.TryParse(value, out var b) ? (b ? "true" : "false") : QuoteLiteral(value);
                }
                if (dataType is DataTypeEnum.Number or DataTypeEnum.Decimal or DataTypeEnum.Amount or DataTypeEnum.Quantity or DataTypeEnum.Percentage)
                {
                    return decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d)
                        ? d.ToString(System.Globalization.CultureInfo.InvariantCulture)
                        : QuoteLiteral(value);
                }
                return QuoteLiteral(value);
            }

            var ignoreCase = isText && !caseSensitive ? "true" : "false";
            var value = Literal(startingValue);
            string TextCompare(string op) => isText && !caseSensitive ? $"LOWER({field}) {op} LOWER({value})" : $"{field} {op} {value}";
            string Words(string joiner) => "(" + string.Join(joiner, startingValue
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => $"CONTAINS({field}, {QuoteLiteral(w)}, {ignoreCase})")) + ")";
            string List() => string.Join(", ", startingValue.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => Literal(v.Trim())));

            var clause = operation switch
            {
                OperationEnum.EqualTo => TextCompare("="),
                OperationEnum.NotEqualTo => TextCompare("!="),
                OperationEnum.LessThan => $"{field} < {value}",
                OperationEnum.LessThanEqualTo => $"{field} <= {value}",
                OperationEnum.GreaterThan => $"{field} > {value}",
                OperationEnum.GreaterThanEqualTo => $"{field} >= {value}",
                OperationEnum.Contains => $"CONTAINS({field}, {value}, {ignoreCase})",
                OperationEnum.DoesNotContain => $"NOT CONTAINS({field}, {value}, {ignoreCase})",
                OperationEnum.StartingWith => $"STARTSWITH({field}, {value}, {ignoreCase})",
                OperationEnum.NotStartingWith => $"NOT STARTSWITH({field}, {value}, {ignoreCase})",
                OperationEnum.EndingWith => $"ENDSWITH({field}, {value}, {ignoreCase})",
                OperationEnum.NotEndingWith => $"NOT ENDSWITH({field}, {value}, {ignoreCase})",
                OperationEnum.Between => string.IsNullOrWhiteSpace(endingValue) ? null : $"({field} >= {value} AND {field} <= {Literal(endingValue)})",
                OperationEnum.IsNull => $"(NOT IS_DEFINED({field}) OR IS_NULL({field}))",
                OperationEnum.IsNotNull => $"(IS_DEFINED({field}) AND NOT IS_NULL({field}))",
                OperationEnum.AnyWordAnyOrder => Words(" OR "),
                OperationEnum.AllWordsAnyOrder => Words(" AND "),
                OperationEnum.IN => $"{field} IN ({List()})",
                OperationEnum.NOTIN => $"NOT ({field} IN ({List()}))",
                _ => null
            };
            if (clause == null)
            {
                return null;
            }
            return cfName == null
                ? new StringBuilder(clause)
                : new StringBuilder($"(cf.Name = {QuoteLiteral(cfName)} AND {clause})");
        }

        #endregion

        #region Tokens

        /// <summary>
        /// The OAuth tokens of a seller account as an AuthToken for the given environment.
        /// </summary>
        public static AuthToken GetAuthToken(eBaySellerAccount account, RunTimeEnvironmentEnum runTimeEnvironment)
        {
            return new AuthToken
            {
                ForProduction = runTimeEnvironment == RunTimeEnvironmentEnum.Production,
                RegistrationSite = account.Site,
                eBayUserId = account.UserId,
                AccessToken = account.eBayAuthToken,
                AccessTokenExpiresAt = account.AccessTokenExpiresAt,
                RefreshToken = account.RefreshToken ?? string.Empty,
                RefreshTokenExpiresAt = account.RefreshTokenExpiresAt,
                NeedsReAuth = account.NeedsReAuth,
                Error = account.Error,
                ErrorMessage = account.ErrorMessage,
                LastRefreshedFromeBayAt = account.LastRefreshedFromeBayAt
            };
        }

        /// <summary>
        /// Copies the token fields back onto the account; true when any of them changed.
        /// </summary>
        public static bool IsAccountUpdatedFromAuthToken(eBaySellerAccount account, AuthToken authToken)
        {
            var changed = account.eBayAuthToken != authToken.AccessToken
                          || account.AccessTokenExpiresAt != authToken.AccessTokenExpiresAt
                          || account.RefreshToken != authToken.RefreshToken
                          || account.RefreshTokenExpiresAt != authToken.RefreshTokenExpiresAt
                          || account.NeedsReAuth != authToken.NeedsReAuth
                          || account.Error != authToken.Error
                          || account.ErrorMessage != authToken.ErrorMessage
                          || account.LastRefreshedFromeBayAt != authToken.LastRefreshedFromeBayAt;
            if (changed)
            {
                account.eBayAuthToken = authToken.AccessToken;
                account.AccessTokenExpiresAt = authToken.AccessTokenExpiresAt;
                account.RefreshToken = authToken.RefreshToken;
                account.RefreshTokenExpiresAt = authToken.RefreshTokenExpiresAt;
                account.NeedsReAuth = authToken.NeedsReAuth;
                account.Error = authToken.Error;
                account.ErrorMessage = authToken.ErrorMessage;
                account.LastRefreshedFromeBayAt = authToken.LastRefreshedFromeBayAt;
            }
            return changed;
        }

        #endregion

        #region Feedback automation

        public static FeedbackAutomationRuleResponse BuildFeedbackAutomationRuleResponse(string customerId, Setting? automaticFeedbackSetting,
            Setting? automaticFeedbackWhenSetting, Setting? automaticFeedbackCommentsSetting)
        {
            bool.TryParse(automaticFeedbackSetting?.SettingValue, out var leaveAutomaticFeedback);
            bool.TryParse(automaticFeedbackWhenSetting?.SettingValue, out var afterReceivingPositiveFeedback);
            return new FeedbackAutomationRuleResponse
            {
                LeaveAutomaticFeedback = leaveAutomaticFeedback,
                AfterReceivingPositiveFeedback = afterReceivingPositiveFeedback,
                Comments = (automaticFeedbackCommentsSetting?.SettingValue ?? string.Empty)
                    .Split(SharedNonUIConstants.FIELD_DELIMITER, StringSplitOptions.RemoveEmptyEntries)
            };
        }

        /// <summary>
        /// Leaves the seller's feedback for the buyer of one order line (Sales page). Returns the
        /// HTTP-like status (200 on success, 400 on an eBay or input error), the error text, the
        /// first eBay error code and the URL of the call. On success the transaction is marked.
        /// </summary>
        public async Task<(int, string, string, string)> LeaveFeedback(string customerId, LeaveFeedbackRequest request)
        {
            var transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, request.OrderLineItemId).ConfigureAwait(false);
            if (transaction == null)
            {
                return ((int)HttpStatusCode.BadRequest, localizer["Order line item {0} not found", request.OrderLineItemId ?? ""].Value, null, null);
            }
            var account = await db.GeteBaySellerAccountAsync(customerId, transaction.SellerUserId).ConfigureAwait(false);
            if (account == null)
            {
                return ((int)HttpStatusCode.BadRequest, localizer["Invalid eBay User Id: {0}", transaction.SellerUserId].Value, null, null);
            }
            if (!Enum.TryParse(request.CommentType, out CommentTypeCodeType commentType))
            {
                commentType = CommentTypeCodeType.Positive;
            }
            var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
            var authToken = GetAuthToken(account, runTimeEnvironment);
            var api = new eBayAPIManagerType(runTimeEnvironment, apiCredentials);
            var apiResponse = await api.LeaveFeedbackForTransactionAsync(customerId, account.UserId, authToken, Enum.Parse<SiteCodeType>(account.Site),
                string.IsNullOrWhiteSpace(request.TargetUser) ? transaction.BuyerUserId : request.TargetUser,
                string.IsNullOrWhiteSpace(request.ItemId) ? transaction.ItemId : request.ItemId,
                string.IsNullOrWhiteSpace(request.TransactionId) ? transaction.TransactionId : request.TransactionId,
                request.CommentText, commentType).ConfigureAwait(false);
            var apiUrl = apiResponse.ResponseUri?.AbsoluteUri ?? apiResponse.ApiUrl;
            if (apiResponse.Response == null)
            {
                return ((int)HttpStatusCode.BadRequest, apiResponse.ErrorMessage, null, apiUrl);
            }
            if (!eBayAPIManagerType.IsSuccessful(apiResponse.Response))
            {
                return ((int)HttpStatusCode.BadRequest, string.Join(", ", eBayAPIManagerType.GetAllMessages(apiResponse.Response, true)),
                    apiResponse.Response.Errors?.FirstOrDefault()?.ErrorCode, apiUrl);
            }
            transaction.FeedbackLeft = true;
            transaction.FeedbackLeft_CommentText = request.CommentText;
            transaction.FeedbackLeft_CommentType = $"{commentType}";
            await db.SaveTransaction(customerId, transaction).ConfigureAwait(false);
            return ((int)HttpStatusCode.OK, null, null, apiUrl);
        }

        public async Task<FeedbackAutomationRuleResponse> GetFeedbackAutomationRuleSettingsAsync(string customerId)
        {
            var automaticFeedbackSetting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.AutomaticFeedback).ConfigureAwait(false);
            var automaticFeedbackWhenSetting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.AutomaticFeedback_AfterReceivingPositiveFeedback).ConfigureAwait(false);
            var automaticFeedbackCommentsSetting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.AutomaticFeedbackComments).ConfigureAwait(false);
            return BuildFeedbackAutomationRuleResponse(customerId, automaticFeedbackSetting, automaticFeedbackWhenSetting, automaticFeedbackCommentsSetting);
        }

        #endregion

        #region Files and subscriptions

        /// <summary>
        /// Stores the uploaded file in the customer's container, under a folder named by the file
        /// type and month, and returns its URL.
        /// </summary>
        public async Task<UploadFileResponse> UploadFilesToBlobStorage(string customerId, UploadFileRequest request, FileType fileType, string storageConnectionString)
        {
            var response = new UploadFileResponse();
            if (string.IsNullOrWhiteSpace(request.FileName) || (request.FileContent == null && request.InputStream == null))
            {
                response.ErrorMessage = localizer["A file must be specified"];
                return response;
            }
            if (request.FileContent != null && request.IsGZipped)
            {
                request.FileContent = await UtilsType.DecompressAsync(request.FileContent).ConfigureAwait(false);
            }
            var blobContainerClient = new BlobServiceClient(storageConnectionString).GetBlobContainerClient(customerId ?? "");
            await blobContainerClient.CreateIfNotExistsAsync(PublicAccessType.Blob).ConfigureAwait(false);
            var yyyymm = DateTime.UtcNow.Year * 100 + DateTime.UtcNow.Month;
            // The jobs read the file's own name back from the part before the last '@'.
            var blobClient = blobContainerClient.GetBlobClient($"{fileType.ToString().ToLowerInvariant()}_{yyyymm}/{Path.GetFileNameWithoutExtension(request.FileName)}@{DateTime.UtcNow:yyyy-MM-dd_HH-mm-ss.fff}{Path.GetExtension(request.FileName)}");
            await using var stream = request.InputStream ?? new MemoryStream(request.FileContent);
            await blobClient.UploadAsync(stream, overwrite: true).ConfigureAwait(false);
            response.URL = $"{blobClient.Uri}";
            return response;
        }

        /// <summary>
        /// The subscription level a Stripe price id stands for, looked up in the sandbox or the
        /// live price table.
        /// </summary>
        public static SubscriptionLevelEnum GetSubscriptionForPriceId(string priceId, bool sandboxMode)
        {
            var levels = sandboxMode
                ? new (string PriceId, SubscriptionLevelEnum Level)[]
                {
                    (SharedNonUIConstants.Sbox_PriceId_V4_Beginner, SubscriptionLevelEnum.Beginner), (SharedNonUIConstants.Sbox_PriceId_V3_Beginner, SubscriptionLevelEnum.Beginner),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Bronze, SubscriptionLevelEnum.Bronze), (SharedNonUIConstants.Sbox_PriceId_V3_Bronze, SubscriptionLevelEnum.Bronze),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Silver, SubscriptionLevelEnum.Silver), (SharedNonUIConstants.Sbox_PriceId_V3_Silver, SubscriptionLevelEnum.Silver),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Gold, SubscriptionLevelEnum.Gold), (SharedNonUIConstants.Sbox_PriceId_V3_Gold, SubscriptionLevelEnum.Gold),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Platinum, SubscriptionLevelEnum.Platinum), (SharedNonUIConstants.Sbox_PriceId_V3_Platinum, SubscriptionLevelEnum.Platinum),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Diamond, SubscriptionLevelEnum.Diamond), (SharedNonUIConstants.Sbox_PriceId_V3_Diamond, SubscriptionLevelEnum.Diamond),
                    (SharedNonUIConstants.Sbox_PriceId_V3_Ent125, SubscriptionLevelEnum.Enterprise125),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Ent150, SubscriptionLevelEnum.Enterprise150), (SharedNonUIConstants.Sbox_PriceId_V4_Ent200, SubscriptionLevelEnum.Enterprise200),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Ent250, SubscriptionLevelEnum.Enterprise250), (SharedNonUIConstants.Sbox_PriceId_V4_Ent300, SubscriptionLevelEnum.Enterprise300),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Ent400, SubscriptionLevelEnum.Enterprise400), (SharedNonUIConstants.Sbox_PriceId_V4_Ent500, SubscriptionLevelEnum.Enterprise500),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Ent1000, SubscriptionLevelEnum.Enterprise1000), (SharedNonUIConstants.Sbox_PriceId_V4_Ent1500, SubscriptionLevelEnum.Enterprise1500),
                    (SharedNonUIConstants.Sbox_PriceId_V4_Ent2000, SubscriptionLevelEnum.Enterprise2000)
                }
                : new (string PriceId, SubscriptionLevelEnum Level)[]
                {
                    (SharedNonUIConstants.Prod_PriceId_V4_Beginner, SubscriptionLevelEnum.Beginner), (SharedNonUIConstants.Prod_PriceId_V3_Beginner, SubscriptionLevelEnum.Beginner),
                    (SharedNonUIConstants.Prod_PriceId_V4_Bronze, SubscriptionLevelEnum.Bronze), (SharedNonUIConstants.Prod_PriceId_V3_Bronze, SubscriptionLevelEnum.Bronze),
                    (SharedNonUIConstants.Prod_PriceId_V4_Silver, SubscriptionLevelEnum.Silver), (SharedNonUIConstants.Prod_PriceId_V3_Silver, SubscriptionLevelEnum.Silver),
                    (SharedNonUIConstants.Prod_PriceId_V4_Gold, SubscriptionLevelEnum.Gold), (SharedNonUIConstants.Prod_PriceId_V3_Gold, SubscriptionLevelEnum.Gold),
                    (SharedNonUIConstants.Prod_PriceId_V4_Platinum, SubscriptionLevelEnum.Platinum), (SharedNonUIConstants.Prod_PriceId_V3_Platinum, SubscriptionLevelEnum.Platinum),
                    (SharedNonUIConstants.Prod_PriceId_V4_Diamond, SubscriptionLevelEnum.Diamond), (SharedNonUIConstants.Prod_PriceId_V3_Diamond, SubscriptionLevelEnum.Diamond),
                    (SharedNonUIConstants.Prod_PriceId_V3_Ent125, SubscriptionLevelEnum.Enterprise125),
                    (SharedNonUIConstants.Prod_PriceId_V4_Ent150, SubscriptionLevelEnum.Enterprise150), (SharedNonUIConstants.Prod_PriceId_V4_Ent200, SubscriptionLevelEnum.Enterprise200),
                    (SharedNonUIConstants.Prod_PriceId_V4_Ent250, SubscriptionLevelEnum.Enterprise250), (SharedNonUIConstants.Prod_PriceId_V4_Ent300, SubscriptionLevelEnum.Enterprise300),
                    (SharedNonUIConstants.Prod_PriceId_V4_Ent400, SubscriptionLevelEnum.Enterprise400), (SharedNonUIConstants.Prod_PriceId_V4_Ent500, SubscriptionLevelEnum.Enterprise500),
                    (SharedNonUIConstants.Prod_PriceId_V4_Ent1000, SubscriptionLevelEnum.Enterprise1000), (SharedNonUIConstants.Prod_PriceId_V4_Ent1500, SubscriptionLevelEnum.Enterprise1500),
                    (SharedNonUIConstants.Prod_PriceId_V4_Ent2000, SubscriptionLevelEnum.Enterprise2000)
                };
            foreach (var (id, level) in levels)
            {
                if (id == priceId)
                {
                    return level;
                }
            }
            return SubscriptionLevelEnum.FreePack;
        }

        /// <summary>
        /// The stored copy of a Stripe subscription of the customer.
        /// </summary>
        public Task<StripeSubscription> CreateStripeSubscriptionAsync(Customer customer, StripeSubscription? existing, Stripe.Subscription subscription, bool sandboxMode)
        {
            var item = subscription.Items?.Data?.FirstOrDefault();
            var model = existing ?? new StripeSubscription();
            model.id = subscription.Id;
            model.CustomerId = customer.CustomerId;
            model.Status = subscription.Status;
            model.Created = subscription.Created;
            model.Livemode = subscription.Livemode;
            model.Plan = item?.Price?.Id ?? string.Empty;
            model.Interval = item?.Price?.Recurring?.Interval ?? string.Empty;
            model.Interval_Count = (int)(item?.Price?.Recurring?.IntervalCount ?? 0);
            return Task.FromResult(model);
        }

        #endregion

        /// <summary>
        /// Whether orders are imported for the customer; every customer with an id is.
        /// </summary>
        public static bool OkToImportOrders(string customerId) => !string.IsNullOrWhiteSpace(customerId);
    }
}
