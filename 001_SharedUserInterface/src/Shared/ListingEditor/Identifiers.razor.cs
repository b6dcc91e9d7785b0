/*
 * Renders the product-identifier section of the listing editor: a note, then a row of six outlined
 * text fields for UPC, EAN, ISBN-10, ISBN-13, Brand and MPN, each bound two-way to the matching
 * property of the cascaded editor's listing. One helper draws every field, taking a starting
 * sequence number and a setter lambda, so a single method serves all six properties. The section
 * stays empty until initialization completes and whenever the user's preferences hide unique IDs.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class Identifiers : BasePage
    {
        bool IsInitialized = false;

        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        /// <summary>
        /// Read on every access, so fields always bind to the editor's current listing.
        /// </summary>
        ListingResponse Listing
        {
            get
            {
                return SinglePageEditor.Listing;
            }
        }

        public Identifiers() : base(false)
        {

        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started Identifiers->OnInitializedAsync()");
            await base.OnInitializedAsync().ConfigureAwait(false);
            IsInitialized = true;
            ConsoleWriteLine("Completed Identifiers->OnInitializedAsync()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                ConsoleWriteLine("Identifiers->OnAfterRenderAsync()");
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Either condition leaves the section empty.
            if (!IsInitialized || UserPreferences.Editor.HideUniqueIDs)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.AddMarkupContent(2, "<p class=\"note mb-3\">Note: If an item specific also exists, the item specific will take precedence.</p>\r\n            ");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");

            // Each helper call uses sequence numbers start through start+8, so starts spaced by
            // ten leave start+9 for the separator markup; UPC takes 5–13, its separator 14, and
            // EAN begins at 15. A field after MPN would start at 65.
            RenderIdentifierField(builder, 5, "UPC", Listing.UPC, value => Listing.UPC = value);
            builder.AddMarkupContent(14, "\r\n                ");
            RenderIdentifierField(builder, 15, "EAN", Listing.EAN, value => Listing.EAN = value);
            builder.AddMarkupContent(24, "\r\n                ");
            // The ISBN-10 field writes Listing.ISBN, while ISBN-13 writes Listing.ISBN_13.
            RenderIdentifierField(builder, 25, "ISBN-10", Listing.ISBN, value => Listing.ISBN = value);
            builder.AddMarkupContent(34, "\r\n                ");
            RenderIdentifierField(builder, 35, "ISBN-13", Listing.ISBN_13, value => Listing.ISBN_13 = value);
            builder.AddMarkupContent(44, "\r\n                ");
            RenderIdentifierField(builder, 45, "Brand", Listing.Brand, value => Listing.Brand = value);
            builder.AddMarkupContent(54, "\r\n                ");
            RenderIdentifierField(builder, 55, "MPN", Listing.MPN, value => Listing.MPN = value);

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one div holding one text field, using nine consecutive sequence numbers from the
        /// given start; value is the current text, and setValue stores edits back on the listing.
        /// </summary>
        private void RenderIdentifierField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setValue)
        {
            builder.OpenElement(sequence, "div");
            // Responsive columns: one per row on small screens, two from md, three from lg.
            builder.AddAttribute(sequence + 1, "class", "col-12 col-lg-4 col-md-6 mb-1");

            builder.OpenComponent<MudTextField<string>>(sequence + 2);
            builder.AddComponentParameter(sequence + 3, "Label", label);
            builder.AddComponentParameter(sequence + 4, "Variant", Variant.Outlined);
            builder.AddComponentParameter(sequence + 5, "Margin", Margin.Dense);
            builder.AddComponentParameter(sequence + 6, "Class", "mb-6");
            builder.AddComponentParameter(sequence + 7, "Value", value);
            // Because the callback targets this component, it re-renders after setValue runs, so
            // the field shows the stored value.
            builder.AddComponentParameter(sequence + 8, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.CloseComponent();

            builder.CloseElement();
        }
    }
}
