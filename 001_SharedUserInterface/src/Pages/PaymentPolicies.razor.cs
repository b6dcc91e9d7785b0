/*
 * Renders a page that lists an eBay seller's payment policies for one account and site and lets
 * permitted users add, edit or delete them. The page is built by hand in BuildRenderTree: filter
 * controls always show, and the toolbar and table appear only once a list has been fetched into
 * AvailableModels. Show Policies goes through ShowPoliciesAsync to Show, which calls the API and
 * stores the result. Changing the account, the site or the counts checkbox clears that list, so
 * the user must fetch again. Table row selection fills SelectedModel, which the Edit and Delete
 * handlers read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SharedUserInterface.Shared;
using System.Reflection;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Helpers;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    /// <summary>
    /// The second route fills eBayUserId and eBaySiteId from the URL. On the plain route both stay
    /// null until the user picks them in the filters.
    /// </summary>
    [Route("/PaymentPolicies")]
    [Route("/PaymentPolicies/{eBayUserId}/{eBaySiteId}")]
    public class PaymentPolicies : BasePage
    {
        /// <summary>
        /// Each of the three constants holds SVG path markup. It is passed unchanged as the Icon
        /// attribute of a toolbar button in RenderToolBar.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

        [Parameter]
        public string? eBayUserId { get; set; } = default;
        [Parameter]
        public string? eBaySiteId { get; set; } = default;

        /// <summary>
        /// Controls whether the fetch asks for listing counts and whether the count column is
        /// built. OnIncludeCountsChanged keeps the two in step.
        /// </summary>
        [Parameter]
        public bool IncludeCounts { get; set; } = false;

        /// <summary>
        /// Set while a fetch is running so the Show Policies button is disabled and cannot start a
        /// second request.
        /// </summary>
        private bool DisableShowPoliciesButton = false;
        /// <summary>
        /// Null means nothing has been loaded for the current filters. The toolbar and table are
        /// rendered only when this is non-null.
        /// </summary>
        private List<WLPaymentPolicy>? AvailableModels { get; set; }

        /// <summary>
        /// Kept in sync with the table's selected row and read by OnEditClick, OnDeleteClick and
        /// Delete.
        /// </summary>
        private WLPaymentPolicy? SelectedModel = null;
        /// <summary>
        /// The public properties of WLPaymentPolicy are read once at initialization. They are
        /// passed to GetValue with a column's property name to produce cell text and sort keys.
        /// </summary>
        private PropertyInfo[] props = null!;
        private List<ColumnProperty> availableColumns = null!;
        private bool isPermitted = false;
        private bool isInitialized = false;
        /// <summary>
        /// Assigned by the component reference capture in RenderTable and passed to SetRowStyle for
        /// each row.
        /// </summary>
        private MudTable<WLPaymentPolicy> table = null!;

        public PaymentPolicies() : base(true)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            try
            {
                // Only administrators or users who can manage business profiles get the Add, Edit
                // and Delete toolbar.
                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageBusinessProfiles;
                BuildListOfColumns();
                Type modelType = typeof(WLPaymentPolicy);
                props = modelType.GetProperties();
            }
            finally
            {
                // This runs in finally so the Loading placeholder is replaced even if setup
                // throws.
                isInitialized = true;
            }
        }
        /// <summary>
        /// The loaded list was fetched with the old IncludeCounts value, so it is dropped. The
        /// columns are rebuilt so the count column appears or disappears. The table stays hidden
        /// until Show Policies is clicked again.
        /// </summary>
        private void OnIncludeCountsChanged(bool includeCounts)
        {
            IncludeCounts = includeCounts;
            AvailableModels = null;
            BuildListOfColumns();
        }
        /// <summary>
        /// Rebuilds the column list from scratch, and the order of Add calls is the left-to-right
        /// column order. With IncludeCounts false there are 7 columns. With it true there are 8,
        /// and the count column is second, right after Policy Name.
        /// </summary>
        private void BuildListOfColumns()
        {
            availableColumns = new List<ColumnProperty>();

            ColumnProperty column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PolicyName),
                ColumnTitle = Localizer["Policy Name"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);

            if (IncludeCounts)
            {
                column = new ColumnProperty
                {
                    PropertyName = nameof(WLPaymentPolicy.CountofListings),
                    ColumnTitle = Localizer["# of Active Listings"],
                    DataType = DataTypeEnum.Number
                };
                availableColumns.Add(column);
            }

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PaymentMethods),
                ColumnTitle = Localizer["Payment Methods"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.ImmediatePay),
                ColumnTitle = Localizer["Immediate Pay?"],
                DataType = DataTypeEnum.Boolean
            };
            availableColumns.Add(column);

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PaymentInstructions),
                ColumnTitle = Localizer["Payment Instructions"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PaypalEmailAddress),
                ColumnTitle = Localizer["Paypal Email Address"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PolicyDesc),
                ColumnTitle = Localizer["Policy Description"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);

            column = new ColumnProperty
            {
                PropertyName = nameof(WLPaymentPolicy.PolicyId),
                ColumnTitle = Localizer["Policy Id"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(column);
        }
        private async Task ShowPoliciesAsync()
        {
            // These checks tell the user what is missing. The button is normally disabled in these
            // cases anyway, as computed in RenderFilters.
            if (String.IsNullOrWhiteSpace(eBayUserId))
            {
                DisplayError("Please select an eBay account");
                return;
            }

            if (String.IsNullOrWhiteSpace(eBaySiteId))
            {
                DisplayError("Please select eBay site");
                return;
            }
            try
            {
                // The button is disabled and a render is forced before the request starts.
                // InvokeAsync runs StateHasChanged on the component's dispatcher because
                // ConfigureAwait(false) may resume elsewhere.
                DisableShowPoliciesButton = true;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                await Show().ConfigureAwait(false);
            }
            finally
            {
                // This is in finally so the button is enabled again even when Show throws.
                DisableShowPoliciesButton = false;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
        private async Task Show()
        {
            // The guards return silently here because Delete calls Show directly without the
            // checks and messages in ShowPoliciesAsync.
            if (String.IsNullOrWhiteSpace(eBayUserId))
            {
                return;
            }
            if (String.IsNullOrWhiteSpace(eBaySiteId))
            {
                return;
            }

            DisplayInfo("Fetching policies...");

            ApiResponse apiResponse = await ApiHelper.GetPaymentPoliciesForSeller(eBayUserId, eBaySiteId, IncludeCounts);

            // On failure AvailableModels keeps its previous value, so an already shown list is not
            // cleared.
            if (!ProcessResponse(apiResponse))
            {
                DisplayError(apiResponse.GetErrorMessages());
                return;
            }

            // Replacing the list with a non-null value is what makes the toolbar and table render.
            AvailableModels = JTokenToDotNetObject.Convert<List<WLPaymentPolicy>>(apiResponse);

            ConsoleWriteLine($"# of payment policies: {AvailableModels.Count}");
        }
        private async Task Delete()
        {
            if (SelectedModel is null)
            {
                DisplayError("Please select a policy to delete");
                return;
            }

            DisplayInfo("Deleting selected policy. Please stand by...");

            // The policy is deleted using the account and site currently selected in the filters,
            // together with the selected row's PolicyId.
            ApiResponse apiResponse = await ApiHelper.DeletePaymentPolicy(eBayUserId!, eBaySiteId!, SelectedModel.PolicyId, RunTimeEnvironment).ConfigureAwait(false);

            if (!ProcessResponse(apiResponse))
            {
                DisplayError("An error occurred while deleting. Error: " + apiResponse.GetErrorMessages());
                return;
            }

            //refresh
            await Show().ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);

            DisplaySuccess("Policy successfully deleted");
        }
        private async Task OnAddClick()
        {
            Dictionary<string, object?> dialogParameters = new()
            {
                {nameof(PaymentPolicyEditor.eBayUserId), eBayUserId ?? String.Empty},
                {nameof(PaymentPolicyEditor.eBaySiteId), eBaySiteId ?? String.Empty},
                {nameof(PaymentPolicyEditor.PolicyId), "0"} //0 = new
            };
            await ShowComponentAsDialog(typeof(PaymentPolicyEditor), "Add Payment Policy", dialogParameters).ConfigureAwait(false);
        }
        private async Task OnEditClick()
        {
            if (SelectedModel is null)
            {
                DisplayError("Please select a policy");
                return;
            }

            Dictionary<string, object?> dialogParameters = new()
            {
                {nameof(PaymentPolicyEditor.eBayUserId), eBayUserId ?? String.Empty},
                {nameof(PaymentPolicyEditor.eBaySiteId), eBaySiteId ?? String.Empty},
                {nameof(PaymentPolicyEditor.PolicyId), SelectedModel.PolicyId}
            };

            // The editor receives the same account and site as the list, plus the selected
            // policy's id instead of the new-policy marker.
            await ShowComponentAsDialog(typeof(PaymentPolicyEditor), "Edit Payment Policy ", dialogParameters).ConfigureAwait(false);
        }
        private async Task OnDeleteClick()
        {
            if (SelectedModel is null)
            {
                DisplayError("Please select a policy");
                return;
            }

            MessageBoxOptions dialogOptions = new()
            {
                Title = "Delete policy?",
                Message = "Are you sure you want to delete policy '" + SelectedModel.PolicyName + "'",
                YesText = "Yes, I\'m sure\'",
                NoText = "Never mind"
            };

            // The result is nullable. Only an explicit true deletes, while false or null leaves
            // everything unchanged.
            bool? isConfirmed = await ShowDialogMessageBox(dialogOptions);

            if (isConfirmed == true)
            {
                await Delete().ConfigureAwait(false);
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Each RenderFragment restarts its own sequence numbers at 0, so numbers need only be
        /// unique within one builder. The order is Loading until initialized, then filters, then
        /// the optional toolbar and table.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                if (!isInitialized)
                {
                    content.OpenComponent<Loading>(3);
                    content.CloseComponent();
                    return;
                }

                RenderFilters(content);

                if (AvailableModels != null)
                {
                    // The table can be seen without the toolbar, but Add, Edit and Delete are
                    // reachable only through the toolbar.
                    if (isPermitted)
                    {
                        RenderToolBar(content);
                    }
                    RenderTable(content);
                }
            }));
            builder.CloseComponent();
        }
        private void RenderFilters(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                AddGridItem(grid, item =>
                {
                    item.OpenComponent<SelectAccount>(0);
                    item.AddAttribute(1, "SelectedAccount", eBayUserId);
                    // The callback stores the new account and hides the old list. Policies are not
                    // re-fetched until Show Policies is clicked.
                    item.AddAttribute(2, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBayUserId) { AvailableModels = null; SelectedModel = null; } eBayUserId = value; }));
                    item.CloseComponent();
                });

                AddGridItem(grid, item =>
                {
                    item.OpenComponent<SelectSite>(0);
                    item.AddAttribute(1, "SelectedSite", eBaySiteId);
                    // This follows the same rule as the account picker. A list fetched for one
                    // site is never shown under another, and picking the same site again keeps the
                    // list.
                    item.AddAttribute(2, "SelectedSiteChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBaySiteId) { AvailableModels = null; SelectedModel = null; } eBaySiteId = value; }));
                    item.CloseComponent();
                });

                AddGridItem(grid, item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(0);
                    item.AddAttribute(1, "Value", IncludeCounts);
                    // The checkbox sends its value straight to OnIncludeCountsChanged instead of
                    // setting IncludeCounts directly, so the list and columns are reset together.
                    item.AddAttribute(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnIncludeCountsChanged));
                    item.AddAttribute(3, "Label", "Include counts also?");
                    item.CloseComponent();
                });

                AddGridItem(grid, item =>
                {
                    // The button is disabled while either filter is blank or a fetch is running.
                    // For example, with an account chosen but no site, it stays disabled.
                    bool isDisabled = String.IsNullOrWhiteSpace(eBayUserId) || String.IsNullOrWhiteSpace(eBaySiteId) || DisableShowPoliciesButton;
                    item.OpenComponent<MudButton>(0);
                    item.AddAttribute(1, "Class", "mt-1");
                    item.AddAttribute(2, "Variant", Variant.Filled);
                    item.AddAttribute(3, "Color", Color.Primary);
                    item.AddAttribute(4, "Disabled", isDisabled);
                    item.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPoliciesAsync));
                    item.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Show Policies")));
                    item.CloseComponent();
                });
            }));
            builder.CloseComponent();
        }
        /// <summary>
        /// Each item takes the full 12-column width on extra-small screens and 3 of 12 at md and
        /// up. This puts the four filter controls on one row there.
        /// </summary>
        private static void AddGridItem(RenderTreeBuilder builder, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "md", 3);
            builder.AddAttribute(3, "ChildContent", content);
            builder.CloseComponent();
        }
        private void RenderToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToolBar>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(toolBar =>
            {
                // The spacer fills the free space in the toolbar so the three buttons sit at its
                // end.
                toolBar.OpenComponent<MudSpacer>(0);
                toolBar.CloseComponent();

                AddToolBarButton(toolBar, "Add", AddIcon, OnAddClick);
                AddToolBarButton(toolBar, "Edit", EditIcon, OnEditClick);
                AddToolBarButton(toolBar, "Delete", DeleteIcon, OnDeleteClick);
            }));
            builder.CloseComponent();
        }
        /// <summary>
        /// The Func&lt;Task&gt; handler is wrapped in an EventCallback with this page as receiver.
        /// The page re-renders after the handler's task completes.
        /// </summary>
        private void AddToolBarButton(RenderTreeBuilder builder, string text, string icon, Func<Task> onClick)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Placement", Placement.End);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<MudIconButton>(0);
                tooltip.AddAttribute(1, "Icon", icon);
                tooltip.AddAttribute(2, "Color", Color.Primary);
                tooltip.AddAttribute(3, "Size", Size.Medium);
                tooltip.AddAttribute(4, "Class", "mx-2");
                tooltip.AddAttribute(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }
        private void RenderTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<WLPaymentPolicy>>(0);
            builder.AddAttribute(1, "Items", AvailableModels);
            builder.AddAttribute(2, "MultiSelection", false);
            builder.AddAttribute(3, "Bordered", true);
            builder.AddAttribute(4, "Dense", true);
            builder.AddAttribute(5, "Hover", true);
            builder.AddAttribute(6, "Striped", true);
            builder.AddAttribute(7, "Height", "60vh");
            builder.AddAttribute(8, "FixedHeader", true);
            builder.AddAttribute(9, "Style", "border:none;border-top:1px solid var(--a-clr);");
            // SetRowStyle gets the table reference captured at the end of this method. It is null
            // until the table has rendered once.
            builder.AddAttribute(10, "RowStyleFunc", new Func<WLPaymentPolicy, int, string>((policy, index) => SetRowStyle(table, policy)));
            builder.AddAttribute(11, "SelectedItem", SelectedModel);
            // Single selection is on, so this callback holds at most one policy, and clicking
            // another row replaces it.
            builder.AddAttribute(12, "SelectedItemChanged", EventCallback.Factory.Create<WLPaymentPolicy>(this, value => SelectedModel = value));
            builder.AddAttribute(13, "HeaderContent", (RenderFragment)(header =>
            {
                // Header and row templates loop over the same availableColumns list, so header
                // cells and data cells stay aligned.
                foreach (ColumnProperty column in availableColumns)
                {
                    // A null PropertyName gives an empty sort label rather than null.
                    string sortLabel = column.PropertyName ?? "";
                    header.OpenComponent<MudTh>(0);
                    header.AddAttribute(1, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudTableSortLabel<WLPaymentPolicy>>(0);
                        cell.AddAttribute(1, "SortLabel", sortLabel);
                        // Sorting uses the same reflected value that is shown in the cell, so a
                        // column sorts by its displayed property.
                        cell.AddAttribute(2, "SortBy", new Func<WLPaymentPolicy, object>(x => GetValue(x, column.PropertyName, props)));
                        cell.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(0, column.ColumnTitle)));
                        cell.CloseComponent();
                    }));
                    header.CloseComponent();
                }
            }));
            builder.AddAttribute(14, "RowTemplate", (RenderFragment<WLPaymentPolicy>)(policy => row =>
            {
                foreach (ColumnProperty column in availableColumns)
                {
                    row.OpenComponent<MudTd>(0);
                    row.AddAttribute(1, "Style", "white-space:nowrap;");
                    // DataLabel repeats the column title on each cell, so MudTable can label cells
                    // when it lays rows out as cards.
                    row.AddAttribute(2, "DataLabel", column.ColumnTitle);
                    row.AddAttribute(3, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, GetValue(policy, column.PropertyName, props))));
                    row.CloseComponent();
                }
            }));
            builder.AddAttribute(15, "NoRecordsContent", (RenderFragment)(noRecords =>
            {
                noRecords.OpenComponent<MudText>(0);
                noRecords.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "No matching records found")));
                noRecords.CloseComponent();
            }));
            builder.AddAttribute(16, "LoadingContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<MudText>(0);
                loading.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Loading...")));
                loading.CloseComponent();
            }));
            // This capture is the only place table is assigned, and it happens after the table
            // component is created.
            builder.AddComponentReferenceCapture(17, value => table = (MudTable<WLPaymentPolicy>)value);
            builder.CloseComponent();
        }
    }
}
