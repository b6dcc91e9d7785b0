/*
 * Renders a consignor report page with a date range picker, account and consignor selectors and
 * four action buttons, and turns the chosen filters into report requests. The picker and the two
 * selectors write the user's choices into _dateRange, SelectedAccount and SelectedConsignorId
 * through change callbacks, and each button handler reads that shared state when it is clicked.
 * Viewing opens a ShowConsignorReport dialog. Generating starts a report through WLWebApiClient.
 * Exporting and building a statement call ApiHelper and then navigate to the file name it returns.
 * Each handler prepares the dates differently, so a change to date handling must be made in each
 * handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Pages
{
    [Route("/ConsignorReport")]
    public class ConsignorReport : BasePage
    {
        /// <summary>
        /// Only seeds _dateRange in the constructor. The action handlers read _dateRange, so a
        /// value set on this parameter later does not change the dates they use.
        /// </summary>
        [Parameter]
        public DateTime? StartDate { get; set; }

        [Parameter]
        public DateTime? EndDate { get; set; }

        public string SelectedAccount { get; set; }

        public long? SelectedConsignorId { get; set; }
        
        /// <summary>
        /// Holds an enum member name as text, because interpolating an enum yields its name.
        /// ExportReportAsync compares against these names, while ViewReportAsync and
        /// GenerateStatementAsync pass the string on unchanged.
        /// </summary>
        public string ConsignorPaidStatus { get; set; } = $"{ConsignorPaidStatusEnum.BothPaidAndUnpaidConsignors}";
        
        public ConsignorReport() : base(true)
        {
            // Uses local time and drops the time of day. If today is the 17th, the default range
            // runs from midnight on the 1st of this month to midnight on the 17th.
            var now = DateTime.Now;
            EndDate = new DateTime(now.Year, now.Month, now.Day);
            StartDate = new DateTime(EndDate.Value.Year, EndDate.Value.Month, 1);
            _dateRange = new DateRange(StartDate, EndDate);
        }
        
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }
        
        /// <summary>
        /// Opens the report in a dialog rather than calling the API here; the ShowConsignorReport
        /// component receives the request through its Request parameter.
        /// </summary>
        private async Task ViewReportAsync()
        {
            // Administrators and users with the consignor report permission may proceed; anyone
            // else gets an error and no dialog opens.
            if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewConsignorReport)
            {
                DisplayError(
                    "You are not authorized to view consignor report");
                return;
            }

            DateTime? startDate = _dateRange?.Start;
            DateTime? endDate = _dateRange?.End;

            if (startDate.HasValue)
            {
                // SpecifyKind only relabels the value as UTC without shifting the clock time, so
                // the picked local midnight is sent as midnight UTC.
                startDate =  DateTime.SpecifyKind(startDate.Value, DateTimeKind.Utc);
            }
            
            if (endDate.HasValue)
            {
                // Moves the end to the midnight after the chosen last day so that the whole day
                // falls inside the range. For an end on the 17th, the request carries midnight on
                // the 18th.
                endDate = endDate.Value.AddDays(1);
                endDate =  DateTime.SpecifyKind(endDate.Value, DateTimeKind.Utc);
            }
            
            SalesReportRequest request = new SalesReportRequest
            {
                StartDate = startDate,
                EndDate = endDate,
                SelectedAccount = SelectedAccount,
                SelectedConsignorId = SelectedConsignorId,
                ConsignorPaidStatus = ConsignorPaidStatus
            };
            await ShowComponentAsDialog(typeof(ShowConsignorReport), "Consignor Report",
                new Dictionary<string, object>
                {
                    { "Request", request }
                }).ConfigureAwait(false);
        }
        
        private async Task GenerateReportAsync()
        {
            DisplayInfo("Initiating background task to Generate Consignor Report");
            DateTime startDate = DateTime.Now;
            DateTime endDate = DateTime.Now;

            // With no end chosen, the end is the midnight after today; otherwise it is the
            // midnight after the chosen end day, so the last day is covered in both cases.
            if (_dateRange?.End == null)
            {
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
                endDate = endDate.AddDays(1);
            }
            else
            {
                endDate = new DateTime(_dateRange.End.Value.Year, _dateRange.End.Value.Month, _dateRange.End.Value.Day, 0, 0, 0);
                endDate = endDate.AddDays(1);
            }
            
            // With no start chosen, the start falls back to the first of the current month,
            // matching the constructor's default.
            if (_dateRange?.Start == null)
            {
                startDate = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0);
            }
            else
            {
                startDate = new DateTime(_dateRange.Start.Value.Year, _dateRange.Start.Value.Month, _dateRange.Start.Value.Day, 0, 0, 0);
            }
            
            // ToUniversalTime treats these unspecified-kind values as local time. The interpolated
            // query values use the round-trip ISO 8601 format and are escaped.
            var response = await WLWebApiClient.CreateAsync(
                $"/Customer/SalesReport?startDate={Uri.EscapeDataString(startDate.ToUniversalTime().ToString("o"))}&endDate={Uri.EscapeDataString(endDate.ToUniversalTime().ToString("o"))}",
                null, Token).ConfigureAwait(false);
      
            // On failure the server's error messages are shown and the success message is skipped.
            // On success the response, converted to a string, is shown as the message.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            DisplaySuccess($"{response.Convert<string>()}");
        }

        private async Task ExportReportAsync()
        {
            if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewConsignorReport)
            {
                DisplayError(
                    "You are not authorized to export consignor report");
                return;
            }
            
            // Unlike ViewReportAsync, the dates go out exactly as picked, with no extra day and no
            // change of kind.
            SalesReportRequest request = new SalesReportRequest
            {
                StartDate = _dateRange?.Start,
                EndDate = _dateRange?.End,
                SelectedAccount = SelectedAccount,
                SelectedConsignorId = SelectedConsignorId
            };

            // Maps the three-way text status onto OnlyPaidConsignors. The both-status leaves the
            // property at its initial value, OnlyPaidConsignors sets true, and any other text sets
            // false.
            if (ConsignorPaidStatus != $"{ConsignorPaidStatusEnum.BothPaidAndUnpaidConsignors}")
            {
                if (ConsignorPaidStatus == $"{ConsignorPaidStatusEnum.OnlyPaidConsignors}")
                {
                    request.OnlyPaidConsignors = true;
                }
                else
                {
                    request.OnlyPaidConsignors = false;
                }
            }
            
            var response = await ApiHelper.ExportConsignorReport(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            DisplayInfo("Request successfully processed.");
            // The response converts to a string that is handed to NavigateTo as a URI. A blank
            // value means there is nothing to open, so navigation is skipped.
            var fileName = response.Convert<string>();
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                NavigationManager.NavigateTo(fileName);
            }
        }
        
        private async Task GenerateStatementAsync()
        {
            if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewConsignorReport)
            {
                DisplayError(
                    "You are not authorized to view consignor statement");
                return;
            }
            
            // Sends the paid status as text, as ViewReportAsync does, but uses the dates as picked
            // rather than shifted.
            SalesReportRequest request = new SalesReportRequest
            {
                StartDate = _dateRange?.Start,
                EndDate = _dateRange?.End,
                SelectedAccount = SelectedAccount,
                SelectedConsignorId = SelectedConsignorId,
                ConsignorPaidStatus = ConsignorPaidStatus
            };
            var response = await ApiHelper.GenerateConsignorStatement(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                return;
            }

            DisplayInfo("Request successfully processed.");
            var fileName = response.Convert<string>();
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                NavigationManager.NavigateTo(fileName);
            }
        }

        /// <summary>
        /// Flex layout so that the content of each filter row wraps and spreads across its item.
        /// </summary>
        private const string ItemStyle = "display:flex;flex-wrap:wrap;align-content:space-around;";

        /// <summary>
        /// Each nested RenderFragment has its own sequence numbering starting at 0, so the repeated
        /// numbers inside the grid do not clash with the outer ones. Sequence values must stay
        /// fixed literals per call site for render diffing to match elements correctly.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
            {
                gridBuilder.OpenComponent<MudItem>(0);
                gridBuilder.AddComponentParameter(1, "xs", 12);
                gridBuilder.AddComponentParameter(2, "Style", ItemStyle);
                gridBuilder.AddAttribute(3, "ChildContent", (RenderFragment)BuildDateRangePicker);
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(4);
                gridBuilder.AddComponentParameter(5, "xs", 12);
                gridBuilder.AddComponentParameter(6, "Style", ItemStyle);
                gridBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SelectAccount>(0);
                    // The selectors receive no current value, only a callback. They push changes
                    // into the page's properties, but the page never sets what they show.
                    itemBuilder.AddAttribute(1, "SelectedAccountChanged", EventCallback.Factory.Create<string>(this, value => SelectedAccount = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                gridBuilder.OpenComponent<MudItem>(8);
                gridBuilder.AddComponentParameter(9, "xs", 12);
                gridBuilder.AddComponentParameter(10, "Style", ItemStyle);
                gridBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<SelectConsignor>(0);
                    itemBuilder.AddAttribute(1, "SelectedConsignorIdChanged", EventCallback.Factory.Create<long?>(this, value => SelectedConsignorId = value));
                    itemBuilder.CloseComponent();
                }));
                gridBuilder.CloseComponent();

                // Each action item gets its own region sequence because BuildActionItem reuses the
                // same inner sequence numbers for every button.
                BuildActionItem(gridBuilder, 12, GenerateReportAsync, Color.Secondary, Variant.Outlined, "Generate Report");
                BuildActionItem(gridBuilder, 13, ViewReportAsync, Color.Primary, Variant.Filled, "View Report");
                BuildActionItem(gridBuilder, 14, GenerateStatementAsync, Color.Primary, Variant.Filled, "Generate Statement");
                BuildActionItem(gridBuilder, 15, ExportReportAsync, Color.Secondary, Variant.Outlined, "Export Report");
            }));
            builder.CloseComponent();
        }

        private void BuildDateRangePicker(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDateRangePicker>(0);
            builder.AddComponentParameter(1, "Label", "Select start and end dates");
            builder.AddComponentParameter(2, "Margin", Margin.Dense);
            builder.AddComponentParameter(3, "Rounded", true);
            builder.AddComponentParameter(4, "Color", Color.Primary);
            builder.AddComponentParameter(5, "PickerVariant", PickerVariant.Dialog);
            builder.AddComponentParameter(6, "Variant", Variant.Outlined);
            builder.AddComponentParameter(7, "Editable", true);
            // Two-way binding: the picker shows _dateRange, and the callback replaces it whenever
            // the user commits a new range.
            builder.AddComponentParameter(8, "DateRange", _dateRange);
            builder.AddComponentParameter(9, "DateRangeChanged",
                EventCallback.Factory.Create<DateRange>(this, value => _dateRange = value));
            // The fragment ignores the picker context and returns BuildPickerActions as the action
            // bar, which then reaches the picker through _picker.
            builder.AddAttribute(10, "PickerActions",
                (RenderFragment<MudPicker<DateTime?>>)(context => BuildPickerActions));
            // Captures the rendered picker instance. It is set once rendering finishes, before any
            // picker action button can be clicked.
            builder.AddComponentReferenceCapture(11, value => _picker = (MudDateRangePicker)value);
            builder.CloseComponent();
        }

        private void BuildPickerActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Class", "mr-auto align-self-start");
            // Clear empties the selection and closes the picker.
            builder.AddComponentParameter(2, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.ClearAsync(true)));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Clear")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(4);
            // Cancel closes without submitting, leaving _dateRange as it was.
            builder.AddComponentParameter(5, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync(false)));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(7);
            builder.AddComponentParameter(8, "Color", Color.Primary);
            // Ok closes and submits the pending selection, which raises DateRangeChanged.
            builder.AddComponentParameter(9, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _picker.CloseAsync(true)));
            builder.AddAttribute(10, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, "Ok")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps one action button in a MudItem that spans the full row on extra-small screens and
        /// 3 of 12 columns from medium up, so the four buttons share one row there. OpenRegion
        /// scopes the fixed inner sequence numbers so that repeated calls diff cleanly.
        /// </summary>
        private void BuildActionItem(RenderTreeBuilder builder, int sequence, Func<Task> onClick, Color color,
            Variant variant, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 12);
            builder.AddComponentParameter(2, "md", 3);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudButton>(0);
                // Creating the callback with this as the receiver makes the page re-render after
                // the handler's task completes.
                itemBuilder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                itemBuilder.AddComponentParameter(2, "Color", color);
                itemBuilder.AddComponentParameter(3, "FullWidth", true);
                itemBuilder.AddComponentParameter(4, "Variant", variant);
                itemBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(0, text)));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared filter state read by every action handler. It starts non-null from the
        /// constructor, and the handlers use null-conditional access in case the picker replaces it
        /// with null or with an open-ended range.
        /// </summary>
        private DateRange _dateRange;
        
        private MudDateRangePicker _picker;
    }
}
