/*
 * Offers one button that asks the API helper to refresh policies for the current runtime
 * environment, then reports the outcome through the base page's info, error and success displays.
 * The click handler disables the button while InitiateImportAsync runs. That method waits for the
 * responses, joins the error messages of any unsuccessful ones, and shows either the joined text
 * or a success note.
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
    [Route("/RefreshProfiles")]
    public class RefreshProfiles : BasePage
    {
        public RefreshProfiles() : base(true)
        {
        }

        public bool IsStartImportButtonDisabled { get; private set; }

        private async Task OnStartImportClickedAsync()
        {
            // The finally block re-enables the button whether the request succeeds, reports
            // failure or throws.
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
            DisplayInfo("Initiating background task to Refresh Business Profiles");

            // The list holds a single request, but the collection and join loop below work for any
            // number of requests.
            List<Task<ApiResponse>> tasks =
            [
                ApiHelper.RefreshPolicies(RunTimeEnvironment)
            ];

            // If the request faults, WhenAll rethrows and neither message is shown.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            string errorMessage = string.Empty;

            foreach (Task<ApiResponse> task in tasks)
            {
                // The task has already completed after WhenAll, so this await only retrieves its
                // ApiResponse.
                ApiResponse response = await task.ConfigureAwait(false);

                if (!response.IsSuccessful)
                {
                    // Each failure appends its messages and a newline; failures with messages A
                    // and B give A, newline, B, newline.
                    errorMessage = errorMessage + response.GetErrorMessages() + Environment.NewLine;
                }
            }

            // Any collected non-blank text means at least one failure, and the error display then
            // replaces the success note.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                DisplayError(errorMessage);
            }
            else
            {
                DisplaySuccess("Successfully initiated background task to Refresh Business Profiles");
            }
        }

        /// <summary>
        /// Frame sequence numbers rise from 0 to 15; the button reads IsStartImportButtonDisabled
        /// on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh Profiles")));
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
