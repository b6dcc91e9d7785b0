/*
 * Handles a queued request to delete one listing. The raw message is deserialized, passed through
 * the base Init, validated, and then handed to ListingManager.DeleteListingAsync. A non-blank
 * string returned by that call becomes a user error, and any thrown exception becomes a coding
 * error. The finally block marks the message completed with whichever error is set.
 */
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace DordaNix.Library.BackgroundTasks.eBay
{
	public class DeleteListing : BaseFunction
	{
		public DeleteListing(IDbManager db,
			IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
			IConfiguration configuration,
			ILoggerFactory loggerFactory,
			ListingManager listingManager,
			Core.Api api)
			: base(db, localizer, configuration, loggerFactory, listingManager, api)
		{
			this._log = this.GetLogger<DeleteListing>();
		}

		/// <summary>
		/// Entry point for the raw queue text. The JSON is logged before parsing, so a message that
		/// fails to deserialize can still be traced.
		/// </summary>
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
				// Failure is reported through the returned text rather than an exception; a null
				// or whitespace result counts as success.
				var err = await this.lm.DeleteListingAsync(this.queueMessage.CustomerId, this.queueMessage.ListingId!.Value, this.queueMessage.IsTemplate, true).ConfigureAwait(false);

				if (!string.IsNullOrWhiteSpace(err))
				{
					this.userError = UtilsType.CreateUserError(this.queueMessage, err);
					return;
				}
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
			// A null ListingId passes this check because the lifted comparison is false. The later
			// .Value access then throws, and the catch block records it.
			if (this.queueMessage.ListingId <= 0)
			{
				this.userError = UtilsType.CreateUserError(this.queueMessage, this.localizer["ListingId must be a postive number"]);
			}

			if (this.userError != null)
			{
				throw new Exception(this.localizer["Validation failed"]);
			}
		}
	}
}
