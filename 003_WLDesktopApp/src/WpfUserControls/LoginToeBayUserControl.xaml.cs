using Microsoft.Web.WebView2.Core;
using System.Windows.Controls;
using WLDesktopApp.ViewModels;

namespace WLDesktopApp.WpfUserControls
{
    /// <summary>
    /// Interaction logic for LoginToeBayUserControl.xaml
    /// </summary>
    public partial class LoginToeBayUserControl : UserControl
    {
        private readonly LoginToeBayViewModel loginToeBayViewModel;

        public LoginToeBayUserControl(LoginToeBayViewModel viewModel)
        {
            InitializeComponent();   
            DataContext = viewModel;
            loginToeBayViewModel = viewModel;            
        }  

        /// <summary>
        /// Navigations are not cancelled here. The callback URI is only read for its tokens while
        /// navigation continues.
        /// </summary>
        private async void Webbrowser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
        {
            //If the uri call back is for Dordanix then we are being told to authorize the app
            if (e.Uri.Contains("OAuthAcceptedCallbackUrl"))
            {
                //The runame of the oAuth2 key is appended with our OAuthAcceptedCallbackUrl that we have directed this app to accept on in the eBay dev console
                //We do this so that we can identify whether we are authorizing the web app or the app desktop itself
                //Call the appropriate routine to take the tokens within the callback url
                await loginToeBayViewModel.HandleOAuthAcceptedCallbackAsync(e.Uri).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The control is disposed on unload, so it cannot be loaded again. A new instance is
        /// needed for each login.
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
            // The environment shares the C:\Temp data folder with the Stripe control. The handler
            // is attached only after initialization, so early navigations are not seen.
            await webbrowser.EnsureCoreWebView2Async(webbrowser2Environment);            

            //Capture the NavigationStarting event so can capture if internal callback URL is called
            webbrowser.NavigationStarting += Webbrowser_NavigationStarting!;

            //Start navigation to the eBay Authorization Accepted Url...
            webbrowser.CoreWebView2.Navigate(loginToeBayViewModel.eBayLoginUrl);
        }
    }
}
