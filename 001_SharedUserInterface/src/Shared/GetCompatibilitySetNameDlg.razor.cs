/*
 * Shows a dialog with one text field for a compatibility set name. Save closes the dialog and
 * returns the typed text as its result; Cancel dismisses it. The field is bound two ways to
 * setName, which is the only state the dialog holds.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public class GetCompatibilitySetNameDlg : BasePage
    {
        private string setName;

        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; }

        private void OnCancel()
        {
            MudDialog.Cancel();
        }

        /// <summary>
        /// The name is not checked here, so the caller can get null if the field was never edited,
        /// or an empty or blank string.
        /// </summary>
        private void OnSave()
        {
            MudDialog.Close(DialogResult.Ok(setName));
        }

        public GetCompatibilitySetNameDlg() :base(true)
        {
        }

        /// <summary>
        /// The sequence numbers stay the same from one render to the next, so the renderer can
        /// match the dialog's parts between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)RenderContent);
            builder.AddAttribute(2, "DialogActions", (RenderFragment)RenderActions);
            builder.CloseComponent();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(grid =>
            {
                // The single item has no breakpoint parameters, so it takes the grid's default
                // sizing.
                grid.OpenComponent<MudItem>(0);
                grid.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTextField<string>>(0);
                    item.AddComponentParameter(1, "Label", "Set name");
                    item.AddComponentParameter(2, "Variant", Variant.Outlined);
                    item.AddComponentParameter(3, "Margin", Margin.Dense);
                    item.AddComponentParameter(4, "Value", setName);
                    // Each keystroke that commits a value updates setName, and OnSave reads that
                    // value.
                    item.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, value => setName = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderActions(RenderTreeBuilder builder)
        {
            RenderButton(builder, 0, Color.Primary, Variant.Filled, OnSave, "Save");
            RenderButton(builder, 1, Color.Secondary, Variant.Outlined, OnCancel, "Cancel");
        }

        /// <summary>
        /// The region lets each button reuse sequences 0 to 4; the sequence argument keeps the Save
        /// and Cancel regions distinct.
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
