/*
 * Drives a cascading category picker for the listing held by the enclosing editor. Level 1 holds
 * the site's root categories, and each choice at a level loads that category's children as the
 * next level's options. State lives in three dictionaries: options per level, the chosen category
 * per level, and a flat id index over all loaded options. Starting from a bound id, the component
 * fetches the category's parent chain, loads the roots, then replays each level's choice top-down.
 * A site-change message for the same listing keeps the deepest selection still valid on the new
 * site.
 */
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SharedUserInterface.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace SharedUserInterface.Shared
{
    public partial class SelectCategory : BasePage
    {
        [CascadingParameter] public ListingEditor.SinglePageEditor SinglePageEditor { get; set; }

        /// <summary>
        /// Stays false until the first OnInitializedAsync finishes, even if it throws. This lets
        /// the startup replay update the bound id without raising OnChange.
        /// </summary>
        private bool isInitialized { get; set; } = false;

        private string previousSelectedCategoryId { get; set; }

        /// <summary>
        /// Serializes InitializeAsync runs. SemaphoreSlim is not reentrant, so the replay inside
        /// InitializeAsync passes only stored, non-null categories and never reaches the
        /// InitializeAsync(null) reset path.
        /// </summary>
        private SemaphoreSlim _lockObj = new SemaphoreSlim(1, 1);

        [Parameter] public bool IsPrimaryCategory { get; set; } = false;

        [Parameter] public string SelectedCategoryId { get; set; }
        [Parameter] public EventCallback<string> SelectedCategoryIdChanged { get; set; }

        [Parameter] public EventCallback<string> OnChange { get; set; }

        /// <summary>
        /// Option list for each level, keyed from 1 (roots) upward. Removal loops stop at the first
        /// missing key, so the levels are kept contiguous.
        /// </summary>
        private readonly Dictionary<int, List<eBayCategory>> mapOfAvailableCategoriesByLevel = new();

        private readonly Dictionary<int, eBayCategory> mapOfSelectedCategoryByLevel = new();

        /// <summary>
        /// Flat index over every category in all option lists, rebuilt after each list change.
        /// PopulateChildrenCategoriesAsync reads a category's level from it.
        /// </summary>
        private readonly Dictionary<string, eBayCategory> mapOfCategoryById = new();

        private ListingResponse Listing => SinglePageEditor.Listing;

        public SelectCategory() : base(false)
        {
            // The registration is weak, so the messenger does not keep the component alive.
            // Because the handler runs outside the render flow, it asks for a re-render through
            // InvokeAsync.
            WeakReferenceMessenger.Default.Register<SiteChangedMessage>(this, async (r, m) =>
            {
                if (m.ListingId == Listing.ListingId)
                {
                    await OnSiteChanged().ConfigureAwait(false);
                    await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                }
            });
        }

        protected override async Task OnInitializedAsync()
        {
            try
            {
                ConsoleWriteLine($"Started SelectCategory->OnInitializedAsync() for IsPrimaryCategory: {IsPrimaryCategory}");
                previousSelectedCategoryId = SelectedCategoryId;
                await base.OnInitializedAsync().ConfigureAwait(false);
                await InitializeAsync(SelectedCategoryId).ConfigureAwait(false);
            }
            finally
            {
                isInitialized = true;
                ConsoleWriteLine($"Completed SelectCategory->OnInitializedAsync() for IsPrimaryCategory: {IsPrimaryCategory}");
            }
        }

        private async Task InitializeAsync(string categoryId)
        {
            await _lockObj.WaitAsync().ConfigureAwait(false);

            try
            {
                ConsoleWriteLine($"Started SelectCategory->InitializeAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");

                // Fetch the category's details to fill the selected chain, load the roots, then
                // walk levels 1..Count so each choice reloads the next level's options. Only the
                // last pass counts as final. Example: a level-3 category with parents at levels 1
                // and 2 loads options for levels 2, 3 and then 4, the last only when its
                // LeafCategory is false.
                if (!string.IsNullOrWhiteSpace(categoryId))
                {
                    await GetCategoryDetailsAsync(categoryId).ConfigureAwait(false);
                    await BuildRootCategoriesAsync().ConfigureAwait(false);

                    if (mapOfSelectedCategoryByLevel != null && mapOfSelectedCategoryByLevel.Count > 0 && mapOfAvailableCategoriesByLevel.ContainsKey(1))
                    {
                        for (int level = 1; level <= mapOfSelectedCategoryByLevel.Count; level++)
                        {
                            await OnSelectedValueChangedAsync(mapOfSelectedCategoryByLevel[level], false, level == mapOfSelectedCategoryByLevel.Count).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    await BuildRootCategoriesAsync().ConfigureAwait(false);
                }

                ConsoleWriteLine($"Completed SelectCategory->InitializeAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
            }
            finally
            {
                _lockObj.Release();
            }
        }

        public async Task OnSiteChanged()
        {
            ConsoleWriteLine($"Started SelectCategory->OnSiteChanged() for IsPrimaryCategory: {IsPrimaryCategory}");
            // With no site there is nothing to load, so all state is dropped and the id is nulled
            // without raising either callback.
            if (string.IsNullOrWhiteSpace(Listing.Site))
            {
                mapOfAvailableCategoriesByLevel.Clear();
                mapOfSelectedCategoryByLevel.Clear();
                mapOfCategoryById.Clear();
                SelectedCategoryId = null;
                return;
            }

            // Walk the chain from the deepest level upward, asking the API whether each id exists
            // on the new site, and stop at the first that does. Example: for chain 1→2→3 where
            // only level 3 is missing, the rebuild restarts from the level-2 id.
            string lastValidCategoryId = null;
            int level = mapOfSelectedCategoryByLevel.Count;
            while (level >= 1)
            {
                string categoryIdToCheck = mapOfSelectedCategoryByLevel[level].CategoryId;

                if (await IsCategoryIdValidAsync(categoryIdToCheck).ConfigureAwait(false))
                {
                    lastValidCategoryId = categoryIdToCheck;
                    break;
                }

                level--;
            }

            // If no level survives, reset through OnSelectedValueChangedAsync so the null id is
            // also reported. If the chain was empty, InitializeAsync(null) just loads the new
            // site's roots.
            if (lastValidCategoryId == null && mapOfSelectedCategoryByLevel.Count > 0)
            {
                await OnSelectedValueChangedAsync(null).ConfigureAwait(false);
            }
            else
            {
                await InitializeAsync(lastValidCategoryId).ConfigureAwait(false);
            }
            ConsoleWriteLine($"Completed SelectCategory->OnSiteChanged() for IsPrimaryCategory: {IsPrimaryCategory}");
        }

        /// <summary>
        /// Returns the matching instance from the level's option list rather than the stored
        /// object, which may come from a details response. Gives null when the level has no
        /// selection or the id is not among its options.
        /// </summary>
        private eBayCategory SelectedCategory(int level)
        {
            ConsoleWriteLine($"Started SelectCategory->SelectedCategory({level}) for IsPrimaryCategory: {IsPrimaryCategory}");
            var selectedCategory = mapOfSelectedCategoryByLevel.ContainsKey(level) ? mapOfSelectedCategoryByLevel[level] : null;

            if (selectedCategory != null)
            {
                var categories = mapOfAvailableCategoriesByLevel[level];
                selectedCategory = categories.FirstOrDefault(x => x.CategoryId == selectedCategory.CategoryId);
            }

            ConsoleWriteLine($"Completed SelectCategory->SelectedCategory({level}) for IsPrimaryCategory: {IsPrimaryCategory}");

            return selectedCategory;
        }

        private async Task<bool> IsCategoryIdValidAsync(string categoryId)
        {
            ConsoleWriteLine($"Started SelectCategory->IsCategoryIdValidAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
            // A category counts as valid only if the details call succeeds for the current site;
            // failures are not shown to the user.
            var category = await ApiHelper.GetCategoryDetails(Listing.Site, categoryId).ConfigureAwait(false);
            ConsoleWriteLine($"Completed SelectCategory->IsCategoryIdValidAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
            return ProcessResponse(category);
        }

        private async Task BuildRootCategoriesAsync()
        {
            ConsoleWriteLine($"Started SelectCategory->BuildRootCategoriesAsync() for IsPrimaryCategory: {IsPrimaryCategory}");
            // Cleared first, so a missing site or a failed call leaves no option lists at all.
            mapOfAvailableCategoriesByLevel.Clear();

            if (string.IsNullOrWhiteSpace(Listing.Site))
            {
                return;
            }

            List<eBayCategory> availableRootLevelCategories;
            // The root list cached on EditorSupport is reused only when its first item belongs to
            // the current site; otherwise it is fetched and the cache replaced.
            if (Listing.EditorSupport.AvailableRootCategories != null && Listing.EditorSupport.AvailableRootCategories.Count > 0 && Listing.EditorSupport.AvailableRootCategories[0].SiteId == Listing.Site)
            {
                availableRootLevelCategories = Listing.EditorSupport.AvailableRootCategories;
            }
            else
            {
                var category = await ApiHelper.GetCategoriesForSite(Listing.Site).ConfigureAwait(false);

                if (!ProcessResponse(category))
                {
                    DisplayError(category.GetErrorMessages());
                    return;
                }

                availableRootLevelCategories = JTokenToDotNetObject.Convert<List<eBayCategory>>(category);
                Listing.EditorSupport.AvailableRootCategories = availableRootLevelCategories;
            }

            mapOfAvailableCategoriesByLevel.Add(1, availableRootLevelCategories);

            BuildMapOfCategoryById();
            ConsoleWriteLine($"Completed SelectCategory->BuildRootCategoriesAsync() for IsPrimaryCategory: {IsPrimaryCategory}");
        }

        private async Task GetCategoryDetailsAsync(string categoryId)
        {
            ConsoleWriteLine($"Started SelectCategory->GetCategoryDetailsAsync({categoryId}) for IsPrimaryCategory:  {IsPrimaryCategory}");
            eBayCategory categoryDetails;
            // One cached details slot, matched on site and id, is used whatever IsPrimaryCategory
            // says.
            if (Listing.EditorSupport.PrimaryCategoryDetails != null && Listing.EditorSupport.PrimaryCategoryDetails.SiteId == Listing.Site && Listing.EditorSupport.PrimaryCategoryDetails.CategoryId == categoryId)
            {
                categoryDetails = Listing.EditorSupport.PrimaryCategoryDetails;
            }
            else
            {
                var category = await ApiHelper.GetCategoryDetails(Listing.Site, categoryId).ConfigureAwait(false);

                // Returns before the chain is cleared, so on failure the previous selections stay.
                if (!ProcessResponse(category))
                {
                    DisplayError(category.GetErrorMessages());
                    return;
                }

                categoryDetails = JTokenToDotNetObject.Convert<eBayCategory>(category);
                Listing.EditorSupport.PrimaryCategoryDetails = categoryDetails;
            }

            // Each parent goes in at its own level, skipping any entry at the category's own
            // level, which the category itself then fills. Dictionary.Add throws if two parents
            // share a level.
            mapOfSelectedCategoryByLevel.Clear();
            if (categoryDetails.ParentCategories != null && categoryDetails.ParentCategories.Count > 0)
            {
                foreach (var parentCategory in categoryDetails.ParentCategories)
                {
                    if (parentCategory.CategoryLevel != categoryDetails.CategoryLevel)
                    {
                        mapOfSelectedCategoryByLevel.Add(parentCategory.CategoryLevel, parentCategory);
                    }
                }
            }

            mapOfSelectedCategoryByLevel.Add(categoryDetails.CategoryLevel, categoryDetails);
            ConsoleWriteLine($"Completed SelectCategory->GetCategoryDetailsAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
        }

        private async Task PopulateChildrenCategoriesAsync(string categoryId)
        {
            ConsoleWriteLine($"Started SelectCategory->PopulateChildrenCategoriesAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
            // The id must be in some loaded option list, or this lookup throws.
            int currentCategoryLevel = mapOfCategoryById[categoryId].CategoryLevel;
            int nextCategoryLevel = currentCategoryLevel + 1;
            var category = await ApiHelper.GetCategoryChildren(Listing.Site, categoryId).ConfigureAwait(false);

            if (!ProcessResponse(category))
            {
                DisplayError(category.GetErrorMessages());
                return;
            }

            var children = JTokenToDotNetObject.Convert<List<eBayCategory>>(category);
            // Children replace the next level's list, and every deeper list is dropped. Example: a
            // choice at level 2 stores its children at level 3 and removes level 4 and up.
            if (mapOfAvailableCategoriesByLevel.ContainsKey(nextCategoryLevel))
            {
                mapOfAvailableCategoriesByLevel[nextCategoryLevel] = children;

                var deleteLevel = nextCategoryLevel + 1;
                while (mapOfAvailableCategoriesByLevel.ContainsKey(deleteLevel))
                {
                    mapOfAvailableCategoriesByLevel.Remove(deleteLevel);
                    deleteLevel++;
                }
            }
            else
            {
                mapOfAvailableCategoriesByLevel.Add(nextCategoryLevel, children);
            }

            BuildMapOfCategoryById();
            ConsoleWriteLine($"Completed SelectCategory->PopulateChildrenCategoriesAsync({categoryId}) for IsPrimaryCategory: {IsPrimaryCategory}");
        }

        private void BuildMapOfCategoryById()
        {
            ConsoleWriteLine($"Started SelectCategory->BuildMapOfCategoryById() for IsPrimaryCategory: {IsPrimaryCategory}");
            mapOfCategoryById.Clear();
            foreach (var categoriesList in mapOfAvailableCategoriesByLevel.Values)
            {
                foreach (var category in categoriesList)
                {
                    // An id found in several lists keeps its first entry and is logged.
                    if (!mapOfCategoryById.TryAdd(category.CategoryId, category))
                    {
                        Console.WriteLine("Duplicate category Id: " + category.CategoryId);
                    }
                }
            }

            ConsoleWriteLine($"Completed SelectCategory->BuildMapOfCategoryById() for IsPrimaryCategory: {IsPrimaryCategory}");
        }

        private async Task OnSelectedCategoryChangedAsync(eBayCategory selectedCategory, int level)
        {
            // A cleared dropdown falls back to the parent level's choice, so clearing level 3
            // re-selects the level-2 category. Clearing level 1 has no parent and resets to the
            // roots.
            if (selectedCategory == null && mapOfSelectedCategoryByLevel.ContainsKey(level - 1))
            {
                selectedCategory = mapOfSelectedCategoryByLevel[level - 1];
            }

            await OnSelectedValueChangedAsync(selectedCategory).ConfigureAwait(false);
        }

        private async Task OnSelectedValueChangedAsync(eBayCategory selectedCategory, bool deleteHigherLevels = true, bool isFinalCategory = true)
        {
            if (selectedCategory != null)
            {
                if (mapOfSelectedCategoryByLevel.ContainsKey(selectedCategory.CategoryLevel))
                {
                    mapOfSelectedCategoryByLevel[selectedCategory.CategoryLevel] = selectedCategory;
                }
                else
                {
                    mapOfSelectedCategoryByLevel.Add(selectedCategory.CategoryLevel, selectedCategory);
                }
            }

            // Everything deeper than the new choice is discarded; a null choice discards from
            // level 1, so everything goes.
            var nextLevelToDelete = selectedCategory == null ? 1 : selectedCategory.CategoryLevel + 1;

            if (deleteHigherLevels)
            {
                DeleteLevelData(nextLevelToDelete);
            }

            previousSelectedCategoryId = SelectedCategoryId;
            SelectedCategoryId = selectedCategory?.CategoryId;

            // if selection is null we need to reset all the way back to the root
            if (selectedCategory == null)
            {
                await InitializeAsync(null).ConfigureAwait(false);
            }
            else
            {
                // Children are fetched only when LeafCategory is false; otherwise the choice ends
                // the chain.
                bool hasChildren = selectedCategory != null && selectedCategory.LeafCategory;
                if (!hasChildren)
                {
                    await PopulateChildrenCategoriesAsync(SelectedCategoryId).ConfigureAwait(false);
                }
            }

            // InvokeAsync runs the callbacks on the renderer's context, which
            // ConfigureAwait(false) may have left. OnChange waits until initialization has
            // finished.
            if (isFinalCategory)
            {
                await InvokeAsync(() => SelectedCategoryIdChanged.InvokeAsync(SelectedCategoryId)).ConfigureAwait(false);

                if (OnChange.HasDelegate && isInitialized)
                {
                    await InvokeAsync(() => OnChange.InvokeAsync(SelectedCategoryId)).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Removes consecutive levels from both maps, starting at the given one; for example, 3
        /// with levels 1..4 present removes 3 and 4. The id index is not rebuilt here.
        /// </summary>
        private void DeleteLevelData(int nextLevelToDelete)
        {
            var deleteLevel = nextLevelToDelete;
            while (mapOfSelectedCategoryByLevel.ContainsKey(deleteLevel))
            {
                mapOfSelectedCategoryByLevel.Remove(deleteLevel);
                deleteLevel++;
            }

            deleteLevel = nextLevelToDelete;
            while (mapOfAvailableCategoriesByLevel.ContainsKey(deleteLevel))
            {
                mapOfAvailableCategoriesByLevel.Remove(deleteLevel);
                deleteLevel++;
            }
        }
    }
}
