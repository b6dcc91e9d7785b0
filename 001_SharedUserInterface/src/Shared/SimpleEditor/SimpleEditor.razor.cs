/*
 * Loads one listing by ListingId when the component initializes, shows a loading placeholder until
 * it arrives, then renders a title, Save Changes and Close buttons, and a tab set of editor
 * panels. IsTemplate chooses whether the ID is looked up as a listing template or as a listing.
 * Every tab panel receives the same Listing instance and writes its edits onto it. Save turns that
 * instance into a request, creates or updates it, replaces Listing with the server's response and
 * broadcasts a CloseSimpleEditorMessage carrying it. Close broadcasts the same message with null.
 * User preferences decide which optional tabs appear.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Messages;

namespace SharedUserInterface.Shared.SimpleEditor
{
    public class SimpleEditor : BasePage
    {
        /// <summary>
        /// The loaded layout and the loading placeholder both use these two constants, so both take
        /// up the same box on screen.
        /// </summary>
        private const string ContainerClass = "px-0 px-lg-3 px-md-3 bg-f py-3 my-3";
        private const string ContainerStyle = "width: 90vw;";

        public SimpleEditor() : base(true)
        {
        }
        
        [Parameter] public bool IsTemplate { get; set; }

        [Parameter] public long ListingId { get; set; }
        
        /// <summary>
        /// Stays null until a fetch succeeds, and BuildRenderTree treats null as "still loading".
        /// Each tab panel gets this one instance, so an edit made in any tab changes the object
        /// that OnSaveChangesAsync later sends.
        /// </summary>
        private ListingResponse Listing { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Initialize is awaited before base.OnInitializedAsync, so the fetch finishes before
            // the base class's initialization begins.
            await Initialize().ConfigureAwait(false);
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        private async Task Initialize()
        {
            // Both branches pass true as the second argument, check the response the same way and
            // convert it into the same ListingResponse type; only the endpoint differs.
            if (IsTemplate)
            {
                var listingApiResponse = await ApiHelper.GetListingTemplateByListingTemplateId(ListingId, true)
                    .ConfigureAwait(false);
                if (!ProcessResponse(listingApiResponse))
                {
                    // On failure the error is shown and Listing stays null, so the loading
                    // placeholder stays on screen.
                    DisplayError(listingApiResponse.GetErrorMessages());
                    return;
                }

                Listing = JTokenToDotNetObject.Convert<ListingResponse>(listingApiResponse);           
            }
            else
            {
                var listingApiResponse = await ApiHelper.GetListingByListingId(ListingId, true).ConfigureAwait(false);
                if (!ProcessResponse(listingApiResponse))
                {
                    DisplayError(listingApiResponse.GetErrorMessages());
                    return;
                }

                Listing = JTokenToDotNetObject.Convert<ListingResponse>(listingApiResponse);
            }
        }

        private async Task OnSaveChangesAsync()
        {
            DisplayInfo("Saving. Please stand by...");

            // The request is built from the current Listing, including any edits the tab panels
            // have written onto it.
            var listingRequest = UtilsType.CreateTargetFromSource<ListingRequest, ListingResponse>(Listing);
            // A request ListingId of 0 goes to CreateListing. Any other value, for example 42,
            // goes to UpdateListing.
            var listingApiResponse = listingRequest.ListingId == 0 
                ? await ApiHelper.CreateListing(listingRequest).ConfigureAwait(false)
                : await ApiHelper.UpdateListing(listingRequest).ConfigureAwait(false);

            // On failure Listing keeps its edits and no CloseSimpleEditorMessage is sent.
            if (!ProcessResponse(listingApiResponse))
            {
                DisplayError(listingApiResponse.GetErrorMessages());
                return;
            }

            // Listing is replaced with the converted response before the message is built, so
            // receivers get the server's saved state and not the request copy.
            Listing = JTokenToDotNetObject.Convert<ListingResponse>(listingApiResponse);
            
            DisplaySuccess("Successfully saved.");
            
            // OnClose sends this same message type with null, so a receiver can tell a completed
            // save from a plain close by checking the payload.
            WeakReferenceMessenger.Default.Send(new CloseSimpleEditorMessage(Listing));
        }

        private void OnClose()
        {
            WeakReferenceMessenger.Default.Send(new CloseSimpleEditorMessage(null));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Once Listing is set, this branch renders the container, a header div and a MudGrid
            // whose content comes from RenderGridContent.
            if (Listing != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", ContainerClass);
                builder.AddAttribute(2, "style", ContainerStyle);
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "mb-2 d-flex justify-content-between align-items-center px-2");
                builder.OpenComponent<MudGrid>(5);
                builder.AddComponentParameter(6, "Spacing", 1);
                builder.AddComponentParameter(7, "Class", "px-sm-1 px-3 py-sm-1 py-3 mt-sm-1 mt-3 mb-sm-1 mb-3 border-2");
                builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderGridContent);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // This branch uses sequence numbers 92 to 95, which do not overlap the loaded branch's
            // 0 to 8, so the renderer's diff sees the two layouts as different frames.
            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", ContainerClass);
            builder.AddAttribute(94, "style", ContainerStyle);
            builder.OpenComponent<Loading>(95);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders three full-width grid items: the title, the button row and the tabs. They start
        /// at sequences 0, 10 and 20 because OpenFullWidthItem uses four numbers. For example,
        /// OpenFullWidthItem(builder, 20) uses 20 to 23, and the caller continues at 24 and 25.
        /// </summary>
        private void RenderGridContent(RenderTreeBuilder builder)
        {
            OpenFullWidthItem(builder, 0);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title =>
            {
                title.OpenComponent<MudText>(0);
                title.AddComponentParameter(1, "Typo", Typo.h6);
                title.AddComponentParameter(2, "Align", Align.Center);
                title.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Simple Editor")));
                title.CloseComponent();
            }));
            builder.CloseComponent();

            OpenFullWidthItem(builder, 10);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<MudButton>(0);
                buttons.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesAsync));
                buttons.AddComponentParameter(2, "Variant", Variant.Filled);
                buttons.AddComponentParameter(3, "Color", Color.Primary);
                buttons.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save Changes")));
                buttons.CloseComponent();
                buttons.AddMarkupContent(5, " ");
                buttons.OpenComponent<MudButton>(6);
                buttons.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
                buttons.AddComponentParameter(8, "Variant", Variant.Filled);
                buttons.AddComponentParameter(9, "Color", Color.Primary);
                buttons.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Close")));
                buttons.CloseComponent();
            }));
            builder.CloseComponent();

            OpenFullWidthItem(builder, 20);
            builder.AddComponentParameter(24, "Class", "mt-2");
            builder.AddAttribute(25, "ChildContent", (RenderFragment)RenderTabs);
            builder.CloseComponent();
        }

        /// <summary>
        /// Opens a MudItem that spans all 12 columns at xs, md and lg and leaves it open. The
        /// caller adds content from sequence + 4 onward and must then call CloseComponent itself.
        /// </summary>
        private static void OpenFullWidthItem(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "xs", 12);
            builder.AddComponentParameter(sequence + 2, "md", 12);
            builder.AddComponentParameter(sequence + 3, "lg", 12);
        }

        private void RenderTabs(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTabs>(0);
            builder.AddComponentParameter(1, "Elevation", 4);
            builder.AddComponentParameter(2, "Rounded", true);
            builder.AddComponentParameter(3, "Centered", true);
            builder.AddComponentParameter(4, "PanelClass", "my-lg-3 py-lg-3");
            builder.AddComponentParameter(5, "Color", Color.Primary);
            builder.AddComponentParameter(6, "PrevIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 6h2v12H6zm3.5 6l8.5 6V6z\"/>");
            builder.AddComponentParameter(7, "NextIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 18l8.5-6L6 6v12zM16 6v12h2V6h-2z\"/>");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(panels =>
            {
                RenderTab<SimpleEditorMainDetails>(panels, 0, "Main Details");
                RenderTab<SimpleEditorFormatAndPricing>(panels, 10, "Format & Pricing");
                RenderTab<SimpleEditorPictures>(panels, 20, "Pictures");
                RenderTab<SimpleEditorStoreCategories>(panels, 30, "Store Categories");

                // The weights tab disappears only when both HideDimensions and HideWeight are
                // true. Hiding just one of them still shows the tab.
                if (!UserPreferences.Editor.HideDimensions || !UserPreferences.Editor.HideWeight)
                {
                    RenderTab<SimpleEditorWeightsAndDimensions>(panels, 40, "Weights & Dimensions");
                }

                if (!UserPreferences.Editor.HideUniqueIDs)
                {
                    RenderTab<SimpleEditorIdentifiers>(panels, 50, "Identifiers");
                }

                if (!UserPreferences.Editor.HideCustomFields)
                {
                    RenderTab<SimpleEditorCustomFields>(panels, 60, "Custom Fields");
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence through sequence + 2, which is why callers space tabs 10 apart. The
        /// panel's content is written through a separate builder, so its sequences start again at
        /// 0.
        /// </summary>
        private void RenderTab<TPanel>(RenderTreeBuilder builder, int sequence, string text) where TPanel : IComponent
        {
            builder.OpenComponent<MudTabPanel>(sequence);
            builder.AddComponentParameter(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TPanel>(0);
                content.AddComponentParameter(1, "Listing", Listing);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
