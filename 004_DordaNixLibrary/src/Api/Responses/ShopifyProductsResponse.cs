/*
 * Pairs a list of ShopifyProduct models with a Query string. The list is null until it is
 * assigned.
 */
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Responses
{
    public class ShopifyProductsResponse
    {
        public List<ShopifyProduct> ShopifyProducts { get; set; }
        public string Query { get; set; }
    }
}
