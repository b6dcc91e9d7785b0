/*
 * Validates a staff account creation request with FluentValidation. It checks that the email,
 * password and name fields are present, that the email pair and the password pair each match, and
 * that the address is not already held by a customer record. Rules run in declaration order and
 * stop at the first failure. The match and lookup checks read Request, and the async lookup
 * requires ValidateAsync.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using WLWebApp.Resources;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators
{
    public class NewStaffAccountValidator : AbstractValidator<CreateStaffAccountRequest>
    {
        /// <summary>
        /// Set only within this assembly. The match helpers read it instead of the validated
        /// instance.
        /// </summary>
        public CreateStaffAccountRequest Request { get; internal set; }

        private readonly IDbManager db;

        public NewStaffAccountValidator(IStringLocalizer<LocalizedMessages> localizer, IDbManager db, CreateStaffAccountRequest request)
        {
            ClassLevelCascadeMode = CascadeMode.Stop;

            Request = request;
            this.db = db;

            RuleFor(x => x.EmailAddress)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["EmailAddressIsRequired"].Value);

            RuleFor(x => x.VerifyEmailAddress)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["VerifyEmailAddressIsRequired"].Value);

            RuleFor(x => x.EmailAddress)
                .Cascade(CascadeMode.Stop)
                .Must(x => ConfirmEmailAddressesMatch(x)).WithMessage(x => localizer["EmailAddressesMustMatch"].Value);

            // The lookup runs only after both emails are present and equal. IsDesktop is taken
            // from the constructor's request.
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

            // This is the final rule; there is no telephone or terms check here.
            RuleFor(x => x.LastName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(x => localizer["LastNameIsRequired"].Value);
        }

        /// <summary>
        /// Returns true only when the selected lookup yields null. The desktop flag picks between
        /// the desktop query and the general customer query.
        /// </summary>
        public async Task<bool> NotBeTakenAsync(string emailAddress, bool isDesktop)
        {
            #pragma warning disable CS8600

            // CS8600 is suppressed because the lookup result may be null, and null here means the
            // address is free.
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
            return emailAddress == Request.VerifyEmailAddress;
        }

        private bool ConfirmPasswordsMatch(string password)
        {
            // Ordinal equality against Password2 of the stored request.
            return password == Request.Password2;
        }
    }
}
