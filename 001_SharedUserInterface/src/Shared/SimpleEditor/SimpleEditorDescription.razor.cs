/*
 * Renders a listing's description area: an optional one-line condition description field, an
 * optional description-template selector, and a rich text editor for the description HTML. Each
 * control binds one property of the passed Listing and writes changes straight onto it. Two user
 * preferences decide whether the first two controls appear. Nothing renders while Listing is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.SimpleEditor
{
    public class SimpleEditorDescription : BasePage
    {
        /// <summary>
        /// Full width on small screens and half width from the md breakpoint up, so the two
        /// optional controls sit side by side on wider screens.
        /// </summary>
        private const string HalfWidthColumnClass = "col-12 col-lg-6 col-md-6 mb-1";

        public SimpleEditorDescription() : base(true)
        {
        }

        [Parameter] public ListingResponse Listing { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Listing == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 pt-4 pb-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            // The sequence numbers stay fixed, 4 to 13 here and 14 to 19 below, whether or not a
            // block renders. Hiding one block therefore never shifts the numbers of the next.
            if (!UserPreferences.Editor.HideConditionDescription)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", HalfWidthColumnClass);
                builder.OpenComponent<MudTextField<string>>(6);
                builder.AddComponentParameter(7, "Lines", 1);
                builder.AddComponentParameter(8, "Label", "Condition Description");
                builder.AddComponentParameter(9, "Variant", Variant.Outlined);
                builder.AddComponentParameter(10, "Margin", Margin.Dense);
                builder.AddComponentParameter(11, "Class", "mb-6");
                builder.AddComponentParameter(12, "Value", Listing.ConditionDescription);
                builder.AddComponentParameter(13, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { Listing.ConditionDescription = value; }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            if (!UserPreferences.Editor.HideDescriptionTemplate)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", HalfWidthColumnClass);
                builder.OpenComponent<SelectDescriptionTemplate>(16);
                builder.AddComponentParameter(17, "AvailableDescriptionTemplates", Listing.EditorSupport.AvailableDescriptionTemplates);
                builder.AddComponentParameter(18, "SelectedDescriptionTemplateId", Listing.AdTemplateId);
                builder.AddComponentParameter(19, "SelectedDescriptionTemplateIdChanged",
                    EventCallback.Factory.Create<long?>(this, value => { Listing.AdTemplateId = value; }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // The description block has no preference check and renders whenever Listing is set.
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-12 mb-7");
            builder.OpenComponent<MudText>(22);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Description")));
            builder.CloseComponent();
            builder.OpenComponent<MudPaper>(24);
            builder.AddAttribute(25, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<RichTextEditor>(0);
                paper.AddComponentParameter(1, "Value", Listing.Description);
                paper.AddComponentParameter(2, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, value => { Listing.Description = value; }));
                paper.AddComponentParameter(3, "PlaceholderText", "Listing description HTML");
                paper.AddComponentParameter(4, "MaxHeight", "600px");
                paper.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
