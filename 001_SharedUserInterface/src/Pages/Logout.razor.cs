/*
 * Signs the user out when /Logout loads by emptying local storage and dropping the shared API
 * helper, then sends the browser to /Login.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages
{
    [Route("/Logout")]
    public class Logout : BasePage
    {
        public Logout() : base(true) { }

        /// <summary>
        /// Navigation comes last, so the login page opens only after storage and the helper are
        /// cleared.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Clear local storage
            await Storage.ClearAsync().ConfigureAwait(false);

            // Clear static API helper
            BasePage.ApiHelper = null;

            // Redirect to login page
            NavigationManager!.NavigateTo("/Login", forceLoad: false);
        }
    }
}
