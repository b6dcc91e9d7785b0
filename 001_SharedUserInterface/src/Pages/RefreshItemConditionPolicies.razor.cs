/*
 * Lets the user choose one or more sites and then queues one refresh message per chosen site
 * through a library call that uses the shared app state's database and customer id. SelectSite
 * reports the chosen set to OnSitesSelected, which stores it in SelectedSites. The Start Refresh
 * button runs OnStartRefreshClickedAsync, which requires at least one site before
 * InitiateRefreshAsync starts the per-site calls and waits for all of them.
 * IsStartRefreshButtonDisabled is raised for the length of a click and passed to the button's
 * Disabled parameter each time the page renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages
{
    [Route("/RefreshItemConditionPolicies")]
    public class RefreshItemConditionPolicies : BasePage
    {
        public RefreshItemConditionPolicies() : base(true)
        {
        }

        /// <summary>
        /// Stays null until SelectSite first raises OnMultiChange, so the click handler checks for
        /// both null and an empty array.
        /// </summary>
        public string[] SelectedSites { get; private set; }
        public bool IsStartRefreshButtonDisabled { get; private set; }
        /// <summary>
        /// Adds nothing of its own; it only waits for the base page's initialization.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        private async Task OnStartRefreshClickedAsync()
        {
            // The flag is set before validation so it covers the whole click; the finally block
            // clears it on the early return, on success and when InitiateRefreshAsync throws.
            IsStartRefreshButtonDisabled = true;

            try
            {
                if (SelectedSites == null || SelectedSites.Length == 0)
                {
                    DisplayError("At least one site must be selected");
                    return;
                }

                await InitiateRefreshAsync().ConfigureAwait(false);
            }
            finally
            {
                IsStartRefreshButtonDisabled = false;
            }
        }

        private async Task InitiateRefreshAsync()
        {
            DisplayInfo("Initiating background task to Refresh Item Condition Policies");

            List<Task> tasks = [];
            foreach (string siteName in SelectedSites)
            {
                // Every site gets the same database, customer id and desktop flag from
                // SharedAppState, and isReplaySync is always false here.
                Task task = DordaNix.Library.UtilsType.InsertMessage_RefreshItemCondtionPolicyForSite(SharedAppState.Db, SharedAppState.CustomerId,
                    SharedAppState.IsDesktop, siteName, isReplaySync: false);

                tasks.Add(task);
            }

            // The calls run concurrently; if any of them faults, WhenAll rethrows, the success
            // message is skipped and the exception leaves through the caller's finally block.
            await Task.WhenAll(tasks).ConfigureAwait(false);

            DisplaySuccess("Request successfully submitted. You can check the status using the menu option 'Activity Log'");
        }

        private void OnSitesSelected(HashSet<string> selectedSites)
        {
            // ToArray takes a snapshot, so later changes to the caller's set do not reach
            // SelectedSites. A set holds no duplicate names, so each site is queued once, in the
            // set's enumeration order.
            SelectedSites = selectedSites.ToArray();
        }

        /// <summary>
        /// Sequence numbers are fixed and rise with each frame's position, and the renderer diffs
        /// frames by them, so keep them stable when editing. The button's Disabled value is read
        /// from IsStartRefreshButtonDisabled at each render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddComponentParameter(2, "GutterBottom", true);
            builder.AddComponentParameter(3, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(5, "Refresh Item Condition Policies")));
            builder.CloseComponent();
            builder.AddMarkupContent(6, "\r\n\r\n");
            builder.OpenComponent<SelectSite>(7);
            builder.AddComponentParameter(8, "AllowMultiple", true);
            builder.AddComponentParameter(9, "OnMultiChange", EventCallback.Factory.Create<HashSet<string>>(this, OnSitesSelected));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n\r\n");
            builder.OpenComponent<MudButton>(11);
            builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnStartRefreshClickedAsync));
            builder.AddComponentParameter(13, "Color", Color.Primary);
            builder.AddComponentParameter(14, "Variant", Variant.Filled);
            builder.AddComponentParameter(15, "FullWidth", true);
            builder.AddComponentParameter(16, "Class", "mt-sm-2 mt-md-3 mt-lg-4");
            builder.AddComponentParameter(17, "Disabled", IsStartRefreshButtonDisabled);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(childBuilder => childBuilder.AddContent(19, "Start Refresh")));
            builder.CloseComponent();
        }
    }
}
