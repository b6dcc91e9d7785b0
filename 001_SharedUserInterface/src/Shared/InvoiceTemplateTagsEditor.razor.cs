/*
 * Validates an invoice template tag being added or edited inside a MudBlazor dialog, then closes
 * the dialog with Ok or Cancel. OnSave picks the validation path from IsAdding. Each check stops
 * at the first problem, shows one error through DisplayError and returns false, which leaves the
 * dialog open for correction.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared
{
    public partial class InvoiceTemplateTagsEditor : BasePage
    {
        public InvoiceTemplateTagsEditor() : base(true)
        {
        }

        [Parameter]
        public InvoiceTemplateTag Model { get; set; }

        [Parameter]
        public bool IsAdding { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        /// <summary>
        /// TagName is checked only while adding, since it can only be typed then.
        /// </summary>
        private bool IsValidForNew()
        {
            if (IsAdding && string.IsNullOrWhiteSpace(Model.TagName))
            {
                DisplayError("Name must be entered");
                return false;
            }

            if (string.IsNullOrWhiteSpace(Model.Description))
            {
                DisplayError("Description must be selected");
                return false;
            }

            if (string.IsNullOrWhiteSpace(Model.HTMLContent))
            {
                DisplayError("HTML must be entered");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Editing applies the same rules; with IsAdding false the TagName check is skipped, so
        /// only Description and HTMLContent are required.
        /// </summary>
        private bool IsValidForEdit()
        {
            return IsValidForNew();
        }

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }
        /// <summary>
        /// The Ok result carries a null payload, so the dialog returns no data itself and the
        /// outcome is told apart only by Ok versus Cancel.
        /// </summary>
        private void OnSave()
        {
            if (IsAdding)
            {
                if (IsValidForNew())
                    MudDialog.Close(DialogResult.Ok<object>(null));
            }
            else
            {
                if (IsValidForEdit())
                    MudDialog.Close(DialogResult.Ok<object>(null));
            }
        }

        private void OnCancel()
        {
            MudDialog.Close(DialogResult.Cancel());
        }
    }
}
