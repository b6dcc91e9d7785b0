using Bunit;
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.SharedServices;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.MongoDb;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using MudBlazor;
using MudBlazor.Services;
using SharedUserInterface;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using WLWebApp.Resources;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>Pages and BasePage keep their state in statics, so the screen tests run one at a time.</summary>
[CollectionDefinition("Ui", DisableParallelization = true)]
public class UiCollection { }

/// <summary>
/// The services 003's App registers for 001's screens, on a fresh database of the MongoDB stand-in,
/// with desktop mode on; signing in puts the customer and token where BasePage.Init reads them.
/// </summary>
public abstract class UiTestContext : BunitContext
{
    protected readonly MongoDbManager Db;
    protected readonly string CustomerId = Guid.NewGuid().ToString("N");

    protected UiTestContext()
    {
        Db = MongoStandIn.CreateManager(out _);
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["IsDesktop"] = "true", ["StorageConnectionString"] = Azurite.ConnectionString }).Build());
        Services.AddLogging();
        Services.AddStorage();
        // A page's tooltips and menus need no popover provider unless a test renders one to open them (under load the
        // provider check otherwise failed tests that never open a popover).
        Services.AddMudServices(options => options.PopoverOptions.CheckForPopoverProvider = false);
        Services.AddDistributedMemoryCache();
        Services.AddSingleton<IStringLocalizer<LocalizedMessages>>(MongoStandIn.Localizer);
        Services.AddSingleton<IDbManager>(Db);
        Services.AddSingleton<IWLSharedApiServices, WLSharedApiServices>();
        Services.AddSingleton<ListingManager>();
        Services.AddSingleton<Api>();
        Services.AddSingleton<IApiHelperForFrontEnd, ApiHelperDesktop>();
        Services.AddSingleton<SharedAppState>();
        Services.AddSingleton<CachingService>();
        Services.AddTransient<ComputeFolderCountsTimerService>();
        Services.GetRequiredService<SharedAppState>();
        // What the host page's script (003's wwwroot/js/app.js) answers.
        JSInterop.Setup<WindowDimension>("getWindowDimensions").SetResult(new WindowDimension { Height = 900, Width = 1600 });
    }

    /// <summary>MudBlazor's services dispose only asynchronously; xunit 2 disposes test classes synchronously.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    /// <summary>As after Login: the customer is in the database and in storage, with a token.</summary>
    protected async Task SignInAsync()
    {
        await Db.SaveCustomerAsync(new DordaNix.Library.DataAccess.Models.Customer { CustomerId = CustomerId, EmailAddress = "owner@example.com" });
        SharedAppState.CustomerId = SharedAppState.EmployeeCustomerId = CustomerId;
        JSInterop.Setup<string?>("localStorage.getItem", $"{CachedDataItemKey.ApiToken}").SetResult("token");
        JSInterop.Setup<string?>("localStorage.getItem", $"{CachedDataItemKey.Customer}")
            .SetResult(System.Text.Json.JsonSerializer.Serialize(new CustomerResponse { CustomerId = CustomerId, EmailAddress = "owner@example.com", IsAdminstrator = true }));
    }
}
