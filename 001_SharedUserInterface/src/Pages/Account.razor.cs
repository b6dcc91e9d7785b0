using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/Account")]
public partial class Account : BasePage
{
    /// <summary>
    /// Passes true to BasePage, the same argument the listing editor sections use.
    /// </summary>
    public Account() : base(true)
    {
    }

    /// <summary>ChangePassword is a dialog, as the top bar's Account menu opens it.</summary>
    private async Task ShowChangePasswordDialog() => await ShowComponentAsDialog(typeof(ChangePassword), "Change Password").ConfigureAwait(false);
}
