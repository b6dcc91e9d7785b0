/*
 * Loads the invoice template whose id comes from the route and renders its HTML inside a padded
 * paper panel. The lifecycle method fills the response field only when the API answer passes
 * ProcessResponse; otherwise it shows the error messages. In both cases it marks the page as
 * initialized, and the render method then chooses between the placeholder, the HTML, or an empty
 * page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;

[Route("/PreviewInvoiceTemplate/{id:long}")]
public class PreviewInvoiceTemplate : BasePage
{
    private InvoiceTemplate? response;
    /// <summary>
    /// False until OnInitializedAsync has finished; the finally block sets it even when the fetch
    /// throws.
    /// </summary>
    private bool isInitialized;

    public PreviewInvoiceTemplate() : base(true)
    {
    }

    #region Public Properties

    [Parameter]
    public long Id { get; set; }

    #endregion
    #region Public Methods

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            ApiResponse response = await ApiHelper.GetInvoiceTemplate(Id).ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                // Returning here leaves response null, so after initialization nothing is drawn.
                DisplayError(response.GetErrorMessages());
                return;
            }

            this.response = response.Convert<InvoiceTemplate>();
        }
        finally
        {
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
                // The MarkupString cast makes HTMLContent render as markup rather than as escaped
                // text.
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

    #endregion Public Methods
}
