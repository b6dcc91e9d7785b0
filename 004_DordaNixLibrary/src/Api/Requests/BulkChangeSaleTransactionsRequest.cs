using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Requests
{
    public class BulkChangeSaleTransactionsRequest
    {
        public List<SaleTransactionConsignorInfo> ConsignorInfo { get; set; }
    }
}
