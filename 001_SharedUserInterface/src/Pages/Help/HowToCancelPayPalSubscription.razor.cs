/*
 * Code-behind routed at /HowToCancelPayPalSubscription; it only passes true to the BasePage
 * constructor.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages.Help;

[Route("/HowToCancelPayPalSubscription")]
public partial class HowToCancelPayPalSubscription : BasePage
{
    public HowToCancelPayPalSubscription() : base(true) { }
}
