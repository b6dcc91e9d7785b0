using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Web.WebView2.Core;
using System.Windows.Controls;
using WLDesktopApp.ViewModels;
using DordaNix.Library.Messages;

namespace WLDesktopApp.WpfUserControls
{
    /// <summary>
    /// Interaction logic for CreateStripeSubscriptionUserControl.xaml
    /// </summary>
    public partial class CreateStripeSubscriptionUserControl : UserControl
    {
        private readonly CreateStripeSubscriptionViewModel viewModel;

        public CreateStripeSubscriptionUserControl(CreateStripeSubscriptionViewModel viewModel)
        {
            InitializeComponent();
            this.viewModel = viewModel;
            DataContext = viewModel;
        }

        private void Webbrowser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            //If e.uri == 0.0.0.0 called then internal to class has been called so call hide message
            if (e.Uri.Contains("0.0.0.0"))
            {
                //Stripe session creation has stopped either by user closing window or manual operator having intervened
                //Invoke hide message and allow screens to run as normal before trying Stripe session again
                _ = WeakReferenceMessenger.Default.Send
                    (
                        new ShowCreateStripeSubscriptionMessage(string.Empty)
                        {
                            Hide = true
                        }
                    );
            }
        }

        /// <summary>
        /// The control is disposed on unload, so it cannot be loaded a second time. A fresh
        /// instance is needed each time the page is shown.
        /// </summary>
        private void UserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (webbrowser != null)
            {
                webbrowser.Dispose();
                webbrowser = null;
            }
        }

        private async void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //Ensure that Webview2 runtime is using latest downloaded version...if possible
            var webbrowser2Environment = await CoreWebView2Environment.CreateAsync(null, "C:\\Temp");
            // The browser environment uses C:\Temp as its user data folder. The control must be
            // initialized before CoreWebView2 can be used.
            await webbrowser.EnsureCoreWebView2Async(webbrowser2Environment);

            //Capture the NavigationStarting event so can capture if internal callback URL ie 0.0.0.0 has been called
            webbrowser.NavigationStarting += Webbrowser_NavigationStarting!;

            //Start navigation to the Stripe session Url...
            webbrowser.CoreWebView2.Navigate(viewModel.StripeSessionUrl);
        }
    }
}
