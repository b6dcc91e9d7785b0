using DordaNix.Library.DataAccess;

namespace DordaNix.Library.DataAccess.Models
{
    public class StripeEvent : BaseModel
    {
        public StripeEvent()
        {
        }

        /// <summary>
        /// The segment is the first part of the partition key, "{segment}_StripeEvents".
        /// </summary>
        public StripeEvent(string partitionKeySegment)
        {
            CustomerId = partitionKeySegment;
            Type = DocumentTypeEnum.StripeEvents.ToString();
        }

        public Stripe.Event Event { get; set; }
    }
}
