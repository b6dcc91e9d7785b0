/*
 * Lets the user choose sites and then asks the API helper to refresh themes once per chosen site,
 * reporting results through the base page's displays. SelectSite sends the chosen set to
 * OnSitesSelected, which stores it in SelectedSites. The button's handler rejects an empty or
 * missing selection, otherwise InitiateImportAsync starts one request per site, waits for all of
 * them, and joins the error messages of every unsuccessful response. IsStartImportButtonDisabled
 * is raised for the length of a click and drives the button's Disabled parameter.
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
    [Route("/RefreshThemesAndDesigns")]
    public class RefreshThemesAndDesigns : BasePage
    {
        public RefreshThemesAndDesigns() : base(true)
        {
        }

        /// <summary>
        /// Null until SelectSite first raises OnMultiChange; the click handler treats null and
        /// empty alike.
        /// </summary>
        public string[] SelectedSites { get; private set; }
        public bool IsStartImportButtonDisabled { get; private set; }
        /// <summary>
        /// Only waits for the base page's initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        private async Task OnStartImportClickedAsync()
        {
            // The flag covers the validation too, and the finally block clears it after the early
            // return, after completion and after an exception.
            IsStartImportButtonDisabled = true;

            try
            {
                if (SelectedSites == null || SelectedSites.Length == 0)
                {
                    DisplayError("At least one site must be selected");
                    return;
                }

                await InitiateImportAsync().ConfigureAwait(false);
            }
            finally
            {
                IsStartImportButtonDisabled = false;
            }
        }

        private async Task InitiateImportAsync()
        {
            DisplayInfo("Initiating background task to Refresh eBay Themes & Designs");

            List<Task<ApiResponse>> tasks = [];

            // One request per site; for three chosen sites, three requests run concurrently.
            foreach (string site in SelectedSites)
            {
                tasks.Add(ApiHelper.RefreshThemes(site));
            }

            // If any request faults, WhenAll rethrows, so no per-site results are reported.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            string errorMessage = string.Empty;

            foreach (Task<ApiResponse> task in tasks)
            {
                // Completed tasks give their responses without further waiting, in the same order
                // the sites were listed.
                ApiResponse response = await task.ConfigureAwait(false);

                if (!response.IsSuccessful)
                {
                    // Each failed site appends its messages and a newline; with two failures out
                    // of three sites, two lines are shown.
                    errorMessage = errorMessage + response.GetErrorMessages() + Environment.NewLine;
                }
            }

            // Success is shown only when no site produced error text.
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                DisplayError(errorMessage);
            }
            else
            {
                DisplaySuccess("Successfully initiated background task to Refresh eBay Themes & Designs");
            }
        }
        private void OnSitesSelected(HashSet<string> selectedSites)
        {
            // ToArray snapshots the set; set semantics mean each site name appears once, so no
            // site is requested twice.
            SelectedSites = selectedSites.ToArray();
        }

        /// <summary>
        /// Sequence numbers 0 to 19 stay fixed per frame position for diffing; Disabled reads
        /// IsStartImportButtonDisabled on each render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh Themes & Designs")));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");
            builder.OpenComponent<SelectSite>(7);
            builder.AddComponentParameter(8, "AllowMultiple", true);
            builder.AddComponentParameter(9, "OnMultiChange", EventCallback.Factory.Create<HashSet<string>>(this, OnSitesSelected));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n\r\n");
            builder.OpenComponent<MudButton>(11);
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartImportClickedAsync));
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddComponentParameter(14, "Variant", Variant.Filled);
            builder.AddComponentParameter(15, "FullWidth", true);
            builder.AddComponentParameter(16, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddComponentParameter(17, "Disabled", IsStartImportButtonDisabled);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(19, "Start Refresh")));
            builder.CloseComponent();
        }
    }
}
