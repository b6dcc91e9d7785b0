/*
 * Describes one promotional sale under an eBayUserId: its numeric id, name, optional start and end
 * times, type and status, plus a discount given as a type string and an optional decimal value.
 */
using System;

namespace DordaNix.Library.Api.Responses
{
    public class SalePromotionResponse
    {
        public string eBayUserId { get; set; }
        public long PromotionalSaleId { get; set; }
        public string PromotionalSaleName { get; set; }
        public DateTime? PromotionalSaleStartTime { get; set; }
        public DateTime? PromotionalSaleEndTime { get; set; }
        public string PromotionalSaleType { get; set; }
        public string Status { get; set; }
        public string DiscountType { get; set; }
        public decimal? DiscountValue { get; set; }
    }
}
