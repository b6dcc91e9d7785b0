/*
 * Escapes a value before the query builders here put it inside single-quoted SQL literals.
 */
using System.Text.Json;

using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Caching.Memory;

using Newtonsoft.Json;

using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.CosmosDb
{
    public partial class CosmosDbManager : BaseCosmosDbManager, IDbManager
    {
        private static string? EscapeForQuery(string? value)
        {
            // Backslashes are doubled first so the ones added before quotes stay single; O'Brien
            // becomes O\'Brien, and null passes through as null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
