/*
 * Adapts the front-end API contract for the desktop app. Most methods call
 * SharedAppState.WLSharedApiService in process for the customer in SharedAppState.CustomerId, or
 * the IDbManager for a few reads, and wrap the result in an ApiResponse. Account, subscription,
 * staff-account and consignor-export calls instead go through WLWebApiClient with the token stored
 * by SetToken. Most methods catch failures and turn them into status-coded responses through
 * HandleException, so callers usually get an ApiResponse rather than an exception. State-changing
 * and refresh operations share one pattern: build an ActivityLog, record inputs, call the service,
 * mark success or append the error text, and save the log through Db.SaveActivityLog in a finally
 * block. SharedAppState must hold a customer id, and an employee customer id where one is read,
 * before any in-process call runs.
 */
using System.Globalization;
using System.Net;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using WLWebApp.Resources;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;

namespace SharedUserInterface.Helpers;

public class ApiHelperDesktop : IApiHelperForFrontEnd
{
    /// <summary>
    /// Resolves user-facing text in two places: the fixed sale-promotion refusal message, and in
    /// HandleException the message of a SaveToDbException, which is used as the lookup key.
    /// </summary>
    private readonly IStringLocalizer<LocalizedMessages> localizer;
    /// <summary>
    /// Public and mutable; it stays null until SetToken runs and is then handed to every
    /// WLWebApiClient call that takes a token argument.
    /// </summary>
    public string? _token;
    /// <summary>
    /// Saves every ActivityLog in the finally blocks. It also serves the few reads that skip the
    /// shared service: compatibility sets, sale promotions and the listing-template titles.
    /// </summary>
    private readonly IDbManager Db;
    private readonly IConfiguration Configuration;
    /// <summary>
    /// Read once in the constructor from the configuration key WLCustomerSupportPassword. The
    /// IConfiguration indexer gives null when that key is absent.
    /// </summary>
    private readonly string? csPwd;

    /// <summary>
    /// Fetches one page of the customer's activity logs and adds paging metadata to the response.
    /// PageSize echoes the requested page size. TotalDocumentCount is the count the service
    /// reports. Query holds the service's query text, encrypted with the customer id, so the client
    /// only ever holds that text in encrypted form.
    /// </summary>
    public async Task<ApiResponse> GetActivityLogs(GetActivityLogsRequest request)
    {
        try
        {
            // The service returns a three-part tuple: the page of logs, the total matching count
            // and the query text it ran. The deconstruction names must stay in that order, or the
            // fields below would be filled from the wrong items.
            var (logs, count, query) = await SharedAppState.WLSharedApiService.GetAllActivityLogsAsync(SharedAppState.CustomerId!, request);
            // The page of logs becomes Data on a 200 response; the paging fields are then set on
            // that same response object.
            var response = CreateOkResponse(logs);
            response.PageSize = request.MaxItemsToFetch;
            response.TotalDocumentCount = count;
            // UtilsType.EncryptString is keyed with the customer id, so the encrypted query text
            // is tied to the customer it was produced for.
            response.Query = UtilsType.EncryptString(query, SharedAppState.CustomerId!);
            // ContinuationToken is set only when the request carried a non-blank token, and then
            // it is that incoming token Base64Url-encoded. A first-page request with no token
            // leaves the property unset.
            if (!string.IsNullOrWhiteSpace(request.ContinuationToken))
            {
                response.ContinuationToken = Base64UrlEncoder.Encode(request.ContinuationToken);
            }
            return response;

        }
        catch (Exception ex)
        {
            // Every exception, whatever its type, goes through the shared mapping, so callers
            // receive a 400, 403 or 500 response instead of a thrown error.
            return HandleException(ex);
        }
    }
    
