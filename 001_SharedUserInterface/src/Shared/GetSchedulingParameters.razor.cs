/*
 * Collects scheduling choices in a dialog and returns them to whoever opened it. The constructor
 * presets the option, the date picker callback fills in the start date, and Save closes the dialog
 * with the filled object as its result, while Cancel closes it as canceled.
 */
using System;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using DordaNix.Library;
using SharedUserInterface.Models;

namespace SharedUserInterface.Shared
{
    public partial class GetSchedulingParameters : BasePage
    {
        private readonly SchedulingParameters schedulingParameters = new();

        [CascadingParameter] MudDialogInstance MudDialog { get; set; }

        void OnCancel()
        {
            MudDialog.Cancel();
        }

        void OnSave()
        {
            // Hands back this same instance, so the caller receives everything set while the
            // dialog was open.
            MudDialog.Close(DialogResult.Ok(schedulingParameters));
        }

        public GetSchedulingParameters() : base(true)
        {
            // Stored as the enum member's name text, for example "None", rather than as the enum
            // value.
            schedulingParameters.SchedulingOption = $"{SchedulingType.None}";
        }

        private void SelectedDateChanged(DateTime? dateTime)
        {
            // A null from the picker clears any previously chosen date.
            schedulingParameters.InitialScheduledDate = dateTime;
        }
    }
}
