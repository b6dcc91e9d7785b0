namespace DordaNix.Library.Api.Requests
{
    public class SalePromotionRequest
    {
        public int PromotionalSaleId { get; set; }
    }
}
