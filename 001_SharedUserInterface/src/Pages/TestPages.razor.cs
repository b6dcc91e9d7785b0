/*
 * Code-behind routed at /TestPages; it only passes true to the BasePage constructor.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

[Route("/TestPages")]
public partial class TestPages : BasePage
{
    public TestPages() : base(true) { }
}
