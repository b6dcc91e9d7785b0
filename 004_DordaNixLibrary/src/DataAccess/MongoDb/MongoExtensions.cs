using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace DordaNix.Library.DataAccess.MongoDb
{
    /// <summary>
    /// Helpers for turning driver filter definitions into BSON, used when logging queries.
    /// </summary>
    public static class MongoExtensions
    {
        public static BsonDocument RenderToBsonDocument<T>(this FilterDefinition<T> filter)
        {
            var registry = BsonSerializer.SerializerRegistry;
            // The serializer for T comes from the global registry, so class maps must be
            // registered before rendering or field names may not match stored names.
            var serializer = registry.GetSerializer<T>();

            return filter.Render(serializer, registry);
        }
    }
}
