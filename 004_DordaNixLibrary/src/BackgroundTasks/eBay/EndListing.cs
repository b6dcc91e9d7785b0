/*
 * Ends an active eBay listing in response to a queued request. After Init and validation it loads
 * the listing and rejects it with a user error unless it has an eBay item id, an Active status, a
 * site and a seller account. It then builds an auth token for that account and calls EndItem
 * through eBayAPIManagerType. When the response is accepted, the listing is saved as Ended with
 * the returned end time, and a RefreshListing message is queued if the listing has a RuleId. Every
 * path, early returns included, reaches the finally block that marks the message completed.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using eBayNetApi = DordaNix.Library;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.eBayApi;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace DordaNix.Library.BackgroundTasks.eBay
{
	public class EndListing : BaseFunction
	{
		public EndListing(IDbManager db,
			IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
			IConfiguration configuration,
			ILoggerFactory loggerFactory,
			ListingManager listingManager,
			Core.Api api)
			: base(db, localizer, configuration, loggerFactory, listingManager, api)
		{
			this._log = this.GetLogger<EndListing>();
		}

		public override async Task RunAsync(string mySbMsg)
		{
			this._log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

			var qm = Newtonsoft.Json.JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
			await this.RunAsync(qm).ConfigureAwait(false);
		}

		public async Task RunAsync(QueueMessage qm)
		{
			try
			{
				await this.Init(qm).ConfigureAwait(false);
				if (this.queueMessage == null) { return; }

				this.ValidateRequest();
				// Computed up front because it selects the API environment and is also copied into
				// the follow-up refresh message.
				var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(this.queueMessage.CustomerId);
				var listing = await this.db.GetListingByIdAsync(this.queueMessage.CustomerId, this.queueMessage.ListingId!.Value, false).ConfigureAwait(false);

				if (listing is null)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it does not exist"]);
					return;
				}

				if (string.IsNullOrWhiteSpace(listing.eBayItemId))
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it has not yet submitted."]);
					return;
				}

				// The status is compared as the enum's text, so only the exact string form of
				// Active passes. That makes the Enum.Parse below safe for this value.
				if (string.IsNullOrWhiteSpace(listing.ListingStatus) || listing.ListingStatus != $"{eBayNetApi.ListingStatusCodeType.Active}")
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it is not an active listing"]);
					return;
				}

				var ebayListingStatus = Enum.Parse<eBayNetApi.ListingStatusCodeType>(listing.ListingStatus);

				if (string.IsNullOrWhiteSpace(listing.Site))
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as the eBay site is not specified"]);
					return;
				}

				if (string.IsNullOrWhiteSpace(listing.eBayUserId))
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as the eBay account is not specified"]);
					return;
				}

				// The EndItem call below reads the seller id from the message, so it is set from
				// the listing first.
				this.queueMessage.eBayUserId = listing.eBayUserId;
				var siteCode = Enum.Parse<eBayNetApi.SiteCodeType>(listing.Site);
				// ValidateRequest only checked that EndReasonCode is non-blank. Enum.Parse still
				// throws for an unknown name, which the catch block records as a coding error.
				var endReason = Enum.Parse<eBayNetApi.EndReasonCodeType>(this.queueMessage.EndReasonCode!);
				var apiManager = new eBayAPIManagerType(runTimeEnvironment, this.apiCredentials);
				// A missing seller account is raised as an exception, not recorded as a user
				// error.
				var ba = await this.db.GeteBaySellerAccountAsync(this.queueMessage.CustomerId, listing.eBayUserId).ConfigureAwait(false) ?? throw new Exception(this.localizer["Invalid eBay User Id {0}", listing.eBayUserId]);
				await this.CreateAuthTokenFromAccount(ba).ConfigureAwait(false);

				var apiResponse = await apiManager.EndItemAsync(this.queueMessage.CustomerId, this.queueMessage.eBayUserId, this.authToken, siteCode, listing.eBayItemId!, endReason);
				// The list holding 1047 is handed to ProcessApiResponse. When that call returns
				// false, the listing is not saved and the method exits through finally.
				if (!await this.ProcessApiResponse(apiResponse, new[] { "1047" }).ConfigureAwait(false))
				{
					return;
				}

				var endItemResponse = (eBayNetApi.EndItemResponseType)apiResponse.Response!;
				listing.ListingStatus = $"{eBayNetApi.ListingStatusCodeType.Ended}";

				// EndTime is overwritten only when the response flags it as specified; otherwise
				// the stored value is kept.
				if (endItemResponse.EndTimeSpecified) { listing.EndTime = endItemResponse.EndTime; }
				listing.IsLocallyEdited = false;
				// A false result from the save is turned into an exception, so it is recorded as a
				// coding error.
				if (!await this.db.SaveListingAsync(this.queueMessage.CustomerId, listing).ConfigureAwait(false))
				{
					throw new Exception(this.localizer["Failed to update listing in db"]);
				}

				// For listings linked to a rule, a non-user-initiated RefreshListing message is
				// queued for the same listing and seller account.
				if (listing.RuleId != null)
				{
					var refreshListing = new QueueMessage(listing.CustomerId, runTimeEnvironment.ToString(), MessageTypeEnum.RefreshListing)
					{ 
						ListingId = listing.ListingId, 
						eBayUserId = listing.eBayUserId, 
						IsUserInitiated=false 
					};
					await this.db.SaveAndSendMessage(refreshListing).ConfigureAwait(false);
				}

				this.queueMessage.Errors.Clear();
			}
			catch (Exception err)
			{
				var ce = await this.HandleException(this.queueMessage, err).ConfigureAwait(false);
				codingError = ce;
			}
			finally
			{
				await this.db.SetMessageStatusToCompletedAsync(this.queueMessage, this.userError, this.codingError).ConfigureAwait(false);
			}

			return;
		}

		private void ValidateRequest()
		{
			// Only a present, non-positive ListingId is rejected here. A null one reaches the
			// .Value access in RunAsync and throws there.
			if (this.queueMessage.ListingId != null)
			{
				if (this.queueMessage.ListingId.Value <= 0)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["ListingId must be a positive number"]);
				}
			}

			// Each failing check overwrites userError. If both fail, only the end-reason error is
			// kept before the throw.
			if (string.IsNullOrWhiteSpace(this.queueMessage.EndReasonCode))
			{
				this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Reason for ending must be specified"]);
			}

			if (this.userError != null)
			{
				throw new Exception(this.localizer["Validation failed"]);
			}
		}
	}
}
