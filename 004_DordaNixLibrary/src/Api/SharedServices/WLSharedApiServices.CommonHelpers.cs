/*
 * Shared service helpers for eBay item specifics, activity log paging, customer lookup, Stripe key
 * selection, trial checks and desktop customer id generation. Item specifics come from the
 * database cache. eBay is called to refresh them only when the cache is empty or a refresh is
 * forced, and the results are merged by name and split into required and optional lists. Several
 * methods branch on the instance's IsDesktop flag: desktop mode reads the in-memory Customer,
 * while online mode goes to the database. SetStripeConfiguration writes a static Stripe key, so it
 * has to run before any Stripe call that depends on the chosen environment.
 */
using Microsoft.Extensions.Configuration;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Logging;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Requests;
using ActivityLog = DordaNix.Library.DataAccess.Models.ActivityLog;
using Customer = DordaNix.Library.DataAccess.Models.Customer;
using eBayItemSpecificName = DordaNix.Library.DataAccess.Models.eBayItemSpecificName;
using StoreCategory = DordaNix.Library.DataAccess.Models.StoreCategory;
using PaypalSubscription = DordaNix.Library.DataAccess.Models.PaypalSubscription;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Core;
using DordaNix.Library.Types;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        private static readonly string[] SCOPES = new[]
        {
            "write_products",
            "write_inventory",
            "write_orders",
            "write_fulfillments",
            "write_shipping",
            "write_checkouts",
            "write_price_rules",
            "write_reports",
            "read_content",
            "read_themes",
            "read_customers",
            "read_analytics",
        };
        private static MessageService messageService = null;

        #region EbaySpecific

        public async Task<ItemSpecificsResponse> GetAllItemSpecificsForSiteAndCategoryIdAsync(string siteId, string categoryId, bool forceRefreshFromeBay = false)
        {
            // A missing category fails here before any cache or eBay access, because the
            // null-coalescing throw turns a null lookup into a plain Exception.
            var category = await db.GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false) ?? throw new Exception("Specified category is invalid");

            if (!category.LeafCategory)
            {
                throw new Exception("Specified category is not a leaf category, that is, it has sub categories");
            }

            List<eBayItemSpecificName> itemSpecifics;
            if (forceRefreshFromeBay)
            {
                // A forced refresh skips the cached read and starts from an empty list, so the
                // eBay refresh below always runs.
                itemSpecifics = new List<eBayItemSpecificName>();
            }
            else
            {
                itemSpecifics = await db.GetAllItemSpecificsForCategoryAsync(siteId, categoryId).ConfigureAwait(false);
            }

            if ((itemSpecifics == null || itemSpecifics.Count == 0) | forceRefreshFromeBay)
            {
                // The refresh call reports failure through a non-blank returned message rather
                // than an exception, so the message is thrown here. On success the category's
                // specifics are read from the database again.
                var (userIdToUseForApiCall, ebayUsertoken) = await DetermineUserIdToUseForeBaySpecificApiCall().ConfigureAwait(false);
                var errorMessage = await api.ExecuteRefreshItemSpecificsApi(userIdToUseForApiCall, ebayUsertoken, siteId, categoryId).ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    throw new Exception(errorMessage);
                }
                itemSpecifics = await db.GetAllItemSpecificsForCategoryAsync(siteId, categoryId).ConfigureAwait(false);
            }

            var requiredItemSpecificNames = new List<eBayItemSpecificName>();
            var optionalItemSpecificNames = new List<eBayItemSpecificName>();
            var availableVariationNames = new List<string>();
            if (itemSpecifics != null)
            {
                // Sorting by Name first means the entries below are processed in name order.
                itemSpecifics.Sort(delegate (eBayItemSpecificName x, eBayItemSpecificName y)
                {
                    return x.Name.CompareTo(y.Name);
                });
                // Merges AvailableValues across entries that share a Name. For example, two
                // "Brand" rows with [Acme] and [Zed] give allValuesByName["Brand"] = [Acme, Zed].
                // Values are appended, so a value repeated across rows is kept twice.
                Dictionary<string, List<string>> allValuesByName = new Dictionary<string, List<string>>();
                foreach (eBayItemSpecificName itemSpecific in itemSpecifics)
                {
                    if (allValuesByName.ContainsKey(itemSpecific.Name))
                    {
                        foreach (string availableValue in itemSpecific.AvailableValues)
                        {
                            allValuesByName[itemSpecific.Name].Add(availableValue);
                        }
                    }
                    else
                    {
                        allValuesByName.Add(itemSpecific.Name, new List<string>());
                        foreach (string availableValue in itemSpecific.AvailableValues)
                        {
                            allValuesByName[itemSpecific.Name].Add(availableValue);
                        }
                    }
                }

                // Works on the objects returned by CreateTargetsFromSources rather than on the
                // sorted list itself. Every entry with a given Name receives the same sorted
                // merged list instance, so a duplicated name appears more than once in the output,
                // each time with the full merged values.
                foreach (eBayItemSpecificName itemSpecific in itemSpecifics.CreateTargetsFromSources<eBayItemSpecificName, eBayItemSpecificName>())
                {
                    if (allValuesByName.ContainsKey(itemSpecific.Name))
                    {
                        var unsortedListOfValues = allValuesByName[itemSpecific.Name];
                        unsortedListOfValues.Sort();
                        itemSpecific.AvailableValues = unsortedListOfValues;
                    }
                    // A specific is required only when MinValues is set and above zero; a null or
                    // 0 puts it in the optional list.
                    if (itemSpecific.MinValues != null && itemSpecific.MinValues.Value > 0)
                    {
                        requiredItemSpecificNames.Add(itemSpecific);
                    }
                    else
                    {
                        optionalItemSpecificNames.Add(itemSpecific);
                    }

                    // Any VariationSpecifics other than the exact text "Disabled", including null
                    // or blank, makes the name available for variations.
                    if (string.IsNullOrWhiteSpace(itemSpecific.VariationSpecifics) || itemSpecific.VariationSpecifics != "Disabled")
                    {
                        availableVariationNames.Add(itemSpecific.Name);
                    }
                }
            }
            return new ItemSpecificsResponse
            {
                SiteId = siteId,
                CategoryId = categoryId,
                RequiredItemSpecificNames = requiredItemSpecificNames,
                OptionalItemSpecificNames = optionalItemSpecificNames,
                AvailableVariationNames = availableVariationNames
            };
        }

        /// <summary>
        /// Hack to prevent issues caused by the same eBay account being placed against various customers.
        /// Desktop apps use the "Customer" value set by the application
        /// Online WL was using the DB cached values.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private async Task<(string, string)> DetermineUserIdToUseForeBaySpecificApiCall()
        {
            // Desktop mode resolves the eBay account from the current Customer. A set
            // ParentCustomerId takes precedence, so a child customer uses the parent's seller
            // accounts.
            if(IsDesktop)
            {
                //desktop apps use the customer object
                string customerIdToUse = Customer.CustomerId;
                if (!string.IsNullOrWhiteSpace(Customer.ParentCustomerId))
                {
                    customerIdToUse = Customer.ParentCustomerId;
                }
                var accounts = await db.GetAlleBaySellerAccountUserIds(customerIdToUse).ConfigureAwait(false);
                if (accounts.Count > 0)
                {
                    // The first seller account returned is used. The tuple holds the customer id
                    // and that account's UserId, which the caller passes on as the user id and the
                    // token.
                    return (customerIdToUse, accounts[0].UserId);
                }
                // With no seller account on record the lookup fails with InvalidInputDataException
                // instead of calling eBay.
                throw new InvalidInputDataException("No eBay account configured");
            } else
            {
                // Outside desktop mode a fixed pair of literal values is returned without any
                // database lookup.
                return ("72139704", "sample-seller-account");
            }
        }
        /// <summary>
        /// Orders store categories by Name. A null y sorts after a non-null x, while a null x
        /// compares equal to anything.
        /// </summary>
        public class StoreCategoryComparer : IComparer<StoreCategory>
        {
            public int Compare(StoreCategory x, StoreCategory y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                else if (x == null)
                {
                    return 0;
                }
                else if (y == null)
                {
                    return 1;
                }
                else
                {
                    return x.Name.CompareTo(y.Name);
                }
            }
        }
        #endregion

        #region Common
        /// <summary>
        /// The English sentence serves as the localization key, and IStringLocalizer returns the
        /// key text itself when no translation exists.
        /// </summary>
        private string GetTrialPeriodLimitExceededMessage()
        {
            string message = "During trial period, you can only operate on a maximum of 10 listings at a time";
            return localizer[message];
        }

        /// <summary>
        /// Null logs and blank URLs are ignored, so callers can pass an optional log without
        /// checking it first.
        /// </summary>
        private static void AddApiCallUrl(ActivityLog activityLog, string apiUrl)
        {
            if (activityLog != null && !string.IsNullOrWhiteSpace(apiUrl))
            {
                activityLog.ApiCalls.Add(apiUrl);
            }
        }

        /// <summary>
        /// Returns one page of a customer's activity logs, the total count for the filters, and the
        /// continuation token from the count query. The request's token is expected to arrive
        /// Base64Url-encoded.
        /// </summary>
        public async Task<(List<ActivityLog>, int, string)> GetPaginatedList(string customerId, GetActivityLogsRequest request)
        {

            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
            }

            // Set default page size if not provided
            if (request.MaxItemsToFetch <= 0)
            {
                // A zero or negative MaxItemsToFetch is replaced on the caller's request object,
                // so 0 becomes 100.
                request.MaxItemsToFetch = 100; // Default page size
            }


            if (!string.IsNullOrWhiteSpace(request.ContinuationToken))
            {
                // The token arrives Base64Url-encoded, as ApiHelperDesktop.GetActivityLogs hands it
                // out. The decoded UTF-8 text replaces the token on the request.
                request.ContinuationToken = Base64UrlEncoder.Decode(request.ContinuationToken);

            }
            else
            {
                // Whitespace-only tokens are set to null, so a blank token is never passed on as
                // paging state.
                request.ContinuationToken = null;
            }
            var paginationOption = new PaginationOption();
            paginationOption.MaxItemsToFetch = request.MaxItemsToFetch;
            paginationOption.ContinuationToken = request.ContinuationToken;

            (int total, string outContinuationToken) = await db.GetCountOfAllActivityLogsForCustomer(customerId, request.OnlyCompleted, request.From, request.To, request.ActivityType).ConfigureAwait(false);

            // The count and the page come from two separate queries with the same filters. Only
            // the page query receives the sort settings and the pagination option.
            List<ActivityLog> logs = await db.GetAllActivityLogsForCustomer(customerId, request.OnlyCompleted, request.From, request.To, request.ActivityType, request.SortColumn, request.SortAscending, paginationOption)
                .ConfigureAwait(false);

            // Copies whatever token the pagination option holds after the page query back onto the
            // caller's request. The returned tuple instead carries the count query's token.
            request.ContinuationToken = paginationOption.ContinuationToken;

            return (logs, total, outContinuationToken);
        }

        /// <summary>
        ///  IsDesktop flag can not be used to find Desktop Customers.
        ///  WL Cloud had issues, where customers had obtained multiple Ebay Production accounts and were logging into diff EBay accounts,
        ///  resulting in 2 customer records being created. 1 of these customers was eligible for WL Online trial.
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="isDesktop"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="NotFoundException"></exception>
        public async Task<(CustomerResponse, string)> GetCustomerById(string customerId, bool isDesktop)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", "customerId"]);
            }

            Customer dbCustomer;
            // The isDesktop argument, not the instance flag, picks between the desktop and the
            // online customer query.
            if (isDesktop)
            {
                dbCustomer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false);
            }
            else
            {
                dbCustomer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
            }

            if (dbCustomer == null)
            {
                throw new NotFoundException(localizer["CustomerNotFound", customerId].Value);
            }

            // Subscription data is refreshed before mapping. The refreshed customer supplies the
            // subscription lists, and its CustomerId, not the requested id, is returned as the
            // second value.
            var freshlyRetrievedCustomerFromService = await UpdateCustomerBasedOnSubscriptionDataAsync(dbCustomer, true).ConfigureAwait(false);

            CopyDetailsOfOwner(dbCustomer, freshlyRetrievedCustomerFromService);

            CustomerResponse customerResponse = dbCustomer.CreateTargetFromSource<CustomerResponse, Customer>();

            // Subscription lists from the refreshed customer replace whatever the mapping copied,
            // and null lists become empty lists, so the response never carries null here.
            customerResponse.PayPalSubscriptions = freshlyRetrievedCustomerFromService.PayPalSubscriptions ?? new List<PaypalSubscription>();
            customerResponse.StripeSubscriptions = freshlyRetrievedCustomerFromService.StripeSubscriptions ?? new();

            return (customerResponse, freshlyRetrievedCustomerFromService.CustomerId);
        }

        private void SetDefaultStripeConfiguration()
        {
            // With no customer to derive an environment from, the production Stripe key is
            // selected.
            SetStripeConfiguration(RunTimeEnvironmentEnum.Production);
        }

        protected void SetStripeConfiguration(string customerId)
        {
            // The environment is derived from the customer id by UtilsType, and Sandbox then
            // selects the test key.
            SetStripeConfiguration(UtilsType.DetermineRunTimeEnvironmentForCustomer(customerId));
        }

        /// <summary>
        /// Sets the process-wide Stripe API key from the "Stripe" section. Sandbox uses TestSecretKey,
        /// and every other environment uses ProdSecretKey. Being static, the key affects every
        /// Stripe call made afterwards.
        /// </summary>
        protected void SetStripeConfiguration(RunTimeEnvironmentEnum environment)
        {
            IConfigurationSection stripeConfigSection = this.configuration.GetSection("Stripe");

            if (environment == RunTimeEnvironmentEnum.Sandbox)
            {
                //Sandbox mode is desired
                Stripe.StripeConfiguration.ApiKey = stripeConfigSection["TestSecretKey"];
                // StripeApiSandboxMode is kept in step with the static key, so later code can tell
                // which key is active.
                StripeApiSandboxMode = true;
            }
            else
            {
                //production mode is desired
                Stripe.StripeConfiguration.ApiKey = stripeConfigSection["ProdSecretKey"];
                StripeApiSandboxMode = false;
            }
        }

        #region Trial Extension & Adjustment functionality

        /// <summary>
        /// Affects how long customer remains in trial version of the app
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        protected Task<bool> IsInTrial(string customerId)
        {
            // Desktop mode answers from the in-memory Customer, where a lifetime free grant
            // overrides the trial flag. For example, InTrialPeriod true with
            // IsGrantedFreeSubsForLife true gives false. Online mode asks the database about
            // customerId.
            if(IsDesktop)
            {
                if(Customer == null)
                {
                    // The method is not async, so this exception is thrown at call time rather
                    // than through the returned task.
                    throw new InvalidDataException(localizer["Customer not set"]);
                }
                return Task.FromResult(Customer.InTrialPeriod && !Customer.IsGrantedFreeSubsForLife);
            } else
            {
                return db.IsInTrial(customerId);
            }
        }

        #region Desktop
        private async Task<long> GenerateUniqueDesktopCustomerId()
        {
            // Candidates run from 100000 to 99999998 inclusive, since Random.Next excludes its
            // upper bound. They are redrawn until no desktop customer has that id, and the int
            // result widens to long.
            var random = new Random();
            int candidateCustomerId;
            do
            {
                candidateCustomerId = random.Next(100000, 99999999);
            }
            while (await db.GetDesktopCustomerById(candidateCustomerId.ToString()) != null);

            return candidateCustomerId;
        }
        #endregion
        #endregion
        #endregion
    }
}
