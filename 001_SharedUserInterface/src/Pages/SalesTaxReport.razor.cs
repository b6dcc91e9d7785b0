/*
 * Lets the user pick a date range for the sales tax report and either view it in a dialog or
 * request it as a background job. The constructor starts the range at the first of the current
 * month and ends it today. Viewing first checks the user's permissions, then builds a request
 * whose end is one day past the chosen end, and opens the ShowSalesTaxReport dialog with it.
 * Background generation aligns both dates to local midnight, converts them to UTC and posts them
 * as query parameters. On success it shows the returned text.
 */
using Microsoft.AspNetCore.Components;

using MudBlazor;

using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

using SharedUserInterface.Shared;
using SharedUserInterface.Helpers;

using SalesTaxReportModel = DordaNix.Library.DataAccess.Models.SalesTaxReport;

namespace SharedUserInterface.Pages;

///<summary>
/// Generates the seles tax report page
///</summary>
[Route("/SalesTaxReport")]
public partial class SalesTaxReport : BasePage
{
    DateRange _dateRange;
    MudDateRangePicker _picker;

    /// <summary>
    /// In this code the constructor uses these only to seed _dateRange, so later changes to these
    /// parameters do not change the range.
    /// </summary>
    [Parameter] public DateTime? StartDate { get; set; }
    [Parameter] public DateTime? EndDate { get; set; }

    SalesTaxReportModel? Report { get; set; }
    public SalesTaxReport() : base(true)
    {
        // For example, on the 17th of a month EndDate becomes the 17th at 00:00 and StartDate the
        // 1st at 00:00, both in local time.
        var now = DateTime.Now;
        EndDate = new(now.Year, now.Month, now.Day);
        StartDate = new(EndDate.Value.Year, EndDate.Value.Month, 1);
        _dateRange = new(StartDate, EndDate);
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
    }

    async Task ViewReportAsync()
    {
        // Either the administrator flag or the sales report permission is enough to continue.
        if (!LoggedInUser.IsAdminstrator && !LoggedInUser.CanViewSalesReport)
        {
            DisplayError("You are not authorized to view sales report");
            return;
        }

        var _startDate = _dateRange?.Start;
        var _endDate = _dateRange?.End;

        // SpecifyKind only relabels the value as UTC and keeps its clock time. The background path
        // instead shifts the time with ToUniversalTime.
        if (_startDate.HasValue) _startDate = DateTime.SpecifyKind(_startDate.Value, DateTimeKind.Utc);

        //Need to add one day to end date to get the correct results
        if (_endDate.HasValue)
        {
            // Picking the 17th as the end sends the 18th at 00:00, so the whole of the 17th is
            // included.
            _endDate = _endDate.Value.AddDays(1);
            _endDate = DateTime.SpecifyKind(_endDate.Value, DateTimeKind.Utc);
        }

        SalesReportRequest request = new()
        {
            StartDate = _startDate,
            EndDate = _endDate
        };

        // The "Request" key must match the parameter name the dialog component expects.
        var _params = new Dictionary<string, object> { { "Request", request } };

        await ShowComponentAsDialog(typeof(ShowSalesTaxReport), "Sales Tax Report", _params).ConfigureAwait(false);
    }

    /// <summary>
    /// Generate the report in the background
    ///</summary>
    async Task GenerateReportAsync()
    {
        DisplayInfo($"Initiating background task to Generate Sales Tax Report");

        // Like viewing, this uses the picker's range.
        // Missing values fall back to the 1st of the current month and tomorrow at midnight.
        var _startDate = DateTime.Now;
        var _endDate = DateTime.Now;

        // Both branches truncate the end date to midnight and add one day. Generation therefore
        // covers the same exclusive end as viewing.
        if (_dateRange?.End == null)
        {
            _endDate = new DateTime(_endDate.Year, _endDate.Month, _endDate.Day, 0, 0, 0);
            _endDate = _endDate.AddDays(1);
        }
        else
        {
            _endDate = new DateTime(_dateRange.End.Value.Year, _dateRange.End.Value.Month, _dateRange.End.Value.Day, 0, 0, 0);
            _endDate = _endDate.AddDays(1);
        }

        // When no start is picked, the first of the current month is used. A picked start keeps
        // its day but drops its time of day.
        if (_dateRange?.Start == null)
        {
            _startDate = new DateTime(_startDate.Year, _startDate.Month, 1, 0, 0, 0);
        }
        else
        {
            _startDate = new DateTime(_dateRange.Start.Value.Year, _dateRange.Start.Value.Month, _dateRange.Start.Value.Day, 0, 0, 0);
        }

        // The dates are converted from local time to UTC and sent in the round-trip ISO 8601
        // format, escaped.
        var r = await WLWebApiClient.CreateAsync($"/Customer/SalesReport?startDate={Uri.EscapeDataString(_startDate.ToUniversalTime().ToString("o"))}&endDate={Uri.EscapeDataString(_endDate.ToUniversalTime().ToString("o"))}", null, Token).ConfigureAwait(false);

        // On failure the errors are shown and nothing else happens. On success the response body,
        // converted to a string, becomes the success message.
        if (!ProcessResponse(r))
        {
            DisplayError(r.GetErrorMessages());
            return;
        }

        DisplaySuccess(r.Convert<string>());
    }
}
