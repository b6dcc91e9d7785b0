using Microsoft.AspNetCore.Components;

namespace SharedUserInterface.Pages
{
    public partial class DesktopAppRevisionHistory : ComponentBase
    {
    }
}
