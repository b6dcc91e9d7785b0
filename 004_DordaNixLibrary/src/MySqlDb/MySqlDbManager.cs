/*
 * Reads and writes customer, subscription and payment rows in a MySQL database through inherited
 * query helpers, and turns a customer row into a Customer object whose subscription level and
 * usage limits are worked out again on every load. Login and id lookups both end in
 * CreateCustomerFromDataRowAsync, which adds the latest release version and then calls
 * SetCurrentSubscriptionLevelForCustomerAsync. That method combines active PayPal and Stripe
 * subscriptions, trial state, a free-for-life grant and fixed per-customer overrides into one
 * level, an enterprise amount and a billing plan id. It then hands them to one of four
 * SetupCustomerDO methods that fill in the limit fields. Loading a customer can itself write to
 * the database: a customer with no stored level and no primary subscription gets trial defaults
 * saved back. Edits follow a select, modify, save pattern: a row is fetched into a DataTable,
 * changed in memory and passed to SaveChangesAsync with the matching table name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;

namespace DordaNix.Library.MySqlDb
{
    /// <summary>
    /// Calls GetDbParameters, ExecuteSelectSQLAsync, ExecuteSQLAsync and SaveChangesAsync from
    /// BaseMySqlDbManager; the code here treats a null DataTable from ExecuteSelectSQLAsync as a
    /// failed query.
    /// </summary>
    public class MySqlDbManager : BaseMySqlDbManager
    {
        #region Constants

        /// <summary>
        /// Table names handed to SaveChangesAsync when a DataTable edited in memory is written
        /// back; the SELECT texts elsewhere spell the same tables with different casing.
        /// </summary>
        private const string TABLE_NAME_CUSTOMER = "customer";
        private const string TABLE_NAME_PAYPALSUBSCRIPTIONDATA = "paypalsubscriptiondata";
        private const string TABLE_NAME_STRIPESUBSCRIPTIONDATA = "stripesubscriptiondata";
        private const string TABLE_NAME_PAYMENTSRECEIVED = "paymentsreceived";
        /// <summary>
        /// Customer ids compared against the parsed CustomerId to apply fixed per-customer level
        /// and limit overrides in SetCurrentSubscriptionLevelForCustomerAsync and the
        /// SetupCustomerDO methods.
        /// </summary>
        private const long MELNOREX = 19022477;
        private const long CYRITIA = 39709699;
        private const long RALBEREX = 42822143;
        private const long SELVIREX = 30238161;
        private const long EVREVO_UK = 86254343;
        private const long RALNONOR = 19365588;
        private const long DRADAFEN = 12649877;
        private const long DRARATO = 25516979;
        private const long DRAVEMEX = 34721323;
        /// <summary>
        /// A password equal to this value makes GetCustomerByUserIdOrEmailAsync look the customer
        /// up by numeric id instead of checking credentials.
        /// </summary>
        private const string DesktopClientId = "<desktop-client-id>";

        #endregion Constants

        /// <summary>
        /// Only stores the connection string in the inherited _connectionString field; no query
        /// runs until a method is called.
        /// </summary>
        public MySqlDbManager(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Loads every ClientSettings row. A null table from the select helper is thrown as a
        /// server error rather than returned as an empty list.
        /// </summary>
        public async Task<List<ClientSetting>> GetClientSettings()
        {
            var sql = "SELECT * FROM ClientSettings";
            DataTable dt = await ExecuteSelectSQLAsync(sql);
            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            return await BaseModel.CreateFromDataTable<ClientSetting>("0", dt).ConfigureAwait(false);
        }

        /// <summary>
        /// Inserts a new Customer row built from the request plus fixed defaults, then reloads it
        /// through GetCustomerByIdAsync so the caller gets the fully computed object with limits
        /// filled in. Returns null when the save reports failure.
        /// </summary>
        public async Task<Customer> RegisterUser(long customerId, RegisterRequest request)
        {
            // The filter is expected to match no row: the select is used only to get a DataTable
            // with the Customer columns, so NewRow has the right schema and the added row is the
            // only change SaveChangesAsync has to write.
            var sql = "SELECT * FROM Customer WHERE CustomerId = -900";
            var dt = await ExecuteSelectSQLAsync(sql);

            var dr = dt.NewRow();
            dr["CustomerId"] = customerId;
            dr["FirstName"] = request.FirstName;
            dr["MiddleInitial"] = request.MiddleInitial;
            dr["LastName"] = request.LastName;
            dr["EmailAddress"] = request.EmailAddress;
            dr["CompanyName"] = request.CompanyName;
            dr["TelephoneNumber"] = request.TelephoneNumber;
            // UserId is given the email address, so the login query, which matches either column
            // against the same value, finds this customer by email.
            dr["UserId"] = request.EmailAddress;
            dr["Password"] = request.Password;
            dr["DateCreated"] = DateTime.UtcNow;
            dr["DateModified"] = DateTime.UtcNow;
            dr["Status"] = 0;
            // SALT is UtilsType.Encrypt of the plain password; ChangePassword recomputes it the
            // same way, so the Password and SALT columns stay paired.
            dr["SALT"] = UtilsType.Encrypt(request.Password);
            dr["IsGrantedFreeSubsForLife"] = false;
            dr["BillingStartDate"] = DateTime.UtcNow;
            dr["ParticipatesInEmailMktg"] = true;
            dr["isUseTrialWithoutPayPalGranted"] = true;
            dr["StopFlagging"] = true;			//by default, act like WL7.30 (stop flagging)
            dr["MinElapseTimeBetweenFlaggingInSecs"] = 60; //by default, 60 secs, to stay compliant with Ebay's API call limit
            dr["IsInsertionOfWLLogoPermitted"] = true;//by default, allow the WL logo to be added
            // The stored value becomes BillingPlanId when the customer is loaded, which routes the
            // limit setup to SetupCustomerDOForPlanID3 while the billing method is PayPal.
            dr["BillingMethod"] = 3; // everyone starts on "trial", which is normal billing
            // A null InitialSubscriptionLevel is stored as empty text, which
            // SetCurrentSubscriptionLevelForCustomerAsync treats as no level and replaces with the
            // GOLD trial default on the first load.
            dr["SubscriptionLevel"] = request.InitialSubscriptionLevel ?? string.Empty;
            dr["BillingStartDate"] = DateTime.UtcNow;
            dt.Rows.Add(dr);

            if (await SaveChangesAsync(dt, TABLE_NAME_CUSTOMER).ConfigureAwait(false))
            {
                // Reloading runs the full level computation, and because SubscriptionLevel may
                // still be blank this first load can also save the trial defaults to the new row.
                return await this.GetCustomerByIdAsync(customerId).ConfigureAwait(false);
            }

            return null;
        }

        /// <summary>
        /// Updates only the contact fields of an existing customer and returns null on success, or
        /// a message for a missing row or a failed save. Password, billing and subscription columns
        /// keep their stored values.
        /// </summary>
        public async Task<string> SaveCustomerAsync(Customer customer)
        {
            string errorMessage = null;

            var sql = "SELECT * FROM Customer WHERE CustomerId = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customer.CustomerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters).ConfigureAwait(false);

            // A failed select (null) and an unknown id (no rows) give the same "No such customer"
            // message.
            if (dt == null || dt.Rows.Count == 0)
            {
                errorMessage = "No such customer";
                return errorMessage;
            }

            var dr = dt.Rows[0];

            dr["FirstName"] = customer.FirstName;
            dr["MiddleInitial"] = customer.MiddleInitial;
            dr["LastName"] = customer.LastName;
            dr["EmailAddress"] = customer.EmailAddress;
            dr["CompanyName"] = customer.CompanyName;
            dr["TelephoneNumber"] = customer.TelephoneNumber;
            // Keeps UserId equal to the new email, so login by email keeps working after the email
            // changes.
            dr["UserId"] = customer.EmailAddress;
            dr["DateModified"] = DateTime.UtcNow;

            // The error text is set only when SaveChangesAsync returns false; otherwise null comes
            // back as the success value.
            if (!await SaveChangesAsync(dt, TABLE_NAME_CUSTOMER).ConfigureAwait(false))
            {
                errorMessage = "Error updating customer details";
            }

            return errorMessage;
        }

        /// <summary>
        /// Replaces a customer's password after checking the current one. Returns null on success,
        /// otherwise a message; both not-found and a failed select give "No such customer".
        /// </summary>
        public async Task<string> ChangePassword(long customerId, ChangePasswordRequest request, string csPwd = null)
        {
            string errorMessage = null;

            var sql = "SELECT * FROM Customer WHERE CustomerId = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters).ConfigureAwait(false);

            if (dt == null || dt.Rows.Count == 0)
            {
                errorMessage = "No such customer";
                return errorMessage;
            }

            var dr = dt.Rows[0];
            // The check passes when CurrentPassword equals the stored password or equals csPwd. C#
            // string comparison is ordinal, so "Secret" does not match "secret".
            if (dr["Password"] as string != request.CurrentPassword && request.CurrentPassword != csPwd)
            {
                errorMessage = "Invalid credentials";
                return errorMessage;
            }

            dr["Password"] = request.NewPassword;
            dr["DateModified"] = DateTime.UtcNow;
            // SALT is recomputed from the new password in the same step, so the row is never saved
            // with a new password and an old SALT.
            dr["SALT"] = UtilsType.Encrypt(request.NewPassword);

            if (!await SaveChangesAsync(dt, TABLE_NAME_CUSTOMER).ConfigureAwait(false))
            {
                errorMessage = "Error updating password";
            }

            return errorMessage;
        }

        /// <summary>
        /// Resolves a login either by customer id or by credentials. Returns the customer with a
        /// null error, or a null customer with a message.
        /// </summary>
        public async Task<(Customer, string error)> GetCustomerByUserIdOrEmailAsync(string userIdOrEmail, string password)
        {
            // With the DesktopClientId password and a numeric user field, no password column is
            // checked. An unknown id gives a null customer and a null error, and a failed select
            // throws from GetCustomerByIdAsync.
            if (password == DesktopClientId && long.TryParse(userIdOrEmail, out long customerId))
            {
                Customer customerById = await GetCustomerByIdAsync(customerId).ConfigureAwait(false);
                return (customerById, null);
            }

            // DesktopClientId with a non-numeric value such as "abc" cannot be an id, so it fails
            // here instead of falling through to the password query.
            if (password == DesktopClientId)
            {
                return (null, "Invalid customer Id: " + userIdOrEmail);
            }

            // @p1 is used twice, so one value is matched against both UserId and EmailAddress; the
            // password must equal the stored Password value.
            var sql = "SELECT * FROM Customer WHERE (UserId = @p1 OR EmailAddress = @p1) AND Password = @p2";
            var dbParameters = GetDbParameters(2);
            dbParameters[0].Value = userIdOrEmail;
            dbParameters[1].Value = password;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters).ConfigureAwait(false);
            // A failed select and a wrong user or password return different messages, so the
            // caller can tell a server problem from bad credentials.
            if (dt == null)
            {
                return (null, "Server error, please try again later");
            }
            else if (dt.Rows.Count == 0)
            {
                return (null, "Invalid credentials. Password is case-sensitive!");
            }

            // If several rows match, only the first is turned into a Customer.
            var customer = await CreateCustomerFromDataRowAsync(dt.Rows[0]).ConfigureAwait(false);
            return (customer, null);
        }

        /// <summary>
        /// Builds a Customer from a Customer row, adds the latest release version and runs the
        /// subscription computation. Each method here that returns a Customer goes through this
        /// one.
        /// </summary>
        private async Task<Customer> CreateCustomerFromDataRowAsync(DataRow drCustomer)
        {
            var customer = BaseModel.CreateFromDataRow<Customer>("0", drCustomer);
            // The (int) cast unboxes, so BillingMethod must come back as a 32-bit integer. It
            // seeds BillingPlanId, which the level computation later raises or overwrites.
            customer.BillingPlanId = (int)drCustomer["BillingMethod"];

            // query the releases table to determine the latest version of WL available
            var sql = "SELECT * FROM RELEASES ORDER BY ReleaseDate DESC LIMIT 1";
            DataTable dt = await ExecuteSelectSQLAsync(sql).ConfigureAwait(false);
            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            short majorReleaseVersion, minorReleaseVersion, buildVersion;
            string currentVersion = string.Empty;
            // An empty RELEASES table leaves LatestWLVersion as an empty string instead of
            // throwing.
            if (dt.Rows.Count > 0)
            {
                majorReleaseVersion = (short)dt.Rows[0]["MajorVersion"];
                minorReleaseVersion = (short)dt.Rows[0]["MinorVersion"];
                buildVersion = (short)dt.Rows[0]["BuildVersion"];
                // Each part is zero-padded: major 7, minor 30, build 12 give "07.30.0012". The
                // (short) casts unbox, so the three columns must be read as 16-bit integers.
                currentVersion = majorReleaseVersion.ToString("D2") + "." + minorReleaseVersion.ToString("D2") + "." + buildVersion.ToString("D4");
            }

            customer.LatestWLVersion = currentVersion;

            // Must run after the base fields are filled in, because it reads CustomerId,
            // SubscriptionLevel, BillingStartDate and IsGrantedFreeSubsForLife from the object.
            await SetCurrentSubscriptionLevelForCustomerAsync(customer).ConfigureAwait(false);

            return customer;
        }

        /// <summary>
        /// Returns null for an unknown id but throws when the select itself returns null, so
        /// callers can tell "not found" from a failed query.
        /// </summary>
        public async Task<Customer> GetCustomerByIdAsync(long customerId)
        {
            string sql = "SELECT * FROM Customer WHERE CustomerId = @p1";
            DbParameter[] dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            DataTable dt = await ExecuteSelectSQLAsync(sql, dbParameters).ConfigureAwait(false);

            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            if (dt.Rows.Count == 0)
            {
                return null;
            }

            Customer customer = await CreateCustomerFromDataRowAsync(dt.Rows[0]).ConfigureAwait(false);
            return customer;
        }

        /// <summary>
        /// Active here means Status NULL or empty; see the filter in the method below.
        /// </summary>
        public async Task<List<PaypalSubscription>> GetAllActivePayPalSubscriptionsForCustomerAsync(long customerId)
        {
            return await GetPayPalSubscriptionsForCustomerAsync(customerId, onlyActive: true);
        }

        /// <summary>
        /// Lists PayPal subscription rows for a customer, oldest first by DateOfSubscription. That
        /// order decides which row writes BillingMethod last in the level computation.
        /// </summary>
        public async Task<List<PaypalSubscription>> GetPayPalSubscriptionsForCustomerAsync(long customerId, bool onlyActive = false)
        {
            var sql = "SELECT * FROM PayPalSubscriptionData WHERE CustomerId = @p1";
            if (onlyActive)
            {
                // A row counts as active only while Status is NULL or empty.
                // UpdatePayPalSubscriptionStatus sets a non-empty status to end a subscription and
                // clears it back to NULL to reactivate it.
                sql = sql + " AND (Status IS NULL OR Status = '')";
            }
            sql = sql + " ORDER BY DateOfSubscription";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            // A failed select throws instead of returning an empty list, so the level computation
            // never mistakes a query failure for "no subscriptions".
            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            return await BaseModel.CreateFromDataTable<PaypalSubscription>("0", dt).ConfigureAwait(false);
        }

        /// <summary>
        /// Active Stripe subscriptions are those whose status is trialing, active or past_due.
        /// </summary>
        public async Task<List<StripeSubscription>> GetAllActiveStripeSubscriptionsForCustomerAsync(long customerId)
        {
            return await GetStripeSubscriptionsForCustomerAsync(customerId, onlyActive: true);
        }

        /// <summary>
        /// Lists Stripe subscription rows ordered by Created. In the level computation the last
        /// plan in this order sets the level, because that loop assigns the level instead of
        /// comparing it.
        /// </summary>
        public async Task<List<StripeSubscription>> GetStripeSubscriptionsForCustomerAsync(long customerId, bool onlyActive = false)
        {
            var sql = "SELECT * FROM StripeSubscriptionData WHERE CustomerId = @p1";
            if (onlyActive)
            {
                sql = sql + " AND Status IN ('trialing', 'active', 'past_due')";
            }
            sql = sql + " ORDER BY Created";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            var subscriptionsList = await BaseModel.CreateFromDataTable<StripeSubscription>("0", dt).ConfigureAwait(false);
            foreach (var subscription in subscriptionsList)
            {
                // Rows with no billing interval get one filled in memory only; nothing is saved
                // back. Beginner and Bronze plans become every 3 months and any other plan every
                // month. The plan match ignores case, so "bronze" and "BRONZE" both give 3.
                if (string.IsNullOrWhiteSpace(subscription.Interval))
                {
                    subscription.Interval = "month";
                    if (subscription.Plan.ToLower() == SubscriptionLevelEnum.Beginner.ToString().ToLower()
                        || subscription.Plan.ToLower() == SubscriptionLevelEnum.Bronze.ToString().ToLower())
                    {
                        subscription.Interval_Count = 3;
                    }
                    else
                    {
                        subscription.Interval_Count = 1;
                    }
                }
            }

            return subscriptionsList;
        }

        /// <summary>
        /// Writes the version reported by the caller straight into WLVersion. The row count from
        /// ExecuteSQLAsync is discarded, so an unknown CustomerId passes without notice.
        /// </summary>
        public async Task UpdateWLVersionForCustomer(Customer customer, string versionInUse)
        {
            var sql = "UPDATE Customer SET WLVersion = @p1 WHERE CustomerId = @p2";
            var dbParameters = GetDbParameters(2);
            dbParameters[0].Value = versionInUse;
            dbParameters[1].Value = customer.CustomerId;
            await ExecuteSQLAsync(sql, dbParameters).ConfigureAwait(false);
        }

        /// <summary>
        /// All payments for the customer, oldest first. The level computation only uses the count,
        /// to decide InTrialPeriod.
        /// </summary>
        public async Task<List<PaymentReceived>> GetAllPaymentsForCustomerAsync(long customerId)
        {
            var sql = "SELECT * FROM PaymentsReceived WHERE CustomerId = @p1 ORDER BY Payment_Date";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            if (dt == null)
            {
                throw new ApplicationException("Server error, please try again later");
            }

            return await BaseModel.CreateFromDataTable<PaymentReceived>("0", dt).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts the customer's PayPal subscriptions of any status except the NOLOGO item. It is
        /// used only when there are no active ones, to tell a returning customer from a new one.
        /// Under SQL comparison rules a row whose item_number is NULL also fails the != test and is
        /// not counted.
        /// </summary>
        public async Task<int> GetCountOfAllPaypalSubscriptionsAsync(long customerId)
        {
            var sql = "SELECT * FROM paypalsubscriptiondata WHERE CustomerId = @p1 AND item_number != 'NOLOGO'";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            return dt.Rows.Count;
        }

        /// <summary>
        /// Same count for Stripe rows, keyed on plan instead of item_number.
        /// </summary>
        public async Task<int> GetCountOfAllStripeSubscriptionsAsync(long customerId)
        {
            var sql = "SELECT * FROM stripesubscriptiondata WHERE CustomerId = @p1 AND plan != 'NOLOGO'";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = customerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            return dt.Rows.Count;
        }

        /// <summary>
        /// Saves the trial defaults chosen during a load (billing start, level and the date the
        /// level was set) back to the customer row. Does nothing when the row is missing or the
        /// select returns null.
        /// </summary>
        private async Task UpdateCustomerDefaultTrialSettingsAsync(Customer customer)
        {
            string sql = "SELECT * FROM customer WHERE CustomerId = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].DbType = DbType.Int64;
            dbParameters[0].Value = customer.CustomerId;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);

            if (dt != null && dt.Rows.Count > 0)
            {
                dt.Rows[0]["BillingStartDate"] = customer.BillingStartDate;
                dt.Rows[0]["SubscriptionLevel"] = customer.SubscriptionLevel;
                dt.Rows[0]["SubscriptionLevelSetOnDate"] = customer.SubscriptionLevelSetOnDate;
                await SaveChangesAsync(dt, TABLE_NAME_CUSTOMER);
            }
        }

        /// <summary>
        /// Sets CurrentSubscriptionLevel, BillingMethod, BillingPlanId, the limit fields and the
        /// trial flags in a fixed order: PayPal subscriptions, then Stripe, then the trial branch
        /// when neither gives a primary plan, then free-for-life, then per-id exceptions, and
        /// finally one SetupCustomerDO method. Each later stage can overwrite what an earlier one
        /// set, so reordering stages changes results. long.Parse throws FormatException if
        /// CustomerId is not numeric.
        /// </summary>
        private async Task SetCurrentSubscriptionLevelForCustomerAsync(Customer customer)
        {
            var customerId = long.Parse(customer.CustomerId);
            bool hasActivePayPalPrimarySubscription = false;
            bool hasActiveStripePrimarySubscription = false;
            bool hadPayPalSubscriptionInThePast = false;
            bool hadStripeSubscriptionInThePast = false;
            // FreePack is the starting value and also the value the trial branch falls back to
            // once the billing start date has passed.
            var highestSubscriptionLevelFound = SubscriptionLevelEnum.FreePack;
            // PayPal ENTERPRISE rows add to this; Stripe and trial enterprise plans set it to a
            // fixed figure. Only SetupCustomerDOForPlanID2 and SetupCustomerDOForPlanID3 read it.
            decimal totalMonthlySubscriptionAmountForEnterprise = default;
            // Highest Amount3 among WLMS rows; only the active-listings setup reads it.
            decimal maxSubscriptionAmount = default;
            var paypalSubscriptionInfos = await GetAllActivePayPalSubscriptionsForCustomerAsync(customerId).ConfigureAwait(false);
            // The history count is taken only when there are no active rows, so a customer with
            // any active subscription keeps the "had one in the past" flag false.
            if (paypalSubscriptionInfos.Count == 0)
            {
                var count = await GetCountOfAllPaypalSubscriptionsAsync(customerId);
                hadPayPalSubscriptionInThePast = count > 0;
            }

            var stripeSubscriptionInfos = await GetAllActiveStripeSubscriptionsForCustomerAsync(customerId).ConfigureAwait(false);
            if (stripeSubscriptionInfos.Count == 0)
            {
                var count = await GetCountOfAllStripeSubscriptionsAsync(customerId);
                hadStripeSubscriptionInThePast = count > 0;
            }

            foreach (var subscription in paypalSubscriptionInfos)
            {
                var planId = subscription.Item_Number;
                var subscriptionAmount = subscription.Amount3;
                // The case labels are exact, case-sensitive matches on Item_Number; an unlisted
                // value such as "gold" changes nothing.
                switch (planId)
                {
                    // WLMS raises the level to Platinum, tracks the highest amount and is the only
                    // plan that sets the ActiveListings billing method.
                    case "WLMS":
                        hasActivePayPalPrimarySubscription = true;
                        ////active listings subscription amount is higher, so this takes precedence over customer's base subscription level
                        if (subscriptionAmount > maxSubscriptionAmount)
                        {
                            maxSubscriptionAmount = subscriptionAmount;
                        }
                        // The < comparisons depend on the member order of SubscriptionLevelEnum,
                        // so PayPal rows can only raise the level: GOLD followed by BRONZE stays
                        // Gold.
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Platinum)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Platinum;
                        }
                        // Every primary row writes BillingMethod, so the last row in
                        // DateOfSubscription order decides it: WLMS then GOLD ends as PayPal, GOLD
                        // then WLMS ends as ActiveListings.
                        customer.BillingMethod = BillingPlanEnum.ActiveListings;
                        break;

                    case "BEGINNER":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Beginner)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Beginner;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "BRONZE":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Bronze)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Bronze;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "SILVER":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Silver)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Silver;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "GOLD":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Gold)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Gold;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "PLATINUM":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Platinum)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Platinum;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "DIAMOND":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Diamond)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Diamond;
                        }
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    // PayPal has a single ENTERPRISE item, mapped to Enterprise125, while Stripe
                    // names each enterprise tier separately.
                    case "ENTERPRISE":
                        hasActivePayPalPrimarySubscription = true;
                        if (highestSubscriptionLevelFound < SubscriptionLevelEnum.Enterprise125)
                        {
                            highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise125;
                        }
                        // Amounts of several ENTERPRISE rows add up: two rows of 100 give 200,
                        // which SetupCustomerDOForPlanID3 would map to 200000 active listings.
                        totalMonthlySubscriptionAmountForEnterprise += subscription.Amount3;
                        customer.BillingMethod = BillingPlanEnum.PayPal;
                        break;

                    case "NOLOGO":
                        // NOLOGO sets only this flag and does not count as a primary subscription,
                        // so a customer with nothing else still goes through the trial branch
                        // below.
                        customer.HasSubscribedForNoLogo = true; //seller subscribed to NoLogo, which means all listings from this customer must not be flagged
                        break;
                }
            }

            foreach (var subscription in stripeSubscriptionInfos)
            {
                var plan = subscription.Plan;
                // Stripe plans set the level outright, without the < guard, so they replace any
                // PayPal result and the last plan in Created order wins. Enterprise plans set a
                // fixed amount instead of adding to it.
                switch (plan)
                {
                    case "BEGINNER":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Beginner;
                        break;

                    case "BRONZE":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Bronze;
                        break;

                    case "SILVER":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Silver;
                        break;

                    case "GOLD":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Gold;
                        break;

                    case "PLATINUM":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Platinum;
                        break;

                    case "DIAMOND":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Diamond;
                        break;

                    case "ENTERPRISE_125":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise125;
                        totalMonthlySubscriptionAmountForEnterprise = 125;
                        break;

                    case "ENTERPRISE_150":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise150;
                        totalMonthlySubscriptionAmountForEnterprise = 150;
                        break;

                    case "ENTERPRISE_200":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise200;
                        totalMonthlySubscriptionAmountForEnterprise = 200;
                        break;

                    case "ENTERPRISE_250":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise250;
                        totalMonthlySubscriptionAmountForEnterprise = 250;
                        break;

                    case "ENTERPRISE_300":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise300;
                        totalMonthlySubscriptionAmountForEnterprise = 300;
                        break;

                    case "ENTERPRISE_500":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise500;
                        totalMonthlySubscriptionAmountForEnterprise = 500;
                        break;

                    case "NOLOGO":
                        customer.HasSubscribedForNoLogo = true; //seller subscribed to NoLogo, which means all listings from this customer must not be flagged
                        break;
                }

                // Any Stripe plan other than NOLOGO, including a name no case matched, counts as
                // primary, sets the PayPal billing method and raises BillingPlanId to at least 2.
                if (plan != "NOLOGO")
                {
                    hasActiveStripePrimarySubscription = true;
                    customer.BillingMethod = BillingPlanEnum.PayPal;
                    if (customer.BillingPlanId < 2)
                    {
                        customer.BillingPlanId = 2;
                    }
                }
            }

            // Trial branch: runs when neither provider supplied a primary subscription.
            // NOLOGO-only customers land here too.
            if (!hasActivePayPalPrimarySubscription && !hasActiveStripePrimarySubscription)
            {
                // Only a blank stored level triggers the defaults. After the save below the level
                // is no longer blank, so this block normally runs once per customer.
                if (string.IsNullOrWhiteSpace(customer.SubscriptionLevel))
                {
                    customer.SubscriptionLevel = "GOLD";  // initial subscription level is GOLD for trial
                    customer.SubscriptionLevelSetOnDate = DateTime.UtcNow;

                    // keep in sync with billing cron
                    // Win #7618 - Start - Forced 15 Day Trial
                    var overriddenTrialDate = DateTime.UtcNow.AddDays(15);
                    // The start date only ever moves later, and only for customers with no
                    // subscription history. A customer who registered today, with BillingStartDate
                    // set to now, gets it pushed 15 days ahead, while one with a past PayPal or
                    // Stripe row keeps the stored date.
                    if (overriddenTrialDate > customer.BillingStartDate && !hadPayPalSubscriptionInThePast && !hadStripeSubscriptionInThePast)
                    {
                        customer.BillingStartDate = overriddenTrialDate;
                    }
                    // Win #7618 - End - Forced 15 Day Trial

                    await UpdateCustomerDefaultTrialSettingsAsync(customer);
                }

                customer.BillingMethod = BillingPlanEnum.PayPal;
                // Raises the plan to at least 3; the line at the end of this branch then sets it
                // to exactly 3.
                if (customer.BillingPlanId < 3)
                {
                    customer.BillingPlanId = 3;
                }

                // Win #7653 - Start - TEMP - forced paid account
                switch (customer.SubscriptionLevel)
                {
                    // Maps the stored level text using the same exact names as the Stripe plans.
                    // Any other text leaves the level at FreePack, since no earlier stage raised
                    // it in this branch.
                    case "BEGINNER":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Beginner;
                        break;

                    case "BRONZE":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Bronze;
                        break;

                    case "SILVER":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Silver;
                        break;

                    case "GOLD":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Gold;
                        break;

                    case "PLATINUM":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Platinum;
                        break;

                    case "DIAMOND":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Diamond;
                        break;

                    case "ENTERPRISE_125":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise125;
                        totalMonthlySubscriptionAmountForEnterprise = 125;
                        break;

                    case "ENTERPRISE_150":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise150;
                        totalMonthlySubscriptionAmountForEnterprise = 150;
                        break;

                    case "ENTERPRISE_200":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise200;
                        totalMonthlySubscriptionAmountForEnterprise = 200;
                        break;

                    case "ENTERPRISE_250":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise250;
                        totalMonthlySubscriptionAmountForEnterprise = 250;
                        break;

                    case "ENTERPRISE_300":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise300;
                        totalMonthlySubscriptionAmountForEnterprise = 300;
                        break;

                    case "ENTERPRISE_500":
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise500;
                        totalMonthlySubscriptionAmountForEnterprise = 500;
                        break;
                }
                // Win #7653 - End - TEMP - forced paid account

                var utcNow = DateTime.UtcNow;
                // Once the billing start date is in the past the trial level gives way to
                // FreePack. With a start date 15 days after registration and a GOLD default, day
                // 10 gives Gold and day 16 gives FreePack.
                if (customer.BillingStartDate < utcNow)
                {
                    highestSubscriptionLevelFound = SubscriptionLevelEnum.FreePack;
                }

                customer.BillingMethod = BillingPlanEnum.PayPal;
                // Plan 3 is forced whatever the stored value was, so the trial path ends in
                // SetupCustomerDOForPlanID3 unless a later stage changes the plan.
                customer.BillingPlanId = 3;
            }

            // Free-for-life overrides every earlier stage with Enterprise500, an amount of 500 and
            // plan 3; only the per-id exceptions below can change it again.
            if (customer.IsGrantedFreeSubsForLife)
            {
                highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise500;

                totalMonthlySubscriptionAmountForEnterprise = 500;
                customer.BillingMethod = BillingPlanEnum.PayPal;
                customer.BillingPlanId = 3;
            }

            #region Hardcoded Exceptions

            // Records whether a per-id rule fired, so the billing method can be forced to PayPal;
            // that makes the plan-id dispatch run instead of the active-listings setup.
            var isException = false;
            switch (customerId)
            {
                case MELNOREX:
                    isException = true;
                    highestSubscriptionLevelFound = SubscriptionLevelEnum.Enterprise125;
                    // MELNOREX gets Enterprise125 with an amount of 200 on plan 3, which
                    // SetupCustomerDOForPlanID3 turns into 200000 active listings with unlimited
                    // accounts and sites.
                    totalMonthlySubscriptionAmountForEnterprise = 200;
                    customer.BillingPlanId = 3;
                    break;

                case SELVIREX:
                    // SELVIREX gets Silver on plan 2 only before a fixed cutoff. The check
                    // compares local time from DateTime.Now; after the cutoff nothing special
                    // applies and the normal result stands.
                    if (DateTime.Now < new DateTime(2022, 11, 23))
                    {
                        isException = true;
                        highestSubscriptionLevelFound = SubscriptionLevelEnum.Silver;
                        customer.BillingPlanId = 2;
                    }
                    break;
            }

            if (isException)
            {
                customer.BillingMethod = BillingPlanEnum.PayPal;
            }
            #endregion Hardcoded Exceptions

            // The level is stored before dispatch because each SetupCustomerDO method reads
            // CurrentSubscriptionLevel.
            customer.CurrentSubscriptionLevel = highestSubscriptionLevelFound;

            // Every branch above writes BillingMethod, so the non-PayPal default is reached only
            // when the last primary PayPal row was WLMS and no Stripe primary, trial branch,
            // free-for-life grant or exception reset the method.
            switch (customer.BillingMethod)
            {
                case BillingPlanEnum.PayPal:
                    // Post #7312 - PayPal UPGRADE
                    if (customer.BillingPlanId <= 1)
                    {
                        SetupCustomerDOForPlanID1(customer);
                    }
                    else if (customer.BillingPlanId == 2)
                    {
                        // Post #7312 - PayPal UPGRADE
                        SetupCustomerDOForPlanID2(customer, totalMonthlySubscriptionAmountForEnterprise);
                    }
                    else
                    {
                        // Post #7312 - PayPal UPGRADE
                        SetupCustomerDOForPlanID3(customer, totalMonthlySubscriptionAmountForEnterprise);
                    }
                    break;

                default:
                    // The active-listings setup receives the highest WLMS amount, not the
                    // enterprise total.
                    SetupCustomerDOForActiveListingsBasedSubscription(maxSubscriptionAmount, customer);
                    break;
            }

            //Get all payments received for this customer...if none, this is a potential candidate for a trial period
            var paymentReceivedInfos = await GetAllPaymentsForCustomerAsync(customerId).ConfigureAwait(false);
            // InTrialPeriod depends only on there being no payment rows and no free-for-life
            // grant; dates play no part.
            customer.InTrialPeriod = (paymentReceivedInfos.Count == 0) && !customer.IsGrantedFreeSubsForLife;
            // Eligible for a trial only when none of the four flags is set. The non-short-circuit
            // | gives the same result as || here because all operands are plain bools.
            customer.IsEligibleForTrial = hasActivePayPalPrimarySubscription | hasActiveStripePrimarySubscription | hadPayPalSubscriptionInThePast | hadStripeSubscriptionInThePast ? false : true;
        }

        /// <summary>
        /// Sets limits from the highest WLMS amount using tiers checked from the top down, so the
        /// first threshold reached wins. An amount of 40 fails 75, 60 and 45 and lands on the 35
        /// tier: 5000 active listings, 3 accounts, 2 sites and data export. An amount under 5 sets
        /// none of these fields and leaves whatever the object already held.
        /// </summary>
        private static void SetupCustomerDOForActiveListingsBasedSubscription(decimal subscriptionAmount, Customer customer)
        {
            var customerId = long.Parse(customer.CustomerId);
            if (subscriptionAmount >= 75)
            {
                customer.HasSubscribedForDataExport = true; //Since Platinum subscription level will be dependent on active listings subscription plan, allow for Data Export feature
                customer.MaxNbrOfActiveListingsAllowed = int.MaxValue;
                customer.MaxNbrOfListingsAllowed = int.MaxValue;
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;
            }
            else if (subscriptionAmount >= 60)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfActiveListingsAllowed = 10000;
                customer.MaxNbrOfListingsAllowed = 10000;
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 3;
            }
            else if (subscriptionAmount >= 45)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfActiveListingsAllowed = 7500;
                customer.MaxNbrOfListingsAllowed = 7500;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 35)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfActiveListingsAllowed = 5000;
                customer.MaxNbrOfListingsAllowed = 5000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 30)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfActiveListingsAllowed = 2500;
                customer.MaxNbrOfListingsAllowed = 5000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 25)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfActiveListingsAllowed = 1000;
                customer.MaxNbrOfListingsAllowed = 5000;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 20)
            {
                customer.HasSubscribedForDataExport = false;
                customer.MaxNbrOfActiveListingsAllowed = 500;
                customer.MaxNbrOfListingsAllowed = 2500;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 15)
            {
                customer.HasSubscribedForDataExport = false;
                customer.MaxNbrOfActiveListingsAllowed = 250;
                customer.MaxNbrOfListingsAllowed = 2500;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 10)
            {
                customer.HasSubscribedForDataExport = false;
                customer.MaxNbrOfActiveListingsAllowed = 100;
                customer.MaxNbrOfListingsAllowed = 2500;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
            }
            else if (subscriptionAmount >= 5)
            {
                customer.HasSubscribedForDataExport = false;
                customer.MaxNbrOfActiveListingsAllowed = 50;
                customer.MaxNbrOfListingsAllowed = 1000;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 1;
            }

            // After the tiers, the total listing cap is lifted to int.MaxValue for every customer
            // except EVREVO_UK from a fixed cutoff date on, so the MaxNbrOfListingsAllowed values
            // set above only last for that customer.
            var uncappedInventory = true;

            if (DateTime.UtcNow >= new DateTime(2016, 6, 1, 0, 0, 0, DateTimeKind.Utc) && customerId == EVREVO_UK)
            {
                uncappedInventory = false;
            }

            if (uncappedInventory)
            {
                customer.MaxNbrOfListingsAllowed = int.MaxValue;
            }
        }

        /// <summary>
        /// Plan 1 limits by level. Only Diamond and Platinum turn on data export; for other levels
        /// the flag keeps its earlier value. Levels with no case, including FreePack, Beginner and
        /// every enterprise level, get 100 active listings, one account and one site.
        /// </summary>
        private static void SetupCustomerDOForPlanID1(Customer customer)
        {
            switch (customer.CurrentSubscriptionLevel)
            {
                case SubscriptionLevelEnum.Diamond:
                    customer.HasSubscribedForDataExport = true;
                    customer.MaxNbrOfActiveListingsAllowed = int.MaxValue;
                    customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                    customer.MaxNbrOfSitesAllowed = int.MaxValue;
                    break;

                case SubscriptionLevelEnum.Platinum:
                    customer.MaxNbrOfActiveListingsAllowed = 25000;
                    customer.MaxNbrOfeBayAccountsAllowed = 10;
                    customer.MaxNbrOfSitesAllowed = 10;
                    customer.HasSubscribedForDataExport = true;
                    break;

                case SubscriptionLevelEnum.Gold:
                    customer.MaxNbrOfActiveListingsAllowed = 2500;
                    customer.MaxNbrOfeBayAccountsAllowed = 5;
                    customer.MaxNbrOfSitesAllowed = 2;
                    break;

                case SubscriptionLevelEnum.Silver:
                    customer.MaxNbrOfActiveListingsAllowed = 1000;
                    customer.MaxNbrOfeBayAccountsAllowed = 3;
                    customer.MaxNbrOfSitesAllowed = 1;
                    break;

                case SubscriptionLevelEnum.Bronze:
                    customer.MaxNbrOfActiveListingsAllowed = 500;
                    customer.MaxNbrOfeBayAccountsAllowed = 1;
                    customer.MaxNbrOfSitesAllowed = 1;
                    break;

                default:
                    customer.MaxNbrOfActiveListingsAllowed = 100;
                    customer.MaxNbrOfeBayAccountsAllowed = 1;
                    customer.MaxNbrOfSitesAllowed = 1;
                    break;
            }

            // Normalises BillingPlanId to 1, which matters when the stored value was 0 or
            // negative.
            customer.BillingPlanId = 1;
            customer.MaxNbrOfListingsAllowed = int.MaxValue;
        }

        /// <summary>
        /// Plan 2 limits. Each branch first writes the active-listing cap into
        /// MaxNbrOfListingsAllowed; that value is then copied to MaxNbrOfActiveListingsAllowed
        /// before the total cap is lifted to int.MaxValue.
        /// </summary>
        private static void SetupCustomerDOForPlanID2(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
        {
            var customerId = long.Parse(customer.CustomerId);
            if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Enterprise125)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;
                // For Enterprise125 the cap scales with the enterprise amount: 500 or more is
                // unlimited, 200 gives 300000, 150 gives 200000, and anything below 150 gives
                // 100000.
                if (totalMonthlySubscriptionAmountForEnterprise >= 500)
                {
                    customer.MaxNbrOfListingsAllowed = int.MaxValue;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 300)
                {
                    customer.MaxNbrOfListingsAllowed = 500000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 250)
                {
                    customer.MaxNbrOfListingsAllowed = 400000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 200)
                {
                    customer.MaxNbrOfListingsAllowed = 300000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 150)
                {
                    customer.MaxNbrOfListingsAllowed = 200000;
                }
                else
                {
                    customer.MaxNbrOfListingsAllowed = 100000;
                }
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;
                customer.MaxNbrOfListingsAllowed = 50000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;
                customer.MaxNbrOfListingsAllowed = 25000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 3;
                customer.MaxNbrOfListingsAllowed = 10000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
                customer.MaxNbrOfListingsAllowed = 5000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
                customer.MaxNbrOfListingsAllowed = 2500;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Beginner)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 1;
                customer.MaxNbrOfListingsAllowed = 1000;
            }
            else
            {
                // Levels without a branch above, such as FreePack, get one account, one site and
                // 250 active listings.
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
                customer.MaxNbrOfListingsAllowed = 250;
            }
            // These two lines must stay in this order; swapped, every active-listing cap would
            // become int.MaxValue.
            customer.MaxNbrOfActiveListingsAllowed = customer.MaxNbrOfListingsAllowed;
            customer.MaxNbrOfListingsAllowed = int.MaxValue;

            // Per-id adjustments run after the general limits so they can change them.
            switch (customerId)
            {
                case RALNONOR:
                    if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
                    {
                        // Bronze on plan 2 normally allows 2 accounts; for RALNONOR this raises it
                        // to 3.
                        customer.MaxNbrOfeBayAccountsAllowed = 3;
                    }
                    break;

                case DRADAFEN:
                    if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
                    {
                        // Only the level name changes for DRADAFEN; the Silver limits already set
                        // above stay in place.
                        customer.CurrentSubscriptionLevel = SubscriptionLevelEnum.Gold;
                    }
                    break;

                case DRARATO:
                    // DRARATO gets the NoLogo flag whatever its level.
                    customer.HasSubscribedForNoLogo = true;
                    break;

                case MELNOREX:
                    // the below extra needs to be applied after WL is the subscription level related update
                    if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
                    {
                        // MELNOREX replaces the Platinum figure of 25000 with 100000.
                        customer.MaxNbrOfActiveListingsAllowed = 100000;
                    }
                    break;

                case DRAVEMEX:
                    // the below extra needs to be applied after WL is the subscription level related update
                    if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
                    {
                        // DRAVEMEX adds to the Platinum figure instead of replacing it: 25000 +
                        // 100000 = 125000.
                        customer.MaxNbrOfActiveListingsAllowed += 100000;
                    }
                    break;
            }
        }

        /// <summary>
        /// Plan 3 limits, reached whenever BillingPlanId is 3 or more, which the trial and
        /// free-for-life stages force. Unlike plan 2, each level's figure goes straight into
        /// MaxNbrOfActiveListingsAllowed and sits one step lower: Gold gets 5000 here against 10000
        /// on plan 2.
        /// </summary>
        private static void SetupCustomerDOForPlanID3(Customer customer, decimal totalMonthlySubscriptionAmountForEnterprise)
        {
            if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Enterprise125)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = int.MaxValue;
                customer.MaxNbrOfSitesAllowed = int.MaxValue;
                // Enterprise125 amount ladder: 500 or more is unlimited, 200 gives 200000, 150
                // gives 100000, and below 150 gives 50000.
                if (totalMonthlySubscriptionAmountForEnterprise >= 500)
                {
                    customer.MaxNbrOfActiveListingsAllowed = int.MaxValue;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 300)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 400000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 250)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 300000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 200)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 200000;
                }
                else if (totalMonthlySubscriptionAmountForEnterprise >= 150)
                {
                    customer.MaxNbrOfActiveListingsAllowed = 100000;
                }
                else
                {
                    customer.MaxNbrOfActiveListingsAllowed = 50000;
                }
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Diamond)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 10;
                customer.MaxNbrOfSitesAllowed = 10;
                customer.MaxNbrOfActiveListingsAllowed = 25000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Platinum)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 5;
                customer.MaxNbrOfSitesAllowed = 5;
                customer.MaxNbrOfActiveListingsAllowed = 10000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Gold)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 3;
                customer.MaxNbrOfSitesAllowed = 2;
                customer.MaxNbrOfActiveListingsAllowed = 5000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Silver)
            {
                customer.HasSubscribedForDataExport = true;
                customer.MaxNbrOfeBayAccountsAllowed = 2;
                customer.MaxNbrOfSitesAllowed = 2;
                customer.MaxNbrOfActiveListingsAllowed = 2500;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Bronze)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
                customer.MaxNbrOfActiveListingsAllowed = 1000;
            }
            else if (customer.CurrentSubscriptionLevel == SubscriptionLevelEnum.Beginner)
            {
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
                customer.MaxNbrOfActiveListingsAllowed = 500;
            }
            else
            {
                // Levels without a branch above, FreePack for example, get one account, one site
                // and 250 active listings.
                customer.MaxNbrOfeBayAccountsAllowed = 1;
                customer.MaxNbrOfSitesAllowed = 1;
                customer.MaxNbrOfActiveListingsAllowed = 250;
            }

            // Total listings are always unlimited on plan 3; only the active-listing cap varies.
            customer.MaxNbrOfListingsAllowed = int.MaxValue;
        }

        /// <summary>
        /// Returns the raw DataTable of customers with that email, or null from a failed select,
        /// without building Customer objects or running the level computation.
        /// </summary>
        public async Task<DataTable> GetCustomerByEmailAddressAsync(string emailAddress)
        {
            var sql = "SELECT * FROM customer WHERE EmailAddress = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = emailAddress;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);
            return dt;
        }

        /// <summary>
        /// Raw rows for one PayPal subscr_id; the result is not null-checked here, so callers see a
        /// failed select as null.
        /// </summary>
        public async Task<DataTable> GetPaypalSubscriptionDataBySubscrIdAsync(string subscr_id)
        {
            string sql = "SELECT * FROM paypalsubscriptiondata WHERE subscr_id = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = subscr_id;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters).ConfigureAwait(false);
            return dt;
        }

        /// <summary>
        /// Raw PayPal subscription rows matched on payer_email, which can differ from the
        /// customer's own EmailAddress column.
        /// </summary>
        public async Task<DataTable> GetPaypalSubscriptionDataByEmailAddressAsync(string emailAddress)
        {
            string sql = "SELECT * FROM paypalsubscriptiondata WHERE payer_email = @p1";
            var dbParameters = GetDbParameters(1);
            dbParameters[0].Value = emailAddress;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);
            return dt;
        }

        /// <summary>
        /// Both the transaction id and the status must match, so the same txn_id with a different
        /// Payment_status is not returned.
        /// </summary>
        public async Task<DataTable> GetPaymentReceivedByTxnIdAndStatus(string txn_id, string payment_status)
        {
            string sql = "SELECT * FROM paymentsreceived WHERE txn_id = @p1 AND Payment_status = @p2";
            var dbParameters = GetDbParameters(2);
            dbParameters[0].Value = txn_id;
            dbParameters[1].Value = payment_status;
            var dt = await ExecuteSelectSQLAsync(sql, dbParameters);
            return dt;
        }

        /// <summary>
        /// Passes the PayPal subscription table name, so the DataTable given here should hold rows
        /// read from paypalsubscriptiondata; the save result is not returned.
        /// </summary>
        public async Task SaveChangesToPayPalSubscriptionDataTable(DataTable dtPayPalSubscriptionData)
        {
            await SaveChangesAsync(dtPayPalSubscriptionData, TABLE_NAME_PAYPALSUBSCRIPTIONDATA).ConfigureAwait(false);
        }

        /// <summary>
        /// Same write-back for paymentsreceived rows; the caller gets no indication of whether the
        /// save succeeded.
        /// </summary>
        public async Task SaveChangesToPaymentReceived(DataTable dtPaymentsReceived)
        {
            await SaveChangesAsync(dtPaymentsReceived, TABLE_NAME_PAYMENTSRECEIVED).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the ExecuteSQLAsync task without awaiting it. A non-blank status ends the
        /// subscription and stamps DateCancelled with the current UTC time. A null, empty or
        /// whitespace status clears both columns, which makes the row active again for
        /// GetPayPalSubscriptionsForCustomerAsync.
        /// </summary>
        public Task<int> UpdatePayPalSubscriptionStatus(string subscr_id, string updatedStatus)
        {
            if (!string.IsNullOrWhiteSpace(updatedStatus))
            {
                var sql = "UPDATE paypalsubscriptiondata SET Status = @p1, DateCancelled = @p2 WHERE subscr_id = @p3";
                var dbParameters = GetDbParameters(3);
                dbParameters[0].Value = updatedStatus;
                dbParameters[1].Value = DateTime.UtcNow;
                dbParameters[2].Value = subscr_id;

                return ExecuteSQLAsync(sql, dbParameters);
            }
            else
            {
                var sql = "UPDATE paypalsubscriptiondata SET Status = null, DateCancelled = null WHERE subscr_id = @p1";
                var dbParameters = GetDbParameters(1);
                dbParameters[0].Value = subscr_id;

                return ExecuteSQLAsync(sql, dbParameters);
            }
        }

    }
}
