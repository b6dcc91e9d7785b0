/*
 * Extends CompatibilitySetValidator for updates by rejecting a name that another compatibility set
 * of the same customer already uses. Keeping its own name does not count as a clash.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateCompatibilitySetValidator : CompatibilitySetValidator
    {
        public UpdateCompatibilitySetValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        {
            RuleFor(x => x.Name)
                .MustAsync((model, x, token) => BeUniqueAsync(model))
                .WithMessage(localizer["NameIsAlreadyInUse"].Value);
        }
        /// <summary>
        /// Any stored set with this name and a different CSId fails the check; an empty result or
        /// self-matches pass.
        /// </summary>
        private async Task<bool> BeUniqueAsync(CompatibilitySet model)
        {
            var compSetWithSameName = await db
                .GetCompatibilitySetByName(customerId, model.Name)
                .ConfigureAwait(false);

            foreach (var compSet in compSetWithSameName)
                if (compSet.CSId != model.CSId) return false;
            return true;
        }
    }
}
