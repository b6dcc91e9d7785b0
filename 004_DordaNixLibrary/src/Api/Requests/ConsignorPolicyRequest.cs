namespace DordaNix.Library.Api.Requests
{
    public class ConsignorPolicyRequest
    {
        public decimal? AmountToChargeForEachListing { get; set; }
        public List<ConsignorPolicyRateRequest> ConsignorPolicyRates { get; set; } = new List<ConsignorPolicyRateRequest>();
        public string PolicyName { get; set; }
    }
}
