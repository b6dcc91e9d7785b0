/*
 * Shows a seller's shipping (fulfillment) policies for one eBay account and site, and lets
 * permitted users add, edit or delete them. The page is built in C# through BuildRenderTree. The
 * user picks an account, a site and whether to include listing counts, then presses Show Policies,
 * which runs ShowPoliciesAsync and then Show to fetch the list into AvailableModels.
 * AvailableModels is the shared switch for the lower half of the page: while it is null no toolbar
 * or table is drawn, and changing the account, the site or the counts option sets it back to null.
 * The table's header and cells both come from availableColumns, and cell values are read through
 * GetValue using props. The Add and Edit buttons open ShippingPolicyEditor as a dialog, and Delete
 * asks for confirmation before calling the API and fetching the list again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using System.Reflection;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    [Route("/ShippingPolicies")]
    [Route("/ShippingPolicies/{eBayUserId}/{eBaySiteId}")]
    public class ShippingPolicies : BasePage
    {
        #region Properties

        /// <summary>
        /// True while a fetch is running. It is combined with the empty account and site checks to
        /// disable the Show Policies button, so the user cannot start a second fetch.
        /// </summary>
        bool DisableShowPoliciesButton;
        // No need to retain listings between sessions.
        // Just fetch every time
        List<WLFulfillmentPolicy>? AvailableModels;
        /// <summary>
        /// Row chosen in the table through its SelectedItemChanged callback. Edit and Delete act on
        /// this row, and changing the account or site clears it.
        /// </summary>
        WLFulfillmentPolicy? SelectedModel;
        /// <summary>
        /// Public properties of WLFulfillmentPolicy, read once during initialization. Each header
        /// and cell passes them to GetValue together with a column's PropertyName.
        /// </summary>
        PropertyInfo[]? props;
        /// <summary>
        /// Ordered column definitions. The header loop and the row loop both walk this list in the
        /// same order, so titles and cells stay aligned.
        /// </summary>
        List<ColumnProperty>? availableColumns;
        /// <summary>
        /// Controls only whether the Add, Edit and Delete toolbar is rendered.
        /// </summary>
        bool isPermitted;
        /// <summary>
        /// Set in a finally block so the page leaves the Loading state even when initialization
        /// throws.
        /// </summary>
        bool isInitialized;
        /// <summary>
        /// Captured by the reference capture at the end of BuildTable and handed to SetRowStyle for
        /// every row.
        /// </summary>
        MudTable<WLFulfillmentPolicy>? table;

        /// <summary>
        /// Filled from the second route. On the plain /ShippingPolicies route it stays null until
        /// an account is picked.
        /// </summary>
        [Parameter] public string? eBayUserId { get; set; }
        [Parameter] public string? eBaySiteId { get; set; }
        /// <summary>
        /// Not part of either route. The checkbox changes it through OnIncludeCountsChanged, and
        /// its value is passed to the fetch and decides whether the count column exists.
        /// </summary>
        [Parameter] public bool IncludeCounts { get; set; }

        #endregion

        public ShippingPolicies() : base(true)
        {
        }

        /// <summary>
        /// Runs the base initialization before it reads LoggedInUser. It then works out the
        /// permission flag, builds the columns and caches the property list that rendering depends
        /// on.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            try
            {
                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageBusinessProfiles;
                BuildListOfColumns();
                var type = typeof(WLFulfillmentPolicy);
                props = type.GetProperties();
            }
            finally { isInitialized = true; }
        }
        /// <summary>
        /// The fetched list matches only one counts setting, so it is dropped and the user has to
        /// press Show Policies again. The columns are rebuilt to add or remove the count column.
        /// </summary>
        void OnIncludeCountsChanged(bool includeCounts)
        {
            IncludeCounts = includeCounts;
            AvailableModels = null;
            BuildListOfColumns();
        }
        /// <summary>
        /// Replaces availableColumns with a new list each time it is called. List order is the
        /// display order. For example, with IncludeCounts false the table has 10 columns, and with
        /// it true it has 11, with the listing count in second place after the profile name. Titles
        /// go through Localizer. PropertyName uses nameof, so a rename of a model property keeps
        /// the key that GetValue receives.
        /// </summary>
        void BuildListOfColumns()
        {
            availableColumns = new List<ColumnProperty>();
            var col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.PolicyName),
                ColumnTitle = Localizer["Profile Name"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);

            // Inserted right after the name column, so the position depends on being added at this
            // point in the sequence.
            if(IncludeCounts)
            {
                col = new ColumnProperty()
                {
                    PropertyName = nameof(WLFulfillmentPolicy.CountofListings),
                    ColumnTitle = Localizer["# of Active Listings"],
                    DataType = DataTypeEnum.Number
                };
                availableColumns.Add(col);
            }

            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.HandlingTime),
                ColumnTitle = Localizer["Max Dispatch Time"],
                DataType = DataTypeEnum.Number
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.DomesticShippingCostType),
                ColumnTitle = Localizer["Domestic Shipping Cost Type"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.DomesticPackagingHandlingCosts),
                ColumnTitle = Localizer["Domestic Packaging Handling Costs"],
                DataType = DataTypeEnum.Amount
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.DomesticRateTableId),
                ColumnTitle = Localizer["Domestic Rate Table"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.InternationalShippingCostType),
                ColumnTitle = Localizer["International Shipping Type"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.InternationalPackagingHandlingCosts),
                ColumnTitle = Localizer["International Packaging Handling Costs"],
                DataType = DataTypeEnum.Amount
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.InternationalRateTableId),
                ColumnTitle = Localizer["International Rate Table"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.PolicyDesc),
                ColumnTitle = Localizer["Profile Description"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
            col = new ColumnProperty()
            {
                PropertyName = nameof(WLFulfillmentPolicy.PolicyId),
                ColumnTitle = Localizer["Policy Id"],
                DataType = DataTypeEnum.String
            };
            availableColumns.Add(col);
        }
        /// <summary>
        /// Checks both selections first and shows an error naming the one that is missing. The
        /// button is then disabled and a render is forced before the fetch starts. The finally
        /// block re-enables the button even if Show throws. StateHasChanged goes through
        /// InvokeAsync because ConfigureAwait(false) can resume off the renderer's context.
        /// </summary>
        async Task ShowPoliciesAsync()
        {
            if (string.IsNullOrWhiteSpace(eBayUserId))
            {
                DisplayError("Please select an eBay account"); return;
            }
            if (string.IsNullOrWhiteSpace(eBaySiteId))
            {
                DisplayError("Please select eBay site"); return;
            }

            try
            {
                DisableShowPoliciesButton = true;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                await Show().ConfigureAwait(false);
            }
            finally
            {
                DisableShowPoliciesButton = false;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Repeats the empty checks because Delete calls it directly without going through
        /// ShowPoliciesAsync. When ProcessResponse returns false the method returns early and
        /// AvailableModels keeps its previous value. Otherwise the response is converted into the
        /// policy list.
        /// </summary>
        async Task Show()
        {
            if (string.IsNullOrWhiteSpace(eBayUserId)) return;
            if (string.IsNullOrWhiteSpace(eBaySiteId)) return;

            DisplayInfo("Fetching policies...");
            // IncludeCounts is forwarded so the fetched data matches the column set built for it.
            var response = await ApiHelper!.GetShippingPoliciesForSeller(eBayUserId, eBaySiteId, IncludeCounts);
            if (!ProcessResponse(response)) return;
            AvailableModels = JTokenToDotNetObject.Convert<List<WLFulfillmentPolicy>>(response);
        }
        /// <summary>
        /// Deletes the selected policy using the account, site and policy id stored on the row
        /// itself, not the page's current selections, and passes RunTimeEnvironment as well. On
        /// failure it shows the API's error messages and leaves the list unchanged. On success it
        /// fetches the list again, re-renders, and only then shows the success message.
        /// </summary>
        async Task Delete()
        {
            if (SelectedModel == null) return;
            DisplayInfo("Deleting selected policy. Please stand by...");

            ApiResponse response = await ApiHelper!.DeleteShippingPolicy(
                SelectedModel.eBayUserId,
                SelectedModel.SiteId,
                SelectedModel.PolicyId,
                RunTimeEnvironment!)
                .ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());
                return;
            }
            await Show().ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            DisplaySuccess("Policy successfully deleted");
        }
        /// <summary>
        /// Opens the editor in add mode. The policy id "0" is what distinguishes a new policy from
        /// an edit here, and null selections are sent as empty strings because the dictionary holds
        /// non-null objects.
        /// </summary>
        async Task OnAddClick()
        {
            var parameters = new Dictionary<string, object>
            {
                { nameof(ShippingPolicyEditor.eBayUserId), eBayUserId ?? string.Empty},
                { nameof(ShippingPolicyEditor.eBaySiteId), eBaySiteId ?? string.Empty},
                { nameof(ShippingPolicyEditor.PolicyId), "0"}
            };
            await ShowComponentAsDialog(typeof(ShippingPolicyEditor), "Add Shipping Policy", parameters).ConfigureAwait(false);
        }
        /// <summary>
        /// Opens the editor for the selected row's policy id, together with the page's current
        /// account and site.
        /// </summary>
        async Task OnEditClick()
        {
            if (SelectedModel == null) { DisplayError("Please select a policy"); return; }
            var parameters = new Dictionary<string, object>
            {
                { nameof(ShippingPolicyEditor.eBayUserId), eBayUserId ?? string.Empty},
                { nameof(ShippingPolicyEditor.eBaySiteId), eBaySiteId ?? string.Empty},
                { nameof(ShippingPolicyEditor.PolicyId), SelectedModel.PolicyId}
            };
            await ShowComponentAsDialog(typeof(ShippingPolicyEditor), "Edit Shipping Policy", parameters).ConfigureAwait(false);
        }
        /// <summary>
        /// Asks for confirmation with a message box that names the policy. A null result or false
        /// skips the delete, and only an explicit true runs Delete followed by a re-render.
        /// </summary>
        async Task OnDeleteClick()
        {
            if (SelectedModel == null) { DisplayError("Please select a policy"); return; }
            MessageBoxOptions options = new()
            {
                Title = "Delete Policy?",
                Message = "Are you sure you want to delete policy '" + SelectedModel.PolicyName + "'",
                YesText = "Yes, I'm sure'",
                NoText = "Never mind"
            };
            var result = await ShowDialogMessageBox(options);
            if (result != null)
            {
                if ((bool)result)
                {
                    await Delete().ConfigureAwait(false);
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                }
            }
        }

        #region Layout

        /// <summary>
        /// SVG path markup passed as the Icon parameter of the toolbar's Add, Edit and Delete
        /// buttons.
        /// </summary>
        const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
        const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

        /// <summary>
        /// The whole page sits in one MudContainer. A Loading component is shown until
        /// initialization finishes, and after that the selection grid is always drawn. The toolbar
        /// needs both a fetched list and permission, while the table needs only a fetched list.
        /// Sequence numbers are fixed constants per call site so the renderer can diff the output
        /// between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                if (isInitialized)
                {
                    BuildSelectionGrid(content);
                    if (AvailableModels != null)
                    {
                        if (isPermitted)
                        {
                            BuildToolBar(content);
                        }
                        BuildTable(content);
                    }
                }
                else
                {
                    content.OpenComponent<Loading>(114);
                    content.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Four MudItems, each xs 12 and md 3. They stack one per row on small screens and sit side
        /// by side from md upward, because 4 × 3 fills the 12-column grid.
        /// </summary>
        void BuildSelectionGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(5);
                grid.AddComponentParameter(6, "xs", 12);
                grid.AddComponentParameter(7, "md", 3);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SelectAccount>(9);
                    item.AddComponentParameter(10, "SelectedAccount", eBayUserId);
                    // A changed account clears AvailableModels and the selection, so the table
                    // hides until Show Policies is pressed for the new account.
                    item.AddComponentParameter(11, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBayUserId) { AvailableModels = null; SelectedModel = null; } eBayUserId = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(13);
                grid.AddComponentParameter(14, "xs", 12);
                grid.AddComponentParameter(15, "md", 3);
                grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SelectSite>(17);
                    item.AddComponentParameter(18, "SelectedSite", eBaySiteId);
                    // Same rule as the account picker: a different site invalidates the fetched
                    // list and the selected row.
                    item.AddComponentParameter(19, "SelectedSiteChanged", EventCallback.Factory.Create<string>(this, value => { if (value != eBaySiteId) { AvailableModels = null; SelectedModel = null; } eBaySiteId = value; }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(21);
                grid.AddComponentParameter(22, "xs", 12);
                grid.AddComponentParameter(23, "md", 3);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudCheckBox<bool>>(25);
                    item.AddComponentParameter(26, "Value", IncludeCounts);
                    // Routed through OnIncludeCountsChanged instead of a plain assignment, so the
                    // list is cleared and the columns are rebuilt.
                    item.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, OnIncludeCountsChanged));
                    item.AddComponentParameter(28, "Label", "Include counts also?");
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(30);
                grid.AddComponentParameter(31, "xs", 12);
                grid.AddComponentParameter(32, "md", 3);
                grid.AddAttribute(33, "ChildContent", (RenderFragment)(item =>
                {
                    // Recomputed on every render. For example, an account chosen with no site
                    // leaves the button disabled, and so does any fetch still in progress.
                    bool disabled = string.IsNullOrWhiteSpace(eBayUserId) || string.IsNullOrWhiteSpace(eBaySiteId) || DisableShowPoliciesButton;
                    item.OpenComponent<MudButton>(34);
                    item.AddComponentParameter(35, "Class", "mt-1");
                    item.AddComponentParameter(36, "Variant", Variant.Filled);
                    item.AddComponentParameter(37, "Color", Color.Primary);
                    item.AddComponentParameter(38, "Disabled", disabled);
                    // Callbacks created with this as the receiver re-render this component after
                    // they complete.
                    item.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPoliciesAsync));
                    item.AddAttribute(40, "ChildContent", (RenderFragment)(button => button.AddContent(41, "Show Policies")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The MudSpacer takes up the free width, which pushes the three icon buttons to the end of
        /// the toolbar.
        /// </summary>
        void BuildToolBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudToolBar>(42);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(toolBar =>
            {
                toolBar.OpenComponent<MudSpacer>(44);
                toolBar.CloseComponent();

                toolBar.OpenComponent<MudTooltip>(46);
                toolBar.AddComponentParameter(47, "Text", "Add");
                toolBar.AddComponentParameter(48, "Placement", Placement.Start);
                toolBar.AddAttribute(49, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(50);
                    tooltip.AddComponentParameter(51, "Icon", AddIcon);
                    tooltip.AddComponentParameter(52, "Color", Color.Primary);
                    tooltip.AddComponentParameter(53, "Size", Size.Medium);
                    tooltip.AddComponentParameter(54, "Class", "mx-2");
                    tooltip.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                    tooltip.CloseComponent();
                }));
                toolBar.CloseComponent();

                toolBar.OpenComponent<MudTooltip>(57);
                toolBar.AddComponentParameter(58, "Text", "Edit");
                toolBar.AddComponentParameter(59, "Placement", Placement.Start);
                toolBar.AddAttribute(60, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(61);
                    tooltip.AddComponentParameter(62, "Icon", EditIcon);
                    tooltip.AddComponentParameter(63, "Color", Color.Primary);
                    tooltip.AddComponentParameter(64, "Size", Size.Medium);
                    tooltip.AddComponentParameter(65, "Class", "mx-2");
                    tooltip.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditClick));
                    tooltip.CloseComponent();
                }));
                toolBar.CloseComponent();

                toolBar.OpenComponent<MudTooltip>(68);
                toolBar.AddComponentParameter(69, "Text", "Delete");
                toolBar.AddComponentParameter(70, "Placement", Placement.Start);
                toolBar.AddAttribute(71, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(72);
                    tooltip.AddComponentParameter(73, "Icon", DeleteIcon);
                    tooltip.AddComponentParameter(74, "Color", Color.Primary);
                    tooltip.AddComponentParameter(75, "Size", Size.Medium);
                    tooltip.AddComponentParameter(76, "Class", "mx-2");
                    tooltip.AddComponentParameter(77, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClick));
                    tooltip.CloseComponent();
                }));
                toolBar.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Sorting is done by MudTable on the in-memory AvailableModels. SelectedItem and
        /// SelectedItemChanged keep SelectedModel in step with the row the user clicks.
        /// </summary>
        void BuildTable(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTable<WLFulfillmentPolicy>>(78);
            builder.AddComponentParameter(79, "Items", AvailableModels);
            builder.AddComponentParameter(80, "Dense", false);
            builder.AddComponentParameter(81, "Hover", true);
            builder.AddComponentParameter(82, "Striped", true);
            builder.AddComponentParameter(83, "Bordered", true);
            builder.AddComponentParameter(84, "FixedHeader", true);
            builder.AddComponentParameter(85, "HorizontalScrollbar", true);
            builder.AddComponentParameter(86, "Height", "60vh");
            builder.AddComponentParameter(87, "Style", "border:none;border-top:1px solid var(--a-clr);");
            // The row index is ignored. Styling depends only on the captured table and the row's
            // model, as decided by SetRowStyle.
            builder.AddComponentParameter(88, "RowStyleFunc", new Func<WLFulfillmentPolicy, int, string>((model, index) => SetRowStyle(table!, model)));
            builder.AddComponentParameter(89, "SelectedItem", SelectedModel);
            builder.AddComponentParameter(90, "SelectedItemChanged", EventCallback.Factory.Create<WLFulfillmentPolicy>(this, value => { SelectedModel = value; }));
            builder.AddComponentParameter(91, "HeaderContent", (RenderFragment)(header =>
            {
                // Each iteration captures its own columnProperty, so each header's SortBy reads
                // its own column.
                foreach (var columnProperty in availableColumns!)
                {
                    var sortLabel = columnProperty.PropertyName ?? "";
                    header.OpenComponent<MudTh>(92);
                    header.AddAttribute(93, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<WLFulfillmentPolicy>>(94);
                        th.AddComponentParameter(95, "SortLabel", sortLabel);
                        // Sorts by the same value GetValue shows in the cells, so the sort order
                        // matches what the user sees.
                        th.AddComponentParameter(96, "SortBy", new Func<WLFulfillmentPolicy, object>(x => GetValue(x, columnProperty.PropertyName, props!)));
                        th.AddAttribute(97, "ChildContent", (RenderFragment)(label => label.AddContent(98, columnProperty.ColumnTitle)));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                }
            }));
            // Called once per policy. It emits one cell per column in availableColumns order, with
            // the column title as the DataLabel MudTable uses when it lays rows out as stacked
            // cards.
            builder.AddComponentParameter(99, "RowTemplate", (RenderFragment<WLFulfillmentPolicy>)(context => row =>
            {
                foreach (var column in availableColumns!)
                {
                    row.OpenComponent<MudTd>(100);
                    row.AddComponentParameter(101, "Style", "white-space:nowrap");
                    row.AddComponentParameter(102, "DataLabel", column.ColumnTitle);
                    row.AddAttribute(103, "ChildContent", (RenderFragment)(td => td.AddContent(104, GetValue(context, column.PropertyName, props!))));
                    row.CloseComponent();
                }
            }));
            // Shown when AvailableModels is an empty list, meaning the fetch succeeded but
            // returned no policies.
            builder.AddComponentParameter(105, "NoRecordsContent", (RenderFragment)(noRecords =>
            {
                noRecords.OpenComponent<MudText>(106);
                noRecords.AddAttribute(107, "ChildContent", (RenderFragment)(text => text.AddContent(108, "No matching records found")));
                noRecords.CloseComponent();
            }));
            builder.AddComponentParameter(109, "LoadingContent", (RenderFragment)(loading =>
            {
                loading.OpenComponent<MudText>(110);
                loading.AddAttribute(111, "ChildContent", (RenderFragment)(text => text.AddContent(112, "Loading...")));
                loading.CloseComponent();
            }));
            // Assigns the table field after render, and RowStyleFunc reads it for later rows.
            builder.AddComponentReferenceCapture(113, value => table = (MudTable<WLFulfillmentPolicy>)value);
            builder.CloseComponent();
        }

        #endregion
    }
}
