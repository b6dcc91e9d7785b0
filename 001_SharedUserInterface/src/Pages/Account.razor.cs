using Microsoft.AspNetCore.Components;
using SharedUserInterface.Contract;
using SharedUserInterface.Shared;
using SharedUserInterface.Shared.Utilities.MenuUtilities;
using DordaNix.Library.Code.PublicDataPersisters.SharedObjects.Enums;

namespace SharedUserInterface.Pages;

[Route("/Account")]
public partial class Account : BasePage
{
    /// <summary>
    /// Passes true to BasePage, the same argument the listing editor sections use.
    /// </summary>
    public Account() : base(true)
    {
    }
}
