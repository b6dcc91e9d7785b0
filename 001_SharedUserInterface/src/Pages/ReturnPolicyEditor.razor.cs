/*
 * Loads an existing return policy for the user and site given in the route, or starts a blank one,
 * and shows it in an editable view. OnInitializedAsync fetches and converts the policy through the
 * API when PolicyId is a positive number, and otherwise builds a new model from the route's user
 * and site ids. BuildRenderTree shows the view only after isInitialized is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;
[Route("/ReturnPolicyEditor/{eBayUserId}/{eBaySiteId}/{PolicyId}")]
public class ReturnPolicyEditor:BasePage
{
    [Parameter]
    public string? eBayUserId { get; set; }

    [Parameter]
    public string? eBaySiteId { get; set; }

    [Parameter]
    public string? PolicyId { get; set; }

    private WLReturnPolicy? SelectedModel;
    private bool isInitialized;

    public ReturnPolicyEditor() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        // Only a PolicyId that parses as a positive long loads a stored policy, so "0", "-5",
        // "abc" or an empty value start a new one.
        if (!string.IsNullOrWhiteSpace(PolicyId) && long.TryParse(PolicyId, out long value) && value > 0)
        {
            var response = await ApiHelper.GetReturnPolicy(eBayUserId, eBaySiteId, PolicyId).ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages() ?? "");
                // Returning here leaves isInitialized false, so after an error the page renders no
                // editor.
                return;
            }

            SelectedModel = JTokenToDotNetObject.Convert<WLReturnPolicy>(response);
        }
        else
        {
            SelectedModel = new WLReturnPolicy{eBayUserId=eBayUserId,SiteId=eBaySiteId};
        }


        isInitialized = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (isInitialized)
        {
            __builder.OpenComponent<ViewReturnPolicy>(0);
            __builder.AddAttribute(1, "IsEnabled", true);
            __builder.AddAttribute(2, "SelectedModel", SelectedModel);
            __builder.CloseComponent();
        }
    }
}
