/*
 * Loads one listing or listing template by id into Listing, lets the user reorder, remove and add
 * its pictures in memory, and sends the whole picture list back in one update request.
 * OnInitializedAsync runs Show, which fetches the record and converts the response into a
 * ListingResponse. Edits change Listing.Pictures directly, so nothing reaches the server until
 * SavePictures runs. New pictures come from the UploadPictures dialog as upload results and are
 * appended to the end of the list. Pictures are located by URL, comparing UploadedPath,
 * UploadedPathLocal and MediumPath.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Models;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library;
namespace SharedUserInterface.Shared
{
    public partial class ManagePictures : BasePage
    {
        [Parameter] public long ListingId { get; set; }
        [Parameter] public bool IsTemplate { get; set; }

        /// <summary>
        /// Ends false if the fetch failed or threw, and true once a listing has been loaded.
        /// </summary>
        private bool isInitialized = false;

        private ListingResponse Listing;
        private IDialogReference UploadPicturesRef;

        public ManagePictures() : base(true)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            try
            {
                await Show().ConfigureAwait(false);
            }
            finally
            {
                // Runs even when Show throws, so the flag reflects whether a listing is present
                // rather than whether Show finished.
                isInitialized = Listing != null;
                ConsoleWriteLine("Editor->OnInitializedAsync() completed");
            }
        }

        async Task Show()
        {
            isInitialized = false;
            ConsoleWriteLine($"Displaying ListingId: {ListingId}, IsTemplate: {IsTemplate}");

            // IsTemplate chooses the endpoint, so the same id is read either as a template id or
            // as a listing id.
            var response = IsTemplate
                ? await ApiHelper.GetListingTemplateByListingTemplateId(ListingId).ConfigureAwait(false)
                : await ApiHelper.GetListingByListingId(ListingId).ConfigureAwait(false);

            // On failure Listing keeps its previous value, which is null on first load, and the
            // flag stays false.
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages()!);
                return;
            }

            Listing = SharedUserInterface.Helpers.JTokenToDotNetObject.Convert<ListingResponse>(response);

            isInitialized = true;
        }

        private void OnPicturesUploaded(List<UploadImageResult> uploadedResults)
        {
            if (Listing.Pictures == null)
            {
                Listing.Pictures = new List<DordaNix.Library.DataAccess.Models.Picture>();
            }

            foreach (var result in uploadedResults)
            {
                // UploadedPath stays unset for new pictures; only the local, thumbnail and medium
                // URLs come from the upload.
                var pic = new DordaNix.Library.DataAccess.Models.Picture
                {
                    UploadedPathLocal = result.ImageUrl,
                    ThumbnailPath = result.ThumbnailUrl,
                    MediumPath = result.MediumUrl
                };
                Listing.Pictures.Add(pic);
            }
        }

        private async Task SavePictures()
        {
            if (Listing.Pictures == null)
            {
                Listing.Pictures = new List<DordaNix.Library.DataAccess.Models.Picture>();
            }

            var request = new UpdateListingPicturesRequest
            {
                ListingId = this.ListingId,
                IsTemplate = this.IsTemplate
            };

            // The four lists are filled in the same order, so entry i of each one belongs to the
            // i-th picture, and the list order is the display order that gets saved.
            foreach (var pic in Listing.Pictures)
            {
                request.UploadedPaths.Add(pic.UploadedPath);
                request.UploadedPathsLocal.Add(pic.UploadedPathLocal);
                request.Thumbnails.Add(pic.ThumbnailPath);
                request.Mediums.Add(pic.MediumPath);
            }

            DisplayInfo("Saving. Please stand by...");

            var response = await ApiHelper.UpdateListingPictures(request).ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages()!);
                return;
            }

            DisplayInfo("Successfully saved.");
        }

        private void RemovePicture(string url)
        {
            if (Listing.Pictures != null)
            {
                DordaNix.Library.DataAccess.Models.Picture pictureToRemove = null;
                foreach (var p in Listing.Pictures)
                {
                    // Only the first match is removed. A URL that matches nothing, or matches only
                    // a ThumbnailPath, leaves the list unchanged.
                    if (p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url)
                    {
                        pictureToRemove = p;
                        break;
                    }
                }

                if (pictureToRemove != null)
                {
                    Listing.Pictures.Remove(pictureToRemove);
                }
            }
        }

        private void MoveLeft(string url)
        {
            var index = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
            if (index == 0)
            {
                return; // Already at the first position
            }

            // Example: for [A, B, C] and C's URL the index is 2, removing gives [A, B], and
            // inserting at 1 gives [A, C, B].
            var picture = Listing.Pictures[index];
            Listing.Pictures.RemoveAt(index);
            Listing.Pictures.Insert(index - 1, picture);
        }

        private void MoveRight(string url)
        {
            var index = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
            if (index == Listing.Pictures.Count - 1)
            {
                return; // Already at the last position
            }

            // Example: for [A, B, C] and A's URL the index is 0, removing gives [B, C], and
            // inserting at 1 gives [B, A, C].
            var picture = Listing.Pictures[index];
            Listing.Pictures.RemoveAt(index);
            Listing.Pictures.Insert(index + 1, picture);
        }

        private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
        {
            // The file-name keys are dropped, and only the upload results are turned into
            // pictures.
            OnPicturesUploaded(mapOfUploadedUrlsByName.Values.ToList());
        }

        private async Task OpenUploadPicturesDialog()
        {
            var result = await ShowDialogAndGetResult<UploadPictures>();
            // When the dialog returns no data, the listing is left unchanged.
            if (result.Data != null)
            {
                var mapOfUploadedUrlsByName = (Dictionary<string, UploadImageResult>)result.Data;
                OnUploaded(mapOfUploadedUrlsByName);
                // InvokeAsync runs StateHasChanged on the component's dispatcher so the newly
                // appended pictures are rendered.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            }
        }
    }
}
