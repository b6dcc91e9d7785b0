/*
 * Sets out asynchronous entry contracts. Queue-triggered functions accept a string or a received
 * Service Bus message, and timer-triggered functions receive a DesktopContext.
 */
using Azure.Messaging.ServiceBus;
using System.Threading.Tasks;

namespace DordaNix.Library.Types
{
    public interface IWLQueueTriggeredAzureFunction
    {
        public Task RunAsync(string mySbMsg);
        public Task RunAsync(ServiceBusReceivedMessage message);
    }

    public interface IWLTimerTriggeredAzureFunction
    {
        public Task RunAsync(DesktopContext context);
    }
}
