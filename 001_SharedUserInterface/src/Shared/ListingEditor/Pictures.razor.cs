/*
 * Shows and edits the picture list of the listing held by the cascading SinglePageEditor, changing
 * Listing.Pictures in place so edits land on the editor's own listing. Pictures are found by URL,
 * matching any of UploadedPath, UploadedPathLocal or MediumPath. The upload dialog returns a
 * dictionary of upload results, and each value becomes a new Picture appended to the list.
 * Removing and reordering use that same URL match, and reordering is a remove followed by an
 * insert.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using SharedUserInterface.Messages;
using SharedUserInterface.Models;
using SharedUserInterface.Pages;
using DordaNix.Library.Api;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public partial class Pictures : BasePage
    {
        /// <summary>
        /// Supplied by the enclosing editor; Listing reads through it on each access rather than
        /// keeping a copy.
        /// </summary>
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; } = null!;

        private ListingResponse Listing => SinglePageEditor.Listing;
        private bool IsInitialized { get; set; }

        public Pictures() : base(false)
        { }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine($"Started {nameof(Pictures)}->{nameof(OnInitializedAsync)}()");

            // Set false before awaiting the base, so any render that happens while base
            // initialization is pending sees it as false.
            IsInitialized = false;
            await base.OnInitializedAsync().ConfigureAwait(false);

            IsInitialized = true;
            ConsoleWriteLine($"Completed {nameof(Pictures)}->{nameof(OnInitializedAsync)}()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Logs only on re-renders, not on the first render.
            if (!firstRender)
            { ConsoleWriteLine($"{nameof(Pictures)}->{nameof(OnAfterRenderAsync)}()"); }

            return base.OnAfterRenderAsync(firstRender);
        }

        private IDialogReference UploadPicturesRef = null!;

        private void RemovePicture(string url)
        {
            if (Listing.Pictures != null)
            {
                Picture? pictureToRemove = null;

                // Stops at the first match, so only one picture is removed even if several share
                // the URL; no match leaves the list unchanged.
                foreach (var p in Listing.Pictures)
                {
                    if (p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url)
                    {
                        pictureToRemove = p;
                        break;
                    }
                }

                if (pictureToRemove is not null)
                {
                    Listing.Pictures.Remove(pictureToRemove);
                }
            }
        }

        private async Task OpenUploadPicturesDialog()
        {
            var dialogReference = await ShowDialogAndGetResult<UploadPictures>();
            // A dialog that returns no reference or no Data changes nothing.
            if (dialogReference is not null && dialogReference.Data is not null)
            {
                var mapOfUploadedUrlsByName = (Dictionary<string, UploadImageResult>)dialogReference.Data;

                OnUploaded(mapOfUploadedUrlsByName);
                // The await above may resume off the renderer's context, so the re-render goes
                // through InvokeAsync.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The dictionary keys are dropped, and pictures are added in the dictionary's enumeration
        /// order.
        /// </summary>
        private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
            => OnPicturesUploaded(mapOfUploadedUrlsByName.Values.ToList());

        private void OnPicturesUploaded(List<UploadImageResult> uploadedResults)
        {
            #region Listing

            // Creates the list on first upload for a listing that has no pictures yet.
            if (Listing.Pictures is null)
            { Listing.Pictures = new List<Picture>(); }

            foreach (var result in uploadedResults)
            {
                // Only UploadedPathLocal is set, not UploadedPath, so the new picture is still
                // matched by RemovePicture, MoveLeft and MoveRight through its local path or
                // medium path.
                var newP = new Picture
                {
                    UploadedPathLocal = result.ImageUrl,
                    MediumPath = result.MediumUrl,
                    ThumbnailPath = result.ThumbnailUrl
                };

                Listing.Pictures.Add(newP);
            }
            #endregion
        }

        private void MoveLeft(string url)
        {
            if (Listing.Pictures == null) { return; }

            var currentIndex = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
            // The first picture can't move further left. Example: with [A,B,C], MoveLeft(B) finds
            // index 1, removal gives [A,C], and inserting at 0 gives [B,A,C].
            if (currentIndex == 0) { return; }

            var tempPicture = Listing.Pictures[currentIndex];
            Listing.Pictures.RemoveAt(currentIndex);
            Listing.Pictures.Insert(currentIndex - 1, tempPicture);
        }

        private void MoveRight(string url)
        {
            if (Listing.Pictures == null) { return; }
            var currentIndex = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
            // The last picture can't move further right; with [A,B,C], MoveRight(B) gives [A,C,B].
            if (currentIndex == Listing.Pictures.Count - 1) { return; }

            var tempPicture = Listing.Pictures[currentIndex];
            Listing.Pictures.RemoveAt(currentIndex);
            Listing.Pictures.Insert(currentIndex + 1, tempPicture);
        }
    }
}
