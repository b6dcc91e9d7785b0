/*
 * Offers one button that asks the API helper to refresh user preferences for the current runtime
 * environment and then shows either error text or a success note. The click handler disables the
 * button while InitiateImportAsync runs. That method passes the single response to the base page's
 * ProcessResponse and uses its result to decide which message to show.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages
{
    [Route("/RefreshUserPreferences")]
    public class RefreshUserPreferences : BasePage
    {
        public RefreshUserPreferences() : base(true)
        {
        }

        public bool IsStartImportButtonDisabled { get; private set; }

        /// <summary>
        /// Adds nothing beyond waiting for the base page's initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        private async Task OnStartImportClickedAsync()
        {
            // Reset in the finally block so the button returns after success, failure or an
            // exception.
            IsStartImportButtonDisabled = true;

            try
            {
                await InitiateImportAsync().ConfigureAwait(false);
            }
            finally
            {
                IsStartImportButtonDisabled = false;
            }
        }

        private async Task InitiateImportAsync()
        {
            DisplayInfo("Initiating background task to Refresh User Preferences");

            // A single awaited request, so no task list is needed; an exception here propagates to
            // the click handler.
            ApiResponse response = await ApiHelper.RefreshUserPreferences(RunTimeEnvironment).ConfigureAwait(false);

            string errorMessage = string.Empty;

            // The response's error messages are added only when ProcessResponse returns false.
            if (!ProcessResponse(response))
            {
                errorMessage = errorMessage + response.GetErrorMessages() + Environment.NewLine;
            }

            // Non-blank collected text selects the error display; otherwise the success note is
            // shown.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                DisplayError(errorMessage);
            }
            else
            {
                DisplaySuccess("Successfully initiated background task to Refresh User Preferences");
            }
        }

        /// <summary>
        /// Sequence numbers 0 to 15 are fixed per frame; the button reads
        /// IsStartImportButtonDisabled at each render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh User Preferences")));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");
            builder.OpenComponent<MudButton>(7);
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartImportClickedAsync));
            builder.AddComponentParameter(9, "Color", Color.Primary);
            builder.AddComponentParameter(10, "Variant", Variant.Filled);
            builder.AddComponentParameter(11, "FullWidth", true);
            builder.AddComponentParameter(12, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddComponentParameter(13, "Disabled", IsStartImportButtonDisabled);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(15, "Start Refresh")));
            builder.CloseComponent();
        }
    }
}
