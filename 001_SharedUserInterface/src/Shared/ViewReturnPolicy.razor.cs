/*
 * Loads the return-window choices for the selected policy's site and saves that policy, creating
 * or updating it. On initialization, the base setup runs first and then the choices are fetched.
 * If there is no model or the fetch fails, no choices are fetched. Save picks create or update
 * from the stored policy id, reports failure through the response's error messages, and on success
 * navigates to the return policies route for the same user and site.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using DordaNix.Library.Api;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared
{
    public partial class ViewReturnPolicy : BasePage
    {
        /// <summary>
        /// Stays null until a fetch succeeds, so it is still null when SelectedModel is null or the
        /// response is rejected.
        /// </summary>
        private List<NameAndValue>? AvailableReturnsWithinDetails;

        public ViewReturnPolicy() : base(false)
        {

        }

        [Parameter]
        public WLReturnPolicy? SelectedModel { get; set; }

        private bool IsDisabled { get { return !IsEnabled; } }

        [Parameter]
        public bool IsEnabled { get; set; } = true;

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            await PopulateReturnPolicyDetailsForSite().ConfigureAwait(false);
        }

        private async Task PopulateReturnPolicyDetailsForSite()
        {
            if(SelectedModel == null)
                return;
                
            // The model's SiteId decides which site's return options are requested.
            var response = await ApiHelper!.GeteBayReturnPolicyForSite(SelectedModel!.SiteId!).ConfigureAwait(false);
            if(!ProcessResponse(response))
                return;

            var eBayReturnPolicy = response!.Convert<eBayReturnPolicy>();

            //For both, the days will be like "Days_30", so clean it
            AvailableReturnsWithinDetails = eBayReturnPolicy.ReturnsWithinDetailsAsNameValue;
            foreach(var item in AvailableReturnsWithinDetails)
            {
                // Names are changed in place on the converted list, so "Days_30" becomes "30" for
                // display.
                item.Name = item.Name.Replace("Days_", "");
            }
        }

        private async Task<bool> Save()
        {
            if(SelectedModel == null)
                return false;

            DisplayInfo("Saving. Please stand by...");

            DordaNix.Library.Api.Responses.ApiResponse? response;
            // A blank or whitespace ReturnPolicyId means the policy has no stored id yet, so it is
            // created; any other value sends an update.
            if (string.IsNullOrWhiteSpace(SelectedModel!.Policy!.ReturnPolicyId))
                response = await ApiHelper!.CreateReturnPolicy(RunTimeEnvironment!, SelectedModel!).ConfigureAwait(false);
            else
                response = await ApiHelper!.UpdateReturnPolicy(RunTimeEnvironment!, SelectedModel!).ConfigureAwait(false);

            // On failure the method returns false without navigating, so the user stays on the
            // form with the error shown.
            if (!ProcessResponse(response))
            {
                DisplayError(response!.GetErrorMessages());
                return false;
            }

            // The route is built from the saved model, for example
            // /ReturnPolicies/{eBayUserId}/{SiteId}.
            NavigationManager.NavigateTo($"/ReturnPolicies/{SelectedModel!.eBayUserId}/{SelectedModel!.SiteId}", false, false);
            DisplaySuccess("Policy successfully saved");
            return true;
        }
    }
}
