/*
 * Extends ConsignorPolicyValidator for updates so that a policy's new name cannot match another
 * policy of the same customer. The policy being edited may keep its own name.
 */
using FluentValidation;
using Microsoft.Extensions.Localization;
using System.Threading.Tasks;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using WLWebApp.Resources;

namespace DordaNix.Library.Api.Validators
{
    public class UpdateConsignorPolicyValidator : ConsignorPolicyValidator
    {
        public UpdateConsignorPolicyValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db) : base(customerId, localizer, db)
        {
            RuleFor(x => x.PolicyName)
                .MustAsync((model, x, token) => ConfirmThatNameIsNotInUseAsync(model))
                .WithMessage(localizer["NameIsAlreadyInUse"].Value);
        }
        /// <summary>
        /// Loads every policy of this customer with the name and fails on the first whose
        /// ConsignorPolicyId differs from the model's.
        /// </summary>
        private async Task<bool> ConfirmThatNameIsNotInUseAsync(ConsignorPolicy model)
        {
            var consignorPoliciesWithSameName = await db
                .GetConsignorPolicyByName(customerId, model.PolicyName)
                .ConfigureAwait(false);

            foreach (var policy in consignorPoliciesWithSameName)
                if (policy.ConsignorPolicyId != model.ConsignorPolicyId) return false;
            return true;
        }
    }
}
