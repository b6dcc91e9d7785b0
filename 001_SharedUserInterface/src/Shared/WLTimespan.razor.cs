/*
 * Builds one TimeSpan from four separate integer fields and, when AllDone runs, hands it to the
 * parent through SelectedTimeSpanChanged, but only if the parent bound a handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Shared
{
    public partial class WLTimespan: BasePage
    {
        int days;
        int hours;
        int minutes;
        int seconds;

        [Parameter]
        public EventCallback<TimeSpan> SelectedTimeSpanChanged { get; set; }

        public WLTimespan() : base(true)
        {
        }

        void AllDone()
        {
            if (SelectedTimeSpanChanged.HasDelegate)
            {
                // The constructor normalises the parts, so 0 days and 25 hours gives 1.01:00:00;
                // the returned task isn't awaited, so AllDone can return before the handlers
                // finish.
                InvokeAsync(() => { SelectedTimeSpanChanged.InvokeAsync(new TimeSpan(days, hours, minutes, seconds)); })
                    .ConfigureAwait(false);
            }
        }
    }
}
