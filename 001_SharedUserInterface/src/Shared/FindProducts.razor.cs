/*
 * Shows a dialog where the user picks which listing identifier to search by and edits the value to
 * search for. The dialog's render tree is built by hand from the two fields searchBy and
 * searchValue. The select and text-field callbacks write to those fields, and the component then
 * re-renders to show the new values. Picking an option copies the matching identifier from Listing
 * into the value field. Search checks both fields and closes the dialog with them as a list;
 * Cancel dismisses it with no result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared
{
    public class FindProducts : BasePage
    {
        /// <summary>
        /// These options appear in the select in this order. Keywords has no case in
        /// OnSearchByChanged, so picking it keeps whatever value is already in the field.
        /// </summary>
        private static readonly string[] SearchOptions = { "UPC", "ISBN", "EAN", "MPN", "Keywords" };

        [Parameter]
        public ListingResponse Listing { get; set; }
        private string searchBy;
        private string searchValue;

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        private void OnCancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// Prefills the value from Listing, so Listing must be set before UPC, ISBN, EAN or MPN is
        /// picked. For ISBN, a null or blank ISBN falls back to ISBN_13: with ISBN "  " the field
        /// shows ISBN_13.
        /// </summary>
        private void OnSearchByChanged(string searchBy)
        {
            this.searchBy = searchBy;
            switch(searchBy)
            {
                case "UPC":
                    searchValue = Listing.UPC;
                    break;
                case "ISBN":
                    // Only a null or whitespace ISBN falls back, so a non-blank but short ISBN is
                    // still used as is.
                    searchValue = string.IsNullOrWhiteSpace(Listing.ISBN) ? Listing.ISBN_13 : Listing.ISBN;
                    break;
                case "EAN":
                    searchValue = Listing.EAN;
                    break;
                case "MPN":
                    searchValue = Listing.MPN;
                    break;
            }
        }

        private void OnSearch()
        {
            // The option is checked before the value, so when both are empty the user sees only
            // this first message.
            if (string.IsNullOrWhiteSpace(searchBy))
            {
                DisplayError("Please select how you want to search eBay catalog");
                return;
            }
            if (string.IsNullOrWhiteSpace(searchValue))
            {
                DisplayError("Please enter value to search");
                return;
            }
            // The caller gets a positional list with the option at index 0 and the value at index
            // 1, for example ["UPC", the listing's UPC].
            List<string> values = new List<string>();
            values.Add(searchBy);
            values.Add(searchValue);
            MudDialog.Close(DialogResult.Ok(values));
        }

        public FindProducts() : base(false)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed for each place in the code, which lets the renderer
            // match frames between renders and update only what changed.
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
            builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            // Both items use xs 12, so they span the full width and stack vertically.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)RenderSearchBySelect);
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)RenderSearchValueField);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderSearchBySelect(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudSelect<string>>(0);
            builder.AddComponentParameter(1, "Label", "Search by");
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "Value", searchBy);
            // Binding the callback to this component re-renders the dialog after the handler runs,
            // and that is what makes the prefilled value appear in the text field.
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchByChanged));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(items =>
            {
                foreach (string option in SearchOptions)
                {
                    // Each loop pass reuses sequences 0 to 2 for its item.
                    items.OpenComponent<MudSelectItem<string>>(0);
                    items.AddComponentParameter(1, "Value", option);
                    items.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, option)));
                    items.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        private void RenderSearchValueField(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Label", "Value to search");
            builder.AddComponentParameter(2, "Variant", Variant.Outlined);
            builder.AddComponentParameter(3, "Margin", Margin.Dense);
            builder.AddComponentParameter(4, "Value", searchValue);
            // This two-way binding keeps searchValue current, so edits typed over a prefilled
            // value are what OnSearch sends.
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchValue = value));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            RenderButton(builder, 0, Color.Primary, Variant.Filled, OnSearch, "Search");
            RenderButton(builder, 1, Color.Secondary, Variant.Outlined, OnCancel, "Cancel");
        }

        /// <summary>
        /// The region gives each button its own sequence numbers, so both calls can use 0 to 4
        /// inside it. Only the outer sequence argument has to differ.
        /// </summary>
        private void RenderButton(RenderTreeBuilder builder, int sequence, Color color, Variant variant, Action onClick, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudButton>(0);
            builder.AddComponentParameter(1, "Color", color);
            builder.AddComponentParameter(2, "Variant", variant);
            builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
