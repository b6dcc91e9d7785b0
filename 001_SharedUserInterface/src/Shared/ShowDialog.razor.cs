/*
 * Hosts any component type inside a wide MudDialog, creating it through DynamicComponent with
 * every unmatched parameter given to the dialog. When the hosted type is the simple editor, a
 * CloseSimpleEditorMessage closes the dialog with that message's listing as an Ok result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace SharedUserInterface.Shared
{
    public class ShowDialog : BasePage
    {
        [CascadingParameter]
        MudDialogInstance MudDialog { get; set; } = null!;

        [Parameter]
        public Type? TComponent { get; set; }

        /// <summary>
        /// CaptureUnmatchedValues collects each parameter not declared here, so callers pass the
        /// hosted component's parameters directly.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? ComponentParameters { get; set; }


        public ShowDialog() : base(false)
        {
            // The simple editor has no dialog of its own: it tells of its closing, saved or not,
            // with CloseSimpleEditorMessage, and the dialog hosting it closes then.
            WeakReferenceMessenger.Default.Register<CloseSimpleEditorMessage>(this, (r, m) =>
            {
                // The message is not filtered here, so every open dialog hosting the simple editor
                // closes on it. The close is posted through InvokeAsync and not awaited.
                if (TComponent == typeof(SimpleEditor.SimpleEditor))
                {
                    _ = InvokeAsync(() => MudDialog.Close(DialogResult.Ok(m.Listing)));
                }
            });
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudDialog>(0);
            builder.AddComponentParameter(1, "Style", "width:calc(100vw - 64px);max-width:unset;");
            builder.AddAttribute(2, "DialogContent", (RenderFragment)(contentBuilder =>
            {
                contentBuilder.OpenComponent<DynamicComponent>(3);
                contentBuilder.AddComponentParameter(4, "Type", TComponent);
                contentBuilder.AddComponentParameter(5, "Parameters", ComponentParameters);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
