/*
 * Renders the custom-fields section of the listing editor as a two-row MudBlazor grid built by
 * hand: a SelectCustomFields picker fed from the cascaded editor's listing, then a row with a link
 * that opens the Pages.CustomFields management dialog and a button that reloads the picker. The
 * listing is read through the cascaded SinglePageEditor on every access, and the picker's changes
 * are written straight back into that listing. Nothing renders until OnInitializedAsync has
 * finished base initialization, or while the user's preferences hide custom fields. The refresh
 * button reaches the picker through a component reference captured during rendering.
 */
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Pages;
using System.Collections.Generic;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared.ListingEditor
{
    public class CustomFields : BasePage
    {

        /// <summary>
        /// Supplied by the enclosing editor; it must be present before the first real render,
        /// because Listing dereferences it.
        /// </summary>
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }


        /// <summary>
        /// Not cached: each read returns the editor's current listing, so if the editor swaps in a
        /// new listing object the next render uses it.
        /// </summary>
        ListingResponse Listing
        {
            get
            {
                return SinglePageEditor.Listing;
            }
        }

        bool IsInitialized { get; set; } = false;

        public CustomFields() : base(false)
        {
        }

        protected async override Task OnInitializedAsync()
        {
            ConsoleWriteLine("Started CustomFields->OnInitializedAsync()");

            // Blazor renders once when OnInitializedAsync first yields, so keeping this false
            // across the await makes that early render draw nothing.
            IsInitialized = false;

            await base.OnInitializedAsync().ConfigureAwait(false);

            IsInitialized = true;

            ConsoleWriteLine("Completed CustomFields->OnInitializedAsync()");
        }

        protected override Task OnAfterRenderAsync(bool firstRender)
        {
            // Only re-renders are logged; the first render passes straight to the base class.
            if (!firstRender)
            {
                ConsoleWriteLine("CustomFields->OnAfterRenderAsync()");
            }
            return base.OnAfterRenderAsync(firstRender);
        }

        private async Task ShowPageCustomFields()
        {
            // Opening the management dialog does not reload the picker; the refresh button does
            // that.
            await ShowComponentAsDialog(typeof(Pages.CustomFields), "Custom Fields", null).ConfigureAwait(false);
        }

        private Task RefreshCustomFields()
        {
            // Before the picker has rendered, the reference is null, and the click completes
            // immediately instead of throwing.
            return SelectCustomFieldsRef?.LoadCustomFields() ?? Task.CompletedTask;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Either condition leaves the component's output empty.
            if (!IsInitialized || UserPreferences.Editor.HideCustomFields)
            {
                return;
            }

            // Sequence numbers are fixed literals that rise in source order so Blazor's diff can
            // match frames between renders; any new frame needs its own unused number in that
            // order.
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SelectCustomFields>(6);
                    item.AddComponentParameter(7, "AvailableCustomFields", Listing.EditorSupport.AvailableCustomFields);
                    item.AddComponentParameter(8, "SelectedCustomFields", Listing.CustomFields);
                    // Two-way binding: the picker's new list replaces Listing.CustomFields, and
                    // because the callback targets this component, it re-renders afterwards.
                    item.AddComponentParameter(9, "SelectedCustomFieldsChanged",
                        EventCallback.Factory.Create<List<NameAndValue>>(this, value => Listing.CustomFields = value));
                    // The reference is re-captured on each render of the picker and is what
                    // RefreshCustomFields calls into.
                    item.AddComponentReferenceCapture(10, component => SelectCustomFieldsRef = (SelectCustomFields)component);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(11, "\r\n            ");

                grid.OpenComponent<MudItem>(12);
                grid.AddComponentParameter(13, "xs", 12);
                // Full width on the smallest screens, half width from the md breakpoint up.
                grid.AddComponentParameter(14, "md", 6);
                grid.AddAttribute(15, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudLink>(16);
                    // The lambda ignores the mouse arguments and returns the dialog task, so the
                    // callback waits for it.
                    item.AddComponentParameter(17, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, e => ShowPageCustomFields()));
                    item.AddAttribute(18, "ChildContent", (RenderFragment)(link => link.AddContent(19, "Manage Custom Fields")));
                    item.CloseComponent();
                    item.AddMarkupContent(20, "\r\n                ");

                    item.OpenComponent<MudButton>(21);
                    item.AddComponentParameter(22, "Color", Color.Secondary);
                    item.AddComponentParameter(23, "Variant", Variant.Outlined);
                    item.AddComponentParameter(24, "Class", "ml-2");
                    // RefreshCustomFields matches the parameterless Task overload, so the click
                    // awaits the reload.
                    item.AddComponentParameter(25, "OnClick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, RefreshCustomFields));
                    item.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, "Refresh Custom Fields")));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }


        /// <summary>
        /// Null until the picker first renders.
        /// </summary>
        SelectCustomFields SelectCustomFieldsRef;
    }
}
