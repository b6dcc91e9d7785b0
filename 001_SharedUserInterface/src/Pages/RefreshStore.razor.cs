/*
 * Offers one button that asks the API helper to refresh store categories for the current runtime
 * environment, then shows an info note, followed by either the joined error messages or a success
 * note. The click handler raises IsStartImportButtonDisabled, runs InitiateImportAsync and clears
 * the flag afterwards. The render method binds that flag to the button's Disabled parameter.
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
    [Route("/RefreshStore")]
    public class RefreshStore : BasePage
    {
        public RefreshStore() : base(true)
        {
        }

        public bool IsStartImportButtonDisabled { get; private set; }

        private async Task OnStartImportClickedAsync()
        {
            // The finally block below resets the flag even when InitiateImportAsync throws.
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
            DisplayInfo("Initiating background task to Refresh Store Categories");

            // Only one request is queued, yet the gathering loop handles a list of any length.
            List<Task<ApiResponse>> tasks =
            [
                ApiHelper.RefreshStoreCategories(RunTimeEnvironment)
            ];

            // A faulted request makes WhenAll rethrow, so no error or success note appears for it.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            string errorMessage = string.Empty;

            foreach (Task<ApiResponse> task in tasks)
            {
                // The task is already complete here, so awaiting just unwraps the response.
                ApiResponse response = await task.ConfigureAwait(false);

                if (!response.IsSuccessful)
                {
                    // Failures build up in order, one line per failed response, each ending with a
                    // newline.
                    errorMessage = errorMessage + response.GetErrorMessages() + Environment.NewLine;
                }
            }

            // Whitespace-only text counts as no error, so only text with visible characters shows
            // the error display.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                DisplayError(errorMessage);
            }
            else
            {
                DisplaySuccess("Successfully initiated background task to Refresh Store Categories");
            }
        }

        /// <summary>
        /// Fixed sequence numbers 0 to 15 let the renderer match frames across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh Store")));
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
