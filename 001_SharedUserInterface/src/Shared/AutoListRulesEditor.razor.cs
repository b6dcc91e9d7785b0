/*
 * A MudBlazor dialog that edits an AutoListRule passed in as a parameter, with its render tree
 * written out by hand. Each field's ValueChanged callback writes straight into that rule object,
 * so edits change the caller's instance as they are typed. Save runs validation and closes the
 * dialog with an Ok result that carries no data. Cancel closes with a Cancel result, but edits
 * already made stay on the object. IsAdding only chooses which validator runs.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

using Newtonsoft.Json;


using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

public class AutoListRulesEditor : BasePage
{
    /// <summary>
    /// This markup is emitted at sequence 0, ahead of the dialog. It gives the content area a
    /// minimum height and makes it scroll within clamped bounds. Below 530px wide, the dialog fills
    /// the full width and the viewport height.
    /// </summary>
    private const string DialogStyle = """
        <style>
            .mud-dialog-content {
                min-height: 28rem;
                max-height: clamp(28rem, 74vh, 36rem);
                overflow: auto;
            }

            @media (max-width: 530px) {
                .mud-dialog {
                    width: 100%;
                    height: 100vh;
                }

                .mud-dialog-content {
                    min-height: 28rem;
                    max-height: clamp(28rem, 74vh, 36rem);
                    overflow: auto;
                }
            }
        </style>

        """;

    /// <summary>
    /// This is cascaded in when the component is shown through the MudBlazor dialog service. OnSave
    /// and OnCancel dereference it, so it is null if the component is rendered outside a dialog.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// The rule must be set before the first render, because BuildRenderTree and the validators
    /// read its members without a null check.
    /// </summary>
    [Parameter]
    public AutoListRule AutoListRule { get; set; }

    [Parameter]
    public bool IsAdding { get; set; }

    [Parameter]
    public EventCallback<bool> OnClose { get; set; }

    public AutoListRulesEditor() : base(false)
    {
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, showing a single message.
    /// Example: with a valid name, no end time and ExecutionIntervalInDays of 0, the first two
    /// checks pass and the interval check fails with the frequency message.
    /// </summary>
    private bool IsValidForNew()
    {
        if (string.IsNullOrWhiteSpace(AutoListRule.RuleName))
        {
            DisplayError("Rule name must be entered");
            return false;
        }

        // A null EndTime means the rule has no end, so the ordering check is skipped.
        if (AutoListRule.EndTime is not null)
        {
            if (AutoListRule.EndTime < AutoListRule.StartTime)
            {
                DisplayError("End time must be after start time");
                return false;
            }
        }

        if (AutoListRule.ExecutionIntervalInDays <= 0)
        {
            DisplayError("Frequency must be a positive number");
            return false;
        }

        return true;
    }

    private bool IsValidForEdit()
    {
        return IsValidForNew();
    }

    /// <summary>
    /// Neither branch passes data in the result, so the edited values are only reachable through
    /// the AutoListRule instance. If validation fails, the dialog stays open with the error shown.
    /// </summary>
    private void OnSave()
    {
        if (IsAdding)
        {
            if (IsValidForNew())
            {
                MudDialog.Close(DialogResult.Ok<object>(null));
            }

            return;
        }

        if (IsValidForEdit())
        {
            MudDialog.Close(DialogResult.Ok<object>(null));
        }
    }

    private void OnCancel()
    {
        // Field edits were already written to AutoListRule, so cancelling does not undo them.
        MudDialog.Close(DialogResult.Cancel());
    }

    private void OnStartTimeChanged(DateTime? dateTime)
    {
        ConsoleWriteLine($"Setting start time to: {dateTime}");
        // StartTime is a non-nullable DateTime, so clearing the picker stores DateTime.MinValue
        // instead of null. An end time can never be earlier than that value.
        AutoListRule.StartTime = dateTime ?? DateTime.MinValue;
    }

    private void OnEndTimeChanged(DateTime? dateTime)
    {
        ConsoleWriteLine($"Setting end time to: {dateTime}");
        AutoListRule.EndTime = dateTime;
    }

    /// <summary>
    /// Each call site has a fixed literal sequence number so Blazor's diffing can match frames
    /// across renders. The numbers must keep increasing within each builder, and gaps such as 10,
    /// 16 and 22 are allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, DialogStyle);

        builder.OpenComponent<MudDialog>(1);
        // The fragment reads AutoListRule's current values each time it renders, so the fields
        // show whatever the callbacks last wrote.
        builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(3);
            content.AddComponentParameter(4, "Margin", Margin.Dense);
            content.AddComponentParameter(5, "Label", "Rule name");
            content.AddComponentParameter(6, "Variant", Variant.Outlined);
            content.AddComponentParameter(7, "Class", "mt-4");
            content.AddComponentParameter(8, "Value", AutoListRule.RuleName);
            content.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => AutoListRule.RuleName = value));
            content.CloseComponent();

            content.OpenComponent<WLDateTimePicker>(11);
            content.AddComponentParameter(12, "DateLabel", "Start date");
            content.AddComponentParameter(13, "TimeLabel", "Start time");
            // The cast is needed because the picker's SelectedDate takes a nullable DateTime while
            // StartTime is not nullable.
            content.AddComponentParameter(14, "SelectedDate", (DateTime?)AutoListRule.StartTime);
            content.AddComponentParameter(15, "SelectedDateChanged", EventCallback.Factory.Create<DateTime?>(this, OnStartTimeChanged));
            content.CloseComponent();

            content.OpenComponent<WLDateTimePicker>(17);
            content.AddComponentParameter(18, "DateLabel", "End date");
            content.AddComponentParameter(19, "TimeLabel", "End time");
            content.AddComponentParameter(20, "SelectedDate", AutoListRule.EndTime);
            content.AddComponentParameter(21, "SelectedDateChanged", EventCallback.Factory.Create<DateTime?>(this, OnEndTimeChanged));
            content.CloseComponent();

            content.OpenComponent<MudNumericField<long>>(23);
            content.AddComponentParameter(24, "Margin", Margin.Dense);
            // Min 0 limits what the field lets the user enter, so any positive value passes
            // IsValidForNew.
            content.AddComponentParameter(25, "Min", 0L);
            content.AddComponentParameter(26, "Max", long.MaxValue);
            content.AddComponentParameter(27, "Format", "N0");
            content.AddComponentParameter(28, "Label", "Frequency (in days)");
            content.AddComponentParameter(29, "Variant", Variant.Outlined);
            content.AddComponentParameter(30, "Class", "mt-4");
            content.AddComponentParameter(31, "Value", AutoListRule.ExecutionIntervalInDays);
            content.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<long>(this, value => AutoListRule.ExecutionIntervalInDays = value));
            content.CloseComponent();

            content.OpenComponent<MudSwitch<bool>>(34);
            content.AddComponentParameter(35, "Color", Color.Primary);
            content.AddComponentParameter(36, "Label", "Disabled?");
            content.AddComponentParameter(37, "Class", "mt-4");
            content.AddComponentParameter(38, "Value", AutoListRule.IsDisabled);
            content.AddComponentParameter(39, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => AutoListRule.IsDisabled = value));
            content.CloseComponent();
        }));
        // The buttons stack in a column and are centred on small screens. From the md breakpoint
        // up, they sit in a row aligned to the right.
        builder.AddAttribute(40, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenElement(41, "div");
            actions.AddAttribute(42, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");

            actions.OpenComponent<MudButton>(43);
            actions.AddComponentParameter(44, "Color", Color.Primary);
            actions.AddComponentParameter(45, "Variant", Variant.Filled);
            actions.AddComponentParameter(46, "Class", "mb-3");
            actions.AddComponentParameter(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
            actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Save")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(51);
            actions.AddComponentParameter(52, "Color", Color.Secondary);
            actions.AddComponentParameter(53, "Variant", Variant.Outlined);
            // The left margin appears only at md and lg widths, where the buttons share a row. At
            // smaller widths they stack with no left margin.
            actions.AddComponentParameter(54, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
            actions.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, "Cancel")));
            actions.CloseComponent();

            actions.CloseElement();
        }));
        builder.CloseComponent();
    }
}
