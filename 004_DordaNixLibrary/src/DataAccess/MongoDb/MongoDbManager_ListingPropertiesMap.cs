using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Conventions;
using MongoDB.Bson.Serialization.Options;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Text.Json;
using Newtonsoft.Json;
using System.Linq.Expressions;

using MongoDB.Driver;
using static MongoDB.Driver.WriteConcern;
using DordaNix.Library.DataAccess.Models;
using Microsoft.Extensions.Configuration;
using DordaNix.Library.DataAccess.Models.Shared;

namespace DordaNix.Library.DataAccess.MongoDb
{
    public partial class MongoDbManager : IDbManager
    {
        /// <summary>
        /// Returns a new list on each call, so callers may change it without affecting later calls.
        /// </summary>
        private static List<string> GetListOfMandatoryListingFields(bool isTemplate)
        {
            List<string> nonChangingColumnsForBrowsing;
            if (!isTemplate)
                nonChangingColumnsForBrowsing = ["ListingId", "eBayItemId", "ListingType", "ListingStatus", "eBayUserId", "StartPrice", "ListingDuration", "QuantityAvailable", "Site", "Sku", "Title", "ViewItemURL", "SubmissionError", "IsLocallyEdited", "Pictures", "HasUnansweredQuestions"];
            else
                nonChangingColumnsForBrowsing = ["ListingId", "ListingType", "eBayUserId", "StartPrice", "ListingDuration", "QuantityAvailable", "Site", "Sku", "Title", "SubmissionError", "Pictures"];
            return nonChangingColumnsForBrowsing;

        }


        /// <summary>
        /// Check to see if the cached value should be refreshed instead.  This will use the cache if exists, unless cache has been cleared.
        /// </summary>
        public async Task<Dictionary<string, ColumnProperty>> BuildMapOfAvailableListingPropertiesByNameAsync(string customerId, bool isTemplate)
        {
            // The second argument is always false here, whatever the caller passes, and only
            // isTemplate is passed through.
            var listOfColumnProperties = await GetListOfAvailableListingPropertiesAsync(customerId, false, isTemplate).ConfigureAwait(false);
            var mapOfColumnPropertiesByName = new Dictionary<string, ColumnProperty>();
            foreach (var colProp in listOfColumnProperties)
            {
                // The key joins the document type and the property name with an underscore, e.g.
                // document type "Listing" and property "Title" give "Listing_Title". The listing
                // columns that can also be imported (ListingImport) are listing columns too, and are
                // read under "Listing_". Another document type gets its own entry.
                var documentType = colProp.DocumentType == DocumentTypeEnum.ListingImport ? DocumentTypeEnum.Listing : colProp.DocumentType;
                var nameKey = $"{documentType}_{colProp.PropertyName}";
                // Dictionary.Add throws ArgumentException on a repeated key, so two properties
                // with the same document type and property name make the whole call fail instead
                // of one replacing the other.
                mapOfColumnPropertiesByName.Add(nameKey, colProp);
            }
            return mapOfColumnPropertiesByName;
        }
    }
}
