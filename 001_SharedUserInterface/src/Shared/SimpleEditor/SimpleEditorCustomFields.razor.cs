/*
 * Renders a SelectCustomFields picker that is fed the listing's available custom fields and its
 * current selection, and writes each changed selection straight back onto Listing.CustomFields.
 * Nothing renders while Listing is null or while the user preference hides custom fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;

namespace SharedUserInterface.Shared.SimpleEditor
{
    public class SimpleEditorCustomFields : BasePage
    {
        public SimpleEditorCustomFields() : base(true)
        {
        }
        
        /// <summary>
        /// Set by the reference capture each time the picker is rendered.
        /// </summary>
        private SelectCustomFields SelectCustomFieldsRef { get; set; }
        
        [Parameter] public ListingResponse Listing { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Listing == null || UserPreferences.Editor.HideCustomFields)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenComponent<MudGrid>(4);
            builder.AddComponentParameter(5, "Spacing", 1);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(0);
                grid.AddComponentParameter(1, "xs", 12);
                grid.AddAttribute(2, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<SelectCustomFields>(0);
                    item.AddComponentParameter(1, "AvailableCustomFields", Listing.EditorSupport.AvailableCustomFields);
                    item.AddComponentParameter(2, "SelectedCustomFields", Listing.CustomFields);
                    item.AddComponentParameter(3, "SelectedCustomFieldsChanged",
                        EventCallback.Factory.Create<List<NameAndValue>>(this, value => { Listing.CustomFields = value; }));
                    item.AddComponentReferenceCapture(4, value => SelectCustomFieldsRef = (SelectCustomFields)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
