using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library
{
    /// <summary>
    /// Sends queue messages to the message bus.
    /// </summary>
    public interface IMessageService
    {
        Task<bool> SendMessage(QueueMessage obj);
        Task<long> ScheduleMessageAsync<T>(T obj, DateTime scheduleDateTimeUTC) where T : QueueMessage;
        Task CancelMessageAsync(long sequenceNumber);
    }
}
