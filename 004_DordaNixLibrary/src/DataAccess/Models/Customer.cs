using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.Models
{
    /// <summary>
    /// A customer account (or a staff account under ParentCustomerId), with its subscription state and quotas.
    /// </summary>
    public class Customer : BaseModel
    {
        public string ParentCustomerId { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string CompanyName { get; set; }
        public string TelephoneNumber { get; set; }
        public string UserId { get; set; }
        public string SALT { get; set; }
        public int Status { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.UtcNow;
        public DateTime? DateModified { get; set; }
        public DateTime? BillingStartDate { get; set; }
        public string Remarks { get; set; }
        public string StripeCustomerId { get; set; }
        public string ApiKey { get; set; }
        public bool IsDesktop { get; set; }
        public bool IsCSLoggedIn { get; set; }
        public string WLVersionInUse { get; set; }
        public string LatestWLVersion { get; set; }

        public bool IsEnabled { get; set; }
        public bool IsAdminstrator { get; set; }
        public bool CanManageSales { get; set; }
        public bool CanManageSalePromotions { get; set; }
        public bool CanViewSalesReport { get; set; }
        public bool CanViewConsignorReport { get; set; }
        public bool CanManagePreferences { get; set; }
        public bool CanManageAutoListRules { get; set; }
        public bool CanManageAutoRelistRules { get; set; }
        public bool CanManageDescriptionTemplates { get; set; }
        public bool CanManageBusinessProfiles { get; set; }
        public bool CanManageeBayAccounts { get; set; }
        public bool CanManageeBaySites { get; set; }
        public bool CanCreateListings { get; set; }
        public bool CanSubmitListings { get; set; }
        public bool CanEndListings { get; set; }
        public bool CanDeleteListings { get; set; }

        public bool IsSubscriptionDataUptoDate { get; set; }
        public bool IsGrantedFreeSubsForLife { get; set; }
        public bool IsEligibleForTrial { get; set; }
        public bool InTrialPeriod { get; set; }
        public int BillingMethod { get; set; }
        public int? BillingPlanId { get; set; }
        public string SubscriptionLevel { get; set; }
        public DateTime? SubscriptionLevelSetOnDate { get; set; }
        public SubscriptionLevelEnum CurrentSubscriptionLevel { get; set; }
        public string MinSubscriptionLevelNeeded { get; set; }
        public List<PaypalSubscription> PayPalSubscriptions { get; set; } = new List<PaypalSubscription>();
        public List<StripeSubscription> StripeSubscriptions { get; set; } = new List<StripeSubscription>();
        public List<PaymentReceived> PaymentsMade { get; set; } = new List<PaymentReceived>();
        public Dictionary<string, string> PayPalButtonIds { get; set; }

        public int MaxNbrOfeBayAccountsAllowed { get; set; }
        public int MaxNbrOfSitesAllowed { get; set; }
        public long MaxNbrOfActiveListingsAllowed { get; set; }
        public int MaxNbrOfListingsAllowed { get; set; }
        public bool HasSubscribedForNoLogo { get; set; }
        public bool HasSubscribedForDataExport { get; set; }
        public bool IsInsertionOfWLLogoAllowed { get; set; }
        public bool IsInsertionOfWLLogoPermitted { get; set; }
        public bool ParticipatesInEmailMktg { get; set; }
        public bool IsUseTrialWithoutPayPalGranted { get; set; }
        public bool StopFlagging { get; set; }
        public int MinElapseTimeBetweenFlaggingInSecs { get; set; }
        public List<string> AvailableFeaures { get; set; } = new List<string>();
        public long NumActiveListings { get; set; }
        public int NumSites { get; set; }
        public int NumAccounts { get; set; }
        public long NbrOfListingsTransferred { get; set; }
    }
}
