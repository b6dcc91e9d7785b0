/*
 * Builds the shared API service and answers two lookups used by the other parts of this partial
 * class: whether a customer may perform an operation, and the full details of an eBay category.
 * The constructor reads connection strings, API keys and eBay credentials from configuration, then
 * builds the sales, Shopify and helper managers on the same database manager, localizer and
 * credential object. It also fills the localized system view name lists. The desktop flag it sets
 * decides where the permission check gets its customer: the database when online, the `Customer`
 * property when on the desktop.
 */
using ExcelDataReader;
using Microsoft.Azure.Cosmos.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using MimeKit;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using RestSharp;
using ShopifySharp;
using System.Data;
using System.Net.Sockets;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        private readonly IDbManager db;
        private readonly MySqlDbManager mySqldb;
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        private readonly IConfiguration configuration;
        private readonly ListingManager lm;
        private readonly SalesManager sm;
        private readonly ShopifyProductManager spm;
        private readonly Helpers helpers;
        private readonly string storageConnectionStringForImagesFolder;
        private readonly Core.Api api;
        private eBayApi.ApiCredentials apiCredentials;

        private readonly int MaxCharactersAllowedInCell = 32767;
        private readonly string ValueTruncatedMessage = "...[Value is truncated]";
        /// <summary>
        /// Static, so every instance shares this value and each construction overwrites it with the
        /// value from its own configuration.
        /// </summary>
        private static string wlOnlineApiKey;
        /// <summary>
        /// Static like the API key, so the logger from the most recently constructed instance is
        /// the one all instances use.
        /// </summary>
        private static ILogger<WLSharedApiServices> logger;

        
        /// <summary>
        /// Localized names of the built-in views, one list per area; the constructor fills them, so
        /// their contents follow the localizer's culture at construction time.
        /// </summary>
        private readonly List<string> SystemViewNames = [];
        private readonly List<string> SalesSystemViewNames = [];
        private readonly List<string> ShopifySystemViewNames = [];

        /// <summary>
        /// Only the database manager, listing manager and core API are injected; the MySQL manager,
        /// sales, Shopify and helper managers are created here. Those three managers all receive
        /// the same credential object, read once from configuration.
        /// </summary>
        public WLSharedApiServices(IDbManager dbManager, IStringLocalizer<LocalizedMessages> localizer,
            IConfiguration configuration, ILoggerFactory loggerFactory, ListingManager listingManager,
            Core.Api apiCore)
        {
            logger = loggerFactory.CreateLogger<WLSharedApiServices>();

            // A missing or null setting counts as not desktop. Only an explicit true switches the
            // permission check over to the `Customer` property.
            IsDesktop = configuration.GetValue<bool?>("IsDesktop") == true;
            wlOnlineApiKey = configuration.GetValue<string>("WLOnlineApiKey")!;
            this.storageConnectionStringForImagesFolder = configuration.GetValue<string>("StorageConnectionString")!;
            var mySqlConnectionString = configuration.GetValue<string>("MySqlConnectionString");
            // The connection string is not checked here. A missing setting reaches the MySQL
            // manager as null.
            mySqldb = new MySqlDbManager(mySqlConnectionString!);
            apiCredentials = eBayApi.ApiCredentials.FromConfig(configuration);

            db = dbManager;
            this.localizer = localizer;
            this.configuration = configuration;
            LoggerFactory = loggerFactory;
            this.lm = listingManager;
            this.sm = new SalesManager(db, localizer, this.apiCredentials);
            this.spm = new ShopifyProductManager(db, localizer, this.apiCredentials);
            this.helpers = new Helpers(dbManager, localizer, this.apiCredentials);
            this.api = apiCore;
            SetDefaultStripeConfiguration();

            SystemViewNames.Add(localizer["Overview"]);
            SystemViewNames.Add(localizer["Overview + Automation Rule Details"]);
            SystemViewNames.Add(localizer["Overview + Options"]);
            SystemViewNames.Add(localizer["Overview + Product Identifiers"]);
            SalesSystemViewNames.Add(localizer["Overview"]);
            ShopifySystemViewNames.Add(localizer["Overview"]);
        }
        /// <summary>
        /// Declared `init`, but the constructor assigns it from configuration. An object
        /// initializer can still override that value after construction.
        /// </summary>
        public bool IsDesktop { get; init; }
        public Customer? Customer { get; set; }
        public ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Returns null when the operation is allowed and a localized message when it is not, so
        /// callers treat any non-null result as a refusal. Null or whitespace ids return null,
        /// which means allowed. On the desktop the `Customer` property must be set beforehand, or
        /// the result is "No such customer".
        /// </summary>
        public async Task<string?> CheckPermissionAsync(string customerId, Permission forPermission)
        {
            if (string.IsNullOrWhiteSpace(customerId)) return null;
            Customer? customer;

            if (!IsDesktop)
            {
                customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false);
            }
            else
            {
                customer = Customer;
            }
            if (customer == null)
                return localizer["No such customer"];
            // Only sub-accounts, meaning customers with a parent id, are restricted. A top-level
            // customer or an administrator passes every check.
            if (string.IsNullOrWhiteSpace(customer.ParentCustomerId) || customer.IsAdminstrator)
                return null;

            if (forPermission == Permission.None)
                return null;

            bool permitted = false;
            // Each case copies one flag from the customer. A permission with no case leaves
            // `permitted` false and is refused. For example, a sub-account with `CanEndListings`
            // false asking for `EndListings` gets the "not permitted" message.
            switch (forPermission)
            {
                case Permission.ManageSales:
                    permitted = customer.CanManageSales;
                    break;

                case Permission.ManageSalePromotions:
                    permitted = customer.CanManageSalePromotions;
                    break;

                case Permission.ViewSalesReport:
                    permitted = customer.CanViewSalesReport;
                    break;

                case Permission.ViewConsignorReport:
                    permitted = customer.CanViewConsignorReport;
                    break;

                case Permission.ManagePreferences:
                    permitted = customer.CanManagePreferences;
                    break;

                case Permission.ManageAutoListRules:
                    permitted = customer.CanManageAutoListRules;
                    break;

                case Permission.ManageAutoRelistRules:
                    permitted = customer.CanManageAutoRelistRules;
                    break;

                case Permission.ManageDescriptionTemplates:
                    permitted = customer.CanManageDescriptionTemplates;
                    break;

                case Permission.ManageBusinessProfiles:
                    permitted = customer.CanManageBusinessProfiles;
                    break;

                case Permission.ManageeBayAccounts:
                    permitted = customer.CanManageeBayAccounts;
                    break;

                case Permission.ManageeBaySites:
                    permitted = customer.CanManageeBaySites;
                    break;

                case Permission.CreateListings:
                    permitted = customer.CanCreateListings;
                    break;

                case Permission.SubmitListings:
                    permitted = customer.CanSubmitListings;
                    break;

                case Permission.EndListings:
                    permitted = customer.CanEndListings;
                    break;

                case Permission.DeleteListings:
                    permitted = customer.CanDeleteListings;
                    break;
            }
            if (permitted) return null;
            return localizer["You are not permitted to do this operation"];
        }        

        /// <summary>
        /// Returns null when the category does not exist. Otherwise it attaches its ancestor chain
        /// and, for leaf categories only, the conditions, condition policy, best-offer,
        /// vehicle-compatibility and variation support.
        /// </summary>
        protected async Task<eBayCategory?> GetCategoryDetails(string siteId, string categoryId)
        {
            var response = await db.GeteBayCategoryByIdAsync(siteId, categoryId).ConfigureAwait(false);
            if (response == null) return null;

            List<eBayCategory> parents = [];

            var parentCategoryId = response.CategoryParentId;
            // Walks up one parent per lookup until a parent is missing or a category names itself
            // as its parent. A category whose own parent id equals its id gets itself as the
            // single entry.
            while (true)
            {
                var parent = await db.GeteBayCategoryByIdAsync(siteId, parentCategoryId).ConfigureAwait(false);
                if (parent == null) break;
                // The nearest parent is added first and each higher ancestor is inserted in front,
                // so the list runs root first. For leaf 30 → 20 → 10 (parent of 10 is 10),
                // `parents` becomes [20], then [10, 20], and the loop stops at 10.
                if (parents.Count == 0)
                {
                    parents.Add(parent);
                }
                else
                {
                    parents.Insert(0, parent);
                }
                if (parent.CategoryId == parent.CategoryParentId) break;
                parentCategoryId = parent.CategoryParentId;
            }

            response.ParentCategories = parents;
            if (response.LeafCategory)
            {
                response.Conditions = await db.GetConditionValuesAsync(siteId, categoryId).ConfigureAwait(false);
                // The category tree id is derived from the site id, which must parse as a
                // `SiteCodeType` name; `Enum.Parse` throws on any other text.
                var categoryTreeId = eBayApi.eBayAPIManagerType.GetDefaultCategoryTreeIdForMarketplaceId(eBayApi.eBayAPIManagerType.GetMarketplaceIdFromSiteCode(Enum.Parse<SiteCodeType>(siteId)));
                response.ItemConditionPolicy = await db.GetWLItemConditionPolicyForCategoryAsync(categoryTreeId!, categoryId).ConfigureAwait(false);
                response.BestOfferEnabled = await db.DoesCategorySupportsBestOffer(siteId, categoryId).ConfigureAwait(false);
                // The auto-accept and auto-decline flags are queried only when best offer is
                // supported. Otherwise they keep whatever value the category record already had.
                if (response.BestOfferEnabled)
                {
                    response.BestOfferAutoAcceptEnabled = await db.DoesCategorySupportsBestOfferAutoAccept(siteId, categoryId).ConfigureAwait(false);
                    response.BestOfferAutoDeclineEnabled = await db.DoesCategorySupportsBestOfferAutoDecline(siteId, categoryId).ConfigureAwait(false);
                }
                var compatibleVehicleType = await db.GetCompatibleVehicleTypeAsync(siteId, categoryId).ConfigureAwait(false);
                response.CompatibleVehicleType = compatibleVehicleType;
                response.SupportsVariations = await db.DoesCategorySupportsVariations(siteId, categoryId).ConfigureAwait(false);
                var supportsKTypes = false;
                // KTypes support needs both a compatible vehicle type for the category and a site
                // that supports KTypes; an empty vehicle type leaves it false.
                if (!string.IsNullOrWhiteSpace(compatibleVehicleType))
                {
                    supportsKTypes = eBayApi.eBayAPIManagerType.DoesSiteSupportsKTypes(siteId);
                }
                response.SupportsKTypes = supportsKTypes;
            }

            return response;
        }
    }
}
