// Stand-in, on this machine only, for the vendor's web API (Endpoints:ApiEndpoint): every route that the
// desktop's own code calls through WLWebApiClient: sign-up, sign-in, the customer and its profile, password change and reset,
// contact us, the subscription lists, their refresh, cancellation and trial end, payments received, staff accounts,
// the latest version (the releases table of the MySQL database, MySqlConnectionString), the sales report and the
// consignor statement and export. Each route hands on to the library's WLSharedApiServices over a MongoDB database of its own, so every
// check of the library (password, account status, subscription level, trial) applies. No support password is set, and it
// takes no payment: creating a subscription is always refused, so every customer stays unpaid.
// Tokens are kept in memory from sign-in until the stand-in stops, and reset codes until used. Other routes answer 501.
using System.Collections.Concurrent;
using System.Net;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.MongoDb;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Exceptions;
using DordaNix.Library.MySqlDb;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using WLWebApp.Resources;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration["MySqlConnectionString"] ??= "Server=127.0.0.1;Port=3306;Database=wldesktop;Uid=wldesktop";
builder.Configuration["StorageConnectionString"] ??= "UseDevelopmentStorage=true";
builder.Configuration["TokenSigningKey"] ??= "<TOKEN_SIGNING_KEY_PLACEHOLDER_AT_LEAST_32_BYTES>";
var services = builder.Services;
services.AddLocalization();
services.AddSingleton<IStringLocalizer<LocalizedMessages>, StringLocalizer<LocalizedMessages>>();
services.AddSingleton<IDbManager>(sp => new MongoDbManager(builder.Configuration["MongoConnectionString"] ?? "mongodb://localhost:27017/",
    builder.Configuration["MongoDatabaseName"] ?? "WebApiStandIn", sp.GetRequiredService<IStringLocalizer<LocalizedMessages>>(),
    ApiCredentials.FromConfig(builder.Configuration), true, sp.GetRequiredService<ILoggerFactory>()));
services.AddSingleton<ListingManager>();
services.AddSingleton<Api>();
services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
var app = builder.Build();

// token -> (owner's customer id, signed-in customer's own id)
var sessions = new ConcurrentDictionary<string, (string CustomerId, string EmployeeCustomerId)>();
// e-mail address -> the password reset code last mailed to it; the code and the new password go only by mail
var resetCodes = new ConcurrentDictionary<string, string>();
IWLSharedApiServices Shared(HttpRequest http) => http.HttpContext.RequestServices.GetRequiredService<IWLSharedApiServices>();

app.MapPost("/Customer/Login", (HttpRequest http, LoginRequest request) => Answer(async () =>
{
    var login = await Shared(http).LoginAsync(request, null!);
    sessions[login.LoginResponse.Token] = (login.CustomerId, login.EmployeeCustomerId);
    return login.LoginResponse;
}));
app.MapPost("/Customer", (HttpRequest http, RegisterRequest request) => Answer(async () =>
{
    if (!request.IsDesktop)
    {
        throw new InvalidInputDataException("The stand-in signs up desktop customers only");
    }
    var (checkoutPageUrl, customerId) = await Shared(http).CreateDesktopAppCustomer(request);
    return new RegisterResponse { CustomerId = customerId, EmailAddress = request.EmailAddress, PayPalCheckoutPageUrl = checkoutPageUrl };
}));
app.MapGet("/Customer", (HttpRequest http) => Answer(async () =>
    (await Shared(http).GetCustomerById(Session(http).EmployeeCustomerId, true)).customer));
app.MapPost("/Customer/Desktop/ChangePassword", (HttpRequest http, ChangePasswordRequest request) => Answer(() =>
    Shared(http).ChangePasswordForDesktopUserAsync(Session(http).EmployeeCustomerId, null!, request)));
app.MapGet("/Customer/StripeSubscriptions", (HttpRequest http, IDbManager db) => Answer(async () =>
    await Shared(http).GetAllStripeSubscriptionsForCustomerAsync(await db.GetDesktopCustomerById(Session(http).CustomerId))));
app.MapGet("/Customer/PayPalSubscriptions", (HttpRequest http) => Answer(() =>
    Shared(http).GetAllPaypalSubscriptionsForCustomerAsync(Session(http).CustomerId)));
app.MapPut("/Customer/StripeSubscriptions/Refresh", (HttpRequest http) => Answer(async () =>
{
    await Shared(http).RefreshStripeSubscriptions(Session(http).CustomerId, true);
    return true;
}));
app.MapGet("/Customer/PaymentsReceived", (HttpRequest http) => Answer(() =>
    Shared(http).GetAllPaymentsReceivedFromCustomerAsync(Session(http).CustomerId, true, null!)));
app.MapGet("/Customer/StaffAccounts", (HttpRequest http) => Answer(() =>
    Shared(http).GetAllStaffAccountsAsync(Session(http).CustomerId, true)));
app.MapPost("/Customer/StaffAccounts", (HttpRequest http, CreateStaffAccountRequest request) => Answer(() =>
    Shared(http).CreateStaffAccountAsync(Session(http).CustomerId, request)));
app.MapPut("/Customer/StaffAccounts/{staffCustomerId}", (HttpRequest http, string staffCustomerId, UpdateStaffAccountRequest request) => Answer(() =>
    Shared(http).UpdateStaffAccountAsync(Session(http).CustomerId, staffCustomerId, request, true)));
app.MapDelete("/Customer/StaffAccounts/{staffCustomerId}", (HttpRequest http, string staffCustomerId) => Answer(() =>
    Shared(http).DeleteStaffAccountAsync(Session(http).CustomerId, staffCustomerId, true)));
