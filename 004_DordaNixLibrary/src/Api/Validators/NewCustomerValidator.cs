/*
 * Validates a customer registration request with FluentValidation. Rules run in the order they are
 * declared, and the class-level Stop cascade ends validation at the first failing rule, so only
 * one localized error is reported. The two match checks and the email lookup read the request
 * passed to the constructor. The async lookup means the validator has to be run with
 * ValidateAsync.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators
{
    public class NewCustomerValidator : AbstractValidator<RegisterRequest>
    {
        /// <summary>
        /// The match helpers compare against this captured request, not the object being validated,
        /// so the same instance should be validated.
        /// </summary>
        public RegisterRequest registerRequest { get; set; }

        private readonly IDbManager db;

        public NewCustomerValidator(IStringLocalizer<LocalizedMessages> localizer, IDbManager db, RegisterRequest request)
        {
            // With Stop, a later rule never runs once an earlier one fails. For example, an empty
            // VerifyEmailAddress ends validation with VerifyEmailAddressIsRequired before any
            // database query.
            ClassLevelCascadeMode = CascadeMode.Stop;

            this.db = db;
            registerRequest = request;

            RuleFor(x => x.EmailAddress)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["EmailAddressIsRequired"].Value);

            RuleFor(x => x.VerifyEmailAddress)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["VerifyEmailAddressIsRequired"].Value);

            // This rule runs only once both email fields are non-empty, so a failure here is a
            // real mismatch.
            RuleFor(x => x.EmailAddress)
                .Cascade(CascadeMode.Stop)
                .Must(x => ConfirmEmailAddressesMatch(x)).WithMessage(x => localizer["EmailAddressesMustMatch"].Value);

            // IsDesktop comes from the constructor's request and chooses which customer lookup
            // runs. The cancellation token is not passed on.
            RuleFor(x => x.EmailAddress)
                .Cascade(CascadeMode.Stop)
                .MustAsync((x, token) => NotBeTakenAsync(x, request.IsDesktop)).WithMessage(x => localizer["EmailAddressAlreadyTaken"].Value);

            RuleFor(x => x.Password)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["PasswordIsRequired"].Value);

            RuleFor(x => x.Password2)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["VerifyPasswordIsRequired"].Value);

            RuleFor(x => x.Password)
                .Cascade(CascadeMode.Stop)
                .Must(x => ConfirmPasswordsMatch(x)).WithMessage(x => localizer["PasswordsMustMatch"].Value);

            RuleFor(x => x.FirstName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["FirstNameIsRequired"].Value);

            RuleFor(x => x.LastName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["LastNameIsRequired"].Value);

            RuleFor(x => x.TelephoneNumber)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["TelephoneNumberIsRequired"].Value);

            // Equal(true) rejects false. The message is fetched from the localizer only when the
            // failure is reported.
            RuleFor(x => x.AgreeToTerms)
                .Cascade(CascadeMode.Stop)
                .Equal(true).WithMessage(x => localizer["MustAgreeToTermsOfUse"].Value);
        }

        /// <summary>
        /// Returns true when the chosen lookup finds no customer with this address.
        /// </summary>
        private async Task<bool> NotBeTakenAsync(string emailAddress, bool isDesktop)
        {
            Customer email;

            if (isDesktop)
            {
                email = await db.GetDesktopCustomerByEmailAddressAsync(emailAddress);
            }
            else
            {
                email = await db.GetCustomerByEmailAddressAsync(emailAddress);
            }

            if (email != null)
            {
                return false;
            }
            return true;
        }

        private bool ConfirmEmailAddressesMatch(string emailAddress)
        {
            // This is an ordinal comparison, so case and spaces must match exactly.
            return emailAddress == registerRequest.VerifyEmailAddress;
        }

        private bool ConfirmPasswordsMatch(string password)
        {
            return password == registerRequest.Password2;
        }
    }
}
