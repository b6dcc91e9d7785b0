/*
 * A Blazor page that lists auto-relist rules in a MudBlazor table and lets users add, edit and
 * delete them through a toolbar. OnInitializedAsync first checks that the logged-in user is an
 * administrator or may manage these rules, and only then loads the list with ShowRules. The
 * table's selection writes SelectedAutoRelistRule, which the toolbar handlers read and pass to an
 * editor dialog or a delete confirmation. After an accepted dialog, SaveAsync or Delete calls the
 * API and then reloads the whole list with ShowRules. The markup is built by hand with
 * RenderTreeBuilder, and helper methods offset a base sequence number for each element they emit.
 */
using SharedUserInterface.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;

/// <summary>
/// Routable page with no markup file; its whole UI comes from BuildRenderTree.
/// </summary>
[Route("/AutoRelistRules")]
public class AutoRelistRules : BasePage
{
    /// <summary>
    /// SVG path markup, passed as-is to MudIconButton's Icon parameter for the toolbar buttons.
    /// </summary>
    const string AddIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M18 13h-5v5c0 .55-.45 1-1 1s-1-.45-1-1v-5H6c-.55 0-1-.45-1-1s.45-1 1-1h5V6c0-.55.45-1 1-1s1 .45 1 1v5h5c.55 0 1 .45 1 1s-.45 1-1 1z\"/>";

    const string EditIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M3 17.46v3.04c0 .28.22.5.5.5h3.04c.13 0 .26-.05.35-.15L17.81 9.94l-3.75-3.75L3.15 17.1c-.1.1-.15.22-.15.36zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>";

    const string DeleteIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V9c0-1.1-.9-2-2-2H8c-1.1 0-2 .9-2 2v10zM18 4h-2.5l-.71-.71c-.18-.18-.44-.29-.7-.29H9.91c-.26 0-.52.11-.7.29L8.5 4H6c-.55 0-1 .45-1 1s.45 1 1 1h12c.55 0 1-.45 1-1s-.45-1-1-1z\"/>";


    public AutoRelistRules() : base(true)
    {
    }


    /// <summary>
    /// Rows bound to the table's Items; ShowRules replaces the list on every load, success or
    /// failure.
    /// </summary>
    List<AutoRelistRule> Models;


    /// <summary>
    /// Set once during initialization; when false, BuildPageContent renders nothing after the
    /// loading state.
    /// </summary>
    bool isPermitted;


    /// <summary>
    /// Keeps the Loading component on screen until initialization ends, including when the
    /// permission check fails.
    /// </summary>
    bool isInitialized;


    /// <summary>
    /// Filled by the component reference capture in BuildPageContent and handed to SetRowStyle for
    /// each row.
    /// </summary>
    MudTable<AutoRelistRule> table;


    /// <summary>
    /// Shared between the table selection callback, the toolbar handlers, SaveAsync and Delete; it
    /// is null when nothing is selected.
    /// </summary>
    AutoRelistRule SelectedAutoRelistRule { get; set; }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            // Either flag grants access; with neither, no rules are fetched at all.
            isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageAutoRelistRules;

            if (!isPermitted)
            {
                DisplayError("You are not authorized to view this page");

                return;
            }

