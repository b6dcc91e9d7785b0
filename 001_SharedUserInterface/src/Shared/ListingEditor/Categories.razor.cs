/*
 * Shows the primary and optional secondary category pickers for the shared listing, or a hint to
 * pick a site first while Listing.Site is blank. A SiteChangedMessage for the same ListingId makes
 * it re-render, so the pickers appear once a site is chosen. Category changes are written to
 * Listing and broadcast as CategoryChangedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Messages;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class Categories : BasePage
    {
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }
        private ListingResponse Listing => SinglePageEditor.Listing;

        public Categories() : base(false) { }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started Categories->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);

            // WeakReferenceMessenger.Default is shared by the whole app, so messages for other
            // listings are filtered out by ListingId before re-rendering.
            WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                }
            });

            // The flag lives on the shared editor, and BuildRenderTree renders nothing until it is
            // set here, after the message registration.
            SinglePageEditor.HasCategoriesInitialized = true;
            ConsoleWriteLine("Completed Categories->OnInitializedAsync()");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (SinglePageEditor.HasCategoriesInitialized == false)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(Listing.Site))
            {
                builder.OpenComponent<SelectCategory>(0);
                builder.AddComponentParameter(1, "IsPrimaryCategory", true);
                builder.AddComponentParameter(2, "OnChange", EventCallback.Factory.Create<string>(this, BroadcastPrimaryCategoryChanged));
                builder.AddComponentParameter(3, "SelectedCategoryId", Listing.PrimaryCategoryId);
                builder.AddComponentParameter(4, "SelectedCategoryIdChanged", EventCallback.Factory.Create<string>(this, value => Listing.PrimaryCategoryId = value));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "d-flex");
                builder.OpenComponent<MudText>(7);
                builder.AddComponentParameter(8, "Color", Color.Info);
                builder.AddAttribute(9, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(10, "Please select eBay site first.");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The second picker also needs a site, and it is hidden when the user's editor
            // preference HideSecondCategory is true.
            if (!string.IsNullOrWhiteSpace(Listing.Site) && UserPreferences.Editor.HideSecondCategory == false)
            {
                builder.OpenComponent<SelectCategory>(11);
                builder.AddComponentParameter(12, "IsPrimaryCategory", false);
                builder.AddComponentParameter(13, "OnChange", EventCallback.Factory.Create<string>(this, BroadcastSecondaryCategoryChanged));
                builder.AddComponentParameter(14, "SelectedCategoryId", Listing.SecondaryCategory_CategoryId);
                builder.AddComponentParameter(15, "SelectedCategoryIdChanged", EventCallback.Factory.Create<string>(this, value => Listing.SecondaryCategory_CategoryId = value));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Takes no argument, so the id broadcast is read from Listing rather than from the
        /// picker's callback value. The true flag marks the primary category.
        /// </summary>
        internal void BroadcastPrimaryCategoryChanged()
        {
            ConsoleWriteLine("Started Categories->BroadcastPrimaryCategoryChanged() for Listing.PrimaryCategoryId: " + Listing.PrimaryCategoryId);
            WeakReferenceMessenger.Default.Send(new CategoryChangedMessage(Listing.ListingId, Listing.PrimaryCategoryId, true));
            ConsoleWriteLine("Completed Categories->BroadcastPrimaryCategoryChanged() for Listing.PrimaryCategoryId: " + Listing.PrimaryCategoryId);
        }
        /// <summary>
        /// Same as the primary broadcast, but sends the secondary id with the flag false.
        /// </summary>
        internal void BroadcastSecondaryCategoryChanged()
        {
            ConsoleWriteLine("Completed Categories->BroadcastSecondaryCategoryChanged() for Listing.PrimaryCategoryId: " + Listing.SecondaryCategory_CategoryId);
            WeakReferenceMessenger.Default.Send(new CategoryChangedMessage(Listing.ListingId, Listing.SecondaryCategory_CategoryId, false));
            ConsoleWriteLine("Completed Categories->BroadcastSecondaryCategoryChanged() for Listing.PrimaryCategoryId: " + Listing.SecondaryCategory_CategoryId);
        }
    }
}
