namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// The outcome of one Trading API call: the parsed response, or the error when the call failed.
    /// </summary>
    public class TradingApiResponse
    {
        public AbstractResponseType? Response { get; set; }
        public string? ErrorMessage { get; set; }
        public Uri? ResponseUri { get; set; }
        public string? ApiUrl { get; set; }
    }
}