app.MapPost("/Customer/Subscription", () => Answer<object>(() =>
    throw new InvalidInputDataException("Payments are not taken here: the subscription was not created")));
app.MapPut("/Customer/Subscription", (HttpRequest http, SubscriptionCancellationRequest request) => Answer(async () =>
{
    await Shared(http).CancelStripeSubscription(Session(http).CustomerId, request);
    return true;
}));
app.MapPut("/Customer/Subscription/EndTrial", (HttpRequest http, EndTrialRequest request) => Answer(async () =>
{
    await Shared(http).EndTrialForStripeSubscription(Session(http).CustomerId, request);
    return true;
}));
app.MapPut("/Customer/ResetPasswordOTP", (HttpRequest http, ResetPasswordOTPRequest request) => Answer(async () =>
{
    var sent = await Shared(http).SendOtpForPasswordResetAsync(request.EmailAddress, true);
    resetCodes[request.EmailAddress] = sent.Otp;
    return new ResetPasswordOTPResponse { CustomerId = sent.CustomerId };
}));
app.MapPost("/Customer/Desktop/ResetPassword", (HttpRequest http, ResetPasswordRequest request) => Answer(async () =>
{
    if (!resetCodes.TryRemove(KeyValuePair.Create(request.EmailAddress, request.Otp)))
    {
        throw new InvalidInputDataException("OTP entered is incorrect");
    }
    var reset = await Shared(http).ResetPasswordForDesktopUserAsync(request.EmailAddress, null!, request.IsDesktop);
    return new ResetPasswordResponse { CustomerId = reset.CustomerId, Message = reset.Message };
}));
app.MapPut("/Customer", (HttpRequest http, UpdateCustomerRequest request) => Answer(() =>
    Shared(http).UpdateDesktopCustomerAsync(Session(http).EmployeeCustomerId, request)));
app.MapPost("/Customer/ContactUs", (HttpRequest http, ContactUsRequest request) => Answer(() =>
    Shared(http).SendEmailToSupport(Session(http).CustomerId, request)));
// The latest release, read with MySqlDbManager's own query of the releases table.
app.MapGet("/Customer/Desktop/LatestVersionInfo", (IConfiguration configuration) => Answer(async () =>
{
    var releases = await new MySqlDbManager(configuration["MySqlConnectionString"]!).ExecuteSelectSQLAsync("SELECT * FROM RELEASES ORDER BY ReleaseDate DESC LIMIT 1");
    return releases.Rows.Count == 0 ? null : new WLVersionInfo
    {
        MajorVersion = (short)releases.Rows[0]["MajorVersion"],
        MinorVersion = (short)releases.Rows[0]["MinorVersion"],
        BuildVersion = (short)releases.Rows[0]["BuildVersion"],
    };
}));
app.MapPost("/Customer/SalesReport", (HttpRequest http, IDbManager db, DateTime? startDate, DateTime? endDate) => Answer(async () =>
{
    var activityLog = new ActivityLog(ActivityTypeEnum.GenerateSalesReport, Session(http).CustomerId) { EmployeeCustomerId = Session(http).EmployeeCustomerId };
    await Shared(http).GenerateSalesReportAsync(Session(http).CustomerId, new SalesReportRequest { StartDate = startDate, EndDate = endDate }, activityLog.id);
    activityLog.IsSuccessful = true;
    await db.SaveActivityLog(activityLog);
    return "The sales report is being generated; an e-mail is sent when it is ready";
}));
app.MapPut("/Customer/ConsignorReport/GenerateStatement", (HttpRequest http, SalesReportRequest request) => Answer(() =>
    Shared(http).GenerateConsignorStatement(Session(http).CustomerId, Session(http).EmployeeCustomerId, request)));
app.MapGet("/Customer/ConsignorReport/ExportToExcel", (HttpRequest http, DateTime? startDate, DateTime? endDate, string? eBayUserId, long? consignorId, bool? onlyPaidConsignors) => Answer(() =>
    Shared(http).ExportConsignorReportToExcelAsync(Session(http).CustomerId, Session(http).EmployeeCustomerId, startDate, endDate, eBayUserId, consignorId, onlyPaidConsignors)));
app.MapFallback((HttpRequest http) => Failure(HttpStatusCode.NotImplemented, $"{http.Path} is not served by the web API stand-in"));
app.Run();

(string CustomerId, string EmployeeCustomerId) Session(HttpRequest http)
{
    string token = http.Headers.Authorization.ToString().Replace("Bearer ", "");
    return sessions.TryGetValue(token, out var session) ? session : throw new UnauthorizedAccessException();
}

// Errors in the shape ApiHelperDesktop.HandleException gives them.
static async Task<IResult> Answer<T>(Func<Task<T>> call)
{
    try
    {
        return Respond(new ApiResponse { StatusCode = (int)HttpStatusCode.OK, Data = await call() });
    }
    catch (UnauthorizedAccessException)
    {
        return Results.Unauthorized();
    }
    catch (Exception ex)
    {
        return Failure(ex is ArgumentException or InvalidInputDataException or InvalidDataException or NotFoundException ? HttpStatusCode.BadRequest : HttpStatusCode.InternalServerError, ex.Message);
    }
}

static IResult Failure(HttpStatusCode status, string message)
{
    var response = new ApiResponse { StatusCode = (int)status };
    response.Errors.Add(status.ToString(), [message]);
    return Respond(response);
}

static IResult Respond(ApiResponse response) =>
    Results.Content(JsonConvert.SerializeObject(response), "application/json", statusCode: response.StatusCode);
