using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.eBayApi;
using WLWebApp.Resources;

namespace DordaNix.Library.BackgroundTasks.eBay;

/// <summary>
/// Records the feedback buyers left for the seller, page by page, the way RefreshFeedbackLeftByUser
/// records the feedback the seller left for them.
/// </summary>
public class RefreshFeedbackReceivedByUser : RefreshFeedbackLeftByUser
{
	public RefreshFeedbackReceivedByUser(IDbManager db,
                                     IStringLocalizer<LocalizedMessages> localizer,
                                     IConfiguration configuration,
                                     ILoggerFactory loggerFactory,
                                     ListingManager listingManager,
                                     Core.Api api) : base(db, localizer, configuration, loggerFactory, listingManager, api)
    {
        _log = this.GetLogger<RefreshFeedbackReceivedByUser>();
    }

    protected override Task<TradingApiResponse> GetFeedbackAsync(eBayAPIManagerType api, AuthToken authToken, SiteCodeType siteCode, int pageNumber)
        => api.GetFeedbackLeftByOthersForMeAsync(queueMessage.CustomerId, queueMessage.eBayUserId, authToken, siteCode, orderLineItemID: null, pageNbr: pageNumber);

    protected override bool IsFeedbackRecorded(Transaction transaction) => transaction.FeedbackReceived;

    protected override void RecordFeedback(Transaction transaction, string? commentText, string? commentType)
    {
        transaction.FeedbackReceived = true;
        transaction.FeedbackReceived_CommentText = commentText;
        transaction.FeedbackReceived_CommentType = commentType;
    }

    protected override void CopyFeedback(Transaction from, Transaction to) => RecordFeedback(to, from.FeedbackReceived_CommentText, from.FeedbackReceived_CommentType);
}
