/*
 * Serves a /SalesReport page where the user picks a date range, an eBay account, a consignor and a
 * paid-only flag, then generates, views or exports a sales report. The picker, the two selector
 * components and the checkbox write these choices into fields through change callbacks. Each
 * button handler later reads those fields into a SalesReportRequest. Generate queues a background
 * job through ApiHelper, View opens ShowSalesReport in a dialog, and Export asks the API for a
 * file path and navigates to it. The three handlers prepare the end date differently before
 * sending the request.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using Newtonsoft.Json.Linq;

using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

using DordaNix.Library.Api.Requests;

using SR = DordaNix.Library.DataAccess.Models.SalesReport;

namespace SharedUserInterface.Pages;


[Route("/SalesReport")]
public class SalesReport : BasePage
{
    /// <summary>
    /// This is the value the date picker binds to, and it is the source of dates for all three
    /// actions. The constructor seeds it from StartDate and EndDate.
    /// </summary>
    private DateRange? _dateRange;
    /// <summary>
    /// The constructor seeds StartDate and EndDate. GenerateReportAsync overwrites them from
    /// _dateRange whenever that range is not null.
    /// </summary>
    [Parameter]
    public DateTime? StartDate { get; set; }
    [Parameter]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// The picker reference is captured during rendering, so it stays null until the first render.
    /// Only the picker's own action buttons use it.
    /// </summary>
    private MudDateRangePicker? _picker;
    public string? SelectedAccount { get; set; }
    public long? SelectedConsignorId { get; set; }

    /// <summary>
    /// This stays null until the checkbox changes it, and null is passed through to the request
    /// unchanged.
    /// </summary>
    public bool? OnlyPaidConsignors { get; set; }

    private SR? Report { get; set; }

    /// <summary>
    /// The default range runs from the first of the current month to today, both at midnight. For
    /// example, running at 14:05 on day 17 gives EndDate day 17 at 00:00 and StartDate day 1 at
    /// 00:00 of the same month. The DateTime constructor used here produces Unspecified kind.
    /// </summary>
    public SalesReport() : base(true)
    {
        DateTime now = DateTime.Now;
        now = new(now.Year, now.Month, now.Day);
        EndDate = now;
        now = EndDate.Value;
        StartDate = new DateTime(now.Year, now.Month, 1);

        _dateRange = new(StartDate, EndDate);

    }
    /// <summary>
    /// Users who are neither administrators nor allowed to view sales reports are stopped before
    /// any request is built. The dialog receives the request under the parameter name Request. Its
    /// result is discarded.
    /// </summary>
    private async Task ViewReportAsync()
    {
        if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewSalesReport)
        {
            DisplayError("You are not authorized to view sales report");
            return;
        }
        DateTime? startDate = _dateRange?.Start;
        DateTime? endDate = _dateRange?.End;
        if (startDate != null)
        {
            // SpecifyKind only relabels the value as UTC. The clock time is not converted.
            startDate = DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
        }
        if (endDate != null)
        {
            // A day is added so the chosen end day is covered in full. A picker end of day 17 at
            // 00:00 becomes day 18 at 00:00.
            endDate = endDate.Value.AddDays(1);
            endDate = DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);
        }

        SalesReportRequest request = new()
        {
            StartDate = startDate,
            EndDate = endDate,
            SelectedAccount = SelectedAccount,
            SelectedConsignorId = SelectedConsignorId,
            OnlyPaidConsignors = OnlyPaidConsignors
        };

        Dictionary<string, object> parameters = [];
        parameters.Add("Request", request);
        _ = await ShowComponentAsDialog(typeof(ShowSalesReport), "Sales Report", parameters).ConfigureAwait(false);
    }
    /// <summary>
    /// Export uses the same permission check as View, but it passes the picker dates as they are:
    /// no extra day and no UTC relabel. The success message is shown before the returned path is
    /// checked. If the path is blank, the page does not navigate.
    /// </summary>
    private async Task ExportReportAsync()
    {
        if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewSalesReport)
        {
            DisplayError("You are not authorized to view sales report");
            return;
        }

        SalesReportRequest request = new()
        {
            StartDate = _dateRange?.Start,
            EndDate = _dateRange?.End,
            SelectedAccount = SelectedAccount,
            SelectedConsignorId = SelectedConsignorId,
            OnlyPaidConsignors = OnlyPaidConsignors
        };

        DordaNix.Library.Api.Responses.ApiResponse response = await ApiHelper.ExportSalesReport(request).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }
        DisplayInfo("Request successfully processed.");
        // The response payload is read as a string and treated as a relative URL to navigate to.
        string? relativeFileName = JTokenToDotNetObject.Convert<string?>(response);
        if (!string.IsNullOrWhiteSpace(relativeFileName))
        {
            NavigationManager.NavigateTo(relativeFileName);
        }
    }
    /// <summary>
    /// This handler has no permission check. It copies _dateRange into the StartDate and EndDate
    /// properties, which changes them. If the range is null, their earlier values are used instead.
    /// Both dates are cut to midnight, and the end date gets an extra day. With a null start and an
    /// end of day 17 at 15:30, the request carries day 1 of the current month at 00:00 and day 18
    /// at 00:00.
    /// </summary>
    private async Task GenerateReportAsync()
    {
        DisplayInfo("Initiating background task to Generate Sales Report");
        DateTime? startDate;
        DateTime? endDate;
        SalesReportRequest request;
        DordaNix.Library.Api.Responses.ApiResponse response;

        // The range object can be non-null while Start or End is null, so the null checks below
        // are still needed.
        if (_dateRange is not null)
        {
            StartDate = _dateRange.Start;
            EndDate = _dateRange.End;
        }

        DateTime currentTime = DateTime.Now;
        DateTime date1 = DateTime.Now;
        // A missing end date falls back to tomorrow at midnight, so all of today is included.
        if (EndDate is null)
        {
            date1 = new DateTime(date1.Year, date1.Month, date1.Day);
            endDate = date1.AddDays(1);
        }
        else
        {
            date1 = EndDate.Value;
            date1 = new DateTime(date1.Year, date1.Month, date1.Day);
            endDate = date1.AddDays(1);
        }

        // A missing start date falls back to the first day of the current month.
        if (StartDate is null)
        {
            date1 = new DateTime(currentTime.Year, currentTime.Month, 1);
            startDate = date1;
        }
        else
        {
            date1 = StartDate.Value;
            startDate = new DateTime(date1.Year, date1.Month, date1.Day);
        }

        request = new SalesReportRequest()
        {
            StartDate = startDate,
            EndDate = endDate,
            SelectedAccount = SelectedAccount,
            SelectedConsignorId = SelectedConsignorId,
            OnlyPaidConsignors = OnlyPaidConsignors
        };

        response = await ApiHelper.GenerateSalesReport(request);
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }
        // Success here only means the job was queued. The message directs the user to Activity
        // Logs to follow the report's progress.
        DisplaySuccess("Sales Report generation queued. You can check the progress status using the menu option 'Activity Logs'");
    }
    /// <summary>
    /// The SelectConsignor child calls this. The value is read only when the next button handler
    /// runs.
    /// </summary>
    private void OnSelectedConsignorIdChanged(long? selectedConsignorId)
    {
        this.SelectedConsignorId = selectedConsignorId;
    }
    /// <summary>
    /// The SelectAccount child calls this. It is stored only and picked up by the next report
    /// action.
    /// </summary>
    private void OnSelectedAccountChanged(string? selectedAccount)
    {
        this.SelectedAccount = selectedAccount;
    }

    /// <summary>
    /// The page markup is built by hand. Blazor diffs renders using these literal sequence numbers,
    /// so each call site must keep its number, and the numbers must rise in source order. Gaps
    /// between them are harmless. The layout has four full-width rows for the filters, then three
    /// buttons that share a row on medium screens (md=4).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddAttribute(1, "Spacing", 1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(3);
            grid.AddAttribute(4, "xs", 12);
            grid.AddAttribute(5, "Style", "display:flex;flex-wrap:wrap;align-content:space-around;");
            grid.AddAttribute(6, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDateRangePicker>(7);
                item.AddAttribute(8, "Label", "Select start and end dates");
                item.AddAttribute(9, "Rounded", true);
                item.AddAttribute(10, "Margin", Margin.Dense);
                item.AddAttribute(11, "Color", Color.Primary);
                item.AddAttribute(12, "PickerVariant", PickerVariant.Dialog);
                item.AddAttribute(13, "Variant", Variant.Outlined);
                item.AddAttribute(14, "Editable", true);
                // The DateRange value and the DateRangeChanged callback form a two-way binding.
                // Every picker change replaces _dateRange.
                item.AddAttribute(15, "DateRange", _dateRange);
                item.AddAttribute(16, "DateRangeChanged", EventCallback.Factory.Create<DateRange>(this, value => _dateRange = value));
                // This replaces the picker's action bar with three buttons. Clear empties the
                // range and closes the picker, Cancel closes it without submitting, and Ok closes
                // it and submits the choice. The context argument is not used.
                item.AddAttribute(17, "PickerActions", (RenderFragment<MudPicker<DateTime?>>)(context => actions =>
                {
                    actions.OpenComponent<MudButton>(18);
                    actions.AddAttribute(19, "Class", "mr-auto align-self-start");
                    actions.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker!.ClearAsync(true)));
                    actions.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "Clear")));
                    actions.CloseComponent();

                    actions.OpenComponent<MudButton>(24);
                    actions.AddAttribute(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker!.CloseAsync(false)));
                    actions.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "Cancel")));
                    actions.CloseComponent();

                    actions.OpenComponent<MudButton>(29);
                    actions.AddAttribute(30, "Color", Color.Primary);
                    actions.AddAttribute(31, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker!.CloseAsync(true)));
                    actions.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, "Ok")));
                    actions.CloseComponent();
                }));
                // The reference is captured when the picker renders. Its action buttons can only
                // be clicked after that, so _picker is set by the time their handlers run.
                item.AddComponentReferenceCapture(34, reference => _picker = (MudDateRangePicker)reference);
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(36);
            grid.AddAttribute(37, "xs", 12);
            grid.AddAttribute(38, "Style", "display:flex;flex-wrap:wrap;align-content:space-around;");
            grid.AddAttribute(39, "ChildContent", (RenderFragment)(item =>
            {
                // Only a change callback is passed, so the selector is not given the current
                // SelectedAccount value.
                item.OpenComponent<SelectAccount>(40);
                item.AddAttribute(41, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, OnSelectedAccountChanged));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(43);
            grid.AddAttribute(44, "xs", 12);
            grid.AddAttribute(45, "Style", "display:flex;flex-wrap:wrap;align-content:space-around;");
            grid.AddAttribute(46, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<SelectConsignor>(47);
                item.AddAttribute(48, "SelectedConsignorIdChanged", EventCallback.Factory.Create<long?>(this, OnSelectedConsignorIdChanged));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(50);
            grid.AddAttribute(51, "xs", 12);
            grid.AddAttribute(52, "Style", "display:flex;flex-wrap:wrap;align-content:space-around;");
            grid.AddAttribute(53, "ChildContent", (RenderFragment)(item =>
            {
                // The nullable checkbox starts out bound to null, and the two-way binding writes
                // each change back to OnlyPaidConsignors.
                item.OpenComponent<MudCheckBox<bool?>>(54);
                item.AddAttribute(55, "Class", "ml-n3");
                item.AddAttribute(56, "Dense", true);
                item.AddAttribute(57, "Value", OnlyPaidConsignors);
                item.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<bool?>(this, value => OnlyPaidConsignors = value));
                item.AddAttribute(59, "ChildContent", (RenderFragment)(label => label.AddContent(60, "Only Paid Consignors?")));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(62);
            grid.AddAttribute(63, "xs", 12);
            grid.AddAttribute(64, "md", 4);
            grid.AddAttribute(65, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(66);
                // The three buttons call the generate, view and export handlers in turn. Each one
                // builds its request from the fields as they are when it is clicked.
                item.AddAttribute(67, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateReportAsync));
                item.AddAttribute(68, "Color", Color.Secondary);
                item.AddAttribute(69, "FullWidth", true);
                item.AddAttribute(70, "Variant", Variant.Outlined);
                item.AddAttribute(71, "ChildContent", (RenderFragment)(content => content.AddContent(72, "Generate Report")));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(74);
            grid.AddAttribute(75, "xs", 12);
            grid.AddAttribute(76, "md", 4);
            grid.AddAttribute(77, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(78);
                item.AddAttribute(79, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewReportAsync));
                item.AddAttribute(80, "Color", Color.Primary);
                item.AddAttribute(81, "FullWidth", true);
                item.AddAttribute(82, "Variant", Variant.Filled);
                item.AddAttribute(83, "ChildContent", (RenderFragment)(content => content.AddContent(84, "View Report")));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(86);
            grid.AddAttribute(87, "xs", 12);
            grid.AddAttribute(88, "md", 4);
            grid.AddAttribute(89, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(90);
                item.AddAttribute(91, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportReportAsync));
                item.AddAttribute(92, "Color", Color.Secondary);
                item.AddAttribute(93, "FullWidth", true);
                item.AddAttribute(94, "Variant", Variant.Outlined);
                item.AddAttribute(95, "ChildContent", (RenderFragment)(content => content.AddContent(96, "Export Report")));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
