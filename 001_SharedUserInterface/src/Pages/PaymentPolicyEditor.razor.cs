/*
 * Loads one payment policy for editing, or starts a blank one, using the user, site and policy id
 * taken from the route. On initialization, after the base setup, a positive numeric PolicyId
 * triggers an API fetch, and the JSON reply is converted into SelectedModel. Any other id creates
 * a new non-default policy tied to the route's user and site. isInitialized is set only once a
 * model exists, so a failed fetch leaves it false.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages
{
    [Route("/PaymentPolicyEditor/{eBayUserId}/{eBaySiteId}/{PolicyId}")]
    public partial class PaymentPolicyEditor : BasePage
    {
        [Parameter]
        public string eBayUserId { get; set; } = string.Empty;

        [Parameter]
        public string eBaySiteId { get; set; } = string.Empty;

        [Parameter]
        public string PolicyId { get; set; } = string.Empty;

        private WLPaymentPolicy SelectedModel = null!;

        private bool isInitialized = false;

        public PaymentPolicyEditor() : base(true)
        {

        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            // Ids such as "0", "-5", "abc" or an empty segment all fail this test and take the
            // new-policy branch.
            if (!string.IsNullOrWhiteSpace(PolicyId) && long.TryParse(PolicyId, out long PolicyIdAsLong) && PolicyIdAsLong > 0)
            {
                var response = await ApiHelper.GetPaymentPolicy(eBayUserId, eBaySiteId, PolicyId).ConfigureAwait(false);
                if (!ProcessResponse(response))
                {
                    // Falls back to an empty string so DisplayError never receives null.
                    string messages = response.GetErrorMessages() ?? "";
                    DisplayError(messages);
                    return;
                }
                SelectedModel = Helpers.JTokenToDotNetObject.Convert<WLPaymentPolicy>(response)!;
            }
            else
            {
                SelectedModel = new WLPaymentPolicy
                {
                    eBayUserId = eBayUserId,
                    SiteId = eBaySiteId,
                    IsDefault = false,
                };
            }

            // render UI
            isInitialized = true;
        }
    }
}
