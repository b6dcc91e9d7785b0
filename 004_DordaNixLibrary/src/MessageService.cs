/*
 * Publishes QueueMessage objects to a Service Bus entity, either at once or at a scheduled UTC
 * time, and cancels scheduled ones by sequence number. The constructor creates one client and one
 * sender bound to the entity name. All send, schedule and cancel calls share that sender, so they
 * must run before DisposeAsync closes the client. Each message body is the Json.NET serialization
 * of the object, with its id as MessageId and its MessageType as a "Type" property.
 */
using Azure.Messaging.ServiceBus;
using MongoDB.Bson;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library
{
    public class MessageService : IAsyncDisposable, IMessageService
    {
        private readonly ServiceBusClient serviceBusClient;
        private readonly ServiceBusSender serviceBusSender;

        #region Builders

        /// <summary>
        /// A null, empty or whitespace name falls back to "all", so the sender always gets an
        /// entity name; the connection string is fixed, so every instance uses the same namespace.
        /// </summary>
        public MessageService(string topicNameOrCustomerId)
        {
            if (string.IsNullOrWhiteSpace(topicNameOrCustomerId)) topicNameOrCustomerId = "all";
            serviceBusClient = new ServiceBusClient("Endpoint=sb://messaging.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<shared-access-key>");
            serviceBusSender = serviceBusClient.CreateSender(topicNameOrCustomerId);
        }

        #endregion

        #region IQueueManagementService methods

        public async Task<bool> SendMessage(QueueMessage obj)
        {
            // Messages that are not received within 14 days expire.
            ServiceBusMessage sbm = new ServiceBusMessage(JsonConvert.SerializeObject(obj))
            {
                MessageId = obj.id,
                TimeToLive = TimeSpan.FromDays(14)
            };
            // The "Type" property lets receivers filter or route without parsing the JSON body.
            sbm.ApplicationProperties.Add("Type", obj.MessageType);
            // Any exception from the send is caught and turned into a false result, so callers
            // must check the return value.
            bool isSuccessful = false;
            try
            {
                await serviceBusSender.SendMessageAsync(sbm);
                isSuccessful = true;
            }
            catch (Exception)
            {
            }
            return isSuccessful;
        }

        /// <summary>
        /// Unlike SendMessage, errors here reach the caller; the returned sequence number is the
        /// value CancelMessageAsync takes.
        /// </summary>
        public Task<long> ScheduleMessageAsync<T>(T obj, DateTime scheduleDateTimeUTC) where T : QueueMessage
        {
            ServiceBusMessage sbm = new ServiceBusMessage(JsonConvert.SerializeObject(obj))
            {
                MessageId = obj.id,
                TimeToLive = TimeSpan.FromDays(14)
            };
            sbm.ApplicationProperties.Add("Type", obj.MessageType);
            return serviceBusSender.ScheduleMessageAsync(sbm, scheduleDateTimeUTC);
        }

        public async Task CancelMessageAsync(long sequenceNumber)
        {
            // Any exception from the cancel is caught and not reported, so the caller cannot tell
            // whether the cancel took effect.
            try
            {
                await serviceBusSender.CancelScheduledMessageAsync(sequenceNumber).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region IAsyncDisposable

        public async ValueTask DisposeAsync()
        {
            await DisposeAsyncCore().ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the client is disposed; the sender was created from it and is not disposed on its
        /// own.
        /// </summary>
        protected virtual async ValueTask DisposeAsyncCore()
        {
            if (serviceBusClient !=  null) await serviceBusClient.DisposeAsync().ConfigureAwait(false);
        }
        #endregion
    }
}
