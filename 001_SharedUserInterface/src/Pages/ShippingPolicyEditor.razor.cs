/*
 * Blazor page that opens a fulfillment policy for editing, addressed by a route of eBay user id,
 * site id and policy id. If the policy id parses as a positive number, the page fetches that
 * policy through ApiHelper and converts the response into the model. Otherwise it builds a new
 * policy with default shipping options and a zero-day handling time. isInitialized turns true only
 * after a model has been loaded or created.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi.AccountApi;

namespace SharedUserInterface.Pages;

[Route($"/{PageRoutes.ShippingPolicyEditor}/{{{nameof(eBayUserId)}}}/{{{nameof(eBaySiteId)}}}/{{{nameof(PolicyId)}}}")]
public partial class ShippingPolicyEditor : BasePage
{
    [Parameter]
    public string eBayUserId { get; set; } = string.Empty;

    [Parameter]
    public string eBaySiteId { get; set; } = string.Empty;

    [Parameter]
    public string PolicyId { get; set; } = string.Empty;

    private WLFulfillmentPolicy? SelectedModel;
    private bool isInitialized;

    public ShippingPolicyEditor() : base(true)
    {
        
    }
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        // Only a positive numeric id counts as an existing policy, so "0", "-5", "abc" or an empty
        // value all lead to a new policy; the original string, not the parsed number, is sent to
        // the API.
        if (!string.IsNullOrWhiteSpace(PolicyId) && long.TryParse(PolicyId, out var policyId) && policyId > 0)
        {
            var response = await ApiHelper.GetShippingPolicy(eBayUserId, eBaySiteId, PolicyId).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                // Returning here skips the assignment at the end, so isInitialized stays false
                // after a failed fetch.
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }
            SelectedModel = JTokenToDotNetObject.Convert<WLFulfillmentPolicy>(response);
        }
        else
        {
            SelectedModel = new WLFulfillmentPolicy
            {
                eBayUserId = eBayUserId,
                SiteId = eBaySiteId
            };

            // A new policy starts with two flat-rate options, one domestic and one international,
            // each with no handling cost set.
            SelectedModel.Policy.ShippingOptions = [
                new ShippingOption
                {
                    OptionType = $"{ShippingOptionTypeEnum.DOMESTIC}",
                    CostType = $"{ShippingCostTypeEnum.FLAT_RATE}",
                    PackageHandlingCost = null
                },
                new ShippingOption
                {
                    OptionType = $"{ShippingOptionTypeEnum.INTERNATIONAL}",
                    CostType = $"{ShippingCostTypeEnum.FLAT_RATE}",
                    PackageHandlingCost = null
                },
                ];

            // Handling time starts at 0 days; Unit holds the enum name as text.
            SelectedModel.Policy.HandlingTime = new TimeDuration
            {
                Unit = TimeDurationUnitEnum.DAY.ToString(),
                Value = 0
            };
        }
        isInitialized = true;
        
    }
}
