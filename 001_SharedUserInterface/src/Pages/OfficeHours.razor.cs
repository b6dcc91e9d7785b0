using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

/// <summary>
/// Account's "Set Work Hours": the hours are kept as the customer's OfficeHours setting, "from-to"
/// as HH:mm, in the database the desktop program reads its other settings from.
/// </summary>
[Route("/OfficeHours")]
public partial class OfficeHours : BasePage
{
    private TimeSpan? from;
    private TimeSpan? to;

    public OfficeHours() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        string[]? hours = (await SharedAppState.Db.GetSettingByNameAsync(SharedAppState.CustomerId, SettingNameEnum.OfficeHours).ConfigureAwait(false))?.SettingValue?.Split('-');
        if (hours?.Length == 2)
        {
            from = TimeSpan.Parse(hours[0]);
            to = TimeSpan.Parse(hours[1]);
        }
    }

    private async Task SaveAsync()
    {
        if (from == null || to == null)
        {
            DisplayError("Please enter both hours");
            return;
        }

        Setting setting = await SharedAppState.Db.GetSettingByNameAsync(SharedAppState.CustomerId, SettingNameEnum.OfficeHours).ConfigureAwait(false)
            ?? new Setting { SettingName = $"{SettingNameEnum.OfficeHours}" };
        setting.SettingValue = $"{from:hh\\:mm}-{to:hh\\:mm}";
        await SharedAppState.Db.SaveSettingAsync(SharedAppState.CustomerId, setting).ConfigureAwait(false);
        DisplaySuccess("Work hours saved");
    }
}
