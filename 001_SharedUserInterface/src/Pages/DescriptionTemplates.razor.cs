/*
 * Lets a user who is an administrator or may manage description templates list, add, edit, delete
 * and preview templates through API calls. Initialization checks permission, builds two table
 * columns and loads the list. Add and Edit open the editor dialog on the shared SelectedModel
 * instance, then SaveAsync creates or updates depending on isAdding and reloads the list. Delete
 * asks for confirmation first, and every successful change reloads the list and re-renders.
 */
using MudBlazor;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages
{
    public partial class DescriptionTemplates : BasePage
    {
        /// <summary>
        /// Read by SaveAsync to choose create over update; OnAddClick and OnEditClick set it before
        /// opening the dialog.
        /// </summary>
        private bool isAdding;
        private readonly System.Reflection.PropertyInfo[] props;
        private bool isPermitted;
        /// <summary>
        /// Set in a finally block, so it becomes true even when permission is denied or loading
        /// throws.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// The dialog gets this same instance as "Model", so edits change it in place; Add and Edit
        /// reset it to null when they finish.
        /// </summary>
        DescriptionTemplate? SelectedModel { get; set; }

        List<DescriptionTemplate> AvailableModels = new List<DescriptionTemplate>();

        MudTable<DescriptionTemplate>? table = null;

        /// <summary>
        /// BuildListOfColumns appends to this list rather than replacing it, so each call adds two
        /// more entries.
        /// </summary>
        List<ColumnProperty> AvailableColumns { get; } = new List<ColumnProperty>();

        public DescriptionTemplates() : base(true)
        {
            Type type = typeof(DescriptionTemplate);
            // Collects the public properties of DescriptionTemplate once, when the page is
            // constructed.
            props = type.GetProperties();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            try
            {
                // When this is false, the method returns before columns or data are built, and the
                // finally block still marks the page initialized.
                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageDescriptionTemplates;
                if (!isPermitted)
                {
                    DisplayError("You are not authorized to view this page");
                    return;
                }
                BuildListOfColumns();
                // Fetches only when the list is empty, so a list that already holds templates is
                // not requested again.
                if (AvailableModels == null || AvailableModels.Count == 0)
                {
                    await LoadDescriptionTemplates().ConfigureAwait(false);
                }
            }
            finally
            {
                isInitialized = true;
            }

        }

        private async Task LoadDescriptionTemplates()
        {
            ApiResponse response = await ApiHelper.GetDescriptionTemplates().ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                // Replaces the whole list; on failure the previous list is kept and only an error
                // is shown.
                AvailableModels = Helpers.JTokenToDotNetObject.Convert<List<DescriptionTemplate>>(response);
                ConsoleWriteLine($"# of available description templates: {AvailableModels.Count}");
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }
        
        private void BuildListOfColumns()
        {
            // Two string columns, Title and TemplateId, in that order, with headers looked up
            // through Localizer under "Title" and "Id".
            ColumnProperty column = new ColumnProperty()
            {
                PropertyName = "Title",
                ColumnTitle = Localizer["Title"],
                DataType = DordaNix.Library.Types.DataTypeEnum.String
            };
            AvailableColumns.Add(column);
            column = new ColumnProperty()
            {
                PropertyName = "TemplateId",
                ColumnTitle = Localizer["Id"],
                DataType = DordaNix.Library.Types.DataTypeEnum.String
            };
            AvailableColumns.Add(column);
            

        }
        

        private async Task<bool> SaveAsync()
        {
            // The request carries no id; for an update the TemplateId is passed as a separate
            // argument.
            DescriptionTemplateRequest templateRequest = new DescriptionTemplateRequest()
            {
                Title = SelectedModel!.Title,
                HTMLContent = SelectedModel.HTMLContent,
                RunTimeEnvironment = RunTimeEnvironment
            };

            ApiResponse response;

            if (isAdding)
            {
                response = await ApiHelper.CreateDescriptionTemplate(templateRequest).ConfigureAwait(false);
            }
            else
            {
                response = await ApiHelper.UpdateDescriptionTemplate(SelectedModel!.TemplateId, templateRequest).ConfigureAwait(false);
            }

            // On failure nothing is reloaded and false is returned; the shown callers ignore this
            // result.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return false;
            }
            await LoadDescriptionTemplates().ConfigureAwait(false);
            // InvokeAsync is used because ConfigureAwait(false) may resume off the renderer's
            // synchronization context.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            DisplaySuccess("Description Template successfully saved");

            return true;
        }
        
        

        private async Task Delete()
        {
            ApiResponse response = await ApiHelper.DeleteDescriptionTemplate(SelectedModel!.TemplateId).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError("An error occurred while deleting. Error: " + response.GetErrorMessages());
                return;
            }
            await LoadDescriptionTemplates().ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            DisplaySuccess("Description Template successfully deleted");
        }
        
        private void OnPreviewClick()
        {
            // Preview needs a selection, because the route is built from the selected TemplateId.
            if(SelectedModel == null)
            {
                DisplayError("Please select a template");
                return;
            }
            NavigationManager.NavigateTo($"/PreviewDescriptionTemplate/{SelectedModel.TemplateId}");
        }
        

        private async Task OnAddClick()
        {
            isAdding = true;
            // A fresh empty template becomes the dialog's model and, if confirmed, the body of the
            // create request.
            SelectedModel = new DescriptionTemplate();
            var parameters = new DialogParameters();
            parameters.Add("Model", SelectedModel);
            parameters.Add("IsAdding", isAdding);

            DialogResult dr = await this.ShowDialogAndGetResult<DescriptionTemplatesEditor>("Add Description Template", parameters);

            if (!dr.Canceled)
            {
                await SaveAsync().ConfigureAwait(false);

            }

            // Cleared whether the dialog was confirmed, cancelled or the save failed.
            SelectedModel = null;
        }

        async Task OnEditClick()
        {
            // Set before the selection check, so a failed check still leaves the page in edit
            // mode.
            isAdding = false;
            if(SelectedModel == null)
            {
                DisplayError("Please select a template");
                return;
            }
            var parameters = new DialogParameters();
            parameters.Add("Model", SelectedModel);
            parameters.Add("IsAdding", isAdding);

            // Snapshot taken because the dialog edits SelectedModel directly; on cancel only Title
            // and HTMLContent are restored.
            var originalTitle = SelectedModel.Title;
            var originalHTMLContent = SelectedModel.HTMLContent;
            DialogResult dr = await this.ShowDialogAndGetResult<DescriptionTemplatesEditor>("Edit Description Template", parameters);

            if (!dr.Canceled)
            {
                await SaveAsync().ConfigureAwait(false);

            }
            else
            {
                SelectedModel.Title = originalTitle;
                SelectedModel.HTMLContent = originalHTMLContent;
            }

            SelectedModel = null;
        }

        private async Task OnDeleteClick()
        {
            if (SelectedModel == null)
            {
                DisplayError("Please select a template");
                return;
            }
            const string confirmDeleteTitle = "Confirm delete";
            string confirmMessage = "Are you sure you want to delete template '" + SelectedModel.Title + "'";
            MessageBoxOptions confirmDeleteMessageOptions = new MessageBoxOptions
            {
                Title = confirmDeleteTitle,
                Message = confirmMessage,
                YesText = "Yes, I'm sure'",
                NoText = "No, I changed my mind"
            };

            // Comparing with true means any result other than true, including a null one, is
            // treated as a refusal.
            bool confirmDeleteMessagePopup = await ShowDialogMessageBox(confirmDeleteMessageOptions) == true;
            if (confirmDeleteMessagePopup)
            {
                // Unlike Add and Edit, deleting leaves SelectedModel set to the removed template.
                await Delete();
            }

        }
    }
}
