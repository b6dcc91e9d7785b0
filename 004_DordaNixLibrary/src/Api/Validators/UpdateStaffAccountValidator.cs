/*
 * Checks a staff account update by hand instead of through FluentValidation. It returns the
 * localized message for the first missing field, or null when all required fields are present.
 * First name is checked first, then last name, then telephone number. The database and original
 * email address are stored by the constructor.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.Api.Requests;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateStaffAccountValidator
    {
        private readonly IStringLocalizer<LocalizedMessages> localizer;
        private readonly IDbManager db;
        public UpdateStaffAccountRequest request { get; set; }
        public string OriginalEmailAddress { get; internal set; }

        public UpdateStaffAccountValidator(IStringLocalizer<LocalizedMessages> localizer, IDbManager db, UpdateStaffAccountRequest request, string originalEmailAddress)
        {
            this.localizer = localizer;
            this.db = db;
            this.request = request;
            OriginalEmailAddress = originalEmailAddress;
        }

        /// <summary>
        /// Checks the request passed in, not the request property. Whitespace-only values count as
        /// missing, and only the first failure is reported.
        /// </summary>
        internal string Validate(UpdateStaffAccountRequest request)
        {
            if(string.IsNullOrWhiteSpace(request.FirstName))
            {
                return localizer["First name is required"];
            }
            if(string.IsNullOrWhiteSpace(request.LastName))
            {
                return localizer["Last name is required"];
            }
            if(string.IsNullOrWhiteSpace(request.TelephoneNumber))
            {
                return localizer["Telephone Number is required"];
            }
            return null;
        }
    }
}
