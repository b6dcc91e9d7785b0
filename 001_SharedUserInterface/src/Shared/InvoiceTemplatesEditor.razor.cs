/*
 * Edits an invoice template in a MudBlazor dialog and lets the user insert template tags, loaded
 * from the API at initialization, into a rich text editor. GetListOfAvailableTags fills
 * AvailableTags only when ProcessResponse accepts the response, and otherwise shows the response's
 * error messages. OnSave checks Title and HTMLContent before closing with Ok, and OnCancel closes
 * with Cancel.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared
{
    public partial class InvoiceTemplatesEditor : BasePage
    {
        public InvoiceTemplatesEditor() : base(true)
        {
        }

        [Parameter]
        public InvoiceTemplate Model { get; set; }

        [Parameter]
        public bool IsAdding { get; set; }

        [Parameter]
        public EventCallback<bool> OnClose { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            // The tag list is requested only after the base initialization has finished.
            await GetListOfAvailableTags().ConfigureAwait(false);
        }

        private async Task GetListOfAvailableTags()
        {
            var response = await ApiHelper.GetInvoiceTemplateTags().ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                // The accepted response is converted into a typed list of tags.
                AvailableTags = JTokenToDotNetObject.Convert<List<InvoiceTemplateTag>>(response);
                ConsoleWriteLine($"# of available user defined invoice template tags: {AvailableTags.Count}");
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }

        private bool IsValidForNew()
        {
            if (string.IsNullOrWhiteSpace(Model.Title))
            {
                DisplayError("Title must be selected");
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
        /// Adding and editing share one rule set because no field here applies only to new
        /// templates.
        /// </summary>
        private bool IsValidForEdit()
        {
            return IsValidForNew();
        }

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }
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

        /// <summary>
        /// Stays null until a tag list has been loaded successfully.
        /// </summary>
        List<InvoiceTemplateTag> AvailableTags;
        InvoiceTemplateTag SelectedTag;

        RichTextEditor htmlEditor;

        /// <summary>
        /// Does nothing when no tag is selected. A system tag is inserted as a bracketed
        /// placeholder, so a tag named Total becomes [[Total]]. Any other tag inserts its own
        /// HTMLContent directly into the editor.
        /// </summary>
        async Task OnInsertTagClick()
        {
            if (SelectedTag != null)
            {
                // Any IsSystem value other than true takes the else branch and inserts the tag's
                // HTML.
                if (SelectedTag.IsSystem == true)
                {
                    await htmlEditor.InsertText("[[" + SelectedTag.TagName+"]]");
                }
                else
                {
                    await htmlEditor.InsertText(SelectedTag.HTMLContent);
                }
            }
        }
    }
}
