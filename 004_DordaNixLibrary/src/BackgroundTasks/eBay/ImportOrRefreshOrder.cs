using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using WLWebApp.Resources;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    /// <summary>
    /// Queue job that fetches one order by OrderId and stores it, whether or not it is stored yet;
    /// the work is RefreshOrder's.
    /// </summary>
    public class ImportOrRefreshOrder : RefreshOrder
    {
        public ImportOrRefreshOrder(IDbManager db, IStringLocalizer<LocalizedMessages> localizer, IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api api)
            : base(db, localizer, configuration, loggerFactory, listingManager, api)
        {
            _log = GetLogger<ImportOrRefreshOrder>();
        }
    }
}
