/*
 * Queues a background pick list report rather than building it on the page. Initialization first
 * shows an info message. It then reads the order ids, the all-selected flag and the search query
 * from shared application state into public properties. Next it asks the API to generate the pick
 * ticket report. On success the user is told to follow progress under 'Activity Logs'. The three
 * state reads are awaited one after another, before the API call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using System;
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Pages
{
    [Route("/PickTicketReport")]
    public partial class PickTicketReport : BasePage
    {
        public string? OrderIdsAsCSV { get; set; }

        public bool AllSelected { get; set; }

        public string? Query { get; set;}

        public Dictionary<string, List<PickListReportItem>>? PickTickets { get; set; }

        private bool isInitialized { get; set; } = false;

        public PickTicketReport() : base(true)
        {

        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);

            try
            {
                DisplayInfo("Initiating background task to Generate Pick List Report");

                object? orderIds = await SharedAppState.GetStateAsync(AppStateKeyEnum.OrderIds).ConfigureAwait(false);
                // Convert.ToString turns a missing (null) state value into an empty string, not
                // null.
                OrderIdsAsCSV = Convert.ToString(orderIds);

                object? allSelect = await SharedAppState.GetStateAsync(AppStateKeyEnum.AllSelected).ConfigureAwait(false);
                // A null state value becomes false. A string such as "True" is parsed, and any
                // other value must be convertible to bool, or this throws.
                AllSelected = Convert.ToBoolean(allSelect);

                object? query = await SharedAppState.GetStateAsync(AppStateKeyEnum.Query).ConfigureAwait(false);
                Query = Convert.ToString(query);

                var response = await ApiHelper.GeneratePickTicket().ConfigureAwait(false);
                if (!ProcessResponse(response))
                {
                    DisplayError(response.GetErrorMessages());
                    return;
                }

                DisplaySuccess("Pick List Report generation queued. You can check the progress status using the menu option 'Activity Logs'");

            }
            finally
            {
                // There is no catch block, so an exception still propagates, but only after this
                // flag is set.
                isInitialized = true;
            }
        }
    }
}
