/*
 * A Blazor component that builds a list of custom field name and value pairs and two-way binds it
 * through SelectedCustomFields and SelectedCustomFieldsChanged. A null list parameter is replaced
 * by an empty one once parameters are applied. On first initialisation the available fields are
 * fetched from the API, unless the parent already supplied them. When a value is chosen, the entry
 * named by SelectedName is added, updated or removed. Both callbacks are then raised, and the
 * pending name and value are cleared. Removing an entry directly raises the same two callbacks.
 */
using Microsoft.AspNetCore.Components;
using SharedUserInterface.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library.Api;

namespace SharedUserInterface.Shared
{
    public partial class SelectCustomFields : BasePage
    {

        #region Properties

        [Parameter]
        public CustomFieldTypeEnum ForCustomFieldType { get; set; }

        [Parameter]
        public List<CustomField> AvailableCustomFields { get; set; }

        [Parameter]
        public List<NameAndValue> SelectedCustomFields { get; set; }
        [Parameter]
        public EventCallback<List<NameAndValue>> SelectedCustomFieldsChanged { get; set; }

        [Parameter]
        public EventCallback<List<NameAndValue>> OnChange { get; set; }

        private string SelectedName { get; set; }
        private string SelectedValue { get; set; }

        #endregion


        #region Methods

        public SelectCustomFields() : base(false)
        {
        }

        /// <summary>
        /// Runs on every parameter update, so a parent that passes null again gets a fresh empty
        /// list each time. The replacement is not reported back to the parent until a later change
        /// raises SelectedCustomFieldsChanged.
        /// </summary>
        public override async Task SetParametersAsync(ParameterView parameters)
        {
            await base.SetParametersAsync(parameters);

            // Later steps call Add and Remove on this list without null checks, so it must be
            // non-null after parameters are set.
            if (SelectedCustomFields == null)
            {
                SelectedCustomFields = new List<NameAndValue>();
            }    
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            
            // Fetching from the API happens only when the parent passed no list. An empty list
            // from the parent is kept as is.
            if (AvailableCustomFields == null)
            {
                await LoadCustomFields().ConfigureAwait(false);
            }
                
        }
   
        internal async Task LoadCustomFields()
        {
            ApiResponse response = await ApiHelper.GetCustomFields().ConfigureAwait(false);

            // On failure AvailableCustomFields stays null and the error messages are shown
            // instead.
            if (ProcessResponse(response))
            {
                AvailableCustomFields = JTokenToDotNetObject.Convert<List<CustomField>>(response);
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }


        }

        /// <summary>
        /// Applies the pending selection first, so both callbacks receive the updated list. The
        /// pending fields are cleared only after the callbacks have been awaited.
        /// </summary>
        private async Task OnSelectedValueChangedAsync()
        {
            HandleSelectedValueChanged();

            // InvokeAsync runs the callback on the component's renderer context, which matters
            // because ConfigureAwait(false) may have left this method on another thread.
            await InvokeAsync(() => SelectedCustomFieldsChanged.InvokeAsync(SelectedCustomFields)).ConfigureAwait(false);
            if (OnChange.HasDelegate)
            {
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedCustomFields)).ConfigureAwait(false);
            }

            // Clear selections
            SelectedName = null;
            SelectedValue = null;


        }

        /// <summary>
        /// Example with the list [Color=Red]: Color with an empty value removes that entry, and
        /// Color with Blue changes its value in place. Size with L appends a new entry, while Size
        /// with an empty value changes nothing. This path adds a name only when it is absent, so it
        /// never creates duplicate names.
        /// </summary>
        private void HandleSelectedValueChanged()
        {
            if (string.IsNullOrWhiteSpace(SelectedName))
            {
                // Nothing to do
                return;
            }

            var currentSelection = FindSelectedCustomFieldByName(SelectedName);

            if (currentSelection != null)
            {
                // Update the details
                if (string.IsNullOrWhiteSpace(SelectedValue))
                {
                    // Remove the item because no value
                    SelectedCustomFields.Remove(currentSelection);
                }
                else
                {
                    currentSelection.Value = SelectedValue;
                }
            }
            else
            {

                if (!string.IsNullOrWhiteSpace(SelectedValue))
                {
                    // Add the selection
                    var newSelection = new NameAndValue()
                    {
                        Name = SelectedName,
                        Value = SelectedValue,
                    };

                    SelectedCustomFields.Add(newSelection);
                }


            }
        }

        /// <summary>
        /// Removes by reference, so only the exact instance shown in the list is dropped.
        /// </summary>
        private async Task OnRemoveCustomField(NameAndValue customField)
        {
            SelectedCustomFields.Remove(customField);

            await InvokeAsync(() => SelectedCustomFieldsChanged.InvokeAsync(SelectedCustomFields)).ConfigureAwait(false);
            if (OnChange.HasDelegate)
            {
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedCustomFields)).ConfigureAwait(false);
            }

        }

        /// <summary>
        /// Matching uses string equality, which is case-sensitive. The first match wins, or null is
        /// returned when no entry has the name.
        /// </summary>
        private NameAndValue FindSelectedCustomFieldByName(string name)
        {

            foreach (var item in SelectedCustomFields)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }

            return null;
        }

        #endregion

    }
}
