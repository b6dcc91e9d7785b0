/*
 * Renders a single-choice select of user-managed folders, in which each subfolder is its own entry
 * titled with its parent chain. When the parent passes no folders or an empty list, initialization
 * fetches them from the API for the listing view, and a failed call shows the error. Either way
 * the list is then flattened and sorted in place, and rendering is enabled. A choice updates
 * SelectedUserManagedFolderId and is reported through the bound callback and OnChange.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Types;

namespace SharedUserInterface.Shared
{
    public class SelectUserManagedFolder : BasePage
    {
        public SelectUserManagedFolder() : base(false)
        {
        }

        [Parameter]
        public ViewTypeEnum ForViewType { get; set; } = ViewTypeEnum.ListingView;

        [Parameter]
        public List<UserManagedFolderData>? AvailableUserManagedFolders { get; set; }

        [Parameter]
        public long? SelectedUserManagedFolderId { get; set; }

        [Parameter]
        public EventCallback<long?> SelectedUserManagedFolderIdChanged { get; set; }

        [Parameter]
        public EventCallback<long?> OnChange { get; set; }


        private bool _isInitialized = false;


        protected override async Task OnInitializedAsync()
        {
            try
            {
                await base.OnInitializedAsync().ConfigureAwait(false);



                if (AvailableUserManagedFolders is null || AvailableUserManagedFolders.Count == 0)
                {
                    var response = await ApiHelper!.GetFoldersForListingView()
                        .ConfigureAwait(false);
                    if (ProcessResponse(response))
                    {
                        var folders = JTokenToDotNetObject.Convert<FoldersViewResponse>(response);
                        AvailableUserManagedFolders = folders.UserManagedFolders;
                    }
                    else
                    {
                        DisplayError(response.GetErrorMessages()!);
                    }
                }
            }
            finally
            {
                // Runs in finally so a failed or thrown load still enables rendering; the select
                // then shows whatever list exists.
                FlattenListOfFolders();
                _isInitialized = true;
            }
        }

        /// <summary>
        /// This will remove the hierarchy down to a single level 
        /// </summary>
        void FlattenListOfFolders()
        {
            // A null or empty list is left as it is. Otherwise the list is changed in place, so a
            // caller that passed it in sees the flattened entries.
            if (AvailableUserManagedFolders is null || AvailableUserManagedFolders.Count == 0)
            {
                return;
            }

            // Count is re-read on each pass, so subfolders appended at the end are visited too and
            // their own subfolders flatten in turn. Folder A with child B, whose child is C,
            // yields the titles "A", "A > B" and "A > B > C".
            for (int i = 0; i < AvailableUserManagedFolders.Count; i++)
            {
                var folder = AvailableUserManagedFolders[i];
                if (folder.SubFolders is not null)
                {
                    foreach (var subFolder in folder.SubFolders)
                    {
                        subFolder.Title = $"{folder.Title} > {subFolder.Title}";
                        AvailableUserManagedFolders.Add(subFolder);
                    }
                    // Clearing SubFolders after moving them means a second flatten of the same
                    // list adds nothing and does not prefix titles again.
                    folder.SubFolders.Clear();
                }
            }

            // Sorting by the full title keeps each subfolder after its parent, since "A" orders
            // before "A > B".
            AvailableUserManagedFolders.Sort((x, y) => x.Title.CompareTo(y.Title));
        }




        async Task OnSelectedValueChangedAsync(long? args)
        {
            // Null arrives when the user clears the select.
            SelectedUserManagedFolderId = args;

            await InvokeAsync(() => SelectedUserManagedFolderIdChanged.InvokeAsync(SelectedUserManagedFolderId)).ConfigureAwait(false);

            // The EventCallback will handle informing the parent component of the change
            if (OnChange.HasDelegate)
            {
                // If OnChange is set, it means the parent wants to know about the change
                // If OnChange is not set, then nothing is needed (since we've already updated SelectedUserManagedFolderId above)
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedUserManagedFolderId)).ConfigureAwait(false);
            }
        }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_isInitialized)
            {
                return;
            }

            builder.OpenComponent<MudSelect<long?>>(0);
            builder.AddComponentParameter(1, "Value", SelectedUserManagedFolderId);
            builder.AddComponentParameter(2, "Label", "Select Folder");
            builder.AddComponentParameter(3, "Variant", Variant.Outlined);
            builder.AddComponentParameter(4, "Margin", Margin.Dense);
            builder.AddComponentParameter(5, "Clearable", true);
            builder.AddComponentParameter(6, "Strict", true);
            builder.AddComponentParameter(7, "MultiSelection", false);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnSelectedValueChangedAsync));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                if (AvailableUserManagedFolders is null)
                {
                    return;
                }

                foreach (var model in AvailableUserManagedFolders)
                {
                    itemsBuilder.OpenComponent<MudSelectItem<long?>>(10);
                    // Each item's value is the FolderId and its text the flattened Title.
                    itemsBuilder.AddComponentParameter(11, "Value", (long?)model.FolderId);
                    itemsBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(13, model.Title);
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

    }
}
