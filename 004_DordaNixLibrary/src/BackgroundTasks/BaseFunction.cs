/*
 * Base class for queue- and timer-driven background jobs that work on a stored queue message
 * against the database and eBay. A derived function calls Init with its message. Init reloads the
 * message from the database when it was saved there, marks it in progress, validates it, and
 * builds an eBay auth token for the message's seller account, either refreshing it through eBay or
 * reusing a newer copy from the database. Helpers then check Trading API responses into userError
 * and save the token when it changed. They also enqueue follow-up messages, such as next pages,
 * retries, best offers, member messages, feedback and condition policies, and persist orders and
 * listings. A per-instance dictionary tracks disabled functions, and a static semaphore serializes
 * token reads and writes within the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Cosmos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.Messages;
using DordaNix.Library.eBayApi;
using Azure.Messaging.ServiceBus;
using CommunityToolkit.Mvvm.Messaging;
using static DordaNix.Library.eBayApi.eBayApiServiceClient;
using Ebay.Api.Shipping;

namespace DordaNix.Library.BackgroundTasks
{
	/// <summary>
	/// Holds per-run state in protected fields: queueMessage, authToken, userError and codingError.
	/// These are overwritten by each Init or response check, so one instance works on one message
	/// at a time.
	/// </summary>
	public abstract class BaseFunction : IWLQueueTriggeredAzureFunction
	{
		protected readonly IDbManager db;
		protected readonly IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer;
		protected readonly IConfiguration configuration;
		protected readonly ApiCredentials apiCredentials;
		protected readonly string storageConnectionStringForImagesFolder;
		/// <summary>
		/// Listing builder used by SaveItemInDbFromeBaysResponse to turn an eBay item into a
		/// Listing.
		/// </summary>
		protected readonly ListingManager lm;
		private ServiceBusReceivedMessage _svcBusReceivedMessage;
		protected readonly Core.Api api;
		protected readonly ILoggerFactory loggerFactory;
		/// <summary>
		/// Optional logger; every use goes through ?. so a null logger only skips logging.
		/// </summary>
		protected ILogger _log;
		/// <summary>
		/// Cache filled by GetLogger&lt;T&gt;, so each type gets one logger per instance.
		/// </summary>
		protected readonly Dictionary<Type, ILogger> _loggerMap = new Dictionary<Type, ILogger>();
		/// <summary>
		/// Set by Init and read by nearly every helper; most helpers dereference it without a
		/// check, so Init must run first.
		/// </summary>
		protected QueueMessage? queueMessage;
		protected AuthToken? authToken;
		/// <summary>
		/// Filled by Init on validation failure and by ProcessApiResponse or
		/// ProcessApiResponseReturningAllErrorCodes when eBay reports an error that is not ignored.
		/// </summary>
		protected UserError? userError;
		protected CodingError? codingError;
		protected static MessageService messageService = null;
		protected readonly System.Net.Http.HttpClient httpClient = SharedNonUIConstants.httpClient;

		protected ServiceBusReceivedMessage SvcBusReceivedMessage
		{
			get { return _svcBusReceivedMessage; }
		}

		protected bool IsDesktop { get; set; }

		/// <summary>
		/// Static, so once one instance has emailed support about a failed token refresh, no
		/// instance in the process sends that email again.
		/// </summary>
		private static bool isErrorOccurredInRefreshingTokenEmailSentToSupport;
		/// <summary>
		/// Keyed by message type name; each set holds eBay user ids and, through the CustomerId
		/// methods, customer ids as well, all in the same set.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> functionDisabledForeBayUserIds = new Dictionary<string, HashSet<string>>();
		/// <summary>
		/// Shared by all instances in the process with a count of one, so database token reads and
		/// token saves never overlap.
		/// </summary>
		private static readonly SemaphoreSlim tokenSemaphore = new(1, 1);
		protected ActivityLog? activityLog;
		/// <summary>
		/// Queue functions override this. The timer functions (IWLTimerTriggeredAzureFunction) run
		/// through RunAsync(DesktopContext); handed a message body, they run that same job.
		/// </summary>
		public virtual Task RunAsync(string body) => ((IWLTimerTriggeredAzureFunction)this).RunAsync(null);

		/// <summary>
		/// Reads API credentials, the image storage connection string and the IsDesktop flag from
		/// configuration. A missing IsDesktop gives false. Any value other than true or false,
		/// compared case-insensitively, makes Boolean.Parse throw and the constructor fail.
		/// </summary>
		public BaseFunction(IDbManager db, IStringLocalizer<WLWebApp.Resources.LocalizedMessages> localizer, IConfiguration configuration,
			ILoggerFactory loggerFactory, ListingManager listingManager, Core.Api apiCore)
		{
			this.db = db;
			this.localizer = localizer;
			this.configuration = configuration;
			this.loggerFactory = loggerFactory;
			this.lm = listingManager;
			api = apiCore;
			this.apiCredentials = ApiCredentials.FromConfig(configuration);
			this.storageConnectionStringForImagesFolder = configuration.GetValue<string>("StorageConnectionString");
			var v = configuration.GetValue<string>("IsDesktop");
			this.IsDesktop = v is not null && Boolean.Parse(v);
		}

		/// <summary>
		/// Must run before the other helpers. The order matters: the message is reloaded first, so
		/// debug notes and the status change apply to the database copy. It is then marked in
		/// progress before validation, so a failed validation still leaves that status.
		/// </summary>
		protected async Task Init(QueueMessage qm)
		{
			try
			{
				// When qm is null the assignment never happens, which is why the finally block
				// uses ?. on queueMessage.
				queueMessage = qm ?? throw new(localizer["QueueMessage object was null"]);
				if (queueMessage.IsSavedInDb)
				{
					queueMessage = await db.GetMessageById(queueMessage.CustomerId, queueMessage.id).ConfigureAwait(false)
							?? throw new(localizer["Queue message does not exist. Customer Id: {0}, Message Id: {1}", queueMessage.CustomerId, queueMessage.id]);
				}
				queueMessage.DebugMessages.Add(TimestampMessage($"Started BaseFunction->Init() for retryCount: {queueMessage.RetryCount}"));

				await db.SetMessageStatusToInProgressAsync(queueMessage).ConfigureAwait(false);
				// A non-null result means the message is invalid. It is kept in userError, and its
				// errors, joined by commas, become the text of the thrown exception.
				if ((userError = await db.ValidateMessageAsync(queueMessage, localizer).ConfigureAwait(false)) != null)
				{
					throw new Exception(String.Join(",", userError.Errors));
				}

				// Only messages that name a seller account get a token; for the rest authToken
				// keeps whatever value it had.
				if (!String.IsNullOrWhiteSpace(queueMessage.eBayUserId))
				{
					await CreateAuthTokenFromDbAsync().ConfigureAwait(false);
				}
			}
			finally
			{
				// Runs on success and on every throw above, so the debug trail always shows Init's
				// exit.
				queueMessage?.DebugMessages.Add(TimestampMessage($"Exiting BaseFunction->Init() for retryCount: {queueMessage.RetryCount}"));
			}
		}

		/// <summary>
		/// Throws a localized error when the message's eBay user id has no seller account for the
		/// customer.
		/// </summary>
		private async Task CreateAuthTokenFromDbAsync()
		{
			var account = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, queueMessage.eBayUserId).ConfigureAwait(false)
							?? throw new(localizer["Invalid eBay User Id {0}", queueMessage.eBayUserId]);
			await CreateAuthTokenFromAccount(account).ConfigureAwait(false);
		}

		/// <summary>
		/// The message's RunTimeEnvironment must be an exact RunTimeEnvironmentEnum member name, or
		/// Enum.Parse throws. The refresh step runs before the save step, so a newly refreshed
		/// token is what gets written back.
		/// </summary>
		protected async Task CreateAuthTokenFromAccount(eBaySellerAccount account)
		{
			RunTimeEnvironmentEnum runTimeEnvironment = Enum.Parse<RunTimeEnvironmentEnum>(queueMessage.RunTimeEnvironment);
			authToken = Helpers.GetAuthToken(account, runTimeEnvironment);

			await RefreshTokenIfNeeded().ConfigureAwait(false);
			await SaveTokenInDbIfRequired().ConfigureAwait(false);
		}

		/// <summary>
		/// Looks only at the refresh token's expiry. An expired access token still counts as valid
		/// here, because RefreshTokenIfNeeded can renew it.
		/// </summary>
		protected bool IsAuthTokenValid()
		{
			return (authToken != null && authToken.RefreshTokenExpiresAt > DateTime.UtcNow);
		}

		/// <summary>
		/// Does nothing when there is no token, or when the token lacks a user id or refresh token.
		/// Otherwise it checks, in order, the access token's remaining life, a newer token in the
		/// database, and the refresh token's expiry, and calls eBay only when all three fall
		/// through.
		/// </summary>
		internal async Task RefreshTokenIfNeeded()
		{
			if (authToken == null)
			{
				return;
			}
			if (!String.IsNullOrWhiteSpace(authToken.eBayUserId) && !String.IsNullOrWhiteSpace(authToken.RefreshToken))
			{
				// Keeps a ten-minute margin. With the access token expiring at 12:15 and the clock
				// at 12:00 it returns; at 12:06 it goes on to refresh.
				if (authToken.AccessTokenExpiresAt > DateTime.UtcNow.AddMinutes(10))
				{
					return;
				}

				// Another worker may already have refreshed this account; reusing its token avoids
				// a second eBay call.
				if (await TryGetUpdatedTokenFromDb().ConfigureAwait(false))
				{
					return;
				}

				// An expired refresh token cannot be renewed here, so the run fails with a
				// reauthorization message.
				if (authToken.RefreshTokenExpiresAt < DateTime.UtcNow)
				{
					queueMessage.DebugMessages.Add(TimestampMessage($"Account needs reauthorization."));
					throw new(localizer["Seller account: {0} needs reauthorization.", authToken.eBayUserId]);
				}

				RunTimeEnvironmentEnum runTimeEnvironment = Enum.Parse<RunTimeEnvironmentEnum>(queueMessage.RunTimeEnvironment);
				_log?.LogInformation("Initiating Token refresh from eBay");
				queueMessage.DebugMessages.Add(TimestampMessage($"Initiating Token refresh from eBay"));
				// The call's result is not used; the lines after it read the outcome from
				// authToken.Error, so the refresh reports back through the token object.
				await eBayApiServiceClient.RefreshAccessTokenAsync(queueMessage.CustomerId, authToken, apiCredentials, runTimeEnvironment).ConfigureAwait(false);

				// An error is emailed to support at most once per process, because of the static
				// flag.
				if (!string.IsNullOrWhiteSpace(authToken.Error) && !isErrorOccurredInRefreshingTokenEmailSentToSupport)
				{
					await UtilsType.SendAuthTokenRefreshedEmailToSupport(queueMessage, authToken, withSubscriptionExpiration: false, withTokenExpiration: false).ConfigureAwait(false);
					isErrorOccurredInRefreshingTokenEmailSentToSupport = true;
				}
				// Writes the refreshed token, or its error, back to the seller account.
				await SaveTokenInDbIfRequired().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Writes only when the token was refreshed or carries an error, and only when
		/// Helpers.IsAccountUpdatedFromAuthToken reports a change to the account. Returns true only
		/// after a successful save; a missing account, an unchanged account or a failed save gives
		/// false.
		/// </summary>
		private async Task<bool> UpdateSellerAccountTokenInfoIfRequired()
		{
			await tokenSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				if (authToken.IsAccessTokenRefreshed || !String.IsNullOrWhiteSpace(authToken.Error))
				{
					var ebayAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, authToken.eBayUserId).ConfigureAwait(false);
					if (ebayAccount == null)
					{
						queueMessage.DebugMessages.Add("eBayUserId: " + authToken.eBayUserId + " not found in db");
						return false;
					}
					if (Helpers.IsAccountUpdatedFromAuthToken(ebayAccount, authToken))
					{
						var result = await db.SaveeBaySellerAccount(queueMessage.CustomerId, ebayAccount).ConfigureAwait(false);
						if (result)
							queueMessage.DebugMessages.Add(TimestampMessage($"Token successfully updated in db"));
						else
							queueMessage.DebugMessages.Add(TimestampMessage($"Token failed to updated in db"));
						return result;
					}
				}
				queueMessage.DebugMessages.Add(TimestampMessage($"Token in db is latest"));
				return false;
			}
			finally
			{
				// Released in finally, so an exception from the database still frees the semaphore
				// for other instances.
				tokenSemaphore.Release();
			}
		}

		/// <summary>
		/// Catches every exception and records it in queueMessage.Errors. This lets callers,
		/// including the finally blocks of the response checks, go on after a failed token save.
		/// </summary>
		protected async Task SaveTokenInDbIfRequired()
		{
			try
			{
				await UpdateSellerAccountTokenInfoIfRequired().ConfigureAwait(false);
			}
			catch (Exception e)
			{
				queueMessage.Errors.Add(TimestampMessage($"Exception while updating token in Db: {e.Message}"));
			}
		}

		/// <summary>
		/// Takes the database token when the account's HardExpirationTime is later than the local
		/// access token's expiry. For example, a local expiry of 12:05 against a stored 14:00 makes
		/// it rebuild authToken from the account and return true. A missing account throws.
		/// </summary>
		private async Task<bool> TryGetUpdatedTokenFromDb()
		{
			bool tokenUpdatedFromDb = false;
			try
			{
				await tokenSemaphore.WaitAsync().ConfigureAwait(false);
				queueMessage.DebugMessages.Add(TimestampMessage($"Reading token from Db"));
				_log?.LogInformation("Getting token from db");
				queueMessage.DebugMessages.Add(TimestampMessage($"Getting token from db"));
				var ebayAccount = await db.GeteBaySellerAccountAsync(queueMessage.CustomerId, authToken.eBayUserId).ConfigureAwait(false)
							?? throw new(localizer["Seller account: {0} does not exist", authToken.eBayUserId]);

				if (ebayAccount.HardExpirationTime > authToken.AccessTokenExpiresAt)
				{
					_log?.LogInformation("Token was refreshed by someone else");
					queueMessage.DebugMessages.Add(TimestampMessage($"Updated token found in db"));
					RunTimeEnvironmentEnum environment = Enum.Parse<RunTimeEnvironmentEnum>(queueMessage.RunTimeEnvironment);
					authToken = Helpers.GetAuthToken(ebayAccount, environment);
					tokenUpdatedFromDb = true;
				}
			}
			finally
			{
				tokenSemaphore.Release();
			}
			return tokenUpdatedFromDb;
		}

		/// <summary>
		/// Sends a copy of the current message with the next page number. A null PageNumber stays
		/// null in the copy, because adding 1 to a null int? gives null.
		/// </summary>
		public async Task InsertNextPageMessage()
		{
			if (queueMessage == null)
			{
				return;
			}
			QueueMessage newMessage = db.DuplicateQueueMessage(queueMessage);
			newMessage.PageNumber = queueMessage.PageNumber + 1;
			queueMessage.DebugMessages.Add($"Inserting next page message. For Page #: {newMessage.PageNumber}");
			await db.SaveAndSendMessage(newMessage).ConfigureAwait(false);
		}

		/// <summary>
		/// Fans out from page one only: a null page number is first written back as 1, and any
		/// other page returns at once. With uptoPageNumber 4, pages 2, 3 and 4 are queued; with 1
		/// or less, nothing is queued.
		/// </summary>
		public async Task InsertNextPagesMessage(int uptoPageNumber)
		{
			if (queueMessage == null)
			{
				return;
			}
			queueMessage.PageNumber ??= 1;
			if (queueMessage.PageNumber != 1)
				return;

			for (int pagenum = 2; pagenum <= uptoPageNumber; pagenum++)
			{
				QueueMessage newMessage = db.DuplicateQueueMessage(queueMessage);
				newMessage.PageNumber = pagenum;
				queueMessage.DebugMessages.Add($"Inserting next page message. For Page #: {newMessage.PageNumber}");
				await db.SaveAndSendMessage(newMessage).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Re-sends the same message object with RetryCount raised by one. Unlike ReinsertMessage,
		/// there is no retry cap here.
		/// </summary>
		public async Task InsertSamePageMessage()
		{
			if (queueMessage == null)
			{
				return;
			}
			queueMessage.RetryCount++;
			await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
		}

		protected async Task InsertMessage_ImportBestOffersForItemAsync(Listing listing)
		{
			// Don't fetch offers if the item has no current open offers OR No offers have been made on the item.
			if (listing.BestOfferCount is > 0 && listing.BidCount is null or 0)
			{
				// The child keeps the parent id, seller, site and saved/new/user-initiated flags
				// of the current message, with the subscription check turned off.
				var newMessage = new QueueMessage(customerId: queueMessage.CustomerId,
												  runTimeEnvironment: queueMessage.RunTimeEnvironment,
												  messageType: MessageTypeEnum.ImportBestOffersForItem)
				{
					ParentMessageId = queueMessage.id,
					eBayUserId = queueMessage.eBayUserId,
					eBayItemId = listing.eBayItemId,
					Site = listing.Site,
					IsSavedInDb = queueMessage.IsSavedInDb,
					IsNewAccount = queueMessage.IsNewAccount,
					IsUserInitiated = queueMessage.IsUserInitiated,
					CheckForValidSubscription = false
				};

				await db.SaveAndSendMessage(newMessage).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Queues a member-message import only for listings that have unanswered questions and are
		/// still active.
		/// </summary>
		protected async Task InsertMessage_ImportMemberMessagesForItem(Listing listing)
		{
			// If Listing has any unanswered questions, insert "ImportMemberMessagesForItem" message.

			if (listing.HasUnansweredQuestions)
			{
				// Listing status is stored as text, so it is compared with the enum member's name.
				if (listing.ListingStatus == ListingStatusCodeType.Active.ToString())
				{
					var newMessage = new QueueMessage(customerId: queueMessage.CustomerId,
													  runTimeEnvironment: queueMessage.RunTimeEnvironment,
													  messageType: MessageTypeEnum.ImportMemberMessagesForItem)
					{
						ParentMessageId = queueMessage.id,
						eBayUserId = listing.eBayUserId,
						eBayItemId = listing.eBayItemId,
						IsSavedInDb = queueMessage.IsSavedInDb,
						IsUserInitiated = queueMessage.IsInInitialSetup,
						CheckForValidSubscription = false
					};

					await db.SaveAndSendMessage(newMessage).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// The environment comes from the customer id rather than from queueMessage, so this works
		/// without an Init-ed message.
		/// </summary>
		protected Task InsertMessage_RefreshFeedbackLeft(string customerId, string eBayUserId, string parentMessageId = null)
		{
			var environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
			var newMessage = new QueueMessage(
					customerId: customerId,
					runTimeEnvironment: $"{environment}",
					messageType: MessageTypeEnum.RefreshFeedbackLeftByUser)
			{
				ParentMessageId = parentMessageId,
				eBayUserId = eBayUserId,
				IsUserInitiated = false,
				CheckForValidSubscription = false
			};

			// Returns the save task without awaiting it, so the caller decides when the message is
			// sent.
			return db.SaveAndSendMessage(newMessage);
		}

		protected Task InsertMessage_RefreshFeedbackReceived(string customerId, string eBayUserId, string parentMessageId = null)
		{
			var environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId);
			var newMessage = new QueueMessage(
					customerId: customerId,
					runTimeEnvironment: $"{environment}",
					messageType: MessageTypeEnum.RefreshFeedbackReceivedByUser)
			{
				ParentMessageId = parentMessageId,
				eBayUserId = eBayUserId,
				IsUserInitiated = false,
				CheckForValidSubscription = false
			};

			return db.SaveAndSendMessage(newMessage);
		}

		/// <summary>
		/// Adds a UTC time to the second and the managed thread id in front of the text, so debug
		/// notes from concurrent work can be told apart.
		/// </summary>
		protected static string TimestampMessage(string message)
		{
			message = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC, Thread Id: {Environment.CurrentManagedThreadId}, {message}";
			return message;
		}

		/// <summary>
		/// Uses the queueMessage parameter, not the field. A copy is sent with RetryCount raised
		/// only while the count is below 5: a count of 4 sends a copy with 5, and a count of 5
		/// sends nothing.
		/// </summary>
		protected async Task ReinsertMessage(QueueMessage queueMessage)
		{
			if (queueMessage.RetryCount < 5)
			{
				QueueMessage newMessage = db.DuplicateQueueMessage(queueMessage);
				newMessage.RetryCount++;
				await db.SaveAndSendMessage(newMessage).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Records the absolute request URL in the message's ApiCalls; a null response or URI adds
		/// nothing.
		/// </summary>
		protected static void AddApiCallUrl(QueueMessage queueMessage, TradingApiResponse apiResponse)
		{
			if (apiResponse != null && apiResponse.ResponseUri != null)
			{
				queueMessage.ApiCalls.Add(apiResponse.ResponseUri.AbsoluteUri);
			}
		}

		protected static void AddApiCallUrl(QueueMessage queueMessage, ProductMetadataSvcApiResponse apiResponse)
		{
			if (apiResponse != null && apiResponse.ResponseUri != null)
			{
				queueMessage.ApiCalls.Add(apiResponse.ResponseUri.AbsoluteUri);
			}
		}

		/// <summary>
		/// Support customer ids skip the subscription check; every other customer needs an active
		/// subscription. Only accounts with a non-blank auth token are kept, and customers left
		/// with no such account are omitted from the result.
		/// </summary>
		private async Task<Dictionary<string, List<eBaySellerAccount>>> GetListOfCustomersToProcessAsync()
		{
			var customers = await db.GetAllUniqueCustomerIds().ConfigureAwait(false);
			Dictionary<string, List<eBaySellerAccount>> accountsToProcessByCustomerId = new Dictionary<string, List<eBaySellerAccount>>();

			foreach (var customerId in customers)
			{
				if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
				{
					if (!await db.HasAnActiveSubscriptionAsync(customerId, true).ConfigureAwait(false))
					{
						continue;
					}
				}

				var ebayAccountsForCustomer = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
				if (ebayAccountsForCustomer is not null && ebayAccountsForCustomer.Count > 0)
				{
					var list = new List<eBaySellerAccount>();
					foreach (var ebayAccount in ebayAccountsForCustomer)
					{
						if (!String.IsNullOrWhiteSpace(ebayAccount.eBayAuthToken))
						{
							list.Add(ebayAccount);
						}
					}
					if (list.Count > 0)
					{
						accountsToProcessByCustomerId.Add(customerId, list);
					}
				}
			}
			return accountsToProcessByCustomerId;
		}

		/// <summary>
		/// Without a desktop context it scans all customers with the filters above. With a context
		/// it returns just that customer, with all of its accounts unfiltered, and that list may be
		/// null.
		/// </summary>
		protected async Task<Dictionary<string, List<eBaySellerAccount>>> GetAllUniqueCustomerIdsAsync(DesktopContext context)
		{
			return context is null
				? await GetListOfCustomersToProcessAsync().ConfigureAwait(false)
				: new Dictionary<string, List<eBaySellerAccount>>()
				{
					{ context.CustomerId, await db.GetAlleBaySellerAccounts(context.CustomerId).ConfigureAwait(false) }
				};
		}

		/// <summary>
		/// Returns false and sets userError on a null response, or on a failed response whose first
		/// error code is not ignored. Only Errors[0] is checked: with "X" ignored and the first
		/// error code "X", it returns true even if later errors differ.
		/// </summary>
		protected async Task<bool> ProcessApiResponse(TradingApiResponse apiResponse, params string[] ignoreErrorCodes)
		{
			try
			{
				if (apiResponse.Response == null)
				{
					userError = UtilsType.CreateUserError(queueMessage, new List<string>() { apiResponse.ErrorMessage ?? "Null response from eBay" });
					return false;
				}
				else if (!eBayAPIManagerType.IsSuccessful(apiResponse.Response))
				{
					// Headers are inserted at index 0 so each list opens with its label ahead of
					// eBay's messages.
					var errorMsgs = eBayAPIManagerType.GetAllMessages(apiResponse.Response, true);
					errorMsgs.Insert(0, "Errors reported by eBay:");
					var warningMsgs = eBayAPIManagerType.GetAllMessages(apiResponse.Response, false);
					warningMsgs.Insert(0, "Warnings reported by eBay:");

					if (ignoreErrorCodes != null && ignoreErrorCodes.Length != 0)
					{
						if (!ignoreErrorCodes.Contains(apiResponse.Response.Errors[0].ErrorCode))
						{
							userError = UtilsType.CreateUserError(queueMessage, errorMsgs);
							userError.Warnings = warningMsgs;
							return false;
						}
					}
					else
					{
						userError = UtilsType.CreateUserError(queueMessage, errorMsgs);
						userError.Warnings = warningMsgs;
						return false;
					}
				}
			}
			finally
			{
				// Runs on every outcome, including exceptions, so token changes are saved and the
				// call URL is logged even for failed calls.
				await SaveTokenInDbIfRequired().ConfigureAwait(false);
				AddApiCallUrl(queueMessage, apiResponse);
			}
			return true;
		}

		/// <summary>
		/// Differs from ProcessApiResponse in three ways. A null response throws eBayAPIException
		/// instead of setting userError. A failure returns every error code from the response. A
		/// failure whose first code is ignored returns true with an empty list, and the collected
		/// codes are dropped.
		/// </summary>
		protected async Task<(bool success, List<string> errorCodes)> ProcessApiResponseReturningAllErrorCodes(TradingApiResponse apiResponse, params string[] ignoreErrorCodes)
		{
			List<string> allErrorCodes = new List<string>();
			try
			{
				if (apiResponse.Response == null)
				{
					throw new eBayAPIException(apiResponse.ErrorMessage ?? "No response from eBay");
				}
				if (!eBayAPIManagerType.IsSuccessful(apiResponse.Response))
				{
					allErrorCodes = new(apiResponse.Response.Errors.Select(e => e.ErrorCode));
					if (ignoreErrorCodes != null && ignoreErrorCodes.Length != 0)
					{
						if (!ignoreErrorCodes.Contains(apiResponse.Response.Errors[0].ErrorCode))
						{
							userError = UtilsType.CreateUserError(queueMessage, eBayAPIManagerType.GetAllMessages(apiResponse.Response, true));
							userError.Warnings = eBayAPIManagerType.GetAllMessages(apiResponse.Response, false);
							return (false, allErrorCodes);
						}
					}
					else
					{
						userError = UtilsType.CreateUserError(queueMessage, eBayAPIManagerType.GetAllMessages(apiResponse.Response, true));
						userError.Warnings = eBayAPIManagerType.GetAllMessages(apiResponse.Response, false);
						return (false, allErrorCodes);
					}
				}
			}
			finally
			{
				await SaveTokenInDbIfRequired().ConfigureAwait(false);
				AddApiCallUrl(queueMessage, apiResponse);
			}
			return (true, new List<string>());

		}

		/// <summary>
		/// Reads the same sets as IsFunctionDisabledForCustomerId, so an id disabled through either
		/// method matches both.
		/// </summary>
		protected bool IsFunctionDisabledForeBayUserId(string messageTypeName, string eBayUserId)
		{
			return functionDisabledForeBayUserIds.ContainsKey(messageTypeName) && functionDisabledForeBayUserIds[messageTypeName].Contains(eBayUserId);
		}

		protected bool IsFunctionDisabledForCustomerId(string messageTypeName, string customerId)
		{
			return functionDisabledForeBayUserIds.ContainsKey(messageTypeName) && functionDisabledForeBayUserIds[messageTypeName].Contains(customerId);
		}

		/// <summary>
		/// Creates the set on first use; disabling an id twice leaves one entry, because
		/// HashSet.Add ignores duplicates.
		/// </summary>
		protected void DisableFunctionForeBayUserId(string messageTypeName, string eBayUserId)
		{
			if (!functionDisabledForeBayUserIds.ContainsKey(messageTypeName))
			{
				functionDisabledForeBayUserIds.Add(messageTypeName, new());
			}
			functionDisabledForeBayUserIds[messageTypeName].Add(eBayUserId);
			_log?.LogInformation("{function} disabled for eBayUserId: {eBayUserId}", messageTypeName, eBayUserId);
		}

		protected void DisableFunctionForCustomerId(string messageTypeName, string customerId)
		{
			if (!functionDisabledForeBayUserIds.ContainsKey(messageTypeName))
			{
				functionDisabledForeBayUserIds.Add(messageTypeName, new());
			}
			functionDisabledForeBayUserIds[messageTypeName].Add(customerId);
			_log?.LogInformation("{function} disabled for CustomerId: {customerId}", messageTypeName, customerId);
		}

		/// <summary>
		/// T needs a public parameterless constructor, or Activator.CreateInstance&lt;T&gt; throws.
		/// The message goes to whatever recipients are registered for ISupportsEnableDisable on the
		/// default WeakReferenceMessenger.
		/// </summary>
		protected void SendMessageToDisableFunction<T>(string customerId, string eBayUserId)
			where T : ISupportsEnableDisable
		{
			var isd = Activator.CreateInstance<T>();
			isd.CustomerId = customerId;
			isd.eBayUserId = eBayUserId;
			isd.ToDisable = true;
			WeakReferenceMessenger.Default.Send<ISupportsEnableDisable>(isd);
		}

		protected void SendMessageToEnableFunction<T>(string customerId, string eBayUserId)
			where T : ISupportsEnableDisable
		{
			var isd = Activator.CreateInstance<T>();
			isd.CustomerId = customerId;
			isd.eBayUserId = eBayUserId;
			isd.ToDisable = false;
			WeakReferenceMessenger.Default.Send<ISupportsEnableDisable>(isd);
		}

		/// <summary>
		/// The key is the runtime class name of the message, so a message of a class named Foo
		/// affects the "Foo" set. Enabling creates an empty set if needed and removes the id;
		/// removing an absent id is a no-op.
		/// </summary>
		protected void EnableDisableFunction(ISupportsEnableDisable message)
		{
			string messageTypeName = message.GetType().Name;
			if (message.ToDisable)
			{
				if (!functionDisabledForeBayUserIds.ContainsKey(messageTypeName))
				{
					functionDisabledForeBayUserIds.Add(messageTypeName, new());
				}
				functionDisabledForeBayUserIds[messageTypeName].Add(message.eBayUserId);
				_log?.LogInformation("{function} disabled for eBayUserId: {eBayUserId}", messageTypeName, message.eBayUserId);
			}
			else
			{
				if (!functionDisabledForeBayUserIds.ContainsKey(messageTypeName))
				{
					functionDisabledForeBayUserIds.Add(messageTypeName, new());
				}
				functionDisabledForeBayUserIds[messageTypeName].Remove(message.eBayUserId);
				_log?.LogInformation("{function} re-enabled for eBayUserId: {eBayUserId}", messageTypeName, message.eBayUserId);
			}
		}

		/// <summary>
		/// Keeps the raw Service Bus message for SvcBusReceivedMessage, then decodes the body as
		/// UTF-8 text and hands it to the virtual RunAsync(string).
		/// </summary>
		public Task RunAsync(ServiceBusReceivedMessage message)
		{
			_svcBusReceivedMessage = message;
			string body = message.Body.ToString();
			return RunAsync(body);
		}

		/// <summary>
		/// The local _log hides the field, so this returns a cached or new logger but never assigns
		/// the _log field.
		/// </summary>
		protected ILogger GetLogger<T>()
		{
			if (!_loggerMap.TryGetValue(typeof(T), out ILogger? _log))
			{
				_log = loggerFactory.CreateLogger<T>();
				_loggerMap.Add(typeof(T), _log);
			}
			return _log;
		}

		/// <summary>
		/// Returns true when there are no local transactions for the order, when their count
		/// differs from the order's transaction count (2 local against 3 remote gives true), or
		/// when the order's checkout modified time or created time, if eBay supplied it, differs
		/// from the first local transaction's value.
		/// </summary>
		private async Task<bool> IsOrderMissingOrModified(string customerId, OrderType order)
		{
			List<Transaction> localTransactions = await db.GetAllTransactionsByOrderIdAsync(customerId, order.OrderID).ConfigureAwait(false);
			bool transactionsNeedUpdate = false;
			if (localTransactions != null && localTransactions.Count > 0)
			{
				if (localTransactions.Count != order.TransactionArray.Length)
				{
					transactionsNeedUpdate = true;
				}
				else
				{
					DateTime? localLastModifiedTime = localTransactions[0].CheckoutStatus_LastModifiedTime;
					DateTime? localCreatedTime = localTransactions[0].CreatedTime;
					DateTime remoteModifiedTime;
					DateTime remoteCreatedTime;
					if (order.CheckoutStatus != null && order.CheckoutStatus.LastModifiedTimeSpecified)
					{
						remoteModifiedTime = order.CheckoutStatus.LastModifiedTime;
						DateTime.SpecifyKind(remoteModifiedTime, DateTimeKind.Utc);
						if (remoteModifiedTime != localLastModifiedTime)
						{
							transactionsNeedUpdate = true;
						}
					}
					if (order.CreatedTimeSpecified)
					{
						remoteCreatedTime = order.CreatedTime;
						DateTime.SpecifyKind(remoteCreatedTime, DateTimeKind.Utc);
						if (remoteCreatedTime != localCreatedTime)
						{
							transactionsNeedUpdate = true;
						}
					}
				}
			}
			else
			{
				transactionsNeedUpdate = true;
			}
			return transactionsNeedUpdate;
		}

		/// <summary>
		/// For each order with an id, optionally skipped when unchanged, it builds transactions
		/// through SalesManager, stamps them with the response timestamp and saves them
		/// concurrently. After all saves for that order finish, each saved transaction is reloaded
		/// and offered to the automatic feedback rules.
		/// </summary>
		protected async Task SaveOrdersInDb(string customerId, GetOrdersResponseType getOrdersResponse, bool saveOnlyIfMissingOrModified, string parentMessageId = null)
		{
			HashSet<DateTime> uniqueTransactionDates = new HashSet<DateTime>();
			var helper = new global::DordaNix.Library.DataAccess.Helpers(db, localizer, apiCredentials);
			var salesMgr = new SalesManager(db, localizer, apiCredentials);
			var automaticFeedbackRuleResponse = await helper.GetFeedbackAutomationRuleSettingsAsync(customerId).ConfigureAwait(false);
			if (getOrdersResponse.OrderArray != null)
			{
				if (getOrdersResponse.OrderArray.Order != null)
				{
					List<Task<bool>> saveTasks = new List<Task<bool>>();
					List<string> savedOrderLineItemIds = new List<string>();
					foreach (var order in getOrdersResponse.OrderArray.Order)
					{
						if (!String.IsNullOrWhiteSpace(order.OrderID))
						{
							if (saveOnlyIfMissingOrModified)
							{
								if (!await IsOrderMissingOrModified(customerId, order).ConfigureAwait(false))
								{
									continue;
								}
							}
							if (order.TransactionArray != null)
							{
								// The task and id lists are reused across orders, so they are
								// cleared to hold only this order's items.
								saveTasks.Clear();
								savedOrderLineItemIds.Clear();
								foreach (var t in order.TransactionArray)
								{
									var transaction = await salesMgr.CreateTransactionAsync(customerId, order, t).ConfigureAwait(false);
									if (transaction != null)
									{
										transaction.DateLastRefreshed = getOrdersResponse.Timestamp;
										if (!uniqueTransactionDates.Contains(transaction.CreatedDate))
										{
											uniqueTransactionDates.Add(transaction.CreatedDate);
										}
										var saveTask = db.SaveTransaction(customerId, transaction);
										saveTasks.Add(saveTask);
										savedOrderLineItemIds.Add(transaction.OrderLineItemId);

									}
								}
								// Feedback must not run before the saves complete, because it
								// reloads the transactions from the database.
								await Task.WhenAll(saveTasks).ConfigureAwait(false);
								foreach (var orderLineItemId in savedOrderLineItemIds)
								{
									// A failure for one line item is swallowed, so the rest of the
									// order's items still get their feedback check.
									try
									{
										var transaction = await db.GetTransactionByOrderLineItemIdAsync(customerId, orderLineItemId);
										if (transaction != null)
										{
											await salesMgr.InsertLeaveAutomaticFeedbackIfNeededAsync(transaction, automaticFeedbackRuleResponse, parentMessageId).ConfigureAwait(false);
										}
									}
									catch
									{
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// With a desktop context it uses the first seller account that does not need
		/// reauthorization, and throws InvalidInputDataException when every account does or none
		/// exist. Without a context it returns a fixed customer id and eBay user id pair.
		/// </summary>
		protected async Task<(string customerId, string userId)> DetermineUserIdToUseForeBaySpecificApiCall(DesktopContext context)
		{
			if (context != null)
			{
				var sa = (await db.GetAlleBaySellerAccountUserIds(context.CustomerId).ConfigureAwait(false)).FirstOrDefault(a => !a.NeedsReAuth);
				if (sa != null)
				{
					return (context.CustomerId, sa.UserId);
				}
				throw new InvalidInputDataException($"No useable eBay account found");
			}
			return ("72139704", "sample_seller_account");
		}

		/// <summary>
		/// Queues one RefreshItemConditionPolicies message per eBay site, skipping the five sites
		/// in the ignore list. With a context, only sites the customer has configured are used, and
		/// it returns early when none are configured; without a context, every remaining site is
		/// used. All sends run concurrently and are awaited together.
		/// </summary>
		protected async Task InsertMessage_RefreshItemCondtionPolicyForAllSites(DesktopContext context)
		{
			List<string> sitesToIgnore = new List<string>(5)
			{
				SiteCodeType.China.ToString(),
				SiteCodeType.CustomCode.ToString(),
				SiteCodeType.Sweden.ToString(),
				SiteCodeType.Taiwan.ToString(),
				SiteCodeType.Russia.ToString()
			};
			string[] arrOfSitesConfigured = Array.Empty<string>();
			if (context != null)
			{
				string[] a = await db.GetAlleBaySitesConfiguredAsArrayAsync(context.CustomerId).ConfigureAwait(false);
				arrOfSitesConfigured = a ?? Array.Empty<string>();
				if (arrOfSitesConfigured.Length == 0)
				{
					return;
				}
			}
			var (ci, ui) = await DetermineUserIdToUseForeBaySpecificApiCall(context).ConfigureAwait(false);
			var environment = UtilsType.DetermineRunTimeEnvironmentForCustomer(ci);
			List<Task> tasksList = new List<Task>();
			foreach (var name in Enum.GetNames(typeof(SiteCodeType)))
			{
				if (!sitesToIgnore.Contains(name))
				{
					if (context == null || arrOfSitesConfigured.Contains(name))
					{
                        var newMessage = new QueueMessage(
						    customerId: ci,
						    runTimeEnvironment: $"{environment}",
						    messageType: MessageTypeEnum.RefreshItemConditionPolicies)
						{
							Site = name,
							eBayUserId = ui,
							CheckForValidSubscription = false,
							IsSavedInDb = IsDesktop,
							IsUserInitiated = false,
							IsInInitialSetup = context?.IsInInitialSetup ?? false
						};

                        tasksList.Add(db.SaveAndSendMessage(newMessage));
						_log?.LogInformation("Successfully inserted Q entry - RefreshItemConditionPolicies({site})", name);
					}
				}
			}
			await Task.WhenAll(tasksList).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns a CodingError once retries are exhausted; otherwise it returns null after the
		/// message has been queued again.
		/// </summary>
		internal async Task<CodingError?> HandleException(QueueMessage queueMessage, Exception ex)
		{
			CodingError? ce = await RequeueMessage(queueMessage, ex).ConfigureAwait(false);

			return ce;
		}

		/// <summary>
		/// Waits one second, then records the exception, with status and substatus codes for Cosmos
		/// errors. At RetryCount 5 or more it builds a CodingError and does not resend. Below that
		/// it raises the count, sets the status to Queued and sends the same object again: a count
		/// of 2 is sent with 3.
		/// </summary>
		private async Task<CodingError?> RequeueMessage(QueueMessage queueMessage, Exception ex)
		{
			await Task.Delay(1000).ConfigureAwait(false);
			if (ex is CosmosException cosmosException)
			{
					queueMessage.DebugMessages.Add($"RetryCount: {queueMessage.RetryCount}, Exception: {cosmosException.Message}, StatusCode: {cosmosException.StatusCode}, SubStatusCode: {cosmosException.SubStatusCode}");
			}
			else
			{
				queueMessage.DebugMessages.Add($"RetryCount: {queueMessage.RetryCount}, Exception: {ex.Message}");
			}
			if (queueMessage.RetryCount >= 5)
			{
				return UtilsType.CreateCodingError(queueMessage, ex);
			}
			queueMessage.RetryCount++;
			queueMessage.Status = ProcessingStatusEnum.Queued.ToString();
			await db.SaveAndSendMessage(queueMessage).ConfigureAwait(false);
			return null;
		}

		protected string GetTrialPeriodLimitExceededMessage()
		{
			// The limit is put into the text before lookup, so the localizer key is the finished
			// sentence.
			string msg = $"During trial period, you can only operate on a maximum of {10} listings at a time";
			return localizer[msg];
		}
		/// <summary>
		/// Saves one eBay item as a listing for the current customer. Blank configured sites are
		/// ignored. With saveOnlyIfNotExists, an item already stored by its item id is left alone.
		/// </summary>
		protected async Task SaveItemInDbFromeBaysResponse(ItemType itemType, DateTime? apiResponseTimestamp, bool saveOnlyIfNotExists)
		{
			if (queueMessage == null)
			{
				return;
			}
			var sites = await db.GetAlleBaySitesConfiguredAsArrayAsync(queueMessage.CustomerId).ConfigureAwait(false);
			List<string> sitesConfigured = new List<string>();
			if (sites != null)
			{
				foreach (var site in sites)
				{
					if (!String.IsNullOrWhiteSpace(site))
					{
						sitesConfigured.Add(site);
					}
				}
			}
			if (saveOnlyIfNotExists)
			{
				var existingListing = await db.GetListingByIdAsync(queueMessage.CustomerId, 0, false, itemType.ItemID, null, null, true).ConfigureAwait(false);
				if (existingListing != null)
				{
					return;
				}
			}
			var listing = await lm.CreateListingFromItem(queueMessage.CustomerId, itemType, apiResponseTimestamp).ConfigureAwait(false);
			if (listing != null)
			{
				// For a new account, an unknown site is added to the customer's configuration and
				// the listing is marked as part of the initial import. Otherwise a listing on a
				// blank or unconfigured site is deleted and processing stops.
				if (queueMessage.IsNewAccount)
				{
					if (!String.IsNullOrWhiteSpace(listing.Site) && !sitesConfigured.Contains(listing.Site))
					{
						sitesConfigured.Add(listing.Site);
						await db.AddSiteIfMissing(queueMessage.CustomerId, listing.Site).ConfigureAwait(false);
					}
					listing.CreationMode = ListingCreationMode.InitialImportFromeBay;
				}
				else
				{
					if (String.IsNullOrWhiteSpace(listing.Site) || !sitesConfigured.Contains(listing.Site))
					{
						await db.DeleteListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
						return;
					}
					listing.CreationMode = ListingCreationMode.ImportedFromeBay;
				}
				_log?.LogInformation("Saving listing eBayItemId:{listing.eBayItemId}, listing Id: {listing.ListingId} in db.", listing.eBayItemId, listing.ListingId);
				var result = await db.SaveListingAsync(queueMessage.CustomerId, listing).ConfigureAwait(false);
				if (!result)
				{
					// A failed save stops before compatibilities, best offers and member messages
					// are queued, and it leaves queueMessage.Errors as they are.
					return;
				}
				_log?.LogInformation("Successfully saved listing eBayItemId:{listing.eBayItemId}, listing Id: {listing.ListingId} in db.", listing.eBayItemId, listing.ListingId);

				await InsertMessage_ImportBestOffersForItemAsync(listing).ConfigureAwait(false);
			}
			else
			{
				// A null listing from the builder is treated as nothing to save, and errors
				// collected so far are cleared.
				queueMessage.Errors.Clear();
				return;
			}

			List<ListingCompatibility> compatibilities = ListingManager.CreateListingCompatibilitiesFromItem(itemType, listing);
			if (compatibilities.Count > 0)
			{
				List<Task<bool>> saveTasks = new List<Task<bool>>();
				foreach (var comp in compatibilities)
				{
					// Each compatibility gets the saved listing's id before the concurrent saves
					// start.
					comp.ListingId = listing.ListingId;
					var task = db.SaveListingCompatibilityAsync(queueMessage.CustomerId, comp);
					saveTasks.Add(task);
				}
				await Task.WhenAll(saveTasks).ConfigureAwait(false);
			}

			await InsertMessage_ImportMemberMessagesForItem(listing).ConfigureAwait(false);

			// Reaching the end means the item was handled, so errors collected during this item
			// are cleared.
			queueMessage.Errors.Clear();
		}
	}
}
