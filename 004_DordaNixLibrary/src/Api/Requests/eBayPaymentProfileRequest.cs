namespace DordaNix.Library.Api.Requests
{
    public class eBayPaymentProfileRequest
    {
        public string[] AcceptedPaymentMethods { get; set; }
        public int? DaysToFullPayment { get; set; }
        public decimal? DepositAmount { get; set; }
        public int? HoursToDeposit { get; set; }
        public bool ImmediatePay { get; set; }
        public string PaymentInstructions { get; set; }
        public string PaypalEmailAddress { get; set; }
        public string ProfileDesc { get; set; }
        public int ProfileId { get; set; }
        public string ProfileName { get; set; }
        public string SiteId { get; set; }
    }
}
