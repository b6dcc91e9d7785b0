/*
 * A MudBlazor page that lists custom fields fetched from the API and lets the user add, edit or
 * delete them. Add and edit open a CustomFieldsEditor dialog on a CustomField object, then
 * SaveAsync sends a create or an update request. Delete first asks for confirmation in a message
 * box. After any successful change, Show reloads the whole list from the server and the page
 * re-renders. The isAdding and originalName fields carry state from the click handlers into
 * SaveAsync, so each handler must set them before calling it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Shared;
using System.Reflection;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using System;
using static SharedUserInterface.Shared.BasePage;

namespace SharedUserInterface.Pages
{
    [Route("/CustomFields")]
    public partial class CustomFields: BasePage
    {
        MudDataGrid<CustomField>? table;
        /// <summary>
        /// Set by the add and edit handlers before the dialog opens; SaveAsync reads it to choose
        /// between create and update and to decide which name to send.
        /// </summary>
        bool isAdding;
        /// <summary>
        /// Name the field had when editing began; an update identifies the field by this name, and
        /// a failed or canceled edit puts it back.
        /// </summary>
        string originalName;
        /// <summary>
        /// Public properties of CustomField, read by reflection once per page instance in the
        /// constructor.
        /// </summary>
        readonly PropertyInfo[] props;
        List<CustomField>? AvailableCustomFields { get; set; }
        CustomField? SelectedCustomField { get; set; }
        /// <summary>
        /// Grid column descriptions, appended by BuildListOfColumns during initialization.
        /// </summary>
        private List<ColumnProperty> AvailableColumns { get; } = [];
        public CustomFields():base(true)
        {
            Type t = typeof(CustomField);
            props = t.GetProperties();
        }
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            BuildListOfColumns();
            // The list is fetched only when nothing has been loaded yet, which on first
            // initialization means it is still null.
            if (AvailableCustomFields == null || AvailableCustomFields.Count == 0)
            {               
                await Show().ConfigureAwait(false);
            }
        }
        private async Task Show()
        {
            var apiResponse = await ApiHelper.GetCustomFields().ConfigureAwait(false);

            if (ProcessResponse(apiResponse) == false)
            {
                DisplayError(apiResponse.GetErrorMessages());
                return;
            }
            else
            {
                // The JSON response replaces the whole list, so the grid shows the server's
                // current state rather than local edits.
                AvailableCustomFields = Helpers.JTokenToDotNetObject.Convert<List<CustomField>>(apiResponse);
                ConsoleWriteLine($"# of available custom fields: {AvailableCustomFields.Count}");
            }
        }
        void BuildListOfColumns()
        {
            // Four text columns are added in this order, with localized titles; the order here is
            // the order the grid gets.
            ColumnProperty c = new()
            {
                PropertyName = nameof(CustomField.CFType),
                ColumnTitle = Localizer["Custom Field Type"],
                DataType = DataTypeEnum.String,

            };
            AvailableColumns.Add(c);
            c = new()
            {
                PropertyName = nameof(CustomField.CFName),
                ColumnTitle = Localizer["Custom Field Name"],
                DataType = DataTypeEnum.String,

            };
            AvailableColumns.Add(c);
            c = new()
            {
                PropertyName = nameof(CustomField.CFDisplayName),
                ColumnTitle = Localizer["Custom Field New Name"],
                DataType = DataTypeEnum.String,

            };
            AvailableColumns.Add(c);

            c = new()
            {
                PropertyName = nameof(CustomField.DefaultValue),
                ColumnTitle = Localizer["Default Value"],
                DataType = DataTypeEnum.String,

            };
            AvailableColumns.Add(c);
        }
        private async Task<bool> SaveAsync()
        {
            // With nothing selected there is nothing to send; returning false makes OnEditClick
            // restore the original values.
            if(SelectedCustomField == null)
                return false;
            DisplayInfo("Saving. Please stand by...");
            CustomFieldRequest cfr = new()
            {
                DefaultValue = SelectedCustomField.DefaultValue
            };
            string type = SelectedCustomField.CFType!;
            // When editing, the field is addressed by its old name and a rename goes in
            // CFDisplayName. For example, renaming "Color" to "Colour" calls
            // UpdateCustomField(type, "Color", ...) with CFDisplayName "Colour"; an unchanged name
            // leaves CFDisplayName unset.
            string name = isAdding == true ? SelectedCustomField.CFName! : originalName;
            if(isAdding == false)
            {
                if(originalName != SelectedCustomField.CFName)
                    cfr.CFDisplayName = SelectedCustomField.CFName;
            }
            var r = isAdding == true ? 
                await ApiHelper.CreateCustomField(type, name, cfr).ConfigureAwait(false):
                await ApiHelper.UpdateCustomField(type, name, cfr).ConfigureAwait(false);

            if (ProcessResponse(r) == false)
            {
                DisplayError(r.GetErrorMessages());
                return false;
            }
            else
            {
                await Show().ConfigureAwait(false);
                // ConfigureAwait(false) can resume off the renderer's context, so the re-render is
                // marshalled back through InvokeAsync.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                DisplaySuccess("Custom Field successfully saved");
                return true;
            }
        }
        private async Task Delete()
        {
            DisplayInfo("Deleting selected custom field. Please stand by...");
            // The null-forgiving operators rely on OnDeleteClick having checked the selection
            // before calling Delete.
            string type = SelectedCustomField!.CFType!;
            string name = SelectedCustomField!.CFName!;
            var r = await ApiHelper.DeleteCustomField(type, name).ConfigureAwait(false);
            if (ProcessResponse(r) == false)
            {
                DisplayError("An error occurred while deleting. Error: " + r.GetErrorMessages());
                return;
            }
            else
            {
                await Show().ConfigureAwait(false);
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                DisplaySuccess("Custom Field successfully deleted");
            }
        }
        #region Add-Edit-Delete
        private async Task OnAddClick()
        {
            isAdding = true;
            // A blank object is handed to the dialog, and whatever values it holds after
            // confirmation are what SaveAsync sends.
            SelectedCustomField = new();
            DialogParameters p = [];
            p.Add("CustomField", SelectedCustomField);
            p.Add("IsAdding", isAdding);

            DialogResult? result = await ShowDialogAndGetResult<CustomFieldsEditor>("Add Custom Field", p).ConfigureAwait(false);
            if (result != null && result.Canceled == false)
            {
                await SaveAsync().ConfigureAwait(false);
            }
            // The selection is cleared whether or not the add was saved, so it never keeps
            // pointing at the blank object.
            SelectedCustomField = null;

        }
        private async Task OnEditClick()
        {
            isAdding = false;
            if (SelectedCustomField == null)
            {
                DisplayError("Please select at least one field");
                return;
            }
            originalName = SelectedCustomField.CFName!;
            // The dialog is given the selected object itself, so its edits land on that object;
            // the reference and the old default value are kept so they can be restored.
            CustomField editedField = SelectedCustomField;
            var originalDefaultValue = editedField.DefaultValue;
            DialogParameters p = [];
            p.Add("CustomField", SelectedCustomField);
            p.Add("IsAdding", isAdding);
            DialogResult? result = await ShowDialogAndGetResult<CustomFieldsEditor>("Edit Custom Field", p).ConfigureAwait(false);
            bool saved = false;
            if (result != null && result.Canceled == false)
            {
                saved = await SaveAsync().ConfigureAwait(false);
            }
            // A canceled dialog or a failed save puts the name and default value back, so the grid
            // does not show unsaved changes.
            if (saved == false)
            {
                editedField.CFName = originalName;
                editedField.DefaultValue = originalDefaultValue;
            }
        }
        private async Task OnDeleteClick()
        {
            if (SelectedCustomField == null)
            {
                DisplayError("Please select at least one field");
                return;
            }
            MessageBoxOptions options = new()
            {
                Title = "Confirm delete",
                Message = "Are you sure you want to delete custom field '" + SelectedCustomField.CFName + "'",
                YesText = "Yes, I'm sure'",
                NoText = "No, I changed my mind"
            };
            // Only an explicit yes deletes; a false or null result (for example, a dismissed box)
            // does nothing.
            bool? result = await ShowDialogMessageBox(options);
            if (result == true)
                await Delete();
        }
        #endregion

        #region QuickFilter
        string? _searchString;
        /// <summary>
        /// An empty or whitespace search matches every row; otherwise a row matches when CFName
        /// contains the text, ignoring case, so "col" matches "Colour".
        /// </summary>
        Func<CustomField, bool> _quickFilter => x =>
        {
            if (string.IsNullOrWhiteSpace(_searchString))
                return true;
            if (x.CFName!.Contains(_searchString, StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        };
        #endregion
    }
}
