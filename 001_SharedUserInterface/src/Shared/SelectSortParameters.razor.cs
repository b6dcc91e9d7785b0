/*
 * Dialog body that loads the sort fields for one of three views from the API, orders them by title
 * for display, and hands its own SortParameters object back to the dialog caller when the user
 * closes it. The view is chosen from the IsSales and IsTemplate parameters. Cancelling ends the
 * dialog without a result.
 */
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Models;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared
{
    public partial class SelectSortParameters : BasePage
    {
        private readonly SortParameters SortParameters = new();
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; } = null!;
        [Parameter] public bool IsTemplate { get; set; }
        [Parameter] public bool IsSales { get; set; }
        public List<ColumnProperty> AvailableSortFields { get; private set; } = null!;

        private bool isInitialized;

        public SelectSortParameters() : base(true)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            ApiResponse response;
            // IsSales is tested before IsTemplate, so if both are true the transaction view's
            // fields are loaded.
            if (IsSales)
                response = await ApiHelper.GetSortFieldsForTransactionView().ConfigureAwait(false);
            else if (IsTemplate)
                response = await ApiHelper.GetSortFieldsForListingTemplatesView().ConfigureAwait(false);
            else
                response = await ApiHelper.GetSortFieldsForListingView().ConfigureAwait(false);

            // On failure the method returns before isInitialized is set, so it stays false and
            // AvailableSortFields keeps its null value.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            AvailableSortFields = response.Convert<List<ColumnProperty>>();

            ConsoleWriteLine($"# of available sort fields: {AvailableSortFields.Count}");
            // Orders the fields alphabetically by ColumnTitle with string comparison, e.g. "Date"
            // before "Price".
            AvailableSortFields.Sort((x, y) => x.ColumnTitle.CompareTo(y.ColumnTitle));

            isInitialized = true;
        }

        private void Cancel() => MudDialog.Cancel();

        /// <summary>
        /// The result is the same SortParameters instance this dialog holds, so the caller receives
        /// whatever the dialog's markup has put into it.
        /// </summary>
        private void Close() => MudDialog.Close(DialogResult.Ok(SortParameters));
    }
}
