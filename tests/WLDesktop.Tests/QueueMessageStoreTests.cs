using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using MongoDB.Driver;
using Xunit;

namespace WLDesktop.Tests;

public class QueueMessageStoreTests
{
    [Fact]
    public async Task QueuedMessageIsSavedThenLockedByTheFirstReaderOnly()
    {
        var db = MongoStandIn.CreateManager(out _);
        var message = new QueueMessage("1234", $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.ComputeFolderCountsForCustomer) { IsSavedInDb = true };

        Assert.True(await db.SaveAndSendMessage(message));

        var firstRead = await db.GetQueuedMessagesForCustomer("1234", 5, withLock: true);
        var message1 = Assert.Single(firstRead);
        Assert.Equal($"{MessageTypeEnum.ComputeFolderCountsForCustomer}", message1.MessageType);
        Assert.True(message1.IsLocked);
        Assert.Equal(Environment.MachineName, message1.LockedBy);

        Assert.Empty(await db.GetQueuedMessagesForCustomer("1234", 5, withLock: true));
    }

    [Fact]
    public async Task MessageOfAnActivityIsLockedByTheFirstReaderOnly()
    {
        var db = MongoStandIn.CreateManager(out _);
        await db.SaveAndSendMessage(new QueueMessage("1234", $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.ComputeFolderCountsForCustomer) { IsSavedInDb = true, ActivityLogId = "1" });

        Assert.Single(await db.GetQueuedMessagesForCustomer("1234", 5, withLock: true));
        Assert.Empty(await db.GetQueuedMessagesForCustomer("1234", 5, withLock: true));
    }

    [Fact]
    public async Task ASecondInsertOfTheSameMessageFailsToTheCaller()
    {
        var db = MongoStandIn.CreateManager(out _);
        var message = new QueueMessage("1234", $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.ComputeFolderCountsForCustomer) { id = "7" };
        await db.Create(MongoCollectionNames.QueueMessage, message);

        await Assert.ThrowsAsync<MongoWriteException>(() => db.Create(MongoCollectionNames.QueueMessage, message));
    }

    [Fact]
    public async Task ASecondInsertOfTheSameMessagesAsAReadOnlyCollectionFailsToTheCaller()
    {
        var db = MongoStandIn.CreateManager(out _);
        IReadOnlyCollection<QueueMessage> messages = [new QueueMessage("1234", $"{RunTimeEnvironmentEnum.Production}", MessageTypeEnum.ComputeFolderCountsForCustomer) { id = "8" }];
        await db.Create(MongoCollectionNames.QueueMessage, messages);

        await Assert.ThrowsAsync<MongoBulkWriteException<QueueMessage>>(() => db.Create(MongoCollectionNames.QueueMessage, messages));
    }
}
