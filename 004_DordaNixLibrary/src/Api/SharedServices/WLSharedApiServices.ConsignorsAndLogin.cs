/*
 * Groups sales report line items into per-region and per-currency totals, counts how many times a
 * listing was relisted, and runs create, read, update and delete for consignors, each checking its
 * inputs, running a validator and then calling the database layer. It also stores and emails a
 * support contact message, builds a sorted country list, and logs a customer in. Login resolves
 * the signing-in customer and an owning account, copies the owner's subscription details onto the
 * customer, enforces API key rules, issues a token and may queue a folder-count job. All members
 * share the `db` data layer, the `localizer` for messages and the `wlOnlineApiKey` value.
 */
using System.Text;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        #region Reports

        /// <summary>
        /// Builds both summaries in one pass over the line items. Each dictionary finds an existing
        /// aggregate by key, and its list keeps the aggregates in order of first appearance. Both
        /// hold the same object, so totals added through the dictionary also show in the list.
        /// Example: items (CA, US, USD, qty 2), (CA, US, USD, qty 3) and (ON, Canada, CAD, qty 1)
        /// give region rows with qty 5 and 1, and currency rows USD 5 and CAD 1. No line items
        /// gives two empty lists, not null.
        /// </summary>
        private static void CreateSummary(SalesReport salesReport)
        {
            Dictionary<string, SaleReportSummaryByRegion> dict1;
            Dictionary<string, SaleReportSummaryByCurrency> dict2;

            List<SaleReportSummaryByRegion> list1;
            List<SaleReportSummaryByCurrency> list2;

            SaleReportSummaryByRegion summaryByRegion;
            SaleReportSummaryByCurrency summaryByCurrency;

            string keyString;


            //Create the 2 dictionaries
            dict1 = [];
            list1 = [];

            dict2 = [];
            list2 = [];

            foreach (var item in salesReport.SalesReportLineItems)
            {
                //SummaryByRegion
                keyString = item.StateOrProvince + "_" + item.CountryName + "_" + item.Currency;

                if (!dict1.ContainsKey(keyString))
                {
                    summaryByRegion = new()
                    {
                        StateOrProvince = item.StateOrProvince,
                        CountryName = item.CountryName,
                        currency = item.Currency,
                    };
                    dict1.Add(keyString, summaryByRegion);
                    // The same instance goes into the list, so the running totals below also
                    // update the row the report will expose.
                    list1.Add(summaryByRegion);
                }
                else
                {
                    summaryByRegion = dict1[keyString];
                }

                // Every amount field is a running sum, so each summary row starts from the default
                // values set when it is created.
                summaryByRegion.Quantity += item.Quantity;
                summaryByRegion.OrderSubTotal += item.OrderSubTotal;
                summaryByRegion.CMP_ShippingServiceCost += item.CMP_ShippingServiceCost;
                summaryByRegion.CMP_SalesTaxAmount += item.CMP_SalesTaxAmount;
                summaryByRegion.CMP_AdjustmentAmount += item.CMP_AdjustmentAmount;
                summaryByRegion.TotalIn += item.TotalIn;

                summaryByRegion.CMP_TotaleBayFees += item.CMP_TotaleBayFees;
                summaryByRegion.CMP_FinalValueFee += item.CMP_FinalValueFee;
                summaryByRegion.CMP_PayPalFees += item.CMP_PayPalFees;

                summaryByRegion.CMP_HandlingCostToSeller += item.CMP_HandlingCostToSeller;
                summaryByRegion.CMP_ShippingCostToSeller += item.CMP_ShippingCostToSeller;

                summaryByRegion.ItemCost += item.ItemCost;
                summaryByRegion.TotalOut += item.TotalOut;

                summaryByRegion.NetReceipt += item.NetReceipt;
                summaryByRegion.ConsignorCommission += item.ConsignorCommission;
                summaryByRegion.AmountPayableToConsignor += item.AmountPayableToConsignor;

                //SummaryByCurrency
                keyString = item.Currency;

                // The second grouping uses the currency alone, so every region that shares a
                // currency adds into one row.
                if (!dict2.ContainsKey(keyString))
                {
                    summaryByCurrency = new()
                    {
                        Currency = item.Currency,
                    };
                    dict2.Add(keyString, summaryByCurrency);
                    list2.Add(summaryByCurrency);
                }
                else
                {
                    summaryByCurrency = dict2[keyString];
                }

                summaryByCurrency.Quantity += item.Quantity;
                summaryByCurrency.OrderSubTotal += item.OrderSubTotal;
                summaryByCurrency.CMP_ShippingServiceCost += item.CMP_ShippingServiceCost;
                summaryByCurrency.CMP_SalesTaxAmount += item.CMP_SalesTaxAmount;
                summaryByCurrency.CMP_AdjustmentAmount += item.CMP_AdjustmentAmount;
                summaryByCurrency.TotalIn += item.TotalIn;

                summaryByCurrency.CMP_TotaleBayFees += item.CMP_TotaleBayFees;
                summaryByCurrency.CMP_FinalValueFee += item.CMP_FinalValueFee;
                summaryByCurrency.CMP_PayPalFees += item.CMP_PayPalFees;

                summaryByCurrency.CMP_HandlingCostToSeller += item.CMP_HandlingCostToSeller;
                summaryByCurrency.CMP_ShippingCostToSeller += item.CMP_ShippingCostToSeller;

                summaryByCurrency.ItemCost += item.ItemCost;
                summaryByCurrency.TotalOut += item.TotalOut;

                summaryByCurrency.NetReceipt += item.NetReceipt;
                summaryByCurrency.ConsignorCommission += item.ConsignorCommission;
                summaryByCurrency.AmountPayableToConsignor += item.AmountPayableToConsignor;
            }

            // Replaces any summary lists already on the report instead of merging with them.
            salesReport.SummaryByRegion = list1;
            salesReport.SummaryByCurrency = list2;
        }

        #endregion


        #region Listings

        /// <summary>
        /// Walks the relist chain by following RelistedItemId from one listing to the next and
        /// counts the hops. Example: A relisted as B, B relisted as C, and C with a blank
        /// RelistedItemId gives 2. If the first lookup finds nothing, the result is 0.
        /// </summary>
        private async Task<int> GetNumberOfTimesItemWasRelistedAsync(string customerId, string itemId)
        {
            int numOfTimesRelisted = 0;

            while (true)
            {
                var listing = await db.GetListingByIdAsync(customerId, 0, false, itemId, null, null, true).ConfigureAwait(false);
                if (listing == null)
                {
                    break;
                }

                if (string.IsNullOrWhiteSpace(listing.RelistedItemId))
                {
                    break;
                }
                else
                {
                    // Moves to the successor item, so the next pass looks up the listing it was
                    // relisted as.
                    itemId = listing.RelistedItemId;
                    numOfTimesRelisted++;
                }
            }

            return numOfTimesRelisted;
        }

        #endregion

        #region Consignors

        /// <summary>
        /// Rejects a blank customer id before any database access, then returns the consignor list
        /// as the data layer gives it.
        /// </summary>
        public async Task<List<Consignor>> GetAllConsignorsAsync(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            return await db.GetAllConsignors(customerId).ConfigureAwait(false);
        }

        /// <summary>
        /// Checks the customer id and a positive id first. When the lookup returns null, a
        /// NotFoundException names the id instead of returning null.
        /// </summary>
        public async Task<Consignor> GetConsignorByIdAsync(string customerId, long id)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            if (id <= 0)
            {
                throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
            }

            var consignors = await db.GetConsignorById(customerId, id).ConfigureAwait(false);

            return consignors ?? throw new NotFoundException(localizer["NotFound", "Consignor", id].Value);
        }

        /// <summary>
        /// Checks happen in this order: customer id, then subscription feature, then validation,
        /// then save. So a customer without the Consignor feature gets the subscription error even
        /// when the request data is also invalid. The returned object is the model that was passed
        /// to SaveConsignor.
        /// </summary>
        public async Task<Consignor> CreateConsignorAsync(string customerId, ConsignorRequest request)
        {

            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            if (!await db.IsFeatureAvailableToCustomer(customerId, Feature.Consignor).ConfigureAwait(false))
            {
                throw new FeatureNotAvailableForSubscription(localizer["To use this feature you need to upgrade your subscription level."].Value);
            }

            // Builds a fresh Consignor whose fields come only from the request.
            var model = CreateModelFromRequest(request);

            var validationResult = await new AddConsignorValidator(customerId, localizer, db).ValidateAsync(model);

            if (!validationResult.IsValid)
            {
                throw new InvalidInputDataException(validationResult.ToString());
            }

            // A false result from SaveConsignor is turned into a SaveToDbException, so callers
            // never receive an unsaved model.
            if (!await db.SaveConsignor(customerId, model))
            {
                throw new SaveToDbException(localizer["ErrorCreating", "consignor"].Value);
            }

            return model;
        }


        /// <summary>
        /// Loads the stored consignor, overwrites its request-mapped fields and validates the
        /// merged model. Fields the request does not cover, such as ConsignorId, keep their stored
        /// values. It saves through the same SaveConsignor call that create uses.
        /// </summary>
        public async Task<Consignor> UpdateConsignorAsync(string customerId, long id, ConsignorRequest request)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            if (id <= 0)
            {
                throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
            }

            var consignor = await db.GetConsignorById(customerId, id).ConfigureAwait(false);
            var model = consignor ?? throw new NotFoundException(localizer["NotFound", "consignor", id].Value);

            // Copies every mapped field as is, so a null in the request replaces the stored value
            // for that field.
            UpdateModelFromRequest(model, request);

            var validationResult = await new UpdateConsignorValidator(customerId, localizer, db).ValidateAsync(model);

            if (!validationResult.IsValid)
            {
                throw new InvalidInputDataException(validationResult.ToString());
            }

            if (!await db.SaveConsignor(customerId, model))
            {
                throw new SaveToDbException(localizer["ErrorUpdating", "consignor", model.ConsignorId].Value);
            }

            return model;
        }

        /// <summary>
        /// Loads the consignor and runs the delete validator on it before calling DeleteConsignor.
        /// The returned object is the record as it was loaded before deletion.
        /// </summary>
        public async Task<Consignor> DeleteConsignorAsync(string customerId, long id)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            if (id <= 0)
            {
                throw new ArgumentException(localizer["{0} must be a positive number", nameof(id)]);
            }

            var consignor = await db.GetConsignorById(customerId, id).ConfigureAwait(false);
            var model = consignor ?? throw new NotFoundException(localizer["NotFound", "consignor", id].Value);

            var validationResult = await new DeleteConsignorValidator(customerId, localizer, db).ValidateAsync(model);
            if (!validationResult.IsValid)
            {
                throw new InvalidInputDataException(validationResult.ToString());
            }

            if (!await db.DeleteConsignor(customerId, model).ConfigureAwait(false))
            {
                throw new SaveToDbException(localizer["ErrorDeleting", "consignor", model.ConsignorId].Value);
            }

            return model;
        }

        /// <summary>
        /// Wraps UpdateModelFromRequest so that create and update share one field mapping.
        /// </summary>
        private Consignor CreateModelFromRequest(ConsignorRequest request)
        {
            var model = new Consignor();

            UpdateModelFromRequest(model, request);

            return model;
        }

        /// <summary>
        /// Assigns each listed field unconditionally, including CustomFields, with no merging or
        /// trimming.
        /// </summary>
        private static void UpdateModelFromRequest(Consignor model, ConsignorRequest request)
        {
            model.ConsignorName = request.ConsignorName;

            model.AddressLine1 = request.AddressLine1;
            model.AddressLine2 = request.AddressLine2;
            model.AddressLine3 = request.AddressLine3;

            model.City = request.City;
            model.State = request.State;
            model.ZipCode = request.ZipCode;
            model.Country = request.Country;

            model.Tel01 = request.Tel01;
            model.Tel02 = request.Tel02;

            model.Email01 = request.Email01;
            model.Email02 = request.Email02;

            model.WebPage = request.WebPage;

            model.Notes = request.Notes;

            model.CustomFields = request.CustomFields;
        }

        #endregion Consignors


        /// <summary>
        /// Checks the four required fields in order and reports only the first blank one. The
        /// message is stored in the database only when a customer id is given, but the email is
        /// sent in both cases.
        /// </summary>
        public async Task<ContactUsResponse> SendEmailToSupport(string customerId, ContactUsRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                throw new InvalidInputDataException(localizer["Email address must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.Category))
            {
                throw new InvalidInputDataException(localizer["Category must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.Subject))
            {
                throw new InvalidInputDataException(localizer["Subject must be specified"]);
            }

            if (string.IsNullOrWhiteSpace(request.Message))
            {
                throw new InvalidInputDataException(localizer["Message must be specified"]);
            }

            if (!string.IsNullOrWhiteSpace(customerId))
            {
                // Stamps the stored message with UTC time, taken at the moment of saving.
                var message = new MessageModel()
                {
                    MessageDate = DateTime.UtcNow,
                    EmailAddress = request.EmailAddress,
                    Category = request.Category,
                    Subject = request.Subject,
                    Message = request.Message,
                };

                await db.SaveMessage(customerId, message);
            }

            var emailRequest = new SendEmailRequest()
            {
                From = request.EmailAddress,
                To = "support@listing-app.example",
                Subject = request.Subject,
                IsHtml = true,
                Attachment = request.Attachment,
                AttachmentFileName = request.AttachmentFileName
            };

            // IsHtml is set to true just above, so this branch always runs. Newlines become <br />
            // so line breaks survive in the HTML body. The replacement changes request.Message on
            // the caller's object.
            if (emailRequest.IsHtml)
            {
                request.Message = request.Message.Replace(Environment.NewLine, "<br />");
            }

            // Wraps the message in a fixed centered table with a logo header. The message text is
            // inserted where the request left it after the newline replacement.
            var sb = new StringBuilder();
            sb.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");
            sb.Append("<div style='text-align:center;' >");
            sb.Append("<img src='https://listing-app.example/images/logo.png' /><p/><hr/>");
            sb.Append("</div>");
            sb.Append("<div style='background-color: white;padding:20px;'>");
            sb.Append($"{request.Message}<p/><p/>");
            sb.Append("</div>");
            sb.Append("</td></tr></table></body></html>");

            emailRequest.MessageBody = sb.ToString();

            await UtilsType.SendEmail(emailRequest);

            // An empty response is returned once SendEmail completes. Failures from saving or
            // sending propagate as exceptions.
            return new ContactUsResponse();
        }

        #region EbayList

        /// <summary>
        /// Reads the country details stored for the US site and maps Description to Name and
        /// ExtraInfo to Value. It sorts them by Name and returns them under the single key
        /// "Countries".
        /// </summary>
        public async Task<Dictionary<string, List<NameAndValue>>> GetAllCountries(string customerId)
        {
            var details = await db.GetAlleBayDetailsByTypeAsync($"{SiteCodeType.US}", $"{EbayDetailsDetailTypeEnum.CountryDetails}");
            var nameAndValues = new List<NameAndValue>();
            foreach (var detail in details)
            {
                var nameAndValue = new NameAndValue()
                {
                    Name = detail.Description,
                    Value = detail.ExtraInfo,
                };
                nameAndValues.Add(nameAndValue);
            }
            nameAndValues.Sort(Comparer);
            Dictionary<string, List<NameAndValue>> dict = new()
            {
                { "Countries", nameAndValues },
            };
            return dict;
        }

        /// <summary>
        /// Uses string.CompareTo, which compares by the current culture. A null Name on the left
        /// side throws.
        /// </summary>
        private int Comparer(NameAndValue x, NameAndValue y)
        {
            return x.Name.CompareTo(y.Name);
        }

        #endregion

        #region LoginAsync

        /// <summary>
        /// Returns the login response, whether the login counts as user-initiated, the owner's
        /// customer id and the signing-in customer's own id. When the password equals csPwd, the
        /// stored-password check is skipped and the login is flagged as not user-initiated.
        /// </summary>
        public async Task<(LoginResponse LoginResponse, bool IsUserInitiated, string CustomerId, string EmployeeCustomerId)> LoginAsync(LoginRequest request, string csPwd)
        {
            // This comparison runs before the blank-password check, but a blank password is still
            // rejected just below.
            bool isCSLoggedIn = csPwd == request.Password;
            bool isUserInitiated = !isCSLoggedIn;

            if (string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                throw new InvalidInputDataException(localizer["Email Address is required"].Value);
            }

            if (string.IsNullOrWhiteSpace(request.Password))
            {
                throw new InvalidInputDataException(localizer["Password is required"].Value);
            }

            string apiKeyInRequest = string.Empty;
            string emailAddressLowerInApiKey = string.Empty;

            // ApiKey is Base64 of UTF-8 text in the form key:email, the same layout GenerateApiKey
            // produces. It is split at the first colon, so decoded text K:E gives key K and email
            // E. Text that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException.
            if (!string.IsNullOrWhiteSpace(request.ApiKey))
            {
                byte[] apiKeyBytes = Convert.FromBase64String(request.ApiKey);
                string apiKey = Encoding.UTF8.GetString(apiKeyBytes);

                int index = apiKey.IndexOf(':');
                if (index == -1)
                {
                    throw new InvalidInputDataException(localizer["Invalid client, code:002"].Value);
                }

                apiKeyInRequest = apiKey[..index];
                emailAddressLowerInApiKey = apiKey[(index + 1)..];
            }

            Customer customer;
            // Desktop logins look up the customer by user id or email, passing the password and
            // csPwd to the query. Other logins look up by email only.
            if (request.IsDesktop)
            {
                customer = await db.GetDesktopCustomerByUserIdOrEmailAsync(request.EmailAddress, request.Password, csPwd).ConfigureAwait(false);
            }
            else
            {
                customer = await db.GetCustomerByEmailAddressAsync(request.EmailAddress);
            }

            if (customer == null)
            {
                throw new InvalidInputDataException(localizer["Invalid Email address or Password"].Value);
            }

            // For ordinary logins, UtilsType.Encrypt is applied to the password and the result
            // must equal the stored SALT field. The error text is the same as for an unknown
            // email.
            if (!isCSLoggedIn)
            {
                var encryptedPassword = UtilsType.Encrypt(request.Password);
                if (customer.SALT != encryptedPassword)
                {
                    throw new InvalidInputDataException(localizer["Invalid Email address or Password"].Value);
                }
            }

            // The desktop usage counts are set from the request, but they are saved here only when
            // a WLVersionInUse value is supplied.
            if (request.IsDesktop)
            {
                customer.NumActiveListings = request.NumActiveListings;
                customer.NumAccounts = request.NumAccounts;
                customer.NumSites = request.NumSites;

                if (!string.IsNullOrWhiteSpace(request.WLVersionInUse))
                {
                    customer.WLVersionInUse = request.WLVersionInUse;
                    await db.SaveCustomerAsync(customer).ConfigureAwait(false);
                }
            }

            // The result is treated as the owning account from here on: its id becomes the
            // CustomerId in the returned tuple, and its subscription data is copied onto the
            // customer.
            var ownerCustomer = await UpdateCustomerBasedOnSubscriptionDataAsync(customer, true).ConfigureAwait(false);

            // When the API key carries an email, that email must match either the signing-in
            // customer or the owner, ignoring case. The one exception is a desktop request with
            // that specific password value.
            if (!string.IsNullOrWhiteSpace(emailAddressLowerInApiKey))
            {
                if (!(request.IsDesktop && request.Password == "<DESKTOP_BYPASS_PASSWORD>"))
                {
                    if (!emailAddressLowerInApiKey.Equals(customer.EmailAddress, StringComparison.InvariantCultureIgnoreCase) &&
                        !emailAddressLowerInApiKey.Equals(ownerCustomer.EmailAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new InvalidInputDataException(localizer["Invalid client, code:004"].Value);
                    }
                }
            }

            var EmployeeCustomerId = customer.CustomerId;
            var CustomerId = ownerCustomer.CustomerId;

            // After this call, level and limit checks on `customer` see the owner's values, so an
            // employee gets the owner's subscription level.
            CopyDetailsOfOwner(customer, ownerCustomer);

            // These key rules apply only to non-desktop requests that sent an API key. A key other
            // than wlOnlineApiKey needs at least Enterprise125, and the whole Base64 key must
            // equal the one regenerated from the owner's lowercase email.
            if (!string.IsNullOrWhiteSpace(apiKeyInRequest) && !request.IsDesktop)
            {
                if (apiKeyInRequest != wlOnlineApiKey)
                {
                    if (customer.CurrentSubscriptionLevel < SubscriptionLevelEnum.Enterprise125)
                    {
                        throw new InvalidInputDataException(localizer["For API access, you must have a minimum of Enterprise subscription"].Value);
                    }

                    if (request.ApiKey != GenerateApiKey(ownerCustomer.EmailAddress))
                    {
                        throw new InvalidInputDataException(localizer["Invalid client, code:003"].Value);
                    }
                }
                else
                {
                    // When the key equals wlOnlineApiKey, an Enterprise125-or-higher owner with no
                    // key gets one generated, but only for a csPwd login. Below that level, any
                    // existing key is cleared. Both objects are changed in memory, so the response
                    // reflects the result.
                    if (customer.CurrentSubscriptionLevel >= SubscriptionLevelEnum.Enterprise125)
                    {
                        //This is used for calls from WLOnline
                        if (string.IsNullOrWhiteSpace(ownerCustomer.ApiKey) & isCSLoggedIn)
                        {
                            ownerCustomer.ApiKey = GenerateApiKey(ownerCustomer.EmailAddress);
                            customer.ApiKey = ownerCustomer.ApiKey;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(ownerCustomer.ApiKey))
                        {
                            ownerCustomer.ApiKey = null;
                            customer.ApiKey = null;
                        }
                    }
                }
            }

            // Null subscription lists become empty ones, so the response and the loops in
            // InsertQueueMessageToComputeFolderCounts never iterate null.
            var paypals = ownerCustomer.PayPalSubscriptions ?? [];
            var stripes = ownerCustomer.StripeSubscriptions ?? [];
            // PayPal button ids depend on the customer's runtime environment and on trial
            // eligibility, which may have been copied from the owner.
            var runTimeEnv = UtilsType.DetermineRunTimeEnvironmentForCustomer(customer.CustomerId);
            customer.PayPalButtonIds = GetPayPalSubscriptionButtonIds(runTimeEnv, customer.IsEligibleForTrial);
            // The token is built from the customer after the owner's details and any API key
            // change are applied, and it carries the csPwd login flag.
            var token = CreateToken(customer, isCSLoggedIn);

            var response = new LoginResponse()
            {
                Token = token,
                CustomerDetails = UtilsType.CreateTargetFromSource<CustomerResponse, Customer>(customer)
            };
            response.CustomerDetails.IsCSLoggedIn = isCSLoggedIn;
            response.CustomerDetails.PayPalSubscriptions = paypals;
            response.CustomerDetails.StripeSubscriptions = stripes;

            // The queue step is awaited before returning. It catches its own send failures, so
            // those do not fail the login.
            await InsertQueueMessageToComputeFolderCounts(response.CustomerDetails).ConfigureAwait(false);

            return (response, isUserInitiated, CustomerId, EmployeeCustomerId);
        }

        /// <summary>
        /// Queues a folder-count job only for customers granted a free subscription for life, or
        /// with a PayPal subscription whose Status is blank, or with a Stripe subscription that is
        /// "active" or "trialing" in any letter case. Example: not free, all PayPal statuses filled
        /// and one Stripe status "Trialing" means a job is queued.
        /// </summary>
        private async Task InsertQueueMessageToComputeFolderCounts(CustomerResponse customer)
        {
            bool mustComputeCounts = customer.IsGrantedFreeSubsForLife;

            if (!mustComputeCounts)
            {
                foreach (var subs in customer.PayPalSubscriptions)
                {
                    if (string.IsNullOrWhiteSpace(subs.Status))
                    {
                        mustComputeCounts = true;
                        break;
                    }
                }
            }

            if (!mustComputeCounts)
            {
                foreach (var subs in customer.StripeSubscriptions)
                {
                    if (subs.Status.Equals("active", StringComparison.InvariantCultureIgnoreCase) ||
                        subs.Status.Equals("trialing", StringComparison.InvariantCultureIgnoreCase))
                    {
                        mustComputeCounts = true;
                        break;
                    }
                }
            }

            if (!mustComputeCounts)
            {
                return;
            }

            try
            {
                var runTimeEnv = UtilsType.DetermineRunTimeEnvironmentForCustomer(customer.CustomerId);

                // The message skips the subscription check, is stored in the database and is
                // marked as not user-initiated.
                var msg = new QueueMessage(customer.CustomerId, $"{runTimeEnv}", MessageTypeEnum.ComputeFolderCountsForCustomer)
                {
                    CheckForValidSubscription = false,
                    IsSavedInDb = true,
                    IsUserInitiated = false,
                };
                // Any exception from creating or sending the message is swallowed, so a queue
                // failure never reaches the login caller.
                await db.SaveAndSendMessage(msg).ConfigureAwait(false);
            }
            catch (Exception)
            {
                //No need to do anything in case of an exception
            }
        }

        /// <summary>
        /// Produces Base64 of "wlOnlineApiKey:email" with the email in lowercase, which is the
        /// layout LoginAsync decodes and compares against.
        /// </summary>
        private static string GenerateApiKey(string emailAddress)
        {
            string apiKey = $"{wlOnlineApiKey}";
            return Convert.ToBase64String(Encoding.UTF8.GetBytes($"{apiKey}:{emailAddress.ToLowerInvariant()}"));
        }

        /// <summary>
        /// Merges the sites used in listings with the sites of every seller account, skipping
        /// duplicates, and sorts them with the default comparer. It stores them comma-joined in the
        /// SelectedSites setting, creating that setting when none exists. Example: listings with US
        /// and UK plus accounts on UK and DE give three entries, sorted and joined by commas.
        /// </summary>
        private async Task UpdateListOfSitesInUseForOnlineCustomer(string customerId)
        {
            var sitesInUse = (await db.GetSitesUsedInListings(customerId, false).ConfigureAwait(false))!;
            var accounts = await db.GetAlleBaySellerAccounts(customerId).ConfigureAwait(false);
            foreach (var account in accounts)
            {
                if (!sitesInUse.Contains(account.Site))
                {
                    sitesInUse.Add(account.Site);
                }
            }

            sitesInUse.Sort();

            var setting = await db.GetSettingByNameAsync(customerId, SettingNameEnum.SelectedSites).ConfigureAwait(false);

            if (setting == null)
            {
                setting = new Setting() { SettingName = SettingNameEnum.SelectedSites.ToString() };
            }

            setting.SettingValue = string.Join(",", sitesInUse);

            await db.SaveSettingAsync(customerId, setting);
        }

        /// <summary>
        /// Does nothing when the customer is its own owner. Otherwise it overwrites the status, API
        /// key, subscription level, limits, usage counts, features, trial and logo flags, and
        /// IsDesktop with the owner's values, while id and email stay the customer's own.
        /// </summary>
        private static void CopyDetailsOfOwner(Customer customer, Customer ownerCustomer)
        {
            if (customer.CustomerId == ownerCustomer.CustomerId)
            {
                return;
            }

            customer.Status = ownerCustomer.Status;
            customer.ApiKey = ownerCustomer.ApiKey;
            customer.MinSubscriptionLevelNeeded = ownerCustomer.MinSubscriptionLevelNeeded;
            customer.CurrentSubscriptionLevel = ownerCustomer.CurrentSubscriptionLevel;
            customer.MaxNbrOfActiveListingsAllowed = ownerCustomer.MaxNbrOfActiveListingsAllowed;
            customer.MaxNbrOfeBayAccountsAllowed = ownerCustomer.MaxNbrOfeBayAccountsAllowed;
            customer.MaxNbrOfSitesAllowed = ownerCustomer.MaxNbrOfSitesAllowed;
            customer.NumActiveListings = ownerCustomer.NumActiveListings;
            customer.NumAccounts = ownerCustomer.NumAccounts;
            customer.NumSites = ownerCustomer.NumSites;
            customer.AvailableFeaures = ownerCustomer.AvailableFeaures;
            customer.InTrialPeriod = ownerCustomer.InTrialPeriod;
            customer.IsEligibleForTrial = ownerCustomer.IsEligibleForTrial;
            customer.HasSubscribedForNoLogo = ownerCustomer.HasSubscribedForNoLogo;
            customer.IsInsertionOfWLLogoAllowed = ownerCustomer.IsInsertionOfWLLogoAllowed;
            customer.IsDesktop = ownerCustomer.IsDesktop;
        }

        #endregion

        #region Customer Desktop
        /// <summary>
        /// Returns the stored desktop customer as loaded, with no subscription or usage data
        /// attached. A missing customer raises NotFoundException.
        /// </summary>
        public async Task<Customer> GetDesktopCustomerByIdAsync(string customerId, string versionInUse)
        {
            var customer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false);
            return customer ?? throw new NotFoundException(localizer["{0} is invalid", customerId]);
        }

        /// <summary>
        /// Subscriptions and payments must be loaded before
        /// SetCurrentSubscriptionLevelForDesktopCustomer runs, since it works on the customer
        /// object. The listing, site and account counts must be filled before the minimum required
        /// level is computed from them. A null site array or account list counts as 0.
        /// </summary>
        private async Task<Customer> GetDesktopCustomerDetailsByIdAsync(string customerId)
        {
            var customer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false);
            if (customer == null)
            {
                throw new NotFoundException(localizer["{0} is invalid", customerId]);
            }

            customer.PayPalSubscriptions = await db.GetAllPaypalSubscriptionsForCustomerAsync(customer.CustomerId, false).ConfigureAwait(false);
            customer.StripeSubscriptions = await db.GetAllStripeSubscriptionsForCustomerAsync(customer, false).ConfigureAwait(false);
            customer.PaymentsMade = await db.GetAllPaymentsReceivedForCustomerAsync(customer).ConfigureAwait(false);

            UtilsType.SetCurrentSubscriptionLevelForDesktopCustomer(customer);

            customer.NumActiveListings = await db.GetCountOfListings(customer.CustomerId, true, false).ConfigureAwait(false);
            var sitesInUse = await db.GetAlleBaySitesConfiguredAsArrayAsync(customer.CustomerId).ConfigureAwait(false);
            customer.NumSites = sitesInUse?.Length ?? 0;

            var accts = await db.GetAlleBaySellerAccounts(customer.CustomerId).ConfigureAwait(false);
            customer.NumAccounts = accts?.Count ?? 0;

            var minSubsRequired = UtilsType.DetermineMinimumSubscriptionLevelNeeded(true, customer.NumSites, customer.NumAccounts, customer.NumActiveListings);
            // The minimum level is stored as its text form. IsAdminstrator is then set to true for
            // every customer returned from here.
            customer.MinSubscriptionLevelNeeded = $"{minSubsRequired}";

            customer.IsAdminstrator = true;

            customer.PayPalSubscriptions = await db.GetAllPaypalSubscriptionsForCustomerAsync(customerId, false).ConfigureAwait(false);
            customer.StripeSubscriptions = await db.GetAllStripeSubscriptionsForCustomerAsync(customer, false).ConfigureAwait(false);

            return customer;
        }
        #endregion
    }
}
