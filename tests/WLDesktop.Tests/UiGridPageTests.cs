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
public class UiGridPageTests : UiTestContext
{
    [Fact]
    public async Task SalesShowsTheStoredOrdersAndArchivesTheSelectedOnes()
    {
        await SignInAsync();
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-1", OrderLineItemId = "L-1", Title = "Blue teapot", IsPaid = true, SellerUserId = "seller-one", BuyerEmailAddress = "buyer@example.com" });
        await Db.SaveTransaction(CustomerId, new Transaction { CustomerId = CustomerId, OrderId = "O-2", OrderLineItemId = "L-2", Title = "Red kettle", IsPaid = true });
        var popovers = Render<MudPopoverProvider>();

        var page = Render<Sales>();
        page.WaitForAssertion(() => Assert.Contains("Red kettle", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("seller-one", page.Markup);  // the Overview layout's columns are filled
        Assert.Contains("buyer@example.com", page.Markup);

        await RunMenuActionForAllAsync(page, popovers, "Archive");

        await UntilAsync(async () => (await Db.GetAllTransactionsByOrderIdAsync(CustomerId, "O-1")).Single().IsArchived && (await Db.GetAllTransactionsByOrderIdAsync(CustomerId, "O-2")).Single().IsArchived);
    }

    [Fact]
    public async Task ClearingTheSavedSearchKeepsTheFoldersConditions()
    {
        await SignInAsync();
        var folder = new DordaNix.Library.Api.Responses.RuleBasedFolderData { FolderId = 3, Title = "Kettles", Conditions = [new DordaNix.Library.DataAccess.Models.Shared.RuleCondition { FieldName = "Title" }] };
        // The grid page that opens the dialog has started first, so the pages' shared helper exists.
        var gridPage = Render<SelectConsignorPolicy>(parameters => parameters.Add(p => p.AvailableConsignorPolicies, []));
        gridPage.WaitForElement(".mud-select");
        var popovers = Render<MudPopoverProvider>();
        var dialogs = Render<MudDialogProvider>();
        await dialogs.InvokeAsync(() => Services.GetRequiredService<IDialogService>().ShowAsync<SelectSearchFields>("Search", new DialogParameters
        {
            { nameof(SelectSearchFields.ViewType), ViewTypeEnum.ListingView },
            { nameof(SelectSearchFields.AvailableSearchFields), new List<DordaNix.Library.DataAccess.Models.Shared.ColumnProperty> { new() { PropertyName = "Title", ColumnTitle = "Title" } } },
            { nameof(SelectSearchFields.Folders), new DordaNix.Library.Api.Responses.FoldersViewResponse { RuleBasedFolders = [folder] } },
        }));

        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-select .mud-input-control").Single(control => control.TextContent.Contains("Select saved search")).Click(), TimeSpan.FromSeconds(10));
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == "Kettles").Click());
        dialogs.WaitForAssertion(() => dialogs.FindAll(".mud-select .mud-input-control").Single(control => control.TextContent.Contains("Select saved search")).QuerySelector(".mud-input-clear-button")!.Click());

        Assert.Single(folder.Conditions);
    }

    /// <summary>The page's action runs on after the click returns; waits up to 10 s for what it stores.</summary>
    private static async Task UntilAsync(Func<Task<bool>> stored)
    {
        for (int i = 0; i < 100 && !await stored(); i++)
        {
            await Task.Delay(100);
        }
        Assert.True(await stored());
    }

    /// <summary>Ticks "Select all" in the grid's footer, then picks the action from "More actions".</summary>
    private static async Task RunMenuActionForAllAsync<TPage>(IRenderedComponent<TPage> page, IRenderedComponent<MudPopoverProvider> popovers, string action) where TPage : Microsoft.AspNetCore.Components.IComponent
    {
        page.Find("tfoot input[type=checkbox]").Change(true);
        page.Find(".mud-menu button").Click();
        popovers.WaitForAssertion(() => popovers.FindAll(".mud-list-item").Single(item => item.TextContent.Trim() == action).Click());
        await Task.CompletedTask;
    }
}
