using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

/// <summary>
/// Opened as a dialog from the top bar. The entries are checked by ApiHelper.ChangePassword, whose
/// error is shown as is.
/// </summary>
public partial class ChangePassword : BasePage
{
    private ChangePasswordRequest request = new();
    private bool isBusy;

    public ChangePassword() : base(true)
    {
    }

    private async Task ChangePasswordAsync()
    {
        isBusy = true;
        try
        {
            ApiResponse response = await ApiHelper.ChangePassword(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response?.GetErrorMessages());
                return;
            }

            request = new();
            DisplaySuccess("Your password has been changed");
        }
        finally
        {
            isBusy = false;
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
}
