using System.Net;
using System.Text.Json;
using DordaNix.Library;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using DordaNix.Library.Types;
using System.Net.Http.Json;
using Xunit;
using Microsoft.Extensions.DependencyInjection;

namespace WLDesktop.Tests;

/// <summary>
/// Reaches the eBay stand-in (stubs/ebay) that stubs/azure/start.sh starts, at the real eBay hosts (pointed at it
/// by /etc/hosts, so these tests run where start.sh ran: .ci/run, or a helper's network namespace). The program's
/// application keys are the stand-in values of the Key Vault stand-in's secrets.json; a test plays the browser's
/// part of the eBay sign-in (the consent form) and the buyer's (the stand-in's buyer routes).
/// </summary>
public static class EbayStandIn
{
    private static readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });

    /// <summary>Sets the stand-in application keys on the credentials the program's classes share (ApiCredentials.FromConfig).</summary>
    public static ApiCredentials UseStandInKeys()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "stubs", "azure", "secrets.json"))) root = Path.GetDirectoryName(root)!;
        var vault = JsonDocument.Parse(File.ReadAllText(Path.Combine(root, "stubs", "azure", "secrets.json"))).RootElement.GetProperty("app-secrets-vault.example");
        var credentials = ApiCredentials.FromConfig(null!);
        foreach (var property in typeof(ApiCredentials).GetProperties().Where(p => p.Name.StartsWith("eBay")))
        {
            property.SetValue(credentials, vault.GetProperty(property.Name).GetString());
        }
        return credentials;
    }

    /// <summary>The browser's part: signs in on the consent page as the eBay user and returns the accept URL's query.</summary>
    public static async Task<(string State, string Code)> ConsentAsync(string loginUrl, string eBayUserId)
    {
        var query = System.Web.HttpUtility.ParseQueryString(new Uri(loginUrl).Query);
        var form = new Dictionary<string, string> { ["userid"] = eBayUserId };
        foreach (var name in new[] { "client_id", "redirect_uri", "response_type", "scope", "state" }) form[name] = query[name]!;
        using var response = await http.PostAsync(new Uri(new Uri(loginUrl), "/oauth2/authorize"), new FormUrlEncodedContent(form));
        if (response.StatusCode != HttpStatusCode.Found) throw new InvalidOperationException(await response.Content.ReadAsStringAsync());
        var accepted = System.Web.HttpUtility.ParseQueryString(response.Headers.Location!.Query);
        return (accepted["state"]!, accepted["code"]!);
    }

    /// <summary>Links the eBay user to the jobs host's customer (or another) as WLSharedApiServices.GeteBayAccessTokenAsync does, and returns the account.</summary>
    public static async Task<eBaySellerAccount> LinkAsync(JobsHost host, string eBayUserId, string? customerId = null)
    {
        customerId ??= host.CustomerId;
        var credentials = UseStandInKeys();
        var loginUrl = string.Format(SharedNonUIConstants.PROD_AUTHORIZE_URL, credentials.eBayProdAppId, credentials.eBayProdRuName, Uri.EscapeDataString(SharedNonUIConstants.ApiScopes)) + "&state=s";
        var (_, code) = await ConsentAsync(loginUrl, eBayUserId);
        var token = await eBayAPIManagerType.GetAccessTokenAsync(customerId, code, credentials);
        Assert.Null(token.ErrorMessage);
        var message = new QueueMessage(customerId, $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.RefreshUserPreferencesForCustomer);
        await host.Services.GetRequiredService<Api>().ExecuteRefreshUserPreferencesApi(message, new AuthToken
        {
            RegistrationSite = $"{SiteCodeType.US}", AccessToken = token.AccessToken, AccessTokenExpiresAt = DateTime.UtcNow.AddSeconds(token.ExpiresIn),
            RefreshToken = token.RefreshToken, RefreshTokenExpiresAt = DateTime.UtcNow.AddSeconds(token.RefreshTokenExpiresIn),
        });
        Assert.Empty(message.Errors);
        var account = (await host.Db.GeteBaySellerAccountAsync(customerId, eBayUserId))!;
        await host.Db.AddSiteIfMissing(customerId, account.Site);  // WLSharedApiServices.UpdateSitesConfigured
        return account;
    }

    /// <summary>
    /// The class maps 002, 003 and UiHost register at start (BaseModel.RegisterClassMaps), before any model is read or
    /// written: models ignore stored elements they do not map, such as the policies' computed ones, and leave out the
    /// JSON-ignored ones, such as Listing.WLSchedulingError (whose setter would otherwise blank the stored
    /// SubmissionError on every read), and an activity log's InputData.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    public static void RegisterClassMapsAs003() => BaseModel.RegisterClassMaps();

    /// <summary>A buyer's action on eBay, through the stand-in's own buyer routes (stubs/ebay/README.md).</summary>
    public static async Task<JsonElement> BuyerAsync(string route, object body)
    {
        using var response = await http.PostAsync($"https://api.ebay.com/buyer/{route}", JsonContent.Create(body));
        var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException(json.ToString());
        return json;
    }
}
