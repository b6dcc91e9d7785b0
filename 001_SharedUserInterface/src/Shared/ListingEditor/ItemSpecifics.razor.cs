/*
 * Renders the item-specifics section of the listing editor as a SelectItemSpecifics component
 * inside two layout divs, once OnInitializedAsync has finished base initialization. When that
 * component reports the item-specific names it uses, the list is passed on unchanged to the
 * cascaded SinglePageEditor, so the editor, not this section, handles it.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Collections.Generic;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class ItemSpecifics : BasePage
    {
        /// <summary>
        /// False until base initialization completes, so any render during that await draws
        /// nothing.
        /// </summary>
        bool IsInitialized = false;

        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        public ItemSpecifics() : base(false)
        {

        }

        protected async override Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;
        }

        /// <summary>
        /// Pure relay; the cascaded SinglePageEditor must be present when the child raises the
        /// event.
        /// </summary>
        private void OnItemSpecificUsedByItemSpecifics(List<string> itemSpecificNamesUsedByItemSpecifics)
        {
            SinglePageEditor.OnItemSpecificUsedByItemSpecifics(itemSpecificNamesUsedByItemSpecifics);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsInitialized)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenComponent<SelectItemSpecifics>(4);
            // This callback is the only parameter given to the child.
            builder.AddComponentParameter(5, "OnItemSpecificUsed",
                EventCallback.Factory.Create<List<string>>(this, OnItemSpecificUsedByItemSpecifics));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
