/*
 * Code-behind for the database connection view: one constructor loads the XAML, the other also
 * binds a supplied view model.
 */
using System.Windows.Controls;
using WLDesktopApp.ViewModels;

namespace WLDesktopApp;

/// <summary>
/// Interaction logic for GetDatabaseConnectionInfoView.xaml
/// </summary>
public partial class GetDatabaseConnectionInfoUserControl : UserControl
{
    public GetDatabaseConnectionInfoUserControl()
    {
        InitializeComponent();
    }

    public GetDatabaseConnectionInfoUserControl(GetDatabaseConnectionInfoViewModel viewModel)
        : this()
    {
        // Chaining to this() ensures InitializeComponent has run before the view model becomes the
        // binding source.
        DataContext = viewModel;
    }

}