            await ShowRules().ConfigureAwait(false);
        }
        finally
        {
            // In finally so the spinner is replaced even if the permission check fails or
            // ShowRules throws.
            isInitialized = true;
        }
    }


    async Task ShowRules()
    {
        var response = await ApiHelper.GetAutoRelistRules().ConfigureAwait(false);

        if (ProcessResponse(response))
        {
            // A null conversion result falls back to an empty list, so the table never gets null
            // Items after a load.
            Models = JTokenToDotNetObject.Convert<List<AutoRelistRule>>(response) ?? new List<AutoRelistRule>();
        }
        else
        {
            // On a failed response the table is emptied, not left showing stale rows.
            Models = new List<AutoRelistRule>();

            DisplayError(response.GetErrorMessages());
        }
    }


    /// <summary>
    /// Sends the selected rule to the API, then reloads the list; returns false on an API error and
    /// true after a successful save and reload.
    /// </summary>
    async Task<bool> SaveAsync()
    {
        // A RuleId of 0 means the rule has no server id yet, so it is created; any other id
        // updates that rule.
        var isAdding = (SelectedAutoRelistRule.RuleId == 0);

        // Copies only the editable fields; RuleId travels separately to the update call and
        // CreatedOn is not sent.
        var request = new AutoRelistRuleRequest
        {
            RuleName = SelectedAutoRelistRule.RuleName,
            ExecuteOnlyIfUnsold = SelectedAutoRelistRule.ExecuteOnlyIfUnsold,
            OriginalQuantity = SelectedAutoRelistRule.OriginalQuantity,
            OriginalPrice = SelectedAutoRelistRule.OriginalPrice,
            NewPricePercentage = SelectedAutoRelistRule.NewPricePercentage,
            Immediately = SelectedAutoRelistRule.Immediately,
            Hours = SelectedAutoRelistRule.Hours,
            Minutes = SelectedAutoRelistRule.Minutes,
            WillBorrow = SelectedAutoRelistRule.WillBorrow,
            IsDisabled = SelectedAutoRelistRule.IsDisabled
        };

        DordaNix.Library.Api.Responses.ApiResponse response;
        if (isAdding)
        {
            response = await ApiHelper.CreateAutoRelistRule(request).ConfigureAwait(false);
        }
        else
        {
            response = await ApiHelper.UpdateAutoRelistRule(SelectedAutoRelistRule.RuleId, request).ConfigureAwait(false);
        }

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());

            return false;
        }

        // Reloads from the server instead of patching Models, so the table shows the stored
        // values, including any id the server assigned.
        await ShowRules().ConfigureAwait(false);

        DisplaySuccess("Rule successfully saved");

        return true;
    }


    async Task Delete()
    {
        // Deletes by the id of the rule selected in the table; callers make sure a rule is
        // selected first.
        var response = await ApiHelper.DeleteAutoRelistRule(SelectedAutoRelistRule.RuleId).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
            DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());

            return;
        }

        await ShowRules().ConfigureAwait(false);

        DisplaySuccess("Rule successfully deleted");
    }



    async Task OnAddClick()
    {
        // A fresh rule instance is the dialog's model, so SaveAsync reads back whatever the editor
        // set on it.
        SelectedAutoRelistRule = new AutoRelistRule();

        var parameters = new DialogParameters
        {
            { "AutoRelistRule", SelectedAutoRelistRule },
            { "IsAdding", true }
        };

        var result = await ShowDialogAndGetResult<AutoRelistRulesEditor>("Add Rule", parameters);

        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }

        // Cleared whether or not the dialog was canceled, so the blank rule doesn't stay selected
        // for Edit or Delete.
        SelectedAutoRelistRule = null;

    }


    async Task OnEditClick()
    {
        // Guards against editing with no row chosen in the table.
        if (SelectedAutoRelistRule == null)
        {
            DisplayError(Localizer["Please select a rule to edit"]);

            return;
        }

        // Passes the selected rule itself; SaveAsync later reads its fields after the dialog
        // closes.
        var parameters = new DialogParameters
        {
            { "AutoRelistRule", SelectedAutoRelistRule },
            { "IsAdding", false }
        };

        var result = await ShowDialogAndGetResult<AutoRelistRulesEditor>("Edit Rule", parameters);

        if (!result.Canceled)
        {
            await SaveAsync().ConfigureAwait(false);
        }
    }


    async Task OnDeleteClick()
    {
        if (SelectedAutoRelistRule == null)
        {
            DisplayError("Please select a rule");

            return;
        }

        // The message shows the rule name so the user can confirm they picked the right row.
        var options = new MessageBoxOptions
        {
            Title = "Confirm delete",
            Message = $"Are you sure you want to delete rule '{SelectedAutoRelistRule.RuleName}'",
            YesText = "Yes, I'm sure'",
            NoText = "No, I changed my mind"
        };

        var result = await ShowDialogMessageBox(options);

        // Only an explicit true deletes; false, or null when the result is nullable, leaves the
        // rule.
        if (result == true)
        {
            await Delete();
        }
    }


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        // Page content goes in as a RenderFragment, so it is built again on each render and picks
        // up current state.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }


    void BuildPageContent(RenderTreeBuilder builder)
    {
        // Until initialization finishes only the spinner is drawn; the toolbar and table are not
        // built.
        if (!isInitialized)
        {
            builder.OpenComponent<Loading>(3);
            builder.CloseComponent();

            return;
        }

        if (!isPermitted)
        {
            return;
        }

        builder.OpenComponent<MudGrid>(4);
        builder.AddComponentParameter(5, "Spacing", 1);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(7);
            grid.AddComponentParameter(8, "xs", 12);
            grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudToolBar>(10);
                item.AddAttribute(11, "ChildContent", (RenderFragment)(toolBar =>
                {
                    toolBar.OpenComponent<MudSpacer>(12);
                    toolBar.CloseComponent();

                    // Each button uses nine sequence numbers from its base: 14 covers 14 to 22, so
                    // the next button starts at 24 and the last ends at 42, just before the
                    // table's 43.
                    AddToolBarButton(toolBar, 14, "Add", AddIcon, OnAddClick);
                    AddToolBarButton(toolBar, 24, "Edit", EditIcon, OnEditClick);
                    AddToolBarButton(toolBar, 34, "Delete", DeleteIcon, OnDeleteClick);
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudTable<AutoRelistRule>>(43);
        builder.AddComponentParameter(44, "Items", Models);
        builder.AddComponentParameter(45, "Dense", false);
        builder.AddComponentParameter(46, "Hover", true);
        builder.AddComponentParameter(47, "Bordered", true);
        builder.AddComponentParameter(48, "Striped", true);
        builder.AddComponentParameter(49, "FixedHeader", true);
        builder.AddComponentParameter(50, "Height", "60vh");
        builder.AddComponentParameter(51, "FixedFooter", true);
        builder.AddComponentParameter(52, "Style", "border:none;border-top:1px solid var(--a-clr);");
        // Row styling goes through SetRowStyle with the captured table reference; the row index is
        // ignored.
        builder.AddComponentParameter(53, "RowStyleFunc", new Func<AutoRelistRule, int, string>((rule, index) => SetRowStyle(table, rule)));
        builder.AddComponentParameter(54, "SelectedItem", SelectedAutoRelistRule);
        // Clicking a row stores it as the selection that Edit and Delete act on.
        builder.AddComponentParameter(55, "SelectedItemChanged", EventCallback.Factory.Create<AutoRelistRule>(this, value => SelectedAutoRelistRule = value));
        builder.AddComponentParameter(56, "HeaderContent", (RenderFragment)BuildHeader);
        // The base of 140 sits just after the header range: the last header starts at 134 and uses
        // up to 139.
        builder.AddComponentParameter(140, "RowTemplate", (RenderFragment<AutoRelistRule>)(rule => row => BuildRow(row, rule)));
        builder.AddComponentParameter(213, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(214);
            pager.AddComponentParameter(215, "HorizontalAlignment", HorizontalAlignment.Left);
            pager.CloseComponent();
        }));
        // Captures the rendered MudTable into the table field used by RowStyleFunc.
        builder.AddComponentReferenceCapture(216, value => table = (MudTable<AutoRelistRule>)value);
        builder.CloseComponent();
    }


    /// <summary>
    /// Emits a tooltip-wrapped icon button using sequence through sequence + 8; callers must space
    /// their bases at least 9 apart.
    /// </summary>
    void AddToolBarButton(RenderTreeBuilder builder, int sequence, string text, string icon, Func<Task> onClick)
    {
        builder.OpenComponent<MudTooltip>(sequence);
        builder.AddComponentParameter(sequence + 1, "Text", text);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(sequence + 3);
            tooltip.AddComponentParameter(sequence + 4, "Icon", icon);
            tooltip.AddComponentParameter(sequence + 5, "Color", Color.Primary);
            tooltip.AddComponentParameter(sequence + 6, "Size", Size.Medium);
            tooltip.AddComponentParameter(sequence + 7, "Class", "mx-2");
            // The click callback is bound to this component, so the Func<Task> handlers are
            // awaited by the event dispatch.
            tooltip.AddComponentParameter(sequence + 8, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    }


    /// <summary>
    /// Bases step by 7 because each header uses six numbers from its base.
    /// </summary>
    void BuildHeader(RenderTreeBuilder builder)
    {
        // Sort labels are plain identifiers; the table is given no sort functions in this code.
        AddSortableHeader(builder, 57, "Rule_Id_field", "Rule Id");
        AddSortableHeader(builder, 64, "Rule_Name_field", "Rule Name");
        AddSortableHeader(builder, 71, "Execute_Only_if_Unsold_field", "Execute Only if Unsold?");
        AddSortableHeader(builder, 78, "Original_Quantity_field", "Original Quantity?");
        AddSortableHeader(builder, 85, "Original_Price_field", "Original Price?");
        AddSortableHeader(builder, 92, "New_Price_field", "New Price (%)");
        AddSortableHeader(builder, 99, "Execute_Immediately_field", "Execute Immediately?");
        AddSortableHeader(builder, 106, "After_Hours_field", "After Hours");
        AddSortableHeader(builder, 113, "After_Minutes_field", "After Minutes");
        AddSortableHeader(builder, 120, "Disabled_field", "Disabled?");
        AddSortableHeader(builder, 127, "Borrow_field", "Borrow?");
        AddSortableHeader(builder, 134, "Created_On_field", "Created On");
    }


    /// <summary>
    /// Uses sequence through sequence + 5 for the cell, the sort label and its text.
    /// </summary>
    static void AddSortableHeader(RenderTreeBuilder builder, int sequence, string sortLabel, string title)
    {
        builder.OpenComponent<MudTh>(sequence);
        builder.AddAttribute(sequence + 1, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTableSortLabel<AutoRelistRule>>(sequence + 2);
            header.AddComponentParameter(sequence + 3, "SortLabel", sortLabel);
            header.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(label => label.AddContent(sequence + 5, title)));
            header.CloseComponent();
        }));
        builder.CloseComponent();
    }


    /// <summary>
    /// Cells are laid out in the same column order as BuildHeader, so data lines up under the right
    /// header.
    /// </summary>
    static void BuildRow(RenderTreeBuilder builder, AutoRelistRule rule)
    {
        AddTextCell(builder, 141, "Rule Id", rule.RuleId);
        AddTextCell(builder, 146, "Rule Name", rule.RuleName);
        // Only this column gets a CSS class, so it takes seven sequence numbers (151 to 157) and
        // the next base is 159.
        AddCheckBoxCell(builder, 151, "Execute Only if Unsold?", rule.ExecuteOnlyIfUnsold, "mx-auto");
        AddCheckBoxCell(builder, 159, "Original Quantity?", rule.OriginalQuantity);
        AddCheckBoxCell(builder, 166, "Original Price?", rule.OriginalPrice);
        AddTextCell(builder, 173, "New Price (%)", rule.NewPricePercentage);
        AddCheckBoxCell(builder, 178, "Execute Immediately?", rule.Immediately);
        AddTextCell(builder, 185, "After Hours", rule.Hours);
        AddTextCell(builder, 190, "After Minutes", rule.Minutes);
        AddCheckBoxCell(builder, 195, "Disabled?", rule.IsDisabled);
        AddCheckBoxCell(builder, 202, "Borrow?", rule.WillBorrow);
        AddTextCell(builder, 209, "Created On", rule.CreatedOn);
    }


    /// <summary>
    /// Uses sequence through sequence + 3; AddContent renders the value's text form, so numbers and
    /// dates need no formatting here.
    /// </summary>
    static void AddTextCell(RenderTreeBuilder builder, int sequence, string dataLabel, object value)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", dataLabel);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell => cell.AddContent(sequence + 3, value)));
        builder.CloseComponent();
    }


    /// <summary>
    /// Uses up to seven numbers with a CSS class and six without; the check box is read-only, so
    /// rows only display flags.
    /// </summary>
    static void AddCheckBoxCell(RenderTreeBuilder builder, int sequence, string dataLabel, bool value, string cssClass = null)
    {
        builder.OpenComponent<MudTd>(sequence);
        builder.AddComponentParameter(sequence + 1, "DataLabel", dataLabel);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(cell =>
        {
            cell.OpenComponent<MudCheckBox<bool>>(sequence + 3);
            cell.AddComponentParameter(sequence + 4, "Value", value);

            if (cssClass != null)
            {
                cell.AddComponentParameter(sequence + 5, "Class", cssClass);
            }

            // ReadOnly takes the class's slot when no class is given: for base 159 it lands at
            // 164, and for 151 with a class it lands at 157.
            cell.AddComponentParameter(cssClass != null ? sequence + 6 : sequence + 5, "ReadOnly", true);
            cell.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
