using System;
using System.Collections.Generic;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using static Azure.Core.HttpHeader;

namespace DordaNix.Library.Api.Responses
{
    /// <summary>
    /// Customer profile returned to clients: identity, permissions, trial state, subscriptions and
    /// plan limits.
    /// </summary>
    public class CustomerResponse
    {
        public CustomerResponse()
        {
        }

        #region Customer Level

        /// <summary>
        /// When ParentCustomerId is set, eBay account lookups use the parent instead of this id.
        /// </summary>
        public string CustomerId { get; set; }
        public string ParentCustomerId { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
        public string TelephoneNumber { get; set; }
        public string UserId { get; set; }

        public DateTime DateCreated { get; set; }
        // on the first start of the application , date corresponds to when the free trial period was started, else date the basic subscription period was paid on
        // if billing method= Billie , thne billing start date is defined here, which overrides anything from customer subscription info eg from paypal
        /// <summary>
        /// YYYY-MM-DD
        /// </summary>
        public DateTime? BillingStartDate { get; set; }
        public string Remarks { get; set; }
        public string StripeCustomerId { get; set; }

        /// <summary>
        ///  if true, not need for auto refresh data from the appropriate payment processor
        /// </summary>
        public bool IsSubscriptionDataUptoDate { get; set; }

        /// <summary>
        /// Granted to allow access forever without a paid subscription
        /// </summary>
        public bool IsGrantedFreeSubsForLife { get; set; }

        /// <summary>
        ///  Whether those contact details are current or not
        /// </summary>
        public bool IsEnabled { get; set; }

        #endregion

        #region Content Item Level permissions
        /// <summary>
        ///  This field is a Ebay Account type flag to switch administartion features on in the app
        /// </summary>
        public bool IsAdminstrator { get; set; }

        /// <summary>
        /// Add Sales transactions items when viewing Sale transactions
        /// </summary>
        public bool CanManageSales { get; set; }

        /// <summary>
        /// Access to PricePerUnit promotions
        /// </summary>
        public bool CanManageSalePromotions { get; set; }

        /// <summary>
        /// Whether to show sales report in app
        /// </summary>
        public bool CanViewSalesReport { get; set; }

        /// <summary>
        /// Whether to show suppliers report in app. Only paid subscribers can view suppliers report
        /// </summary>
        public bool CanViewConsignorReport { get; set; }

        /// <summary>
        ///  Whether to allow access to preference pages to modify settings that are global to all sites and ebay accounts
        /// </summary>
        public bool CanManagePreferences { get; set; }

        /// <summary>
        ///  Whether to allow access to create new updated AutoList Rules
        /// </summary>
        public bool CanManageAutoListRules { get; set; }

        /// <summary>
        ///  Whether to allow access to create new updated AutoRelist Rules
        /// </summary>
        public bool CanManageAutoRelistRules { get; set; }

        /// <summary>
        ///  Whether to allow access to create new updated DescriptionTemplates
        /// </summary>
        public bool CanManageDescriptionTemplates { get; set; }

        /// <summary>
        /// Whether to allow business profile management
        /// </summary>
        public bool CanManageBusinessProfiles { get; set; }

        /// <summary>
        ///  Whether to show syncing listing by eBayUser functions, sales by user, list by user, hide unsold, open new UI syncing listing window ,show tokens, manage multiple accounts pages
        /// </summary>
        public bool CanManageeBayAccounts { get; set; }

        /// <summary>
        ///  Whether to manage which ebay sites you select
        /// </summary>
        public bool CanManageeBaySites { get; set; }

        public bool CanCreateListings { get; set; }
        public bool CanSubmitListings { get; set; }

        public bool CanEndListings { get; set; }
        public bool CanDeleteListings { get; set; }
        #endregion

        #region Trial Plan

        /// <summary>
        /// inidicates whether the person is elegible for the trial eg someone who has used up their trial already should be false here
        /// </summary>
        public bool IsEligibleForTrial { get; set; }

        /// <summary>
        ///  Whether the customer is currently in the trial period
        /// </summary>
        public bool InTrialPeriod { get; set; }

        #endregion

        #region Paid subscription

        public int BillingMethod { get; set; }

        /// <summary>
        /// e.g  up to 1050, enough to accommodate detail changes for paypal and stripe
        /// </summary>
        public int? BillingPlanId { get; set; }

        /// <summary>
        ///  Paid types can be BASIC_SUB, PREMIUM_SUB_MONTHLY, PREMIUM_SUB_ANNUALLY.  Trial is a separate flag
        /// </summary>
        public SubscriptionLevelEnum CurrentSubscriptionLevel { get; set; }

        // stripe subscriptions / PayPal subscriptions
        public List<PaypalSubscription> PayPalSubscriptions { get; set; } = new List<PaypalSubscription>();
        public List<StripeSubscription> StripeSubscriptions { get; set; } = new List<StripeSubscription>();

        /// <summary>
        /// Maximum number of eBay production accounts to connect
        /// </summary>
        public int MaxNbrOfeBayAccountsAllowed { get; set; }

        /// <summary>
        ///  Maximum number of sites configurable
        /// </summary>
        public int MaxNbrOfSitesAllowed { get; set; }

        /// <summary>
        ///  Maximum number of active listings allowed, with both accounts and sites combined.
        /// </summary>
        public long MaxNbrOfActiveListingsAllowed { get; set; }

        /// <summary>
        ///  Allow removal of DordaNix logo
        /// </summary>
        public bool HasSubscribedForNoLogo { get; set; }

        #endregion

        #region Active plan

        /// <summary>
        /// Number of active listings
        /// </summary>
        public long NumActiveListings { get; set; }

        /// <summary>
        ///  Number of sites commited to using
        /// </summary>
        public int NumSites { get; set; }

        /// <summary>
        ///  Number of ebay accounts commited to using
        /// </summary>
        public int NumAccounts { get; set; }

        // client must NEVER check below this subscription level
        /// <summary>
        /// indicates the user to search their subscriptions for a mimimum subscription level being met (which may or may not have a statr date that has not arrived)
        /// </summary>
        public string MinSubscriptionLevelNeeded { get; set; }
     
        #endregion

        public Dictionary<string, string> PayPalButtonIds { get; set; }

        public string LatestWLVersion { get; set; }

        public string ApiKey { get; set; }

        public bool IsCSLoggedIn { get; set; }

        /// <summary>
        /// The response's own desktop flag, separate from the service's IsDesktop.
        /// </summary>
        public bool IsDesktop { get; set; }
        public List<string> AvailableFeaures { get; set; } = new List<string>();
    }
}
