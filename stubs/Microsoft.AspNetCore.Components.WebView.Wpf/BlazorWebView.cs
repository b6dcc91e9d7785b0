// Stand-in for Microsoft.AspNetCore.Components.WebView.Wpf (not served here). It only lets 003
// compile: it holds what MainWindow sets and shows nothing, since WPF does not run on Linux.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Wpf
{
    public class BlazorWebView : Control
    {
        public string? HostPage { get; set; }

        public IServiceProvider? Services { get; set; }

        public RootComponentsCollection RootComponents { get; } = new();

        public EventHandler<UrlLoadingEventArgs>? UrlLoading { get; set; }
    }

    public class RootComponent
    {
        public string? Selector { get; set; }

        public Type? ComponentType { get; set; }
    }

    public class RootComponentsCollection : ObservableCollection<RootComponent>
    {
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    public enum UrlLoadingStrategy
    {
        OpenExternally,
        OpenInWebView,
        CancelLoad,
    }

    public class UrlLoadingEventArgs : EventArgs
    {
        public UrlLoadingEventArgs(Uri url, UrlLoadingStrategy urlLoadingStrategy)
        {
            Url = url;
            UrlLoadingStrategy = urlLoadingStrategy;
        }

        public Uri Url { get; }

        public UrlLoadingStrategy UrlLoadingStrategy { get; set; }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWpfBlazorWebView(this IServiceCollection services) => services;
    }
}
