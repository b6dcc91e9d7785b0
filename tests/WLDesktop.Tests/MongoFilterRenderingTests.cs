using DordaNix.Library.DataAccess.MongoDb;
using Xunit;
using MongoDB.Bson;
using MongoDB.Driver;

namespace WLDesktop.Tests;

public class MongoFilterRenderingTests
{
    private class Doc
    {
        public string? CustomerId { get; set; }
        public int Status { get; set; }
    }

    [Fact]
    public void QueryLogRendersTheFilterAsTheServerSeesIt()
    {
        var filter = Builders<Doc>.Filter.Eq(d => d.CustomerId, "c1") & Builders<Doc>.Filter.Gt(d => d.Status, 2);

        var rendered = filter.RenderToBsonDocument();

        Assert.Equal(new BsonDocument { { "CustomerId", "c1" }, { "Status", new BsonDocument("$gt", 2) } }, rendered);
    }

    [Fact]
    public void SystemTemplateFolderClausesHoldTheCustomerTemplateAndFolderConditions()
    {
        var active = MongoDbManager.GetWhereClauseForSystemFolderAsync("c1", true, 2).RenderToBsonDocument();
        var needImages = MongoDbManager.GetWhereClauseForSystemFolderAsync("c1", true, 10).RenderToBsonDocument();

        Assert.Equal(new BsonDocument { { "CustomerId", "c1" }, { "IsTemplate", true }, { "IsArchived", false } }, active);
        Assert.Equal(new BsonDocument { { "CustomerId", "c1" }, { "IsTemplate", true }, { "IsArchived", false }, { "NumPictures", 0 }, { "SubmissionError", BsonNull.Value } }, needImages);
    }
}
