/*
 * Handles a queued request to copy one listing by calling ListingManager.DuplicateAsync after the
 * base Init and a ListingId check. It follows the same pattern as the delete handler. Validation
 * failures are thrown and turned into errors by HandleException, and the finally block marks the
 * message completed with the user and coding errors.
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
	public class DuplicateListing : BaseFunction
	{
		public DuplicateListing(IDbManager db,
			IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer,
			IConfiguration configuration,
			ILoggerFactory loggerFactory,
			ListingManager listingManager,
			Core.Api api)
			: base(db, localizer, configuration, loggerFactory, listingManager, api)
		{
			this._log = this.GetLogger<DuplicateListing>();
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

				// The false argument and IsUserInitiated are passed straight through. Any failure
				// surfaces as an exception, not a return value.
				await this.lm.DuplicateAsync(this.queueMessage.CustomerId, this.queueMessage.ListingId!.Value, this.queueMessage.IsTemplate, false, this.queueMessage.IsUserInitiated).ConfigureAwait(false);
				// Errors gathered on the message are cleared only after the copy succeeds, so a
				// completed message carries none of them.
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
			// A null ListingId makes this comparison false, so it passes here and then throws at
			// .Value in RunAsync.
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
