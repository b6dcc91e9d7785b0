/*
 * Base for view models that carries an observable Message, whose every change also raises change
 * notification for MessageStyle, which maps the message type to a style from the application
 * resources. Derived classes post info, warning or error messages on the MainWindowViewModel taken
 * from the shared static service provider, not on themselves. Disposal only records a flag through
 * the standard dispose pattern.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Windows;
using DordaNix.Library.Types;

namespace WLDesktopApp.ViewModels
{
    public abstract partial class BaseViewModel : ObservableObject, IDisposable 
    {
        // Add Observable Message with notification to MessageStyle
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(MessageStyle))]
        protected AbstractMessageType message;

        // Observable MessageStyle refer to Message
        public Style MessageStyle
        {
            get
            {
                // With no message, or no running WPF application, the binding gets no style.
                if (Message == null || Application.Current == null) return null;
                switch (Message.MessageType)
                {
                    case AbstractMessageType.MessageTypeEnum.Error:
                        return Application.Current.Resources["ErrorMessageStyle"] as Style;

                    // Exceptions share the error style; there is no separate exception style.
                    case AbstractMessageType.MessageTypeEnum.Exception:
                        return Application.Current.Resources["ErrorMessageStyle"] as Style;

                    case AbstractMessageType.MessageTypeEnum.Warning:
                        return Application.Current.Resources["WarningMessageStyle"] as Style;

                    case AbstractMessageType.MessageTypeEnum.Information:
                        return Application.Current.Resources["InfoMessageStyle"] as Style;

                    default:
                        // Any other enum value falls back to the information style.
                        return Application.Current.Resources["InfoMessageStyle"] as Style;
                }
            }
        }

        /// <summary>
        /// Shared by every view model; it must be assigned at startup before any Display call, or
        /// the lookup fails.
        /// </summary>
        public static IServiceProvider serviceProvider;

        private bool isDisposed;

        // Get the reference to MainWindow View Model to display message 
        private static MainWindowViewModel GetMainWindowViewModel()
        {
            // GetRequiredService throws if MainWindowViewModel was never registered.
            return serviceProvider.GetRequiredService<MainWindowViewModel>();
        }

        ~BaseViewModel()
        {
            // False tells overrides the call comes from the finalizer, not from Dispose.
            Dispose(false);
        }

        protected void DisplayInfoMessage(string msg)
        {
            MainWindowViewModel mainVM = GetMainWindowViewModel();
            mainVM.Message = new InfoMessageType(msg);
        }

        protected void DisplayWarningMessage(string msg)
        {
            MainWindowViewModel mainVM = GetMainWindowViewModel();
            mainVM.Message = new WarningMessageType(msg);
        }

        protected void DisplayErrorMessage(string msg)
        {
            MainWindowViewModel mainVM = GetMainWindowViewModel();
            mainVM.Message = new ErrorMessageType(msg);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Later calls return early, so disposing twice does nothing here.
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
        }
    }
}
