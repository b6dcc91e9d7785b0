using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Requests
{
    public class MarkOrderAsPaidRequest
    {
        public string OrderId { get; set; }
        public decimal AmountPaid { get; set; }
        public string PaymentMethod { get; set; }
        public RunTimeEnvironmentEnum RunTimeEnvironment { get; set; }
    }
}
