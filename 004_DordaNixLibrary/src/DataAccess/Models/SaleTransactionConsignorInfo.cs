namespace DordaNix.Library.DataAccess.Models
{
    public class SaleTransactionConsignorInfo
    {
        public long? ConsignorId { get; set; }
        public long? ConsignorPolicyId { get; set; }
        public bool? IsConsignorPaid { get; set; }
        public string OrderLineItemId { get; set; }
    }
}
