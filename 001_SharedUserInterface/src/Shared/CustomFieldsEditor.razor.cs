/*
 * A MudBlazor dialog, built in code rather than markup, that edits one custom field's type, name
 * and default value. Each input writes directly into the passed-in CustomField object as the user
 * types or selects. The type dropdown is filled from the enum's member names and is enabled only
 * when adding. Save checks that type and name are not blank and closes with an Ok result carrying
 * null. Cancel closes with a Cancel result, and values already written to the object remain in
 * either case.
 */
using System;
using System.Collections.Generic;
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

    public class CustomFieldsEditor : BasePage
    {
        #region Data

        /// <summary>
        /// Raw CSS emitted before the dialog on every render. It sets a minimum height and
        /// scrolling for the content area, and below 530px wide it makes the dialog full-screen.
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

        #endregion
        #region Parameters

        /// <summary>
        /// Dialog instance cascaded by MudBlazor, used by OnSave and OnCancel to close the dialog.
        /// </summary>
        [CascadingParameter] MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// Field under edit, changed in place by every input. BuildRenderTree reads its properties
        /// without a null check, so it must be set before rendering.
        /// </summary>
        [Parameter] public CustomField CustomField { get; set; } = default!;
        /// <summary>
        /// When false, the type dropdown is disabled, so an existing field's type cannot change;
        /// its name and default value stay editable. It also picks the validation branch in OnSave.
        /// </summary>
        [Parameter] public bool IsAdding { get; set; } = default!;
        [Parameter] public EventCallback<bool> OnClose { get; set; }
        /// <summary>
        /// Dropdown choices; the selected string is stored as-is in CFType.
        /// </summary>
        public List<string> AvailableCustomFieldTypes { get; set; } = new List<string>();
        #endregion
        #region Lifecycle

        /// <summary>
        /// Adds each enum member name in declaration order, so the dropdown lists the types in the
        /// enum's order.
        /// </summary>
        public CustomFieldsEditor() : base(false)
        {
            // populate available custom field types
            var names = Enum.GetNames(typeof(CustomFieldTypeEnum));
            foreach(var name in names)
            {
                AvailableCustomFieldTypes.Add(name);
            }
        }

        #endregion
        #region Rendering

        /// <summary>
        /// Sequence numbers are fixed literals per call site, as Blazor's diffing expects. Type
        /// options from the loop all share the same numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, DialogStyle);
            builder.OpenComponent<MudDialog>(1);
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudSelect<string>>(3);
                content.AddAttribute(4, "Margin", Margin.Dense);
                content.AddAttribute(5, "Label", "Custom Field Type");
                content.AddAttribute(6, "Variant", Variant.Outlined);
                content.AddAttribute(7, "Disabled", !IsAdding);
                content.AddAttribute(8, "Class", "mt-4");
                content.AddAttribute(9, "Value", CustomField.CFType);
                // The chosen type is written directly to the parameter object.
                content.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomField.CFType = value));
                content.AddAttribute(11, "ChildContent", (RenderFragment)(items =>
                {
                    foreach (var customFieldType in AvailableCustomFieldTypes)
                    {
                        items.OpenComponent<MudSelectItem<string>>(12);
                        items.AddAttribute(13, "Value", customFieldType);
                        items.CloseComponent();
                    }
                }));
                content.CloseComponent();

                content.OpenComponent<MudTextField<string>>(14);
                content.AddAttribute(15, "Margin", Margin.Dense);
                content.AddAttribute(16, "Label", "Custom Field name");
                content.AddAttribute(17, "Variant", Variant.Outlined);
                content.AddAttribute(18, "Class", "mt-4");
                content.AddAttribute(19, "Value", CustomField.CFName);
                content.AddAttribute(20, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomField.CFName = value));
                content.CloseComponent();

                content.OpenComponent<MudTextField<string>>(21);
                content.AddAttribute(22, "Margin", Margin.Dense);
                // Five lines makes this a multi-line text area for the default value.
                content.AddAttribute(23, "Lines", 5);
                content.AddAttribute(24, "Label", "Default Value");
                content.AddAttribute(25, "Variant", Variant.Outlined);
                content.AddAttribute(26, "Class", "mt-4");
                content.AddAttribute(27, "Value", CustomField.DefaultValue);
                content.AddAttribute(28, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CustomField.DefaultValue = value));
                content.CloseComponent();
            }));
            builder.AddAttribute(29, "DialogActions", (RenderFragment)(actions =>
            {
                actions.OpenElement(30, "div");
                actions.AddAttribute(31, "class", "d-flex flex-column flex-md-row flex-lg-row justify-content-center justify-content-md-end justify-content-lg-end w-100");

                actions.OpenComponent<MudButton>(32);
                actions.AddAttribute(33, "Color", Color.Primary);
                actions.AddAttribute(34, "Variant", Variant.Filled);
                actions.AddAttribute(35, "Class", "mb-3");
                actions.AddAttribute(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSave));
                actions.AddAttribute(37, "ChildContent", (RenderFragment)(text => text.AddContent(38, "Save")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(39);
                actions.AddAttribute(40, "Color", Color.Secondary);
                actions.AddAttribute(41, "Variant", Variant.Outlined);
                actions.AddAttribute(42, "Class", "ml-0 ml-lg-3 ml-md-3 mb-3");
                actions.AddAttribute(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
                actions.AddAttribute(44, "ChildContent", (RenderFragment)(text => text.AddContent(45, "Cancel")));
                actions.CloseComponent();

                actions.CloseElement();
            }));
            builder.CloseComponent();
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Checks the type first, then the name, and shows only the first failure. For example,
        /// with both blank the user sees only the type message; after picking a type, the name
        /// message appears on the next save.
        /// </summary>
        private bool IsValidForNew()
        {
            if (string.IsNullOrWhiteSpace(CustomField.CFType))
            {
                DisplayError("Custom field type must be selected");
                return false;
            }
            if (string.IsNullOrWhiteSpace(CustomField.CFName))
            {
                DisplayError("Custom field name must be entered");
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
        /// Closes only when validation passes. On failure the dialog stays open with the error
        /// shown and the edits kept in CustomField.
        /// </summary>
        private void OnSave()
        {
            if (IsAdding)
            {
                if (IsValidForNew())
                {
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

        /// <summary>
        /// Closes without reverting values already bound into CustomField.
        /// </summary>
        private void OnCancel()
        {
            MudDialog.Close(DialogResult.Cancel());
        }

        #endregion
    }
