/*
 * Receives PayPal Instant Payment Notification requests through an Azure Functions HTTP trigger,
 * checks each one with PayPal, and records it in two stores. Run reads the fields from the POST
 * body or from the URL query, sends them back to PayPal with cmd=_notify-validate, and only on a
 * VERIFIED reply decodes them into an IpnMessage. The message is handled twice in a fixed order:
 * first ProcessMessageAsync writes to MySQL through MySqlDbManager, then
 * ProcessMessageForCosmosDbAsync writes to the IDbManager store. Each path resolves a customer id
 * and then switches on txn_type to save a subscription sign-up, set a subscription status, or
 * upsert a payment keyed by transaction id and status. Any exception ends the request with a 500,
 * so a failure in the MySQL step leaves the second store unwritten.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Azure.Functions.Worker;
using Microsoft.Extensions.Logging;
using Microsoft.Azure.Functions.Worker.Http;
using System.Net;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Types;
using DordaNix.Library.DataAccess.Models;
using System.Collections.Specialized;
using System.Web;
using System.Data;
using System.Globalization;

namespace DordaNix.Library.BackgroundTasks.PayPal
{
    public class PayPalIpnHandler
    {
        /// <summary>
        /// Values compared with txn_type in both dispatch switches; PAYPAL_TXN_TYPE_SUBSCR_EOT is
        /// not used in either switch, so such messages fall to the default branch and change
        /// nothing.
        /// </summary>
        private const string PAYPAL_TXN_TYPE_SUBSCR_SIGNUP = "subscr_signup";
        private const string PAYPAL_TXN_TYPE_SUBSCR_EOT = "subscr_eot";
        private const string PAYPAL_TXN_TYPE_SUBSCR_FAILED = "subscr_failed";
        private const string PAYPAL_TXN_TYPE_SUSPENDED = "recurring_payment_suspended_due_to_max_failed_payment";
        private const string PAYPAL_TXN_TYPE_SUBSCR_CANCEL = "subscr_cancel";
        private const string PAYPAL_TXN_TYPE_SUBSCR_PAYMENT = "subscr_payment";
        private const string PAYPAL_TXN_TYPE_INVOICE_PAYMENT = "invoice_payment";
        private const string PAYPAL_TXN_TYPE_WEB_ACCEPT = "web_accept";
        private const string PAYPAL_TXN_TYPE_SEND_MONEY = "send_money";

        /// <summary>
        /// Status strings written by the suspend and cancel paths in both stores; a received
        /// payment writes null over them instead.
        /// </summary>
        private const string SUBSCR_STATUS_SUSPENDED = "Suspended";
        private const string SUBSCR_STATUS_CANCELLED = "Cancelled";
        /// <summary>
        /// Built by the constructor from configuration, not injected, so every handler instance
        /// owns its own MySQL manager.
        /// </summary>
        private readonly MySqlDbManager mySqlDbManager;
        /// <summary>
        /// Injected store used only by the ...ForCosmosDbAsync methods.
        /// </summary>
        private readonly IDbManager cdb;
        /// <summary>
        /// Used only by VerifyIpnAsync to post the notification back to PayPal.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly ILogger log;

        /// <summary>
        /// The MySQL connection string comes from the "MySqlConnectionString" configuration key,
        /// while the other store, the HTTP client and the logger come from dependency injection.
        /// </summary>
        public PayPalIpnHandler(IDbManager cdb, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, IConfiguration configuration)
        {
            this.log = loggerFactory.CreateLogger<PayPalIpnHandler>();

            var mySqlConnectionString = configuration.GetValue<string>("MySqlConnectionString");

            this.mySqlDbManager = new MySqlDbManager(mySqlConnectionString);

            this.cdb = cdb;
            this.httpClient = httpClientFactory.CreateClient();
        }


        /// <summary>
        /// Returns 400 when PayPal does not verify the message, 200 after both stores are updated,
        /// and 500 with the exception text on any failure, including a failed verification call.
        /// </summary>
        public async Task<HttpResponseData> Run(
         HttpRequestData req)
        {
            log.LogInformation($"C# HTTP trigger function PayPalIpnHandler processed a request.");

            var response = req.CreateResponse();

            try
            {
                string result = null;
                string qs;
                NameValueCollection coll;

                // HttpMethod.Post.ToString() is "POST", so only a request whose method is exactly
                // that reads the body; every other method reads the URL query, which keeps its
                // leading '?' for VerifyIpnAsync to strip.
                if (req.Method == System.Net.Http.HttpMethod.Post.ToString())
                {
                    using (var sr = new System.IO.StreamReader(req.Body))
                    {
                        // The raw text is kept in qs because verification must echo the fields
                        // back exactly as received; the parsed collection is used only for
                        // decoding.
                        qs = await sr.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
                        coll = System.Web.HttpUtility.ParseQueryString(qs);
                    }
                }
                else
                {
                    qs = req.Url.Query;
                    coll = HttpUtility.ParseQueryString(qs);
                }

                // Verification comes before decoding and before any write, so an unverified
                // request never touches either store.
                var verified = await VerifyIpnAsync(qs).ConfigureAwait(continueOnCapturedContext: false);

                if (!verified)
                {
                    result = "Invalid request received";
                    response.StatusCode = HttpStatusCode.BadRequest;
                    response.WriteString(result);
                    return response;
                }

                // Decoding happens after verification, so a malformed numeric field in a verified
                // message surfaces as a 500 through the catch block rather than as a 400.
                var message = DecodeQueryString(coll);

                await ProcessMessageAsync(message).ConfigureAwait(continueOnCapturedContext: false);

                // Runs only after the MySQL step completes; it resolves the customer id again and
                // may remap it, so the two stores can hold different ids for the same message.
                await ProcessMessageForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);

                response.StatusCode = HttpStatusCode.OK;
                await response.WriteStringAsync("Message successfully processed").ConfigureAwait(continueOnCapturedContext: false);

                return response;
            }
            catch (Exception ex)
            {
                // The full stack trace goes to the log while the response body carries only the
                // exception message.
                log.LogError(ex.Message + Environment.NewLine + ex.StackTrace);

                response.StatusCode = HttpStatusCode.InternalServerError;
                await response.WriteStringAsync(ex.Message).ConfigureAwait(continueOnCapturedContext: false);

                return response;
            }
        }

        /// <summary>
        /// Sets message.CustomerId first because every branch below stores it; txn types not
        /// listed, including subscr_eot, are ignored without error.
        /// </summary>
        private async Task ProcessMessageAsync(IpnMessage message)
        {
            message.CustomerId = await DetermineCustomerIdFromIpnMessageAsync(message).ConfigureAwait(continueOnCapturedContext: false);

            switch (message.txn_type)
            {
                case PAYPAL_TXN_TYPE_SUBSCR_SIGNUP:
                    await SavePayPalSubscriptionDataAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                // A failed subscription payment and PayPal's suspension after repeated failures
                // both set the same Suspended status.
                case PAYPAL_TXN_TYPE_SUBSCR_FAILED:
                    await SuspendPayPalSubscriptionAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUSPENDED:
                    await SuspendPayPalSubscriptionAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUBSCR_CANCEL:
                    await CancelPayPalSubscriptionAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                // All four one-time and recurring payment types share the same upsert into the
                // payment table.
                case PAYPAL_TXN_TYPE_SUBSCR_PAYMENT:
                    await InsertPaymentReceivedAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_INVOICE_PAYMENT:
                    await InsertPaymentReceivedAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_WEB_ACCEPT:
                    await InsertPaymentReceivedAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SEND_MONEY:
                    await InsertPaymentReceivedAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the status of the row matched by subscr_id; what happens when no row matches is
        /// up to UpdatePayPalSubscriptionStatus.
        /// </summary>
        private async Task SuspendPayPalSubscriptionAsync(IpnMessage message)
        {
            await mySqlDbManager.UpdatePayPalSubscriptionStatus(message.subscr_id, SUBSCR_STATUS_SUSPENDED).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task CancelPayPalSubscriptionAsync(IpnMessage message)
        {
            await mySqlDbManager.UpdatePayPalSubscriptionStatus(message.subscr_id, SUBSCR_STATUS_CANCELLED).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Upserts one payment row keyed by txn_id and payment_status, so a repeated notification
        /// with the same status overwrites its row while a status change, such as Pending followed
        /// by Completed, adds a second row; afterwards the subscription status is cleared.
        /// </summary>
        private async Task InsertPaymentReceivedAsync(IpnMessage message)
        {
            DataTable myTable = await mySqlDbManager.GetPaymentReceivedByTxnIdAndStatus(message.txn_id, message.payment_status).ConfigureAwait(continueOnCapturedContext: false);
            DataRow dataRow;
            // Only the first matching row is reused; a new row is added to the same table so
            // SaveChangesToPaymentReceived sees it as an insert.
            if (myTable.Rows.Count > 0)
            {
                dataRow = myTable.Rows[0];
            }
            else
            {
                dataRow = myTable.NewRow();
                myTable.Rows.Add(dataRow);
            }

            // The trailing PST or PDT is not a format specifier, so it is matched as literal text:
            // "10:15:30 Mar 04, 2021 PDT" parses to 10:15:30 with an Unspecified kind and no
            // time-zone shift applied.
            var formats = new[] { "HH:mm:ss MMM dd, yyyy PST", "HH:mm:ss MMM dd, yyyy PDT" };

            dataRow["CustomerId"] = message.CustomerId;
            // ParseExact throws on a null payment_date or any other layout, which ends the request
            // with a 500 before this row is saved.
            dataRow["Payment_date"] = DateTime.ParseExact(message.payment_date, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            dataRow["Payment_status"] = message.payment_status;
            dataRow["Payment_type"] = message.payment_type;
            dataRow["Payment_gross"] = message.payment_gross;
            // A blank or missing tax is stored as a database null rather than an empty string.
            if (!string.IsNullOrWhiteSpace(message.tax))
            {
                dataRow["Tax"] = message.tax;
            }
            else
            {
                dataRow["Tax"] = DBNull.Value;
            }
            dataRow["Payment_fee"] = message.payment_fee;
            dataRow["Mc_gross"] = message.mc_gross;
            dataRow["Mc_fee"] = message.mc_fee;
            dataRow["Mc_currency"] = message.mc_currency;
            dataRow["First_name"] = message.first_name;
            dataRow["Last_name"] = message.last_name;
            dataRow["Payer_email"] = message.payer_email;
            dataRow["Payer_id"] = message.payer_id;
            dataRow["Address_name"] = message.address_name;
            dataRow["Address_street"] = message.address_street;
            dataRow["Address_city"] = message.address_city;
            dataRow["Address_state"] = message.address_state;
            dataRow["Address_zip"] = message.address_zip;
            dataRow["Address_country_code"] = message.address_country_code;
            dataRow["Address_country"] = message.address_country;
            dataRow["Txn_id"] = message.txn_id;
            dataRow["Txn_type"] = message.txn_type;
            dataRow["Ipn_track_id"] = message.ipn_track_id;
            dataRow["Verify_sign"] = message.verify_sign;
            dataRow["item_number"] = message.item_number;

            // The table carries the new or changed row back to MySqlDbManager, which decides
            // between insert and update.
            await mySqlDbManager.SaveChangesToPaymentReceived(myTable);

            // Clearing the status to null after a payment lifts a previous Suspended or Cancelled
            // mark on that subscription; this runs for all four payment types, whether or not the
            // message carries a subscr_id.
            await mySqlDbManager.UpdatePayPalSubscriptionStatus(message.subscr_id, null).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries four sources in order and returns the first id that is not "0": the custom field,
        /// the subscription row for subscr_id, the subscription row for payer_email, then the
        /// customer row for payer_email. For example, custom "0" with a stored subscription whose
        /// CustomerId is "42" returns "42"; if nothing matches, "0" is returned.
        /// </summary>
        private async Task<string> DetermineCustomerIdFromIpnMessageAsync(IpnMessage message)
        {
            // "0" is treated the same as a missing value, so a zero passed through the custom
            // field still falls through to the database lookups.
            if (!string.IsNullOrWhiteSpace(message.custom) && message.custom != "0")
            {
                return message.custom;
            }

            if (!string.IsNullOrWhiteSpace(message.subscr_id))
            {
                var rawSubscrDataTable = await mySqlDbManager.GetPaypalSubscriptionDataBySubscrIdAsync(message.subscr_id).ConfigureAwait(continueOnCapturedContext: false);

                if (rawSubscrDataTable != null && rawSubscrDataTable.Rows.Count > 0)
                {
                    // Only the first row is read; a database null becomes an empty string through
                    // Convert.ToString, which is not "0" and is therefore returned.
                    string CustomerId = Convert.ToString(rawSubscrDataTable.Rows[0]["CustomerId"]);
                    if (CustomerId != "0")
                    {
                        return CustomerId;
                    }
                }
            }

            // Both email lookups run only when payer_email is present; a subscription row by email
            // is preferred over the customer table.
            if (!string.IsNullOrWhiteSpace(message.payer_email))
            {
                var rawSubscrDataTable = await mySqlDbManager.GetPaypalSubscriptionDataByEmailAddressAsync(message.payer_email).ConfigureAwait(continueOnCapturedContext: false);

                if (rawSubscrDataTable != null && rawSubscrDataTable.Rows.Count > 0)
                {
                    string CustomerId = Convert.ToString(rawSubscrDataTable.Rows[0]["CustomerId"]);
                    if (CustomerId != "0")
                    {
                        return CustomerId;
                    }
                }

                var customerDataTable = await mySqlDbManager.GetCustomerByEmailAddressAsync(message.payer_email).ConfigureAwait(continueOnCapturedContext: false);

                if (customerDataTable != null && customerDataTable.Rows.Count > 0)
                {
                    string CustomerId = Convert.ToString(customerDataTable.Rows[0]["CustomerId"]);
                    if (CustomerId != "0")
                    {
                        return CustomerId;
                    }
                }
            }

            return "0";
        }

        /// <summary>
        /// Upserts the subscription row for subscr_id from a sign-up message, storing the
        /// CustomerId resolved earlier, which may be "0".
        /// </summary>
        private async Task SavePayPalSubscriptionDataAsync(IpnMessage message)
        {
            var myTable = await mySqlDbManager.GetPaypalSubscriptionDataBySubscrIdAsync(message.subscr_id).ConfigureAwait(continueOnCapturedContext: false);
            DataRow dataRow;
            // DateOfSubscription is set only when the row is new, so a repeated sign-up
            // notification keeps the original date while overwriting every other column.
            if (myTable.Rows.Count == 0)
            {
                dataRow = myTable.NewRow();
                myTable.Rows.Add(dataRow);
                dataRow["DateOfSubscription"] = DateTime.UtcNow;
            }
            else
            {
                dataRow = myTable.Rows[0];
            }


            dataRow["subscr_id"] = message.subscr_id;
            dataRow["txn_type"] = message.txn_type;
            // An absent option_selection1 is stored as a database null rather than zero.
            if (message.option_selection1.HasValue)
            {
                dataRow["option_selection"] = message.option_selection1.Value;
            }
            else
            {
                dataRow["option_selection"] = DBNull.Value;
            }
            dataRow["subscr_date"] = message.subscr_date;
            dataRow["period1"] = message.period1;
            dataRow["period3"] = message.period3;
            // Missing amounts are stored as 0 rather than null, so a stored 0 cannot tell a free
            // period apart from an absent field.
            dataRow["amount1"] = message.amount1 ?? 0F;
            dataRow["amount3"] = message.amount3 ?? 0F;
            dataRow["mc_amount1"] = message.Mc_Amount1 ?? 0F;
            dataRow["mc_amount3"] = message.Mc_Amount3 ?? 0F;
            dataRow["mc_currency"] = message.mc_currency;
            dataRow["payer_email"] = message.payer_email;
            dataRow["first_name"] = message.first_name;
            dataRow["last_name"] = message.last_name;
            dataRow["residence_country"] = message.residence_country;
            dataRow["payer_status"] = message.payer_status;
            dataRow["payer_id"] = message.payer_id;
            dataRow["payer_business_name"] = message.payer_business_name;
            dataRow["verify_sign"] = message.verify_sign;
            dataRow["reattempt"] = message.reattempt;
            dataRow["btn_id"] = message.btn_id;
            dataRow["notify_version"] = message.notify_version;
            dataRow["ipn_track_id"] = message.ipn_track_id;
            dataRow["CustomerId"] = message.CustomerId;
            dataRow["item_number"] = message.item_number;

            await mySqlDbManager.SaveChangesToPayPalSubscriptionDataTable(myTable).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Copies each known key that is present into the matching IpnMessage property; absent keys
        /// leave the property at its default, and posted keys not listed here are dropped.
        /// </summary>
        private static IpnMessage DecodeQueryString(NameValueCollection coll)
        {
            var ipnMessage = new IpnMessage();

            // *** Process standard subscription buy now button variables ***

            // Shows a text description of the payment. 
            if (coll["transaction_subject"] != null)
            {
                ipnMessage.transaction_subject = coll["transaction_subject"];
            }

            // The date and time the payment was made. Can be a nullstring.
            if (coll["payment_date"] != null)
            {
                ipnMessage.payment_date = coll["payment_date"];
            }

            // The transaction type for the IPN. Can be a nullstring.
            if (coll["txn_type"] != null)
            {
                ipnMessage.txn_type = coll["txn_type"];
            }

            // Shows whether subscription includes option 1. Can be a nullstring.
            if (coll["option_selection1"] != null)
            {
                // Convert.ToInt16 throws on text that is not a whole number in Int16 range, such
                // as "abc" or "70000", which Run reports as a 500.
                ipnMessage.option_selection1 = Convert.ToInt16(coll["option_selection1"]);
            }

            // Shows the unique id of the new subscription. Can be a nullstring.
            if (coll["subscr_id"] != null)
            {
                ipnMessage.subscr_id = coll["subscr_id"];
            }

            // The date and time that the subscription payment was received. Can be a nullstring.
            if (coll["subscr_date"] != null)
            {
                ipnMessage.subscr_date = coll["subscr_date"];
            }

            // Free trial period period. Can be a nullstring.
            if (coll["period1"] != null)
            {
                ipnMessage.period1 = coll["period1"];
            }

            // The length of the billing cycle. Can be a nullstring.
            if (coll["period3"] != null)
            {
                ipnMessage.period3 = coll["period3"];
            }

            // Free trial period price. Can be a nullstring.
            if (coll["amount1"] != null)
            {
                // Convert.ToSingle uses the current culture and throws on an empty or non-numeric
                // value, so a present but empty amount field fails the whole request; all four
                // amount fields behave this way.
                ipnMessage.amount1 = Convert.ToSingle(coll["amount1"]);
            }

            // The full subscription price following the free trial period. Can be a nullstring.
            if (coll["amount3"] != null)
            {
                ipnMessage.amount3 = Convert.ToSingle(coll["amount3"]);
            }

            // The full trial price converted to buyer's currency. If currency conversion is not required, mc_amount1 = amount1. Can be a nullstring.
            if (coll["mc_amount1"] != null)
            {
                ipnMessage.Mc_Amount1 = Convert.ToSingle(coll["mc_amount1"]);
            }

            // The full subscription price converted to buyer's currency. If currency conversion is not required, mc_amount3 = amount3. Can be a nullstring.
            if (coll["mc_amount3"] != null)
            {
                ipnMessage.Mc_Amount3 = Convert.ToSingle(coll["mc_amount3"]);
            }

            // The buyer's last name. Can be a nullstring.
            if (coll["last_name"] != null)
            {
                ipnMessage.last_name = coll["last_name"];
            }

            // The buyer's residence country. Can be a nullstring.
            if (coll["residence_country"] != null)
            {
                ipnMessage.residence_country = coll["residence_country"];
            }

            // The item name; can be a nullstring.
            if (coll["item_name"] != null)
            {
                ipnMessage.item_name = coll["item_name"];
            }

            // The total dollar amount for the purchase. Can be a nullstring.
            if (coll["payment_gross"] != null)
            {
                // Payment amounts and fees stay as strings here; the MySQL path stores them as
                // text, and the other store parses them to decimal later.
                ipnMessage.payment_gross = coll["payment_gross"];
            }

            // The three character currency code; can be a nullstring.
            if (coll["mc_currency"] != null)
            {
                ipnMessage.mc_currency = coll["mc_currency"];
            }

            // The payment type; can be a nullstring.
            if (coll["payment_type"] != null)
            {
                ipnMessage.payment_type = coll["payment_type"];
            }

            // Internal PayPal tracking variable.
            if (coll["protection_eligibility"] != null)
            {
                ipnMessage.protection_eligibility = coll["protection_eligibility"];
            }

            // A PayPal security message.
            if (coll["verify_sign"] != null)
            {
                ipnMessage.verify_sign = coll["verify_sign"];
            }

            // The buyer's PayPal account status; can be a nullstring.
            if (coll["payer_status"] != null)
            {
                ipnMessage.payer_status = coll["payer_status"];
            }

            // The buyer's email address; can be a nullstring.
            if (coll["payer_email"] != null)
            {
                ipnMessage.payer_email = coll["payer_email"];
            }

            // The unique transaction ID of the payment. Can be a nullstring.
            if (coll["txn_id"] != null)
            {
                ipnMessage.txn_id = coll["txn_id"];
            }

            // The email address of the payment recipient. Can be a nullstring.
            if (coll["receiver_email"] != null)
            {
                ipnMessage.receiver_email = coll["receiver_email"];
            }

            // The buyer's first name. Can be a nullstring.
            if (coll["first_name"] != null)
            {
                ipnMessage.first_name = coll["first_name"];
            }

            // The unique customer ID of the buyer. Can be a nullstring.
            if (coll["payer_id"] != null)
            {
                ipnMessage.payer_id = coll["payer_id"];
            }

            // The unique merchant ID of the payment recipient; generally, this is the recipient's PayPal email address. Can be a nullstring.
            if (coll["receiver_id"] != null)
            {
                ipnMessage.receiver_id = coll["receiver_id"];
            }

            // Pass-through variable for you to track product numbers.
            if (coll["item_number"] != null)
            {
                ipnMessage.item_number = coll["item_number"];
            }

            // The buyer's business name; can be a nullstring.
            if (coll["payer_business_name"] != null)
            {
                ipnMessage.payer_business_name = coll["payer_business_name"];
            }

            // Indicates whether the payment is Completed, Pending, Refunded, Reversed or Denied.
            if (coll["payment_status"] != null)
            {
                ipnMessage.payment_status = coll["payment_status"];
            }

            // PayPal fee (transaction cost); can be a nullstring.
            if (coll["payment_fee"] != null)
            {
                ipnMessage.payment_fee = coll["payment_fee"];
            }

            // Another PayPal fee; can be a nullstring.
            if (coll["mc_fee"] != null)
            {
                ipnMessage.mc_fee = coll["mc_fee"];
            }

            // PayPal has two variables for the identification number of a Buy Now button: hosted_button_id and button_id. This variable is only populated for old (non-encrypted) Buy Now buttons; can be a nullstring.
            if (coll["btn_id"] != null)
            {
                ipnMessage.btn_id = coll["btn_id"];
            }

            // Can be a nullstring.
            if (coll["mc_gross"] != null)
            {
                ipnMessage.mc_gross = coll["mc_gross"];
            }

            // The value Custom that was submitted with payment variables. Can be a nullstring.
            if (coll["custom"] != null)
            {
                ipnMessage.custom = coll["custom"];
            }

            // The string-encoding format. Can be a nullstring.
            if (coll["charset"] != null)
            {
                ipnMessage.charset = coll["charset"];
            }

            // The version of the IPN sent. Can be a nullstring.
            if (coll["notify_version"] != null)
            {
                ipnMessage.notify_version = coll["notify_version"];
            }

            // The IPN track identifier. Can be a nullstring.
            if (coll["ipn_track_id"] != null)
            {
                ipnMessage.ipn_track_id = coll["ipn_track_id"];
            }

            // The amount of the variable Reattempt; can be a nullstring.
            if (coll["reattempt"] != null)
            {
                ipnMessage.reattempt = coll["reattempt"];
            }

            return ipnMessage;

        }

        /// <summary>
        /// Returns true only when PayPal's reply body is exactly "VERIFIED". For query
        /// "?txn_id=1&amp;payment_status=Completed" the posted body becomes
        /// "cmd=_notify-validate&amp;txn_id=1&amp;payment_status=Completed"; a reply of "INVALID",
        /// or any other text, gives false.
        /// </summary>
        private async Task<bool> VerifyIpnAsync(string qs)
        {
            string res;
            var strRequest = qs;

            // The query string from a non-POST request starts with '?', which must be removed
            // before the command prefix is joined on with '&'.
            if (strRequest.StartsWith("?"))
            {
                strRequest = strRequest.Substring(1, strRequest.Length - 1);
            }

            // The command must come first and the remaining fields must follow unchanged, in their
            // received order, for PayPal to match the message.
            var cmd = "cmd=_notify-validate&" + strRequest;

            using (var content = new StringContent(cmd))
            {
                // PayPal expects the echo as a form post, so the body is sent as
                // application/x-www-form-urlencoded.
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                content.Headers.ContentLength = cmd.Length;
                content.Headers.ContentEncoding.Add($"{System.Text.Encoding.ASCII}");
                var sandbox = "https://www.paypal.com/cgi-bin/webscr";
                // The address in the variable named sandbox is where every verification post goes;
                // a network error or non-success status does not return false here, but either an
                // exception or a non-matching body decides the result.
                using (var responseMessage = await httpClient.PostAsync(sandbox, content).ConfigureAwait(continueOnCapturedContext: false))
                {
                    res = await responseMessage.Content.ReadAsStringAsync();
                }
            }

            // The HTTP status code is ignored; the comparison is exact and case-sensitive, so
            // surrounding whitespace in the reply would fail it.
            return res == "VERIFIED";
        }



        /// <summary>
        /// Repeats the customer-id lookup against MySQL, then replaces the id with its entry in
        /// mapOfNewCustomerIdByOldCustomerId when one exists, and dispatches on txn_type the same
        /// way ProcessMessageAsync does.
        /// </summary>
        private async Task ProcessMessageForCosmosDbAsync(IpnMessage message)
        {
            message.CustomerId = await DetermineCustomerIdFromIpnMessageAsync(message).ConfigureAwait(continueOnCapturedContext: false);

            // The remapping happens after the MySQL writes, so only this store receives the mapped
            // id; an id without an entry is kept as is.
            if (SharedNonUIConstants.mapOfNewCustomerIdByOldCustomerId.TryGetValue(message.CustomerId, out var newCustomerId))
            {
                message.CustomerId = newCustomerId;
            }

            switch (message.txn_type)
            {
                case PAYPAL_TXN_TYPE_SUBSCR_SIGNUP:
                    await SavePayPalSubscriptionDataForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUBSCR_FAILED:
                    await SuspendPayPalSubscriptionForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUSPENDED:
                    await SuspendPayPalSubscriptionForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUBSCR_CANCEL:
                    await CancelPayPalSubscriptionForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SUBSCR_PAYMENT:
                    await InsertPaymentReceivedForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_INVOICE_PAYMENT:
                    await InsertPaymentReceivedForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_WEB_ACCEPT:
                    await InsertPaymentReceivedForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                case PAYPAL_TXN_TYPE_SEND_MONEY:
                    await InsertPaymentReceivedForCosmosDbAsync(message).ConfigureAwait(continueOnCapturedContext: false);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Upserts the subscription item for subscr_id; a new item gets the current UTC time as
        /// DateOfSubscription and IsDesktop true, while an existing item keeps both values as
        /// stored.
        /// </summary>
        private async Task SavePayPalSubscriptionDataForCosmosDbAsync(IpnMessage message)
        {
            var subscriptionDataItem = await cdb.GetPaypalSubscriptionBySubscrIdAsync(message.subscr_id).ConfigureAwait(continueOnCapturedContext: false);

            if (subscriptionDataItem is null)
            {
                subscriptionDataItem = new PaypalSubscription() { DateOfSubscription = DateTime.UtcNow, IsDesktop = true };
            }

            subscriptionDataItem.Subscr_Id = message.subscr_id;
            subscriptionDataItem.Txn_Type = message.txn_type;

            if (message.option_selection1.HasValue)
            {
                subscriptionDataItem.Option_Selection = message.option_selection1.Value;
            }
            else
            {
                subscriptionDataItem.Option_Selection = null;
            }

            subscriptionDataItem.Subscr_Date = message.subscr_date;
            subscriptionDataItem.Period1 = message.period1;
            subscriptionDataItem.Period3 = message.period3;
            // The float amounts are converted through Convert.ToDecimal, which rounds to seven
            // significant digits, so 9.99f is stored as 9.99M rather than its exact binary value;
            // a missing amount becomes 0M.
            subscriptionDataItem.Amount1 = message.amount1.HasValue ? Convert.ToDecimal(message.amount1) : 0M;
            subscriptionDataItem.Amount3 = message.amount3.HasValue ? Convert.ToDecimal(message.amount3) : 0M;
            subscriptionDataItem.Mc_Amount1 = message.Mc_Amount1.HasValue ? Convert.ToDecimal(message.Mc_Amount1) : 0M;
            subscriptionDataItem.Mc_Amount3 = message.Mc_Amount3.HasValue ? Convert.ToDecimal(message.Mc_Amount3) : 0M;
            subscriptionDataItem.Mc_Currency = message.mc_currency;
            subscriptionDataItem.Payer_Email = message.payer_email;
            subscriptionDataItem.First_Name = message.first_name;
            subscriptionDataItem.Last_Name = message.last_name;
            subscriptionDataItem.Residence_Country = message.residence_country;
            subscriptionDataItem.Payer_Status = message.payer_status;
            subscriptionDataItem.Payer_Id = message.payer_id;
            subscriptionDataItem.Payer_Business_Name = message.payer_business_name;
            subscriptionDataItem.Verify_Sign = message.verify_sign;
            subscriptionDataItem.Reattempt = message.reattempt;
            subscriptionDataItem.Btn_Id = message.btn_id;
            subscriptionDataItem.Notify_Version = message.notify_version;
            subscriptionDataItem.Ipn_Track_Id = message.ipn_track_id;
            subscriptionDataItem.CustomerId = message.CustomerId;
            subscriptionDataItem.Item_Number = message.item_number;

            // The item is saved under its CustomerId, which is "0" when no customer could be
            // resolved.
            await cdb.SavePaypalSubscription(subscriptionDataItem.CustomerId, subscriptionDataItem).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task SuspendPayPalSubscriptionForCosmosDbAsync(IpnMessage message)
        {
            await cdb.UpdatePayPalSubscriptionStatus(message.subscr_id, SUBSCR_STATUS_SUSPENDED).ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task CancelPayPalSubscriptionForCosmosDbAsync(IpnMessage message)
        {
            await cdb.UpdatePayPalSubscriptionStatus(message.subscr_id, SUBSCR_STATUS_CANCELLED).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Mirrors InsertPaymentReceivedAsync for the IDbManager store: the lookup uses the same
        /// txn_id and payment_status key, and amounts are parsed to decimal instead of stored as
        /// text.
        /// </summary>
        private async Task InsertPaymentReceivedForCosmosDbAsync(IpnMessage message)
        {
            var paymentReceivedItems = await cdb.GetPaymentReceivedByTxnIdAndStatus(message.txn_id, message.payment_status).ConfigureAwait(continueOnCapturedContext: false);
            PaymentReceived paymentReceivedItem;
            // Only the first match is updated; otherwise a fresh item is created and saved as new.
            if (paymentReceivedItems.Count > 0)
            {
                paymentReceivedItem = paymentReceivedItems[0];
            }
            else
            {
                paymentReceivedItem = new PaymentReceived();
            }

            var formats = new[] { "HH:mm:ss MMM dd, yyyy PST", "HH:mm:ss MMM dd, yyyy PDT" };

            paymentReceivedItem.CustomerId = message.CustomerId;
            // Uses the same literal PST/PDT formats as the MySQL path, so the stored time is
            // Pacific clock time with no offset applied.
            paymentReceivedItem.Payment_date = DateTime.ParseExact(message.payment_date, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            paymentReceivedItem.Payment_status = message.payment_status;
            paymentReceivedItem.Payment_type = message.payment_type;
            // payment_gross is parsed without a blank check: a missing value makes decimal.Parse
            // throw, and Run returns a 500 after the MySQL row has already been saved.
            paymentReceivedItem.Payment_gross = decimal.Parse(message.payment_gross);
            // Unlike the MySQL path, a blank tax or fee becomes 0M here rather than null;
            // decimal.Parse uses the current culture for the decimal separator.
            if (!string.IsNullOrWhiteSpace(message.tax))
            {
                paymentReceivedItem.Tax = decimal.Parse(message.tax);
            }
            else
            {
                paymentReceivedItem.Tax = 0M;
            }
            if (!string.IsNullOrWhiteSpace(message.payment_fee))
            {
                paymentReceivedItem.Payment_fee = decimal.Parse(message.payment_fee);
            }
            else
            {
                paymentReceivedItem.Payment_fee = 0M;
            }
            if (!string.IsNullOrWhiteSpace(message.mc_gross))
            {
                paymentReceivedItem.Mc_gross = decimal.Parse(message.mc_gross);
            }
            else
            {
                paymentReceivedItem.Mc_gross = 0M;
            }
            if (!string.IsNullOrWhiteSpace(message.mc_fee))
            {
                paymentReceivedItem.Mc_fee = decimal.Parse(message.mc_fee);
            }
            else
            {
                paymentReceivedItem.Mc_fee = 0M;
            }
            paymentReceivedItem.Mc_currency = message.mc_currency;
            paymentReceivedItem.First_name = message.first_name;
            paymentReceivedItem.Last_name = message.last_name;
            paymentReceivedItem.Payer_email = message.payer_email;
            paymentReceivedItem.Payer_id = message.payer_id;
            paymentReceivedItem.Payer_Status = message.payer_status;
            paymentReceivedItem.Residence_Country = message.address_country;
            paymentReceivedItem.Txn_id = message.txn_id;
            paymentReceivedItem.Txn_type = message.txn_type;
            paymentReceivedItem.Ipn_track_id = message.ipn_track_id;
            paymentReceivedItem.Verify_sign = message.verify_sign;
            paymentReceivedItem.item_number = message.item_number;
            paymentReceivedItem.Payer_Business_Name = message.payer_business_name;
            paymentReceivedItem.Protection_Eligibility = message.protection_eligibility;
            paymentReceivedItem.Transaction_Subject = message.transaction_subject;
            // Every save marks the item as IsDesktop, including items that already existed.
            paymentReceivedItem.IsDesktop = true;

            // The payment is stored under its CustomerId, which may be the remapped id or "0".
            await cdb.SavePaymentReceived(paymentReceivedItem.CustomerId, paymentReceivedItem);

            // Clears the subscription status as the MySQL path does, so a later payment overrides
            // an earlier suspension in this store too.
            await cdb.UpdatePayPalSubscriptionStatus(message.subscr_id, null).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
