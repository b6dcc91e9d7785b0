/*
 * A Blazor component that selects a description template by its nullable id and two-way binds it
 * through SelectedDescriptionTemplateId and SelectedDescriptionTemplateIdChanged. On
 * initialisation it loads the templates from the API when none were supplied and sorts them by
 * title. A selection change stores the id, notifies both callbacks and logs the id. ToStringFunc
 * turns an id back into a title for display.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared
{
    public partial class SelectDescriptionTemplate : BasePage
    {

        #region Properties

        [Parameter]
        public List<DescriptionTemplate> AvailableDescriptionTemplates { get; set; }

        [Parameter]
        public long? SelectedDescriptionTemplateId { get; set; }
        [Parameter]
        public EventCallback<long?> SelectedDescriptionTemplateIdChanged { get; set; }

        [Parameter]
        public EventCallback<long?> OnChange { get; set; }

        /// <summary>
        /// Set in the finally block of OnInitializedAsync, so it becomes true even when the load
        /// fails or throws.
        /// </summary>
        private bool _isInitialized;

        #endregion


        #region Methods

        public SelectDescriptionTemplate() : base(false)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                await base.OnInitializedAsync().ConfigureAwait(false);

                if (AvailableDescriptionTemplates == null)
                {
                    var apiResponse = await ApiHelper.GetDescriptionTemplates().ConfigureAwait(false);

                    if (ProcessResponse(apiResponse))
                    {
                        AvailableDescriptionTemplates = JTokenToDotNetObject.Convert<List<DescriptionTemplate>>(apiResponse);
                        // Only templates fetched here are sorted; a list supplied by the parent
                        // keeps its own order.
                        AvailableDescriptionTemplates.Sort(new DescriptionTemplateComparer());
                    }
                    else
                    {
                        DisplayError(apiResponse.GetErrorMessages());
                    }
                }
            }
            finally
            {
                _isInitialized = true;
            }
            
        }


        /// <summary>
        /// The field is assigned before the callbacks run, so both receive the new id.
        /// </summary>
        private async Task OnSelectedTemplateChangedAsync(long? templateId)
        {
            SelectedDescriptionTemplateId = templateId;
            await InvokeAsync(() => SelectedDescriptionTemplateIdChanged.InvokeAsync(SelectedDescriptionTemplateId)).ConfigureAwait(false);
            if (OnChange.HasDelegate)
            {
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedDescriptionTemplateId)).ConfigureAwait(false);

            }


            ConsoleWriteLine($"Id of selected Desc Template: {SelectedDescriptionTemplateId} ");
        }


        /// <summary>
        /// Returns an empty string for a null id, a null template list, or an id with no matching
        /// template. Otherwise it returns the title of the first template whose TemplateId matches.
        /// </summary>
        private string ToStringFunc(long? id)
        {
            if (!id.HasValue)
            {
                return string.Empty;
            }

            return AvailableDescriptionTemplates?.FirstOrDefault(t => t.TemplateId == id.Value)?.Title ?? string.Empty;
        }



        #endregion

    }

    /// <summary>
    /// Orders templates by title, with null entries ahead of all non-null ones.
    /// </summary>
    public class DescriptionTemplateComparer : IComparer<DescriptionTemplate>
    {
        /// <summary>
        /// Title.CompareTo uses culture-sensitive string comparison. For example, titles "Beta" and
        /// "Alpha" return a positive value, so "Alpha" sorts first.
        /// </summary>
        public int Compare(DescriptionTemplate x, DescriptionTemplate y)
        {
            // Add null checks to handle potential null references
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1; // Null sorts first
            if (y == null)
                return 1;  // Non-null sorts after null

            // Compare titles using CompareTo
            return x.Title.CompareTo(y.Title);
        }
    }


}