    /// <summary>
    /// Returns whatever the delete call yields as Data. No activity log is written for this
    /// deletion, unlike the rule and consignor deletions further down.
    /// </summary>
    public async Task<ApiResponse> DeleteActivityLogs(DeleteActivityLogsRequest request)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation resume on any thread-pool thread, so the
            // code after this await must not touch UI-bound state; the same holds for every
            // ConfigureAwait(false) in the class.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteActivityLogsAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }

    }

    /// <summary>
    /// Blank and whitespace-only tokens both count as missing, so a token of three spaces gives
    /// false just as null does.
    /// </summary>
    public bool HasToken { get { return !string.IsNullOrWhiteSpace(_token); } }

    /// <summary>
    /// Replaces the token without any check. Passing null or a blank string makes HasToken false
    /// again, and later token-based calls then send that value.
    /// </summary>
    internal void SetToken(string token)
    {
        _token = token;
    }

    /// <summary>
    /// Collaborators come in by injection. The support password is read from configuration once
    /// here, so a later change to that configuration key does not reach csPwd.
    /// </summary>
    public ApiHelperDesktop(IConfiguration configuration,
                            IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
                            IDbManager DbManager)
    {
        Configuration = configuration;
        this.localizer = localizer;
        Db = DbManager;
        csPwd = configuration["WLCustomerSupportPassword"];
    }

    /// <summary>
    /// Sends a null body to the refresh route. This method has no try block, so whatever
    /// WLWebApiClient returns or throws passes straight to the caller.
    /// </summary>
    public Task<ApiResponse> RefreshStripeSubscriptions()
    {
        return WLWebApiClient.UpdateAsync("/Customer/StripeSubscriptions/Refresh", null, _token);
    }

    /// <summary>
    /// Wraps any payload, including null, in a 200 response. The many callers that pass null! use
    /// it purely as a success signal, and for them Data stays null.
    /// </summary>
    private static ApiResponse CreateOkResponse(object data)
    {
        return new ApiResponse { Data = data, StatusCode = (int)HttpStatusCode.OK };
    }

    /// <summary>
    /// Maps each source model to TResponse with UtilsType.CreateTargetsFromSources before wrapping,
    /// so the client receives the response shape instead of the stored model. GetSalePromotions
    /// uses this overload to turn Promotion records into SalePromotionResponse objects.
    /// </summary>
    private static ApiResponse CreateOkResponse<TResponse, TSource>(IEnumerable<TSource> models)
       where TResponse : class
    {

        var responses = UtilsType.CreateTargetsFromSources<TResponse, TSource>(models);
        return new ApiResponse { Data = responses, StatusCode = (int)HttpStatusCode.OK };

    }
    /// <summary>
    /// Single-model form of the mapping above.
    /// </summary>
    private static ApiResponse CreateOkResponse<TResponse, TSource>(TSource model)
        where TResponse : class
    {
        // The single mapped object, whatever UtilsType.CreateTargetFromSource builds from the
        // model, becomes Data of a 200 response.
        var settings = UtilsType.CreateTargetFromSource<TResponse, TSource>(model);

        return new ApiResponse { Data = settings, StatusCode = (int)HttpStatusCode.OK };

    }

    /// <summary>
    /// Builds a 400 whose Errors map gets one entry. The key is the enum member name "BadRequest"
    /// and the value is a one-element collection holding the message. Message itself is left as the
    /// constructor sets it.
    /// </summary>
    private static ApiResponse CreateBadRequestResponse(string errorMessage)
    {
        var resp = new ApiResponse { StatusCode = (int)HttpStatusCode.BadRequest };
        resp.Errors.Add(HttpStatusCode.BadRequest.ToString(), [errorMessage]);
        return resp;
    }

    /// <summary>
    /// Builds a 403 keyed "Forbidden", the enum name produced by interpolation. Message is cleared
    /// explicitly, so the error text only reaches the client through Errors.
    /// </summary>
    private static ApiResponse CreateForbiddenResponse(string error)
    {
        var apiResp = new ApiResponse { StatusCode = (int)HttpStatusCode.Forbidden };
        apiResp.Errors.Add($"{HttpStatusCode.Forbidden}", [error]);
        apiResp.Message = null;
        return apiResp;
    }

    /// <summary>
    /// Unlike the two helpers above, this one puts the text both in Message and in Errors, and the
    /// key is the numeric code as text: for 500 the key is "500", not "InternalServerError". It is
    /// internal, so other classes in the assembly can build the same shape.
    /// </summary>
    internal static ApiResponse CreateSpecifiedStatusResponse(int statusCode, string message)
    {
        var apiResp = new ApiResponse { StatusCode = statusCode, Message = message };
        apiResp.Errors.Add($"{statusCode}", [message]);
        return apiResp;
    }

    /// <summary>
    /// Maps an exception to a response by its runtime type. The switch arms are tested top to
    /// bottom and the first match wins: argument errors, invalid input and subscription limits give
    /// 400, permission failures give 403, and database save failures and everything else give 500.
    /// Because ArgumentException is matched as a type pattern, subclasses such as
    /// ArgumentNullException and ArgumentOutOfRangeException also give 400. A new exception type
    /// needs its own arm above the discard, or it ends as a 500 carrying its raw message.
    /// </summary>
    private ApiResponse HandleException(Exception ex)
    {
        // For SaveToDbException the message is used as a localization key, so the client sees
        // whatever text the localizer returns for that key. Every other arm passes ex.Message
        // through unchanged.
        return ex switch
        {
            ArgumentException => CreateBadRequestResponse(ex.Message),
            InsufficientPermissionException => CreateForbiddenResponse(ex.Message),
            InvalidInputDataException => CreateBadRequestResponse(ex.Message),
            FeatureNotAvailableForSubscription => CreateBadRequestResponse(ex.Message),
            SaveToDbException => CreateSpecifiedStatusResponse((int)HttpStatusCode.InternalServerError, localizer[ex.Message ?? ""].Value),
            _ => CreateSpecifiedStatusResponse((int)HttpStatusCode.InternalServerError, ex.Message),
        };
    }

    /// <summary>
    /// A read with no activity log: on success the rules become Data, and any failure is turned
    /// into a status response by HandleException.
    /// </summary>
    public async Task<ApiResponse> GetAutoListRules()
    {
        try
        {
            // Only the customer id scopes this read; no employee id is involved.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAutoListRulesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Creation is audited. The request object is stored in the log's InputData before the service
    /// call, so even a failed call leaves a saved record of what was attempted.
    /// </summary>
    public async Task<ApiResponse> CreateAutoListRule(AutoListRuleRequest req)
    {
        // Declared outside the try so that both catch and finally can see it. If the ActivityLog
        // constructor itself throws, the variable stays null and the null-conditional call in the
        // catch skips it.
        ActivityLog? activityLog = null;
        try
        {
            // The log is stamped with the employee customer id as well as the customer id,
            // recording which signed-in staff identity triggered the change.
            activityLog = new ActivityLog(ActivityTypeEnum.CreateAutoListRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", req);
            // Both the customer id and the employee customer id go to the service, matching the
            // pair stamped on the log.
            var ruleResponse = await SharedAppState.WLSharedApiService.CreateAutoListRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, req).ConfigureAwait(false);
            // Set only after the awaited call returns. If the call throws, this line is skipped
            // and the catch adds the error text instead.
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);
        }
        catch (Exception ex)
        {
            // Only the exception message is kept on the log; the stack trace and the inner
            // exceptions are not recorded.
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            // The finally runs after the try or catch has already computed its return value, so
            // the log saved here carries either IsSuccessful or the error text. A null log, left
            // by a failing constructor, is passed on as it is.
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same audit pattern as creation. The rule id travels to the service separately from the
    /// request body, but only the request body is recorded in the log.
    /// </summary>
    public async Task<ApiResponse> UpdateAutoListRule(long ruleId, AutoListRuleRequest req)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateAutoListRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", req);
            // The rule id is passed between the employee id and the request; the service's
            // parameter order is customer, employee, rule, request.
            var ruleResponse = await SharedAppState.WLSharedApiService.UpdateAutoListRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, ruleId, req).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A deletion has no request body, so the log records only the rule id, converted to its
    /// decimal text, under the key "ruleId".
    /// </summary>
    public async Task<ApiResponse> DeleteAutoListRule(long ruleId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteAutoListRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            // The id is stored as text, so a rule id of 42 is logged as "42".
            activityLog.InputData.Add("ruleId", ruleId.ToString());
            var ruleResponse = await SharedAppState.WLSharedApiService.DeleteAutoListRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, ruleId).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Unlogged read of the relist rules, scoped by the customer id only.
    /// </summary>
    public async Task<ApiResponse> GetAutoRelistRules()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAutoRelistRulesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }
    /// <summary>
    /// Mirrors CreateAutoListRule for relist rules: same log fields, same success and error
    /// handling, and the same save in the finally.
    /// </summary>
    public async Task<ApiResponse> CreateAutoRelistRule(AutoRelistRuleRequest req)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateAutoRelistRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", req);
            var ruleResponse = await SharedAppState.WLSharedApiService.CreateAutoRelistRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!,  req).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Mirrors UpdateAutoListRule: the rule id goes to the service, and the request body is the
    /// only input recorded in the log.
    /// </summary>
    public async Task<ApiResponse> UpdateAutoRelistRule(long ruleId, AutoRelistRuleRequest req)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateAutoRelistRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", req);
            var ruleResponse = await SharedAppState.WLSharedApiService.UpdateAutoRelistRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, ruleId, req).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Mirrors DeleteAutoListRule: the rule id is logged as text, since there is no request body.
    /// </summary>
    public async Task<ApiResponse> DeleteAutoRelistRule(long ruleId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteAutoRelistRule, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("ruleId", ruleId.ToString());
            var ruleResponse = await SharedAppState.WLSharedApiService.DeleteAutoRelistRuleAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, ruleId).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(ruleResponse);


        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Reads the compatibility sets straight from the database through Db rather than through the
    /// shared service. It is unlogged like the other reads.
    /// </summary>
    public async Task<ApiResponse> GetAllCompatibilitySets()
    {
        try
        {
            return CreateOkResponse(await Db.GetAllCompatibilitySetsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Unlike the auto-list rule calls, the service here receives only the customer id; the
    /// employee id appears only on the log.
    /// </summary>
    public async Task<ApiResponse> CreateCompatibilitySet(CompatibilitySetRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateCompatibilitySet, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var response = await SharedAppState.WLSharedApiService.CreateCompatibilitySetAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
            
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            // The log is saved without ConfigureAwait(false), so this continuation resumes on the
            // captured context, if there is one.
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Returns the customer's consignor policies as a new List of ConsignorPolicy.
    /// </summary>
    public async Task<ApiResponse> GetConsignorPolicies()
    {
        try
        {
            var policies = await SharedAppState.WLSharedApiService.GetAllConsignorPoliciesAsync(SharedAppState.CustomerId!).ConfigureAwait(false);
            // Copying into a new list enumerates the service result inside the try. If enumeration
            // fails, the failure is caught here, and Data is a list the caller can read again
            // without re-running any query.
            var directPolicies = new List<ConsignorPolicy>();
            foreach (var policy in policies)
            {
                directPolicies.Add(policy);
            }
            return CreateOkResponse(directPolicies);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

   

    /// <summary>
    /// One entry point for both create and update. A policy id of 0 means create; any other value,
    /// negative ones included, means update that id. Each branch picks its own activity type, and
    /// only the update log records the id. Example: id 0 logs CreateConsignorPolicy and calls the
    /// create method; id 42 logs UpdateConsignorPolicy, stores "42" under consignorPolicyId, and
    /// updates policy 42.
    /// </summary>
    public async Task<ApiResponse> SaveConsignorPolicy(ConsignorPolicyRequest request, long consignorPolicyId)
    {
        ActivityLog? activityLog = null;
        try
        {
            // Holds the policy returned by whichever branch ran, so one return line serves both
            // branches.
            ConsignorPolicy? response = null;
            // Zero is the only create signal; the id is not checked for being positive.
            if (consignorPolicyId == 0)
            {
                activityLog = new ActivityLog(ActivityTypeEnum.CreateConsignorPolicy, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
                response = await SharedAppState.WLSharedApiService.CreateConsignorPolicyAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            }
            else
            {
                activityLog = new ActivityLog(ActivityTypeEnum.UpdateConsignorPolicy, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
                activityLog.InputData.Add("consignorPolicyId", consignorPolicyId.ToString());
                response = await SharedAppState.WLSharedApiService.UpdateConsignorPolicyAsync(SharedAppState.CustomerId!, consignorPolicyId, request).ConfigureAwait(false);
            }
            // activityLog is never null at this point, because both branches assign it before
            // their awaits.
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Logs the policy id as text and returns whatever the delete call yields as Data.
    /// </summary>
    public async Task<ApiResponse> DeleteConsignorPolicy(long consignorPolicyId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteConsignorPolicy, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("consignorPolicyId", consignorPolicyId.ToString());
            var consignorPolicy = await SharedAppState.WLSharedApiService.DeleteConsignorPolicyAsync(SharedAppState.CustomerId!, consignorPolicyId).ConfigureAwait(false);
            return CreateOkResponse(consignorPolicy);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Even this read is logged, as ViewConsignorReport. Each filter is recorded under its own key.
    /// The null-forgiving operators only silence the compiler, so absent filters are stored as null
    /// values.
    /// </summary>
    public async Task<ApiResponse> GetConsignorReport(SalesReportRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ViewConsignorReport, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("startDate", request.StartDate);
            activityLog.InputData.Add("endDate", request.EndDate);
            activityLog.InputData.Add("eBayUserId", request.SelectedAccount!);
            activityLog.InputData.Add("consignorId", request.SelectedConsignorId!);
            activityLog.InputData.Add("onlyPaidConsignors", request.OnlyPaidConsignors!);
            // The service takes the filters as separate arguments in the order start, end,
            // account, consignor id, paid-only. Unlike the export below, no date normalization
            // happens here.
            var response = await SharedAppState.WLSharedApiService.GetConsignorReportAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request.StartDate, request.EndDate, request.SelectedAccount, request.SelectedConsignorId, request.OnlyPaidConsignors).ConfigureAwait(false);
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Turns the requested range into whole local days and sends it as a query string to the web
    /// API export route. A missing end defaults to today and a missing start to the first day of
    /// the current month. The end is made exclusive by moving it to midnight after the chosen day.
    /// </summary>
    public Task<ApiResponse> ExportConsignorReport(SalesReportRequest request)
    {
        // Both variables start as the current local time. When a bound is absent, only the Year,
        // Month and Day of that time are used below.
        var start = DateTime.Now;
        var end = DateTime.Now;
        string queryString;
        if (request.EndDate == null)
        {
            // No end given: midnight today, then one day later. The range therefore runs up to
            // 00:00 tomorrow and covers all of today.
            end = new DateTime(end.Year, end.Month, end.Day, 0, 0, 0);
            end = end.AddDays(1);
        }
        else
        {
            // The time part of the requested end is dropped and one day is added. An end at 14:30
            // on some day becomes 00:00 on the next day, so the whole of the chosen day falls
            // inside the range.
            end = new DateTime(request.EndDate.Value.Year, request.EndDate.Value.Month, request.EndDate.Value.Day, 0, 0, 0);
            end = end.AddDays(1);
        }
        if (request.StartDate == null)
        {
            // No start given: 00:00 on the first day of the current month, so the default range is
            // month-to-date.
            start = new DateTime(start.Year, start.Month, 1, 0, 0, 0);
        }
        else
        {
            // The requested start is cut to midnight of its own day with no day added, so the
            // start bound is inclusive.
            start = new DateTime(request.StartDate.Value.Year, request.StartDate.Value.Month, request.StartDate.Value.Day, 0, 0, 0);
        }
        // new DateTime leaves the kind Unspecified. Marking both values as Local states that the
        // ToUniversalTime conversion below applies the machine's offset; with a UTC+2 offset,
        // local midnight becomes 22:00 UTC on the previous day.
        start = DateTime.SpecifyKind(start, DateTimeKind.Local);
        end = DateTime.SpecifyKind(end, DateTimeKind.Local);

        // The dates are sent as escaped round-trip text in the invariant culture, so the text sent
        // does not depend on the machine's regional settings.
        queryString = $"startDate={Uri.EscapeDataString(start.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))}&endDate={Uri.EscapeDataString(end.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))}";
        // Optional filters are appended only when present, so an absent filter is left out of the
        // query string rather than sent as an empty value.
        if (request.SelectedAccount != null)
        {
            queryString += "&eBayUserId=" + request.SelectedAccount;
        }
        if (request.SelectedConsignorId != null)
        {
            // Interpolation uses the current culture's default formatting for the consignor id.
            queryString += $"&consignorId={request.SelectedConsignorId}";
        }

        // Interpolating this flag writes its ToString text, such as "True" or "False".
        if (request.OnlyPaidConsignors != null)
        {
            queryString += $"&onlyPaidConsignors={request.OnlyPaidConsignors}";
        }

        // The token is passed with the null-forgiving operator; SetToken must have stored it
        // before this call.
        return WLWebApiClient.GetAsync("/Customer/ConsignorReport/ExportToExcel?" + queryString, _token!);
    }

    /// <summary>
    /// Sends the whole request as the body to the statement route. Unlike ExportConsignorReport, it
    /// does not normalize the dates here.
    /// </summary>
    public Task<ApiResponse> GenerateConsignorStatement(SalesReportRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/ConsignorReport/GenerateStatement", request, _token);
    }

   

    /// <summary>
    /// Unlogged read of all of the customer's consignors.
    /// </summary>
    public async Task<ApiResponse> GetConsignors()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllConsignorsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same create-or-update rule as SaveConsignorPolicy. A consignor id of 0 creates a consignor;
    /// any other id updates that consignor and is also logged as text under consignorId.
    /// </summary>
    public async Task<ApiResponse> SaveConsignor(ConsignorRequest request, long consignorId)
    {
        ActivityLog? activityLog = null;
        try
        {
            // Filled by whichever branch runs and returned as Data afterwards.
            Consignor? consignor = null;
            if (consignorId == 0)
            {
                activityLog = new ActivityLog(ActivityTypeEnum.CreateConsignor, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
                consignor = await SharedAppState.WLSharedApiService.CreateConsignorAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            }
            else
            {
                activityLog = new ActivityLog(ActivityTypeEnum.UpdateConsignor, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
                activityLog.InputData.Add("consignorId", consignorId.ToString());
                consignor = await SharedAppState.WLSharedApiService.UpdateConsignorAsync(SharedAppState.CustomerId!, consignorId, request).ConfigureAwait(false);
            }
            // Reached only after one of the two branches has assigned the log and its awaited call
            // has returned.
            activityLog.IsSuccessful = true;
            return CreateOkResponse(consignor);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Logs only the consignor id, since a delete has no body, and marks success once the service
    /// returns.
    /// </summary>
    public async Task<ApiResponse> DeleteConsignor(long consignorId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteConsignor, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };

            activityLog.InputData.Add("consignorId", consignorId.ToString());
            var consignor = await SharedAppState.WLSharedApiService.DeleteConsignorAsync(SharedAppState.CustomerId!, consignorId).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(consignor);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Looks the countries up through the service, scoped by the customer id.
    /// </summary>
    public async Task<ApiResponse> GetCountries()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCountries(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// No token argument is passed, so this call does not rely on SetToken having run.
    /// </summary>
    public Task<ApiResponse> CreateCustomer(RegisterRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer", request);
    }

    /// <summary>
    /// Also sent without a token, so it does not rely on SetToken having run.
    /// </summary>
    public Task<ApiResponse> Login(LoginRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Login", request);
    }

    /// <summary>
    /// Sent as an update call carrying the stored token.
    /// </summary>
    public Task<ApiResponse> ResetPasswordOTP(ResetPasswordOTPRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/ResetPasswordOTP", request, _token!);
    }

    /// <summary>
    /// Reads the customer record from the web API with the stored token; no local exception mapping
    /// applies.
    /// </summary>
    public Task<ApiResponse> GetCustomer()
    {
        return WLWebApiClient.GetAsync("/Customer", _token!);
    }

    /// <summary>
    /// Sends the update body to the same route that GetCustomer reads.
    /// </summary>
    public Task<ApiResponse> UpdateCustomer(UpdateCustomerRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer", request, _token!);
    }

    /// <summary>
    /// Goes to the desktop-specific change-password route, sent as a create call.
    /// </summary>
    public Task<ApiResponse> ChangePassword(ChangePasswordRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Desktop/ChangePassword", request, _token);
    }

    /// <summary>
    /// Uses the desktop-specific reset route; this is separate from ResetPasswordOTP above.
    /// </summary>
    public Task<ApiResponse> ResetPassword(ResetPasswordRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Desktop/ResetPassword", request, _token);
    }

    /// <summary>
    /// Forwards the contact form through WLWebApiClient with the token.
    /// </summary>
    public Task<ApiResponse> ContactUs(ContactUsRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/ContactUs", request, _token!);
    }

    /// <summary>
    /// Passes an explicit null as the second argument, ahead of the token.
    /// </summary>
    public Task<ApiResponse> GetAllPaymentsMadeByCustomer()
    {
        return WLWebApiClient.GetAsync("/Customer/PaymentsReceived", null, _token!);
    }

    /// <summary>
    /// Lists PayPal subscriptions from the web API.
    /// </summary>
    public Task<ApiResponse> GetAllPayPalSubscriptions()
    {
        return WLWebApiClient.GetAsync("/Customer/PayPalSubscriptions", _token!);
    }

    /// <summary>
    /// This log carries no employee id. The run-time environment reaches the service as its enum
    /// member name from ToString, and the log id is passed so the service's work can be tied to
    /// this log entry.
    /// </summary>
    public async Task<ApiResponse> RefreshFeedbackLeft(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshFeedbackLeftByUser, SharedAppState.CustomerId!);
            // The log id is read before the log is saved in the finally, so it is whatever value
            // the ActivityLog constructor assigned.
            var response = await SharedAppState.WLSharedApiService.RefreshFeedbackLeftByUser(SharedAppState.CustomerId!, eBayUserId, runTimeEnvironment.ToString(), activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Mirrors RefreshFeedbackLeft for received feedback: same environment-as-text argument, same
    /// log handling, and no input data recorded.
    /// </summary>
    public async Task<ApiResponse> RefreshFeedbackReceived(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshFeedbackReceivedByUser, SharedAppState.CustomerId!);
            var response = await SharedAppState.WLSharedApiService.RefreshFeedbackReceivedByUser(SharedAppState.CustomerId!, eBayUserId, runTimeEnvironment.ToString(), activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Refreshes the user preferences for the environment given as its name text. Only the customer
    /// id and the log id go with it; no input data is recorded.
    /// </summary>
    public async Task<ApiResponse> RefreshUserPreferences(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshUserPreferences, SharedAppState.CustomerId!);
            var response = await SharedAppState.WLSharedApiService.RefreshUserPreferences(SharedAppState.CustomerId!, runTimeEnvironment.ToString(), activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
            
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The log is flagged IsUserInitiated and carries no employee id. The service call yields no
    /// value, so success is reported as a 200 with null Data.
    /// </summary>
    public async Task<ApiResponse> RespondToMemberMessageForItem(ResponseToMemberMessageRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RespondToMemberMessage, SharedAppState.CustomerId!)
            { IsUserInitiated = true };
            activityLog.InputData.Add("request", request);
            // The log id is passed along so the reply can be tied to this log entry.
            await SharedAppState.WLSharedApiService.RespondToMemberMessage(SharedAppState.CustomerId!, request, activityLog.id)
            .ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            // Saved without ConfigureAwait(false), unlike most finally blocks in this class.
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Creates a Stripe subscription by posting the request to the web API subscription route with
    /// the stored token.
    /// </summary>
    public Task<ApiResponse> CreateStripeSubscription(SubscriptionRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/Subscription", request, _token);
    }

    /// <summary>
    /// Cancellation uses the same route as creation but as an update call.
    /// </summary>
    public Task<ApiResponse> CancelSubscription(SubscriptionCancellationRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Subscription", request, _token);
    }

    /// <summary>
    /// Ends a trial through its own sub-route; also sent as an update.
    /// </summary>
    public Task<ApiResponse> EndTrial(EndTrialRequest request)
    {
        return WLWebApiClient.UpdateAsync("/Customer/Subscription/EndTrial", request, _token);
    }

    /// <summary>
    /// Reads Stripe subscriptions from the web API; RefreshStripeSubscriptions at the top of the
    /// class targets a sub-route of this path.
    /// </summary>
    public Task<ApiResponse> GetAllStripeSubscriptions()
    {
        return WLWebApiClient.GetAsync("/Customer/StripeSubscriptions", _token!);
    }

    /// <summary>
    /// Reads promotions from the local database, with both boolean arguments false, and maps each
    /// Promotion to a SalePromotionResponse through the list mapping overload.
    /// </summary>
    public async Task<ApiResponse> GetSalePromotions()
    {
        try
        {
            return CreateOkResponse<SalePromotionResponse, Promotion>(await Db.GetAllPromotionsAsync(SharedAppState.CustomerId!, false, false).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Sale promotions are set up on eBay; the desktop app only lists the ones stored locally.
    /// </summary>
    public Task<ApiResponse> SaveSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, SalePromotionRequest req)
    {
        // Returns an already-completed task holding a 400 with the localized text. No service or
        // database call is made, and both arguments are ignored.
        return Task.FromResult(CreateBadRequestResponse(localizer["Sale promotions can't be changed from the desktop app"].Value));
    }

    /// <summary>
    /// Rejected the same way as SaveSalePromotion, with the same localized message; nothing is
    /// deleted.
    /// </summary>
    public Task<ApiResponse> DeleteSalePromotion(RunTimeEnvironmentEnum runTimeEnvironment, string eBayUserId, long promotionalSaleId)
    {
        return Task.FromResult(CreateBadRequestResponse(localizer["Sale promotions can't be changed from the desktop app"].Value));
    }

    public Task<ApiResponse> GetVersionInfo()
    {
        // Passes null! as the second argument, so the route is called with no extra data, only the
        // token.
        return WLWebApiClient.GetAsync("/Customer/Desktop/LatestVersionInfo", null!, _token!);
    }

    /// <summary>
    /// Unlogged read of the custom field groups.
    /// </summary>
    public async Task<ApiResponse> GetCustomFieldGroups()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCustomFieldGroupsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Logged as CreateCustomFieldGroup, with the whole request recorded. The employee id goes only
    /// on the log, not to the service.
    /// </summary>
    public async Task<ApiResponse> CreateCustomFieldGroups(CustomFieldGroupRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateCustomFieldGroup, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var response = await SharedAppState.WLSharedApiService.CreateCustomFieldGroupAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// The group to update is identified inside the request body; there is no separate id
    /// parameter.
    /// </summary>
    public async Task<ApiResponse> UpdateCustomFieldGroups(CustomFieldGroupRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateCustomFieldGroup, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var response = await SharedAppState.WLSharedApiService.UpdateCustomFieldGroupAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Groups are addressed by name, and the name is logged under cfGroupName.
    /// </summary>
    public async Task<ApiResponse> DeleteCustomFieldGroup(string cfGroupName)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteCustomFieldGroup, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("cfGroupName", cfGroupName);
            var response = await SharedAppState.WLSharedApiService.DeleteCustomFieldGroupAsync(SharedAppState.CustomerId!, cfGroupName).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns custom fields of every type; the overload below filters by type.
    /// </summary>
    public async Task<ApiResponse> GetCustomFields()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCustomFieldsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same read as the parameterless overload, narrowed to one CustomFieldTypeEnum value.
    /// </summary>
    public async Task<ApiResponse> GetCustomFields(CustomFieldTypeEnum forCustomFieldType)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCustomFieldsByTypeAsync(SharedAppState.CustomerId!, forCustomFieldType).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// cfType arrives as text and is parsed to CustomFieldTypeEnum inside the try. Enum.Parse is
    /// case-sensitive, and an unknown name throws ArgumentException, which HandleException turns
    /// into a 400. Numeric text such as "7" parses even when no member has that value. The raw text
    /// is logged first, so the saved log shows the value that failed to parse.
    /// </summary>
    public async Task<ApiResponse> CreateCustomField(string cfType, string cfName, CustomFieldRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateCustomField, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("cfType", cfType);
            activityLog.InputData.Add("cfName", cfName);
            activityLog.InputData.Add("request", request);
            // The parse runs as an argument of the service call, after the log inputs are recorded
            // and before the service is reached.
            var response = await SharedAppState.WLSharedApiService.CreateCustomFieldAsync(SharedAppState.CustomerId!, Enum.Parse<CustomFieldTypeEnum>(cfType), cfName, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same parsing rule and logging as CreateCustomField; the field is identified by its type and
    /// its name together.
    /// </summary>
    public async Task<ApiResponse> UpdateCustomField(string cfType, string cfName, CustomFieldRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateCustomField, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("cfType", cfType);
            activityLog.InputData.Add("cfName", cfName);
            activityLog.InputData.Add("request", request);
            var response = await SharedAppState.WLSharedApiService.UpdateCustomFieldAsync(SharedAppState.CustomerId!, Enum.Parse<CustomFieldTypeEnum>(cfType), cfName, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Deletes the field identified by type text and name. Both are logged before the parse, so a
    /// bad type still leaves a record.
    /// </summary>
    public async Task<ApiResponse> DeleteCustomField(string cfType, string cfName)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.DeleteCustomField, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("cfType", cfType);
            activityLog.InputData.Add("cfName", cfName);
            var response = await SharedAppState.WLSharedApiService.DeleteCustomFieldAsync(SharedAppState.CustomerId!, Enum.Parse<CustomFieldTypeEnum>(cfType), cfName).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Unlogged lookup of one description template by id.
    /// </summary>
    public async Task<ApiResponse> GetDescriptionTemplate(long id)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetDescriptionTemplateByIdAsync(SharedAppState.CustomerId!, id).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Unlogged read of all description templates for the customer.
    /// </summary>
    public async Task<ApiResponse> GetDescriptionTemplates()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetDescriptionTemplatesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Template writes pass the employee customer id to the service but keep no activity log.
    /// </summary>
    public async Task<ApiResponse> CreateDescriptionTemplate(DescriptionTemplateRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateDescriptionTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Updates the template with the given id, passing both the customer and the employee customer
    /// id.
    /// </summary>
    public async Task<ApiResponse> UpdateDescriptionTemplate(long templateId, DescriptionTemplateRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateDescriptionTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, templateId, request).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes a template; the service's result becomes Data.
    /// </summary>
    public async Task<ApiResponse> DeleteDescriptionTemplate(long templateId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteDescriptionTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, templateId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Reads the description template tags through the service, scoped by the customer id.
    /// </summary>
    public async Task<ApiResponse> GetDescriptionTemplateTags()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetDescriptionTemplateTagsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns only the tags the customer defined, through a separate service call.
    /// </summary>
    public async Task<ApiResponse> GetUserDefinedDescriptionTemplateTags()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetUserDescriptionTemplateTagsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Creates a user-defined tag; unlogged, like the other template-tag writes.
    /// </summary>
    public async Task<ApiResponse> CreateDescriptionTemplateTag(DescriptionTemplateTagRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateDescriptionTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Tags are addressed by name; the request holds the new values.
    /// </summary>
    public async Task<ApiResponse> UpdateDescriptionTemplateTag(string tagName, DescriptionTemplateTagRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateDescriptionTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, tagName, request).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes the tag with the given name.
    /// </summary>
    public async Task<ApiResponse> DeleteDescriptionTemplateTag(string tagName)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteDescriptionTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, tagName).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Lists the customer's eBay seller accounts.
    /// </summary>
    public async Task<ApiResponse> GetListOfeBayAccounts()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GeteBaySellerAccountsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Asks the service for the eBay OAuth login URL, passing false and SharedAppState.IsDesktop
    /// after the two ids.
    /// </summary>
    public async Task<ApiResponse> GeteBayOAuthLoginUrl()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetEbayOAuthLoginUrl(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, false, SharedAppState.IsDesktop).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Handles the eBay OAuth callback. The whole log object, not only its id, goes to the service,
    /// so anything the service writes into that object is saved with it in the finally. No inputs
    /// are recorded here, which keeps state and code out of InputData.
    /// </summary>
    public async Task<ApiResponse> HandleEbayOauthAccepted(string state, string code)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.OAuthAcceptedCallbackUrl, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            var response = await SharedAppState.WLSharedApiService.OAuthAcceptedCallbackUrl(state, code, activityLog).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the customer's Cloudinary accounts.
    /// </summary>
    public async Task<ApiResponse> GetCloudinaryAccount()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCloudinaryAccountsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Calls the service's save method for the Cloudinary account; there is no separate update
    /// path.
    /// </summary>
    public async Task<ApiResponse> CreateCloudinaryAccount(CloudinaryAccountRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.SaveCloudinaryAccountAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Removes the seller account with this eBay user id, passing both customer ids; no log is
    /// kept.
    /// </summary>
    public async Task<ApiResponse> RemoveAccount(string userId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteeBaySellerAccount(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, userId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The run-time environment goes to the service as the enum value itself, not its text as in
    /// the feedback refreshes. Only the eBay user id is recorded in the log.
    /// </summary>
    public async Task<ApiResponse> ImportBestOffers(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ImportBestOffersForUser, SharedAppState.CustomerId!);
            activityLog.InputData.Add("eBayUserId", eBayUserId);
            var response = await SharedAppState.WLSharedApiService.ImportBestOffers(SharedAppState.CustomerId!, eBayUserId, runTimeEnvironment, activityLog.id).ConfigureAwait(false);
            
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Records the user id and both dates from the request before calling the service with the log
    /// id.
    /// </summary>
    public async Task<ApiResponse> RefresheBayFees(RefresheBayFeesRequest req)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefresheBayFees, SharedAppState.CustomerId!);
            activityLog.InputData.Add("eBayUserId", req.eBayUserId);
            activityLog.InputData.Add("startDate", req.StartDate);
            activityLog.InputData.Add("endDate", req.EndDate);
            var resp = await SharedAppState.WLSharedApiService.RefresheBayFees(SharedAppState.CustomerId!, req, activityLog.id).ConfigureAwait(false);
            // Success means a non-null result, not just the absence of an exception. A null result
            // is still returned as a 200 but logged as unsuccessful.
            activityLog.IsSuccessful = resp != null;
            return CreateOkResponse(resp);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the root eBay categories for one site.
    /// </summary>
    public async Task<ApiResponse> GetCategoriesForSite(string siteId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllRooteBayCategoriesForSiteAsync(SharedAppState.CustomerId!, siteId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Asks the shared category query for the children of the given category on the site.
    /// </summary>
    public async Task<ApiResponse> GetCategoryChildren(string siteId, string categoryId)
    {
        try
        {
            return CreateOkResponse((await SharedAppState.WLSharedApiService.QueryeBayCategoriesForSiteAndIdAsync(SharedAppState.CustomerId!, QueryTypeEnum.Children, siteId, categoryId).ConfigureAwait(false)));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Uses the same query as GetCategoryChildren in Details mode and returns only its first
    /// element. An empty result makes the index throw, and the catch turns that into an error
    /// response.
    /// </summary>
    public async Task<ApiResponse> GetCategoryDetails(string siteId, string categoryId)
    {
        try
        {
            return CreateOkResponse((await SharedAppState.WLSharedApiService.QueryeBayCategoriesForSiteAndIdAsync(SharedAppState.CustomerId!, QueryTypeEnum.Details, siteId, categoryId).ConfigureAwait(false))[0]);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The service gets only the site id and the log id. The customer id is recorded on the log but
    /// not passed to the service.
    /// </summary>
    public async Task<ApiResponse> RefreshCategories(string eBaySiteId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshCategories, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("eBaySiteId", eBaySiteId);
            var response = await SharedAppState.WLSharedApiService.RefresheBayCategoriesAsync(eBaySiteId, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns compatibility search names for one site and compatible-vehicle type.
    /// </summary>
    public async Task<ApiResponse> GetCompatibilitySearchNames(string siteId, string compatibleVehicleType)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllCompatibilitySearchNamesForSiteAndCompatibleVehicleTypeAsync(SharedAppState.CustomerId!, siteId, compatibleVehicleType).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns listing durations for a site and category.
    /// </summary>
    public async Task<ApiResponse> GetDurations(string siteId, string categoryId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllDurationsForSiteAndIdAsync(SharedAppState.CustomerId!, siteId, categoryId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The service is called without a customer id. forceRefreshFromeBay defaults to false and is
    /// passed through unchanged.
    /// </summary>
    public async Task<ApiResponse> GetItemSpecifics(string siteId, string categoryId, bool forceRefreshFromeBay = false)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllItemSpecificsForSiteAndCategoryIdAsync(siteId, categoryId, forceRefreshFromeBay).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Queries compatibilities for the request, scoped by the customer id.
    /// </summary>
    public async Task<ApiResponse> GetCompatibilities(eBayCompatibilityRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetCompatibilities(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Like RefreshCategories: only the site id and the log id go to the service, and the site id
    /// is the only logged input.
    /// </summary>
    public async Task<ApiResponse> RefreshCompatibilities(string eBaySiteId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshCompatibilities, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("eBaySiteId", eBaySiteId); 
            var response = await SharedAppState.WLSharedApiService.RefreshCompatibilities(eBaySiteId, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }



    /// <summary>
    /// The request alone goes to the service; no customer id is passed.
    /// </summary>
    public async Task<ApiResponse> GetCompatibilitySearchValues(eBayCompatibilitySearchValueRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetPropertyValues(request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same pattern as RefreshCategories, for eBay details of one site.
    /// </summary>
    public async Task<ApiResponse> RefresheBayDetails(string eBaySiteId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefresheBayDetails, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("eBaySiteId", eBaySiteId);
            var response = await SharedAppState.WLSharedApiService.RefresheBayDetailsAsync(eBaySiteId, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// includeCounts is passed through to the service unchanged.
    /// </summary>
    public async Task<ApiResponse> GetShippingDiscountProfiles(string eBayUserId, string siteId, bool includeCounts)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAlleBayShippingDiscountProfileForUserIdAndSiteAsync(SharedAppState.CustomerId!, eBayUserId, siteId, includeCounts).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Lists the eBay sites configured for the customer.
    /// </summary>
    public async Task<ApiResponse> GetListOfSites()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAlleBaySitesConfiguredAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Site changes pass the employee id to the service but keep no activity log.
    /// </summary>
    public async Task<ApiResponse> UpdateeBaySites(eBaySiteRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateeBaySitesConfiguredAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the store categories for one eBay user id.
    /// </summary>
    public async Task<ApiResponse> GetStoreCategories(string eBayUserId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllStoreCategoriesForeBayUserIdAsync(SharedAppState.CustomerId!, eBayUserId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Logged as RefreshStore without an employee id. The environment goes to the service as the
    /// enum value.
    /// </summary>
    public async Task<ApiResponse> RefreshStoreCategories(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshStore, SharedAppState.CustomerId!);
            var resp = await SharedAppState.WLSharedApiService.RefreshStoreCategoriesFromEbay(SharedAppState.CustomerId!, runTimeEnvironment, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(resp);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            // Saved without ConfigureAwait(false), so the continuation resumes on the captured
            // context, if there is one.
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Reads the feedback automation rule settings.
    /// </summary>
    public async Task<ApiResponse> GetFeedbackAutomationRules()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetFeedbackAutomationRuleSettingsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Replaces the settings with the request; unlogged.
    /// </summary>
    public async Task<ApiResponse> UpdateFeedbackAutomationRules(FeedbackAutomationRuleRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateFeedbackAutomationRuleSettingsAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Passes the upload request to the blob-storage upload; the service's result is returned as
    /// Data.
    /// </summary>
    public async Task<ApiResponse> UploadFile(UploadFileRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UploadFilesToBlobStorage(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Central folder lookup; the view-specific methods below only choose the ViewTypeEnum value.
    /// </summary>
    public async Task<ApiResponse> GetFolders(ViewTypeEnum viewType)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetFoldersForViewAsync(SharedAppState.CustomerId!, viewType).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public Task<ApiResponse> GetFoldersForListingView()
    {
        return GetFolders(ViewTypeEnum.ListingView);
    }

    public Task<ApiResponse> GetFoldersForListingTemplateView()
    {
        return GetFolders(ViewTypeEnum.ListingTemplateView);
    }

    /// <summary>
    /// The sales view's folders are the TransactionView folders.
    /// </summary>
    public Task<ApiResponse> GetFoldersForSalesView()
    {
        return GetFolders(ViewTypeEnum.TransactionView);
    }

    public Task<ApiResponse> GetListOfFoldersForShopifyView()
    {
        return GetFolders(ViewTypeEnum.ShopifyProductsView);
    }

    /// <summary>
    /// Pure pass-through kept for the interface.
    /// </summary>
    public Task<ApiResponse> GetListOfFoldersForView(ViewTypeEnum viewType)
    {
        return GetFolders(viewType);
    }

    /// <summary>
    /// Logged as CreateFolder without an employee id on the log and without recording the request,
    /// although the service receives both ids.
    /// </summary>
    public async Task<ApiResponse> CreateFolder(AddFolderRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateFolder, SharedAppState.CustomerId!);
            var folder = await SharedAppState.WLSharedApiService.CreateFolderAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(folder);
            
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> UpdateFolder(long folderId, EditFolderRequest request)
    {
        try
        {
            // Updates the folder with the given id; unlogged.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateFolderAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, folderId, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> DeleteFolder(long folderId)
    {
        try
        {
             await SharedAppState.WLSharedApiService.DeleteFolderAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, folderId).ConfigureAwait(false);
            // The delete yields nothing to return, so success is a 200 with null Data.
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Looks up one user invoice template by id.
    /// </summary>
    public async Task<ApiResponse> GetInvoiceTemplate(long id)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetUserInvoiceTemplateByIdAsync(SharedAppState.CustomerId!, id).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns all of the customer's invoice templates.
    /// </summary>
    public async Task<ApiResponse> GetInvoiceTemplates()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetUserInvoiceTemplatesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Invoice template writes, like description template writes, pass both ids and keep no log.
    /// </summary>
    public async Task<ApiResponse> CreateInvoiceTemplate(InvoiceTemplateRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateUserInvoiceTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Updates the template with the given id.
    /// </summary>
    public async Task<ApiResponse> UpdateInvoiceTemplate(long templateId, InvoiceTemplateRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateUserInvoiceTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, templateId, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes the template with the given id.
    /// </summary>
    public async Task<ApiResponse> DeleteInvoiceTemplate(long templateId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteUserInvoiceTemplateAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, templateId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the invoice template tags.
    /// </summary>
    public async Task<ApiResponse> GetInvoiceTemplateTags()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetInvoiceTemplateTagsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns only the tags the customer defined.
    /// </summary>
    public async Task<ApiResponse> GetUserDefinedInvoiceTemplateTags()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetUserInvoiceTemplateTagsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Creates a user-defined invoice template tag.
    /// </summary>
    public async Task<ApiResponse> CreateInvoiceTemplateTag(InvoiceTemplateTagRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateUserInvoiceTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Tags are addressed by name.
    /// </summary>
    public async Task<ApiResponse> UpdateInvoiceTemplateTag(string tagName, InvoiceTemplateTagRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateUserInvoiceTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, tagName, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes the tag with the given name.
    /// </summary>
    public async Task<ApiResponse> DeleteInvoiceTemplateTag(string tagName)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteUserInvoiceTemplateTagAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, tagName).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Builds the folder request from a grid selection, with IsTemplate false. The ids are sent
    /// even when allSelected is true, alongside ProcessAllEligible and the query text. The
    /// service's returned number becomes TotalDocumentCount on an otherwise empty 200 response.
    /// </summary>
    public async Task<ApiResponse> AddListingsToFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            var request = new AddListingsToFolderRequest { FolderId = folderId, IsTemplate = false, ListingIds = objIds, ProcessAllEligible = allSelected, Query = query };
            activityLog = new ActivityLog(ActivityTypeEnum.AddListingsToFolder, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var totalItems = await SharedAppState.WLSharedApiService.AddListingsToFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            // Data stays null; the caller reads the count from TotalDocumentCount instead.
            var apiResp = CreateOkResponse(null!);
            apiResp.TotalDocumentCount = totalItems;
            return apiResp;
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Chooses the target system folder from isTemplate instead of taking a folder id. Otherwise it
    /// follows the same request shape and count reporting as AddListingsToFolder.
    /// </summary>
    public async Task<ApiResponse> AddListingsToWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            // The template flag picks between the two waiting-to-upload system folder constants,
            // so a template selection is never placed in the listing folder, or the reverse.
            var request = new AddListingsToFolderRequest
            {
                FolderId = isTemplate ? SharedNonUIConstants.SYS_FOLDER_LISTING_TEMPLATE_WAITING_TO_UPLOAD : SharedNonUIConstants.SYS_FOLDER_LISTING_WAITING_TO_UPLOAD,
                IsTemplate = isTemplate,
                ListingIds = objIds,
                ProcessAllEligible = allSelected,
                Query = query
            };
            activityLog = new ActivityLog(ActivityTypeEnum.AddListingsToWaitingToUploadFolder,
                SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var totalItems = await SharedAppState.WLSharedApiService.AddListingsToWaitingToUploadFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            var apiResp = CreateOkResponse(null!);
            apiResp.TotalDocumentCount = totalItems;
            return apiResp;
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds the same AddListingsToFolderRequest shape as the add method, targeting the same
    /// system folder, but sends it to the remove call. The returned count again becomes
    /// TotalDocumentCount.
    /// </summary>
    public async Task<ApiResponse> RemoveListingsFromWaitingToUploadFolder(bool isTemplate, List<long> objIds, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            var request = new AddListingsToFolderRequest
            {
                FolderId = isTemplate ? SharedNonUIConstants.SYS_FOLDER_LISTING_TEMPLATE_WAITING_TO_UPLOAD : SharedNonUIConstants.SYS_FOLDER_LISTING_WAITING_TO_UPLOAD,
                IsTemplate = isTemplate,
                ListingIds = objIds,
                ProcessAllEligible = allSelected,
                Query = query
            };
            activityLog = new ActivityLog(ActivityTypeEnum.RemoveListingsFromWaitingToUploadFolder,
                SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var totalItems = await SharedAppState.WLSharedApiService.RemoveListingsFromWaitingToUploadFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;

            var apiResp = CreateOkResponse(null!);
            apiResp.TotalDocumentCount = totalItems;

            return apiResp;
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same request shape as AddListingsToFolder with IsTemplate true. The count the service
    /// returns is not used here, so the response carries no TotalDocumentCount.
    /// </summary>
    public async Task<ApiResponse> AddTemplatesToFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            var request = new AddListingsToFolderRequest { FolderId = folderId, IsTemplate = true, ListingIds = objIds, ProcessAllEligible = allSelected, Query = query };
            activityLog = new ActivityLog(ActivityTypeEnum.AddListingTemplatesToFolder, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.AddListingsToFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows request.IsTemplate: BulkChangeListingTemplates for templates,
    /// BulkChangeListings otherwise. The service's message becomes Data.
    /// </summary>
    public async Task<ApiResponse> BulkChangeListings(BulkChangeRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.BulkChangeListingTemplates : ActivityTypeEnum.BulkChangeListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };

            activityLog.InputData.Add("request", request);
            var message = await SharedAppState.WLSharedApiService.BulkChangeListingsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(message);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Despite its name, this saves both new and existing items. A ListingId above 0 is logged as
    /// an update, of a template or a listing depending on IsTemplate; 0 or below is logged as
    /// CreateListing, even for a template. Both cases call the same SaveListingAsync.
    /// </summary>
    public async Task<ApiResponse> CreateListing(ListingRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            if (request.ListingId > 0)
            {
                activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.UpdateListingTemplate : ActivityTypeEnum.UpdateListing, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
            }
            else
            {
                activityLog = new ActivityLog(ActivityTypeEnum.CreateListing, SharedAppState.CustomerId!)
                { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
                activityLog.InputData.Add("request", request);
            }
            // One service call serves both branches; the branch only changes how the log is
            // labelled.
            var qInfo = await SharedAppState.WLSharedApiService.SaveListingAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(qInfo);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Logged as CreateListingsFromTemplates; the service's result, the new listing ids, becomes
    /// Data.
    /// </summary>
    public async Task<ApiResponse> CreateListings(CreateListingTemplatesFromListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateListingsFromTemplates, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var listingIds = await SharedAppState.WLSharedApiService.CreateListingsFromTemplates(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(listingIds);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows IsTemplate. The import yields no value, so success is a 200 with
    /// null Data.
    /// </summary>
    public async Task<ApiResponse> CreateListingsFromCsv(CreateListingsFromCsvRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.CreateListingTemplatesFromCsv : ActivityTypeEnum.CreateListingsFromCsv, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            await SharedAppState.WLSharedApiService.CreateListingsFromCsv(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Creates templates from listings; the service's result, the new template ids, becomes Data.
    /// </summary>
    public async Task<ApiResponse> CreateListingTemplates(CreateListingTemplatesFromListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.CreateTemplatesFromListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var listingTemplateIds = await SharedAppState.WLSharedApiService.CreateTemplatesFromListings(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(listingTemplateIds);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both outcomes count as successful. A true result reports that the listings are deleted. A
    /// false result tells the user the request was submitted and can be followed in the Activity
    /// Log. These texts are fixed English, not localized.
    /// </summary>
    public async Task<ApiResponse> DeleteListings(DeleteListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.DeleteListingTemplates : ActivityTypeEnum.DeleteListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            // The boolean decides only which message is shown; it does not change IsSuccessful.
            var allDeletedSuccessfully = await SharedAppState.WLSharedApiService.DeleteListingsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            var apiResp = CreateOkResponse(null!);
            if (allDeletedSuccessfully)
            {
                apiResp.Message = "Listings successfully deleted.";
            }
            else
            {
                apiResp.Message = "Request successfully submitted. You can check the status using the menu option 'Activity Log'";
            }
            return apiResp;
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows IsTemplate; the duplication yields no value to return.
    /// </summary>
    public async Task<ApiResponse> DuplicateListings(DuplicateListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.DuplicateListingTemplates : ActivityTypeEnum.DuplicateListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.DuplicateListingsAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);

            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Ends listings with the log id passed along; the service's result becomes Data.
    /// </summary>
    public async Task<ApiResponse> EndListings(EndListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.EndListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            var qInfo = await SharedAppState.WLSharedApiService.EndListingsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(qInfo);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Shares the ExportToExcel activity type with ExportTransactions below; the request type picks
    /// the service overload.
    /// </summary>
    public async Task<ApiResponse> ExportToExcel(ExportListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ExportToExcel, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var listingIds = await SharedAppState.WLSharedApiService.ExportToExcelAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(listingIds);
            
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> GetListingByeBayItemId(string eBayItemId)
    {
        try
        {
            // Looks the listing up by eBay item id, with 0 in the listing id position.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListingByIdAsync(SharedAppState.CustomerId!, 0, false, eBayItemId, null, null, false).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetListingByListingId(long listingId, bool foredit)
    {
        try
        {
            // Looks up by the internal listing id; foredit is passed through to the service.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListingByIdAsync(SharedAppState.CustomerId!, listingId, false,null, null, null, foredit).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetListingDescriptionPreview(long id, bool isTemplate)
    {
        try
        {
            // Builds the description preview for a listing or a template, chosen by isTemplate.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GeneratePreview(SharedAppState.CustomerId!, id, isTemplate).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public Task<ApiResponse> GetListings(ShowListingsRequest request)
    {
        try
        {
            // The service builds the ApiResponse itself, so its task is returned as is, without
            // CreateOkResponse.
            return SharedAppState.WLSharedApiService.ShowListingsAsync(SharedAppState.CustomerId!, false, request);
        }
        catch (Exception ex)
        {
            return Task.FromResult(HandleException(ex));
        }
    }

    /// <summary>
    /// Each template is returned as an object holding its "title", as the web API does.
    /// </summary>
    public async Task<ApiResponse> GetListingTemplates()
    {
        try
        {
            // Reads the templates straight from the database in one call with the maximum
            // pagination option.
            var templates = await Db.GetAllListingsForCustomer(SharedAppState.CustomerId!, true, paginationOption: PaginationOption.MaxPaginationOption).ConfigureAwait(false);
            // The projection keeps only the title of each template, under the JSON property name
            // "title".
            return CreateOkResponse(templates.Select(t => new Newtonsoft.Json.Linq.JObject { ["title"] = t.Title }).ToList());
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetListingTemplateByListingTemplateId(long listingTemplateId, bool foredit = false)
    {
        try
        {
            // Same lookup as GetListingByListingId but with the template flag set to true.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListingByIdAsync(SharedAppState.CustomerId!, listingTemplateId, true, null,null,null,foredit).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetListOfBulkEditFieldsForListingTemplateView()
    {
        try
        {
            // true requests the template-view fields; the listing-view method below passes false.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetBulkEditableFieldsForViewAsync(SharedAppState.CustomerId!, true).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }

    }

    public async Task<ApiResponse> GetListOfBulkEditFieldsForListingView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetBulkEditableFieldsForViewAsync(SharedAppState.CustomerId!, false).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetSearchFieldsForListingTemplateView()
    {
        try
        {
            // The boolean selects templates (true) or listings (false), as in the bulk-edit
            // methods above.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSearchPropertiesForListingViewAsync(SharedAppState.CustomerId!,true).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetSearchFieldsForListingView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSearchPropertiesForListingViewAsync(SharedAppState.CustomerId!, false).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetSortFieldsForListingTemplatesView()
    {
        try
        {
            // Same template/listing switch for the sort fields.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSortPropertiesForListingViewAsync(SharedAppState.CustomerId!, true).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetSortFieldsForListingView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSortPropertiesForListingViewAsync(SharedAppState.CustomerId!, false).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Logged with the whole request; the import yields no value.
    /// </summary>
    public async Task<ApiResponse> ImportListings(ImportListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ImportListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.ImportListingsAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Logged as RefreshUserSpecifiedListings; the service's result becomes Data.
    /// </summary>
    public async Task<ApiResponse> RefreshListings(RefreshListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshUserSpecifiedListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var resp = await SharedAppState.WLSharedApiService.RefreshUserSpecifiedListingsAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(resp);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public Task<ApiResponse> RemoveListingsFromFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        // Listing variant of the shared folder-removal method.
        return RemoveListingsOrTemplatesFromFolder(false, objIds, folderId, allSelected, query);
    }

    /// <summary>
    /// Template variant of the shared folder-removal method.
    /// </summary>
    public Task<ApiResponse> RemoveTemplatesFromFolder(List<long> objIds, long folderId, bool allSelected, string query)
    {
        return RemoveListingsOrTemplatesFromFolder(true, objIds, folderId, allSelected, query);
    }

    /// <summary>
    /// Shared by the listing and template removal wrappers. The activity type follows the template
    /// flag.
    /// </summary>
    public async Task<ApiResponse> RemoveListingsOrTemplatesFromFolder(bool isTemplate, List<long> objIds, long folderId, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            // When allSelected is true the ids are replaced by null, so the request carries only
            // ProcessAllEligible and the query text. Otherwise the explicit ids are sent.
            var request = new RemoveListingsFromFolderRequest { FolderId = folderId, IsTemplate = isTemplate, ListingIds = allSelected ? null! : objIds, ProcessAllEligible = allSelected, Query = query };
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.RemoveListingTemplatesFromFolder : ActivityTypeEnum.RemoveListingsFromFolder, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };

            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.RemoveListingsFromFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows IsTemplate. Data holds the failed listings returned by the
    /// service, so success of the call does not mean every listing went through.
    /// </summary>
    public async Task<ApiResponse> SubmitListings(SubmitListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.SubmitListingTemplates : ActivityTypeEnum.SubmitListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            var failedListings = await SharedAppState.WLSharedApiService.SubmitListingsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(failedListings);
            
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Logged as TweetListings; the service yields no value.
    /// </summary>
    public async Task<ApiResponse> TweetListings(TweetListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.TweetListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.TweetListingsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The service's results become Data once the undo returns.
    /// </summary>
    public async Task<ApiResponse> UndoChangesToListings(UndoChangesListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UndoChangesToListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var results = await SharedAppState.WLSharedApiService.UndoChangesToListingsAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(results);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Calls the same SaveListingAsync as CreateListing, but the activity type here depends only on
    /// IsTemplate, never on the listing id.
    /// </summary>
    public async Task<ApiResponse> UpdateListing(ListingRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.UpdateListingTemplate : ActivityTypeEnum.UpdateListing, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            var qResponse = await SharedAppState.WLSharedApiService.SaveListingAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(qResponse);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows IsTemplate; the update yields no value.
    /// </summary>
    public async Task<ApiResponse> UpdateListingPictures(UpdateListingPicturesRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.UpdatePicturesForTemplate : ActivityTypeEnum.UpdatePicturesForListing, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.UpdatePictures(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The activity type follows IsTemplate; the CSV update yields no value to return.
    /// </summary>
    public async Task<ApiResponse> UpdateListingsFromCsv(UpdateListingsFromCsvRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.UpdateListingTemplatesFromCsv : ActivityTypeEnum.UpdateListingsFromCsv, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            await SharedAppState.WLSharedApiService.UpdateListingsFromCsv(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request, activityLog.id).ConfigureAwait(false);
            return CreateOkResponse(null!);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The call counts as successful whenever the service returns, whatever verification errors it
    /// reports. Those listings come back as Data.
    /// </summary>
    public async Task<ApiResponse> VerifyListings(VerifyListingsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(request.IsTemplate ? ActivityTypeEnum.VerifyListingTemplates : ActivityTypeEnum.VerifyListings, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            var listingsWithErrors = await SharedAppState.WLSharedApiService.VerifyListingsAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(listingsWithErrors);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The generated result, from the service, becomes Data.
    /// </summary>
    public async Task<ApiResponse> GenerateBarCodes(GenerateBarCodesRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.GenerateBarCodes, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);

            var response = await SharedAppState.WLSharedApiService.GenerateBarCodesAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both ids go to the service with the response; its result becomes Data.
    /// </summary>
    public async Task<ApiResponse> RespondToBestOffer(BestOfferResponseRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RespondToBestOffer, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("request", request);
            var resp = await SharedAppState.WLSharedApiService.RespondToBestOffer(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(resp);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Unlike most methods here, this one has no try/catch, so a service exception reaches the
    /// caller instead of becoming an error response.
    /// </summary>
    public async Task<ApiResponse> GetTotalNumberOfActiveListings()
    {
        return CreateOkResponse(await SharedAppState.WLSharedApiService.GetCountOfActiveListingsAsync(SharedAppState.CustomerId!));
        
    }

    /// <summary>
    /// Also without try/catch. Besides putting the counts in Data, it copies the last-updated time
    /// and both count maps onto the top-level response fields.
    /// </summary>
    public async Task<ApiResponse> GetFolderCounts(GetFolderCountsRequest request)
    {
        var response = await SharedAppState.WLSharedApiService.GetFolderCountsAsync(SharedAppState.CustomerId!, request);
        var apiResp = CreateOkResponse(response);
        apiResp.CountsLastUpdatedOn = response.CountsLastUpdatedOn;
        apiResp.SystemFolderCountsByFolderId = response.SystemFolderCountsByFolderId;
        apiResp.UserFolderCountsByFolderId = response.UserFolderCountsByFolderId;
        return apiResp;
    }

    public async Task<ApiResponse> ComputeFolderCounts(ComputeFolderCountsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ComputeFolderCounts, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };

            activityLog.InputData.Add("request", request);
            // The log id is passed only for user-initiated requests, otherwise null. The log is
            // saved in the finally in both cases.
            await SharedAppState.WLSharedApiService.ComputeFolderCountsAsync(SharedAppState.CustomerId!, request, request.IsUserInitiated ? activityLog.id : null);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Returns the last search saved for the view.
    /// </summary>
    public async Task<ApiResponse> GetLastSearchForView(ViewTypeEnum viewType)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetLastSearchForView(SharedAppState.CustomerId!, viewType).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the last single search for the view.
    /// </summary>
    public async Task<ApiResponse> GetLastSingleSearchForView(ViewTypeEnum viewType)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetLastSingleSearchForView(SharedAppState.CustomerId!, viewType).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the member messages for one eBay item id.
    /// </summary>
    public async Task<ApiResponse> GetMemberMessagesForItem(string eBayItemId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllMemberMessagesForItemAsync(SharedAppState.CustomerId!, eBayItemId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the payment options for a site.
    /// </summary>
    public async Task<ApiResponse> GetPaymentOptionsForSite(string siteId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetPaymentOptions(SharedAppState.CustomerId!, siteId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Lists the seller's payment policies for a site; includeCounts is passed through.
    /// </summary>
    public async Task<ApiResponse> GetPaymentPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllPaymentPoliciesForeBayUserIdAndSiteIdAsync(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, includeCounts).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Fetches one payment policy by its policy id.
    /// </summary>
    public async Task<ApiResponse> GetPaymentPolicy(string eBayUserId, string eBaySiteId, string policyId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetPaymentPolicyByPolicyId(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, policyId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Policy writes keep no activity log. Both ids and the environment go to the service, and the
    /// final argument is null.
    /// </summary>
    public async Task<ApiResponse> CreatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreatePaymentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same arguments as the create call, for an update.
    /// </summary>
    public async Task<ApiResponse> UpdatePaymentPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLPaymentPolicy policy)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdatePaymentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes a payment policy, identified by user, site and policy id.
    /// </summary>
    public async Task<ApiResponse> DeletePaymentPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeletePaymentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, eBayUserId, eBaySiteId, policyId, runTimeEnvironment).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> UploadImage(UploadFileRequest request)
    {
        try
        {
            // Sends the upload request to the image upload; the service's result becomes Data.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UploadImage(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetSasUrlForPicturesContainer()
    {
        try
        {
            // Asks the service for a SAS URL for the customer's pictures container.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GenerateBlobContainerSasUrlAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Logged as RefreshBusinessPolicies without an employee id; the queue information returned
    /// becomes Data.
    /// </summary>
    public async Task<ApiResponse> RefreshPolicies(RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshBusinessPolicies, SharedAppState.CustomerId!);
            var queueInfo = await SharedAppState.WLSharedApiService.RefreshBusinessPoliciesAsync(SharedAppState.CustomerId!, runTimeEnvironment, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(queueInfo);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> OptInToBusinessPolicies(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        ActivityLog? activityLog = null;
        try
        {
            // Logged as OptInToBusinessPolicies with no inputs recorded; the opt-in call yields no
            // value.
            activityLog = new ActivityLog(ActivityTypeEnum.OptInToBusinessPolicies, SharedAppState.CustomerId!);
            await SharedAppState.WLSharedApiService.OptInToBusinessPolicies(SharedAppState.CustomerId!, eBayUserId, runTimeEnvironment).ConfigureAwait(false);
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reads the customer's preferences.
    /// </summary>
    public async Task<ApiResponse> GetPreferences()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetPreferencesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Updates preferences, passing the employee id; unlogged.
    /// </summary>
    public async Task<ApiResponse> UpdatePreferences(PreferencesRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdatePreferencesAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The whole log object goes to the service. Success is judged by
    /// eBayAPIManagerType.IsSuccessful on the response, so an unsuccessful eBay answer is still
    /// returned as a 200 but logged as failed.
    /// </summary>
    public async Task<ApiResponse> FindProducts(FindProductsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.FindProducts, SharedAppState.CustomerId!);
            var response = await SharedAppState.WLSharedApiService.FindProducts(SharedAppState.CustomerId!, request, activityLog).ConfigureAwait(false);
            activityLog.IsSuccessful = eBayAPIManagerType.IsSuccessful(response);
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Returns eBay's return policy for a site.
    /// </summary>
    public async Task<ApiResponse> GeteBayReturnPolicyForSite(string site)
    {
        try
        {
            var response = await SharedAppState.WLSharedApiService.GeteBayReturnPolicyForSite(SharedAppState.CustomerId!, site).ConfigureAwait(false);
            return CreateOkResponse(response);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Lists the seller's return policies; includeCounts is passed through.
    /// </summary>
    public async Task<ApiResponse> GetReturnPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetReturnPoliciesForSiteIdAndeBayUserIdAsync(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, includeCounts).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Fetches one return policy by its policy id.
    /// </summary>
    public async Task<ApiResponse> GetReturnPolicy(string eBayUserId, string eBaySiteId, string policyId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetReturnPolicyByPolicyId(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, policyId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same unlogged pattern as CreatePaymentPolicy, for return policies.
    /// </summary>
    public async Task<ApiResponse> CreateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateReturnPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Same arguments as the create call, for an update.
    /// </summary>
    public async Task<ApiResponse> UpdateReturnPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLReturnPolicy policy)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateReturnPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Deletes a return policy, identified by user, site and policy id.
    /// </summary>
    public async Task<ApiResponse> DeleteReturnPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteReturnPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, eBayUserId, eBaySiteId, policyId, runTimeEnvironment).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);

        }
    }

    /// <summary>
    /// The whole request is logged under the key "SalesReportRequest" rather than "request". The
    /// generation call yields no value.
    /// </summary>
    public async Task<ApiResponse> GenerateSalesReport(SalesReportRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.GenerateSalesReport, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("SalesReportRequest", request);
            await SharedAppState.WLSharedApiService.GenerateSalesReportAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Logs each filter separately, as GetConsignorReport does, and returns the export result as
    /// Data.
    /// </summary>
    public async Task<ApiResponse> ExportSalesReport(SalesReportRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ExportSalesReport, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("startDate", request.StartDate!);
            activityLog.InputData.Add("endDate", request.EndDate!);
            activityLog.InputData.Add("eBayUserId", request.SelectedAccount!);
            activityLog.InputData.Add("consignorId", request.SelectedConsignorId!);
            activityLog.InputData.Add("onlyPaidConsignors", request.OnlyPaidConsignors!);
            var result = await SharedAppState.WLSharedApiService.ExportSalesReportAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request.StartDate, request.EndDate, request.SelectedAccount, request.SelectedConsignorId, request.OnlyPaidConsignors).ConfigureAwait(false);
            return CreateOkResponse(result);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// The service returns a complete ApiResponse, which is passed back as is rather than wrapped
    /// by CreateOkResponse.
    /// </summary>
    public async Task<ApiResponse> GetSalesReport(SalesReportRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ViewSalesReport, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("startDate", request.StartDate!);
            activityLog.InputData.Add("endDate", request.EndDate!);
            activityLog.InputData.Add("eBayUserId", request.SelectedAccount!);
            activityLog.InputData.Add("consignorId", request.SelectedConsignorId!);
            activityLog.InputData.Add("onlyPaidConsignors", request.OnlyPaidConsignors!);
            return await SharedAppState.WLSharedApiService.GetSalesReportAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, request.StartDate, request.EndDate, request.SelectedAccount, request.SelectedConsignorId, request.OnlyPaidConsignors).ConfigureAwait(false);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Returns all fees for one eBay item id.
    /// </summary>
    public async Task<ApiResponse> GetAllFeesForItem(string eBayItemId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllFeesForItemId(SharedAppState.CustomerId!, eBayItemId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Uses string order line item ids and AllSelected rather than ProcessAllEligible. Logged
    /// without an employee id.
    /// </summary>
    public async Task<ApiResponse> AddTransactionsToFolderAsync(List<string> objIds, long folderId, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            var request = new AddTransactionsToFolderRequest { FolderId = folderId, OrderLineItemIds = objIds, AllSelected = allSelected, Query = query };
            activityLog = new ActivityLog(ActivityTypeEnum.AddTransactionsToFolder, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.AddTransactionsToFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> GetTransactions(ShowSalesRequest request)
    {
        try
        {
            // The service builds the response, and it is returned unchanged; the boolean argument
            // is passed as false.
            return await SharedAppState.WLSharedApiService.GetTransactionsAsync(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, false, request).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The queue messages the service returns become Data.
    /// </summary>
    public async Task<ApiResponse> ImportOrders(ImportOrdersRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ImportOrdersForUser, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            var queueMsgs = await SharedAppState.WLSharedApiService.ImportOrdersAsync(SharedAppState.CustomerId!, request, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(queueMsgs);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Wraps the grid selection into a RefreshSalesRequest, logged under the key "req".
    /// </summary>
    public async Task<ApiResponse> RefreshOrders(RunTimeEnvironmentEnum runTimeEnvironment, List<string> orderIds, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            var req = new RefreshSalesRequest { OrderIds = orderIds, RunTimeEnvironment = runTimeEnvironment, ProcessAllEligible = allSelected, Query = query };
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshOrdersForUser, SharedAppState.CustomerId!);
            activityLog.InputData.Add("req", req);
            await SharedAppState.WLSharedApiService.RefreshOrdersAsync(SharedAppState.CustomerId!, req, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// One method handles both directions: toArchive sets IsArchived, so false unarchives. The
    /// activity type is ArchiveOrders either way.
    /// </summary>
    public async Task<ApiResponse> ArchiveOrders(List<string> orderIds, bool allSelected, string query, bool toArchive)
    {
        ActivityLog? activityLog = null;
        try
        {
            var req = new ArchiveOrdersRequest { OrderIds = orderIds, ProcessAllEligible = allSelected, Query = query , IsArchived = toArchive};
            activityLog = new ActivityLog(ActivityTypeEnum.ArchiveOrders, SharedAppState.CustomerId!);
            activityLog.InputData.Add("req", req);
            await SharedAppState.WLSharedApiService.ArchiveOrders(SharedAppState.CustomerId!, req).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The payment method text is logged under the key "BuyerPaymentMethodCodeType"; the amount is
    /// logged as the decimal value.
    /// </summary>
    public async Task<ApiResponse> MarkOrderAsPaid(RunTimeEnvironmentEnum runTimeEnvironment, string orderId, decimal amountPaid, string paymentMethod)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.MarkOrderAsPaid, SharedAppState.CustomerId!);
            activityLog.InputData.Add("BuyerPaymentMethodCodeType", paymentMethod);
            activityLog.InputData.Add("orderId", orderId);
            activityLog.InputData.Add("amountPaid", amountPaid);
            await SharedAppState.WLSharedApiService.MarkOrderAsPaid(SharedAppState.CustomerId!, runTimeEnvironment, orderId, amountPaid, paymentMethod, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Logs the order id and the shipped date before marking the order as shipped.
    /// </summary>
    public async Task<ApiResponse> MarkOrderAsShipped(RunTimeEnvironmentEnum runTimeEnvironment, string orderId, DateTime dateShipped)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.MarkOrderAsShipped, SharedAppState.CustomerId!);
            activityLog.InputData.Add("orderId", orderId);
            activityLog.InputData.Add("dateShipped", dateShipped);
            await SharedAppState.WLSharedApiService.MarkOrderAsShipped(SharedAppState.CustomerId!, runTimeEnvironment, orderId, dateShipped, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns the search fields for the transaction view.
    /// </summary>
    public async Task<ApiResponse> GetSearchFieldsForTransactionView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSearchPropertiesForTransactionViewAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the sort fields for the transaction view.
    /// </summary>
    public async Task<ApiResponse> GetSortFieldsForTransactionView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSortPropertiesForTransactionViewAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// The tracking numbers and carriers are logged as comma-joined text, each only when its list
    /// is non-null. For example, numbers "A1" and "B2" are logged as "A1,B2".
    /// </summary>
    public async Task<ApiResponse> UpdateTrackingInfo(string orderLineItemId, TrackingInfoRequest trackingInfoRequest)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateTrackingInfo, SharedAppState.CustomerId!);
            activityLog.InputData.Add("orderLineItemId", orderLineItemId);
            if (trackingInfoRequest.TrackingNumbers != null)
            {
                activityLog.InputData.Add("TrackingNumbers", string.Join(",", trackingInfoRequest.TrackingNumbers));
            }
            if (trackingInfoRequest.ShippingCarriers != null)
            {
                activityLog.InputData.Add("ShippingCarriers", string.Join(",", trackingInfoRequest.ShippingCarriers));
            }
            await SharedAppState.WLSharedApiService.UpdateTrackingInfo(SharedAppState.CustomerId!, orderLineItemId, trackingInfoRequest, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Shares the ExportToExcel activity type with the listing export, with no employee id. The
    /// export request's type selects the transaction overload.
    /// </summary>
    public async Task<ApiResponse> ExportTransactions(ExportTransactionsRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ExportToExcel, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            var transactionIds = await SharedAppState.WLSharedApiService.ExportToExcelAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(transactionIds);

        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> GetAllTransactionsForItem(string eBayItemId)
    {
        try
        {
            // Wraps the single id in a one-item list, because the service looks transactions up by
            // a list of item ids.
            var listOfItemIds = new List<string> { eBayItemId };
            return await SharedAppState.WLSharedApiService.GetTransactionsByItemIds(SharedAppState.CustomerId!, listOfItemIds).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllTransactionsForOrder(string orderId)
    {
        try
        {
            // The service builds the full response for the order, and it is returned as is.
            return await SharedAppState.WLSharedApiService.GetOrderDetails(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, orderId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GeneratePickTicket()
    {
        ActivityLog? activityLog = null;
        try
        {
            // Logged as CreatePickList; the generation yields no value.
            activityLog = new ActivityLog(ActivityTypeEnum.CreatePickList, SharedAppState.CustomerId!);
            await SharedAppState.WLSharedApiService.GeneratePickListAsync(SharedAppState.CustomerId!, activityLog.id).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        } 
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Shared by the generate and regenerate entry points; regenerate is passed through to the
    /// service. Order ids are logged as comma-joined text only when present.
    /// </summary>
    private async Task<ApiResponse> GenerateInvoices(GenerateInvoicesRequest req, bool regenerate)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.GenerateInvoices, SharedAppState.CustomerId!);
            if (req.OrderIds is not null)
            {
                activityLog.InputData.Add("OrderIds", string.Join(",", req.OrderIds));
            }

            var res = await SharedAppState.WLSharedApiService.GenerateInvoicesAsync(SharedAppState.CustomerId!, req, regenerate).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(res);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public Task<ApiResponse> GenerateInvoices(GenerateInvoicesRequest req)
    {
        // First-time generation: regenerate is false.
        return GenerateInvoices(req, false);
    }

    public Task<ApiResponse> ReGenerateInvoices(GenerateInvoicesRequest req)
    {
        // Same path with regenerate set to true.
        return GenerateInvoices(req, true);
    }

    /// <summary>
    /// The whole log object goes to the service alongside the request, which is also recorded as
    /// input.
    /// </summary>
    public async Task<ApiResponse> LeaveFeedback(LeaveFeedbackRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.LeaveFeedback, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.LeaveFeedback(SharedAppState.CustomerId!, request, activityLog).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    public async Task<ApiResponse> RemoveTransactionsFromFolder(List<string> objIds, long folderId, bool allSelected, string query)
    {
        ActivityLog? activityLog = null;
        try
        {
            // Mirrors AddTransactionsToFolderAsync with the removal request type.
            var request = new RemoveTransactionsFromFolderRequest { FolderId = folderId, OrderLineItemIds = objIds, AllSelected = allSelected, Query = query };
            activityLog = new ActivityLog(ActivityTypeEnum.RemoveTransactionsFromFolder, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            await SharedAppState.WLSharedApiService.RemoveTransactionsFromFolderAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Both costs are logged as decimals along with the order id.
    /// </summary>
    public async Task<ApiResponse> UpdateActualCostsForOrder(string orderId, decimal actualShippingCost, decimal actualHandlingCost)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateActualCosts, SharedAppState.CustomerId!);
            activityLog.InputData.Add("orderId", orderId);
            activityLog.InputData.Add("actualShippingCost", actualShippingCost);
            activityLog.InputData.Add("actualHandlingCost", actualHandlingCost);
            await SharedAppState.WLSharedApiService.UpdateActualCosts(SharedAppState.CustomerId!, orderId, actualShippingCost, actualHandlingCost).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The service returns a complete ApiResponse, and it is returned unwrapped after the log is
    /// marked successful.
    /// </summary>
    public async Task<ApiResponse> GetSalesTaxReport(SalesReportRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ViewSalesTaxReport, SharedAppState.CustomerId!);
            activityLog.InputData.Add("startDate", request.StartDate!);
            activityLog.InputData.Add("endDate", request.EndDate!);
            var response = await SharedAppState.WLSharedApiService.GetSalesTaxReportAsync(SharedAppState.CustomerId!, request.StartDate, request.EndDate).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return response;
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }

    }

    public async Task<ApiResponse> GetAllRateTables(string eBayUserId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        try
        {
            // Returns all rate tables for the eBay user and environment, passing both ids.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllRateTables(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, eBayUserId, runTimeEnvironment).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllShipToLocations(string site)
    {
        try
        {
            // Returns the ship-to locations for a site.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllShipToLocations(SharedAppState.CustomerId!, site).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllLocationsToExclude(string site)
    {
        try
        {
            // Returns the locations that can be excluded from shipping for a site.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllExcludeShipToLocationsAsync(SharedAppState.CustomerId!, site).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllPackageTypes()
    {
        try
        {
            // Returns the shipping package types.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllShippingPackageTypesAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetDomesticHandlingTimes(string siteId)
    {
        try
        {
            // Returns the domestic handling times for a site.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllDomesticHandlingTimesBySiteId(SharedAppState.CustomerId!, siteId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetShippingPoliciesForSeller(string eBayUserId, string eBaySiteId, bool includeCounts)
    {
        try
        {
            // The service names these fulfillment policies; the desktop interface calls them
            // shipping policies.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetFulfillmentPoliciesForeBayUserIdAndSiteIdAsync(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, includeCounts).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetShippingPolicy(string eBayUserId, string eBaySiteId, string policyId)
    {
        try
        {
            // Fetches one fulfillment policy by its policy id.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetFulfillmentPolicyByPolicyId(SharedAppState.CustomerId!, eBayUserId, eBaySiteId, policyId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> CreateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy)
    {
        try
        {
            // Same unlogged pattern as the payment and return policy writes.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateFulfillmentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> UpdateShippingPolicy(RunTimeEnvironmentEnum runTimeEnvironment, WLFulfillmentPolicy policy)
    {
        try
        {
            // Same arguments as the create call, for an update.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateFulfillmentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, runTimeEnvironment, policy, null).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> DeleteShippingPolicy(string eBayUserId, string eBaySiteId, string policyId, RunTimeEnvironmentEnum runTimeEnvironment)
    {
        try
        {
            // Deletes a fulfillment policy, identified by user, site and policy id.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteFulfillmentPolicy(SharedAppState.CustomerId!, SharedAppState.EmployeeCustomerId!, eBayUserId, eBaySiteId, policyId, runTimeEnvironment).ConfigureAwait(false));

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllDomesticShippingServicesForSite(string site)
    {
        try
        {
            // The domestic list is requested with true; the international method below passes
            // false to the same service call.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllShippingServicesForSite(SharedAppState.CustomerId!, site, true).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetAllIntlShippingServicesForSite(string site)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllShippingServicesForSite(SharedAppState.CustomerId!, site, false).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Logged as ImportShopifyProducts with no inputs recorded; the import yields no value.
    /// </summary>
    public async Task<ApiResponse> ImportShopifyProducts()
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.ImportShopifyProducts, SharedAppState.CustomerId!);
            await SharedAppState.WLSharedApiService.ImportShopifyProductsAsync(SharedAppState.CustomerId!).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);

        }
    }

    /// <summary>
    /// Logs the request, then returns the publish results as Data.
    /// </summary>
    public async Task<ApiResponse> PublishShopifyProduct(PublishShopifyProductsRequest req)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.PublishShopifyProduct, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", req);
            var results = await SharedAppState.WLSharedApiService.PublishShopifyProduct(SharedAppState.CustomerId!, req).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(results);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Logs the request, then returns the results of sending it to Shopify as Data.
    /// </summary>
    public async Task<ApiResponse> SendToShopify(SendToShopifyRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.SendToShopify, SharedAppState.CustomerId!);
            activityLog.InputData.Add("request", request);
            var results = await SharedAppState.WLSharedApiService.SendToShopifyAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;
            return CreateOkResponse(results);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Returns the sort fields for the Shopify products view.
    /// </summary>
    public async Task<ApiResponse> GetListOfSortFieldsForShopifyView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSortPropertiesForShopifyProductsViewAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns the search fields for the Shopify view.
    /// </summary>
    public async Task<ApiResponse> GetSearchFieldsForShopifyView()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetListOfAvailableSearchPropertiesForShopifyViewAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Builds the Shopify OAuth URL for linking a store.
    /// </summary>
    public async Task<ApiResponse> GetShopifyOAuthUrl(LinkShopifyStoreRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetShopifyOAuthUrl(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Returns one Shopify product by its product id.
    /// </summary>
    public async Task<ApiResponse> GetShopifyProductByProductId(string shopifyProductId)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetShopifyProductByIdAsync(SharedAppState.CustomerId!, shopifyProductId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Obtains a Shopify store access token for the request.
    /// </summary>
    public async Task<ApiResponse> GetShopifyStoreAccessToken(GetShopifyStoreAccessTokenRequest request)
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetShopifyAccessToken(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Lists the linked Shopify stores; the second argument is null.
    /// </summary>
    public async Task<ApiResponse> GetShopifyStores()
    {
        try
        {
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetShopifyStoresAsync(SharedAppState.CustomerId!, null).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> ShowShopifyProducts(ShowShopifyProductsRequest request)
    {
        try
        {
            // The service builds the response, and it is returned unchanged.
            return await SharedAppState.WLSharedApiService.GetAllShopifyProductsAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> UpdateShopifyProductPictures(UpdateShopifyProductPicturesRequest request)
    {
        ActivityLog? activityLog = null;
        try
        {
            // The request is not recorded in the log's inputs, unlike the other Shopify writes.
            activityLog = new ActivityLog(ActivityTypeEnum.UpdateShopifyProductPictures, SharedAppState.CustomerId!);
            await SharedAppState.WLSharedApiService.UpdateShopifyProductPicturesAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            activityLog.IsSuccessful = true;

            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog);
        }
    }

    /// <summary>
    /// Unlinks the store by name; unlogged, returning a 200 with null Data.
    /// </summary>
    public async Task<ApiResponse> DeLinkShopifyStore(string storeName)
    {
        try
        {
            await SharedAppState.WLSharedApiService.DeleteShopifyStoreAsync(SharedAppState.CustomerId!, storeName).ConfigureAwait(false);
            return CreateOkResponse(null!);
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// Staff accounts are managed entirely through the web API with the stored token.
    /// </summary>
    public Task<ApiResponse> GetStaffAccounts()
    {
        return WLWebApiClient.GetAsync("/Customer/StaffAccounts", _token);
    }

    public Task<ApiResponse> CreateStaffAccount(CreateStaffAccountRequest request)
    {
        return WLWebApiClient.CreateAsync("/Customer/StaffAccounts", request, _token);
    }

    public Task<ApiResponse> UpdateStaffAccount(string customerId, UpdateStaffAccountRequest request)
    {
        // The staff customer id is placed straight into the route path.
        return WLWebApiClient.UpdateAsync($"/Customer/StaffAccounts/{customerId}", request, _token);
    }

    public Task<ApiResponse> DeleteStaffAccount(string customerId)
    {
        // Sends a null body to the delete route.
        return WLWebApiClient.DeleteAsync($"/Customer/StaffAccounts/{customerId}", null, _token);
    }

    public async Task<ApiResponse> GetStorageLocations()
    {
        try
        {
            // Returns the customer's storage locations.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllStorageLocationsAsync(SharedAppState.CustomerId!).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> CreateStorageLocation(StorageLocationRequest request)
    {
        try
        {
            // Creates a storage location from the request.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.CreateStorageLocationAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> UpdateStorageLocation(long locationId, StorageLocationRequest request)
    {
        try
        {
            // Passes the request to the service's update call.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.UpdateStorageLocationAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> DeleteStorageLocation(long locationId, StorageLocationRequest request)
    {
        try
        {
            // Deletes the storage location by locationId.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteStorageLocationAsync(SharedAppState.CustomerId!, locationId).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> RefreshThemes(string eBaySiteId)
    {
        ActivityLog? activityLog = null;
        try
        {
            activityLog = new ActivityLog(ActivityTypeEnum.RefreshThemes, SharedAppState.CustomerId!)
            { EmployeeCustomerId = SharedAppState.EmployeeCustomerId! };
            activityLog.InputData.Add("eBaySiteId", eBaySiteId);
            // Only the site id and the log id go to the service.
            var queueMsg = await SharedAppState.WLSharedApiService.RefresheBayThemesAndDesigns(eBaySiteId, activityLog.id).ConfigureAwait(false);
            // The returned queue message is stamped with this log's id before it is returned, so
            // the client can link the message to the log entry.
            queueMsg.ActivityLogId = activityLog.id;
            activityLog.IsSuccessful = true;
            return CreateOkResponse(queueMsg);
        }
        catch (Exception ex)
        {
            activityLog?.Errors.Add(ex.Message);
            return HandleException(ex);
        }
        finally
        {
            await Db.SaveActivityLog(activityLog).ConfigureAwait(false);
        }
    }
    public async Task<ApiResponse> GetLayoutDetails(ViewTypeEnum viewType, string viewName, bool isSystem)
    {
        try
        {
            // Fetches one layout by view type, name and the system flag.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetViewDetailsAsync(SharedAppState.CustomerId!, viewType, viewName, isSystem).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> GetListOfLayoutsForViewType(ViewTypeEnum viewType)
    {
        try
        {
            // Lists all layouts of a view type; the third argument is null.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.GetAllViewsForViewTypeAsync(SharedAppState.CustomerId!, viewType, null).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }

    }

    public Task<ApiResponse> GetListOfLayoutsForListingView()
    {
        // Listing view variant of the layout lookup.
        return GetListOfLayoutsForViewType(ViewTypeEnum.ListingView);
    }

    public Task<ApiResponse> GetLayoutsForListingTemplateView()
    {
        // Listing-template view variant.
        return GetListOfLayoutsForViewType(ViewTypeEnum.ListingTemplateView);
    }

    public Task<ApiResponse> GetLayoutsForTransactionView()
    {
        // Transaction view variant.
        return GetListOfLayoutsForViewType(ViewTypeEnum.TransactionView);
    }

    public Task<ApiResponse> GetListOfLayoutsForShopifyView()
    {
        // Shopify view variant.
        return GetListOfLayoutsForViewType(ViewTypeEnum.ShopifyProductsView);
    }

    /// <summary>
    /// Only the listing, listing-template and transaction views have column lists here. Any other
    /// view type, such as ShopifyProductsView, gets an empty list as a 200 rather than an error.
    /// </summary>
    public async Task<ApiResponse> GetListOfLayoutColumnsForViewType(ViewTypeEnum viewType)
    {
        try
        {
            var columnProps = new List<ColumnProperty>();
            if (viewType == ViewTypeEnum.ListingView)
            {
                // The two listing variants share one service call; its last boolean separates
                // listings (false) from templates (true).
                columnProps = await SharedAppState.WLSharedApiService.GetListOfAvailablePropertiesForListingViewAsync(SharedAppState.CustomerId!, false, false);
            }
            else if(viewType == ViewTypeEnum.ListingTemplateView)
            {
                columnProps = await SharedAppState.WLSharedApiService.GetListOfAvailablePropertiesForListingViewAsync(SharedAppState.CustomerId!, false, true);
            }
            else if (viewType == ViewTypeEnum.TransactionView)
            {
                columnProps = await SharedAppState.WLSharedApiService.GetListOfAvailablePropertiesForTransactionViewAsync(SharedAppState.CustomerId!, false);
            }
            return CreateOkResponse(columnProps);

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    /// <summary>
    /// createNew chooses between creating a view and updating an existing one. An update is
    /// addressed by the view type and name taken from the request itself.
    /// </summary>
    public async Task<ApiResponse> SaveLayout(ViewRequest request, bool createNew)
    {
        try
        {
            ViewResponse viewResponse;
            if (createNew)
            {
                viewResponse = await SharedAppState.WLSharedApiService.CreateViewAsync(SharedAppState.CustomerId!, request).ConfigureAwait(false);
            }
            else
            {
                viewResponse = await SharedAppState.WLSharedApiService.UpdateViewAsync(SharedAppState.CustomerId!, request.ViewType, request.ViewName, request).ConfigureAwait(false);
            }
            return CreateOkResponse(viewResponse);

        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }

    public async Task<ApiResponse> DeleteLayout(string viewType, string viewName)
    {
        try
        {
            // The view type arrives as text. Enum.Parse is case-sensitive, so "ListingView" parses
            // but "listingview" throws ArgumentException, which HandleException turns into a 400.
            return CreateOkResponse(await SharedAppState.WLSharedApiService.DeleteViewAsync(SharedAppState.CustomerId!, Enum.Parse<ViewTypeEnum>(viewType), viewName).ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return HandleException(ex);
        }
    }
}
