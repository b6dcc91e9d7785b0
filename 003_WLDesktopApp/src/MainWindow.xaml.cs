/*
 * Hosts the Blazor interface in a WPF window and swaps it with WPF user controls when messenger
 * messages arrive. The constructor binds the view model and registers the handlers. Loaded starts
 * the view model's asynchronous start-up. When a CompleteInitializationMessage arrives, a
 * BlazorWebView is built and placed in row 1 of the grid. Show messages collapse the web view and
 * ask the view model for a page, and hide messages restore it. Closing asks for confirmation and
 * holds the close until the setup file has been written.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Extensions.DependencyInjection;
using SharedUserInterface.Messages;
using System;
using System.Windows;
using WLDesktopApp.ViewModels;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;

namespace WLDesktopApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Also handed to the Blazor web view, so its components resolve services from this
        /// container.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        private readonly MainWindowViewModel mainWindowViewModel;
        /// <summary>
        /// Null until a CompleteInitializationMessage has been handled; handlers below that use the
        /// null-forgiving operator rely on that message having arrived first.
        /// </summary>
        private BlazorWebView? blazorWebView;
        /// <summary>
        /// Set only after the setup file is written, so the queued second Close passes
        /// Window_Closing without a prompt.
        /// </summary>
        private bool closeConfirmed;

        public MainWindow(IServiceProvider serviceProvider, IServiceCollection services)
        {
            InitializeComponent();
            this.serviceProvider = serviceProvider;
            // The null-forgiving operator assumes MainWindowViewModel is registered; if it is not,
            // the assignment to Services two lines down throws.
            mainWindowViewModel = serviceProvider.GetService<MainWindowViewModel>()!;
            DataContext = mainWindowViewModel;
            mainWindowViewModel.Services = services;
            // Registering here, before Loaded, means a CompleteInitializationMessage sent while
            // StartInitializeAsync runs already finds this recipient.
            RegisterMessageHandlers();
        }

        private void Handle_UrlLoading(object? sender, UrlLoadingEventArgs urlLoadingEventArgs)
        {
            if (urlLoadingEventArgs.Url.Host != "0.0.0.0")
            {
                urlLoadingEventArgs.UrlLoadingStrategy = UrlLoadingStrategy.OpenExternally;
            }
        }

        private async void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // True only on the second pass started by the queued Close below, which then proceeds
            // without asking again.
            if (closeConfirmed)
            {
                return;
            }

            if (MessageBox.Show(System.Windows.Application.Current.MainWindow, "Are you sure you want to shutdown DordaNix?", "Shutdown DordaNix",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The window is hidden before the await. This close is held back until the setup
                // file has been written, and the window is then closed again once this handler has
                // returned, as Close may not be called while the window is closing.
                e.Cancel = true;
                Hide();                
                // The setup file is written before the view model is disposed, and both finish
                // before the window really closes.
                await MainWindowViewModel.WriteSetupFileAsync();
                mainWindowViewModel.Dispose();
                closeConfirmed = true;
                // closeConfirmed is set just before this, so the queued Close is not cancelled
                // again.
                Dispatcher.InvokeAsync(Close);
            }
            else
            {
                // Answering No keeps the window open and unchanged.
                e.Cancel = true;
            }
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                await mainWindowViewModel.StartInitializeAsync();
            }
            catch (Exception)
            {
                // Any start-up failure closes the window, but this Close still runs
                // Window_Closing, so the user is asked to confirm.
                Close();
            }
        }

        private void CompleteInitialization(object recipient, CompleteInitializationMessage message)
        {
            // The web view is built on the UI thread because WPF controls must be created there
            // and the message may be sent from another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // ResourceDictionary.Add throws on an existing key, so a second
                    // CompleteInitializationMessage ends in the catch below and closes the window.
                    Resources.Add("services", BaseViewModel.serviceProvider);

                    blazorWebView =
                            new()
                            {
                                HostPage = "wwwroot/index.html",
                                Services = serviceProvider,
                                UrlLoading = (s, e) =>
                                {
                                    Handle_UrlLoading(s, e);
                                }
                            };

                    // App is mounted at the element that the selector #app matches in the host
                    // page.
                    blazorWebView.RootComponents.Add(
                        new()
                        {
                            Selector = "#app",
                            ComponentType = typeof(wwwroot.App)
                        });

                    MainWindowGrid.Children.Add(blazorWebView);
                    // The web view is placed in row 1 of MainWindowGrid.
                    System.Windows.Controls.Grid.SetRow(blazorWebView, 1);
                    blazorWebView.Visibility = Visibility.Visible;
                }
                catch (Exception)
                {
                    // This Close also goes through the confirmation prompt in Window_Closing.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        Close();
                    });
                }
            });
        }

        /// <summary>
        /// WeakReferenceMessenger.Default holds each recipient weakly, so these registrations do
        /// not keep the window alive.
        /// </summary>
        private void RegisterMessageHandlers()
        {
            //The ShoweBayLoginPageMessage is used when a user selects to run a manual scan for an eBay Account that they had previously logged in for
            WeakReferenceMessenger.Default.Register<ShoweBayLoginPageMessage>(this, (r, m) =>
            {
                //If this message is to hide then set Blazor WebView visibility back to normal
                if (m.Hide is true)
                {
                    // Visibility is changed through the dispatcher, while the view-model property
                    // below is set on the thread that sent the message.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        blazorWebView!.Visibility = Visibility.Visible;
                    });

                    mainWindowViewModel.IsUserControlVisible = false;
                }
                else
                {
                    // This text stays shown while the login page is prepared.
                    mainWindowViewModel.Message =
                        new InfoMessageType("Preparing to display eBay Login page. Please wait...");

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        blazorWebView!.Visibility = Visibility.Collapsed;
                    });
                    // The view model shows the login control for the URL carried by the message.
                    mainWindowViewModel.ShoweBayLoginPage(m.LoginUrl);
                }
            });

            //The ShowCreateStripeSubscriptionMessage is used when a user selects to create or renew their subscription
            WeakReferenceMessenger.Default.Register<ShowCreateStripeSubscriptionMessage>(this, (r, m) =>
            {
                //If this message is to hide then set Blazor WebView visibility back to normal
                if (m.Hide is true)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        blazorWebView!.Visibility = Visibility.Visible;
                    });

                    mainWindowViewModel.IsUserControlVisible = false;
                }
                else
                {
                    mainWindowViewModel.Message =
                        new InfoMessageType("Preparing to display Stripe Subscription Setup page. Please wait...");

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        blazorWebView!.Visibility = Visibility.Collapsed;
                    });

                    mainWindowViewModel.ShowCreateSubscriptionPage(m.StripeSessionUrl);
                }
            });

            // Unlike the eBay and Stripe handlers, this one checks for a null web view, so it
            // works before initialization completes. It only toggles visibility and opens no page.
            WeakReferenceMessenger.Default.Register<HidePageMessage>(this, (r, m) =>
            {
                //If this message is to hide then set Blazor WebView visibility back to normal
                if (m.Hide is true)
                {
                    if (blazorWebView != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            blazorWebView!.Visibility = Visibility.Visible;
                        });
                    }

                    mainWindowViewModel.IsUserControlVisible = false;
                }
                else
                {
                    if (blazorWebView != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            blazorWebView.Visibility = Visibility.Collapsed;
                        });
                    }

                    mainWindowViewModel.IsUserControlVisible = true;
                }
            });

            //The ContinueFirstTimeSetupMessage is used when a first time user selects to continue or return to the settings wizard
            WeakReferenceMessenger.Default.Register<ContinueFirstTimeSetupMessage>(this, async (r, m) =>
            {
                //Set Blazor WebView visibility to normal
                if (blazorWebView != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        blazorWebView!.Visibility = Visibility.Visible;
                    });
                }

                mainWindowViewModel.IsUserControlVisible = false;
                // The messenger's handler returns void, so Send returns at the first await here
                // without waiting for OnContinueFirstTimeSetupMessage.
                await mainWindowViewModel.OnContinueFirstTimeSetupMessage(r, m).ConfigureAwait(false);
            });

            WeakReferenceMessenger.Default.Register<CompleteInitializationMessage>(this, (r, m) =>
            {
                CompleteInitialization(r, m);
            });
        }
    }
}
