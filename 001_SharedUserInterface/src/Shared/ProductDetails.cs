/*
 * Blazor component for editing a listing: it holds the bound Listing parameter, offers a fixed
 * pair of measurement systems, and manages the listing's pictures. Opening the upload dialog
 * awaits its result. A returned dictionary of upload results is reduced to its values, each
 * becomes a Picture appended to Listing.Pictures, and a re-render is then requested. Removing a
 * picture matches a URL against three path fields. Listing must be set before the picture methods
 * or the preview run, because they dereference it with the null-forgiving operator.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface;
using SharedUserInterface.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using SharedUserInterface.Shared;
using MudBlazor;
using static MudBlazor.CategoryTypes;

namespace SharedUserInterface.Shared
{
    public partial class ProductDetails : BasePage
    {
        private IDialogReference? UploadPicturesRef;

        [Parameter]
        [Required]
        public ListingResponse? Listing { get; set; }
        private bool IsInitialized { get; set; }

        private List<string> AvailableMeasurementSystems
        { get; set; }
        private List<Consignor>? AvailableConsignors { get; set; }
        private List<ConsignorPolicy>? AvailableConsignorPolicies { get; set; }

        public ProductDetails() : base(false)
        {
            AvailableMeasurementSystems = new() { "English", "Metric" };
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine($"Started {nameof(OnInitializedAsync)}(): {nameof(ProductDetails)}");
            // Stays false while base initialization is awaited and becomes true only after it
            // finishes.
            IsInitialized = false;

            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;

            ConsoleWriteLine($"Completed {nameof(OnInitializedAsync)}(): {nameof(ProductDetails)}");
        }

        private void OnPicturesUploaded(List<UploadImageResult> uploadedImageResults)
        {
            // Creates the list on first upload so Add has a target; an empty result list still
            // leaves an empty, non-null list.
            if (Listing!.Pictures == null)
            {
                Listing.Pictures = new List<Picture>();
            }
            foreach (UploadImageResult uploadImageResult in uploadedImageResults) 
            {
                // UploadedPath is left unset here, so new pictures are found by RemovePicture only
                // through their local or medium path.
                Picture picture = new Picture
                {
                    UploadedPathLocal = uploadImageResult.ImageUrl,
                    MediumPath = uploadImageResult.MediumUrl,//prefer the medium URL for the editor display
                    ThumbnailPath = uploadImageResult.ThumbnailUrl
                };
                Listing.Pictures.Add(picture);
            }
        }
        private void RemovePicture(string url)
        {
            if (Listing!.Pictures != null)
            {
                Picture? pictureToRemove = null;
                foreach(Picture picture in Listing.Pictures)
                {
                    // The first picture matching any of the three paths wins, so if two pictures
                    // share a URL, each call removes only one of them.
                    if(picture.UploadedPath == url || picture.UploadedPathLocal==url || picture.MediumPath==url )
                    {
                        pictureToRemove = picture;
                        break;
                    }
                }
                if(pictureToRemove != null)
                {
                    // Removal happens after the loop because changing the list while enumerating
                    // it would throw.
                    _ = Listing.Pictures.Remove(pictureToRemove);
                }
            }
        }
        private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
        {
            // The name keys are dropped, and pictures are added in the dictionary's enumeration
            // order.
            OnPicturesUploaded(mapOfUploadedUrlsByName.Values.ToList());
        }
        private async Task OpenUploadPicturesDialog()
        {
            var dialogResult = await ShowDialogAndGetResult<UploadPictures>();

            if (dialogResult.Data != null)
            {
                // The cast requires the dialog to return exactly this dictionary type; any other
                // type throws InvalidCastException.
                var typedData = (Dictionary<string, UploadImageResult>)dialogResult.Data;
                ConsoleWriteLine($"{typedData.Count} Pictures were uploaded");
                OnUploaded(typedData);
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);//for modal and serverside, this is necessary to refresh the view
            }
            else
            {
                ConsoleWriteLine($"No Pictures were uploaded");
            }
        }
        private MarkupString previewAsHtml
        {
            get
            {
                // The description text is rendered as raw HTML instead of being encoded.
                return (MarkupString)Listing!.Description!;
            }
        }
    }
}
