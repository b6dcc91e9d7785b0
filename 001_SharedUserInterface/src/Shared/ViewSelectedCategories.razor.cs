/*
 * Builds a readable path for the selected category each time parameters are set. Parent category
 * names are joined with " > ", followed by the category's own name and its id in brackets.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using MudBlazor;
using DordaNix.Library.Api;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared
{
    public partial class ViewSelectedCategories : BasePage
    {
        [Parameter][Required]
        public eBayCategory? SelectedCategory { get; set; } 

        public ViewSelectedCategories() : base(false)
        {

        }

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
          
        }

        protected async override Task OnParametersSetAsync(){

            await base.OnParametersSetAsync().ConfigureAwait(false);

            // Cleared on every parameter set, so a null category gives empty text instead of
            // keeping the previous path.
            categoryNames = string.Empty;
            if(SelectedCategory != null){
                foreach(var cat in SelectedCategory.ParentCategories){
                    // The separator is added only once text exists, so the path never starts with
                    // " > ".
                    if(!string.IsNullOrWhiteSpace(categoryNames))
                    {
                        categoryNames += " > ";
                    }
                    categoryNames += cat.CategoryName;
                }

                // With no parents, the category name stands alone. Parents A and B with category C
                // and id 5 give "A > B > C [Category Id:5]".
                if(!string.IsNullOrWhiteSpace(categoryNames))
                {
                    categoryNames += " > ";
                }
                categoryNames += SelectedCategory.CategoryName;
                categoryNames += $" [Category Id:{SelectedCategory.CategoryId}]";
            }
           
        }

        private string? categoryNames;
    }
}
