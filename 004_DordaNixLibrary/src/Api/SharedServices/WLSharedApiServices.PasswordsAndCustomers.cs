/*
 * Handles customer accounts: password change and reset, one-time reset codes, support-only
 * customer and payment queries, registration, and the start of Stripe and PayPal subscriptions.
 * Each public method checks its input, loads the customer through `db` (the online or desktop
 * store, chosen by a flag or by the method), changes the record, saves it, and then sends an
 * email. The emails go through `UtilsType.SendEmail` and are built from a shared HTML template.
 * Passwords are stored in `SALT` as the output of `UtilsType.Encrypt`. For desktop customers with
 * numeric ids, password changes are also passed on to `mySqldb`. Registration saves the customer
 * first and then returns the address of a checkout page, either a Stripe session URL or a PayPal
 * hosted-button URL.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;
using MySqlX.XDevAPI;
using QRCoder;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Api.Validators;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Types;
using DordaNix.Library.MySqlDb;
using DordaNix.Library.Exceptions;

namespace DordaNix.Library.Api.SharedServices
{
    public partial class WLSharedApiServices : IWLSharedApiServices
    {
        /// <summary>
        /// Changes an online customer's password after checking the current one. Blank arguments
        /// throw `ArgumentException`, and an unknown id throws `NotFoundException`. A new password
        /// equal to the current one, or a current password that fails both checks below, throws
        /// `InvalidInputDataException`. A failed save throws `SaveToDbException`. The notification
        /// email is sent only after a successful save.
        /// </summary>
        public async Task ChangePasswordAsync(string customerId, string csPwd, string currentPassword, string newPassword)
        {

            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }
            if (string.IsNullOrWhiteSpace(currentPassword))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(currentPassword)]);
            }
            if (string.IsNullOrWhiteSpace(newPassword))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(newPassword)]);
            }

            // Only the online store is searched, so a desktop-only customer id ends in
            // `NotFoundException` here.
            Customer? model = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false)
                              ?? throw new NotFoundException(localizer["CustomerNotFound", customerId].Value);
            // This test runs before the current password is verified. A request whose new password
            // repeats a wrong current password therefore gets this message rather than "Incorrect
            // current password".
            if (currentPassword == newPassword)
            {
                throw new InvalidInputDataException(localizer["New Password cannot be same as current password"]);
            }
            // The password is checked by encrypting the supplied value and comparing it with the
            // stored `SALT`, so `Encrypt` must give the same output for the same input.
            var cryptoPwd = UtilsType.Encrypt(currentPassword);
            // The request is rejected only when both checks fail. It is accepted if the encrypted
            // value equals the stored one, or if the plain current password equals `csPwd`, even
            // when the stored value differs.
            if (model.SALT != cryptoPwd && currentPassword != csPwd)
            {
                throw new InvalidInputDataException(localizer["Incorrect current password"]);
            }

            // The stored value is replaced only after every check above has passed, so a rejected
            // request leaves the record unchanged.
            model.SALT = UtilsType.Encrypt(newPassword);
            if (!await db.SaveCustomerAsync(model).ConfigureAwait(false))
            {
                throw new SaveToDbException(localizer["ErrorUpdating", "customer", model.CustomerId].Value);
            }

            // This line is reached only when `SaveCustomerAsync` returned true. A failed save
            // throws above and sends no email.
            await SendPasswordChangedEmailToCustomer(model).ConfigureAwait(false);
        }

        /// <summary>
        /// Desktop version of the password change. It takes all three password fields from
        /// `request` and returns a localized success message. It also mirrors the change into
        /// `mySqldb` for customers whose id is numeric.
        /// </summary>
        public async Task<string> ChangePasswordForDesktopUserAsync(string customerId, string csPwd,ChangePasswordRequest request)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }
            if (string.IsNullOrWhiteSpace(request.CurrentPassword))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(request.CurrentPassword)]);
            }
            if (string.IsNullOrWhiteSpace(request.NewPassword))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(request.NewPassword)]);
            }
            if (string.IsNullOrWhiteSpace(request.VerifyNewPassword))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(request.VerifyNewPassword)]);
            }
            // The mismatch check runs before the same-as-current check. New "a", verify "b" and
            // current "a" gives the mismatch message.
            if (request.NewPassword != request.VerifyNewPassword)
            {
                throw new InvalidInputDataException(localizer["New Password & Verify New Password do not match"]);
            }
            if (request.NewPassword == request.CurrentPassword)
            {
                throw new InvalidInputDataException(localizer["New Password cannot be same as current password"]);
            }

            // If the desktop store has no such customer, this throws `InvalidDataException` with a
            // fixed, non-localized text.
            var customer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false)
                            ?? throw new InvalidDataException("No such customer");
            if (customer == null)
            {
                throw new InvalidInputDataException(localizer["No such customer"]);
            }
            // When the current password equals `csPwd`, the stored-password comparison is skipped
            // entirely.
            if (request.CurrentPassword != csPwd)
            {
                string cryptoPwd = UtilsType.Encrypt(request.CurrentPassword);
                // The comparison is made only when a value is stored. A customer with an empty
                // `SALT` passes whatever current password is given.
                if (!string.IsNullOrWhiteSpace(customer.SALT) && customer.SALT != cryptoPwd)
                {
                    throw new InvalidDataException("Invalid credentials");
                }
            }
            // `DateModified` is set in UTC together with the new encrypted password, so the saved
            // record carries the change time.
            customer.SALT = UtilsType.Encrypt(request.NewPassword);
            customer.DateModified = DateTime.UtcNow;
            // The mirror update needs both a successful save and an id that parses as `long`. For
            // "12345" both conditions hold; for "abc" the save still happens but `mySqldb` is not
            // touched.
            if( await db.SaveCustomerAsync(customer).ConfigureAwait(false) && long.TryParse(customerId, out long _))
            {
                // `long.Parse` throws `FormatException` if the mapped id returned by
                // `GetOldCustomerIdFromNewCustomerId` is not numeric.
                long oldCustomerId = long.Parse(UtilsType.GetOldCustomerIdFromNewCustomerId(customerId));
                await mySqldb.ChangePassword(oldCustomerId, request, csPwd).ConfigureAwait(false);
            }
            // The email is sent whatever the save returned, because the `if` above guards only the
            // mirror update.
            await SendPasswordChangedEmailToCustomer(customer).ConfigureAwait(false);
            return localizer["Password was successfully changed"];
        }

        /// <summary>
        /// Starts an OTP-based reset. It looks the customer up by email in the store chosen by
        /// `isDesktop`, emails a fresh six-digit code, and returns the code with the customer id.
        /// Nothing in this method stores the code, so any later comparison must use the value this
        /// method returns.
        /// </summary>
        public async Task<ResetPasswordOTPResponse> SendOtpForPasswordResetAsync(string emailAddress, bool isDesktop)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(emailAddress)]);
            }

            Customer? model;
            if (isDesktop)
                model = await db.GetDesktopCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                              ?? throw new NotFoundException(localizer["CustomerNotFound", emailAddress].Value);
            else
                model = await db.GetCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                              ?? throw new NotFoundException(localizer["CustomerNotFound", emailAddress].Value);
            if (model == null)
            {
                throw new ArgumentException(localizer["No customer with email: '{0}' found", nameof(emailAddress)]);
            }

            // The same `Otp` value goes both into the response and into the email, so the two
            // always match.
            ResetPasswordOTPResponse response = new ResetPasswordOTPResponse
            {
                CustomerId = model.CustomerId,
                Otp = GenerateOtp()
            };
            
            await SendPasswordResetOtpEmailToCustomer(model,response.Otp).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Builds the HTML email that carries the reset code. The text mentions the sender and
        /// recipient taken from `emailRequest`, so `From` and `To` must be set before the body is
        /// built. `To` uses the null-forgiving operator, so a customer without an email address is
        /// not caught here.
        /// </summary>
        private Task SendPasswordResetOtpEmailToCustomer(Customer customer, string otp)
        {

            var emailRequest = new SendEmailRequest
            {
                From = "support@listing-app.example",
                To = customer.EmailAddress!,
                Subject = "DordaNix account password reset OTP",
                IsHtml = true
            };
            // The layout is a fixed-width, centered table with a logo header and a colored content
            // block. `customer.FirstName` and the code are inserted without HTML encoding.
            var sb = new StringBuilder();
            sb.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");
            sb.Append("<div style='text-align:center;' >");
            sb.Append("<img src='https://listing-app.example/images/logo.png' /><p/><hr/>");
            sb.Append("</div>");
            sb.Append("<div style='background-color: wheat;padding:20px;'>");
            sb.Append($"Hello <strong> {customer.FirstName} </strong>,<p/><p/>");
        
            sb.Append($"This email is sent by {emailRequest.From} to help you to reset your account password.<p/>");
            sb.Append($"OTP to reset your account password is: {otp} <p/>");
            sb.Append($"This message is intended for {emailRequest.To}. If you are not the intended receipient, please delete this email immediately.<p/>");
            sb.Append("-DordaNix Support Team<p/>");
            sb.Append("<a href='https://listing-app.example'>DordaNix Website</a><p/>");
            sb.Append("<a href='https://facebook.com/listingappalternative'>Facebook</a><p/>");
            sb.Append("<a href='https://twitter.com/listing_app'>Twitter</a><p/><p/>");
            sb.Append("PS: <strong>To avoid the possibility of not receiving emails from us, ");
            sb.Append("please add our domain listing-app.example to your contact list</strong>.<p/>");
            sb.Append("</div>");
            sb.Append("</td></tr></table></body></html>");
            emailRequest.MessageBody = sb.ToString();
            return UtilsType.SendEmail(emailRequest);
        }
        /// <summary>
        /// Resets the password of the customer with the given email in the chosen store to a new
        /// random one. It saves the encrypted value and emails the plain one. The plain password is
        /// also returned in the response.
        /// </summary>
        public async Task<ResetPasswordResponse> ResetPasswordAsync(string emailAddress, bool isDesktop)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(emailAddress)]);
            }

            Customer? model;
            if (isDesktop == true)
                model = await db.GetDesktopCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                          ?? throw new NotFoundException(localizer["CustomerNotFound", emailAddress].Value);
            else
                model = await db.GetCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                        ?? throw new NotFoundException(localizer["CustomerNotFound", emailAddress].Value);

            // `GeneratePassword` returns 10 random characters. Only their encrypted form is saved,
            // while the plain text travels in the response and the email.
            string newPassword = GeneratePassword();
            string cryptoNewPwd = UtilsType.Encrypt(newPassword);
            model.SALT = cryptoNewPwd;
            // If the save fails, this throws before any email is sent, so the customer is never
            // told a password that was not stored.
            if (!await db.SaveCustomerAsync(model).ConfigureAwait(false))
            {
                throw new SaveToDbException(localizer["ErrorUpdating", "customer", model.CustomerId].Value);
            }
            var response = new ResetPasswordResponse
            {
                CustomerId = model.CustomerId,
                NewPassword = newPassword,
                Message = localizer["PasswordResetEmailSent"]
            };
            // The response is built before the email is sent. Still, if sending throws, the caller
            // gets the exception instead of the response, while the new password stays saved.
            await SendPasswordResetEmailToCustomer(model, newPassword).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Reset flow for desktop-style accounts. It also passes the new password to `mySqldb` for
        /// numeric ids, using `csPwd` as the current password. A missing customer throws
        /// `ApplicationException` with a generic server-error text. Unlike the other reset method,
        /// this one does not check for a blank email up front.
        /// </summary>
        public async Task<ResetPasswordResponse> ResetPasswordForDesktopUserAsync(string emailAddress, string csPwd, bool isDesktop)
        {
            Customer? customer;
            if (isDesktop == true)
                customer = await db.GetDesktopCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                                ?? throw new ApplicationException("Server error, please try again later");
            else
                customer = await db.GetCustomerByEmailAddressAsync(emailAddress).ConfigureAwait(false)
                                ?? throw new ApplicationException("Server error, please try again later");
            if (customer == null)
            {
                throw new ApplicationException("Invalid email.");
            }

            string newPassword = GeneratePassword();
            string cryptoNewPwd = UtilsType.Encrypt(newPassword);
            customer.SALT = cryptoNewPwd;
            customer.DateModified = DateTime.UtcNow;
            // The flow goes on to the mirror update and the email whatever `SaveCustomerAsync`
            // returns.
            await db.SaveCustomerAsync(customer).ConfigureAwait(false);
            // Only ids that parse as `long` have a counterpart in `mySqldb`. For other ids the
            // MySQL step is skipped.
            if(long.TryParse(customer.CustomerId,out long _))
            {
                long oldCustomerId = long.Parse(UtilsType.GetOldCustomerIdFromNewCustomerId(customer.CustomerId));
                // `csPwd` stands in for the current password, because the customer's old password
                // is not known during a reset. Both new-password fields get the same generated
                // value, so any match check on them passes.
                ChangePasswordRequest changePasswordRequest = new ChangePasswordRequest()
                {
                    CurrentPassword = csPwd,
                    NewPassword = newPassword,
                    VerifyNewPassword = newPassword
                };
                await mySqldb.ChangePassword(oldCustomerId,changePasswordRequest, csPwd).ConfigureAwait(false);
            }
            var response = new ResetPasswordResponse
            {
                CustomerId = customer.CustomerId,
                NewPassword = newPassword,
                Message = localizer["PasswordResetEmailSent"]
            };
            await SendPasswordResetEmailToCustomer(customer, newPassword).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Sends a caller-written email to an online customer, wrapped in the standard template. An
        /// empty subject or body, or an unknown customer, throws `InvalidInputDataException`.
        /// `From` and `To` are used exactly as set on `request`, and the response is empty.
        /// </summary>
        public async Task<SendEmailResponse> SendEmail(string customerId, SendEmailRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.Subject))
            {
                throw new InvalidInputDataException(localizer["SubjectMustBeSpecified"]);
            }
            if (string.IsNullOrWhiteSpace(request.MessageBody))
            {
                throw new InvalidInputDataException(localizer["MessageBodyMustBeSpecified"]);
            }
            var c = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false)
                   ?? throw new InvalidInputDataException(localizer["MissingCustomer"]);

            var sb = new StringBuilder();
            sb.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");
            sb.Append("<div style='text-align:center;' >");
            sb.Append("<img src='https://listing-app.example/assets/media/logo.svg' /><p/><hr/>");
            sb.Append("</div>");
            sb.Append("<div style='background-color: wheat;padding:20px;'>");
            sb.Append($"Hello <strong> {c.FirstName} </strong>,<p/><p/>");
            // The caller's body is inserted as raw HTML between the greeting and the signature, so
            // any markup in it is kept.
            sb.Append(request.MessageBody);
            sb.Append("<p/>-DordaNix Support Team<p/>");
            sb.Append("<a href='https://listing-app.example'>DordaNix Website</a><p/>");
            sb.Append("<a href='https://www.facebook.com/listingapp'>Facebook</a><p/>");
            sb.Append("<a href='https://twitter.com/listing_app'>Twitter</a><p/><p/>");
            sb.Append("PS: <strong>To avoid the possibility of not receiving emails from us, ");
            sb.Append("please add our domain listing-app.example to your contact list</strong>.<p/>");
            sb.Append("</div>");
            sb.Append("</td></tr></table></body></html>");
            // This overwrites `MessageBody` on the caller's own request object. After the call,
            // the caller holds the full wrapped HTML, not its original text.
            request.MessageBody = sb.ToString();
            await UtilsType.SendEmail(request).ConfigureAwait(false);
            return new SendEmailResponse();
        }

        /// <summary>
        /// Lists all customers matching `request`. It is allowed only when `customerId` is one of
        /// the keys of `SharedNonUIConstants.CustomerIdsOfSupport`; any other id throws
        /// `InsufficientPermissionException`.
        /// </summary>
        public async Task<List<Customer>> GetAllCustomersAsync(string customerId, GetCustomersRequest request)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }
            if (request == null)
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(request)]);
            }
            // The permission check runs after the argument checks, so a blank id or a null request
            // gets `ArgumentException` rather than a permission error.
            if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
            {
                throw new InsufficientPermissionException("Unauthorized access");
            }
            return await db.GetAllCustomers(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Pass-through to `db` with its second argument fixed to `false`. Only a blank
        /// `customerId` is rejected here.
        /// </summary>
        public async Task<List<PaypalSubscription>> GetAllPaypalSubscriptionsForCustomerAsync(string customerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }
            return await db.GetAllPaypalSubscriptionsForCustomerAsync(customerId, false).ConfigureAwait(false);
        }

        public async Task<List<StripeSubscription>> GetAllStripeSubscriptionsForCustomerAsync(Customer customer)
        {
            return await db.GetAllStripeSubscriptionsForCustomerAsync(customer, false).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a customer's payments, newest first. Along the way it reassigns Stripe payments
        /// to this customer, drops payments whose gross is zero, and deletes repeated transaction
        /// ids from the store. A support id may read another customer's payments by passing
        /// `forCustomerId`.
        /// </summary>
        public async Task<List<PaymentReceived>> GetAllPaymentsReceivedFromCustomerAsync(string customerId, bool isDesktop, string forCustomerId)
        {
            if (string.IsNullOrWhiteSpace(customerId))
            {
                throw new ArgumentException(localizer["{0} must be specified", nameof(customerId)]);
            }

            // A non-blank `forCustomerId` switches the target. This is allowed only for support
            // ids; otherwise it throws before anything is read.
            if (!string.IsNullOrWhiteSpace(forCustomerId))
            {
                if (!SharedNonUIConstants.CustomerIdsOfSupport.ContainsKey(customerId))
                {
                    throw new InsufficientPermissionException("Unauthorized access");
                }
                customerId = forCustomerId;
            }
            Customer? customer;
            if (isDesktop == true)
                customer = await db.GetDesktopCustomerById(customerId).ConfigureAwait(false)
                            ?? throw new NotFoundException(localizer["NotFound", "customer", customerId]);
            else
                customer = await db.GetOnlineCustomerById(customerId).ConfigureAwait(false)
                            ?? throw new NotFoundException(localizer["NotFound", "customer", customerId]);

            List<PaymentReceived>? models;
            // For a customer linked to Stripe, every payment under that Stripe customer is moved
            // to this customer. Each one is deleted under the id "0" and saved again under
            // `customerId`, so the query below finds them.
            if (string.IsNullOrWhiteSpace(customer.StripeCustomerId) == false)
            {
                models = await db.GetAllPaymentsReceivedForStripeCustomerAsync(customer.StripeCustomerId).ConfigureAwait(false);
                if (models != null)
                {
                    foreach (var model in models)
                    {
                        await db.DeletePaymentReceived("0", model).ConfigureAwait(false);
                        model.CustomerId = customerId;
                        await db.SavePaymentReceived(customerId, model).ConfigureAwait(false);
                    }
                }
            }

            // This rereads from the store so the list includes the payments just moved. The result
            // is sorted by `Txn_id`, then by `PaymentId`, so within one transaction the first
            // entry in that order is the one kept.
            models = await db.GetAllPaymentsReceivedForCustomerAsync(customer).ConfigureAwait(false);
            models = models.OrderBy(k => k.Txn_id).ThenBy(t=>t.PaymentId).ToList();
            var set = new HashSet<string>();
            List<PaymentReceived> modelsDeleted = new();
            List<Task> tasks = new List<Task>();
            foreach (var model in models)
            {
                // Payments with zero gross are left out of the returned list but are not deleted
                // from the store.
                if (model.Payment_gross == 0)
                {
                    //delete because of 0 payment
                    modelsDeleted.Add(model);
                    continue;
                }
                // Payments with a blank `Txn_id` skip de-duplication and are always kept, unless
                // their gross is zero.
                if (!string.IsNullOrWhiteSpace(model.Txn_id))
                {
                    // The first payment seen for a `Txn_id` is kept, and every later one is
                    // deleted from the store. For example, txn "T1" with PaymentIds 4 and 9 keeps
                    // 4 and deletes 9.
                    if (!set.Contains(model.Txn_id))
                    {
                        set.Add(model.Txn_id);
                    }
                    else
                    {
                        //delete invalid duplicated payment
                        tasks.Add(db.DeletePaymentReceived(customerId, model));
                        modelsDeleted.Add(model);
                    }
                }
            }
            // The duplicate deletions run at the same time, and all of them finish before the list
            // is trimmed and returned.
            await Task.WhenAll(tasks);
            // Removal from the list works by reference, so each deleted or zero-gross object comes
            // out exactly once.
            foreach (var model in modelsDeleted)
            {
                models.Remove(model);
            }
            // The final order is by `Payment_date`, newest first, which replaces the ordering used
            // for de-duplication.
            models = models.OrderByDescending(k => k.Payment_date).ToList();
            return models;
        }

        /// <summary>
        /// Registers an online customer. It builds the model, validates the request with
        /// `NewCustomerValidator`, saves the customer with trial eligibility, and sends a welcome
        /// email. It then opens a Stripe checkout for the chosen level and returns the customer
        /// data with the checkout URL and a token.
        /// </summary>
        public async Task<RegisterResponse> CreateCustomerAsync(RegisterRequest request)
        {
            // The model is built, and the password encrypted, before validation, but nothing is
            // saved unless validation passes.
            Customer customer = this.CreateModelFromRequest(request);
            customer.UserId = customer.EmailAddress;
            var validator = new NewCustomerValidator(localizer, this.db, request);
            ValidationResult validationResult = await validator.ValidateAsync(request);
            if (!validationResult.IsValid)
            {
                // All validation failures are joined into one message by
                // `ValidationResult.ToString()`.
                throw new InvalidInputDataException(validationResult.ToString());
            }

            // A new online customer is always eligible for a trial, so
            // `CreateStripeSubscriptionAsync` below adds the default trial period to the checkout.
            customer.IsEligibleForTrial = true;

            if (!await this.db.SaveCustomerAsync(customer).ConfigureAwait(false))
            {
                throw new SaveToDbException(localizer["ErrorUpdating", "customer", customer.CustomerId].Value);
            }
            await UtilsType.SendWelcomeEmailToCustomer(customer, false).ConfigureAwait(false);
            // `Enum.Parse` throws `ArgumentException` if `InitialSubscriptionLevel` is not the
            // name of a `SubscriptionLevelEnum` member. By this point the customer is already
            // saved and the welcome email sent.
            var subscriptionRequest = new SubscriptionRequest
            {
                SubscriptionLevel = Enum.Parse<SubscriptionLevelEnum>(request.InitialSubscriptionLevel),
                RedirectUri = request.RedirectUri
            };
            // The response is copied from the saved customer, then given the checkout URL and a
            // token, in that order.
            var response = UtilsType.CreateTargetFromSource<RegisterResponse, Customer>(customer);
            response.StripeCheckoutPageUrl = await this.CreateStripeSubscriptionAsync(customer,
                    subscriptionRequest)
                    .ConfigureAwait(false);
            response.Token = CreateToken(customer, false);
            return response;
        }

        /// <summary>
        /// Registers a desktop customer. It returns a tuple of the PayPal billing page URL for the
        /// chosen level and the new customer id as a string. All input problems are gathered and
        /// reported together in one `InvalidInputDataException`.
        /// </summary>
        public async Task<(string, string)> CreateDesktopAppCustomer(RegisterRequest request)
        {
            // Messages are collected rather than thrown one at a time, so a user sees every
            // problem in a single reply.
            List<string> errorMessages = new();
            if (string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                errorMessages.Add(localizer["EmailAddress must be entered"]);
            }
            if (string.IsNullOrWhiteSpace(request.VerifyEmailAddress))
            {
                errorMessages.Add(localizer["VerifyEmailAddress must be entered"]);
            }
            // Two null emails count as equal, so with both missing only the two "must be entered"
            // messages appear and no mismatch message. The same holds for the passwords below.
            if (request.VerifyEmailAddress != request.EmailAddress)
            {
                errorMessages.Add(localizer["EmailAddress and VerifyEmailAddress do not match"]);
            }
            if (string.IsNullOrWhiteSpace(request.Password))
            {
                errorMessages.Add(localizer["Password must be entered"]);
            }
            if (string.IsNullOrWhiteSpace(request.Password2))
            {
                errorMessages.Add(localizer["VerifyPassword must be entered"]);
            }
            if (request.Password != request.Password2)
            {
                errorMessages.Add(localizer["Password and VerifyPassword do not match"]);
            }
            if (string.IsNullOrWhiteSpace(request.InitialSubscriptionLevel))
            {
                errorMessages.Add(localizer["Subscription Level must be specified"]);
            }
            if (request.AgreeToTerms == false)
            {
                errorMessages.Add(localizer["You must agree to our Terms of Use in order to register"]);
            }
            // The in-use check runs only on a non-blank email, and it searches the desktop store
            // alone.
            if (!string.IsNullOrWhiteSpace(request.EmailAddress))
            {
                var existing = await db.GetDesktopCustomerByEmailAddressAsync(request.EmailAddress)
                                           .ConfigureAwait(false);
                if (existing != null)
                {
                    errorMessages.Add(localizer["Email is already in use"]);
                }
            }
            // The messages become an HTML list. Two errors "A" and "B" give
            // "<ul><li>A</li><li>B</li></ul>".
            if (errorMessages.Count > 0)
            {
                var message = "<ul>";
                foreach (var errorMessage in errorMessages)
                {
                    message += $"<li>{errorMessage}</li>";
                }
                message += "</ul>";
                throw new InvalidInputDataException(message);
            }
            // The id is drawn at random and checked against both stores, so desktop and online ids
            // never collide at creation time.
            var customerId = await this.GenerateDesktopCustomerIdAsync().ConfigureAwait(false);

            // Desktop accounts start with fixed defaults: status 0, billing method 3, email
            // marketing on, a flagging interval of 60 seconds, and trial eligibility. The password
            // is stored as its encrypted form, as in the other flows.
            var customer = new Customer
            {
                IsDesktop = true,
                CustomerId = customerId.ToString(),
                FirstName = request.FirstName,
                MiddleInitial = request.MiddleInitial,
                LastName = request.LastName,
                EmailAddress = request.EmailAddress,
                CompanyName = request.CompanyName,
                TelephoneNumber = request.TelephoneNumber,
                UserId = request.EmailAddress,
                DateCreated = DateTime.UtcNow,
                DateModified = DateTime.UtcNow,
                Status = 0,
                SALT = UtilsType.Encrypt(request.Password),
                IsGrantedFreeSubsForLife = false,
                BillingStartDate = DateTime.UtcNow,
                ParticipatesInEmailMktg = true,
                IsUseTrialWithoutPayPalGranted = true,
                StopFlagging = true,
                MinElapseTimeBetweenFlaggingInSecs = 60,
                IsInsertionOfWLLogoPermitted = true,
                BillingMethod = 3,
                SubscriptionLevel = request.InitialSubscriptionLevel??"",
                IsEligibleForTrial = true
            };

            await db.SaveCustomerAsync(customer).ConfigureAwait(false);
            await UtilsType.SendWelcomeEmailToCustomer(customer, true).ConfigureAwait(false);
            bool isDesktop = true;
            // `GetPayPalSubscriptionSetupUrl` returns a hosted button id, not a URL. The id is
            // placed into the billing address below.
            string payPalSubscriptionSetupUrl = GetPayPalSubscriptionSetupUrl(
                           request.RunTimeEnvironment, 
                          Enum.Parse<SubscriptionLevelEnum>(request.InitialSubscriptionLevel), 
                           isDesktop);
            string paypalBillingPageUrl;
            // The sandbox or live PayPal host is chosen by the request's run-time environment. The
            // button id must come from the same environment, which the call above ensures by
            // passing the same `RunTimeEnvironment`.
            if (request.RunTimeEnvironment== RunTimeEnvironmentEnum.Sandbox)
            {
                paypalBillingPageUrl = $"https://www.sandbox.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id={payPalSubscriptionSetupUrl}&custom={customerId}";
            }
            else
            {
                paypalBillingPageUrl = $"https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id={payPalSubscriptionSetupUrl}&custom={customerId}";
    
            }
            // The customer id is passed both as the `custom` field of the PayPal address and as
            // the second tuple item.
            return (paypalBillingPageUrl, customerId.ToString());
        }

        /// <summary>
        /// Loads the customer from the desktop or online store, chosen by `request.IsDesktop`, and
        /// returns a Stripe checkout URL for the requested level. An unknown id throws
        /// `NotFoundException`.
        /// </summary>
        public async Task<string> CreateStripeSubscription(string customerId, SubscriptionRequest request)
        {
            Customer? c;
            if (request.IsDesktop == true)
                c = await this.db.GetDesktopCustomerById(customerId).ConfigureAwait(false)
                       ?? throw new NotFoundException(localizer["Invalid customer"]);
            else
                c = await this.db.GetOnlineCustomerById(customerId).ConfigureAwait(false)
                       ?? throw new NotFoundException(localizer["Invalid customer"]);
            return await this.CreateStripeSubscriptionAsync(c,request).ConfigureAwait(false);
        }

        /// <summary>
        /// Opens a Stripe Checkout session for the level asked for and returns the address of the
        /// checkout page. A customer still eligible for a trial gets the default trial period.
        /// </summary>
        private async Task<string> CreateStripeSubscriptionAsync(Customer customer, SubscriptionRequest request)
        {
            // The configuration is set before the session service is created, so the service call
            // below runs with the settings chosen for this customer.
            SetStripeConfiguration(customer.CustomerId);
            // The doubled braces in `SuccessUrl` produce the literal `{CHECKOUT_SESSION_ID}`,
            // which Stripe fills in. For a `RedirectUri` R, the success address is
            // R?session_id={CHECKOUT_SESSION_ID}, and cancelling returns to R itself. Desktop
            // requests get a prefix on `ClientReferenceId`, so the two kinds of customer can be
            // told apart.
            var options = new Stripe.Checkout.SessionCreateOptions
            {
                Mode = "subscription",
                LineItems = [new Stripe.Checkout.SessionLineItemOptions { Price = GetStripePriceId(request.SubscriptionLevel, StripeApiSandboxMode), Quantity = 1 }],
                ClientReferenceId = (request.IsDesktop ? SharedNonUIConstants.StripeClientReferenceIdPrefixForDesktop : "") + customer.CustomerId,
                SuccessUrl = $"{request.RedirectUri}?session_id={{CHECKOUT_SESSION_ID}}",
                CancelUrl = request.RedirectUri,
                SubscriptionData = customer.IsEligibleForTrial ? new Stripe.Checkout.SessionSubscriptionDataOptions { TrialPeriodDays = SharedNonUIConstants.DEFAULT_TRIAL_PERIOD_IN_DAYS } : null
            };
            // Only one of the two is set. A known Stripe customer is reused; otherwise Stripe
            // starts from the email address.
            if (!string.IsNullOrWhiteSpace(customer.StripeCustomerId))
            {
                options.Customer = customer.StripeCustomerId;
            }
            else
            {
                options.CustomerEmail = customer.EmailAddress;
            }
            var session = await new Stripe.Checkout.SessionService().CreateAsync(options).ConfigureAwait(false);
            return session.Url;
        }

        /// <summary>
        /// Maps each purchasable level to its Stripe price id in sandbox or production. Any level
        /// not listed throws `InvalidInputDataException`, so adding a level needs a new arm here.
        /// </summary>
        private string GetStripePriceId(SubscriptionLevelEnum level, bool sandboxMode) => level switch
        {
            SubscriptionLevelEnum.Beginner => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Beginner : SharedNonUIConstants.Prod_PriceId_V4_Beginner,
            SubscriptionLevelEnum.Bronze => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Bronze : SharedNonUIConstants.Prod_PriceId_V4_Bronze,
            SubscriptionLevelEnum.Silver => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Silver : SharedNonUIConstants.Prod_PriceId_V4_Silver,
            SubscriptionLevelEnum.Gold => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Gold : SharedNonUIConstants.Prod_PriceId_V4_Gold,
            SubscriptionLevelEnum.Platinum => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Platinum : SharedNonUIConstants.Prod_PriceId_V4_Platinum,
            SubscriptionLevelEnum.Diamond => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Diamond : SharedNonUIConstants.Prod_PriceId_V4_Diamond,
            SubscriptionLevelEnum.Enterprise125 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V3_Ent125 : SharedNonUIConstants.Prod_PriceId_V3_Ent125,
            SubscriptionLevelEnum.Enterprise150 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent150 : SharedNonUIConstants.Prod_PriceId_V4_Ent150,
            SubscriptionLevelEnum.Enterprise200 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent200 : SharedNonUIConstants.Prod_PriceId_V4_Ent200,
            SubscriptionLevelEnum.Enterprise250 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent250 : SharedNonUIConstants.Prod_PriceId_V4_Ent250,
            SubscriptionLevelEnum.Enterprise300 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent300 : SharedNonUIConstants.Prod_PriceId_V4_Ent300,
            SubscriptionLevelEnum.Enterprise400 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent400 : SharedNonUIConstants.Prod_PriceId_V4_Ent400,
            SubscriptionLevelEnum.Enterprise500 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent500 : SharedNonUIConstants.Prod_PriceId_V4_Ent500,
            SubscriptionLevelEnum.Enterprise1000 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent1000 : SharedNonUIConstants.Prod_PriceId_V4_Ent1000,
            SubscriptionLevelEnum.Enterprise1500 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent1500 : SharedNonUIConstants.Prod_PriceId_V4_Ent1500,
            SubscriptionLevelEnum.Enterprise2000 => sandboxMode ? SharedNonUIConstants.Sbox_PriceId_V4_Ent2000 : SharedNonUIConstants.Prod_PriceId_V4_Ent2000,
            _ => throw new InvalidInputDataException(localizer["Subscription level {0} cannot be purchased", level])
        };

        /// <summary>
        /// The PayPal hosted button id of each subscription level (keyed by level name), with or
        /// without the trial period.
        /// </summary>
        private static Dictionary<string, string> GetPayPalSubscriptionButtonIds(RunTimeEnvironmentEnum runTimeEnvironment, bool withTrial)
        {
            // Any environment other than `Sandbox` gets the production button ids.
            bool sbox = runTimeEnvironment == RunTimeEnvironmentEnum.Sandbox;
            // Keys are the enum names as text, for example "Gold". Thirteen levels are listed,
            // from Beginner to Enterprise500. Enterprise1000, 1500 and 2000 have no entry, so
            // `GetPayPalSubscriptionSetupUrl` throws for them.
            return new Dictionary<string, string>
            {
                { $"{SubscriptionLevelEnum.Beginner}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_BEGINNER_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Bronze}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_BRONZE_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_BRONZE_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_BRONZE_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_BRONZE_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Silver}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_SILVER_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_SILVER_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_SILVER_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_SILVER_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Gold}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_GOLD_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_GOLD_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_GOLD_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_GOLD_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Platinum}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_PLATINUM_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Diamond}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_DIAMOND_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise125}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE125_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise150}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE150_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise200}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE200_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise250}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE250_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise300}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE300_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise400}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE400_NO_TRIAL) },
                { $"{SubscriptionLevelEnum.Enterprise500}", sbox ? (withTrial ? SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_WITH_TRIAL : SharedNonUIConstants.SBOX_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_NO_TRIAL) : (withTrial ? SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_WITH_TRIAL : SharedNonUIConstants.PROD_PAYPAL_HOSTED_BUTTON_ID_ENTERPRISE500_NO_TRIAL) },
            };
        }

        /// <summary>
        /// The PayPal hosted button id a newly registered customer subscribes with: the button of
        /// the chosen level with the trial period. The same buttons serve desktop and online.
        /// </summary>
        private string GetPayPalSubscriptionSetupUrl(RunTimeEnvironmentEnum runTimeEnvironment, SubscriptionLevelEnum subscriptionLevel, bool isDesktop)
        {
            // This always asks for the with-trial buttons, and `isDesktop` is not used in choosing
            // the button. A level with no entry throws `InvalidInputDataException` instead of
            // returning an empty id.
            return GetPayPalSubscriptionButtonIds(runTimeEnvironment, true).TryGetValue($"{subscriptionLevel}", out var buttonId)
                ? buttonId
                : throw new InvalidInputDataException(localizer["Subscription level {0} cannot be purchased", subscriptionLevel]);
        }

        /// <summary>
        /// A random customer id that is not in use yet, online or on desktop (the two share one id
        /// space), between 100000 and 99999998.
        /// </summary>
        private async Task<long> GenerateDesktopCustomerIdAsync()
        {
            // The loop ends only when an id is found in neither store. Each try costs two lookups,
            // and there is no limit on the number of tries.
            while (true)
            {
                // The upper bound of `GetInt32` is exclusive, so 99999999 itself is never drawn.
                long tryCustomerId = System.Security.Cryptography.RandomNumberGenerator.GetInt32(100000, 99999999);
                if (await db.GetOnlineCustomerById($"{tryCustomerId}").ConfigureAwait(false) == null &&
                    await db.GetDesktopCustomerById($"{tryCustomerId}").ConfigureAwait(false) == null)
                {
                    return tryCustomerId;
                }
            }
        }

        /// <summary>
        /// Builds an unsaved customer from a registration request. No `CustomerId` is set here.
        /// `SALT` holds the encrypted password, and a null subscription level becomes an empty
        /// string.
        /// </summary>
        private Customer CreateModelFromRequest(RegisterRequest request)
        {
            return new Customer
            {
                IsDesktop = request.IsDesktop,
                FirstName = request.FirstName,
                MiddleInitial = request.MiddleInitial,
                LastName = request.LastName,
                EmailAddress = request.EmailAddress,
                CompanyName = request.CompanyName,
                TelephoneNumber = request.TelephoneNumber,
                DateCreated = DateTime.UtcNow,
                DateModified = DateTime.UtcNow,
                SALT = UtilsType.Encrypt(request.Password),
                SubscriptionLevel = request.InitialSubscriptionLevel ?? ""
            };
        }

        /// <summary>
        /// Copies the editable contact fields from an update request onto an existing model and
        /// stamps `DateModified` in UTC. It does not save anything.
        /// </summary>
        private static void UpdateModelFromRequest(Customer model, UpdateCustomerRequest request)
        {
            model.EmailAddress = request.EmailAddress;
            model.FirstName = request.FirstName;
            model.MiddleInitial = request.MiddleInitial;
            model.LastName = request.LastName;
            model.TelephoneNumber = request.TelephoneNumber;
            model.DateModified = DateTime.UtcNow;
        }

        /// <summary>
        /// Returns a random 10-character password drawn from a cryptographic generator.
        /// </summary>
        private static string GeneratePassword()
        {
            // The alphabet leaves out the look-alike characters I, O, l, 0 and 1, giving 24
            // uppercase letters, 25 lowercase letters and 8 digits, 57 characters in all.
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            return System.Security.Cryptography.RandomNumberGenerator.GetString(chars, 10);
        }

        private static string GenerateOtp()
        {
            // Any value from 0 to 999999, zero-padded to six digits, so 42 becomes "000042" and
            // every code has the same length.
            return System.Security.Cryptography.RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
        }

        /// <summary>
        /// Sends the standard notice that the password was changed, through the shared account
        /// template.
        /// </summary>
        private Task SendPasswordChangedEmailToCustomer(Customer customer)
        {
            return SendAccountEmailToCustomer(customer, "DordaNix account password changed",
                "The password of your DordaNix account was changed. If you did not change it, please contact us immediately.<p/>");
        }

        /// <summary>
        /// Emails the new plain-text password in the shared template and asks the customer to
        /// change it after logging in.
        /// </summary>
        private Task SendPasswordResetEmailToCustomer(Customer customer, string newPassword)
        {
            return SendAccountEmailToCustomer(customer, "DordaNix account password reset",
                $"Your DordaNix account password was reset. Your new password is: {newPassword} <p/>Please change it after you log in.<p/>");
        }

        /// <summary>
        /// Shared wrapper for the account emails. It sends from the support sender to the
        /// customer's address, as HTML. `messageBody` is inserted as raw HTML, followed by the
        /// intended-recipient notice and the signature.
        /// </summary>
        private Task SendAccountEmailToCustomer(Customer customer, string subject, string messageBody)
        {
            var emailRequest = new SendEmailRequest
            {
                From = "support@listing-app.example",
                To = customer.EmailAddress!,
                Subject = subject,
                IsHtml = true
            };
            var sb = new StringBuilder();
            // Same outer layout as the OTP email, without the social links or the contact-list
            // note.
            sb.Append("<html><body><table width='500px' align='center' border='1' bordercolor='blue'><tr><td>");
            sb.Append("<div style='text-align:center;' >");
            sb.Append("<img src='https://listing-app.example/images/logo.png' /><p/><hr/>");
            sb.Append("</div>");
            sb.Append("<div style='background-color: wheat;padding:20px;'>");
            sb.Append($"Hello <strong> {customer.FirstName} </strong>,<p/><p/>");
            sb.Append(messageBody);
            sb.Append($"This message is intended for {emailRequest.To}. If you are not the intended receipient, please delete this email immediately.<p/>");
            sb.Append("-DordaNix Support Team<p/>");
            sb.Append("<a href='https://listing-app.example'>DordaNix Website</a><p/>");
            sb.Append("</div>");
            sb.Append("</td></tr></table></body></html>");
            emailRequest.MessageBody = sb.ToString();
            return UtilsType.SendEmail(emailRequest);
        }
    }
}
