using Bunit;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SharedUserInterface.Pages;
using SharedUserInterface.Shared;
using Xunit;

namespace WLDesktop.Tests;

[Collection("Ui")]
public class UiScreenTests : UiTestContext
{
    [Fact]
    public async Task SelectLayoutOffersTheLayoutsOfTheListingView()
    {
        await SignInAsync();
        var dialogs = Render<MudDialogProvider>();
        var popovers = Render<MudPopoverProvider>();

        await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowAsync<SelectLayout>("Layout"));
        dialogs.WaitForAssertion(() => dialogs.Find(".mud-select .mud-input-control").Click());

        popovers.WaitForAssertion(() => Assert.NotEmpty(popovers.FindAll(".mud-list-item")));
        Assert.Contains(popovers.FindAll(".mud-list-item"), item => item.TextContent.Trim() == "Overview");
    }

    [Theory]
    [InlineData("", "secret", "Please Enter Email")]
    [InlineData("owner@example.com", "", "Please Enter Password")]
    public void LoginWithAMissingEntryShowsTheErrorAndSignsNobodyIn(string email, string password, string error)
    {
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<Login>();
        var fields = page.FindAll("input");
        fields[0].Change(email);
        fields[1].Change(password);

        page.Find("button").Click();

        snackbars.WaitForAssertion(() => Assert.Contains(error, snackbars.Find(".mud-snackbar").TextContent));
        JSInterop.VerifyNotInvoke("localStorage.setItem");
    }

    [Fact]
    public async Task ACustomerWhoDoesNotOwnTheDatabaseIsSignedOut()
    {
        await SignInAsync();
        JSInterop.Setup<string?>("localStorage.getItem", $"{SharedUserInterface.Helpers.CachedDataItemKey.Customer}")
            .SetResult(System.Text.Json.JsonSerializer.Serialize(new DordaNix.Library.Api.Responses.CustomerResponse { CustomerId = "someone-else" }));

        var page = Render<Login>();

        page.WaitForAssertion(() => JSInterop.VerifyInvoke("localStorage.clear"), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task PreferencesSavesTheHideCommissionSwitch()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<SharedUserInterface.Pages.Preferences>();
        page.WaitForAssertion(() => page.FindComponents<MudSwitch<bool>>()[1].Find("input").Change(true), TimeSpan.FromSeconds(10));
        page.FindComponents<MudTextField<string>>().Single(field => field.Instance.Label == "Backup directory").Find("input").Change(Path.GetTempPath());

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Saved successfully", snackbars.Markup), TimeSpan.FromSeconds(10));
        var saved = (await Db.GetPreferencesAsync(CustomerId))!;
        Assert.True(saved.HideCommissionInConsignorReport);
        Assert.False(saved.HideSchedulingOptions);
    }

    [Fact]
    public async Task AConsignorPolicyNameInUseIsShownAsTextNotAsItsKey()
    {
        await SignInAsync();
        await Db.SaveConsignorPolicy(CustomerId, new ConsignorPolicy { CustomerId = CustomerId, PolicyName = "Standard" });
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<ConsignorPolicies>();
        page.WaitForAssertion(() => Assert.Contains("Standard", page.Markup), TimeSpan.FromSeconds(10));

        page.FindAll("button.mud-icon-button")[0].Click();  // Add
        dialogs.WaitForAssertion(() => dialogs.Find("input").Change("Standard"));
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Name is already in use", snackbars.Find(".mud-snackbar").TextContent), TimeSpan.FromSeconds(10));
        Assert.DoesNotContain("NameIsAlreadyInUse", snackbars.Markup);
    }

    [Fact]
    public async Task AStorageLocationAddedOnTheScreenIsCreatedWithANewId()
    {
        await SignInAsync();
        await Db.SaveeBayDetailAsync(new eBayDetail { SiteId = "US", DetailType = $"{EbayDetailsDetailTypeEnum.CountryDetails}", DetailId = "US", Description = "United States", ExtraInfo = "US" });
        var popovers = Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var page = Render<StorageLocations>();
        page.WaitForAssertion(() => page.FindAll("button.mud-icon-button")[0].Click(), TimeSpan.FromSeconds(10));  // Add

        dialogs.WaitForAssertion(() => dialogs.Find(".mud-select .mud-input-control").Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "United States").Click());
        var fields = dialogs.FindComponents<MudTextField<string>>();
        fields[1].Find("input").Change("Garage");
        fields[2].Find("input").Change("Shelf A");
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        page.WaitForAssertion(() => Assert.Contains("Shelf A", page.Markup), TimeSpan.FromSeconds(10));
        Assert.True(Assert.Single(await Db.GetAllStorageLocationsAsync(CustomerId)).LocationId > 0);
    }

    [Fact]
    public async Task ACustomFieldEditedAfterACancelledRenameSavesUnderItsName()
    {
        await SignInAsync();
        await Db.SaveCustomFieldAsync(CustomerId, new CustomField { CFType = $"{CustomFieldTypeEnum.Products}", CFName = "Colour", DefaultValue = "Red" });
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<CustomFields>();
        page.WaitForAssertion(() => page.FindAll("tbody tr").Single(row => row.TextContent.Contains("Colour")).Click(), TimeSpan.FromSeconds(10));

        page.FindAll("button.mud-icon-button")[1].Click();  // Edit
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudTextField<string>>()[0].Find("input").Change("Hue"), TimeSpan.FromSeconds(10));
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Cancel").Click();
        page.FindAll("button.mud-icon-button")[1].Click();
        dialogs.WaitForAssertion(() => dialogs.FindComponents<MudTextField<string>>()[1].Find("textarea").Change("Blue"), TimeSpan.FromSeconds(10));
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Custom Field successfully saved", snackbars.Markup), TimeSpan.FromSeconds(10));
        Assert.Equal("Blue", (await Db.GetCustomFieldByTypeAndNameAsync(CustomerId, $"{CustomFieldTypeEnum.Products}", "Colour"))!.DefaultValue);
    }

    [Fact]
    public async Task TheAddConsignorDialogShowsNoStrayText()
    {
        await SignInAsync();
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var page = Render<Consignors>();
        page.WaitForAssertion(() => page.FindAll("button.mud-icon-button")[0].Click(), TimeSpan.FromSeconds(10));  // Add

        dialogs.WaitForAssertion(() => Assert.Contains("Save", dialogs.Markup));
        Assert.DoesNotContain("//Razor", dialogs.Markup);
    }

    [Fact]
    public async Task OptingInToBusinessPoliciesShowsTheErrorTheOptInCallReturned()
    {
        await SignInAsync();
        JSInterop.Setup<string?>("localStorage.getItem", $"{SharedUserInterface.Helpers.CachedDataItemKey.Customer}")
            .SetResult(System.Text.Json.JsonSerializer.Serialize(new DordaNix.Library.Api.Responses.CustomerResponse { CustomerId = CustomerId, EmailAddress = "owner@example.com", IsAdminstrator = true }));
        await Db.SaveeBaySellerAccount(CustomerId, new eBaySellerAccount
        {
            UserId = "seller1", Site = "US", eBayAuthToken = "token", AccessTokenExpiresAt = DateTime.UtcNow.AddHours(1),
            RefreshToken = "refresh", RefreshTokenExpiresAt = DateTime.UtcNow.AddYears(1)
        });
        var snackbars = Render<MudSnackbarProvider>();
        var page = Render<ManageeBayAccounts>();
        page.WaitForAssertion(() => page.Find("tbody tr.mud-table-row").Click(), TimeSpan.FromSeconds(10));

        // The toolbar's fourth button: "OptIn to Business Policies".
        page.FindComponents<MudIconButton>()[3].Find("button").Click();

        snackbars.WaitForAssertion(() => Assert.StartsWith("BadRequest:", snackbars.Find(".mud-snackbar-content-message").TextContent.Trim()), TimeSpan.FromSeconds(30));
        Assert.DoesNotContain("Successfully opted in", snackbars.Markup);
    }

    [Fact]
    public async Task TheAutoListRuleEditorTakesAFrequencyOfSevenDays()
    {
        await SignInAsync();
        var dialogs = Render<MudDialogProvider>();
        var rule = new AutoListRule { RuleName = "Weekly", ExecutionIntervalInDays = 1 };
        await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowAsync<AutoListRulesEditor>("Rule", new DialogParameters { { "AutoListRule", rule }, { "IsAdding", true } }));

        dialogs.WaitForAssertion(() => dialogs.FindComponent<MudNumericField<long>>().Find("input").Change("7"));

        Assert.Equal(7, rule.ExecutionIntervalInDays);
    }

    [Fact]
    public void AJsonArrayWithANullItemKeepsEachItemInItsPlace()
    {
        var items = (object?[])SharedUserInterface.Helpers.JTokenToDotNetObject.ConvertJTokenToObject(Newtonsoft.Json.Linq.JArray.Parse("[1, null, 2]"))!;

        Assert.Equal(new object?[] { 1L, null, 2L }, items);
    }
}
