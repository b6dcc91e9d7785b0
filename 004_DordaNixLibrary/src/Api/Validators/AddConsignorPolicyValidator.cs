/*
 * Checks a consignor policy before it is added. The PolicyName must not already exist for the
 * constructor's customer. Each entry in ConsignorPolicyRates is then checked by a
 * ConsignorPolicyRateValidator built with the same customer, localizer and database.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class AddConsignorPolicyValidator : ConsignorPolicyValidator
{
    public AddConsignorPolicyValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<ConsignorPolicy, string>(
            RuleFor(x => x.PolicyName).MustAsync((model, x, token) => ConfirmThatNameIsNotInUseAsync(model)),
            localizer["NameIsAlreadyInUse"].Value);

        // The per-rate check is skipped when the list is null or empty, so a policy without rates
        // passes this part.
        When(x => x.ConsignorPolicyRates != null && x.ConsignorPolicyRates.Count > 0, () =>
        {
            RuleForEach(x => x.ConsignorPolicyRates)
                .SetValidator(new ConsignorPolicyRateValidator(customerId, localizer, db));
        });
    }

    private async Task<bool> ConfirmThatNameIsNotInUseAsync(ConsignorPolicy model)
    {
        var check = await db.GetConsignorPolicyByName(customerId, model.PolicyName).ConfigureAwait(false);
        // Any returned match, count one or more, means the name is taken and the rule fails.
        return check.Count <= 0;
    }
}
