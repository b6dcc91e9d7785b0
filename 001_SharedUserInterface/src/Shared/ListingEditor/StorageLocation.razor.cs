/*
 * Renders the storage-location section of a listing editor: a picker bound to the listing's
 * storage location id and, unless the user's editor preferences hide it, a text field bound to the
 * storage location bin. Both controls write their changes straight into the Listing held by the
 * cascading SinglePageEditor, so edits land in shared editor state rather than in this component.
 * Nothing renders until OnInitializedAsync has finished the base initialization and set
 * IsInitialized.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace SharedUserInterface.Shared.ListingEditor
{
    /// <summary>
    /// This code-behind class represents a StorageLocation Blazor component.
    /// It is used to display and manage storage location information.
    /// </summary>
    public class StorageLocation : BasePage
    {
        [CascadingParameter]
        public SinglePageEditor SinglePageEditor { get; set; }

        /// <summary>
        /// Reads through SinglePageEditor on every access, so it always reflects the listing the
        /// editor currently holds and needs an ancestor to cascade a SinglePageEditor.
        /// </summary>
        DordaNix.Library.Api.Responses.ListingResponse Listing => SinglePageEditor.Listing;

        private bool IsInitialized { get; set; }

        public StorageLocation() : base(false)
        {
        }

        protected override async Task OnInitializedAsync()
        {
            ConsoleWriteLine($"Started OnInitializedAsync(): StorageLocation");

            // Cleared before awaiting the base so that any render during the await produces no
            // output.
            IsInitialized = false;

            await base.OnInitializedAsync().ConfigureAwait(false);

            IsInitialized = true;

            ConsoleWriteLine($"Completed OnInitializedAsync(): StorageLocation");
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Blazor can render while OnInitializedAsync is still awaiting, so this guard keeps
            // the tree empty until the base setup has completed.
            if (!IsInitialized)
            {
                return;
            }

            // Sequence numbers are fixed literals so the renderer's diff matches the same elements
            // across renders; the optional bin block keeps its own numbers 10 to 18.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12 col-lg-6 col-md-6 mb-1");
            builder.OpenComponent<SelectStorageLocation>(6);
            builder.AddComponentParameter(7, "AvailableStorageLocations", Listing.EditorSupport.AvailableStorageLocations);
            builder.AddComponentParameter(8, "SelectedStorageLocationId", Listing.StorageLocationId);
            // Creating the callback with this as receiver makes Blazor re-render this component
            // after the new id is stored in Listing.
            builder.AddComponentParameter(9, "SelectedStorageLocationIdChanged",
                EventCallback.Factory.Create<long?>(this, value => Listing.StorageLocationId = value));
            builder.CloseComponent();
            builder.CloseElement();

            // When the preference is set, the bin column is left out entirely and only the picker
            // column remains in the row.
            if (!UserPreferences.Editor.HideStorageLocationBin)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "col-12 col-lg-6 col-md-6 mb-1");
                builder.OpenComponent<MudTextField<string>>(12);
                builder.AddComponentParameter(13, "Label", "Storage Location Bin");
                builder.AddComponentParameter(14, "Variant", Variant.Outlined);
                builder.AddComponentParameter(15, "Margin", Margin.Dense);
                builder.AddComponentParameter(16, "Class", "mb-6");
                builder.AddComponentParameter(17, "Value", Listing.StorageLocationBin);
                builder.AddComponentParameter(18, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => Listing.StorageLocationBin = value));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Closes the row div opened at 47 and then the outer column div opened at 45.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
