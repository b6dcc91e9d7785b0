/*
 * Renders one centred MudText in a colour picked from MessageType, with MessageText as its
 * content. Info, Warning and Error each get their matching MudBlazor colour. Any other value falls
 * through to the Success colour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using SharedUserInterface.Helpers;

namespace SharedUserInterface.Shared;

public class DisplayMessage : ComponentBase {
    [Parameter] public DisplayMessageTypeEnum MessageType { get; set; }
    [Parameter] public string? MessageText { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (MessageType == DisplayMessageTypeEnum.Info) {
            // Each branch uses its own sequence numbers. When MessageType changes, the renderer's
            // diff then treats the old and new MudText as different frames.
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Color", Color.Info);
            builder.AddComponentParameter(2, "Align", Align.Center);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, MessageText)));
            builder.CloseComponent();
        } else if (MessageType == DisplayMessageTypeEnum.Warning) {
            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Color", Color.Warning);
            builder.AddComponentParameter(7, "Align", Align.Center);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(text => text.AddContent(9, MessageText)));
            builder.CloseComponent();
        } else if (MessageType == DisplayMessageTypeEnum.Error) {
            builder.OpenComponent<MudText>(10);
            builder.AddComponentParameter(11, "Color", Color.Error);
            builder.AddComponentParameter(12, "Align", Align.Center);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, MessageText)));
            builder.CloseComponent();
        } else {
            builder.OpenComponent<MudText>(15);
            builder.AddComponentParameter(16, "Color", Color.Success);
            builder.AddComponentParameter(17, "Align", Align.Center);
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(19, MessageText)));
            builder.CloseComponent();
        }
    }
}
