/*
 * Shows a primary and a secondary store-category picker for a listing once it has an eBay user id,
 * and otherwise shows an informational prompt to choose an eBay account first. Selections are
 * written directly into the Listing held by the cascading SinglePageEditor. The constructor
 * subscribes to eBayUserIdChangedMessage through WeakReferenceMessenger; when a message for this
 * listing arrives, the component re-renders on its dispatcher. That re-render lets it switch
 * between the prompt and the pickers after the account is changed elsewhere. Output stays empty
 * until base initialization has finished.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Messages;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class StoreCategories : BasePage
    {
        // state and data members
        private bool IsInitialized = false;
        #region [-- member properties --]

        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        DordaNix.Library.Api.Responses.ListingResponse Listing => SinglePageEditor.Listing;
        #endregion
        /// <summary>
        /// Registers with this as recipient; the weak-reference messenger does not keep the
        /// component alive just because of the subscription.
        /// </summary>
        public StoreCategories() : base(false)
        {
            // this is how to subscribed to a message
            WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this,
                async (r, m) =>
                {
                    // Editors for other listings can publish the same message type, so only
                    // messages whose ListingId matches this listing trigger a refresh.
                    if (m.ListingId == Listing.ListingId)
                    {
                        // The messenger can call the handler outside the renderer's context, so
                        // StateHasChanged is marshalled through InvokeAsync.
                        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                    }
                });
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine($"Started StoreCategories->OnInitializedAsync()");

            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;

            ConsoleWriteLine($"Completed StoreCategories->OnInitializedAsync()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Logs only on later renders; the first render passes straight through to the base.
            if (firstRender == false)
            {
                ConsoleWriteLine($"StoreCategories->OnAfterRenderAsync()");
            }

            return base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsInitialized)
            {
                return;
            }

            // An empty or whitespace-only eBay user id is treated as no account and selects the
            // prompt branch.
            if (!string.IsNullOrWhiteSpace(Listing.eBayUserId))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "row");

                // Both pickers receive the same available categories and user id; IsFirst and the
                // bound id are the only differences, mapping to Storefront_StoreCategoryId and
                // Storefront_StoreCategory2Id.
                builder.OpenComponent<SelectStoreCategory>(4);
                builder.AddComponentParameter(5, "AvailableCategories", Listing.EditorSupport.AvailableStoreCategories);
                builder.AddComponentParameter(6, "EBayUserId", Listing.eBayUserId);
                builder.AddComponentParameter(7, "IsFirst", true);
                builder.AddComponentParameter(8, "SelectedCategoryId", Listing.Storefront_StoreCategoryId);
                builder.AddComponentParameter(9, "SelectedCategoryIdChanged",
                    EventCallback.Factory.Create<long?>(this, value => Listing.Storefront_StoreCategoryId = value));
                builder.CloseComponent();

                // Whitespace markup placed between the two pickers.
                builder.AddMarkupContent(10, "\r\n                ");

                builder.OpenComponent<SelectStoreCategory>(11);
                builder.AddComponentParameter(12, "AvailableCategories", Listing.EditorSupport.AvailableStoreCategories);
                builder.AddComponentParameter(13, "EBayUserId", Listing.eBayUserId);
                builder.AddComponentParameter(14, "IsFirst", false);
                builder.AddComponentParameter(15, "SelectedCategoryId", Listing.Storefront_StoreCategory2Id);
                builder.AddComponentParameter(16, "SelectedCategoryIdChanged",
                    EventCallback.Factory.Create<long?>(this, value => Listing.Storefront_StoreCategory2Id = value));
                builder.CloseComponent();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The prompt branch uses sequence numbers 17 to 22, distinct from the picker
                // branch, so the diff treats the two branches as different content.
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex");
                builder.OpenComponent<MudText>(19);
                builder.AddComponentParameter(20, "Color", Color.Info);
                // The message text is supplied as MudText's ChildContent render fragment, so it
                // renders inside the info-colored text element.
                builder.AddAttribute(21, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddContent(22, "Please select an eBay account first.");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
    }
}
