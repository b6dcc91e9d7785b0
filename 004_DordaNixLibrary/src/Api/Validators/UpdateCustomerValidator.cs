/*
 * Validates a customer update request with FluentValidation. First and last name and telephone
 * number are required. An email address is checked for availability only when the request changes
 * it. The original address and the request are captured at construction, so the email rule is
 * chosen then, not when Validate runs. Availability is checked against desktop or regular
 * customers depending on the request's IsDesktop flag.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Api.Requests;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateCustomerValidator : AbstractValidator<UpdateCustomerRequest>
    {
        private readonly IDbManager db;
        public UpdateCustomerRequest request { get; set; }
        public string OriginalEmailAddress { get; internal set; }
        
        public UpdateCustomerValidator(IStringLocalizer<LocalizedMessages> localizer,
            IDbManager db, UpdateCustomerRequest request, string originalEmailAddress)
        {
            // With class-level Stop, later rules are skipped once one fails, so the order of the
            // RuleFor calls decides which single message is reported.
            ClassLevelCascadeMode = CascadeMode.Stop;

            this.db = db;
            this.request = request;
            OriginalEmailAddress = originalEmailAddress;
            
            // validate email only if email address is being changed (since it was optional)
            if(!string.IsNullOrWhiteSpace(request.EmailAddress) && request.EmailAddress != OriginalEmailAddress)
            {
                RuleFor(x => x.EmailAddress)
                    .Cascade(CascadeMode.Stop)
                    .MustAsync((x, token) => NotBeTakenIfSpecifiedAsync(x, request.IsDesktop))
                    .WithMessage(x => localizer["EmailAddressAlreadyTaken"].Value);
            }

            RuleFor(x => x.FirstName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(x => localizer["FirstNameIsRequired"].Value);
            RuleFor(x => x.LastName)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(x => localizer["LastNameIsRequired"].Value);
            RuleFor(x => x.TelephoneNumber)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(x => localizer["TelephoneNumberIsRequired"].Value);
        }

        /// <summary>
        /// Returns false when a customer with this address already exists in the chosen store. A
        /// blank address passes without a lookup. The self-match does not need excluding here
        /// because the rule is only added when the address differs from the original.
        /// </summary>
        private async Task<bool> NotBeTakenIfSpecifiedAsync(string emailAddress, bool isDesktop)
        {
            if (!string.IsNullOrWhiteSpace(emailAddress))
            {
                if (isDesktop)
                {
                    var customer = await db.GetDesktopCustomerByEmailAddressAsync(emailAddress);
                    if(customer != null)
                        return false;
                }
                else
                {
                    var customer = await db.GetCustomerByEmailAddressAsync(emailAddress);
                    if(customer != null)
                        return false;
                }   
            }
            return true;   
        }
    }
}
