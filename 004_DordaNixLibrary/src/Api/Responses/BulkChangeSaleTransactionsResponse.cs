/*
 * Empty response type with only a parameterless constructor and no data.
 */
namespace DordaNix.Library.Api.Responses
{
    public class BulkChangeSaleTransactionsResponse
    {
        public BulkChangeSaleTransactionsResponse()
        {
        }
    }
}
