/*
 * Manages customer accounts and their subscriptions: profile updates for online and desktop
 * customers, queued refresh jobs, Stripe trial ending, cancellation and sync, bulk e-mail queueing
 * and login tokens. Most public methods load a customer from the database, check or change it,
 * then save it. Support staff are recognised only by their caller id being a key of
 * SharedNonUIConstants.CustomerIdsOfSupport, which lets them act on another customer's id.
 * UpdateCustomerBasedOnSubscriptionDataAsync resolves the owning account, reloads its PayPal and
 * Stripe subscription records and usage counts, and then SetQuotosAndFeaturesAvailableAsync fills
 * in the quotas and feature list on that same Customer object before it is saved.
 */
using ExcelDataReader;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QRCoder;
using ShopifySharp;
using Stripe;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Types;
using System.Data;
using System.Threading.Tasks;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Customer = DordaNix.Library.DataAccess.Models.Customer;

namespace DordaNix.Library.Api.SharedServices;

public partial class WLSharedApiServices
{
    #region Customer

    public async Task<UpdateCustomerResponse> UpdateCustomerAsync(string customerId, UpdateCustomerRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        // A support user may name another customer to edit. The support check runs against the
        // caller's id before customerId is replaced, so the permission always belongs to the
        // caller and not to the target account.
        if (!string.IsNullOrWhiteSpace(request.CustomerIdToUpdate))
        {
            if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
            {
                throw new InsufficientPermissionException("Unauthorized access");
            }

            customerId = request.CustomerIdToUpdate;
        }

        var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
        var model = customer ?? throw new NotFoundException(localizer["CustomerNotFound", customerId].Value);

        // The current address is captured before UpdateModelFromRequest overwrites it. This lets
        // the validator tell a changed e-mail, which needs a uniqueness check, from an unchanged
        // one.
        var currEmailAddress = model.EmailAddress;
        UpdateModelFromRequest(model, request);

        // Validation runs after the model has been changed in memory but before anything is saved.
        // An invalid request therefore throws with the database untouched, and the message carries
        // the validation result text.
        var validator = new UpdateCustomerValidator(localizer, db, request, currEmailAddress);
        var results = await validator.ValidateAsync(request);

        if (!results.IsValid)
        {
            throw new InvalidInputDataException($"{results}");
        }

        var success = await db.SaveCustomerAsync(model).ConfigureAwait(false);

        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorUpdating", "customer", model.CustomerId].Value);
        }

