using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    /// <summary>
    /// Names of document fields used in Cosmos SQL queries.
    /// </summary>
    public static class CosmosDbConstants
    {
        public const string PK = nameof(Models.BaseModel.PartitionKey);
        public const string ViewType = "ViewType";
        public const string ViewName = "ViewName";
        public const string PolicyName = "PolicyName";
        public const string eBayUserId = "eBayUserId";
        public const string SiteId = "SiteId";
        public const string AccountName = "AccountName";
    }

    public static class CosmosConstants
    {
        public const string PARTITION_KEY_NAME = nameof(Models.BaseModel.PartitionKey);
    }

    public partial class CosmosDbManager
    {
        private const string PARTITION_KEY = CosmosConstants.PARTITION_KEY_NAME;
        private const string PARTITION_KEY_NAME = CosmosConstants.PARTITION_KEY_NAME;
        private const string partitionKeyFieldName = CosmosConstants.PARTITION_KEY_NAME;

        /// <summary>
        /// The container holding the customer documents.
        /// </summary>
        private Microsoft.Azure.Cosmos.Container _container => (Microsoft.Azure.Cosmos.Container)GetContainer(CollectionIds.CustomerData.ToString());
    }
}
