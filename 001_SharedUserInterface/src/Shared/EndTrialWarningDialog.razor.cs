/*
 * Renders, from code rather than markup, a confirmation dialog that asks the user to end a trial
 * and be charged immediately. The hosting dialog instance comes in as a cascading parameter. The
 * filled button closes it with an Ok result carrying true, and the outlined button cancels it, so
 * whoever opened the dialog reads the choice from its result.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace SharedUserInterface.Shared {
    public class EndTrialWarningDialog : ComponentBase {
        /// <summary>
        /// Supplied by the surrounding MudBlazor dialog host; Submit and Cancel dereference it.
        /// </summary>
        [CascadingParameter] 
        MudDialogInstance MudDialog { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<MudDialog>(0);
            builder.AddAttribute(1, "DialogContent", (RenderFragment)(content => {
                content.OpenComponent<MudGrid>(2);
                content.AddComponentParameter(3, "Spacing", 2);
                content.AddAttribute(4, "ChildContent", (RenderFragment)(grid => {
                    // Each text item takes six sequence numbers, from its start to start plus
                    // five, so the starts 5, 12 and 19 give the ranges 5–10, 12–17 and 19–24, and
                    // the actions continue at 25 without overlap.
                    AddTextItem(grid, 5, "Ending your trial will enable you to use all features without any restrictions.");
                    AddTextItem(grid, 12, "Please note you will be charged immediately if you end your trial.");
                    AddTextItem(grid, 19, "Please confirm that you wish to end your trial now.");
                }));
                content.CloseComponent();
            }));
            builder.AddAttribute(25, "DialogActions", (RenderFragment)(actions => {
                actions.OpenComponent<MudButton>(26);
                actions.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                actions.AddComponentParameter(28, "Variant", Variant.Outlined);
                actions.AddAttribute(29, "ChildContent", (RenderFragment)(label => label.AddContent(30, "No, I want to continue my trial")));
                actions.CloseComponent();

                actions.OpenComponent<MudButton>(32);
                actions.AddComponentParameter(33, "Color", Color.Primary);
                actions.AddComponentParameter(34, "Variant", Variant.Filled);
                actions.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                actions.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, "Yes, I want to PAY now to become an ACTIVE member")));
                actions.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fixed start numbers keep each item's sequence values the same on every render, which
        /// Blazor's diffing depends on.
        /// </summary>
        private static void AddTextItem(RenderTreeBuilder builder, int sequence, string text) {
            builder.OpenComponent<MudItem>(sequence);
            // A value of 12 spans the full twelve-column grid, so the paragraphs stack one per
            // row.
            builder.AddComponentParameter(sequence + 1, "xs", 12);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item => {
                item.OpenComponent<MudText>(sequence + 3);
                // The text is added as markup, so any HTML in it is rendered rather than escaped.
                item.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(body => body.AddMarkupContent(sequence + 5, text)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// True marks confirmation, while Cancel gives the caller a result flagged as canceled.
        /// </summary>
        private void Submit() => MudDialog.Close(DialogResult.Ok(true));
        private void Cancel() => MudDialog.Cancel();
    }
}
