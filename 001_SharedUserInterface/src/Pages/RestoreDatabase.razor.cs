/*
 * Renders nothing. After the base initialization completes, it sends a RestoreDatabaseMessage
 * through the default WeakReferenceMessenger, so any recipient registered for that message type
 * carries out the action.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Messages;

namespace SharedUserInterface.Pages;

[Route("/RestoreDatabase")]
public class RestoreDatabase : BasePage
{
    public RestoreDatabase() : base(true) { }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        WeakReferenceMessenger.Default.Send(new RestoreDatabaseMessage());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
