/*
 * A MudBlazor dialog, built in code rather than markup, for editing a custom field group: a group
 * name, one custom field type, and a multi-selected set of field names of that type. On
 * initialization it loads every custom field from the API. Each time parameters are set, it takes
 * the type from the group's first entry, filters the loaded fields to that type, and rebuilds the
 * checked names from the group's entries. Picking another type refilters the list and clears the
 * checked names. Save rewrites the group's CustomFields from the checked names, validates, and
 * closes with an Ok result carrying null, so the edits exist only in the passed-in
 * CustomFieldGroup object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SharedUserInterface.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using MudBlazor;
using MudBlazor.Utilities;
using MudBlazor.Interfaces;
using DordaNix.Library.Types;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using Microsoft.IdentityModel.Tokens;

namespace SharedUserInterface.Shared;

    public class CustomFieldGroupsEditor : BasePage
    {
        #region Parameters

        /// <summary>
        /// Dialog instance cascaded by MudBlazor. OnSave and OnCancel close through it, so the
        /// component must be shown as a dialog for those buttons to work.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Group under edit, changed in place: the name through the text field and CustomFields on
        /// Save. BuildRenderTree reads CFGroupName without a null check, so this must be set before
        /// the first render.
        /// </summary>
        [Parameter] public CustomFieldGroup CustomFieldGroup { get; set; } = default!;
        /// <summary>
        /// When false, the name and type inputs are disabled, which keeps an existing group's name
        /// and type fixed. It also picks the validation branch in OnSave.
        /// </summary>
        [Parameter] public bool IsAdding { get; set; } = default!;
        [Parameter] public EventCallback<bool> OnClose { get; set; }

        #endregion
        #region Data

        /// <summary>
        /// Raw CSS emitted before the dialog on every render. It gives the content area a minimum
        /// height and scrolling, and below 530px wide it stretches the dialog to the full screen.
        /// </summary>
        private const string DialogStyle =
            "<style>\r\n" +
            "    .mud-dialog-content {\r\n" +
            "        min-height: 28rem;\r\n" +
            "        max-height: clamp(28rem, 74vh, 36rem);\r\n" +
            "        overflow: auto;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    @media (max-width: 530px) {\r\n" +
            "        .mud-dialog {\r\n" +
            "            width: 100%;\r\n" +
            "            height: 100vh;\r\n" +
            "        }\r\n" +
            "\r\n" +
            "        .mud-dialog-content {\r\n" +
            "            min-height: 28rem;\r\n" +
            "            max-height: clamp(28rem, 74vh, 36rem);\r\n" +
            "            overflow: auto;\r\n" +
            "        }\r\n" +
            "    }\r\n" +
            "</style>\r\n";

        /// <summary>
        /// Every custom field returned by the API. It stays null until a fetch succeeds.
        /// </summary>
        List<CustomField> AvailableCustomFieldsOfAllTypes;
        /// <summary>
        /// Subset of the fetched fields whose CFType equals SelectedCustomFieldType. While null,
        /// the field multi-select is not rendered.
        /// </summary>
        List<CustomField> AvailableCustomFieldsOfSelectedType;
        string SelectedCustomFieldType { get; set; }
        public List<string> AvailableCustomFieldTypes { get; set; } = new List<string>();
        /// <summary>
        /// Names currently checked in the multi-select. MudSelect's callback replaces the whole
        /// collection, and it starts empty.
        /// </summary>
        IEnumerable<string> SelectedCustomFieldNames { get; set; } = Array.Empty<string>();

        #endregion
        #region Lifecycle

        /// <summary>
        /// Fills the type dropdown with the enum member names in declaration order. These strings
        /// are compared directly with CustomField.CFType when filtering.
        /// </summary>
        public CustomFieldGroupsEditor() : base(false)
        {
            // populate available custom field types
            var names = Enum.GetNames(typeof(CustomFieldTypeEnum));
            foreach(var name in names)
            {
                AvailableCustomFieldTypes.Add(name);
            }
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine("CustomFieldGroupsEditor->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);

            // Loads the full field list that later type filtering depends on.
            await FetchCustomFieldsOfAllTypes();
        }

        protected override async Task OnParametersSetAsync()
        {
            ConsoleWriteLine("CustomFieldGroupsEditor->OnParametersSetAsync()");
            await base.OnParametersSetAsync().ConfigureAwait(false);

            // on entry, CustomFieldGroups.CustomFields will have an entry
            if (CustomFieldGroup != null && CustomFieldGroup.CustomFields != null && CustomFieldGroup.CustomFields.Count > 0)
            {
                // Only the first entry's type is read. This works because OnSave stamps the same
                // type on every entry it writes.
                SelectedCustomFieldType = CustomFieldGroup.CustomFields[0].CFType;
                // Besides filtering, this call resets SelectedCustomFieldNames to an empty array,
                // and an empty array cannot be added to. That is why a new HashSet is assigned
                // below, and why the cast in the loop is valid.
                BuildCustomFieldsForSelectedType(SelectedCustomFieldType);

                // not setting SelectedCustomFieldNames above, an INVALID value may ultimately 
                // make it into it, so we need to explicitly clear it here before we really 
                // populate it. OTHERWISE, the UI WILL NOT show correct checkmarks for fields
                // that need them checked
                SelectedCustomFieldNames = new HashSet<string>();
                foreach (var customFieldData in CustomFieldGroup.CustomFields)
                {
                    ((HashSet<string>)SelectedCustomFieldNames).Add(customFieldData.CFName);
                }
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);

                ConsoleWriteLine($"CustomFieldGroupsEditor->OnParametersSetAsync(): # of SelectedCustomFieldNames: {SelectedCustomFieldNames.Count()}");
            }
        }

        #endregion
        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals per call site, as Blazor's diffing expects. Items
        /// produced in a loop reuse the same number on each pass.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DialogStyle);
            builder.OpenComponent<MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudTextField<string>>(3);
                content.AddAttribute(4, "Margin", Margin.Dense);
                content.AddAttribute(5, "Label", "Group name");
                content.AddAttribute(6, "Variant", Variant.Outlined);
                content.AddAttribute(7, "Disabled", !IsAdding);
                content.AddAttribute(8, "Class", "mt-4");
                content.AddAttribute(9, "Value", CustomFieldGroup.CFGroupName);
                // Writes straight into the parameter object, so a name typed before Cancel is
                // still on the group afterwards.
                content.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomFieldGroup.CFGroupName = value));
                content.CloseComponent();

                content.OpenComponent<MudSelect<string>>(11);
                content.AddAttribute(12, "Margin", Margin.Dense);
                content.AddAttribute(13, "Label", "Custom Field Type");
                content.AddAttribute(14, "Value", SelectedCustomFieldType);
                // Choosing a type goes through BuildCustomFieldsForSelectedType, so any checked
                // names are discarded and the field list is refiltered.
                content.AddAttribute(15, "ValueChanged", EventCallback.Factory.Create<string>(this, value => BuildCustomFieldsForSelectedType(value)));
                content.AddAttribute(16, "Variant", Variant.Outlined);
                content.AddAttribute(17, "Disabled", !IsAdding);
                content.AddAttribute(18, "Class", "mt-4");
                content.AddAttribute(19, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var customFieldType in AvailableCustomFieldTypes)
                    {
                        items.OpenComponent<MudSelectItem<string>>(20);
                        items.AddAttribute(21, "Value", customFieldType);
                        items.CloseComponent();
                    }
                }));
                content.CloseComponent();

                // Appears only after a type is chosen and the fetch has succeeded.
                if (AvailableCustomFieldsOfSelectedType != null)
                {
                    content.OpenComponent<MudSelect<string>>(22);
                    content.AddAttribute(23, "Margin", Margin.Dense);
                    content.AddAttribute(24, "Label", "Select Fields");
                    content.AddAttribute(25, "Variant", Variant.Outlined);
                    content.AddAttribute(26, "MultiSelection", true);
                    content.AddAttribute(27, "SelectAll", true);
                    content.AddAttribute(28, "AnchorOrigin", Origin.BottomLeft);
                    content.AddAttribute(29, "TransformOrigin", Origin.TopLeft);
                    content.AddAttribute(30, "Class", "mt-4");
                    content.AddAttribute(31, "SelectedValues", SelectedCustomFieldNames);
                    // Keeps whatever collection MudSelect passes. OnSave later enumerates it to
                    // rebuild the group's fields.
                    content.AddAttribute(32, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<string>>(this, values => SelectedCustomFieldNames = values));
                    content.AddAttribute(33, "ChildContent", (RenderFragment)(items =>
                    {
                        foreach (var customField in AvailableCustomFieldsOfSelectedType)
                        {
                            items.OpenComponent<MudSelectItem<string>>(34);
                            items.AddAttribute(35, "Value", customField.CFName);
                            items.CloseComponent();
                        }
                    }));
                    content.CloseComponent();
                }
            }));
            builder.AddAttribute(36, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenElement(37, "div");
                actions.AddAttribute(38, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");

                actions.OpenComponent<MudButton>(39);
                actions.AddAttribute(40, "Color", Color.Primary);
                actions.AddAttribute(41, "Variant", Variant.Filled);
                actions.AddAttribute(42, "Class", "mb-3");
                actions.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                actions.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "Save")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(46);
                actions.AddAttribute(47, "Color", Color.Secondary);
                actions.AddAttribute(48, "Variant", Variant.Outlined);
                actions.AddAttribute(49, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
                actions.AddAttribute(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                actions.AddAttribute(51, "ChildContent", (RenderFragment)(text => text.AddContent(52, "Cancel")));
                actions.CloseComponent();

                actions.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion
        #region Helper Methods
        /// <summary>
        /// Calls the API and lets ProcessResponse judge success. On success it converts the JSON
        /// payload to a list; otherwise it shows the response's error messages and leaves the list
        /// unchanged.
        /// </summary>
        private async Task FetchCustomFieldsOfAllTypes()
        {
            var results = await ApiHelper.GetCustomFields().ConfigureAwait(false);
            if (ProcessResponse(results))
            {
                AvailableCustomFieldsOfAllTypes = JTokenToDotNetObject.Convert<List<CustomField>>(results);
                ConsoleWriteLine($"# of available custom fields: {AvailableCustomFieldsOfAllTypes.Count}");
            }
            else
            {
                DisplayError(results.GetErrorMessages());
            }
        }

        /// <summary>
        /// Filters the fetched fields to one type and clears the checked names. For example, with
        /// fields A (Text), B (Number) and C (Text), selecting "Text" yields [A, C] and no checked
        /// names.
        /// </summary>
        private void BuildCustomFieldsForSelectedType(string selectedCustomFieldType)
        {
            // Before a successful fetch, this returns without changing the type, the filtered list
            // or the selection.
            if (AvailableCustomFieldsOfAllTypes == null)
            {
                return;
            }
            SelectedCustomFieldType = selectedCustomFieldType;
            AvailableCustomFieldsOfSelectedType = new List<CustomField>();
            SelectedCustomFieldNames = Array.Empty<string>();
            foreach (var customField in AvailableCustomFieldsOfAllTypes)
            {
                if (customField.CFType == SelectedCustomFieldType)
                {
                    AvailableCustomFieldsOfSelectedType.Add(customField);
                }
            }
        }

        /// <summary>
        /// Only the group name is checked: it must not be null, empty or whitespace. Otherwise an
        /// error is shown and false is returned.
        /// </summary>
        private bool IsValidForNew()
        {
            if (string.IsNullOrWhiteSpace(CustomFieldGroup.CFGroupName))
            {
                DisplayError("Custom field group name must be entered");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Editing applies exactly the rules for adding.
        /// </summary>
        private bool IsValidForEdit()
        {
            return IsValidForNew();
        }

        /// <summary>
        /// CustomFields is rebuilt before validation runs, so a save that fails validation still
        /// changes the group. For example, type "Text" with A and C checked gives two entries,
        /// {Text, A} and {Text, C}. An empty selection gives an empty list. CustomFields must
        /// already be non-null here.
        /// </summary>
        private void OnSave()
        {
            CustomFieldGroup.CustomFields.Clear();
            foreach(var selectedCustomFieldName in SelectedCustomFieldNames)
            {
                CustomFieldGroup.CustomFields.Add(new CustomFieldData { 
                    CFType = SelectedCustomFieldType, 
                    CFName = selectedCustomFieldName 
                });
            }

            if (IsAdding)
            {
                if (IsValidForNew())
                {
                    // The result carries no data; the caller sees the changes through the
                    // CustomFieldGroup it passed in.
                    MudDialog.Close(DialogResult.Ok<object>(null));
                }
            }
            else
            {
                if (IsValidForEdit())
                {
                    MudDialog.Close(DialogResult.Ok<object>(null));
                }
            }
        }

        private void OnCancel()
        {
            // Closes without reverting anything already written to CustomFieldGroup, such as a
            // typed name.
            MudDialog.Close(DialogResult.Cancel());
        }

        #endregion
    }
