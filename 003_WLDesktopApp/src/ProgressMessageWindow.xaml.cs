/*
 * Progress window whose bindings come from a ProgressMessageViewModel resolved from the service
 * provider given to its constructor.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using System.Windows.Controls;
using WLDesktopApp.ViewModels;

namespace WLDesktopApp
{
    /// <summary>
    /// Interaction logic for ProgressMessageWindow.xaml
    /// </summary>
    public partial class ProgressMessageWindow : Window
    {             
        public ProgressMessageWindow(IServiceProvider serviceProvider)
        {
            InitializeComponent();
            // GetService returns null when the view model is not registered, leaving the window
            // unbound.
            DataContext = serviceProvider.GetService<ProgressMessageViewModel>();
        }
    }
}
