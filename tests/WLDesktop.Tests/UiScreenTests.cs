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
}
