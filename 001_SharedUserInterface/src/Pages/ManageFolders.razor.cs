using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    [Route("/ManageFolders")]
    public partial class ManageFolders : BasePage
    {
        /// <summary>
        /// Folder tree as last fetched for the current view type; stays null until the first
        /// successful fetch, and the tree is rendered only when it holds at least one folder.
        /// </summary>
        private List<UserManagedFolderData> AvailableUserManagedFolders { get; set; }

        private UserManagedFolderData selectedFolder;
        /// <summary>
        /// Bound two-way to the tree's selected value; every successful refetch resets it to null,
        /// so after any change the user has to select a folder again.
        /// </summary>
        private UserManagedFolderData SelectedFolder
        {
            get => selectedFolder;
            set
            {
                selectedFolder = value;
                ConsoleWriteLine($"Selected folder set. IsNull: {value == null}");
            }
        }

        /// <summary>
        /// Holds the folder picked up by the current drag; a drop, a drag end or a failed update
        /// clears it, and a second drag start while it is set is ignored.
        /// </summary>
        private UserManagedFolderData folderBeingDragged;

        private MudTreeView<UserManagedFolderData> folderTree;

        private bool AllowFolderSeparation { get; set; }

        private enum FolderAction { ADDROOT, ADDSUBFOLDER, RENAME, DELETE };

        private ViewTypeEnum _selectedViewType;
        /// <summary>
        /// Setting this starts a folder fetch without awaiting it, so the fetch runs in the
        /// background and any exception it throws is not observed here.
        /// </summary>
        private ViewTypeEnum SelectedViewType
        {
            get => _selectedViewType;
            set
            {
                _selectedViewType = value;
                // The task is discarded: the setter cannot await, and the tree updates when the
                // fetch calls StateHasChanged.
                FetchFolders().ConfigureAwait(false);
            }
        }

        public ManageFolders() : base(true)
        {
        }

        /// <summary>
        /// Preferences are loaded before the view type is set, so the separation notice renders
        /// with the right flag once folders arrive.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            await SetPreferences().ConfigureAwait(false);
            // This assignment already starts one fetch through the setter, and the next line
            // starts a second one; both ask for the Listing folders.
            SelectedViewType = ViewTypeEnum.ListingView;
            await FetchFolders().ConfigureAwait(false);
        }

        /// <summary>
        /// If the preferences call fails, AllowFolderSeparation stays false and the page shows the
        /// shared-folders notice.
        /// </summary>
        private async Task SetPreferences()
        {
            ApiResponse response = await ApiHelper.GetPreferences().ConfigureAwait(false);

            if (!ProcessResponse(response))
            {
                return;
            }

            Preferences preferences = JTokenToDotNetObject.Convert<Preferences>(response);
            AllowFolderSeparation = preferences.FolderBehavior.AllowFolderSeparation;
        }

        /// <summary>
        /// On failure the existing tree and selection are left untouched; on success both lists are
        /// replaced and the selection is cleared.
        /// </summary>
        private async Task FetchFolders()
        {
            ApiResponse response = await ApiHelper.GetFolders(SelectedViewType).ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                FoldersViewResponse foldersViewResponse = JTokenToDotNetObject.Convert<FoldersViewResponse>(response);
                AvailableUserManagedFolders = foldersViewResponse.UserManagedFolders;
                // The tree view takes a HashSet, so the top-level list is copied into a new set on
                // every fetch.
                UserManagedFoldersList = new(AvailableUserManagedFolders);
                SelectedFolder = null;
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Depth-first search of the tree for the folder whose FolderId matches the current
        /// selection. It returns the first match in pre-order, or null when the list is null or
        /// nothing matches. With no selection it looks for a null id, so it only matches a folder
        /// whose FolderId is null.
        /// </summary>
        private UserManagedFolderData SelectFolderById(List<UserManagedFolderData> inList)
        {
            if (inList == null)
            {
                return null;
            }

            // The lambda parameter x hides the local x only inside the lambda.
            UserManagedFolderData x = inList.FirstOrDefault(x => x.FolderId == SelectedFolder?.FolderId);

            if (x == null)
            {
                foreach (UserManagedFolderData item in inList)
                {
                    ConsoleWriteLine($"Looking In subfolders of: {item.Title}({item.FolderId})");
                    x = SelectFolderById(item.SubFolders);

                    if (x != null)
                    {
                        ConsoleWriteLine($"Found it in subfolders of: {item.Title}({item.FolderId})");
                        return x;
                    }
                }
            }

            if (x != null)
            {
                ConsoleWriteLine("Found it!");
            }

            return x;
        }

        /// <summary>
        /// Asks for confirmation first; the prompt says that sub folders are deleted too. Without a
        /// selection it does nothing.
        /// </summary>
        private async Task DeleteFolder()
        {
            if (SelectedFolder == null)
            {
                return;
            }

            DialogParameters parameters = new()
            {
                { "IsConfirmDialog", true }
            };

            DialogResult dialogResult = await ShowDialogAndGetResult<Shared.ManageFoldersDialog>($"Delete folder {SelectedFolder.Title} and all its sub folders?", parameters);

            if (dialogResult.Canceled)
            {
                return;
            }

            ApiResponse response = await ApiHelper.DeleteFolder(SelectedFolder.FolderId).ConfigureAwait(false);

            if (ProcessResponse(response))
            {
                await FetchFolders().ConfigureAwait(false);
                DisplaySuccess("Folder Deleted");
                // Other screens are told about the change only after the refetch has succeeded.
                WeakReferenceMessenger.Default.Send(new ListOfFoldersChangedMessage());
            }
            else
            {
                DisplayError("Error");
            }
        }

        /// <summary>
        /// Promotes the selected folder to the top level. Unlike delete and save, it does not send
        /// ListOfFoldersChangedMessage.
        /// </summary>
        private async Task SetAsTopLevelFolder()
        {
            if (SelectedFolder == null)
            {
                return;
            }

            EditFolderRequest request = new()
            {
                MakeTopLevel = true
            };

            ApiResponse apiResponse = await ApiHelper.UpdateFolder(SelectedFolder.FolderId, request).ConfigureAwait(false);

            if (ProcessResponse(apiResponse))
            {
                await FetchFolders().ConfigureAwait(false);
                DisplaySuccess("Folder updated");
            }
            else
            {
                DisplayError(apiResponse.GetErrorMessages());
            }
        }

        /// <summary>
        /// Handles add top-level, add sub folder and rename. Every action except ADDROOT needs a
        /// selected folder first, because the dialog title and the rename prefill both read it.
        /// </summary>
        private async Task SaveFolder(FolderAction action)
        {
            if (action is FolderAction.ADDSUBFOLDER or FolderAction.RENAME or FolderAction.DELETE)
            {
                if (SelectedFolder == null)
                {
                    DisplayError("Please Select a folder");
                    return;
                }
            }

            DialogParameters parameters = new()
            {
                { "FolderName", action == FolderAction.RENAME ? SelectedFolder.Title : null }
            };

            string title = GetDialogTitle(action, SelectedFolder?.Title);

            DialogResult dialogResult = await ShowDialogAndGetResult<Shared.ManageFoldersDialog>(title, parameters);

            if (dialogResult.Canceled)
            {
                return;
            }

            // The dialog's result data is taken as the new folder name.
            string folderName = dialogResult.Data.ToString();

            ApiResponse response;

            if (action == FolderAction.RENAME)
            {
                response = await Update(folderName).ConfigureAwait(false);
            }
            else
            {
                response = await AddNew(folderName, action).ConfigureAwait(false);
            }

            if (ProcessResponse(response))
            {
                await FetchFolders().ConfigureAwait(false);

                if (action == FolderAction.RENAME)
                {
                    DisplaySuccess("Folder successfully renamed");
                }
                else
                {
                    DisplaySuccess("Folder successfully added");
                }

                WeakReferenceMessenger.Default.Send(new ListOfFoldersChangedMessage());
            }
            else if (response != null)
            {
                DisplayError(response.GetErrorMessages());
            }
        }

        /// <summary>
        /// Any action not matched above, in practice DELETE, falls through to the delete title.
        /// </summary>
        private static string GetDialogTitle(FolderAction action, string title = null)
        {
            string msg = action switch
            {
                FolderAction.ADDROOT => "Add a top level folder",
                FolderAction.ADDSUBFOLDER => $"Add sub folder to {title}",
                FolderAction.RENAME => "Rename folder",
                _ => "Delete folder",
            };

            return msg;
        }

        private async Task<ApiResponse> AddNew(string folderName, FolderAction action)
        {
            AddFolderRequest request = new()
            {
                Title = folderName,
                ViewType = SelectedViewType,
                IsRuleBased = false
            };

            // ParentFolderId is set only for a sub folder, so ADDROOT always creates a top-level
            // folder even while a folder is selected.
            if (SelectedFolder != null && action == FolderAction.ADDSUBFOLDER)
            {
                request.ParentFolderId = SelectedFolder.FolderId;
            }

            return await ApiHelper.CreateFolder(request).ConfigureAwait(false);
        }

        private async Task<ApiResponse> Update(string folderName)
        {
            if (SelectedFolder == null)
            {
                return null;
            }

            EditFolderRequest request = new()
            {
                Title = folderName
            };

            return await ApiHelper.UpdateFolder(SelectedFolder.FolderId, request).ConfigureAwait(false);
        }

        /// <summary>
        /// Moves the dragged folder under the folder it was dropped on. Dropping a folder onto
        /// itself is not stopped here; the server response decides.
        /// </summary>
        private async Task<ApiResponse> HandleDropAsync(DragEventArgs args, UserManagedFolderData folder)
        {
            if (folderBeingDragged == null || folder == null)
            {
                return null;
            }

            EditFolderRequest request = new()
            {
                ParentFolderId = folder.FolderId
            };

            ApiResponse apiResponse = await ApiHelper.UpdateFolder(folderBeingDragged.FolderId, request).ConfigureAwait(false);

            if (ProcessResponse(apiResponse))
            {
                await FetchFolders().ConfigureAwait(false);
                DisplaySuccess("Folder updated");
            }
            else
            {
                DisplayError(apiResponse.GetErrorMessages());
            }

            // Cleared after the call whatever the outcome, so the next drag can start.
            folderBeingDragged = null;
            return apiResponse;
        }

        /// <summary>
        /// The first drag start wins. Nested tree items can each raise dragstart, and because the
        /// innermost item's event comes first, the folder under the pointer is the one that gets
        /// moved.
        /// </summary>
        private void HandleDragStart(DragEventArgs args, UserManagedFolderData folder)
        {
            if (folderBeingDragged != null)
            {
                return;
            }

            ConsoleWriteLine($"Folder being dragged: {folder.Title}");
            folderBeingDragged = folder;
        }

        /// <summary>
        /// The drop handler awaits an API call, so a dragend that arrives during that call can
        /// clear the field before the drop has finished with it.
        /// </summary>
        private void HandleDragEnd(DragEventArgs args)
        {
            if (folderBeingDragged == null)
            {
                return;
            }

            ConsoleWriteLine($"Drag end for Folder: {folderBeingDragged.Title}");
            folderBeingDragged = null;
        }
    }
}
