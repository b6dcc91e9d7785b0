/*
 * Extends ConsignorValidator for updates so that a consignor's name cannot equal another
 * consignor's name for the same customer. The base constructor receives false as its last
 * argument.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateConsignorValidator : ConsignorValidator
    {
        public UpdateConsignorValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db, false)
        {
            RuleFor(x => x.ConsignorName)
                .MustAsync((model, x, token) => ConfirmThatNameIsNotInUseAsync(model))
                .WithMessage(localizer["NameIsAlreadyInUse"].Value);
        }

        /// <summary>
        /// Fails on the first stored consignor with this name and a different ConsignorId. A
        /// consignor matching only itself, or no match at all, passes.
        /// </summary>
        private async Task<bool> ConfirmThatNameIsNotInUseAsync(Consignor model)
        {
            var consignorsWithSameName = await db
                .GetConsignorByName(customerId, model.ConsignorName)
                .ConfigureAwait(false);

            foreach (var consignor in consignorsWithSameName)
                if (consignor.ConsignorId != model.ConsignorId) return false;
            return true;
        }
    }
}
