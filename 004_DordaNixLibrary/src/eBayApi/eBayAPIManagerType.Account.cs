using System;
using System.Threading.Tasks;
using DordaNix.Library.Types;

namespace DordaNix.Library.eBayApi
{
    public partial class eBayAPIManagerType
    {
        /// <summary>
        /// One page (up to 2000 entries) of the seller's account entries posted between the two dates.
        /// </summary>
        public Task<TradingApiResponse> GetAccountAsync(string customerId, string eBayUserId, AuthToken authToken, SiteCodeType eBaySiteId,
            DateTime beginDate, DateTime endDate, int pageNbr = 1)
        {
            var request = new GetAccountRequestType
            {
                Version = eBayAPIVersion,
                ErrorLanguage = ErrorLanguage,
                AccountHistorySelection = AccountHistorySelectionCodeType.BetweenSpecifiedDates,
                AccountHistorySelectionSpecified = true,
                BeginDate = beginDate,
                BeginDateSpecified = true,
                EndDate = endDate,
                EndDateSpecified = true,
                Pagination = new PaginationType { EntriesPerPage = 2000, EntriesPerPageSpecified = true, PageNumber = pageNbr, PageNumberSpecified = true },
                ExcludeSummary = true,
                ExcludeSummarySpecified = true
            };
            return ExecuteTradingApiRequest<GetAccountResponseType>(customerId, eBayUserId, authToken, eBaySiteId,
                $"{eBayAPICallName.GetAccount}", request, "GetAccountResponse", eBLBaseComponentsNameSpace);
        }
    }
}
