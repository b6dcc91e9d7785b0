/*
 * Holds the set of top-level folders the tree is built from and creates the child set for each
 * node.
 */
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages
{
    /// <summary>
    /// Manage Folders View Code
    /// </summary>
    public partial class ManageFolders
    {
        private HashSet<UserManagedFolderData> UserManagedFoldersList { get; set; }

        /// <summary>
        /// Copies the folder's SubFolders into a new set.
        /// </summary>
        private HashSet<UserManagedFolderData> GetUserManagedSubFolders(UserManagedFolderData folder)
        {
            return new(folder.SubFolders);
        }
    }
}
