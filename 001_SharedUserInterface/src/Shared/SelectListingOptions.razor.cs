/*
 * Takes a listing and its primary category as parameters and exposes three flags saying which best
 * offer features that category allows. Each flag is false whenever no category details were
 * passed.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;

public partial class SelectListingOptions : BasePage
{
    public SelectListingOptions() : base(true)
    { }

    private bool isInitialized;

    [Parameter, Required] 
    public ListingResponse Listing { get; set; }
    [Parameter, Required] 
    public eBayCategory PrimaryCategoryDetails { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);
        
        isInitialized = true;
    }

    /// <summary>
    /// The null check lets the markup read these before or without a category and get false instead
    /// of an exception.
    /// </summary>
    bool IsBestOfferSupported => PrimaryCategoryDetails != null && PrimaryCategoryDetails.BestOfferEnabled;
    bool IsBestOfferAutoAcceptSupported => PrimaryCategoryDetails != null && PrimaryCategoryDetails.BestOfferAutoAcceptEnabled;
    bool IsBestOfferAutoDeclineSupported => PrimaryCategoryDetails != null && PrimaryCategoryDetails.BestOfferAutoDeclineEnabled;
}
