/*
 * Lists sites and fills AvailableCurrenciesBySite from SharedNonUIConstants.GetCurrenciesBySite
 * each time an instance is constructed.
 */
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.Responses
{
    public class eBaySiteResponse
    {
        public List<string> Sites { get; set; } = [];

        public Dictionary<string, List<string>> AvailableCurrenciesBySite { get; set; }

        public eBaySiteResponse()
        {
            AvailableCurrenciesBySite = SharedNonUIConstants.GetCurrenciesBySite();
        }
    }
}
