/*
 * Holds the dialog's cascaded MudDialog instance and four settings fixed at start: three flags set
 * true and a Slide transition.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public partial class ADTemplatesDilogBox
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        bool arrows = true;
        bool delimiters = true;
        bool autocycle = true;
        Transition transition = Transition.Slide;
    }
}
