/*
 * Shows a dialog in which the user picks one user-managed folder for the given view type, then
 * confirms with OK or cancels. Initialization fetches the folders for ViewType and hands their
 * list to an embedded SelectUserManagedFolder. That component's change callback records the choice
 * in SelectedFolderId. OK closes the dialog with that id as an Ok result, and with nothing chosen
 * OK behaves like Cancel.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DordaNix.Library.Types;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared;

public class SelectUserManagedFolderDlg : BasePage
{
    public SelectUserManagedFolderDlg() : base(false)
    {
    }

    [CascadingParameter]
    private MudDialogInstance MudDialog { get; set; } = null!;


    [Parameter]
    public ViewTypeEnum ViewType { get; set; }


    /// <summary>
    /// Starts null, so the first initialization always takes the fetch branch.
    /// </summary>
    private FoldersViewResponse? Folders { get; set; }
    private List<UserManagedFolderData>? AvailableUserManagedFolders { get; set; }


    private long? SelectedFolderId;




    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        if (Folders is null)
        {
            var response = await ApiHelper!.GetListOfFoldersForView(ViewType)
                .ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                Folders = JTokenToDotNetObject.Convert<FoldersViewResponse>(response);
            }
            else
            {
                // On failure AvailableUserManagedFolders stays null, so the dialog shows only its
                // buttons.
                DisplayError(response.GetErrorMessages() ?? "");
                return;
            }
        }
        // The list object is handed to the child, which flattens and sorts it in place; if it is
        // empty, the child fetches the listing-view folders itself.
        AvailableUserManagedFolders = Folders.UserManagedFolders!;

        ConsoleWriteLine($"# of available user managed folders: {AvailableUserManagedFolders.Count}");
    }


    void Cancel() => MudDialog.Cancel();


    void OkClicked()
    {
        // A caller therefore never gets Ok with a null id, because an empty pick arrives as a
        // cancelled dialog.
        if (!SelectedFolderId.HasValue )
        {
            Cancel();
            return;
        }
        else
        {
            MudDialog.Close(DialogResult.Ok(SelectedFolderId));
        }
    }


    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(contentBuilder =>
        {
            if (AvailableUserManagedFolders is null)
            {
                return;
            }

            contentBuilder.OpenComponent<SelectUserManagedFolder>(2);
            contentBuilder.AddComponentParameter(3, "ForViewType", ViewType);
            contentBuilder.AddComponentParameter(4, "AvailableUserManagedFolders", AvailableUserManagedFolders);
            contentBuilder.AddComponentParameter(5, "SelectedUserManagedFolderId", SelectedFolderId);
            contentBuilder.AddComponentParameter(6, "SelectedUserManagedFolderIdChanged",
                EventCallback.Factory.Create<long?>(this, (long? value) => { SelectedFolderId = value; }));
            contentBuilder.CloseComponent();
        }));
        builder.AddAttribute(7, "DialogActions", (RenderFragment)(actionsBuilder =>
        {
            actionsBuilder.OpenComponent<MudButton>(8);
            actionsBuilder.AddComponentParameter(9, "Color", Color.Primary);
            actionsBuilder.AddComponentParameter(10, "Variant", Variant.Filled);
            actionsBuilder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OkClicked));
            actionsBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(13, "OK");
            }));
            actionsBuilder.CloseComponent();
            actionsBuilder.OpenComponent<MudButton>(15);
            actionsBuilder.AddComponentParameter(16, "Color", Color.Secondary);
            actionsBuilder.AddComponentParameter(17, "Variant", Variant.Outlined);
            actionsBuilder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            actionsBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(textBuilder =>
            {
                textBuilder.AddContent(20, "Cancel");
            }));
            actionsBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }


}
