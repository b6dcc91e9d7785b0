using Microsoft.AspNetCore.Components;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages;

/// <summary>
/// The listing templates grid: the Listings grid with IsTemplate set, the way
/// ListingTemplateEditor hosts SinglePageEditor.
/// </summary>
[Route("/ListingTemplates")]
public partial class ListingTemplates : BasePage
{
    public ListingTemplates() : base(true)
    {
    }
}
