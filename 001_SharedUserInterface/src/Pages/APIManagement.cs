/*
 * Reads the cached customer record from storage when the page initializes and exposes its API key;
 * when the key is blank, it shows a message chosen by subscription level and leaves the key
 * unassigned.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

[Route("/APIManagement")]
public partial class APIManagement : BasePage
{
    public APIManagement() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        
        CustomerResponse customer = await Storage
                                          .GetItemAsync<CustomerResponse>($"{CachedDataItemKey.Customer}").ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(customer.ApiKey))
        {
            // Relies on enum ordering: any level below Enterprise125 gets the error, and that
            // level or higher gets the info message.
            if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise125)
            {
                await DisplayErrorMessage("To get API access, you must have an Enterprise subscription").ConfigureAwait(false);
            }
            else
            {
                await DisplayInfoMessage("To enable API access, Please email support@listing-help.example").ConfigureAwait(false);
            }

            // Returning here keeps ApiKey at whatever value it already held.
            return;
        }

        ApiKey = customer.ApiKey;
    }
}
