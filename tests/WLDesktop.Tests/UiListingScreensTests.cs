using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Pages;
using SharedUserInterface.Shared;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>The listing editor's pickers and dialogs, and the pages around the listings.</summary>
[Collection("Ui")]
public class UiListingScreensTests : UiTestContext
{
    [Fact]
    public async Task ManageLayoutsSavesTheOverviewOfTheListingViewWithoutAColumnDraggedBackOut()
    {
        await SignInAsync();
        var popovers = Render<MudPopoverProvider>();
        var page = Render<ManageLayouts>();

        page.WaitForAssertion(() => page.Find(".mud-select .mud-input-control").Click());
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "ListingView").Click());
        page.WaitForAssertion(() => page.FindAll(".mud-select .mud-input-control")[1].Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Overview").Click());
        page.WaitForAssertion(() => Assert.Contains(SelectedColumnRows(page), row => row.TextContent.Trim() == "SKU"), TimeSpan.FromSeconds(10));

        // SKU is ticked in the selected columns and dropped on the available ones.
        SelectedColumnRows(page).Single(row => row.TextContent.Trim() == "SKU").QuerySelector("input[type=checkbox]")!.Change(true);
        SelectedColumnRows(page).Single(row => row.TextContent.Trim() == "SKU").QuerySelector("div[draggable]")!.DragStart();
        page.FindAll(".mud-table")[0].QuerySelector("tbody div[draggable]")!.Drop();
        page.FindAll(".mud-input-control").Single(control => control.TextContent.Contains("Save as")).QuerySelector("input")!.Change("No SKU");
        page.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        View? saved = null;
        for (int i = 0; i < 100 && (saved = await Db.GetUserViewDetailsAsync(CustomerId, ViewTypeEnum.ListingView, "No SKU")) == null; i++)
        {
            await Task.Delay(100);
        }
        Assert.Contains(saved!.Columns, column => column.ColumnName == "Title");
        Assert.DoesNotContain(saved.Columns, column => column.ColumnName == "Sku");
    }

    private static IEnumerable<AngleSharp.Dom.IElement> SelectedColumnRows(IRenderedComponent<ManageLayouts> page) => page.FindAll(".mud-table")[1].QuerySelectorAll("tbody tr");

    [Fact]
    public async Task SelectDescriptionTemplateHandsOnTheChosenTemplate()
    {
        await SignInAsync();
        long? chosen = null;
        var popovers = Render<MudPopoverProvider>();
        var select = Render<SelectDescriptionTemplate>(parameters => parameters
            .Add(p => p.AvailableDescriptionTemplates, [new DescriptionTemplate { TemplateId = 7, Title = "Plain" }])
            .Add(p => p.SelectedDescriptionTemplateIdChanged, (long? id) => chosen = id));

        select.WaitForAssertion(() => select.Find(".mud-select .mud-input-control").Click());
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Plain").Click());

        select.WaitForAssertion(() => Assert.Equal(7, chosen));
    }

    [Fact]
    public async Task UploadFilesUploadsTheOtherFilesWhenOneIsTooLarge()
    {
        await SignInAsync();
        var dialogs = Render<MudDialogProvider>();
        IDialogReference? dialog = null;
        await dialogs.InvokeAsync(async () => dialog = await Services.GetRequiredService<IDialogService>().ShowAsync<UploadFiles>("Upload"));

        dialogs.WaitForState(() => dialogs.FindComponents<Microsoft.AspNetCore.Components.Forms.InputFile>().Count == 1);
        dialogs.FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().UploadFiles(
            InputFileContent.CreateFromText("SKU,Title", "small.csv"), InputFileContent.CreateFromBinary(new byte[6 * 1024 * 1024], "large.csv"));
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Upload").Click());

        var urls = (Dictionary<string, string>)(await dialog!.Result.WaitAsync(TimeSpan.FromSeconds(30)))!.Data!;
        Assert.NotEmpty(urls["small.csv"]);
    }

    [Fact]
    public async Task ANewDomesticCostOverrideKeepsTheProfilesAdditionalCost()
    {
        await SignInAsync();
        await Db.SaveeBaySellerAccount(CustomerId, new eBaySellerAccount { UserId = "seller", Site = "US" });
        List<ListingShippingCostOverride> overrides = [];
        var service = new DordaNix.Library.eBayApi.AccountApi.ShippingService { ShippingServiceCode = "USPSPriority", SortOrder = 1, ShippingCost = new() { Value = "5.00" }, AdditionalShippingCost = new() { Value = "1.50" } };
        var policy = new WLFulfillmentPolicy { eBayUserId = "seller", SiteId = "US", Policy = new() { ShippingOptions = [new() { OptionType = "DOMESTIC", CostType = "FLAT_RATE", ShippingServices = [service] }] } };
        var select = Render<SelectDomesticShippingServices>(parameters => parameters.Add(p => p.Model, policy).Add(p => p.ShippingCostOverride, overrides));

        // Only the first-item cost of slot 1 is changed.
        select.WaitForAssertion(() => select.FindAll(".mud-input-control").First(control => control.TextContent.Contains("Cost (1st item)") && !control.TextContent.Contains("per Profile")).QuerySelector("input")!.Change("7"), TimeSpan.FromSeconds(10));

        select.WaitForAssertion(() => Assert.Equal(1.50m, overrides.Single().ShippingServiceAdditionalCost));
    }

    [Fact]
    public async Task TheEditorsShippingPolicyPanelSetsTheListingsStorageLocation()
    {
        await SignInAsync();
        await Db.SaveStorageLocationAsync(CustomerId, new StorageLocation { LocationName = "Back room" });
        await Db.SaveListingAsync(CustomerId, new Listing { ListingId = 21, Title = "Red kettle", eBayUserId = "seller", Site = "US" });
        var popovers = Render<MudPopoverProvider>();
        var editor = Render<SharedUserInterface.Shared.ListingEditor.SinglePageEditor>(parameters => parameters.Add(p => p.Ids, ["21"]));

        editor.WaitForAssertion(() => editor.FindAll(".mud-select .mud-input-control").Single(control => control.TextContent.Contains("Item Location")).Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Back room").Click());
        editor.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        long? saved = null;
        for (int i = 0; i < 100 && (saved = (await Db.GetListingByIdAsync(CustomerId, 21, false, null, null, null))!.StorageLocationId) == null; i++)
        {
            await Task.Delay(100);
        }
        Assert.Equal((await Db.GetAllStorageLocationsAsync(CustomerId)).Single().LocationId, saved);
    }

    [Fact]
    public async Task TheEditorsShippingPolicyPanelShowsTheListingsStoredShippingPolicy()
    {
        await SignInAsync();
        await Db.SaveWLFulfillmentPolicy(CustomerId, new WLFulfillmentPolicy { eBayUserId = "seller", SiteId = "US", Policy = new DordaNix.Library.eBayApi.AccountApi.FulfillmentPolicy { FulfillmentPolicyId = "P1", Name = "Ship Flat" } });
        await Db.SaveListingAsync(CustomerId, new Listing { ListingId = 22, Title = "Blue kettle", eBayUserId = "seller", Site = "US", ShippingProfileId = "P1" });
        Render<MudPopoverProvider>();
        var editor = Render<SharedUserInterface.Shared.ListingEditor.SinglePageEditor>(parameters => parameters.Add(p => p.Ids, ["22"]));

        editor.WaitForAssertion(() => Assert.Contains("Ship Flat", editor.FindAll(".mud-select .mud-input-control").Single(control => control.TextContent.Contains("Select Shipping Policy")).TextContent), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SelectConsignorPolicyShowsTheChosenPolicyByName()
    {
        await SignInAsync();
        Render<MudPopoverProvider>();
        var select = Render<SelectConsignorPolicy>(parameters => parameters
            .Add(p => p.AvailableConsignorPolicies, [new ConsignorPolicy { ConsignorPolicyId = 5, PolicyName = "Half and half" }])
            .Add(p => p.SelectedConsignorPolicyId, 5));

        select.WaitForAssertion(() => Assert.Equal("Half and half", select.Find(".mud-select input").GetAttribute("value")));
    }

    [Fact]
    public async Task SelectEndReasonAcceptsTheChosenReason()
    {
        var dialogs = Render<MudDialogProvider>();
        IDialogReference? dialog = null;
        await dialogs.InvokeAsync(async () => dialog = await Services.GetRequiredService<IDialogService>().ShowAsync<SelectEndReason>("Select end reason"));

        dialogs.WaitForAssertion(() => dialogs.FindAll("input[type=radio]").Last().Click());
        dialogs.WaitForAssertion(() => Assert.False(dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "OK").HasAttribute("disabled")));
        dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "OK").Click();

        Assert.Equal("Sold", (await dialog!.Result)!.Data);
    }

    [Fact]
    public async Task SavedEbaySitesAreWhatSelectSiteReadsNext()
    {
        await SignInAsync();
        JSInterop.Setup<string?>("localStorage.getItem", $"{CachedDataItemKey.Customer}")
            .SetResult(System.Text.Json.JsonSerializer.Serialize(new CustomerResponse { CustomerId = CustomerId, EmailAddress = "owner@example.com", IsAdminstrator = true }));
        var page = Render<EBaySites>();

        page.WaitForAssertion(() => page.FindAll("input[type=checkbox]")[0].Change(true), TimeSpan.FromSeconds(10));
        page.FindAll("button").Single(button => button.TextContent.Trim() == "Save").Click();

        page.WaitForAssertion(() => Assert.Contains(JSInterop.Invocations["localStorage.setItem"],
            call => $"{call.Arguments[0]}" == $"{CachedDataItemKey.AvailableSites}" && $"{call.Arguments[1]}".Contains("\"Sites\":[\"")), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task InvoiceTemplatesPreviewWithNothingSelectedAsksForATemplate()
    {
        await SignInAsync();
        var snackbars = Render<MudSnackbarProvider>();
        Render<MudPopoverProvider>();
        var page = Render<InvoiceTemplates>();

        page.WaitForAssertion(() => page.FindAll(".mud-toolbar button")[3].Click(), TimeSpan.FromSeconds(10));

        snackbars.WaitForAssertion(() => Assert.Contains("Please select a template", snackbars.Markup));
        Assert.DoesNotContain("PreviewInvoiceTemplate", Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task InvoiceTemplatesPreviewAfterADeleteAsksForATemplate()
    {
        await SignInAsync();
        await Db.SaveInvoiceTemplateAsync(CustomerId, new InvoiceTemplate { TemplateId = 41, Title = "Plain invoice", HTMLContent = "<p>Thanks</p>" });
        var snackbars = Render<MudSnackbarProvider>();
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var page = Render<InvoiceTemplates>();
        page.WaitForAssertion(() => page.FindAll("tbody tr").Single(row => row.TextContent.Contains("Plain invoice")).Click(), TimeSpan.FromSeconds(10));

        page.FindAll(".mud-toolbar button")[2].Click();  // Delete
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Yes, I'm sure'").Click(), TimeSpan.FromSeconds(10));
        snackbars.WaitForAssertion(() => Assert.Contains("Invoice Template successfully deleted", snackbars.Markup), TimeSpan.FromSeconds(10));
        page.FindAll(".mud-toolbar button")[3].Click();  // Preview

        snackbars.WaitForAssertion(() => Assert.Contains("Please select a template", snackbars.Markup));
        Assert.DoesNotContain("PreviewInvoiceTemplate", Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
    }

    [Fact]
    public async Task InvoiceTemplateTagsDeleteAfterADeleteAsksForATag()
    {
        await SignInAsync();
        await Db.SaveInvoiceTemplateTagAsync(CustomerId, new InvoiceTemplateTag { TagName = "Footer", Description = "Shop footer", HTMLContent = "<p>Bye</p>" });
        var snackbars = Render<MudSnackbarProvider>();
        Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        var page = Render<InvoiceTemplateTags>();
        page.WaitForAssertion(() => page.FindAll("tbody tr").Single(row => row.TextContent.Contains("Footer")).Click(), TimeSpan.FromSeconds(10));

        page.FindAll(".mud-toolbar button")[2].Click();  // Delete
        dialogs.WaitForAssertion(() => dialogs.FindAll("button").Single(button => button.TextContent.Trim() == "Yes, I'm sure'").Click(), TimeSpan.FromSeconds(10));
        snackbars.WaitForAssertion(() => Assert.Contains("Invoice Template Tag successfully deleted", snackbars.Markup), TimeSpan.FromSeconds(10));
        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindAll("button")));
        page.FindAll(".mud-toolbar button")[2].Click();

        snackbars.WaitForAssertion(() => Assert.Contains("Please select a tag", snackbars.Markup));
        Assert.Empty(dialogs.FindAll("button"));
    }

    [Fact]
    public async Task AChangedExclusionTreeKeepsThePolicysSavedExclusionsInTheOthers()
    {
        await SignInAsync();
        foreach (var (name, region) in new[] { ("Africa", "Worldwide"), ("Asia", "Worldwide"), ("PO Box", "Domestic Location") })
        {
            await Db.SaveeBayDetailAsync(new eBayDetail { SiteId = "US", DetailType = $"{EbayDetailsDetailTypeEnum.ExcludeShippingLocationDetails}", DetailId = name, Description = name, ExtraInfo = $"Location={name};|;Region={region}" });
        }
        var policy = new WLFulfillmentPolicy { SiteId = "US", Policy = new DordaNix.Library.eBayApi.AccountApi.FulfillmentPolicy
        {
            ShipToLocations = new DordaNix.Library.eBayApi.AccountApi.RegionSet { RegionExcluded = [new() { RegionName = "Africa" }, new() { RegionName = "PO Box" }] }
        } };
        var select = Render<SelectExcludeShipToLocations>(parameters => parameters.Add(p => p.Model, policy));

        select.WaitForAssertion(() => select.FindAll(".mud-treeview-item-content").Single(item => item.TextContent.Trim() == "Asia").QuerySelector("input[type=checkbox]")!.Change(true), TimeSpan.FromSeconds(10));

        select.WaitForAssertion(() => Assert.Contains(policy.Policy.ShipToLocations.RegionExcluded, region => region.RegionName == "Asia"));
        Assert.Contains(policy.Policy.ShipToLocations.RegionExcluded, region => region.RegionName == "Africa");
        Assert.Contains(policy.Policy.ShipToLocations.RegionExcluded, region => region.RegionName == "PO Box");
    }

    [Fact]
    public async Task AClosedDialogNoLongerReceivesMessages()
    {
        // New listings all carry ListingId 0, so an editor closed but still registered takes the next one's messages.
        var dialogs = Render<MudDialogProvider>();
        IDialogReference? dialog = null;
        await dialogs.InvokeAsync(async () => dialog = await Services.GetRequiredService<IDialogService>().ShowAsync<ShowDialog>("Listing Editor", new DialogParameters { { "TComponent", typeof(MudText) } }));
        dialogs.WaitForState(() => dialogs.FindComponents<ShowDialog>().Count == 1);
        var shown = dialogs.FindComponent<ShowDialog>().Instance;

        await dialogs.InvokeAsync(() => dialog!.Close());

        dialogs.WaitForAssertion(() => Assert.Empty(dialogs.FindComponents<ShowDialog>()));
        Assert.False(WeakReferenceMessenger.Default.IsRegistered<CloseSimpleEditorMessage>(shown));
    }
}
