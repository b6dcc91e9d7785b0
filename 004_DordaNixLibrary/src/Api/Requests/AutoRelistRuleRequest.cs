namespace DordaNix.Library.Api.Requests
{
    public class AutoRelistRuleRequest
    {
        public bool ExecuteOnlyIfUnsold { get; set; }
        public int? Hours { get; set; }
        public bool Immediately { get; set; }
        public bool IsDisabled { get; set; }
        public int? Minutes { get; set; }
        public decimal? NewPricePercentage { get; set; }
        public bool OriginalPrice { get; set; }
        public bool OriginalQuantity { get; set; }
        public string RuleName { get; set; }
        public bool WillBorrow { get; set; }
    }
}
