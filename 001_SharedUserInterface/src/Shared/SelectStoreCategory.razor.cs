/*
 * Renders a drop-down of one eBay user's store categories for the listing being edited, offering
 * only leaf categories sorted by name. On initialization OneBayUserIdChanged fills
 * AvailableCategories. It first tries the list cached on the cascaded listing's EditorSupport,
 * when that list belongs to the same user, and otherwise fetches from the API and writes the
 * result back to that cache. An eBayUserIdChangedMessage for the same listing reruns that load and
 * re-renders. Nothing renders until the first load has finished, and a pick is reported through
 * both callbacks.
 */
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Shared.ListingEditor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared
{
    public class SelectStoreCategory : BasePage
    {
        public SelectStoreCategory() : base(false)
        {
            // Every instance receives every change of user id, and the ListingId check keeps the
            // reload to the selector of the named listing. StateHasChanged goes through
            // InvokeAsync because the handler is not a render event.
            WeakReferenceMessenger.Default.Register<eBayUserIdChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing!.ListingId)
                {
                    await OneBayUserIdChanged(m.eBayUserId)
                    .ConfigureAwait(false);
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                }
            });
        }


        [CascadingParameter]
        public SinglePageEditor? SinglePageEditor { get; set; }
        /// <summary>
        /// Null when no SinglePageEditor is cascaded, and then no cache is read or written.
        /// </summary>
        ListingResponse? Listing => SinglePageEditor?.Listing;

        [Parameter, Required]
        public string? EBayUserId { get; set; }

        [Parameter]
        public long? SelectedCategoryId { get; set; }

        [Parameter]
        public EventCallback<long?> SelectedCategoryIdChanged { get; set; }

        [Parameter]
        public EventCallback<long?> OnChange { get; set; }

        [Parameter]
        public List<StoreCategory>? AvailableCategories { get; set; }

        string Placeholder
        {
            get => IsFirst ? "Select First Store Category" : "Select Second Store Category";            
        }

        [Parameter, Required]
        public bool IsFirst { get; set; } = true;

        private bool isInitialized = false;

        private readonly object eBayUserIdChangedLock = new();


        protected override async Task OnInitializedAsync()
        {
            try
            {
                await base.OnInitializedAsync().ConfigureAwait(false);

                await OneBayUserIdChanged(EBayUserId).ConfigureAwait(false);
            }
            finally
            {
                // Set in finally so the select renders even when loading throws; until then
                // BuildRenderTree outputs nothing.
                isInitialized = true;
            }
        }

        /// <summary>
        /// A later change of the EBayUserId parameter does not reload the list here; reloads come
        /// only from the message handler.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// Returns early after reusing the listing's cache, after clearing the list for a blank
        /// user id, or after a failed call, which shows the error. Otherwise it fetches, reduces
        /// the result to leaves and publishes it to the cache.
        /// </summary>
        public async Task OneBayUserIdChanged(string? eBayUserId)
        {
            bool useListingResult = false;
            // The lock spans only the cache check and assignment; the awaited fetch runs outside
            // it, since C# does not allow await inside a lock.
            lock (eBayUserIdChangedLock)
            {
                // The cache counts as this user's when its first entry carries the requested
                // eBayUserId; an empty cache is never reused.
                if (Listing?.EditorSupport.AvailableStoreCategories is not null &&
                    Listing.EditorSupport.AvailableStoreCategories.Count > 0 &&
                    Listing.EditorSupport.AvailableStoreCategories[0].eBayUserId == eBayUserId)
                {

                    AvailableCategories = Listing.EditorSupport.AvailableStoreCategories;
                    useListingResult = true;
                }

            }

            if (useListingResult == true)
            {
                return;
            }

            // Cleared first, so a blank id or a failed call leaves an empty select rather than the
            // previous user's categories.
            AvailableCategories = [];

            if (string.IsNullOrWhiteSpace(eBayUserId))
            {
                return;
            }

            var response = await ApiHelper!.GetStoreCategories(eBayUserId)
                .ConfigureAwait(false);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            var list = JTokenToDotNetObject.Convert<List<StoreCategory>>(response);

            BuildLeafLevelCategories(list);

            // update the list on the fly
            if (Listing is not null)
            {
                // Stores the leaf list, so the next check for the same user reuses it without
                // another API call.
                Listing.EditorSupport.AvailableStoreCategories = AvailableCategories;
            }
        }

        /// <summary>
        /// A category is a leaf when no category in the list names it as parent. Example: id 1 with
        /// no parent and ids 2 and 3 with parent 1 give parents {1}, so the leaves are 2 and 3. The
        /// sorted result replaces AvailableCategories.
        /// </summary>
        void BuildLeafLevelCategories(List<StoreCategory> availableCategories)
        {
            var leafCategories = new List<StoreCategory>();
            var parentCategories = new HashSet<long>();

           
            foreach (var category in availableCategories)
            {
                if (category.ParentCategoryId.HasValue && !parentCategories.Contains(category.ParentCategoryId.Value))
                {
                    parentCategories.Add(category.ParentCategoryId.Value);
                }
            }
  
            foreach (var category in availableCategories)
            {
                if (!parentCategories.Contains(category.CategoryId))
                {
                    leafCategories.Add(category);
                }
            }

            // sort based upon the Name
            leafCategories.Sort(new StoreCategoryComparer());


            AvailableCategories = [.. leafCategories];
        }


        /// <summary>
        /// Null arrives when the user clears the select; the same id goes to the binding callback
        /// and then to OnChange.
        /// </summary>
        async Task OnSelectedValueChangedAsync(long? categoryId)
        {

            SelectedCategoryId = categoryId;

            await InvokeAsync(() => SelectedCategoryIdChanged.InvokeAsync(SelectedCategoryId)).ConfigureAwait(false);
            // The EventCallback will handle informing the parent component of the change
            if (OnChange.HasDelegate)
            {
                // If OnChange is set, it means the parent wants to know about the change
                // If OnChange is not set, then nothing is needed (since we've already updated SelectedCategoryId above)
                await InvokeAsync(() => OnChange.InvokeAsync(SelectedCategoryId)).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// Gives the text of the closed select: the Name found in the current list, or empty for
        /// null or for an id not in the list.
        /// </summary>
        string ToStringFunc(long? id)
        {
            if (id == null)
            {
                return string.Empty;
            }

            var label = AvailableCategories?.FirstOrDefault(t => t.CategoryId == id!.Value)?.Name ?? string.Empty;
            return label;
        }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!isInitialized)
            {
                return;
            }

            // Sequence numbers are fixed per source position, as the render-tree diff expects, so
            // the item block reuses 12 to 18 on every loop pass.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-lg-6 col-md-6 mb-1");
            builder.OpenComponent<MudSelect<long?>>(2);
            builder.AddComponentParameter(3, "Value", SelectedCategoryId);
            builder.AddComponentParameter(4, "Label", Placeholder);
            builder.AddComponentParameter(5, "Variant", Variant.Outlined);
            builder.AddComponentParameter(6, "Margin", Margin.Dense);
            builder.AddComponentParameter(7, "Clearable", true);
            builder.AddComponentParameter(8, "Strict", true);
            builder.AddComponentParameter(9, "ToStringFunc", new Func<long?, string>(ToStringFunc));
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<long?>(this, OnSelectedValueChangedAsync));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                if (AvailableCategories is null)
                {
                    return;
                }

                foreach (var model in AvailableCategories)
                {
                    itemsBuilder.OpenComponent<MudSelectItem<long?>>(12);
                    itemsBuilder.AddComponentParameter(13, "Value", (long?)model.CategoryId);
                    itemsBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        // Each item shows name and id, such as "Shoes (42)", while the closed
                        // select shows only the name from ToStringFunc.
                        contentBuilder.AddContent(15, model.Name);
                        contentBuilder.AddContent(16, " (");
                        contentBuilder.AddContent(17, model.CategoryId);
                        contentBuilder.AddContent(18, ")");
                    }));
                    itemsBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
