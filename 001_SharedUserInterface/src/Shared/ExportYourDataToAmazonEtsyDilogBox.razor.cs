/*
 * Holds the dialog's cascaded MudDialog instance and four fixed settings: arrows, delimiters and
 * autocycle start true, and transition starts as Slide.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace SharedUserInterface.Shared
{
    public partial class ExportYourDataToAmazonEtsyDilogBox
    {
        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }
        bool arrows = true;
        bool delimiters = true;
        bool autocycle = true;
        Transition transition = Transition.Slide;
    }
}
