/*
 * Checks a compatibility set before it is added by requiring that its Name is not already taken.
 * It queries the database for sets with that name and reports the localized NameIsAlreadyInUse
 * message on failure.
 */
using WLWebApp.Resources;
using FluentValidation;
using Microsoft.Extensions.Localization;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace DordaNix.Library.Api.Validators;

public class AddCompatibilitySetValidator : CompatibilitySetValidator
{
    public AddCompatibilitySetValidator(string customerId, IStringLocalizer<LocalizedMessages> localizer, IDbManager db)
        : base(customerId, localizer, db)
    {
        DefaultValidatorOptions.WithMessage<CompatibilitySet, string>(
            RuleFor(x => x.Name).MustAsync((model, x, token) => { return BeUniqueAsync(model); }),
            localizer["NameIsAlreadyInUse"].Value);
    }

    private async Task<bool> BeUniqueAsync(CompatibilitySet model)
    {
        // The lookup uses model.CustomerId, not the customerId passed to the constructor.
        var check = await db.GetCompatibilitySetByName(model.CustomerId, model.Name).ConfigureAwait(false);
        // The name counts as unique only when the lookup returns zero matches. One or more matches
        // fails the rule.
        return check.Count <= 0;
    }
}
