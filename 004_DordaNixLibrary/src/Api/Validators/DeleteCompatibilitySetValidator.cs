/*
 * Checks a compatibility set before deletion. The CSId fails with CompatibilitySetIsInUse when the
 * database reports that any listing or template still uses the set.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class DeleteCompatibilitySetValidator : CompatibilitySetValidator
{
    public DeleteCompatibilitySetValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<CompatibilitySet, long>(
            RuleFor(x => x.CSId).MustAsync((model, x, token) => { return NotBeInUseByAnyListingOrTemplateAsync(model); }),
            localizer["CompatibilitySetIsInUse"].Value);
    }

    private async Task<bool> NotBeInUseByAnyListingOrTemplateAsync(CompatibilitySet model)
    {
        // The lookup uses the customer id carried on the model rather than the one given to the
        // constructor. The in-use flag is inverted, so only an unused set passes.
        var check = await db.IsCompatibilitySetInUseByAnyListingOrTemplateAsync(model.CustomerId, model.CSId).ConfigureAwait(false);
        return !check;
    }
}
