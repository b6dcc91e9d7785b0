/*
 * Ends an active eBay listing that has sold nothing, and writes a ListingEndedLog entry describing
 * the attempt whatever its outcome. The flow mirrors EndListing: Init, validation, loading the
 * listing, status and account checks, an auth token, and an EndItem call whose success marks the
 * listing Ended. Unlike EndListing, it rejects listings with a positive QuantitySold, has no eBay
 * item id check, leaves IsLocallyEdited alone and queues no refresh message. The log model is
 * filled in step by step inside the try, so the finally block saves whatever was known when
 * processing stopped.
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
	public class ForceEndListing : BaseFunction
	{
		public ForceEndListing(IDbManager db,
			IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
			IConfiguration configuration,
			ILoggerFactory loggerFactory,
			ListingManager listingManager,
			Core.Api api)
			: base(db, localizer, configuration, loggerFactory, listingManager, api)
		{
			this._log = this.GetLogger<ForceEndListing>();
		}

		public override async Task RunAsync(string mySbMsg)
		{
			this._log?.LogInformation("QueueMessage: {mySbMsg}", mySbMsg);

			var qm = Newtonsoft.Json.JsonConvert.DeserializeObject<QueueMessage>(mySbMsg);
			await this.RunAsync(qm).ConfigureAwait(false);
		}

		public async Task RunAsync(QueueMessage qm)
		{
			// Created before the try so the finally block always has a model to save, even when
			// Init or validation fails.
			var model = new ListingEndedLog
			{
				DateCreated = DateTime.UtcNow
			};

			try
			{
				await this.Init(qm).ConfigureAwait(false);
				if (this.queueMessage == null) { return; }

				this.ValidateRequest();
				var runTimeEnvironment = UtilsType.DetermineRunTimeEnvironmentForCustomer(this.queueMessage.CustomerId);

				var listing = await this.db.GetListingByIdAsync(this.queueMessage.CustomerId, this.queueMessage.ListingId!.Value, false).ConfigureAwait(false);

				if (listing is null)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it does not exist"]);
					return;
				}

				model.eBayItemId = listing.eBayItemId;
				// A null QuantitySold is logged as 0. It also passes the sold check below, because
				// comparing null with 0 yields false.
				model.QuantitySold = listing.QuantitySold ?? default;

				if (string.IsNullOrWhiteSpace(listing.ListingStatus))
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it has not yet submitted."]);
					return;
				}

				if (listing.QuantitySold > 0)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it has Quantity Sold of: {0}", listing.QuantitySold]);
					return;
				}

				// The status is parsed before it is compared, so text that is not an enum name
				// throws here and becomes a coding error.
				var ebayListingStatus = Enum.Parse<eBayNetApi.ListingStatusCodeType>(listing.ListingStatus);

				if (ebayListingStatus != eBayNetApi.ListingStatusCodeType.Active)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["Listing can not be ended as it is not an Active listing"]);
					return;
				}

				// A null EndTime makes .Value throw, so that attempt is logged with a coding error
				// and no end time.
				model.EndTime = listing.EndTime!.Value;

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

				this.queueMessage.eBayUserId = listing.eBayUserId;
				var siteCode = Enum.Parse<eBayNetApi.SiteCodeType>(listing.Site);
				var endReason = Enum.Parse<eBayNetApi.EndReasonCodeType>(this.queueMessage.EndReasonCode!);
				var apiManager = new eBayAPIManagerType(runTimeEnvironment, this.apiCredentials);
				var ba = await this.db.GeteBaySellerAccountAsync(this.queueMessage.CustomerId, listing.eBayUserId).ConfigureAwait(false) ?? throw new Exception(this.localizer["Invalid eBay User Id {0}", listing.eBayUserId]);
				await this.CreateAuthTokenFromAccount(ba).ConfigureAwait(false);

				var apiResponse = await apiManager.EndItemAsync(this.queueMessage.CustomerId, this.queueMessage.eBayUserId, this.authToken, siteCode, listing.eBayItemId!, endReason);
				// Stamped right after the call and before the response is checked, so a rejected
				// end request still records when it was tried.
				model.EndedAt = DateTime.UtcNow;

				if (!await this.ProcessApiResponse(apiResponse, new[] { "1047" }).ConfigureAwait(false))
				{
					return;
				}

				var endItemResponse = (eBayNetApi.EndItemResponseType)apiResponse.Response!;
				listing.ListingStatus = $"{eBayNetApi.ListingStatusCodeType.Ended}";

				if (endItemResponse.EndTimeSpecified) { listing.EndTime = endItemResponse.EndTime; }
				if (!await this.db.SaveListingAsync(this.queueMessage.CustomerId, listing).ConfigureAwait(false))
				{
					throw new Exception(this.localizer["Failed to update listing in db"]);
				}

				this.queueMessage.Errors.Clear();
			}
			catch (Exception err)
			{
				var ce = await this.HandleException(this.queueMessage, err).ConfigureAwait(false);
				this.codingError = ce;
			}
			finally
			{
				await this.db.SetMessageStatusToCompletedAsync(this.queueMessage, this.userError, this.codingError).ConfigureAwait(false);

				// The log message is the first user error. If there is no user error, it falls
				// back to the first coding error, and with neither it stays null.
				model.Message = this.userError is null || this.userError.Errors.Count == 0
					? null
					: this.userError.Errors[0];

				if (this.userError is null && this.codingError is not null)
				{
					model.Message = this.codingError.Errors.Count == 0
						? null
						: this.codingError.Errors[0];
				}

				// The log is skipped when Init left no queue message, because the customer id
				// comes from that message.
				if (this.queueMessage != null)
				{
					await this.db.SaveListingEndedLog(this.queueMessage.CustomerId, model);
				}
			}

			return;
		}

		private void ValidateRequest()
		{
			if (this.queueMessage.ListingId != null)
			{
				if (this.queueMessage.ListingId.Value <= 0)
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["ListingId must be a positive number"]);
				}
			}

			// Each failing check overwrites userError, so when both fail, only the end-reason
			// error survives to the throw.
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