        // The response is copied from the saved model, not from the request, so it reflects the
        // stored state.
        return model.CreateTargetFromSource<UpdateCustomerResponse, Customer>();
    }

    public async Task<UpdateCustomerResponse> UpdateDesktopCustomerAsync(string customerId, UpdateCustomerRequest request)
    {
        if (string.IsNullOrWhiteSpace(customerId))
        {
            throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
        }

        if (!string.IsNullOrWhiteSpace(request.CustomerIdToUpdate))
        {
            if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
            {
                throw new InsufficientPermissionException("Unauthorized access");
            }

            customerId = request.CustomerIdToUpdate;
        }

        // Desktop customers are loaded through a separate lookup and checked field by field below,
        // rather than with UpdateCustomerValidator.
        var customer = await GetDesktopCustomerByIdAsync(customerId, null).ConfigureAwait(false);
        var model = customer ?? throw new NotFoundException(localizer["CustomerNotFound", customerId].Value);

        var currEmailAddress = model.EmailAddress;

        UpdateModelFromRequest(model, request);

        if (string.IsNullOrWhiteSpace(request.FirstName))
        {
            throw new InvalidInputDataException(localizer["FirstNameIsRequired"].Value);
        }

        if (string.IsNullOrWhiteSpace(request.LastName))
        {
            throw new InvalidInputDataException(localizer["LastNameIsRequired"].Value);
        }

        if (string.IsNullOrWhiteSpace(request.TelephoneNumber))
        {
            throw new InvalidInputDataException(localizer["TelephoneNumberIsRequired"].Value);
        }

        if (string.IsNullOrWhiteSpace(request.EmailAddress))
        {
            throw new InvalidInputDataException(localizer["EmailAddressIsRequired"].Value);
        }

        // The uniqueness lookup runs only when the address actually changes. Otherwise a customer
        // saving an unchanged e-mail would find their own record and be rejected.
        if (request.EmailAddress != currEmailAddress)
        {
            if (await db.GetDesktopCustomerByEmailAddressAsync(request.EmailAddress) != null)
            {
                throw new InvalidInputDataException(localizer["EmailAddressIsAlreadyInUse"].Value);
            }
        }

        var success = await db.SaveCustomerAsync(model).ConfigureAwait(false);

        if (!success)
        {
            throw new SaveToDbException(localizer["ErrorUpdating", "DesktopCustomer", model.CustomerId].Value);
        }

        // After the main save, the id is converted with GetOldCustomerIdFromNewCustomerId and the
        // record is written again to the MySQL store. The model's CustomerId stays converted, so
        // the response returned below carries the converted id.
        model.CustomerId = UtilsType.GetOldCustomerIdFromNewCustomerId(model.CustomerId);
        await mySqldb.SaveCustomerAsync(model).ConfigureAwait(false);

        return model.CreateTargetFromSource<UpdateCustomerResponse, Customer>();
    }

    public async Task<QueueMessage> RefreshUserPreferences(string customerId, string runTimeEnvironment, string activityLogId)
    {
        // Each Refresh method only queues work and does not do it. It builds a QueueMessage of one
        // type, saves and sends it, and returns it so the caller can follow it by ActivityLogId.
        // CheckForValidSubscription is false on these refresh messages.
        var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshUserPreferencesForCustomer)
        {
            ActivityLogId = activityLogId,
            CheckForValidSubscription = false
        };

        await db.SaveAndSendMessage(qm).ConfigureAwait(false);

        return qm;
    }

    public async Task<QueueMessage> RefreshStore(string customerId, string runTimeEnvironment, string activityLogId)
    {
        var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshStoreForCustomer)
        {
            ActivityLogId = activityLogId,
            CheckForValidSubscription = false
        };

        await db.SaveAndSendMessage(qm).ConfigureAwait(false);

        return qm;
    }

    public async Task<QueueMessage> RefreshFeedbackLeftByUser(string customerId, string eBayUserId, string runTimeEnvironment, string activityLogId)
    {
        // The eBay user id travels on the message so the queued job knows which seller's feedback
        // to fetch.
        var qm = new QueueMessage(customerId, runTimeEnvironment, MessageTypeEnum.RefreshFeedbackLeftByUser)
        {
            ActivityLogId = activityLogId,
            eBayUserId = eBayUserId,
            CheckForValidSubscription = false
        };

        await db.SaveAndSendMessage(qm).ConfigureAwait(false);

        return qm;
    }

    public async Task<QueueMessage> RefreshFeedbackReceivedByUser(string customerId, string eBayUserId, string runTimeEnvironment, string activityLogId)
    {
        var qm = new QueueMessage(customerId,
                                  runTimeEnvironment,
                                  MessageTypeEnum.RefreshFeedbackReceivedByUser)
        {
            ActivityLogId = activityLogId,
            eBayUserId = eBayUserId,
            CheckForValidSubscription = false
        };

        await db.SaveAndSendMessage(qm).ConfigureAwait(false);

        return qm;
    }

    public async Task EndTrialForStripeSubscription(string customerId, EndTrialRequest request)
    {
        var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);

        if (customer == null)
        {
            throw new NotFoundException(localizer["Invalid customer"]);
        }

        // The subscription id must appear among the customer's locally stored Stripe subscriptions
        // before Stripe is called. This stops one customer from ending another customer's trial by
        // supplying that customer's subscription id.
        var customerSubs = await db.GetAllStripeSubscriptionsForCustomerAsync(customer, false).ConfigureAwait(false);

        if (customerSubs == null || !customerSubs.Any(s => s.id == request.SubscriptionId))
        {
            throw new NotFoundException(localizer["Invalid subscription"]);
        }

        // SubscriptionTrialEnd.Now ends the trial at once, so Stripe moves the subscription into
        // its paid period straight away.
        var options = new Stripe.SubscriptionUpdateOptions
        {
            TrialEnd = Stripe.SubscriptionTrialEnd.Now
        };

        var service = new Stripe.SubscriptionService();
        await service.UpdateAsync(request.SubscriptionId, options).ConfigureAwait(false);
    }

    public async Task CancelStripeSubscription(string customerId, SubscriptionCancellationRequest request)
    {
        var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);

        if (customer == null)
        {
            throw new NotFoundException(localizer["Invalid customer"]);
        }

        var customerSubs = await db.GetAllStripeSubscriptionsForCustomerAsync(customer, false).ConfigureAwait(false);

        if (customerSubs == null || !customerSubs.Any(s => s.id == request.StripeSubscriptionId))
        {
            throw new NotFoundException(localizer["Invalid subscription"]);
        }

        var cancellationFeedback = new CancellationFeedbackModel()
        {
            CancelationReason = request.CancelationReason,
            Comments = request.Comments,
            StripeSubscriptionId = request.StripeSubscriptionId
        };

        // The cancellation feedback is stored before Stripe is called. If the Stripe cancel then
        // throws, the feedback row remains saved while the subscription stays active.
        await db.SaveCancellationReason(customerId, cancellationFeedback).ConfigureAwait(false);

        var options = new Stripe.SubscriptionCancelOptions();

        var service = new Stripe.SubscriptionService();
        await service.CancelAsync(request.StripeSubscriptionId, options).ConfigureAwait(false);
    }

    // Stripe Subscription Sync
    public async Task RefreshStripeSubscriptions(string customerId, bool isDesktop)
    {
        Customer? model = null;
        if (isDesktop)
        {
            var customer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false);
            model = customer ?? throw new NotFoundException(localizer["Invalid customer"]);
        }
        else
        {
            var customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
            model = customer ?? throw new NotFoundException(localizer["Invalid customer"]);
        }

        // Each locally stored subscription is fetched again from Stripe and saved over the local
        // copy. A subscription that Stripe reports as not found (HTTP 404) is deleted locally.
        var allSubs = await db.GetAllStripeSubscriptionsForCustomerAsync(model, false).ConfigureAwait(false);
        var service = new Stripe.SubscriptionService();
        StripeException? sex = null;

        foreach (var subs in allSubs)
        {
            try
            {
                // Each subscription records whether it was created in live or test mode. The
                // Stripe configuration is switched for every item, so a customer may have a mix of
                // live and sandbox subscriptions.
                if (subs.Livemode)
                {
                    SetStripeConfiguration(RunTimeEnvironmentEnum.Production);
                }
                else
                {
                    SetStripeConfiguration(RunTimeEnvironmentEnum.Sandbox);
                }

                var stripeSubs = await service.GetAsync(subs.id).ConfigureAwait(false);

                if (stripeSubs != null)
                {
                    var ss = await helpers.CreateStripeSubscriptionAsync(model, null, stripeSubs, StripeApiSandboxMode).ConfigureAwait(false);
                    await db.SaveStripeSubscription(customerId, ss).ConfigureAwait(false);
                }
            }
            catch (StripeException sex1)
            {
                // Only a StripeException is kept for the not-found check below. For example, a 404
                // for a deleted subscription leads to a local delete, while a 500 leaves the local
                // record as it was.
                sex = sex1;
            }
            catch (Exception)
            {
            }

            if (sex != null && sex.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                await db.DeleteStripeSubscription(customerId, subs).ConfigureAwait(false);
            }

            // The error is cleared after every item, so one subscription's 404 can never cause the
            // next one to be deleted.
            sex = null;
        }

        // The customer is marked stale so the next call to
        // UpdateCustomerBasedOnSubscriptionDataAsync rebuilds quotas from the refreshed
        // subscriptions.
        model.IsSubscriptionDataUptoDate = false;
        await db.SaveCustomerAsync(model).ConfigureAwait(false);
    }

    /// <summary>
    /// Support-only lookup of another customer. The caller's id is checked, and then the
    /// two-argument overload runs for the target id.
    /// </summary>
    public Task<(CustomerResponse? customer, string ownerCustomerId)> GetCustomerById(string customerId, string forCustomerId, bool isDesktop)
    {
        if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
        {
            throw new InsufficientPermissionException("Unauthorized access");
        }

        return GetCustomerById(forCustomerId, isDesktop);
    }

    public async Task SendEmailBroadcast(string customerId, SendEmailBroadcastRequest request)
    {
        if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
        {
            throw new InsufficientPermissionException("Unauthorized access");
        }

        if (request.CustomerIds == null || request.CustomerIds.Count == 0)
        {
            throw new InvalidInputDataException(localizer["No customer Ids specified"]);
        }

        if (string.IsNullOrWhiteSpace(request.Subject))
        {
            throw new InvalidInputDataException(localizer["Subject is required"]);
        }

        if (string.IsNullOrWhiteSpace(request.MessageBody))
        {
            throw new InvalidInputDataException(localizer["Message body is required"]);
        }

        // Recipients are split into queue messages of at most 500 ids. For example, 1,234 ids give
        // two full messages of 500 from the loop (1234 > 500, then 734 > 500) and a final message
        // of 234. Exactly 500 ids skip the loop and go out as one message.
        var receipientIds = new List<string>(request.CustomerIds);
        var receipientIdsInCurrentBlock = new List<string>();

        int blockSize = 500;
        while (receipientIds.Count > blockSize)
        {
            receipientIdsInCurrentBlock.Clear();
            for (int i = 0; i < blockSize; i++)
            {
                receipientIdsInCurrentBlock.Add(receipientIds[0]);
                receipientIds.RemoveAt(0);
            }

            // Bulk e-mail messages are always tagged Production, whatever environment the caller
            // runs in.
            var qm = new QueueMessage(customerId, RunTimeEnvironmentEnum.Production.ToString(), MessageTypeEnum.SendBulkEmails)
            {
                CustomerIds = receipientIdsInCurrentBlock,
                Subject = request.Subject,
                MessageBody = request.MessageBody,
                IsHtml = request.IsHtml
            };

            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
        }

        if (receipientIds.Count > 0)
        {
            var qm = new QueueMessage(customerId, RunTimeEnvironmentEnum.Production.ToString(), MessageTypeEnum.SendBulkEmails)
            {
                CustomerIds = receipientIds,
                Subject = request.Subject,
                MessageBody = request.MessageBody,
                IsHtml = request.IsHtml
            };

            await db.SaveAndSendMessage(qm).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Builds a JWT whose single userdata claim is a colon-separated string: account id (the
    /// parent's for a sub-account), e-mail, first name, the customer's own id, support-login flag,
    /// API key and desktop flag. Readers split on ':', so the field order must not change and a
    /// colon inside a value would shift the fields. The TokenSigningKey setting is the key that signs it.
    /// </summary>
    private string CreateToken(Customer customer, bool isCSLoggedIn)
    {
        // The API key is derived from the e-mail address, so it is embedded in the token each time
        // one is issued.
        var apiKey = GenerateApiKey(customer.EmailAddress);

        string userData;
        // For a sub-account the first field is the parent's id, so calls made with the token act
        // on the owner's data. The fourth field still identifies the person who logged in.
        if (string.IsNullOrWhiteSpace(customer.ParentCustomerId))
        {
            userData = $"{customer.CustomerId}:{customer.EmailAddress}:{customer.FirstName}:{customer.CustomerId}:{isCSLoggedIn}:{apiKey}:{customer.IsDesktop}";
        }
        else
        {
            userData = $"{customer.ParentCustomerId}:{customer.EmailAddress}:{customer.FirstName}:{customer.CustomerId}:{isCSLoggedIn}:{apiKey}:{customer.IsDesktop}";
        }

        var claims = new[]
        {
            new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/userdata", userData)
        };

        // The signing key is the UTF-8 bytes of the configured string, and the same bytes must be
        // used wherever the token is validated.
        var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(configuration["TokenSigningKey"]!));

        var creds = new SigningCredentials(key, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256");

        // 10080 minutes is seven days, so a token stays valid for one week from issue.
        var token = new JwtSecurityToken("token-issuer.example",
                                         "WL API Clients",
                                        claims,
                                        null,
                                        expires: DateTime.Now.AddMinutes(10080),
                                        signingCredentials: creds);

        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    private async Task<Customer> UpdateCustomerBasedOnSubscriptionDataAsync(Customer loggedInCustomer, bool forceUpdateSubscriptionData)
    {
        Customer ownerCustomer;
        // A sub-account is rejected when disabled. Its owner is loaded from the same store,
        // desktop or online, as the sub-account itself, and a missing owner is rejected as
        // invalid.
        if (!string.IsNullOrWhiteSpace(loggedInCustomer.ParentCustomerId))
        {
            if (!loggedInCustomer.IsEnabled)
            {
                throw new InvalidInputDataException(localizer["AccountDisabledByAdmin"].Value);
            }

            var owner = loggedInCustomer.IsDesktop
                ? await db.GetDesktopCustomerById(loggedInCustomer.ParentCustomerId).ConfigureAwait(false)
                : await db.GetOnlineCustomerById(loggedInCustomer.ParentCustomerId).ConfigureAwait(false);

            ownerCustomer = owner ?? throw new InvalidInputDataException(localizer["InvalidOwnerCustomer"].Value);
        }
        else
        {
            // A top-level account is its own owner and is always treated as an enabled
            // administrator.
            ownerCustomer = loggedInCustomer;
            ownerCustomer.IsAdminstrator = true;
            ownerCustomer.IsEnabled = true;
        }

        // Only the owner's status is checked, so every sub-account is blocked whenever its owner
        // account is not active.
        if (ownerCustomer.Status != (int)AccountStatusEnum.Active)
        {
            throw new InvalidInputDataException(localizer["AccountNotActive", loggedInCustomer.Status].Value);
        }

        // An account with no BillingPlanId has its old BillingMethod value moved into
        // BillingPlanId, and BillingMethod is set to BasedOnSubscriptionLevel. The subscription
        // reload below is then forced so quotas are rebuilt for the moved plan.
        if (!ownerCustomer.BillingPlanId.HasValue)
        {
            ownerCustomer.BillingPlanId = ownerCustomer.BillingMethod;
            ownerCustomer.BillingMethod = (int)BillingMethodEnum.BasedOnSubscriptionLevel;
            forceUpdateSubscriptionData = true;
        }

        // Add PayPal and stripe subscription info
        if (!ownerCustomer.IsSubscriptionDataUptoDate || forceUpdateSubscriptionData)
        {
            ownerCustomer.PayPalSubscriptions = await db.GetAllPaypalSubscriptionsForCustomerAsync(ownerCustomer.CustomerId, false).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(ownerCustomer.StripeCustomerId))
            {
                var allSubsForStripeCust = await db.GetAllStripeSubscriptionsForStripeCustomerAsync(ownerCustomer.StripeCustomerId!).ConfigureAwait(false);

                foreach (var sub in allSubsForStripeCust)
                {
                    // Stripe subscriptions stored under the customer id "0" and linked to this
                    // Stripe customer are moved to the owner. Each is deleted under "0" and saved
                    // under the owner's id before the owner's list is read, so the moved ones are
                    // included in that list.
                    if (sub.CustomerId == "0")
                    {
                        await db.DeleteStripeSubscription("0", sub).ConfigureAwait(false);
                        sub.CustomerId = ownerCustomer.CustomerId;
                        await db.SaveStripeSubscription(ownerCustomer.CustomerId, sub).ConfigureAwait(false);
                    }
                }

                ownerCustomer.StripeSubscriptions = await db.GetAllStripeSubscriptionsForCustomerAsync(ownerCustomer, false).ConfigureAwait(false);
            }
        }

        await SetQuotosAndFeaturesAvailableAsync(ownerCustomer).ConfigureAwait(false);

        // The flag is set after quotas are computed, so later calls skip the subscription reload
        // until it is cleared again, as RefreshStripeSubscriptions does.
        ownerCustomer.IsSubscriptionDataUptoDate = true;

        // Online usage counts are read from the database. Desktop counts are copied from the
        // logged-in record, which holds what the desktop client reported.
        if (!ownerCustomer.IsDesktop)
        {
            ownerCustomer.NumActiveListings = await db.GetCountOfListings(ownerCustomer.CustomerId, true, false).ConfigureAwait(false);
            var ebaySites = await db.GetAlleBaySitesConfiguredAsArrayAsync(ownerCustomer.CustomerId).ConfigureAwait(false);
            ownerCustomer.NumSites = ebaySites != null ? ebaySites.Length : 0;

            var eBayAccounts = await db.GetAlleBaySellerAccounts(ownerCustomer.CustomerId).ConfigureAwait(false);
            ownerCustomer.NumAccounts = eBayAccounts != null ? eBayAccounts.Count : 0;
        }
        else
        {
            ownerCustomer.NumActiveListings = loggedInCustomer.NumActiveListings;
            ownerCustomer.NumAccounts = loggedInCustomer.NumAccounts;
            ownerCustomer.NumSites = loggedInCustomer.NumSites;
        }

        var slvl = UtilsType.DetermineMinimumSubscriptionLevelNeeded(ownerCustomer.IsDesktop, ownerCustomer.NumSites, ownerCustomer.NumAccounts, ownerCustomer.NumActiveListings);
        ownerCustomer.MinSubscriptionLevelNeeded = $"{slvl}";

        // For a sub-account, the subscription level is replaced by the minimum level its usage
        // needs, and quotas and features are recomputed for that level.
        if (!string.IsNullOrWhiteSpace(loggedInCustomer.ParentCustomerId))
        {
            ownerCustomer.CurrentSubscriptionLevel = slvl;
            await SetQuotosAndFeaturesAvailableAsync(ownerCustomer).ConfigureAwait(false);
        }

        // The logo may be inserted only when the owner has not paid to remove it and the customer
        // id passes IsInsertionOfWLLogoPermitted. This overrides the value
        // SetQuotosAndFeaturesAvailableAsync set for lifetime accounts.
        ownerCustomer.IsInsertionOfWLLogoAllowed = !ownerCustomer.HasSubscribedForNoLogo && UtilsType.IsInsertionOfWLLogoPermitted(ownerCustomer.CustomerId);
        await db.SaveCustomerAsync(ownerCustomer).ConfigureAwait(false);

        // The owner record is returned, not the logged-in one, so callers see the account-wide
        // subscription state.
        return ownerCustomer;
    }

    private async Task SetQuotosAndFeaturesAvailableAsync(Customer ownerCustomer)
    {
        // A lifetime grant gets the top level, maximum numeric quotas and every name in the
        // Feature enum, and returns before any plan or Stripe logic can lower them.
        if (ownerCustomer.IsGrantedFreeSubsForLife)
        {
            ownerCustomer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Enterprise500;
            ownerCustomer.MaxNbrOfActiveListingsAllowed = long.MaxValue;
            ownerCustomer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
            ownerCustomer.MaxNbrOfSitesAllowed = int.MaxValue;
            ownerCustomer.IsInsertionOfWLLogoAllowed = true;
            ownerCustomer.InTrialPeriod = false;

            ownerCustomer.AvailableFeaures.Clear();

            var features = Enum.GetNames<Feature>();
            foreach (var item in features)
            {
                ownerCustomer.AvailableFeaures.Add(item);
            }

            return;
        }

        if (!ownerCustomer.IsDesktop)
        {
            // An online customer starts from FreePack quotas with a zero enterprise amount.
            // ProcessStripeSubscriptions then runs on top of that baseline.
            ownerCustomer.CurrentSubscriptionLevel = SubscriptionLevelEnum.FreePack;
            FinalizeSubscriptionBasedOnSubscriptionLevel(ownerCustomer, 0.0m); // set up quotas

            // process stripe subscriptions for each WL product and determine aggregate quotas allowed for a customer
            ProcessStripeSubscriptions(ownerCustomer);

            var numSubs = await db.GetCountOfAllStripeSubscriptionsAsync(ownerCustomer.CustomerId, ownerCustomer.IsDesktop).ConfigureAwait(false);

            // Trial eligibility is lost once any Stripe subscription exists for the customer,
            // whatever its state.
            ownerCustomer.IsEligibleForTrial = numSubs <= 0;

            var hasMadePaymentsAlready = await db.HasCustomerMadeAnyPaymentsSoFarAsync(ownerCustomer).ConfigureAwait(false);
            ownerCustomer.InTrialPeriod = !hasMadePaymentsAlready && !ownerCustomer.IsGrantedFreeSubsForLife;
        }
        else
        {
            // For desktop customers the level comes from UtilsType, and only the feature list is
            // rebuilt here. No plan dispatch or Stripe processing runs.
            UtilsType.SetCurrentSubscriptionLevelForDesktopCustomer(ownerCustomer);
            var hasMadePaymentsAlready = await db.HasCustomerMadeAnyPaymentsSoFarAsync(ownerCustomer).ConfigureAwait(false);
            ownerCustomer.InTrialPeriod = !hasMadePaymentsAlready && !ownerCustomer.IsGrantedFreeSubsForLife;
            AddFeaturesForPlan(ownerCustomer);
        }
    }

    private void FinalizeSubscriptionBasedOnSubscriptionLevel(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
    {
        // The plan is chosen by BillingPlanId: 0, 1 or below use plan 1, and 2 and 3 use their own
        // methods. Any other value, for example 7, goes to plan 4. A null BillingPlanId fails
        // every comparison and so also reaches plan 4.
        if (customer.BillingPlanId <= 1)
        {
            FinalizeSubscriptionBasedOnSubscriptionLevelPlan1(customer);
        }
        else if (customer.BillingPlanId == 2)
        {
            FinalizeSubscriptionBasedOnSubscriptionLevelPlan2(customer, totalMonthlySubscriptionAmountForEnterprise);
        }
        else if (customer.BillingPlanId == 3)
        {
            FinalizeSubscriptionBasedOnSubscriptionLevelPlan3(customer, totalMonthlySubscriptionAmountForEnterprise);
        }
        else
        {
            FinalizeSubscriptionBasedOnSubscriptionLevelPlan4(customer, totalMonthlySubscriptionAmountForEnterprise);
        }

        // Features are rebuilt after the quotas, so they follow whatever CurrentSubscriptionLevel
        // the plan method has just set.
        AddFeaturesForPlan(customer);
    }

    /// <summary>
    /// Features are cumulative by level: base features for every level, six more from Silver (25)
    /// upward and Consignor from Gold (50) upward. The list is cleared first so repeated calls
    /// never duplicate entries.
    /// </summary>
    private static void AddFeaturesForPlan(Customer customer)
    {
        customer.AvailableFeaures.Clear();
        if (customer.IsDesktop)
        {
            customer.AvailableFeaures.Add(Feature.ListingTemplates.ToString());
            customer.AvailableFeaures.Add(Feature.BulkEditing.ToString());
            customer.AvailableFeaures.Add(Feature.Folders.ToString());
            customer.AvailableFeaures.Add(Feature.CSVImport.ToString());
            customer.AvailableFeaures.Add(Feature.TwitterIntegration.ToString());
            // The >= tests depend on the numeric order of SubscriptionLevelEnum, so every level at
            // or above Silver gets this group of features.
            if (customer.CurrentSubscriptionLevel >= SubscriptionLevelEnum.Silver)
            {
                customer.AvailableFeaures.Add(Feature.CustomFields.ToString());
                customer.AvailableFeaures.Add(Feature.WLScheduling.ToString());
                customer.AvailableFeaures.Add(Feature.DescriptionTemplates.ToString());
                customer.AvailableFeaures.Add(Feature.Automation.ToString());
                customer.AvailableFeaures.Add(Feature.CSVExport.ToString());
                customer.AvailableFeaures.Add(Feature.SalesPromotion.ToString());
            }

            if (customer.CurrentSubscriptionLevel >= SubscriptionLevelEnum.Gold)
            {
                customer.AvailableFeaures.Add(Feature.Consignor.ToString());
            }
        }
        else
        {
            // Online customers get their feature list through the same level thresholds as desktop
            // customers.
            customer.AvailableFeaures.Add(Feature.ListingTemplates.ToString());
            customer.AvailableFeaures.Add(Feature.BulkEditing.ToString());
            customer.AvailableFeaures.Add(Feature.Folders.ToString());
            customer.AvailableFeaures.Add(Feature.CSVImport.ToString());
            customer.AvailableFeaures.Add(Feature.TwitterIntegration.ToString());
            if (customer.CurrentSubscriptionLevel >= SubscriptionLevelEnum.Silver)
            {
                customer.AvailableFeaures.Add(Feature.CustomFields.ToString());
                customer.AvailableFeaures.Add(Feature.WLScheduling.ToString());
                customer.AvailableFeaures.Add(Feature.DescriptionTemplates.ToString());
                customer.AvailableFeaures.Add(Feature.Automation.ToString());
                customer.AvailableFeaures.Add(Feature.CSVExport.ToString());
                customer.AvailableFeaures.Add(Feature.SalesPromotion.ToString());
            }

            if (customer.CurrentSubscriptionLevel >= SubscriptionLevelEnum.Gold)
            {
                customer.AvailableFeaures.Add(Feature.Consignor.ToString());
            }
        }
    }

    #endregion
}
