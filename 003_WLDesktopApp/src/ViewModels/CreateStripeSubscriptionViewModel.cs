/*
 * Holds a Stripe session URL, settable only within the assembly; GoBack broadcasts a message
 * asking listeners to hide the subscription view.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DordaNix.Library.Messages;


namespace WLDesktopApp.ViewModels
{
    public partial class CreateStripeSubscriptionViewModel : BaseViewModel
    {

        public string StripeSessionUrl { get; internal set; }

        [RelayCommand]
        private void GoBack()
        {
            ShowCreateStripeSubscriptionMessage msg = new ShowCreateStripeSubscriptionMessage(string.Empty);
            // Hide set to true asks receivers to close the view, so the URL passed is empty.
            msg.Hide = true;
            WeakReferenceMessenger.Default.Send(msg);
        }
    }
}
