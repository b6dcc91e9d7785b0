/*
 * Keeps a listing's picture list editable in place: removing a picture, moving it one slot left or
 * right, and appending pictures returned by an upload dialog. Each picture is found by a URL that
 * may equal its UploadedPath, UploadedPathLocal or MediumPath. Every change mutates
 * Listing.Pictures directly, and only the upload path creates the list when it is null.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Models;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.SimpleEditor;

public partial class SimpleEditorPictures : BasePage
{
    #region Parameters and Properties
    [Parameter]
    public ListingResponse Listing { get; set; } = null!;
    #endregion
    
    public SimpleEditorPictures() : base(false)
    {
    }
    
    #region Dialog Related
    private IDialogReference UploadPicturesRef = null!;

    #endregion
    
    #region UI Event Methods
    /// <summary>
    /// Removes just the first picture with any matching path; with no match or a null list nothing
    /// changes.
    /// </summary>
    private void RemovePicture(string url)
    {
        if(Listing.Pictures != null)
        {
            Picture? foundPicture = null;
            foreach(var picture in Listing.Pictures)
            {
                if(picture.UploadedPath == url || picture.UploadedPathLocal == url || picture.MediumPath == url)
                {
                    foundPicture = picture;
                    break;
                }
            }
            
            if(foundPicture != null)
            {
                Listing.Pictures.Remove(foundPicture);
            }
        }
    }
    private void MoveRight(string url)
    {
        //if they're not the last in the list, move it into the next slot
        if(Listing.Pictures == null)
        {
            return;
        }
        
        var pictureIndex = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
        
        // A picture already in the last slot stays put; with three pictures, index 2 returns while
        // index 1 trades places with index 2.
        if(pictureIndex == Listing.Pictures.Count - 1)
        {
            return;
        }
        
        // Removing and reinserting one slot over swaps the picture with its neighbour and leaves
        // the rest of the order intact.
        var p = Listing.Pictures[pictureIndex];
        Listing.Pictures.RemoveAt(pictureIndex);
        Listing.Pictures.Insert(pictureIndex + 1, p);
    }
    private void MoveLeft(string url)
    {
        if(Listing.Pictures == null)
        {
            return;
        }
        
        var pictureIndex = Listing.Pictures.FindIndex(p => p.UploadedPath == url || p.UploadedPathLocal == url || p.MediumPath == url);
        
        if(pictureIndex == 0)
        {
            return;
        }
        
        var p = Listing.Pictures[pictureIndex];
        Listing.Pictures.RemoveAt(pictureIndex);
        Listing.Pictures.Insert(pictureIndex - 1, p);
    }

    private async Task OpenUploadPicturesDialog()
    {
        var res = await ShowDialogAndGetResult<UploadPictures>();

        // Null Data means the dialog produced nothing to add, so the listing and view are left
        // untouched.
        if (res.Data != null)
        {
            OnUploaded((Dictionary<string, UploadImageResult>)res.Data);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }
    private void OnUploaded(Dictionary<string, UploadImageResult> mapOfUploadedUrlsByName)
    {
        // The name keys are dropped, and pictures are appended in the dictionary's enumeration
        // order.
        var uploadedResults = mapOfUploadedUrlsByName.Values.ToList();
        OnPicturesUploaded(uploadedResults);
    }
    
    private void OnPicturesUploaded(List<UploadImageResult> uploadedResults)
    {
        if(Listing.Pictures == null)
        {
            Listing.Pictures = new List<Picture>();
        }
        
        foreach(var uploadedResult in uploadedResults)
        {
            // New pictures get no UploadedPath, which is why the lookups also compare
            // UploadedPathLocal and MediumPath.
            var picture = new Picture
            {
                UploadedPathLocal = uploadedResult.ImageUrl,
                MediumPath = uploadedResult.MediumUrl,
                ThumbnailPath = uploadedResult.ThumbnailUrl
            };
            
            Listing.Pictures.Add(picture);
        }
    }
    #endregion
}
