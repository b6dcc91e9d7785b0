/*
 * Displays the auto list rules that the API returns in a MudBlazor table and lets permitted users
 * add, edit and delete them. OnInitializedAsync checks the logged-in user's rights and then calls
 * ShowRules, which loads the list, shifts its times to local time and triggers the render. The
 * toolbar handlers open the AutoListRulesEditor dialog or a confirmation box, then hand off to
 * SaveAsync or Delete, which call the API and reload the list through ShowRules.
 * SelectedAutoListRule is the state they share: the table's selection sets it, the dialogs receive
 * it, and SaveAsync validates and sends its values. Times are kept local on screen and converted
 * back to UTC only when a request is built.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Helpers;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    /// <summary>
    /// Auto list rule page.
    /// </summary>
    [Route("/AutoListRules")]
    public class AutoListRules : BasePage
    {
        /// <summary>
        /// Each icon constant holds SVG path markup that AddToolBarButton passes to MudIconButton
        /// as its Icon.
        /// </summary>
        private const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";
        private const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";
        private const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";

        /// <summary>
        /// Set by the component reference capture in BuildRenderTree and passed to SetRowStyle for
        /// every row.
        /// </summary>
        private MudTable<AutoListRule> table;
        /// <summary>
        /// Decides whether BuildRenderTree draws anything beyond the loading state.
        /// </summary>
        private bool isPermitted;
        /// <summary>
        /// Stays false until OnInitializedAsync finishes, so the loading component shows until
        /// then.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Snapshot of the selected rule's times taken in OnEditClick before the dialog opens, so
        /// IsValidForEdit can tell which times the user changed.
        /// </summary>
        private DateTime originalStartTime;
        private DateTime? originalEndTime;

        /// <summary>
        /// Replaced with a fresh list on each successful ShowRules and bound to the table's Items;
        /// null until the first successful load.
        /// </summary>
        private List<AutoListRule> AvailableAutoListRules { get; set; }
        /// <summary>
        /// Null means no rule is selected; OnEditClick and OnDeleteClick check for this before
        /// using it.
        /// </summary>
        private AutoListRule SelectedAutoListRule { get; set; }
        /// <summary>
        /// Column metadata with localized titles and data types, appended to by BuildListOfColumns.
        /// </summary>
        private List<ColumnProperty> AvailableColumns { get; } = new();

        public AutoListRules() : base(true)
        {
        }

        /// <inheritdoc  />
        protected override async Task OnInitializedAsync()
        {
            // Runs the base initialization before LoggedInUser is read below.
            await base.OnInitializedAsync().ConfigureAwait(false);

            try
            {
                // Administrators get access regardless of the specific auto list rule permission.
                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageAutoListRules;
                if (!isPermitted)
                {
                    DisplayError("You are not authorized to view this page");
                    // Returning here skips loading the rules, but the finally block still marks
                    // the page initialized, so the render shows an empty container instead of the
                    // loading component.
                    return;
                }

                await ShowRules().ConfigureAwait(false);
            }
            finally
            {
                // Set in finally so the loading component is replaced even when ShowRules throws
                // or the user is refused.
                isInitialized = true;
            }
        }

        /// <summary>
        /// Fetches all rules from the API, stores them and prepares them for display; on failure
        /// the previous list is left untouched.
        /// </summary>
        private async Task ShowRules()
        {
            // get the rules.
            var response = await ApiHelper.GetAutoListRules().ConfigureAwait(false);

            // ProcessResponse decides success; only then is the response converted into rules.
            if (ProcessResponse(response))
            {
                // convert the response result into a list of rules
                AvailableAutoListRules = JTokenToDotNetObject.Convert<List<AutoListRule>>(response);
                // Times are converted to local before anything renders, so the table and the
                // editor dialog see local values.
                ConvertToLocalTimeZone();
                BuildListOfColumns();
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }

        /// <summary>
        /// Rewrites every time field of each loaded rule in place; for example, with a local offset
        /// of +2 hours, a StartTime of 10:00 UTC becomes 12:00. SaveAsync reverses this with
        /// ToUniversalTime.
        /// </summary>
        private void ConvertToLocalTimeZone()
        {
            if (AvailableAutoListRules is null)
            {
                return;
            }
            foreach (var autoListRule in AvailableAutoListRules)
            {
                autoListRule.DateCreated = autoListRule.DateCreated.ToLocalTime();
                autoListRule.DateLastUpdated = autoListRule.DateLastUpdated.ToLocalTime();
                // A rule without an end time keeps a null EndTime.
                autoListRule.EndTime = autoListRule.EndTime?.ToLocalTime();
                autoListRule.NextExecutionTime = autoListRule.NextExecutionTime.ToLocalTime();
                autoListRule.StartTime = autoListRule.StartTime.ToLocalTime();
            }
        }

        /// <summary>
        /// Appends one column description per displayed rule property, using nameof so a renamed
        /// property stays matched to its column.
        /// </summary>
        private void BuildListOfColumns()
        {
            // rule id
            var columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.RuleId), ColumnTitle = Localizer["Rule Id"], DataType = DataTypeEnum.Number };
            AvailableColumns.Add(columnProperty);

            // rule name
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.RuleName), ColumnTitle = Localizer["Rule Name"], DataType = DataTypeEnum.String };
            AvailableColumns.Add(columnProperty);

            // starts at
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.StartTime), ColumnTitle = Localizer["Rule Starts At"], DataType = DataTypeEnum.DateTime };
            AvailableColumns.Add(columnProperty);

            // ends at
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.EndTime), ColumnTitle = Localizer["Rule Ends At"], DataType = DataTypeEnum.String };
            AvailableColumns.Add(columnProperty);

            // frequency
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.ExecutionIntervalInDays), ColumnTitle = Localizer["Execution Frequency (in days)"], DataType = DataTypeEnum.Number };
            AvailableColumns.Add(columnProperty);

            // disabled
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.IsDisabled), ColumnTitle = Localizer["Disabled?"], DataType = DataTypeEnum.Boolean };
            AvailableColumns.Add(columnProperty);

            // next execution
            columnProperty = new ColumnProperty { PropertyName = nameof(AutoListRule.NextExecutionTime), ColumnTitle = Localizer["Next Execution Time"], DataType = DataTypeEnum.DateTime };
            AvailableColumns.Add(columnProperty);
        }

        /// <summary>
        /// Validates SelectedAutoListRule, sends it to the create or update endpoint and reloads
        /// the list; returns true only when validation and the API call both succeed.
        /// </summary>
        private async Task<bool> SaveAsync()
        {
            // determine if we are adding or updating
            var isAdding = SelectedAutoListRule.RuleId == 0;
            if (isAdding)
            {
                // New and edited rules are validated differently, mainly in how start and end
                // times in the past are handled.
                if (!IsValidForNew()) return false;
            }
            else
            {
                if (!IsValidForEdit()) return false;
            }

            // Times go back to UTC here because ConvertToLocalTimeZone made them local on load;
            // RuleId is not part of the body and goes to UpdateAutoListRule as its own argument.
            var request = new AutoListRuleRequest
            {
                RuleName = SelectedAutoListRule.RuleName,
                StartTime = SelectedAutoListRule.StartTime.ToUniversalTime(),
                EndTime = SelectedAutoListRule.EndTime?.ToUniversalTime(),
                ExecutionIntervalInDays = SelectedAutoListRule.ExecutionIntervalInDays,
                IsDisabled = SelectedAutoListRule.IsDisabled
            };

            ApiResponse response;
            if (isAdding)
            {
                response = await ApiHelper.CreateAutoListRule(request).ConfigureAwait(false);
            }
            else
            {
                response = await ApiHelper.UpdateAutoListRule(SelectedAutoListRule.RuleId, request).ConfigureAwait(false);
            }

            // check the response
            if (!ProcessResponse(response))
            {
                // reload the data even on failure. some data may have been set
                await ShowRules().ConfigureAwait(false);

                // ShowRules replaces the list with fresh objects from the API, so any values the
                // dialog changed on the old object no longer appear in the table.
                DisplayError(response.GetErrorMessages());
                return false;
            }

            // show the data
            await ShowRules().ConfigureAwait(false);

            // After the reload SelectedAutoListRule still refers to an object that is no longer in
            // the list; the calling handlers clear it.
            DisplaySuccess("Rule successfully saved");
            return true;
        }

        /// <summary>
        /// Checks run in order and only the first failure is shown, for example an empty name is
        /// reported even if the interval is also 0.
        /// </summary>
        private bool IsValidForNew()
        {
            var autoListRule = SelectedAutoListRule;
            if (string.IsNullOrWhiteSpace(autoListRule.RuleName))
            {
                DisplayError("Rule name must be entered");
                return false;
            }

            // Comparing a null EndTime yields false in C#, so a rule with no end time passes this
            // check.
            if (autoListRule.EndTime < autoListRule.StartTime)
            {
                DisplayError("End time can't be earlier than start time");
                return false;
            }

            // cannot set to the past when creating new
            if (autoListRule.StartTime < DateTime.Now)
            {
                DisplayError("Start time can not be in the past");
                return false;
            }

            // An interval of 0 or a negative number is rejected; 1 is the smallest accepted value.
            if (autoListRule.ExecutionIntervalInDays < 1)
            {
                DisplayError("Frequency can not be less than 1");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same name, ordering and interval checks as IsValidForNew, but time checks
        /// run only on times that differ from the snapshot taken in OnEditClick, so an unchanged
        /// start time already in the past is accepted.
        /// </summary>
        private bool IsValidForEdit()
        {
            var autoListRule = SelectedAutoListRule;

            if (string.IsNullOrWhiteSpace(autoListRule.RuleName))
            {
                DisplayError("Rule name must be entered");
                return false;
            }

            if (autoListRule.EndTime < autoListRule.StartTime)
            {
                DisplayError("End time can't be earlier than start time");
                return false;
            }

            if (autoListRule.ExecutionIntervalInDays < 1)
            {
                DisplayError("Frequency can not be less than 1");
                return false;
            }

            // start timszes
            if (autoListRule.StartTime != originalStartTime)
            {
                // playing with dates
                // 1. cannot change start time if the start time has already passed
                if (originalStartTime < DateTime.Now)
                {
                    DisplayError("Start time can not be changed after the rule has already started");
                    return false;
                }

                // 2. cannot set to the past
                if (autoListRule.StartTime < DateTime.Now)
                {
                    DisplayError("Start time can not be set to be in the past");
                    return false;
                }
            }


            // end times
            if (autoListRule.EndTime != originalEndTime)
            {
                // cannot set to the past
                if (autoListRule.EndTime < DateTime.Now)
                {
                    DisplayError("End time can not be set to be in the past");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes the selected rule through the API; on failure the selection and the current list
        /// are kept and only an error is shown.
        /// </summary>
        private async Task Delete()
        {
            var response = await ApiHelper.DeleteAutoListRule(SelectedAutoListRule.RuleId).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError($"An error occurred while deleting. Error: {response.GetErrorMessages()}");
                return;
            }

            // reload
            SelectedAutoListRule = null;
            await ShowRules().ConfigureAwait(false);

            // show the user the response
            DisplaySuccess("Rule successfully deleted");
        }

        /// <summary>
        /// Creates an empty rule, lets the editor dialog fill it, and saves it unless the dialog
        /// was canceled.
        /// </summary>
        private async Task OnAddClick()
        {
            SelectedAutoListRule = new AutoListRule();
            // The keys must match the editor's parameter property names; nameof keeps them tied to
            // AutoListRulesEditor.
            var parameters = new DialogParameters { { nameof(AutoListRulesEditor.AutoListRule), SelectedAutoListRule }, { nameof(AutoListRulesEditor.IsAdding), true } };

            var dialogResult = await ShowDialogAndGetResult<AutoListRulesEditor>("Add Rule", parameters).ConfigureAwait(false);

            // SaveAsync reads the values from SelectedAutoListRule itself, not from the dialog
            // result.
            if (!dialogResult.Canceled)
            {
                await SaveAsync().ConfigureAwait(false);
            }

            // The selection is cleared whether the dialog was canceled, the save failed or it
            // succeeded.
            SelectedAutoListRule = null;
        }

        private async Task OnEditClick()
        {
            // Editing needs a row selected in the table first.
            if (SelectedAutoListRule is null)
            {
                DisplayError(Localizer["Please select a rule to edit"]);
                return;
            }

            // Taken before the dialog opens, so IsValidForEdit compares against the values the
            // rule had before editing.
            originalStartTime = SelectedAutoListRule.StartTime;
            originalEndTime = SelectedAutoListRule.EndTime;
            var parameters = new DialogParameters { { nameof(AutoListRulesEditor.AutoListRule), SelectedAutoListRule }, { nameof(AutoListRulesEditor.IsAdding), false } };
            var dialogResult = await ShowDialogAndGetResult<AutoListRulesEditor>("Edit Rule", parameters);

            if (!dialogResult.Canceled)
            {
                await SaveAsync().ConfigureAwait(false);
            }

            SelectedAutoListRule = null;
        }

        /// <summary>
        /// Asks for confirmation before calling Delete, naming the selected rule in the message.
        /// </summary>
        private async Task OnDeleteClick()
        {
            if (SelectedAutoListRule is null)
            {
                DisplayError("Please select a rule");
                return;
            }

            // confirm the delet first
            var options = new MessageBoxOptions
            {
                Title = "Confirm delete",
                Message = $"Are you sure you want to delete rule '{SelectedAutoListRule.RuleName}'",
                YesText = "Yes, I'm sure'",
                NoText = "No, I changed my mind"
            };
            var response = await ShowDialogMessageBox(options);
            // Only an explicit true result deletes the rule; any other answer leaves it in place.
            if (response == true)
            {
                await Delete();
            }
        }

        /// <inheritdoc  />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Builds the page by hand with fixed sequence numbers per call site, so Blazor's diff
            // can match the same frames between renders.
            builder.OpenComponent<MudContainer>(0);
            builder.AddAttribute(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                if (!isInitialized)
                {
                    containerBuilder.OpenComponent<Loading>(3);
                    containerBuilder.CloseComponent();
                    return;
                }

                // A refused user sees only the error shown in OnInitializedAsync, with no toolbar
                // or table.
                if (!isPermitted)
                {
                    return;
                }

                // tool bar
                containerBuilder.OpenComponent<MudGrid>(4);
                containerBuilder.AddAttribute(5, "Spacing", 1);
                containerBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(gridBuilder =>
                {
                    gridBuilder.OpenComponent<MudItem>(7);
                    gridBuilder.AddAttribute(8, "xs", 12);
                    gridBuilder.AddAttribute(9, "ChildContent", (RenderFragment)(itemBuilder =>
                    {
                        itemBuilder.OpenComponent<MudToolBar>(10);
                        itemBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(toolBarBuilder =>
                        {
                            // The spacer takes the free width in the toolbar, so the buttons after
                            // it sit at the right end.
                            toolBarBuilder.OpenComponent<MudSpacer>(12);
                            toolBarBuilder.CloseComponent();
                            AddToolBarButton(toolBarBuilder, "Add", AddIcon, OnAddClick);
                            AddToolBarButton(toolBarBuilder, "Edit", EditIcon, OnEditClick);
                            AddToolBarButton(toolBarBuilder, "Delete", DeleteIcon, OnDeleteClick);
                        }));
                        itemBuilder.CloseComponent();
                    }));
                    gridBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();

                // rules table
                containerBuilder.OpenComponent<MudTable<AutoListRule>>(13);
                containerBuilder.AddAttribute(14, "Items", AvailableAutoListRules);
                containerBuilder.AddAttribute(15, "Dense", false);
                containerBuilder.AddAttribute(16, "Hover", true);
                containerBuilder.AddAttribute(17, "Bordered", true);
                containerBuilder.AddAttribute(18, "Striped", true);
                containerBuilder.AddAttribute(19, "FixedHeader", true);
                containerBuilder.AddAttribute(20, "Height", "60vh");
                containerBuilder.AddAttribute(21, "FixedFooter", true);
                containerBuilder.AddAttribute(22, "Style", "border:none;border-top:1px solid var(--a-clr);");
                // The row index is ignored; styling depends only on the captured table and the
                // rule.
                containerBuilder.AddAttribute(23, "RowStyleFunc", new Func<AutoListRule, int, string>((rule, index) => SetRowStyle(table, rule)));
                // SelectedItem and SelectedItemChanged form a two-way binding, so clicking a row
                // sets SelectedAutoListRule for the edit and delete handlers.
                containerBuilder.AddAttribute(24, "SelectedItem", SelectedAutoListRule);
                containerBuilder.AddAttribute(25, "SelectedItemChanged", EventCallback.Factory.Create<AutoListRule>(this, value => { SelectedAutoListRule = value; }));
                // Header cells are added in the same order as the data cells in RowTemplate, so
                // each title sits above its value.
                containerBuilder.AddAttribute(26, "HeaderContent", (RenderFragment)(headerBuilder =>
                {
                    AddHeaderCell(headerBuilder, "rule_id_field", "Rule Id");
                    AddHeaderCell(headerBuilder, "rule_name_field", "Rule Name");
                    AddHeaderCell(headerBuilder, "starts_at_field", "Starts at");
                    AddHeaderCell(headerBuilder, "ends_at_field", "Ends at");
                    AddHeaderCell(headerBuilder, "frequency_field", "Frequency");
                    AddHeaderCell(headerBuilder, "disabled_field", "Disabled?");
                    AddHeaderCell(headerBuilder, "next_execution_at_field", "Next Execution at");
                }));
                containerBuilder.AddAttribute(27, "RowTemplate", (RenderFragment<AutoListRule>)(context => rowBuilder =>
                {
                    AddDataCell(rowBuilder, "Rule Id", context.RuleId);
                    AddDataCell(rowBuilder, "Rule Name", context.RuleName);
                    AddDataCell(rowBuilder, "Starts at", context.StartTime);
                    AddDataCell(rowBuilder, "Ends at", context.EndTime);
                    AddDataCell(rowBuilder, "Frequency", context.ExecutionIntervalInDays);
                    AddDataCell(rowBuilder, "Disabled?", context.IsDisabled);
                    AddDataCell(rowBuilder, "Next Execution at", context.NextExecutionTime);
                }));
                containerBuilder.AddAttribute(28, "PagerContent", (RenderFragment)(pagerBuilder =>
                {
                    pagerBuilder.OpenComponent<MudTablePager>(29);
                    pagerBuilder.AddAttribute(30, "HorizontalAlignment", HorizontalAlignment.Left);
                    pagerBuilder.CloseComponent();
                }));
                // Captures the rendered table into the table field after render, so table is null
                // during the first render pass.
                containerBuilder.AddComponentReferenceCapture(31, value => table = (MudTable<AutoListRule>)value);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one icon button wrapped in a tooltip; the tooltip text doubles as the button's
        /// visible label.
        /// </summary>
        private void AddToolBarButton(RenderTreeBuilder builder, string tooltip, string icon, Func<Task> onClick)
        {
            builder.OpenComponent<MudTooltip>(0);
            builder.AddAttribute(1, "Text", tooltip);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenComponent<MudIconButton>(3);
                tooltipBuilder.AddAttribute(4, "Icon", icon);
                tooltipBuilder.AddAttribute(5, "Color", Color.Primary);
                tooltipBuilder.AddAttribute(6, "Size", Size.Medium);
                tooltipBuilder.AddAttribute(7, "Class", "mx-2");
                // Creating the callback with this as its receiver makes Blazor re-render the page
                // after the async handler completes, which shows the reloaded list.
                tooltipBuilder.AddAttribute(8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                tooltipBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one header cell whose title is wrapped in a sort label for the AutoListRule table.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, string sortLabel, string title)
        {
            builder.OpenComponent<MudTh>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(cellBuilder =>
            {
                cellBuilder.OpenComponent<MudTableSortLabel<AutoListRule>>(2);
                cellBuilder.AddAttribute(3, "SortLabel", sortLabel);
                cellBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(labelBuilder => labelBuilder.AddContent(5, title)));
                cellBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one data cell; value is rendered through its ToString, so a null EndTime produces
        /// an empty cell, and dataLabel names the column when the table shows rows in its stacked
        /// layout.
        /// </summary>
        private static void AddDataCell(RenderTreeBuilder builder, string dataLabel, object value)
        {
            builder.OpenComponent<MudTd>(0);
            builder.AddAttribute(1, "DataLabel", dataLabel);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(cellBuilder => cellBuilder.AddContent(3, value)));
            builder.CloseComponent();
        }
    }
}
