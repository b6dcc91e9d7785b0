/*
 * View model exposing one bindable title string.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace WLDesktopApp.ViewModels
{
    public partial class ProgressMessageViewModel : BaseViewModel
    {
        /// <summary>
        /// The toolkit generates a public ProgressMessageWindowTitle property that raises change
        /// notifications.
        /// </summary>
        [ObservableProperty]
        private string progressMessageWindowTitle;
    }
}
