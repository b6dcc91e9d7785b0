/*
 * Closes the hosting MudBlazor dialog. Save first awaits SavePictures to send the current picture
 * list and then closes the dialog, while Cancel closes it without sending anything.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Threading.Tasks;

namespace SharedUserInterface.Shared
{
    public partial class ManagePictures
    {
        [CascadingParameter]
        MudDialogInstance? MudDialog { get; set; }

        private async Task Save()
        {
            await SavePictures();
            MudDialog!.Cancel();
        }

        private void Cancel()
        {
            MudDialog!.Cancel();
        }
    }
}
