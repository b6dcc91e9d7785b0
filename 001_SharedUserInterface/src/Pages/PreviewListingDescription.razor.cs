/*
 * Requests an HTML preview of a listing description and shows it in a padded paper panel. Both
 * route values, Id and IsTemplate, are passed to the API call. A response that fails
 * ProcessResponse shows its error messages and leaves the response field null. The render method
 * shows Loading until initialization ends, then shows the preview HTML or nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages;

/// <summary>
/// Both segments must parse: /PreviewListingDescription/7/true binds Id 7 and IsTemplate true,
/// while a non-boolean second segment does not match this route.
/// </summary>
[Route("/PreviewListingDescription/{id:long}/{isTemplate:bool}")]
public class PreviewListingDescription: BasePage
{
    private ListingPreviewResponse? response;
    private bool isInitialized;

    public PreviewListingDescription() : base(true)
    {
    }

    #region Public Properties

    [Parameter]
    public long Id { get; set; }
    [Parameter]
    public bool IsTemplate { get; set; }

    #endregion
    #region Public Methods

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            ApiResponse response = await ApiHelper.GetListingDescriptionPreview(Id,IsTemplate).ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            this.response = response.Convert<ListingPreviewResponse>();
        }
        finally
        {
            // Runs on every exit path, so the Loading placeholder never stays after the fetch
            // ends.
            isInitialized = true;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (isInitialized)
        {
            if (response != null)
            {
                builder.OpenComponent<MudPaper>(0);
                builder.AddComponentParameter(1, "Class", "pa-16 ma-2");
                // MarkupString makes the preview HTML render as markup instead of encoded text.
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(3, (MarkupString)response.HTMLContent)));
                builder.CloseComponent();
            }
        }
        else
        {
            builder.OpenComponent<Loading>(4);
            builder.CloseComponent();
        }
    }


    #endregion
}
