/*
 * Extension helpers for MongoDB: one renders a typed filter to a BsonDocument through the default
 * serializer registry, and the others build aggregation pipelines that share a single
 * sort-and-page step. Both pipelines allow disk use, so large group or sort stages can spill to
 * disk instead of failing on the server's memory limit.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public static class MongoExtensions
    {
        public static BsonDocument RenderToBsonDocument<T>(this FilterDefinition<T> filter)
        {
            var registry = BsonSerializer.SerializerRegistry;
            var serializer = registry.GetSerializer<T>();

            return filter.Render(serializer, registry);
        }

        /// <summary>
        /// Match, then sort, then the page (a page size of zero or less fetches every match).
        /// </summary>
        public static Task<List<T>> AggregateByPagination<T>(this IMongoCollection<T> collection, FilterDefinition<T>? filter, SortDefinition<T>? sortDefinition, PaginationOption? paginationOption)
        {
            var aggregate = collection.Aggregate(new AggregateOptions { AllowDiskUse = true }).Match(filter ?? Builders<T>.Filter.Empty);
            return Paginate(aggregate, sortDefinition, paginationOption);
        }

        /// <summary>
        /// One document per distinct combination of fieldNames among the matches, holding only those fields.
        /// </summary>
        public static Task<List<T>> DistinctByPagination<T>(this IMongoCollection<T> collection, List<string> fieldNames, FilterDefinition<T>? filter, SortDefinition<T>? sortDefinition, PaginationOption? paginationOption)
        {
            // For example, the field names A and B give the group key {A: '$A', B: '$B'} and the
            // projection {A: '$_id.A', B: '$_id.B', _id: 0}, which turns each key back into
            // top-level fields. The sort runs after this projection, so only these fields exist to
            // sort on. An empty list groups all matches into one document that has no fields.
            var groupId = new BsonDocument(fieldNames.Select(fieldName => new BsonElement(fieldName, "$" + fieldName)));
            var projection = new BsonDocument(fieldNames.Select(fieldName => new BsonElement(fieldName, "$_id." + fieldName))).Add("_id", 0);
            var aggregate = collection.Aggregate(new AggregateOptions { AllowDiskUse = true })
                .Match(filter ?? Builders<T>.Filter.Empty)
                .Group(new BsonDocument("_id", groupId))
                .Project<T>(projection);
            return Paginate(aggregate, sortDefinition, paginationOption);
        }

        private static Task<List<T>> Paginate<T>(IAggregateFluent<T> aggregate, SortDefinition<T>? sortDefinition, PaginationOption? paginationOption)
        {
            if (sortDefinition != null)
            {
                aggregate = aggregate.Sort(sortDefinition);
            }

            // Pages only when the page size is positive. The page number is clamped locally, so
            // page 0 with size 10 skips 0 and takes 10, and the caller's option is left unchanged.
            if (paginationOption != null && paginationOption.MaxItemsToFetch > 0)
            {
                var pageNumber = Math.Max(paginationOption.PageNumber, 1);
                aggregate = aggregate.Skip((pageNumber - 1) * paginationOption.MaxItemsToFetch).Limit(paginationOption.MaxItemsToFetch);
            }

            return aggregate.ToListAsync();
        }
    }
}
