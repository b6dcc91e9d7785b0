/*
 * Shows a dialog in which the user picks a start and end date and hands the chosen pair back to
 * whoever opened it. The StartDate and EndDate parameters seed a private DateRange once, at
 * initialisation. The MudDateRangePicker edits that range through its change callback. The
 * dialog's Ok button then checks it and closes the dialog with the two dates, while Cancel closes
 * it with a cancelled result. The picker has its own Clear, Cancel and Ok buttons, which drive the
 * picker through a captured component reference and do not close the dialog itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared;

public class GetDateRange : BasePage
{
    [Parameter]
    public DateTime StartDate { get; set; }
    [Parameter]
    public DateTime EndDate { get; set; }

    /// <summary>
    /// Holds the working selection: seeded from the parameters in OnInitializedAsync, replaced by
    /// each DateRangeChanged callback, and read by OnOk.
    /// </summary>
    private DateRange _dateRange = null!;
    /// <summary>
    /// Filled by the reference capture during rendering, so it is set before any of the picker
    /// action buttons can be clicked.
    /// </summary>
    private MudDateRangePicker _picker = null!;

    public GetDateRange() : base(true)
    {
    }

    /// <summary>
    /// The range is built only here, so parameter values that change after initialisation do not
    /// reach the picker.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        _dateRange = new DateRange(StartDate, EndDate);
    }

    /// <summary>
    /// Hand-built render tree; the sequence numbers must stay fixed per source position because
    /// Blazor's diffing matches frames by them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudBlazor.MudDialog>(0);
        __builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudGrid>(2);
            content.AddAttribute(3, "Spacing", 1);
            content.AddAttribute(4, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(5);
                grid.AddAttribute(6, "xs", 12);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(8);
                    item.AddAttribute(9, "Typo", Typo.h6);
                    item.AddAttribute(10, "GutterBottom", true);
                    item.AddAttribute(11, "ChildContent", (RenderFragment)(text => text.AddContent(12, "Specify Date Range")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(13);
                grid.AddAttribute(14, "xs", 12);
                grid.AddAttribute(15, "Style", "display:flex;flex-wrap:wrap;align-content:space-around;");
                grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudDateRangePicker>(17);
                    item.AddAttribute(18, "Label", "Select start and end dates");
                    item.AddAttribute(19, "Rounded", true);
                    item.AddAttribute(20, "Margin", Margin.Dense);
                    item.AddAttribute(21, "Color", Color.Primary);
                    // Dialog variant opens the calendar in a popup over the outer dialog, and the
                    // custom PickerActions below supply its buttons.
                    item.AddAttribute(22, "PickerVariant", PickerVariant.Dialog);
                    item.AddAttribute(23, "Variant", Variant.Outlined);
                    item.AddAttribute(24, "Editable", true);
                    item.AddAttribute(25, "DateRange", _dateRange);
                    item.AddAttribute(26, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => _dateRange = value));
                    // Replaces the picker's default buttons; the context argument is not used, and
                    // each button acts on the captured _picker instead.
                    item.AddAttribute(27, "PickerActions", (RenderFragment<MudPicker<DateTime?>>)(context => actions =>
                    {
                        actions.OpenComponent<MudButton>(28);
                        actions.AddAttribute(29, "Class", "mr-auto align-self-start");
                        actions.AddAttribute(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.ClearAsync()));
                        actions.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Clear")));
                        actions.CloseComponent();

                        actions.OpenComponent<MudButton>(33);
                        // Passing false closes the calendar popup without committing the pending
                        // selection, while the Ok button below uses the default and commits it.
                        actions.AddAttribute(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync(false)));
                        actions.AddAttribute(35, "ChildContent", (RenderFragment)(text => text.AddContent(36, "Cancel")));
                        actions.CloseComponent();

                        actions.OpenComponent<MudButton>(37);
                        actions.AddAttribute(38, "Color", Color.Primary);
                        actions.AddAttribute(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync()));
                        actions.AddAttribute(40, "ChildContent", (RenderFragment)(text => text.AddContent(41, "Ok")));
                        actions.CloseComponent();
                    }));
                    item.AddComponentReferenceCapture(42, value => _picker = (MudDateRangePicker)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            content.CloseComponent();
        }));
        __builder.AddAttribute(43, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(44);
            actions.AddAttribute(45, "Color", Color.Primary);
            actions.AddAttribute(46, "Variant", Variant.Filled);
            actions.AddAttribute(47, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOk));
            actions.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Ok")));
            actions.CloseComponent();

            actions.OpenComponent<MudButton>(50);
            actions.AddAttribute(51, "Color", Color.Secondary);
            actions.AddAttribute(52, "Variant", Variant.Outlined);
            actions.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            actions.AddAttribute(54, "ChildContent", (RenderFragment)(text => text.AddContent(55, "Cancel")));
            actions.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Supplied by MudBlazor when this component is shown through the dialog service; Close and
    /// Cancel on it end the dialog and return the result to the caller.
    /// </summary>
    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = null!;

    private void OnCancel()
    {
        MudDialog.Cancel();
    }

    /// <summary>
    /// A range with either end unset is rejected and the dialog stays open. Otherwise the result is
    /// a two-element DateTime array in the order start, end: a range from the 3rd to the 9th of a
    /// month yields those two days at indexes 0 and 1. The order of the two dates is not checked
    /// here.
    /// </summary>
    private void OnOk()
    {
        if (_dateRange == null || _dateRange.Start == null || _dateRange.End == null)
        {
            DisplayError("Please select both Start and End dates");
            return;
        }
        var result = new[] { _dateRange.Start.Value, _dateRange.End.Value };

        MudDialog.Close(DialogResult.Ok(result));
    }
}
